/*
 * Tests the database and parameter engines on the PX500 model data in the app's drive-models
 * directory. They cover the model and platform lists, what a loaded model resolves, how the
 * platform is chosen or refused, parameter limits and signedness, the EEPROM backup, and compiling
 * a three-block diagram into the model's connection parameters. Each test composes its own
 * engines, and parameter queries need Load to have run first. Load and CompileNotDiagram are
 * static so that the communication and drive state tests can reuse them on their own engines.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Drawing;
using System.Linq;
using Compilation.Engine;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using Xunit;

namespace DriveWorksEZ.Tests
{
	/// <summary>
	/// The database and parameter engines on the drive-model data shipped beside the program.
	/// </summary>
	public class DriveModelDataTests
	{
		private const string Model = "PX500";

		private static readonly string ModelsDirectory = Directories.GetAppDriveModelsDirectoryPath();

		private readonly IDatabaseEngine database;

		private readonly IParameterEngine parameters;

		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets engines with nothing loaded
		/// yet.
		/// </summary>
		public DriveModelDataTests()
		{
			// The engines are composed the way the program composes them.
			var container = new CompositionContainer(new AssemblyCatalog(typeof(IDatabaseEngine).Assembly));
			database = container.GetExportedValue<IDatabaseEngine>();
			parameters = container.GetExportedValue<IParameterEngine>();
		}

		private void Load(string platform) => Load(database, parameters, platform);

		/// <summary>
		/// Loads the shipped model on a platform into the database and parameter engines.
		/// </summary>
		internal static void Load(IDatabaseEngine database, IParameterEngine parameters, string platform)
		{
			// The database is loaded first, because the parameter engine is initialised from the
			// directory and parameter DLL name of the loaded model.
			Assert.True(database.Initialize(ModelsDirectory, Model, platform));
			Assert.True(parameters.Initialize(database.GetDriveModelDirectory(), database.GetDriveModelInfo().ParameterDllName));
		}

		[Fact]
		public void ListsShippedModelsWithTheirPlatforms()
		{
			var names = database.GetAvailableDatabases(ModelsDirectory).ToList();

			Assert.Contains(Model, names);
			// "Help" is not listed as a model.
			Assert.DoesNotContain("Help", names);
			// PX500 offers platforms "1" and "2", in that order.
			Assert.Equal(new[] { "1", "2" }, database.GetAvailablePlatforms(names, ModelsDirectory)[Model]);
		}

		[Fact]
		public void LoadedModelResolvesItsBlocksAndStatusRegisters()
		{
			Load("2");
			var model = database.GetDriveModelInfo();
			var status = database.GetStatusParameterNames().ToDictionary(p => p.Key, p => p.Value);

			Assert.Equal(2, model.DwezPlatform);
			Assert.True(System.IO.File.Exists(model.HelpFile));
			// Every status register is a register number or a parameter of the model.
			Assert.All(status.Values, v => Assert.True(int.TryParse(v, out _) || parameters.GetParameterInfo(v) != null, v));
			foreach (var key in new[] { "DRVSTAT", "DRVCPULOAD", "DWEZPLTFRM" })
			{
				// A result of -1 means the name has no monitor register; C1-01 gives -1 below.
				Assert.NotEqual(-1, parameters.GetMonitorParameterRegister(status[key]));
			}
			// The checksum is 8 consecutive registers named on from the first, as the drive engine names them.
			var checksumName = status["CHKSUM"].Split('-');
			// A first name such as "X-01" splits into the prefix "X" and the number 1, and the
			// eight names X-01..X-08 must lie on the eight consecutive registers from the first
			// one.
			var checksumRegisters = Enumerable.Range(int.Parse(checksumName[1]), 8).Select(i => parameters.GetParameterInfo(checksumName[0] + "-" + i.ToString("D2")).RegisterNumber);
			Assert.Equal(Enumerable.Range(parameters.GetParameterInfo(status["CHKSUM"]).RegisterNumber, 8), checksumRegisters);
			// The model's checksum length must lie between 2 and 16.
			Assert.InRange(model.ChecksumLength, 2u, 16u);
			// One CONn per connection and one CONMONn per connection parameter.
			var connectionIds = database.GetConnectionParameterIds().ToList();
			// Keys starting with CON but not CONMON count the connections, which must equal
			// MaxProConnections.
			Assert.Equal(model.MaxProConnections, status.Keys.Count(k => k.StartsWith("CON") && !k.StartsWith("CONMON")));
			Assert.Equal(connectionIds.Count, status.Keys.Count(k => k.StartsWith("CONMON")));
			Assert.All(connectionIds, id => Assert.NotNull(parameters.GetParameterInfo(id)));

			var blocks = database.GetBlocks().ToList();
			Assert.All(blocks.SelectMany(b => b.ParameterIds), id => Assert.NotNull(parameters.GetParameterInfo(id)));
			// A bit parameter must sit in the register of its base parameter.
			Assert.All(blocks.SelectMany(b => b.BitParameters), bp => Assert.Equal(parameters.GetParameterInfo(bp.BaseParameterName).RegisterNumber, bp.RegisterNumber));
			// Port values are what connection parameters hold, so no two ports may share one.
			var portValues = blocks.SelectMany(b => b.Ports).Select(p => p.Value).Concat(database.GetSpecialConnections().SelectMany(s => new[] { s.WriteValue, s.ReadValue })).ToList();
			// Any shared value would make the distinct count smaller than the full count.
			Assert.Equal(portValues.Count, portValues.Distinct().Count());
			// Each block's sub-tab must exist and belong to the block's own tab.
			Assert.All(blocks, b => Assert.Contains(database.GetBlockSubTabs(), st => st.Id == b.BlockSubTabId && st.BlockTabId == b.BlockTabId));
		}

		[Fact]
		public void PlatformDecidesTheBlocksAndAnUnknownPlatformIsRefused()
		{
			Assert.True(database.Initialize(ModelsDirectory, Model, "1"));
			var platformOneBlocks = database.GetBlocks().Select(b => b.Id).ToList();
			// A null platform loads the latest one, which is platform 2.
			Assert.True(database.Initialize(ModelsDirectory, Model, null));
			var latestBlocks = database.GetBlocks().Select(b => b.Id).ToList();

			Assert.Equal(2, database.GetDriveModelInfo().DwezPlatform);
			Assert.True(latestBlocks.Count > platformOneBlocks.Count);
			// Platform 2 has more blocks than platform 1 and keeps every block of platform 1.
			Assert.Empty(platformOneBlocks.Except(latestBlocks));
			Assert.False(database.Initialize(ModelsDirectory, Model, "3"));
			Assert.False(database.Initialize(ModelsDirectory, "NoSuchModel", "1"));
			// A refused model leaves the loaded one in place.
			Assert.Equal(latestBlocks, database.GetBlocks().Select(b => b.Id));
		}

		[Fact]
		public void ParameterValueIsSetOnlyWithinItsLimits()
		{
			Load("1");
			var accel = parameters.GetParameterInfo("C1-01");

			// The maximum is accepted, while one above the maximum and one below the minimum are
			// refused and leave the value at the maximum.
			Assert.True(parameters.SetParameterValue("C1-01", accel.MaxValue));
			Assert.False(parameters.SetParameterValue("C1-01", accel.MaxValue + 1));
			Assert.False(parameters.SetParameterValue("C1-01", accel.MinValue - 1));
			Assert.Equal(accel.MaxValue, parameters.GetParameterInfo("C1-01").CurrentValue);
			// An unknown parameter name is refused.
			Assert.False(parameters.SetParameterValue("XX-99", 1));
			// A raw register value read off the drive is taken as signed for a signed parameter.
			Assert.True(parameters.SetParameterValue("H3-04", 0xFFFF));
			// 0xFFFF is stored as -1 for the signed parameter H3-04.
			Assert.Equal(-1, parameters.GetParameterInfo("H3-04").CurrentValue);
			Assert.Equal(-1, parameters.GetMonitorParameterRegister("C1-01"));
		}

		[Fact]
		public void EepromBackupRestoresTheValuesOnAFreshLoad()
		{
			Load("1");
			parameters.SetParameterValue("C1-01", 250);
			parameters.SetParameterValue("H3-03", -500);
			var backup = parameters.BackupEeprom();

			// After Deinitialize there is nothing to back up, so BackupEeprom gives null.
			parameters.Deinitialize();
			Assert.Null(parameters.BackupEeprom());
			Load("1");
			// A fresh load brings C1-01 back to its shipped default of 100.
			Assert.Equal(100, parameters.GetParameterInfo("C1-01").CurrentValue);
			parameters.RestoreEeprom(backup);

			Assert.Equal(250, parameters.GetParameterInfo("C1-01").CurrentValue);
			Assert.Equal(-500, parameters.GetParameterInfo("H3-03").CurrentValue);
			// Backing up again after the restore gives a value equal to the first backup.
			Assert.Equal(backup, parameters.BackupEeprom());
		}

		[Fact]
		public void DiagramOfShippedBlocksCompilesIntoTheModelsConnectionParameters()
		{
			Load("2");

			var (blocks, result) = CompileNotDiagram(new CompilationEngine(), database);

			var ids = database.GetConnectionParameterIds().ToList();
			// The four connectors take the first four connection parameter ids, in order.
			Assert.Equal(ids.Take(4), result.CompiledConnectors.Select(c => c.ParameterId));
			// The expected values are S1's port, NOT's first and last ports, then the relay's
			// port, in the order of the links.
			Assert.Equal(new[] { blocks[0].Ports.Single().Value, blocks[1].Ports.First().Value, blocks[1].Ports.Last().Value, blocks[2].Ports.Single().Value },
				result.CompiledConnectors.Select(c => c.RegisterValue));
			Assert.Equal(2, result.CompiledConnections.Count);
			// The fifth connection parameter id is the next free one.
			Assert.Equal(ids[4], result.NextAvailableRegister);
			// The drive engine writes the connectors to consecutive registers, closed by the next one.
			var registers = result.CompiledConnectors.Select(c => c.ParameterId).Append(result.NextAvailableRegister).Select(id => parameters.GetParameterInfo(id).RegisterNumber).ToList();
			// The four connector registers and the next one must be five consecutive register
			// numbers.
			Assert.Equal(Enumerable.Range(registers[0], 5), registers);
		}

		/// <summary>
		/// Compiles terminal S1 -> NOT -> relay M1 of the loaded model's template blocks, as the program's compile does.
		/// </summary>
		internal static (IBlock[] Blocks, CompilationResult Result) CompileNotDiagram(ICompilationEngine compiler, IDatabaseEngine database)
		{
			// The engine is initialised with the model's own templates, special connections and
			// connection parameter ids, so the compiled values are those of the model.
			compiler.Initialize(database.GetBlocks(), database.GetSpecialConnections(), database.GetConnectionParameterIds());
			var blocks = new[] { Place(database, 1, 1), Place(database, 11, 2), Place(database, 20, 3) };
			// Port ids: S1 port 1 feeds NOT port 1, and NOT port 2 feeds relay port 1.
			var links = new List<IBlockLink> { Link(blocks[0], 1, blocks[1], 1), Link(blocks[1], 2, blocks[2], 1) };
			var groups = new List<BlockGroup> { new BlockGroup(1, false, blocks, links) };
			// PreCompile must report no errors before CompileConnections runs.
			Assert.Empty(compiler.PreCompile(groups));
			// Room is the model's standard connection limit, with 4 and compiler mode 0 passed as
			// the remaining arguments.
			var result = compiler.CompileConnections(groups, database.GetDriveModelInfo().MaxStdConnections, 4, 0);
			Assert.True(result.Successful);
			return (blocks, result);
		}

		private static IBlock Place(IDatabaseEngine database, int templateId, int number)
		{
			// The template must be a DatabaseBlock, or the cast throws. Its Ports list is shared
			// by reference with the copy.
			var template = (DatabaseBlock)database.GetBlocks().Single(b => b.Id == templateId);
			return new DatabaseBlock { Id = template.Id, Number = number, DisplayName = template.DisplayName, UseOnce = template.UseOnce, Position = new PointF(100 * number, 100), Ports = template.Ports };
		}

		private static TestLink Link(IBlock source, int sourcePortId, IBlock target, int targetPortId)
		{
			return new TestLink(source, source.Ports.Single(p => p.Id == sourcePortId), target, target.Ports.Single(p => p.Id == targetPortId));
		}
	}
}
