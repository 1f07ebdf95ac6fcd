using System.Collections.Generic;
using DriveWorksEZ.Base;

namespace Parameters.Engine
{
	/// <summary>
	/// The content of a drive model's parameter file.
	/// </summary>
	internal class ParameterFile
	{
		public List<ParameterInfo> Parameters { get; set; }

		/// <summary>
		/// The monitor parameters with the register their live value is read from.
		/// </summary>
		public Dictionary<string, int> MonitorRegisters { get; set; }
	}
}
