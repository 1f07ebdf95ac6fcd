namespace DriveWorksEZ.Enums
{
    /// <summary>
    /// What a mouse click on the diagram does: select and connect, pan the view, or insert a text comment.
    /// </summary>
    public enum ActiveTool
    {
        Default,
        Pan,
        Text
    }
}
