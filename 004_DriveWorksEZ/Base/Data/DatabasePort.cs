namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// A port of a template block; Value is the code a connection parameter holds for it.
	/// </summary>
	public class DatabasePort : IPort
	{
		public int Id { get; set; }

		public PortType Type { get; set; }

		public int Number { get; set; }

		public int Value { get; set; }

		public string Description { get; set; }
	}
}
