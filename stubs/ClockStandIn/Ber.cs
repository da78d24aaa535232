// Stand-in for a network time-server clock (a device), not the product: its own small BER reader and writer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ClockStandIn
{
	/// <summary>One BER element: a primitive with its bytes, or a constructed one with children.</summary>
	public class Ber
	{
		public byte Tag;
		public byte[] Data = new byte[0];
		public List<Ber> Children = new List<Ber>();
		/// <summary>Offset of the value bytes in the datagram it was read from.</summary>
		public int ValuePos;

		public bool Constructed { get { return (Tag & 0x20) != 0; } }

		public Ber(byte tag) { Tag = tag; }

		public static Ber Int(long v)
		{
			var bytes = new List<byte>();
			do {
				bytes.Insert(0, (byte)v);
				v >>= 8;
			} while (!((v == 0 && (bytes[0] & 0x80) == 0) || (v == -1 && (bytes[0] & 0x80) != 0)));
			return new Ber(0x02) { Data = bytes.ToArray() };
		}
		public static Ber Octet(byte[] b) { return new Ber(0x04) { Data = b ?? new byte[0] }; }
		public static Ber Octet(string s) { return Octet(Encoding.UTF8.GetBytes(s ?? "")); }
		public static Ber Null() { return new Ber(0x05); }
		public static Ber Oid(uint[] arcs)
		{
			var b = new List<byte>();
			if (arcs.Length >= 2) {
				b.Add((byte)(arcs[0] * 40 + arcs[1]));
				for (int i = 2; i < arcs.Length; i++) {
					var part = new List<byte>();
					uint a = arcs[i];
					do {
						part.Insert(0, (byte)((a & 0x7fu) | (part.Count > 0 ? 0x80u : 0u)));
						a >>= 7;
					} while (a != 0);
					b.AddRange(part);
				}
			}
			return new Ber(0x06) { Data = b.ToArray() };
		}
		public static Ber Seq(byte tag, IEnumerable<Ber> children)
		{
			var r = new Ber(tag);
			r.Children.AddRange(children);
			return r;
		}

		public long AsLong()
		{
			long v = Data.Length > 0 && (Data[0] & 0x80) != 0 ? -1 : 0;
			foreach (byte x in Data) {
				v = (v << 8) | x;
			}
			return v;
		}
		public string AsString() { return Encoding.UTF8.GetString(Data); }
		public uint[] AsOid()
		{
			var r = new List<uint>();
			if (Data.Length == 0) {
				return r.ToArray();
			}
			r.Add((uint)(Data[0] / 40));
			r.Add((uint)(Data[0] % 40));
			uint a = 0;
			for (int i = 1; i < Data.Length; i++) {
				a = (a << 7) | (uint)(Data[i] & 0x7f);
				if ((Data[i] & 0x80) == 0) {
					r.Add(a);
					a = 0;
				}
			}
			return r.ToArray();
		}

		/// <summary>Reads one element at pos; null if the bytes do not hold one.</summary>
		public static Ber Decode(byte[] b, ref int pos)
		{
			if (pos + 2 > b.Length) {
				return null;
			}
			var r = new Ber(b[pos++]);
			int len = b[pos++];
			if ((len & 0x80) != 0) {
				int n = len & 0x7f;
				len = 0;
				while (n-- > 0) {
					if (pos >= b.Length) {
						return null;
					}
					len = (len << 8) | b[pos++];
				}
			}
			if (len < 0 || pos + len > b.Length) {
				return null;
			}
			r.ValuePos = pos;
			int end = pos + len;
			if (r.Constructed) {
				while (pos < end) {
					var c = Decode(b, ref pos);
					if (c == null || pos > end) {
						return null;
					}
					r.Children.Add(c);
				}
			} else {
				r.Data = new byte[len];
				Array.Copy(b, pos, r.Data, 0, len);
				pos = end;
			}
			return r;
		}

		public byte[] Encode()
		{
			var ms = new MemoryStream();
			Write(ms);
			return ms.ToArray();
		}

		/// <summary>Writes the element; the value offset of each element is kept in ValuePos.</summary>
		void Write(MemoryStream ms)
		{
			byte[] body;
			if (Constructed) {
				var inner = new MemoryStream();
				foreach (var c in Children) {
					c.Write(inner);
				}
				body = inner.ToArray();
			} else {
				body = Data;
			}
			ms.WriteByte(Tag);
			if (body.Length < 0x80) {
				ms.WriteByte((byte)body.Length);
			} else {
				var lb = new List<byte>();
				for (int l = body.Length; l > 0; l >>= 8) {
					lb.Insert(0, (byte)l);
				}
				ms.WriteByte((byte)(0x80 | lb.Count));
				ms.Write(lb.ToArray(), 0, lb.Count);
			}
			ValuePos = (int)ms.Position;
			if (Constructed) {
				// children are written again so that their offsets count from the datagram start
				foreach (var c in Children) {
					c.Write(ms);
				}
			} else {
				ms.Write(body, 0, body.Length);
			}
		}
	}
}
