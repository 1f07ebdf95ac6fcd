namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// A parameter (such as a gain or bias) that belongs to an analog output's select parameter.
	/// </summary>
	public class AnalogOutputParameterRelationship
	{
		public string AnalogOutputParameterId { get; set; }

		public string ParameterId { get; set; }
	}
}
