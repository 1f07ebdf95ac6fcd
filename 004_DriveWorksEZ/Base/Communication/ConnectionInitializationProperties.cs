namespace DriveWorksEZ.Base
{
	public class ConnectionInitializationProperties
	{
		public bool IsRetry { get; set; }

		public bool IsProjectClosed { get; set; }

		public ConnectionMethod ConnectionMethod { get; set; }

		public string DriveSeries { get; set; }

		public string Platform { get; set; }

		public string DriveIpAddress { get; set; }

		/// <summary>
		/// The address of this computer's network adapter the drive is reached through.
		/// </summary>
		public string DeviceIpAddress { get; set; }

		public int DeviceAddress { get; set; }

		public int Timeout { get; set; }

		public string SelectedComPort { get; set; }

		public int BaudRate { get; set; }
	}
}
