namespace DriveState.Engine
{
    /// <summary>
    /// Defines a group of registers. Start and end addresses are *inclusive*.
    /// </summary>
    public class RegisterGroup
    {
        /// <summary>
        /// Inclusive bounds, so a group with StartAddress 100 and EndAddress 103 covers four
        /// registers.
        /// </summary>
        public int StartAddress { get; set; }
        public int EndAddress { get; set; }
    }
}
