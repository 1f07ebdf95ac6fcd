namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// An analog output of the drive: the parameter that selects what it sends, and its name in the "send to" list.
	/// </summary>
	public class AnalogOutputInfo
	{
		public string ParameterId { get; set; }

		public string SelectValueString { get; set; }

		/// <summary>
		/// The place in the "send to" list, from 1.
		/// </summary>
		public int Order { get; set; }
	}
}
