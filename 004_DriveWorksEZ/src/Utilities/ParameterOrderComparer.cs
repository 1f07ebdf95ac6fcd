using System;
using System.Collections.Generic;
using DriveWorksEZ.Models;

namespace DriveWorksEZ.Utilities
{
    /// <summary>
    /// Orders parameters by name as the drive's parameter list does: group letter then number, whatever the letter's
    /// case (A1-01, b1-01, C1-01, H4-01).
    /// </summary>
    public class ParameterOrderComparer : IComparer<RegularParameter>
    {
        public int Compare(RegularParameter x, RegularParameter y)
        {
            return StringComparer.OrdinalIgnoreCase.Compare(x?.Name, y?.Name);
        }
    }
}
