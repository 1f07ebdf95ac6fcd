namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// The description of a parameter, as the database holds it.
	/// </summary>
	public class DatabaseParameterInfo
	{
		public string ParameterName { get; set; }

		public string DescriptionDetails { get; set; }
	}
}
