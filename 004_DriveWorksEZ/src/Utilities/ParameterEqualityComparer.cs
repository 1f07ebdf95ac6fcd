using System;
using System.Collections.Generic;
using DriveWorksEZ.Models;

namespace DriveWorksEZ.Utilities
{
    /// <summary>
    /// Parameters are the same drive parameter when their names are.
    /// </summary>
    public class ParameterEqualityComparer : IEqualityComparer<RegularParameter>
    {
        public bool Equals(RegularParameter x, RegularParameter y)
        {
            return string.Equals(x?.Name, y?.Name, StringComparison.Ordinal);
        }

        public int GetHashCode(RegularParameter obj)
        {
            return obj.Name?.GetHashCode(StringComparison.Ordinal) ?? 0;
        }
    }
}
