namespace DriveWorksEZ.Enums
{
    /// <summary>
    /// The way the arrow keys move the selected blocks; the names are those the diagram's nudge command reads.
    /// </summary>
    public enum Direction
    {
        Left,
        Right,
        Up,
        Down
    }
}
