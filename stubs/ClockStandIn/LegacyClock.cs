// Stand-in for a legacy network time-server clock (a device), not the product: answers the legacy binary protocol.
using System;
using System.Linq;
using System.Text;

namespace ClockStandIn
{
	/// <summary>
	/// One legacy unit (unit kind 2, a TCG01E) in one of its two variants: plain (discovery bit 4,
	/// the short "legacy" block layout) or scrambled (bit 8, the "normal" layout, scrambled with the
	/// program's own Comms.Scrambler). Its configuration block is a byte array held in memory, sent
	/// whole as the answer to command 1 and changed by command 2; the status block is built from the
	/// clock's own ticking time at each command 3.
	/// </summary>
	public class LegacyClock
	{
		public const byte UnitKind = 0x02;
		/// <summary>The unit's id: the ClockId the program sees is the unit-kind char and these four.</summary>
		public static readonly byte[] UniqueId = Encoding.ASCII.GetBytes("LGC1");

		readonly bool scrambled;
		readonly int start;         // first data byte: 7 plain, 8 scrambled (byte 7 holds the key)
		readonly byte[] block;      // the configuration block, header included
		byte[] password = new byte[20];
		TimeSpan clockOffset = TimeSpan.Zero;

		/// <summary>The licence key this unit accepts (null: it accepts none).</summary>
		public string LicenceKey { get; set; }
		/// <summary>Resets (command 7) and GPS resets (command 8) received.</summary>
		public int Resets { get; private set; }
		public int GpsResets { get; private set; }

		public LegacyClock(bool scrambled)
		{
			this.scrambled = scrambled;
			start = scrambled ? 8 : 7;

			// Offsets: plain (legacy) layout / scrambled (normal) layout.
			block = new byte[scrambled ? 412 : 263];
			block[0] = 0x01;
			block[2] = UnitKind;
			Array.Copy(UniqueId, 0, block, 3, 4);
			Text(8, 7, 11, "E3.25");
			U16(19, 18, 1);                                      // loader version
			Ip(21, 20, 127, 0, 0, 1);                            // current address, router, mask
			Ip(25, 24, 127, 0, 0, 1);
			Ip(29, 28, 255, 0, 0, 0);
			Text(33, -1, 16, "Legacy stand-in");                 // unit name
			Text(105, 54, 8, "00:30:39");                        // MAC tail
			Ip(123, 72, 127, 0, 0, 1);                           // configured address, router, mask
			Ip(127, 76, 127, 0, 0, 1);
			Ip(131, 80, 255, 0, 0, 0);
			Set(135, 84, 4);                                     // satellite-count warning
			Set(148, 97, 1);                                     // syslog facility
			Text(157, 106, 16, "public");
			U16(197, 146, 64);                                   // NTP broadcast, multicast intervals
			U16(199, 148, 64);
			Ip(201, 150, 224, 0, 0, 1);
			Set(205, 154, 0x04);                                 // NTP enabled
			Set(246, 195, 0x81);                                 // PTP flags
			Set(250, 199, 1); Set(251, 200, 1); Set(252, 201, 1);
			Set(253, 202, 128); Set(254, 203, 128);              // PTP priorities, domain 0
			Text(257, 205, 5, "20511");                          // host serial number
			Set(264, 212, 6);                                    // sync alarm hold-off
			Set(265, 213, 0x5e);                                 // output config
			for (int i = 0; i < 3; i++) {                        // pulse outputs: 1 pps
				Set(266 + 8 * i, 214 + 8 * i, 255); Set(267 + 8 * i, 215 + 8 * i, 255);
				Set(268 + 8 * i, 216 + 8 * i, 255); Set(269 + 8 * i, 217 + 8 * i, 1);
				Set(273 + 8 * i, 221 + 8 * i, 1);                // duration (u24, low byte)
			}
			Set(292, 240, 0); Set(294, 242, 1);                  // standard and daylight offsets
			Set(296, 244, 0x05); Set(297, 245, 3); Set(298, 246, 2);
			Set(300, 248, 0x01); Set(301, 249, 10); Set(302, 250, 3);
			Set(304, 252, 5);                                    // mask angle
			U16(306, 254, 30);                                   // cable delay
			U16(308, 256, 0xC00B);                               // switch 1
			Set(310, 258, 58); Set(311, 259, 1); Set(312, 260, 1);
			Set(313, 261, 'E'); Set(314, 262, 0xF3);             // host version
			if (scrambled) {
				block[315] = 100; block[316] = 100; block[317] = 30; block[318] = 8;
				block[321] = 1; block[322] = 1; block[323] = 25; block[329] = 0xff;
				new byte[] { 0x00, 0x03, 0x03, 0x01, 0x01, 0x02, 0x02, 0x07, 0x07, 0, 0, 0, 0, 0, 0, 0x01, 0x01 }.CopyTo(block, 349);
			}
		}

		/// <summary>The held configuration block (a copy).</summary>
		public byte[] Block { get { lock (block) { return (byte[])block.Clone(); } } }

		/// <summary>The unit's time (UTC), ticking from the last set time.</summary>
		public DateTime Now { get { return DateTime.UtcNow + clockOffset; } }

