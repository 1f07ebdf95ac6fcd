/*
 * Gathers string constants whose values each equal their own identifiers, so other code can refer
 * to these keys by name instead of repeating raw string literals.
 */
using DriveState.Engine;

namespace DriveState.Engine
{
    /// <summary>
    /// Being internal, these keys are not part of the assembly's public surface, and being static,
    /// the class is never instantiated and holds no state.
    /// </summary>
    internal static class StatusRegisterKey
    {
        /// <summary>
        /// Changing a value here changes the string that every lookup uses, even though the
        /// constant's name stays the same.
        /// </summary>
        public const string DWEZVCR1 = "DWEZVCR1";
        public const string DWEZVCR2 = "DWEZVCR2";
        public const string DWEZVCR3 = "DWEZVCR3";
        public const string DWEZVCR4 = "DWEZVCR4";
        public const string DWEZPID = "DWEZPID";
        public const string DWEZEN = "DWEZEN";
        public const string SWVER = "SWVER";
        public const string DRVSTAT = "DRVSTAT";
        public const string DRVCPULOAD = "DRVCPULOAD";
        public const string PROGEN = "PROGEN";
        public const string ROMENTER = "ROMENTER";
        public const string RAMENTER = "RAMENTER";
        public const string DRVINIT = "DRVINIT";
        public const string PRODCODE = "PRODCODE";
        public const string CHKSUM = "CHKSUM";
        public const string USERID = "USERID";
        public const string DRVPASS = "DRVPASS";
        public const string ACCESSLVL = "ACCESSLVL";
        public const string SCANTIME = "SCANTIME";
        public const string SWID = "SWID";
        public const string CUSTNO = "CUSTNO";
        public const string DWEZPLTFRM = "DWEZPLTFRM";
        public const string CTRLMTD = "CTRLMTD";
        public const string REGION = "REGION";
        public const string VERCTRL12 = "VERCTRL12";
    }
}
