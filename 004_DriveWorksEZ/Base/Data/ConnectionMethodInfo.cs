namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// A way of connecting that the drive model supports.
	/// </summary>
	public class ConnectionMethodInfo
	{
		public ConnectionMethod ConnectionMethod { get; set; }
	}
}
