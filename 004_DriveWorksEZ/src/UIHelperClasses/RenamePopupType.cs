namespace DriveWorksEZ.UIHelperClasses
{
    /// <summary>
    /// What the rename popup names: a new page or subroutine, or an existing one.
    /// </summary>
    public enum RenamePopupType
    {
        NewPage,
        SubroutinePage,
        Page,
        Subroutine
    }
}
