using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace DriveWorksEZ.Base
{
	[InheritedExport]
	public interface IParameterEngine
	{
		/// <summary>
		/// Loads the parameters of a drive model from its parameter file, each at its default value.
		/// </summary>
		bool Initialize(string directory, string parameterFileName);

		void Deinitialize();

		/// <summary>
		/// A copy of the parameter, or null when it is unknown.
		/// </summary>
		ParameterInfo GetParameterInfo(string parameterName);

		/// <summary>
		/// Copies of the named parameters that are known.
		/// </summary>
		IList<ParameterInfo> GetAllParameterInfo(IEnumerable<string> parameterNames);

		/// <summary>
		/// The register a parameter is monitored at, or -1 when it has none.
		/// </summary>
		int GetMonitorParameterRegister(string parameterName);

		/// <summary>
		/// False when the parameter is unknown or the value is out of its limits.
		/// </summary>
		bool SetParameterValue(string parameterName, int value);

		/// <summary>
		/// The current values of all parameters, for the project file; null when no parameters are loaded.
		/// </summary>
		string BackupEeprom();

		/// <summary>
		/// Sets the values of a backup; values out of limits and unknown names are skipped.
		/// </summary>
		void RestoreEeprom(string eepromData);
	}
}
