/*
 * Runs the drive state engine's jobs against a simulated drive: download, monitoring, upload of
 * related parameters, erase, export and import of download parameters, and Ethernet verification.
 * DriveJobTests composes fresh engines for each test, loads PX500 platform 2 and builds the status
 * map of register and parameter entries. It then initialises the drive state engine with a
 * software id, a user id and a scan time. Tests set up and check the drive by reading and writing
 * its registers through the communication engine from the same container that the drive state
 * engine uses.
 */
using Communication.Engine;
using DriveSimulator;
using DriveState.Engine;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using Xunit;

namespace DriveWorksEZ.Tests
{
	/// <summary>
	/// The drive jobs, through the engines composed as the program composes them, on the shipped PX500 data and the
	/// simulated drive. The jobs over Ethernet wait for the drive, so they run beside the others in a class of their own.
	/// </summary>
	public abstract class DriveJobTests : IDisposable
	{
		/// <summary>
		/// The one user id 12345678 is also set below, and a download splits it into USERID 123 and
		/// CUSTNO 45678.
		/// </summary>
		protected static readonly List<string> Users = new List<string> { "12345678" };

		protected readonly CompositionContainer container;

		protected readonly IDatabaseEngine database;

		protected readonly IParameterEngine parameters;

		protected readonly ICommunicationEngine communication;

		protected readonly IDriveStateEngine engine;

		protected readonly DriveModel model;

		protected readonly Dictionary<string, IParameter> status = new Dictionary<string, IParameter>();

		protected readonly List<NotificationPopupType> popups = new List<NotificationPopupType>();

