namespace DriveWorksEZ.Enums
{
    /// <summary>
    /// The state of the simulated drive's program.
    /// </summary>
    public enum SimulationStatus
    {
        Stopped,
        Running,
        DeInitialized,
        Step
    }
}
