namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// A subroutine's or a temporary register; a subroutine's Id is its number.
	/// </summary>
	public class SpecialConnection : ISpecialConnection
	{
		public SpecialConnectionType Type { get; set; }

		public string Id { get; set; }

		public int WriteValue { get; set; }

		public int ReadValue { get; set; }
	}
}
