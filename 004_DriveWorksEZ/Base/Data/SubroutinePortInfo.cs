namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// A subroutine the drive model offers: its block id (zero or below) and its number.
	/// </summary>
	public class SubroutinePortInfo
	{
		public int Id { get; set; }

		public int Number { get; set; }
	}
}
