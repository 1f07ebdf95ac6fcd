using System.ComponentModel.Composition;

namespace DriveWorksEZ.Base
{
	[InheritedExport]
	public interface IParameterEngine
	{
		ParameterInfo GetParameterInfo(string parameterName);

		/// <summary>
		/// The register a parameter is monitored at, or -1 when it has none.
		/// </summary>
		int GetMonitorParameterRegister(string parameterName);

		/// <summary>
		/// False when the parameter is unknown or the value is out of its limits.
		/// </summary>
		bool SetParameterValue(string parameterName, int value);
	}
}