		protected DriveJobTests()
		{
			// TestConsole, whose methods do nothing, is added to the catalog beside the engine
			// assemblies.
			container = new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(IDriveStateEngine).Assembly),
				new AssemblyCatalog(typeof(DriveStateEngine).Assembly), new AssemblyCatalog(typeof(Compilation.Engine.CompilationEngine).Assembly),
				new TypeCatalog(typeof(TestConsole))));
			database = container.GetExportedValue<IDatabaseEngine>();
			parameters = container.GetExportedValue<IParameterEngine>();
			communication = container.GetExportedValue<ICommunicationEngine>();
			engine = container.GetExportedValue<IDriveStateEngine>();
			DriveModelDataTests.Load(database, parameters, "2");
			model = database.GetDriveModelInfo();
			// A numeric status entry is a register, any other a parameter of the model.
			foreach (var pair in database.GetStatusParameterNames())
			{
				status.Add(pair.Key, int.TryParse(pair.Value, out var register) ? new ParameterInfo { RegisterNumber = register } : parameters.GetParameterInfo(pair.Value));
			}
			// The drive state engine is initialised with the model and the status map before
			// events are attached and ids are set.
			engine.Initialize(model, status);
			engine.NotificationPopupEvent += (sender, type) => popups.Add(type);
			// A download later writes these values: SWID 77, the user id as 123 and 45678, and
			// SCANTIME 4.
			engine.SetSoftwareId(77);
			engine.SetUserId(12345678);
			engine.SetScanTime(4);
		}

		public void Dispose()
		{
			// Teardown runs in the reverse order of use: the drive state engine first, then the
			// communication engine, then the container.
			engine.Deinitialize();
			communication.Deinitialize();
			container.Dispose();
		}

		/// <summary>
		/// Compiles terminal S1 -> NOT -> relay M1 of the shipped template blocks and saves it with the blocks'
		/// parameters, as the program's compile does.
		/// </summary>
		protected (CompilationResult, List<ParameterInfo>) CompileAndSave()
		{
			var (blocks, result) = DriveModelDataTests.CompileNotDiagram(container.GetExportedValue<ICompilationEngine>(), database);
			// The related parameters are those named by the templates of the three placed blocks.
			var templates = database.GetBlocks().Where(b => blocks.Any(p => p.Id == b.Id)).ToList();
			var related = parameters.GetAllParameterInfo(templates.SelectMany(b => b.ParameterIds)).ToList();
			foreach (var hidden in templates.SelectMany(b => b.HiddenParameterIdsAndValues))
			{
				// Single throws if a hidden parameter is not among the related ones.
				var parameter = related.Single(p => p.Name == hidden.Key);
				parameter.IsHidden = true;
				parameter.HiddenSetValue = hidden.Value;
				// A hidden parameter's current value is forced to its set value, so a download
				// writes that value.
				parameter.CurrentValue = hidden.Value;
			}
			engine.SaveCompilationData(result, related);
			return (result, related);
		}

		protected void ConnectSimulation()
		{
			// Simulation needs no address or port; the 1000 ms timeout applies to each request.
			Assert.Equal(ConnectResult.Success, engine.Connect(new ConnectionInitializationProperties { ConnectionMethod = ConnectionMethod.Simulation, DeviceAddress = 1, Timeout = 1000 }, Users));
		}

		/// <summary>
		/// A drive of the loaded model answering on 127.0.0.1, its platform and status where the model reads them.
		/// </summary>
		protected SimulatedDrive StartDrive(int platform)
		{
			// Finds the monitor register of a status entry's parameter.
			int Monitor(string key) => parameters.GetMonitorParameterRegister(status[key].Name);
			// The drive copies the model's product code and status registers so that verification
			// can pass, and the platform is given by each test.
			return new SimulatedDrive(new SimulatedDriveModel
			{
				ProductCode = model.ProductCode,
				ProductCodeRegister = status["PRODCODE"].RegisterNumber,
				Platform = platform,
				PlatformRegister = Monitor("DWEZPLTFRM"),
				StatusRegister = Monitor("DRVSTAT"),
				CpuLoadRegister = Monitor("DRVCPULOAD")
			});
		}

		protected ConnectResult ConnectEthernet(SimulatedDrive drive)
		{
			((CommunicationEngine)communication).Port = drive.Port;
			// The port is set on the concrete engine before connecting; the cast throws if the
			// container gives another implementation.
			return engine.Connect(new ConnectionInitializationProperties { ConnectionMethod = ConnectionMethod.Ethernet, DriveIpAddress = "127.0.0.1", DeviceAddress = 1, Timeout = 1000 }, Users);
		}

		protected ushort Read(string parameterName) => Read(parameters.GetParameterInfo(parameterName));

		protected ushort Read(IParameter parameter)
		{
			Assert.True(communication.GetRegisterValue(parameter.RegisterNumber, false, out var value, false));
			return value;
		}

		protected void Write(string parameterName, int value) => Write(parameters.GetParameterInfo(parameterName), value);

		protected void Write(IParameter parameter, int value)
		{
			// The value is cast to ushort, so -1 is written as 0xFFFF.
			Assert.True(communication.SetRegisterValue(parameter.RegisterNumber, false, (ushort)value));
		}

		private class TestConsole : IOutputConsole
		{
			public void Print(string text)
			{
			}

			public void Clear()
			{
			}
		}
	}

	public class DriveStateEngineTests : DriveJobTests
	{
		[Fact]
		public void Download_WritesTheProgramIdsChecksumAndRelatedParametersPerOption()
		{
			var (compiled, related) = CompileAndSave();
			var ids = database.GetConnectionParameterIds().ToList();
			ConnectSimulation();
			// The end of a longer program the drive ran before, and its program enabled.
			Write(ids[4], 0x1234);
			// Connection parameters 5 and 6 lie beyond the four compiled connectors.
			Write(ids[5], 0x1234);
			Write(status["PROGEN"], 1);
			var inversion = related.Single(p => p.Name == "H2-07");
			inversion.CurrentValue = 3;

			Assert.Equal(DownloadResult.Success, engine.Download(DownloadOption.ControlAndConnectionHeader, false));
			// The download writes the four connector values and clears the two leftover parameters
			// to 0.
			Assert.Equal(compiled.CompiledConnectors.Select(c => c.RegisterValue).Concat(new[] { 0, 0 }), ids.Take(6).Select(id => (int)Read(id)));
			Assert.Equal(0, Read(status["PROGEN"]));
			Assert.Equal(77, Read(status["SWID"]));
			// The user id 12345678 is split: 12345678 / 100000 = 123 goes to USERID, and the
			// remainder 45678 goes to CUSTNO.
			Assert.Equal(123, Read(status["USERID"]));
			Assert.Equal(45678, Read(status["CUSTNO"]));
			Assert.Equal(4, Read(status["SCANTIME"]));
			// Eight registers hold the 16 bytes of the MD5 checksum.
			Assert.True(communication.GetContinuousRegisterValues(status["CHKSUM"].RegisterNumber, true, 8, out var checksum));
			Assert.Equal(compiled.CheckSum, checksum);
			// A hidden parameter gets its set value.
			Assert.Equal(15, Read("H1-01"));
			Assert.Equal(3, Read(inversion));

			// The program alone leaves the drive's parameters; monitoring refuses them when they differ.
			inversion.CurrentValue = 1;
			// The program holds 1 while the drive still holds 3.
			Assert.Equal(DownloadResult.Success, engine.Download(DownloadOption.All, false));
			Assert.Equal(3, Read(inversion));
			// Because the drive's 3 differs from the program's 1, ConnectionHeaderOnly is refused
			// with RelatedParamMismatch.
			Assert.Equal(DownloadResult.RelatedParamMismatch, engine.Download(DownloadOption.ConnectionHeaderOnly, false));
			Assert.Equal(DownloadResult.Success, engine.Download(DownloadOption.UploadOnly, false));
			// UploadOnly copied the drive's value 3 back into the program's parameter.
			Assert.Equal(3, inversion.CurrentValue);

			// A drive that no longer answers fails the download at the connection parameters.
			communication.Disconnect();
			// After the disconnect, the download fails at the connection parameters.
			Assert.Equal(DownloadResult.ConnectionParamError, engine.Download(DownloadOption.All, true));
		}

		[Fact]
		public void Monitoring_ShowsTheLinksLiveValuesAndCpuLoadUntilDisconnected()
		{
			var (compiled, _) = CompileAndSave();
			var cpuLoads = new List<double>();
			engine.CpuLoadUpdated += (sender, load) => { lock (cpuLoads) cpuLoads.Add(load); };
			ConnectSimulation();
			// Each connection is monitored at the CONMON register named by its source connector's
			// number.
			var monitors = compiled.CompiledConnections.Select(c => status["CONMON" + c.SourceConnector.ConnectionNumber].RegisterNumber).ToList();
			var links = compiled.CompiledConnections.Select(c => c.Link).ToList();
			// Each monitor is two registers, high word first, in hundredths of a percent.
			Assert.True(communication.SetContinuousRegisterValues(monitors[0], false, new byte[] { 0, 0, 0x11, 0xD7 }));
			// 0x000011D7 is 4567, shown as 45.67%, and 0x00011170 is 65536 + 4464 = 70000, shown
			// as 700.00%.
			Assert.True(communication.SetContinuousRegisterValues(monitors[1], false, new byte[] { 0, 1, 0x11, 0x70 }));

			var differs = 0;
			engine.DifferentRelatedParametersDetectedEvent += (sender, e) => differs++;

			// The drive's parameters are not the program's until a download.
			Assert.True(engine.SetMonitoringMode(false, Users, false));
			// The first switch to monitoring raises exactly one differing-parameters event,
			// because nothing has been downloaded yet.
			Assert.Equal(1, differs);
			Assert.Equal(DownloadResult.Success, engine.Download(DownloadOption.ControlAndConnectionHeader, false));
			Assert.True(engine.SetMonitoringMode(true));
			// Live values are filled in asynchronously, so this polls for up to 3 seconds; on
			// failure the message shows both current values.
			Assert.True(SpinWait.SpinUntil(() => links[0].LiveData == "45.67%" && links[1].LiveData == "700.00%", 3000), links[0].LiveData + " " + links[1].LiveData);
			// The lock is needed because CpuLoadUpdated adds to the list from another thread.
			lock (cpuLoads)
			{
				Assert.Contains(0.125, cpuLoads);
			}

			Assert.True(engine.Disconnect());
			Assert.False(communication.GetIsConnected());
			// After disconnecting, every link shows "xxx.xx%".
			Assert.All(links, l => Assert.Equal("xxx.xx%", l.LiveData));
		}

		[Fact]
		public void Upload_TakesTheRelatedParametersFromTheDriveWithinTheirLimits()
		{
			ConnectSimulation();
			var accel = parameters.GetParameterInfo("C1-01");
			var decel = parameters.GetParameterInfo("C1-02");
			// Only these two parameters are uploaded.
			engine.SetRelatedParameters(new[] { accel, decel });
			Write(accel, 250);
			Write(decel, 300);

			Assert.True(engine.UploadRelatedParameters());
			Assert.Equal(250, parameters.GetParameterInfo("C1-01").CurrentValue);
			Assert.Equal(300, parameters.GetParameterInfo("C1-02").CurrentValue);
			Assert.Equal(300, decel.CurrentValue);

			Write(decel, (ushort)(decel.MaxValue + 1));
			// One value above the maximum fails the whole upload, and C1-02 keeps 300.
			Assert.False(engine.UploadRelatedParameters());
			Assert.Equal(300, parameters.GetParameterInfo("C1-02").CurrentValue);

			// A sync whose read fails keeps the value.
			communication.Disconnect();
			engine.SyncParameterValue(accel);
			Assert.Equal(250, accel.CurrentValue);
			Assert.Equal(250, parameters.GetParameterInfo("C1-01").CurrentValue);
		}

		[Fact]
		public void Erase_InitializesTheDriveAndRestoresPasswordAndAccessLevel()
		{
			ConnectSimulation();
			// A password and an access level are set before the erase, so the test can check that
			// the erase puts them back.
			Write(status["DRVPASS"], 1234);
			Write(status["ACCESSLVL"], 2);

			Assert.True(engine.EraseDriveProgram());
			// After the erase, DRVINIT holds the model's init code.
			Assert.Equal(model.DriveInitCode, Read(status["DRVINIT"]));
			Assert.Equal(1234, Read(status["DRVPASS"]));
			Assert.Equal(2, Read(status["ACCESSLVL"]));
		}

		[Fact]
		public void ExportedDownloadParametersNameWhatADownloadWrites_AndAnImportGivesThemBack()
		{
			var (compiled, related) = CompileAndSave();

			var exported = engine.ExportDownloadParameters();
			// Related parameters are exported by name, in the order they were saved.
			Assert.Equal(related.Select(p => p.Name), exported.RelatedParameters.Select(p => p.Address));
			Assert.All(exported.ConnectionParameters, p => Assert.Equal(parameters.GetParameterInfo(p.Address).RegisterNumber, p.Register));
			var values = exported.ConnectionParameters.ToDictionary(p => p.Address, p => (int)p.Value);
			// The five exported connection values are the four connector values followed by 0 for
			// the next parameter.
			Assert.Equal(compiled.CompiledConnectors.Select(c => c.RegisterValue).Append(0), database.GetConnectionParameterIds().Take(5).Select(id => values[id]));
			Assert.Equal(new[] { 77, 123, 45678, 4 }, new[] { "SWID", "USERID", "CUSTNO", "SCANTIME" }.Select(k => values[status[k].Name]));
			// The checksum in eight registers, named on from the first, high byte first.
			var checksum = status["CHKSUM"].Name.Split('-');
			// Each pair of checksum bytes forms one register value, so bytes 0x12 and 0x34 give
			// 0x1234.
			Assert.Equal(Enumerable.Range(0, 8).Select(i => compiled.CheckSum[i * 2] << 8 | compiled.CheckSum[i * 2 + 1]),
				Enumerable.Range(int.Parse(checksum[1]), 8).Select(i => values[checksum[0] + "-" + i.ToString("D2")]));

			// A project opened again holds the parameters of its last download.
			engine.Initialize(model, status);
			engine.ImportDownloadParameters(exported);
			// Import keeps the same object rather than a copy, and a later export returns its
			// connection parameters.
			Assert.Same(exported, engine.GetLoadedDownloadParameters());
			Assert.Same(exported.ConnectionParameters, engine.ExportDownloadParameters().ConnectionParameters);
		}
	}

	public class DriveStateEngineEthernetTests : DriveJobTests
	{
		[Fact]
		public void Ethernet_VerifiesTheDriveAndRefusesAnotherProgramUntilOverwritten()
		{
			CompileAndSave();
			// The drive runs at the model's own platform.
			using var drive = StartDrive(model.DwezPlatform);
			var disabled = 0;
			engine.DwezIsDisabledEvent += (sender, e) => disabled++;
			var accel = parameters.GetParameterInfo("C1-01");

			Assert.Equal(ConnectResult.DriveWorksNotEnabled, ConnectEthernet(drive));
			// A drive that is not enabled refuses the connection once, raises the disabled event
			// once, and still answers the write of the enable value that follows.
			Assert.Equal(1, disabled);
			Write(status["DWEZEN"], model.EnableValue);
			Assert.Equal(ConnectResult.Success, engine.VerifyConnection(Users));
			// After verification, the supported connection count is the model's professional
			// limit.
			Assert.Equal(model.MaxProConnections, engine.GetMaxSupportedConnections());

			// The drive's checksum is not the compiled program's.
			Assert.Equal(DownloadResult.DifferentProjectDetected, engine.Download(DownloadOption.ControlAndConnectionHeader, false));
			// Without the overwrite flag, the mismatched checksum stops the download before any
			// connection parameter is written.
			Assert.Equal(0, Read(database.GetConnectionParameterIds().First()));
			// A parameter write is refused for the same mismatch, and the drive keeps 0.
			Assert.Equal(WriteParameterResult.DriveMd5Mismatch, engine.ParameterWrite(accel, 250));
			Assert.Equal(0, Read(accel));
			// With the flag set, the download overwrites the drive's program, after which the
			// parameter write goes through.
			Assert.Equal(DownloadResult.Success, engine.Download(DownloadOption.ControlAndConnectionHeader, true));
			Assert.Equal(WriteParameterResult.Success, engine.ParameterWrite(accel, 250));
			Assert.Equal(250, Read(accel));

			// Another product answers at the address.
			Write(status["PRODCODE"], 'Q' << 8 | 'X');
			// 'Q' << 8 | 'X' is 0x5158, which makes the first two product-code characters "QX"
			// instead of the model's. Verification then refuses the drive, shows the
			// model-mismatch popup and disconnects.
			Assert.Equal(ConnectResult.ProductNotSupported, engine.VerifyConnection(Users));
			Assert.Equal(NotificationPopupType.ConnectionDriveModelMismatch, popups.Last());
			Assert.False(communication.GetIsConnected());
		}

		[Fact]
		public void Ethernet_DriveOfAnOlderPlatformIsRefused()
		{
			using var drive = StartDrive(model.DwezPlatform - 1);

			// A platform one below the model's platform is refused with exactly one popup, the
			// platform mismatch, and the connection is closed.
			Assert.Equal(ConnectResult.ProductNotSupported, ConnectEthernet(drive));
			Assert.Equal(NotificationPopupType.ConnectionPlatformMismatch, Assert.Single(popups));
			Assert.False(communication.GetIsConnected());
		}
	}
}
