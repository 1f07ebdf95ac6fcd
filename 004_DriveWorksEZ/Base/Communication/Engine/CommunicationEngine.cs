using DmcLib.Logging;
using DriveSimulator;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.CustomExceptions;
using DriveWorksEZ.Base.Enums;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Communication.Engine
{
	/// <summary>
	/// Talks Modbus to the drive: TCP over Ethernet, RTU over the COM port for USB, and TCP to the simulated drive on
	/// 127.0.0.1 for a simulation. The device address is the Modbus unit id.
	/// </summary>
	public class CommunicationEngine : ICommunicationEngine
	{
		private readonly object requestLock = new object();
		private ConnectionInitializationProperties properties;
		private SimulatedDrive simulatedDrive;
		private TcpClient tcpClient;
		private SerialPort serialPort;
		private Stream stream;
		private byte unitId;
		private ushort transactionId;

		public event EventHandler CmServerDeviceListNoUnavailableEvent;

		[Import] private IDatabaseEngine DatabaseEngine { get; set; }

		[Import] private IParameterEngine ParameterEngine { get; set; }

		/// <summary>
		/// The TCP port of a drive reached over Ethernet.
		/// </summary>
		public int Port { get; set; } = 502;

		public bool IsSimulationActive => simulatedDrive != null;

		/// <summary>
		/// Starts the simulated drive for a simulation; the drive model must be loaded in the database and parameter
		/// engines.
		/// </summary>
		public CommunicationInitializeResult Initialize(ConnectionInitializationProperties connectionProperties)
		{
			Deinitialize();
			properties = connectionProperties;
			if (connectionProperties.ConnectionMethod == ConnectionMethod.Simulation)
			{
				try
				{
					simulatedDrive = new SimulatedDrive(GetSimulatedDriveModel());
				}
				catch (Exception e)
				{
					EventLog.LogError("The simulated drive could not start: {0}", e);
					return CommunicationInitializeResult.SIMULATION_ENGINE_INIT_FAILURE;
				}
			}
			else if (connectionProperties.ConnectionMethod == ConnectionMethod.USB && !SerialPort.GetPortNames().Contains(connectionProperties.SelectedComPort))
			{
				CmServerDeviceListNoUnavailableEvent?.Invoke(this, EventArgs.Empty);
			}
			return CommunicationInitializeResult.SUCCESS;
		}

		public void Deinitialize()
		{
			Disconnect();
			simulatedDrive?.Dispose();
			simulatedDrive = null;
			properties = null;
		}

		/// <summary>
		/// Opening the COM port lets its UnauthorizedAccessException or IOException through to the caller.
		/// </summary>
		public bool Connect(ConnectionInfo connectionInfo)
		{
			var timeout = connectionInfo.Timeout > 0 ? connectionInfo.Timeout : Timeout.Infinite;
			unitId = (byte)connectionInfo.DeviceAddress;
			if (properties?.ConnectionMethod == ConnectionMethod.USB)
			{
				if (!SerialPort.GetPortNames().Contains(properties.SelectedComPort))
				{
					EventLog.LogError("Connecting to the drive failed: there is no serial port {0}.", properties.SelectedComPort);
					return false;
				}
				serialPort = new SerialPort(properties.SelectedComPort, properties.BaudRate) { ReadTimeout = timeout, WriteTimeout = timeout };
				serialPort.Open();
				stream = serialPort.BaseStream;
				return true;
			}
			tcpClient = new TcpClient();
			try
			{
				if (IsSimulationActive)
				{
					tcpClient.Connect(IPAddress.Loopback, simulatedDrive.Port);
				}
				else
				{
					if (!string.IsNullOrEmpty(properties?.DeviceIpAddress))
						tcpClient.Client.Bind(new IPEndPoint(IPAddress.Parse(properties.DeviceIpAddress), 0));
					tcpClient.Connect(connectionInfo.DriveIpAddress, Port);
				}
				stream = tcpClient.GetStream();
				stream.ReadTimeout = timeout;
				return true;
			}
			catch (SocketException e)
			{
				EventLog.LogError("Connecting to the drive failed: {0}", e.Message);
				Disconnect();
				return false;
			}
		}

		public bool Disconnect()
		{
			lock (requestLock)
			{
				try
				{
					stream?.Dispose();
					tcpClient?.Dispose();
					serialPort?.Dispose();
					return true;
				}
				catch (IOException e)
				{
					EventLog.LogError("Closing the connection failed: {0}", e.Message);
					return false;
				}
				finally
				{
					stream = null;
					tcpClient = null;
					serialPort = null;
				}
			}
		}

		public bool GetIsConnected()
		{
			return tcpClient?.Connected ?? serialPort?.IsOpen ?? false;
		}

		/// <summary>
		/// The connection-parameter flags of the reads and writes change nothing on the wire: those registers are
		/// addressed like any other.
		/// </summary>
		public bool GetRegisterValue(int registerAddress, bool isConnectionParameter, out ushort value, bool suppressComErrors)
		{
			var success = ReadRegisters(registerAddress, 1, suppressComErrors, out var data);
			value = success ? (ushort)ModbusFrame.GetUInt16(data, 0) : (ushort)0;
			return success;
		}

		public bool SetRegisterValue(int registerNumber, bool isConnectionParameter, ushort value)
		{
			return Write(ModbusFrame.WriteSingle(registerNumber, value));
		}

		public bool GetParameterValue(ParameterInfo parameter, bool isConnectionParameter, out ushort value)
		{
			return GetRegisterValue(parameter.RegisterNumber, isConnectionParameter, out value, false);
		}

		public bool SetParameterValue(ParameterInfo parameter, bool isConnectionParameter, ushort value)
		{
			return SetRegisterValue(parameter.RegisterNumber, isConnectionParameter, value);
		}

		/// <summary>
		/// The data are the registers' bytes, high byte first.
		/// </summary>
		public bool GetContinuousRegisterValues(int registerAddress, bool areConnectionParameters, uint noOfRegisters, out byte[] data)
		{
			return ReadRegisters(registerAddress, noOfRegisters, false, out data);
		}

		public bool SetContinuousRegisterValues(int startRegisterAddress, bool areConnectionParameters, byte[] data)
		{
			return Write(ModbusFrame.WriteMultiple(startRegisterAddress, data));
		}

		/// <summary>
		/// The simulated drive runs on until stopped; the caller's step count is 0.
		/// </summary>
		public bool StartSimulation(uint numSteps, uint simulationInterval)
		{
			simulatedDrive?.Start(simulationInterval);
			return IsSimulationActive;
		}

		public bool StopSimulation()
		{
			simulatedDrive?.Stop();
			return IsSimulationActive;
		}

		public bool StepSimulation(uint numSteps, uint simulationInterval)
		{
			simulatedDrive?.Step(numSteps, simulationInterval);
			return IsSimulationActive;
		}

		public void SetSimulatedValue(int portValue, int value)
		{
			simulatedDrive?.SetInput(portValue, value);
		}

		/// <summary>
		/// Product code and platform from the drive model; the registers from its status parameters, the monitored
		/// ones (drive status, CPU load, platform) at their monitor registers, as the drive state engine reads them.
		/// </summary>
		private SimulatedDriveModel GetSimulatedDriveModel()
		{
			var driveModel = DatabaseEngine.GetDriveModelInfo();
			var names = DatabaseEngine.GetStatusParameterNames().ToDictionary(p => p.Key, p => p.Value);
			var productCode = names["PRODCODE"];
			return new SimulatedDriveModel
			{
				ProductCode = driveModel.ProductCode,
				ProductCodeRegister = int.TryParse(productCode, out var register) ? register : ParameterEngine.GetParameterInfo(productCode).RegisterNumber,
				Platform = driveModel.DwezPlatform,
				PlatformRegister = names.TryGetValue("DWEZPLTFRM", out var platform) ? ParameterEngine.GetMonitorParameterRegister(platform) : -1,
				StatusRegister = ParameterEngine.GetMonitorParameterRegister(names["DRVSTAT"]),
				CpuLoadRegister = ParameterEngine.GetMonitorParameterRegister(names["DRVCPULOAD"])
			};
		}

		/// <summary>
		/// A read that times out throws ConnectionTimeoutException; any other failure returns false.
		/// </summary>
		private bool ReadRegisters(int address, uint count, bool suppressComErrors, out byte[] data)
		{
			var reply = Request(ModbusFrame.Read(address, (int)count));
			if (reply != null && reply[0] == ModbusFrame.ReadHoldingRegisters)
			{
				data = reply[2..(2 + reply[1])];
				return true;
			}
			if (!suppressComErrors)
			{
				EventLog.LogError("Reading {0} register(s) at {1} failed.", count, address);
			}
			data = new byte[0];
			return false;
		}

		private bool Write(byte[] request)
		{
			try
			{
				var reply = Request(request);
				if (reply != null && reply[0] == request[0])
				{
					return true;
				}
			}
			catch (ConnectionTimeoutException)
			{
			}
			EventLog.LogError("Writing register {0} failed.", ModbusFrame.GetUInt16(request, 1));
			return false;
		}

		/// <summary>
		/// Sends a request and returns the reply's PDU, or null when there is no connection or it fails.
		/// </summary>
		private byte[] Request(byte[] pdu)
		{
			lock (requestLock)
			{
				if (stream == null)
				{
					return null;
				}
				try
				{
					if (serialPort != null)
					{
						// Drops what a reply that came too late left behind.
						serialPort.DiscardInBuffer();
						stream.Write(ModbusFrame.ToRtu(unitId, pdu));
						return ModbusFrame.ReadRtuReply(stream);
					}
					var id = ++transactionId;
					stream.Write(ModbusFrame.ToTcp(id, unitId, pdu));
					byte[] reply;
					ushort replyId;
					do
					{
						// Skips the replies to earlier requests that timed out.
						reply = ModbusFrame.ReadTcp(stream, out replyId, out _);
					}
					while (replyId != id);
					return reply;
				}
				catch (Exception e) when (e is TimeoutException || e.InnerException is SocketException { SocketErrorCode: SocketError.TimedOut })
				{
					throw new ConnectionTimeoutException(string.Format("The drive did not answer within {0} ms.", stream.ReadTimeout));
				}
				catch (IOException e)
				{
					EventLog.LogError("Communication with the drive failed: {0}", e.Message);
					return null;
				}
			}
		}
	}
}
