namespace DriveWorksEZ.Base
{
	/// <summary>
	/// What the program knows of one drive model and platform.
	/// </summary>
	public class DriveModel
	{
		public string DatabaseName { get; set; }

		public string ProductCode { get; set; }

		public int ProductCodeLength { get; set; }

		public int DwezPlatform { get; set; }

		public ushort EnableValue { get; set; }

		public int Password { get; set; }

		public int FactoryAccessLevel { get; set; }

		public int DriveInitCode { get; set; }

		public bool IsScantimeEnabled { get; set; }

		public uint ChecksumLength { get; set; }
	}
}
