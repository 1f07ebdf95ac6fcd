using System;

namespace DriveWorksEZ.Enums
{
    /// <summary>
    /// How the open project differs from what was last saved or compiled.
    /// </summary>
    [Flags]
    public enum ProjectModifiedFlags
    {
        NoChange = 0,
        UncompiledError = 1,
        UnsavedChanges = 2
    }
}
