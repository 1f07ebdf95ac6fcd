using System.IO;

namespace Communication.Engine
{
	/// <summary>
	/// Modbus messages (PDUs) and their framing: TCP with the MBAP header, RTU with the CRC-16.
	/// Shared by the communication engine and the simulated drive.
	/// </summary>
	internal static class ModbusFrame
	{
		public const byte ReadHoldingRegisters = 0x03;
		public const byte WriteSingleRegister = 0x06;
		public const byte WriteMultipleRegisters = 0x10;
		public const byte ExceptionFlag = 0x80;

		public static byte[] Read(int address, int count)
		{
			return new byte[] { ReadHoldingRegisters, (byte)(address >> 8), (byte)address, (byte)(count >> 8), (byte)count };
		}

		public static byte[] WriteSingle(int address, ushort value)
		{
			return new byte[] { WriteSingleRegister, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value };
		}

		/// <summary>
		/// The data are the registers' bytes, high byte first.
		/// </summary>
		public static byte[] WriteMultiple(int address, byte[] data)
		{
			var count = data.Length / 2;
			var pdu = new byte[6 + data.Length];
			pdu[0] = WriteMultipleRegisters;
			pdu[1] = (byte)(address >> 8);
			pdu[2] = (byte)address;
			pdu[3] = (byte)(count >> 8);
			pdu[4] = (byte)count;
			pdu[5] = (byte)data.Length;
			data.CopyTo(pdu, 6);
			return pdu;
		}

		public static int GetUInt16(byte[] data, int offset)
		{
			return (data[offset] << 8) | data[offset + 1];
		}

		/// <summary>
		/// MBAP header (transaction id, protocol 0, length of unit id and PDU, unit id) and the PDU.
		/// </summary>
		public static byte[] ToTcp(ushort transactionId, byte unitId, byte[] pdu)
		{
			var frame = new byte[7 + pdu.Length];
			frame[0] = (byte)(transactionId >> 8);
			frame[1] = (byte)transactionId;
			frame[4] = (byte)((pdu.Length + 1) >> 8);
			frame[5] = (byte)(pdu.Length + 1);
			frame[6] = unitId;
			pdu.CopyTo(frame, 7);
			return frame;
		}

		/// <summary>
		/// Reads one TCP frame and returns its PDU. Throws EndOfStreamException when the stream ends.
		/// </summary>
		public static byte[] ReadTcp(Stream stream, out ushort transactionId, out byte unitId)
		{
			var header = new byte[7];
			stream.ReadExactly(header);
			transactionId = (ushort)GetUInt16(header, 0);
			unitId = header[6];
			var pdu = new byte[GetUInt16(header, 4) - 1];
			stream.ReadExactly(pdu);
			return pdu;
		}

		/// <summary>
		/// Unit id, PDU and the CRC, low byte first.
		/// </summary>
		public static byte[] ToRtu(byte unitId, byte[] pdu)
		{
			var frame = new byte[pdu.Length + 3];
			frame[0] = unitId;
			pdu.CopyTo(frame, 1);
			var crc = Crc16(frame, frame.Length - 2);
			frame[frame.Length - 2] = (byte)crc;
			frame[frame.Length - 1] = (byte)(crc >> 8);
			return frame;
		}

		/// <summary>
		/// Reads a drive's RTU reply and returns its PDU, or null when the CRC does not match.
		/// </summary>
		public static byte[] ReadRtuReply(Stream stream)
		{
			var start = new byte[3];
			stream.ReadExactly(start);
			// After unit id and function: an exception code, a read's byte count, or a write's address and value.
			var rest = (start[1] & ExceptionFlag) != 0 ? 0 : start[1] == ReadHoldingRegisters ? start[2] : 3;
			var frame = new byte[start.Length + rest + 2];
			start.CopyTo(frame, 0);
			stream.ReadExactly(frame, start.Length, rest + 2);
			if (Crc16(frame, frame.Length - 2) != (frame[frame.Length - 2] | (frame[frame.Length - 1] << 8)))
			{
				return null;
			}
			return frame[1..^2];
		}

		/// <summary>
		/// CRC-16/Modbus of the first count bytes.
		/// </summary>
		public static ushort Crc16(byte[] data, int count)
		{
			ushort crc = 0xFFFF;
			for (var i = 0; i < count; i++)
			{
				crc ^= data[i];
				for (var bit = 0; bit < 8; bit++)
				{
					crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
				}
			}
			return crc;
		}
	}
}
