namespace DriveWorksEZ.Base
{
	/// <summary>
	/// Where the drive is reached: its IP address (Ethernet), its device address and the time a reply may take.
	/// </summary>
	public class ConnectionInfo
	{
		public ConnectionInfo(string driveIpAddress, int deviceAddress, int timeout)
		{
			DriveIpAddress = driveIpAddress;
			DeviceAddress = deviceAddress;
			Timeout = timeout;
		}

		public string DriveIpAddress { get; }

		public int DeviceAddress { get; }

		/// <summary>
		/// Milliseconds.
		/// </summary>
		public int Timeout { get; }
	}
}
