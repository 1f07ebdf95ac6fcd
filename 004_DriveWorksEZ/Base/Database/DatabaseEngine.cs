/*
 * Loads one drive model at a time from a directory in which every subfolder holding a
 * Database.json counts as a model. Initialize reads that file and settles the platform. It then
 * stamps the model's name, platform number and full help-file path onto it, and keeps only the
 * blocks that platform has. The getters hand out parts of the loaded data. Those that read the
 * data throw NullReferenceException before Initialize succeeds and after Deinitialize, while
 * GetDriveModelInfo, GetDriveModelDirectory and GetBlocks return null instead.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Base.Models;

namespace Database.Engine
{
	/// <summary>
	/// Reads drive models from the drive-models directory: one folder per model holding its Database.json, and a
	/// Help folder beside them.
	/// </summary>
	public class DatabaseEngine : IDatabaseEngine
	{
		private const string DatabaseFileName = "Database.json";

		private DriveModelDatabase database;

		private string driveModelDirectory;

		private List<IBlock> blocks;

		public IEnumerable<string> GetAvailableDatabases(string directory)
		{
			// Subfolder names, sorted by name; a subfolder without Database.json is skipped.
			return Directory.GetDirectories(directory)
				.Where(d => File.Exists(Path.Combine(d, DatabaseFileName)))
				.Select(Path.GetFileName)
				.OrderBy(n => n)
				.ToList();
		}

		public Dictionary<string, IList<string>> GetAvailablePlatforms(IEnumerable<string> databaseNames, string directory)
		{
			// Reads every named model's file again on each call; a missing file throws, and a
			// repeated name makes ToDictionary throw.
			return databaseNames.ToDictionary(n => n, n => (IList<string>)Load(Path.Combine(directory, n)).Platforms);
		}

		public bool Initialize(string directory, string driveModel, string platform)
		{
			if (driveModel == null || !File.Exists(Path.Combine(directory, driveModel, DatabaseFileName)))
			{
				return false;
			}

			var modelDirectory = Path.Combine(directory, driveModel);
			var loaded = Load(modelDirectory);
			// Platforms are strings, so the match is exact: "3" is found but "03" is not.
			if (platform != null && !loaded.Platforms.Contains(platform))
			{
				return false;
			}

			// With no platform asked for, the highest wins: Platforms "1", "3", "2" gives 3.
			// int.Parse throws on a non-numeric entry, and Max throws on an empty list.
			var platformNumber = platform == null ? loaded.Platforms.Max(int.Parse) : int.Parse(platform);
			loaded.DriveModel.DatabaseName = driveModel;
			loaded.DriveModel.DwezPlatform = platformNumber;
			// The help file name from the data becomes a path in the Help folder beside the model
			// folders.
			loaded.DriveModel.HelpFile = Path.Combine(directory, "Help", loaded.DriveModel.HelpFile);

			// Nothing is assigned until every check has passed, so a false return leaves the
			// earlier model loaded.
			database = loaded;
			driveModelDirectory = modelDirectory;
			// For platform 2, a block with MinPlatform 3 is dropped, and one with MinPlatform 1 or
			// 2 is kept.
			blocks = loaded.Blocks.Where(b => b.MinPlatform <= platformNumber).ToList<IBlock>();
			return true;
		}

		public void Deinitialize()
		{
			database = null;
			driveModelDirectory = null;
			blocks = null;
		}

		public DriveModel GetDriveModelInfo()
		{
			return database?.DriveModel;
		}

		public string GetDriveModelDirectory()
		{
			return driveModelDirectory;
		}

		public IEnumerable<KeyValuePair<string, string>> GetStatusParameterNames()
		{
			return database.StatusParameterNames;
		}

		public IEnumerable<IBlock> GetBlocks()
		{
			return blocks;
		}

		public IEnumerable<IBlockTab> GetBlockTabs()
		{
			return database.BlockTabs;
		}

		public IEnumerable<IBlockSubTab> GetBlockSubTabs()
		{
			return database.BlockSubTabs;
		}

		public IEnumerable<SubroutinePortInfo> GetSubroutinePorts()
		{
			return database.SubroutinePorts;
		}

		public IEnumerable<ISpecialConnection> GetSpecialConnections()
		{
			return database.SpecialConnections;
		}

		public IEnumerable<string> GetConnectionParameterIds()
		{
			return database.ConnectionParameterIds;
		}

		public IEnumerable<IScanTimeConnectionLimit> GetScanTimeConnectionLimits()
		{
			return database.ScanTimeConnectionLimits;
		}

		public IEnumerable<AnalogOutputInfo> GetAnalogOutputs()
		{
			return database.AnalogOutputs;
		}

		public IEnumerable<AnalogOutputParameterRelationship> GetAnalogOutputParameterRelationships()
		{
			return database.AnalogOutputParameterRelationships;
		}

		public string GetAnalogOutputParameterId(string selectValue)
		{
			return database.AnalogOutputs.FirstOrDefault(a => a.SelectValueString == selectValue)?.ParameterId;
		}

		public string GetAnalogOutputSelectValue(string parameterId)
		{
			return database.AnalogOutputs.FirstOrDefault(a => a.ParameterId == parameterId)?.SelectValueString;
		}

		public int GetAnalogOutputSelectValueOrder(string parameterId)
		{
			// 0 when no output has this select parameter; real places count from 1.
			return database.AnalogOutputs.FirstOrDefault(a => a.ParameterId == parameterId)?.Order ?? 0;
		}

		public IEnumerable<string> GetParametersToReset()
		{
			return database.ParametersToReset;
		}

		public IEnumerable<DatabaseParameterInfo> GetDatabaseParameters()
		{
			return database.DatabaseParameters;
		}

		private static DriveModelDatabase Load(string modelDirectory)
		{
			return JsonDataFile.Read<DriveModelDatabase>(Path.Combine(modelDirectory, DatabaseFileName));
		}
	}
}
