using System.Collections.Generic;
using System.ComponentModel.Composition;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Base.Models;

namespace DriveWorksEZ.Base
{
	/// <summary>
	/// Everything the program knows of a drive model, read from the drive-models directory.
	/// </summary>
	[InheritedExport]
	public interface IDatabaseEngine
	{
		/// <summary>
		/// The names of the drive models in the directory.
		/// </summary>
		IEnumerable<string> GetAvailableDatabases(string directory);

		/// <summary>
		/// Each named drive model with its platforms.
		/// </summary>
		Dictionary<string, IList<string>> GetAvailablePlatforms(IEnumerable<string> databaseNames, string directory);

		/// <summary>
		/// Loads a drive model for a platform (null: its latest); false when either is not there, keeping what was loaded.
		/// </summary>
		bool Initialize(string directory, string driveModel, string platform);

		void Deinitialize();

		DriveModel GetDriveModelInfo();

		string GetDriveModelDirectory();

		/// <summary>
		/// Status register keys with a parameter name or, when numeric, a register number.
		/// </summary>
		IEnumerable<KeyValuePair<string, string>> GetStatusParameterNames();

		IEnumerable<IBlock> GetBlocks();

		IEnumerable<IBlockTab> GetBlockTabs();

		IEnumerable<IBlockSubTab> GetBlockSubTabs();

		IEnumerable<SubroutinePortInfo> GetSubroutinePorts();

		IEnumerable<ISpecialConnection> GetSpecialConnections();

		/// <summary>
		/// The connection parameters in the order a program fills them.
		/// </summary>
		IEnumerable<string> GetConnectionParameterIds();

		IEnumerable<IScanTimeConnectionLimit> GetScanTimeConnectionLimits();

		IEnumerable<AnalogOutputInfo> GetAnalogOutputs();

		IEnumerable<AnalogOutputParameterRelationship> GetAnalogOutputParameterRelationships();

		/// <summary>
		/// The select parameter of the analog output with this "send to" name, or null.
		/// </summary>
		string GetAnalogOutputParameterId(string selectValue);

		/// <summary>
		/// The "send to" name of the analog output with this select parameter, or null.
		/// </summary>
		string GetAnalogOutputSelectValue(string parameterId);

		/// <summary>
		/// The place of the analog output in the "send to" list, or 0 when there is none.
		/// </summary>
		int GetAnalogOutputSelectValueOrder(string parameterId);

		/// <summary>
		/// The parameters a reset returns to their defaults.
		/// </summary>
		IEnumerable<string> GetParametersToReset();

		IEnumerable<DatabaseParameterInfo> GetDatabaseParameters();
	}
}
