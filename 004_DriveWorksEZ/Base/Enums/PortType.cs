namespace DriveWorksEZ.Base
{
	/// <summary>
	/// The kind of value a port carries and its direction.
	/// </summary>
	public enum PortType
	{
		DigitalInput,
		AnalogInput,
		DigitalOutput,
		AnalogOutput
	}
}
