namespace DriveWorksEZ.Base.Serialize
{
	/// <summary>
	/// The status registers a project was made for.
	/// </summary>
	public class ProjectSpecialParameters
	{
		public SerialSpecialParameter ProductCode { get; set; }

		public SerialSpecialParameter DwezEnable { get; set; }

		public SerialSpecialParameter DwezPlatform { get; set; }

		public SerialSpecialParameter ProgramEnable { get; set; }

		public SerialSpecialParameter RomEnter { get; set; }

		public SerialSpecialParameter DriveStatus { get; set; }
	}
}
