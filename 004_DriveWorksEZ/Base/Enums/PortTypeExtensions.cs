/*
 * Splits port types into inputs and outputs: each named value passes exactly one test, while any
 * other cast value fails both.
 */
namespace DriveWorksEZ.Base
{
	public static class PortTypeExtensions
	{
		public static bool IsInputPort(this PortType type)
		{
			return type == PortType.DigitalInput || type == PortType.AnalogInput;
		}

		public static bool IsOutputPort(this PortType type)
		{
			return type == PortType.DigitalOutput || type == PortType.AnalogOutput;
		}
	}
}
