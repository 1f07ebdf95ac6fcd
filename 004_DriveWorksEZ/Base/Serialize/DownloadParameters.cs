using System.Collections.Generic;

namespace DriveWorksEZ.Base.Serialize
{
	/// <summary>
	/// What the last download wrote to the drive, stored in the project file.
	/// </summary>
	public class DownloadParameters
	{
		public string Timestamp { get; set; }

		public List<SerialParameter> RelatedParameters { get; set; }

		public List<SerialParameter> ConnectionParameters { get; set; }
	}
}
