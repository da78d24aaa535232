using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;

namespace Comms
{
	/// <summary>Address, time and text helpers shared by the connections.</summary>
	static class Helpers
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		// The days on which TAI-UTC rose by one second, from 1972 (10 s) on.
		static readonly DateTime[] leapDays = {
			new DateTime(1972, 7, 1), new DateTime(1973, 1, 1), new DateTime(1974, 1, 1), new DateTime(1975, 1, 1),
			new DateTime(1976, 1, 1), new DateTime(1977, 1, 1), new DateTime(1978, 1, 1), new DateTime(1979, 1, 1),
			new DateTime(1980, 1, 1), new DateTime(1981, 7, 1), new DateTime(1982, 7, 1), new DateTime(1983, 7, 1),
			new DateTime(1985, 7, 1), new DateTime(1988, 1, 1), new DateTime(1990, 1, 1), new DateTime(1991, 1, 1),
			new DateTime(1992, 7, 1), new DateTime(1993, 7, 1), new DateTime(1994, 7, 1), new DateTime(1996, 1, 1),
			new DateTime(1997, 7, 1), new DateTime(1999, 1, 1), new DateTime(2006, 1, 1), new DateTime(2009, 1, 1),
			new DateTime(2012, 7, 1), new DateTime(2015, 7, 1), new DateTime(2017, 1, 1),
		};

		/// <summary>
		/// Where broadcasts go: the appSettings value "BroadcastAddress", else 255.255.255.255.
		/// </summary>
		public static IPAddress BroadcastAddress
		{
			get
			{
				IPAddress address;
				return IPAddress.TryParse(ConfigurationManager.AppSettings["BroadcastAddress"] ?? "", out address) ? address : IPAddress.Broadcast;
			}
		}

		/// <summary>Seconds from a monotonic clock.</summary>
		public static double Seconds
		{
			get { return clock.Elapsed.TotalSeconds; }
		}

		/// <summary>"host" or "host:port" to an end point; the port defaults to defaultPort.</summary>
		public static IPEndPoint StringToEP(string address, int defaultPort)
		{
			int port = defaultPort;
			int colon = address.LastIndexOf(':');
			if (colon >= 0) {
				port = int.Parse(address.Substring(colon + 1), CultureInfo.InvariantCulture);
				address = address.Substring(0, colon);
			}
			return new IPEndPoint(StringToIP(address, true), port);
		}

		/// <summary>The address in the text, or null; with resolve set a host name is looked up.</summary>
		public static IPAddress StringToIP(string address, bool resolve)
		{
			IPAddress ip;
			if (IPAddress.TryParse(address, out ip)) {
				return ip;
			}
			if (!resolve) {
				return null;
			}
			try {
				return Dns.GetHostAddresses(address).FirstOrDefault();
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>TAI-UTC at the given time; leapDate is the last day before the latest leap.</summary>
		public static int LeapSeconds(DateTime when, out DateTime leapDate)
		{
			var passed = leapDays.Where(x => x <= when).ToArray();
			leapDate = (passed.Length > 0 ? passed.Last() : new DateTime(1972, 1, 1)).AddDays(-1);
			return 10 + passed.Length;
		}

		/// <summary>Hex pairs, with or without separators, to bytes.</summary>
		public static byte[] ParseHexString(string hex)
		{
			var digits = new string(hex.Where(Uri.IsHexDigit).ToArray());
			var bytes = new byte[digits.Length / 2];
			for (int i = 0; i < bytes.Length; i++) {
				bytes[i] = byte.Parse(digits.Substring(i * 2, 2), NumberStyles.HexNumber);
			}
			return bytes;
		}
	}
}
