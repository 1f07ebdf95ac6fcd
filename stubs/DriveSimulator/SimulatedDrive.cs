// Stand-in for a drive: a simulated drive, a map of 16-bit registers served over Modbus TCP on 127.0.0.1.
using Communication.Engine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DriveSimulator
{
	/// <summary>
	/// Answers reads of holding registers (0x03) and stores writes (0x06, 0x10), so that what is written reads back.
	/// The simulation's run state and input values are kept, not run.
	/// </summary>
	public class SimulatedDrive : IDisposable
	{
		/// <summary>
		/// Status bit 5: the processor runs.
		/// </summary>
		private const ushort PROCESSOR_RUNNING = 1 << 5;

		/// <summary>
		/// Raw CPU load in hundredths of a percent.
		/// </summary>
		private const ushort CPU_LOAD = 1250;

		private readonly ushort[] registers = new ushort[ushort.MaxValue + 1];
		private readonly Dictionary<int, int> inputs = new Dictionary<int, int>();
		private readonly List<TcpClient> clients = new List<TcpClient>();
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

		public SimulatedDrive(SimulatedDriveModel model)
		{
			registers[model.StatusRegister] = PROCESSOR_RUNNING;
			registers[model.CpuLoadRegister] = CPU_LOAD;
			if (model.PlatformRegister >= 0)
			{
				registers[model.PlatformRegister] = (ushort)model.Platform;
			}
			for (var i = 0; i < model.ProductCode.Length; i += 2)
			{
				var low = i + 1 < model.ProductCode.Length ? model.ProductCode[i + 1] : 0;
				registers[model.ProductCodeRegister + i / 2] = (ushort)((model.ProductCode[i] << 8) | low);
			}
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(Accept) { IsBackground = true }.Start();
		}

		/// <summary>
		/// The free port on 127.0.0.1 the drive listens on.
		/// </summary>
		public int Port { get; }

		public bool IsRunning { get; private set; }

		/// <summary>
		/// Milliseconds a simulation step takes.
		/// </summary>
		public uint Interval { get; private set; }

		public ulong StepCount { get; private set; }

		/// <summary>
		/// The simulated input values, by port.
		/// </summary>
		public IReadOnlyDictionary<int, int> Inputs => inputs;

		public void Start(uint interval)
		{
			Interval = interval;
			IsRunning = true;
		}

		public void Stop()
		{
			IsRunning = false;
		}

		/// <summary>
		/// Stepping pauses a running simulation.
		/// </summary>
		public void Step(uint numSteps, uint interval)
		{
			IsRunning = false;
			Interval = interval;
			StepCount += numSteps;
		}

		public void SetInput(int port, int value)
		{
			inputs[port] = value;
		}

		public void Dispose()
		{
			listener.Stop();
			lock (clients)
			{
				clients.ForEach(c => c.Dispose());
			}
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					var client = listener.AcceptTcpClient();
					lock (clients)
					{
						clients.Add(client);
					}
					new Thread(() => Serve(client)) { IsBackground = true }.Start();
				}
			}
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
			{
				// The listener was stopped.
			}
		}

		private void Serve(TcpClient client)
		{
			try
			{
				var stream = client.GetStream();
				while (true)
				{
					var request = ModbusFrame.ReadTcp(stream, out var transactionId, out var unitId);
					stream.Write(ModbusFrame.ToTcp(transactionId, unitId, Answer(request)));
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
				// The client or the drive closed the connection.
			}
			finally
			{
				client.Dispose();
				lock (clients)
				{
					clients.Remove(client);
				}
			}
		}

		private byte[] Answer(byte[] request)
		{
			var function = request[0];
			var address = ModbusFrame.GetUInt16(request, 1);
			var count = function == ModbusFrame.WriteSingleRegister ? 1 : ModbusFrame.GetUInt16(request, 3);
			if (address + count > registers.Length)
			{
				// Illegal data address.
				return new byte[] { (byte)(function | ModbusFrame.ExceptionFlag), 2 };
			}
			lock (registers)
			{
				switch (function)
				{
					case ModbusFrame.ReadHoldingRegisters:
						var reply = new byte[2 + count * 2];
						reply[0] = function;
						reply[1] = (byte)(count * 2);
						for (var i = 0; i < count; i++)
						{
							reply[2 + i * 2] = (byte)(registers[address + i] >> 8);
							reply[3 + i * 2] = (byte)registers[address + i];
						}
						return reply;
					case ModbusFrame.WriteSingleRegister:
						registers[address] = (ushort)ModbusFrame.GetUInt16(request, 3);
						return request;
					case ModbusFrame.WriteMultipleRegisters:
						for (var i = 0; i < count; i++)
						{
							registers[address + i] = (ushort)ModbusFrame.GetUInt16(request, 6 + i * 2);
						}
						return request[..5];
					default:
						// Illegal function.
						return new byte[] { (byte)(function | ModbusFrame.ExceptionFlag), 1 };
				}
			}
		}
	}
}
