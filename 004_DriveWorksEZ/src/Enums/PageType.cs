namespace DriveWorksEZ.Enums
{
    /// <summary>
    /// The kind of page a search result was found on.
    /// </summary>
    public enum PageType
    {
        Normal
    }
}
