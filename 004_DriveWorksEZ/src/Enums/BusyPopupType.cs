namespace DriveWorksEZ.Enums
{
    /// <summary>
    /// The job the program is busy with, which picks the busy text.
    /// </summary>
    public enum BusyPopupType
    {
        LoadProject,
        Connect,
        Disconnect,
        Compile,
        Download,
        EraseDriveProgram,
        EraseAndResetDriveProgram,
        Generic,
        ParameterWrite
    }
}
