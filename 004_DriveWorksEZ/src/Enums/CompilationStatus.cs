namespace DriveWorksEZ.Enums
{
    /// <summary>
    /// The outcome of the project's last compile.
    /// </summary>
    public enum CompilationStatus
    {
        Uncompiled,
        CompiledSuccessfully,
        CompiledWithErrors
    }
}
