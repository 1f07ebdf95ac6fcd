/*
 * Keeps one drive model's parameters, keyed by name, and its monitor registers; Initialize reads
 * both from the model's parameter file and Deinitialize empties them. Getters hand out clones, so
 * a stored value changes only through SetParameterValue, which checks it against the parameter's
 * limits. BackupEeprom writes the current values as JSON of name to value, and RestoreEeprom feeds
 * such JSON back through SetParameterValue. Every read and write of the two dictionaries happens
 * under the one lock.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;

namespace Parameters.Engine
{
	/// <summary>
	/// Holds the parameters of the loaded drive model, read from its parameter file, with the values the project gives
	/// them. Callers run on several threads, so every access takes the lock.
	/// </summary>
	public class ParameterEngine : IParameterEngine
	{
		private readonly object sync = new object();

		private Dictionary<string, ParameterInfo> parameters = new Dictionary<string, ParameterInfo>();

		private Dictionary<string, int> monitorRegisters = new Dictionary<string, int>();

		public bool Initialize(string directory, string parameterFileName)
		{
			var path = Path.Combine(directory, parameterFileName);
			if (!File.Exists(path))
			{
				return false;
			}

			var file = JsonDataFile.Read<ParameterFile>(path);
			foreach (var parameter in file.Parameters)
			{
				// Defaults are set before the new set is swapped in, so no reader sees a parameter
				// without its start value.
				parameter.CurrentValue = parameter.DefaultValue;
			}
			lock (sync)
			{
				// ToDictionary throws when two parameters share a name, and the previously loaded
				// set then stays in place.
				parameters = file.Parameters.ToDictionary(p => p.Name);
				monitorRegisters = file.MonitorRegisters;
			}
			return true;
		}

		public void Deinitialize()
		{
			lock (sync)
			{
				parameters = new Dictionary<string, ParameterInfo>();
				monitorRegisters = new Dictionary<string, int>();
			}
		}

		public ParameterInfo GetParameterInfo(string parameterName)
		{
			lock (sync)
			{
				return parameters.TryGetValue(parameterName, out var parameter) ? parameter.Clone() : null;
			}
		}

		public IList<ParameterInfo> GetAllParameterInfo(IEnumerable<string> parameterNames)
		{
			lock (sync)
			{
				return parameterNames.Where(parameters.ContainsKey).Select(n => parameters[n].Clone()).ToList();
			}
		}

		public int GetMonitorParameterRegister(string parameterName)
		{
			lock (sync)
			{
				return monitorRegisters.TryGetValue(parameterName, out var register) ? register : -1;
			}
		}

		public bool SetParameterValue(string parameterName, int value)
		{
			lock (sync)
			{
				if (!parameters.TryGetValue(parameterName, out var parameter))
				{
					return false;
				}
				// A signed parameter read off the drive comes as the raw register, so 0xFFFF stands for -1.
				if (parameter.ValueDisplayType == ValueDisplayType.Signed && value > short.MaxValue && value <= ushort.MaxValue)
				{
					// Example: 65535 becomes -1 and 40000 becomes -25536 before the limit check;
					// values of unsigned parameters pass unchanged.
					value = (short)value;
				}
				if (value < parameter.MinValue || value > parameter.MaxValue)
				{
					return false;
				}
				parameter.CurrentValue = value;
				return true;
			}
		}

		public string BackupEeprom()
		{
			lock (sync)
			{
				return parameters.Count == 0 ? null : JsonSerializer.Serialize(parameters.Values.ToDictionary(p => p.Name, p => p.CurrentValue));
			}
		}

		public void RestoreEeprom(string eepromData)
		{
			foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, int>>(eepromData))
			{
				// The result is ignored, which is how unknown names and out-of-limit values are
				// skipped; each value takes the lock on its own.
				SetParameterValue(pair.Key, pair.Value);
			}
		}
	}
}
