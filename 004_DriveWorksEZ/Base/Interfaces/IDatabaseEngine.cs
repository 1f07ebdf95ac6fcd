using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace DriveWorksEZ.Base
{
	/// <summary>
	/// Reads the data of a drive model and platform.
	/// </summary>
	[InheritedExport]
	public interface IDatabaseEngine
	{
		bool Initialize(string directory, string driveModel, string platform);

		DriveModel GetDriveModelInfo();

		/// <summary>
		/// Status register keys (DRVSTAT, PRODCODE, ...) with the name of their parameter, or a register number.
		/// </summary>
		IEnumerable<KeyValuePair<string, string>> GetStatusParameterNames();

		IEnumerable<string> GetConnectionParameterIds();
	}
}
