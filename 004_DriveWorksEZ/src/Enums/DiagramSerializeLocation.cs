namespace DriveWorksEZ.Enums
{
    /// <summary>
    /// Which pages' diagrams ProgrammingScreen.GetSerializedDiagrams saves; it takes a page id, 0 being all pages.
    /// </summary>
    public static class DiagramSerializeLocation
    {
        /// <summary>
        /// Every page of the project, the subroutine pages included.
        /// </summary>
        public const int NonSubroutine = 0;
    }
}
