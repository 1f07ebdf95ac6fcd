namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// A connection parameter read off a drive.
	/// </summary>
	public class UploadedConnector
	{
		public UploadedConnector(string parameterId, int connectionNumber, int registerValue)
		{
			ParameterId = parameterId;
			ConnectionNumber = connectionNumber;
			RegisterValue = registerValue;
		}

		public string ParameterId { get; set; }

		public int ConnectionNumber { get; set; }

		public int RegisterValue { get; set; }
	}
}
