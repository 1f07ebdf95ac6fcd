namespace DriveWorksEZ.Enums
{
    /// <summary>
    /// The programming screen's keyboard shortcuts.
    /// </summary>
    public enum DiagramCommand
    {
        New,
        Open,
        Close,
        Copy,
        Cut,
        Paste,
        Undo,
        Redo,
        SelectAll,
        Delete,
        ToggleSnapToGrid
    }
}