		/// <summary>Answers one request, or returns null for none (not ours, or no answer due).</summary>
		public byte[] Handle(byte[] dgram)
		{
			if (dgram.Length < start) {
				return null;
			}
			byte[] req = scrambled ? Scramble(dgram, dgram[7]) : dgram;
			uint uid = (uint)(req[3] << 24 | req[4] << 16 | req[5] << 8 | req[6]);
			if (req[0] != 0 || (uid != 0 && !req.Skip(3).Take(4).SequenceEqual(UniqueId))) {
				return null;
			}
			lock (block) {
				switch (req[1]) {
					case 1:
						return Reply(block, 1);
					case 2:
						Write(req);
						return null;
					case 3:
						return Reply(Status(), 3);
					case 4:
						// BE16 year, month, day, hour, minute, second after 25 zero bytes; echoed back
						if (req.Length < start + 25 + 7) {
							return null;
						}
						int p = start + 25;
						var time = new DateTime((req[p] << 8) | req[p + 1], req[p + 2], req[p + 3], req[p + 4], req[p + 5], req[p + 6], DateTimeKind.Utc);
						clockOffset = time - DateTime.UtcNow;
						return Reply(req.Take(start + 25 + 7).ToArray(), 4);
					case 5:
						string key = Encoding.ASCII.GetString(req, start + 25, req.Length - start - 25);
						bool good = LicenceKey != null && key == LicenceKey.Replace("-", "");
						if (good) {
							block[scrambled ? 122 : 71] |= 0x80;     // the NTP licence
						}
						var answer = new byte[start + 25 + 1];
						answer[start + 25] = (byte)(good ? 1 : 0);
						return Reply(answer, 5);
					case 7:
						Resets++;
						return null;
					case 8:
						GpsResets++;
						return null;
				}
			}
			return null;
		}

		/// <summary>
		/// Command 2 carries the block from its byte 8 on: scrambled, request byte k is block byte
		/// k; plain, request byte k is block byte k + 1 (ClockConnectionRCM.set_raw_config). On the
		/// normal layout a unit with its password enabled takes the write only with that password;
		/// a set change bit makes the new password current; the write-check bit is then toggled.
		/// </summary>
		void Write(byte[] req)
		{
			int shift = scrambled ? 0 : 1;
			if (scrambled && (block[104] & 1) == 1 && !req.Skip(64).Take(20).SequenceEqual(password)) {
				return;
			}
			for (int k = start; k < req.Length && k + shift < block.Length; k++) {
				block[k + shift] = req[k];
			}
			if (scrambled) {
				if ((block[104] & 2) == 2) {
					password = block.Skip(84).Take(20).ToArray();
				}
				Array.Clear(block, 64, 40);
				block[104] = (byte)((block[104] & ~2) ^ 4);
			}
		}

		byte[] Status()
		{
			var s = new byte[scrambled ? 243 : 217];
			int p = start + 25;                                  // data at 32 plain, 33 scrambled
			Float(s, ref p, 0.9f); Float(s, ref p, -0.02f); Float(s, ref p, 100f);  // position
			s[p++] = 0x80; s[p++] = 0x00;                        // flags: GPS status 4, no alarms
			s[p++] = 4;                                          // visible satellites
			for (int i = 0; i < (scrambled ? 14 : 12); i++, p += 12) {
				if (i < 4) {
					s[p] = (byte)(3 + 5 * i); s[p + 1] = 1; s[p + 2] = 1; s[p + 3] = (byte)(40 + i);
					int q = p + 4;
					Float(s, ref q, 0.3f * (i + 1)); Float(s, ref q, 1.5f * i);
				}
			}
			s[p++] = 4;                                          // timing satellites
			p += 6;
			s[p++] = 0xFF; s[p++] = 0xFF;                        // UTC offset 18 (stored as 18 - 19)
			DateTime now = Now;
			for (int i = 0; i < 2; i++) {                        // local time (offset 0), then UTC
				s[p++] = (byte)(now.Year >> 8); s[p++] = (byte)now.Year; s[p++] = (byte)now.Month;
				s[p++] = (byte)now.Day; s[p++] = (byte)now.Hour; s[p++] = (byte)now.Minute; s[p++] = (byte)now.Second;
			}
			p += 2;                                              // local offset 0 hours
			s[p++] = 0x01;                                       // synchronised
			if (scrambled) {
				s[p++] = 0x03;                                   // both supplies good
			}
			return s;
		}

		byte[] Reply(byte[] body, byte cmd)
		{
			var r = (byte[])body.Clone();
			r[0] = 0x01;
			r[1] = cmd;
			r[2] = UnitKind;
			Array.Copy(UniqueId, 0, r, 3, 4);
			if (!scrambled) {
				return r;
			}
			r[7] = 1;
			r = Scramble(r, 1);
			r[7] = 1;
			return r;
		}

		byte[] Scramble(byte[] data, int key)
		{
			return new Comms.Scrambler().Scramble(data, key);
		}

		static void Float(byte[] s, ref int p, float v)
		{
			byte[] b = BitConverter.GetBytes(v);
			Array.Reverse(b);
			b.CopyTo(s, p);
			p += 4;
		}

		void Set(int normal, int legacy, int value)
		{
			int at = scrambled ? normal : legacy;
			if (at >= 0) {
				block[at] = (byte)value;
			}
		}

		void U16(int normal, int legacy, int value)
		{
			Set(normal, legacy, value >> 8);
			Set(normal + 1, legacy + 1, value);
		}

		void Ip(int normal, int legacy, params int[] octets)
		{
			for (int i = 0; i < 4; i++) {
				Set(normal + i, legacy + i, octets[i]);
			}
		}

		void Text(int normal, int legacy, int length, string text)
		{
			for (int i = 0; i < length && i < text.Length; i++) {
				Set(normal + i, legacy < 0 ? -1 : legacy + i, text[i]);
			}
		}
	}
}
