using System;
using System.IO;

namespace Comms
{
	/// <summary>
	/// An IRIG-B tester reached over a Bluetooth serial port (discovery protocol bit 128). Only its
	/// discovery packets are handled here; every other operation keeps ClockConnection's defaults.
	/// </summary>
	internal class ClockConnectionIRIGB : ClockConnection
	{
		public ClockConnectionIRIGB(ClockConnectionInfo info)
		{
			connectionInfo = info;
		}

		/// <summary>
		/// One frame: A5, type, BE32 address, BE16 payload length, payload, then a checksum byte
		/// that is the low byte of the sum of every byte after the A5.
		/// </summary>
		public class Packet
		{
			public enum Type : byte { DISCOVERY = 1, READID = 2 }

			const byte Start = 0xA5;
			const int HeaderLength = 8;
			MemoryStream frame = new MemoryStream();

			public Type type { get; private set; }
			public uint address { get; private set; }
			public byte[] payload { get; private set; }

			/// <summary>A parser that is fed one received byte at a time.</summary>
			public Packet() { }

			public Packet(Type type, uint address, byte[] payload)
			{
				this.type = type;
				this.address = address;
				this.payload = payload ?? new byte[0];
			}

			/// <summary>Decodes a received frame; payload stays null when it is not one.</summary>
			public Packet(byte[] raw)
			{
				if (raw.Length < HeaderLength + 1 || raw[0] != Start) {
					return;
				}
				int length = (raw[6] << 8) | raw[7];
				if (raw.Length < HeaderLength + length + 1 || Sum(raw, HeaderLength + length) != raw[HeaderLength + length]) {
					return;
				}
				type = (Type)raw[1];
				address = (uint)((raw[2] << 24) | (raw[3] << 16) | (raw[4] << 8) | raw[5]);
				payload = new byte[length];
				Array.Copy(raw, HeaderLength, payload, 0, length);
			}

			public byte[] Encoded
			{
				get
				{
					var raw = new byte[HeaderLength + payload.Length + 1];
					raw[0] = Start;
					raw[1] = (byte)type;
					raw[2] = (byte)(address >> 24);
					raw[3] = (byte)(address >> 16);
					raw[4] = (byte)(address >> 8);
					raw[5] = (byte)address;
					raw[6] = (byte)(payload.Length >> 8);
					raw[7] = (byte)payload.Length;
					Array.Copy(payload, 0, raw, HeaderLength, payload.Length);
					raw[raw.Length - 1] = Sum(raw, raw.Length - 1);
					return raw;
				}
			}

			/// <summary>
			/// Takes the next received byte: -1 when the bytes so far are no frame (they are
			/// dropped), 1 when this byte completes a frame, else 0.
			/// </summary>
			public int ParseChar(byte b)
			{
				if (frame.Length == 0 && b != Start) {
					return -1;
				}
				frame.WriteByte(b);
				if (frame.Length < HeaderLength) {
					return 0;
				}
				var raw = frame.GetBuffer();
				if (frame.Length < HeaderLength + ((raw[6] << 8) | raw[7]) + 1) {
					return 0;
				}
				bool valid = new Packet(frame.ToArray()).payload != null;
				reset();
				return valid ? 1 : -1;
			}

			public void reset()
			{
				frame.SetLength(0);
			}

			static byte Sum(byte[] raw, int end)
			{
				byte sum = 0;
				for (int i = 1; i < end; i++) {
					sum += raw[i];
				}
				return sum;
			}
		}
	}
}
