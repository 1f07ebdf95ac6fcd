/*
 * Tests the communication engine and its Modbus frame helpers. They check exact TCP and RTU frame
 * bytes and that a reply with a bad check is refused. They also cover the simulated drive
 * (composed through MEF over the shipped model data), a USB connection with no port chosen, and an
 * Ethernet drive on a loopback listener that answers late. The simulation test needs the database
 * and parameter engines loaded before it asks the communication engine for registers, because it
 * finds every register through them.
 */
using Communication.Engine;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.CustomExceptions;
using DriveWorksEZ.Base.Enums;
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
		[Fact]
		public void ModbusFrames_MatchKnownFrames()
		{
			// MBAP header: transaction 1, protocol 0, 6 bytes follow, unit 0x11; then read 3 registers from 0x006B.
			Assert.Equal(new byte[] { 0x00, 0x01, 0x00, 0x00, 0x00, 0x06, 0x11, 0x03, 0x00, 0x6B, 0x00, 0x03 }, ModbusFrame.ToTcp(1, 0x11, ModbusFrame.Read(0x6B, 3)));
			// RTU frame for address 1, read 10 registers from 0: the six request bytes, then the
			// two CRC bytes C5 CD computed over them.
			Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, ModbusFrame.ToRtu(1, ModbusFrame.Read(0, 10)));

			// ToRtu wraps a reply PDU (function 3, byte count 2, value 0x002A) in the address and
			// CRC, and ReadRtuReply strips them again to give back the PDU alone.
			var reply = ModbusFrame.ToRtu(1, new byte[] { 0x03, 0x02, 0x00, 0x2A });
			Assert.Equal(new byte[] { 0x03, 0x02, 0x00, 0x2A }, ModbusFrame.ReadRtuReply(new MemoryStream(reply)));
			// Flipping every bit of the last CRC byte makes the check fail, so ReadRtuReply gives
			// null instead of throwing.
			reply[^1] ^= 0xFF;
			Assert.Null(ModbusFrame.ReadRtuReply(new MemoryStream(reply)));
			// A write's reply echoes its address and value.
			Assert.Equal(ModbusFrame.WriteSingle(5, 7), ModbusFrame.ReadRtuReply(new MemoryStream(ModbusFrame.ToRtu(1, ModbusFrame.WriteSingle(5, 7)))));
		}

		[Fact]
		public void Simulation_DriveAnswersItsStatusAndReadsBackWrites()
		{
			// Composed the way the program composes the engines, over the shipped drive-model data.
			using var container = new CompositionContainer(new AssemblyCatalog(typeof(ICommunicationEngine).Assembly));
			var database = container.GetExportedValue<IDatabaseEngine>();
			var parameters = container.GetExportedValue<IParameterEngine>();
			// Platform "2" is loaded first, because every register below is found through the
			// loaded model's status names and parameters.
			DriveModelDataTests.Load(database, parameters, "2");
			// Each status value is either a register number as text (PRODCODE, parsed below) or a
			// parameter name that the parameter engine turns into a register.
			var status = database.GetStatusParameterNames().ToDictionary(p => p.Key, p => p.Value);
			// The communication engine comes from the same container only after the model is
			// loaded.
			var engine = container.GetExportedValue<ICommunicationEngine>();
			Assert.Equal(CommunicationInitializeResult.SUCCESS, engine.Initialize(new ConnectionInitializationProperties { ConnectionMethod = ConnectionMethod.Simulation }));
			Assert.True(engine.IsSimulationActive);
			Assert.True(engine.Connect(new ConnectionInfo(null, 1, 1000)));

			Assert.True(engine.GetRegisterValue(parameters.GetMonitorParameterRegister(status["DRVSTAT"]), false, out var driveStatus, false));
			// Only bit 5 (value 32) of the drive status is checked; the other bits may hold
			// anything.
			Assert.Equal(1 << 5, driveStatus & (1 << 5));
			Assert.True(engine.GetRegisterValue(parameters.GetMonitorParameterRegister(status["DRVCPULOAD"]), false, out var cpuLoad, false));
			Assert.NotEqual(0, cpuLoad);
			Assert.True(engine.GetRegisterValue(parameters.GetMonitorParameterRegister(status["DWEZPLTFRM"]), false, out var platform, false));
			// The platform register reports 2, the platform that was loaded.
			Assert.Equal(2, platform);
			Assert.True(engine.GetContinuousRegisterValues(int.Parse(status["PRODCODE"]), false, 3, out var productCode));
			// Three registers give six bytes, read as the ASCII text "PX0500".
			Assert.Equal("PX0500", Encoding.ASCII.GetString(productCode));

			var accel = parameters.GetParameterInfo("C1-01");
			Assert.True(engine.SetParameterValue(accel, false, 250));
			Assert.True(engine.GetParameterValue(accel, false, out var written));
			Assert.Equal(250, written);
			var checksum = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
			var checksumRegister = parameters.GetParameterInfo(status["CHKSUM"]).RegisterNumber;
			// Eight bytes go into four consecutive registers from the checksum register, and
			// reading four registers back gives the same eight bytes.
			Assert.True(engine.SetContinuousRegisterValues(checksumRegister, true, checksum));
			Assert.True(engine.GetContinuousRegisterValues(checksumRegister, true, 4, out var readBack));
			Assert.Equal(checksum, readBack);

			// After Deinitialize the engine is neither simulating nor connected, and
			// StartSimulation is refused.
			engine.Deinitialize();
			Assert.False(engine.IsSimulationActive);
			Assert.False(engine.GetIsConnected());
			Assert.False(engine.StartSimulation(0, 500));
		}

		[Fact]
		public void Connect_UsbPortNotThere_FailsWithoutThrowing()
		{
			// A bare CommunicationEngine is used here, without the container or a loaded model.
			var engine = new CommunicationEngine();
			// No port selected, as on a computer that lists none.
			engine.Initialize(new ConnectionInitializationProperties { ConnectionMethod = ConnectionMethod.USB, SelectedComPort = null, BaudRate = 9600 });

			// A missing port makes Connect return false rather than throw, and the engine stays
			// disconnected.
			Assert.False(engine.Connect(new ConnectionInfo(null, 1, 200)));
			Assert.False(engine.GetIsConnected());
		}

		[Fact]
		public void Request_DriveAnswersLate_TimesOutAndLateRepliesArePassedOver()
		{
			// Accepts the connection and answers only after the requests timed out.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			// Port 0 makes the system pick a free port, which is then given to the engine.
			listener.Start();
			try
			{
				var engine = new CommunicationEngine { Port = ((IPEndPoint)listener.LocalEndpoint).Port };
				engine.Initialize(new ConnectionInitializationProperties { ConnectionMethod = ConnectionMethod.Ethernet });
				// The 200 ms timeout is what lets the two requests below give up while the
				// listener stays silent.
				Assert.True(engine.Connect(new ConnectionInfo("127.0.0.1", 1, 200)));
				// The drive side is accepted only after Connect, and it never answers the first
				// two requests in time.
				using var drive = listener.AcceptTcpClient();
				// A timed-out read throws ConnectionTimeoutException, while the timed-out write
				// that follows only returns false.
				Assert.Throws<ConnectionTimeoutException>(() => engine.GetRegisterValue(0x0020, false, out _, false));
				Assert.False(engine.SetRegisterValue(0x0020, false, 1));

				// The late replies to both are passed over for the reply to the next request.
				drive.GetStream().Write(ModbusFrame.ToTcp(1, 1, new byte[] { 0x03, 0x02, 0x00, 0x09 }).Concat(ModbusFrame.ToTcp(2, 1, ModbusFrame.WriteSingle(0x0020, 1))).Concat(ModbusFrame.ToTcp(3, 1, ModbusFrame.WriteSingle(0x0020, 2))).ToArray());
				// The three replies carry transaction ids 1, 2 and 3, in the order the requests
				// were sent. The write of 2 succeeds only if the engine skips ids 1 and 2 and
				// matches id 3, whose echo has value 2.
				Assert.True(engine.SetRegisterValue(0x0020, false, 2));
				engine.Deinitialize();
			}
			finally
			{
				// Stopping in finally frees the port even when an assertion fails.
				listener.Stop();
			}
		}
	}
}
