namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// One choice of a bit parameter: the masked bits of the base parameter that select it.
	/// </summary>
	public class BitSelectionInfo
	{
		public int Id { get; set; }

		public string Name { get; set; }

		public int BitSelectionValue { get; set; }
	}
}
