namespace DriveWorksEZ.Enums
{
	/// <summary>
	/// The step an upload (decompilation) of a drive's program is in.
	/// </summary>
	public enum UploadStage
	{
		ReadConnectors,
		Decompile
	}
}
