using System.Collections.Generic;
using DriveWorksEZ.Base.Data;

namespace DriveWorksEZ.Base
{
	/// <summary>
	/// What the program knows of one drive model and platform.
	/// </summary>
	public class DriveModel
	{
		public string DatabaseName { get; set; }

		public string ProductCode { get; set; }

		public int ProductCodeLength { get; set; }

		public int DwezPlatform { get; set; }

		public ushort EnableValue { get; set; }

		public int Password { get; set; }

		public int FactoryAccessLevel { get; set; }

		public int DriveInitCode { get; set; }

		public bool IsScantimeEnabled { get; set; }

		public uint ChecksumLength { get; set; }

		/// <summary>
		/// The parameter file (in the drive model's folder) the parameter engine loads.
		/// </summary>
		public string ParameterDllName { get; set; }

		public string ParameterSimulationDllName { get; set; }

		public List<ConnectionMethodInfo> ConnectionMethods { get; set; } = new List<ConnectionMethodInfo>();

		public int MaxStdConnections { get; set; }

		public int MaxProConnections { get; set; }

		/// <summary>
		/// Milliseconds per simulation step.
		/// </summary>
		public int SimulationInterval { get; set; }

		/// <summary>
		/// The full path of the model's help file.
		/// </summary>
		public string HelpFile { get; set; }
	}
}
