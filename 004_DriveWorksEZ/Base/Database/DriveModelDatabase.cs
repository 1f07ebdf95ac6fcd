/*
 * Receives the whole Database.json through JsonDataFile, matching properties to keys of the same
 * names; a key the file lacks leaves its property null. DatabaseEngine keeps one instance per
 * loaded model and hands out its lists and objects directly, not copies.
 */
using System.Collections.Generic;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Base.Models;

namespace Database.Engine
{
	/// <summary>
	/// The content of a drive model's Database.json.
	/// </summary>
	internal class DriveModelDatabase
	{
		/// <summary>
		/// Platform numbers as strings, parsed with int.Parse when a model is loaded.
		/// </summary>
		public List<string> Platforms { get; set; }

		public DriveModel DriveModel { get; set; }

		public Dictionary<string, string> StatusParameterNames { get; set; }

		public List<string> ConnectionParameterIds { get; set; }

		public List<SpecialConnection> SpecialConnections { get; set; }

		public List<SubroutinePortInfo> SubroutinePorts { get; set; }

		public List<ScanTimeConnectionLimit> ScanTimeConnectionLimits { get; set; }

		public List<AnalogOutputInfo> AnalogOutputs { get; set; }

		public List<AnalogOutputParameterRelationship> AnalogOutputParameterRelationships { get; set; }

		public List<string> ParametersToReset { get; set; }

		public List<DatabaseParameterInfo> DatabaseParameters { get; set; }

		public List<BlockTab> BlockTabs { get; set; }

		public List<BlockSubTab> BlockSubTabs { get; set; }

		public List<DatabaseBlock> Blocks { get; set; }
	}
}
