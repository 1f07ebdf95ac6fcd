using Communication.Engine;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.CustomExceptions;
using DriveWorksEZ.Base.Enums;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace DriveWorksEZ.Tests
{
	public class CommunicationEngineTests
	{
		/// <summary>
		/// Parameter registers of the test drive model; a parameter's monitor register lies 0x100 above it.
		/// </summary>
		private static readonly Dictionary<string, int> Registers = new Dictionary<string, int>
		{
			["PRODCODE"] = 0x0500, ["DRVSTAT"] = 0x0020, ["DRVCPULOAD"] = 0x0021, ["DWEZPLTFRM"] = 0x0022
		};

		[Fact]
		public void ModbusFrames_MatchKnownFrames()
		{
			// MBAP header: transaction 1, protocol 0, 6 bytes follow, unit 0x11; then read 3 registers from 0x006B.
			Assert.Equal(new byte[] { 0x00, 0x01, 0x00, 0x00, 0x00, 0x06, 0x11, 0x03, 0x00, 0x6B, 0x00, 0x03 }, ModbusFrame.ToTcp(1, 0x11, ModbusFrame.Read(0x6B, 3)));
			Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, ModbusFrame.ToRtu(1, ModbusFrame.Read(0, 10)));

			var reply = ModbusFrame.ToRtu(1, new byte[] { 0x03, 0x02, 0x00, 0x2A });
			Assert.Equal(new byte[] { 0x03, 0x02, 0x00, 0x2A }, ModbusFrame.ReadRtuReply(new MemoryStream(reply)));
			reply[^1] ^= 0xFF;
			Assert.Null(ModbusFrame.ReadRtuReply(new MemoryStream(reply)));
		}

		[Fact]
		public void Simulation_DriveAnswersItsStatusAndReadsBackWrites()
		{
			var container = new CompositionContainer(new TypeCatalog(typeof(CommunicationEngine), typeof(TestDatabaseEngine), typeof(TestParameterEngine)));
			var engine = container.GetExportedValue<ICommunicationEngine>();
			Assert.Equal(CommunicationInitializeResult.SUCCESS, engine.Initialize(new ConnectionInitializationProperties { ConnectionMethod = ConnectionMethod.Simulation }));
			Assert.True(engine.IsSimulationActive);
			Assert.True(engine.Connect(new ConnectionInfo(null, 1, 1000)));

			Assert.True(engine.GetRegisterValue(0x0120, false, out var status, false));
			Assert.Equal(1 << 5, status & (1 << 5));
			Assert.True(engine.GetRegisterValue(0x0121, false, out var cpuLoad, false));
			Assert.NotEqual(0, cpuLoad);
			Assert.True(engine.GetRegisterValue(0x0122, false, out var platform, false));
			Assert.Equal(3, platform);
			Assert.True(engine.GetContinuousRegisterValues(0x0500, false, 2, out var productCode));
			Assert.Equal("EZ42", Encoding.ASCII.GetString(productCode));

			Assert.True(engine.SetParameterValue(new ParameterInfo { RegisterNumber = 0x0300 }, false, 0xA55A));
			Assert.True(engine.GetRegisterValue(0x0300, false, out var written, false));
			Assert.Equal(0xA55A, written);
			var checksum = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
			Assert.True(engine.SetContinuousRegisterValues(0x0310, true, checksum));
			Assert.True(engine.GetContinuousRegisterValues(0x0310, true, 4, out var readBack));
			Assert.Equal(checksum, readBack);

			engine.Deinitialize();
			Assert.False(engine.IsSimulationActive);
			Assert.False(engine.GetIsConnected());
			Assert.False(engine.StartSimulation(0, 500));
		}

		[Fact]
		public void Read_DriveNeverAnswers_ThrowsConnectionTimeout()
		{
			// Accepts the connection but never answers.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				var engine = new CommunicationEngine { Port = ((IPEndPoint)listener.LocalEndpoint).Port };
				engine.Initialize(new ConnectionInitializationProperties { ConnectionMethod = ConnectionMethod.Ethernet });
				Assert.True(engine.Connect(new ConnectionInfo("127.0.0.1", 1, 200)));
				Assert.Throws<ConnectionTimeoutException>(() => engine.GetRegisterValue(0x0020, false, out _, false));
				Assert.False(engine.SetRegisterValue(0x0020, false, 1));
				engine.Deinitialize();
			}
			finally
			{
				listener.Stop();
			}
		}

		private class TestDatabaseEngine : IDatabaseEngine
		{
			public bool Initialize(string directory, string driveModel, string platform) => true;

			public DriveModel GetDriveModelInfo() => new DriveModel { ProductCode = "EZ42", ProductCodeLength = 2, DwezPlatform = 3 };

			public IEnumerable<KeyValuePair<string, string>> GetStatusParameterNames() => Registers.Keys.ToDictionary(k => k, k => k);

			public IEnumerable<string> GetConnectionParameterIds() => new string[0];
		}

		private class TestParameterEngine : IParameterEngine
		{
			public ParameterInfo GetParameterInfo(string parameterName) => new ParameterInfo { Name = parameterName, RegisterNumber = Registers[parameterName] };

			public int GetMonitorParameterRegister(string parameterName) => Registers[parameterName] + 0x100;

			public bool SetParameterValue(string parameterName, int value) => false;
		}
	}
}
