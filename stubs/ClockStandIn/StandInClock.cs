// Stand-in for a network time-server clock (a device), not the product: answers the clock's UDP protocol on 127.0.0.1:9997.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ClockStandIn
{
	/// <summary>
	/// A clock whose objects (name, id, type, access, value) come from objects.txt. Values are held
	/// in memory; only writes and the clock's own time change them. Authentication is HMAC-MD5/SHA1-96
	/// with RFC 3414 localised keys; there is no privacy (priv method 0).
	/// </summary>
	public class StandInClock
	{
		public const int Port = 9997;
		public const string EngineId = "STANDIN1";

		class Obj
		{
			public string Name, Type, Access;
			public int Id;
			public object Value, Default;
		}

		readonly SortedDictionary<int, Obj> byId = new SortedDictionary<int, Obj>();
		readonly Dictionary<string, Obj> byName = new Dictionary<string, Obj>();
		readonly Dictionary<int, byte[]> keys = new Dictionary<int, byte[]>();      // user slot -> localised key
		readonly Dictionary<uint, int> sessions = new Dictionary<uint, int>();      // session id -> user slot
		readonly Dictionary<string, byte[]> replies = new Dictionary<string, byte[]>(); // resent requests
		readonly Dictionary<string, List<byte>> puts = new Dictionary<string, List<byte>>();
		readonly object sync = new object();
		readonly Random rnd = new Random();
		byte[] objectDesc;
		byte[] userFile = new byte[0];
		DateTime bootTime = DateTime.UtcNow;
		UdpClient udp;
		Thread thread;

		/// <summary>Times the clock has started (engine boots).</summary>
		public uint Boots { get; private set; }
		/// <summary>When set, this process is that legacy unit instead: every datagram goes to it.</summary>
		public LegacyClock Legacy { get; set; }
		/// <summary>Size of the last firmware image put as "upgrade".</summary>
		public int UpgradeSize { get; private set; }

		public StandInClock(string dataFile = null)
		{
			Boots = 1;
			if (dataFile == null) {
				dataFile = Path.Combine(Path.GetDirectoryName(new Uri(typeof(StandInClock).Assembly.CodeBase).LocalPath), "objects.txt");
			}
			foreach (string raw in File.ReadAllLines(dataFile)) {
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) {
					continue;
				}
				string[] f = line.Split(new[] { ',' }, 5);
				if (f[0] == "password") {
					// password,<user slot>,<password>: the clock keeps only the localised key
					continue;
				}
				var o = new Obj { Name = f[0], Id = int.Parse(f[1]), Type = f[2], Access = f[3] };
				o.Value = o.Default = Parse(o.Type, f.Length > 4 ? f[4] : "");
				byId.Add(o.Id, o);
				byName.Add(o.Name, o);
			}
			foreach (string raw in File.ReadAllLines(dataFile)) {
				string[] f = raw.Trim().Split(new[] { ',' }, 3);
				if (f[0] == "password") {
					int slot = int.Parse(f[1]);
					keys[slot] = Localise(AuthMethod(slot), f[2]);
				}
			}
			BuildObjectDesc();
		}

		public void Start()
		{
			udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
			thread = new Thread(Run) { IsBackground = true, Name = "StandInClock" };
			thread.Start();
		}

		public void Stop()
		{
			if (udp != null) {
				udp.Close();
				thread.Join(2000);
				udp = null;
			}
		}

		void Run()
		{
			while (true) {
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				byte[] dgram;
				try {
					dgram = udp.Receive(ref from);
				} catch (SocketException) {
					return;
				} catch (ObjectDisposedException) {
					return;
				}
				byte[] reply = null;
				bool reboot = false;
				lock (sync) {
					try {
						reply = Legacy != null ? Legacy.Handle(dgram) : Handle(dgram, from.ToString(), out reboot);
					} catch (Exception e) {
						Console.Error.WriteLine("stand-in clock: bad request ({0})", e.Message);
					}
				}
				if (reply != null) {
					try {
						udp.Send(reply, reply.Length, from);
					} catch (Exception) {
					}
				}
				if (reboot) {
					Restart();
				}
			}
		}

		// ---- state seen and set by tests -------------------------------------------------------

		/// <summary>The held value of an object as text (ints in decimal, bin in hex).</summary>
		public string Value(string name)
		{
			lock (sync) {
				return Text(byName[name], ValueOf(byName[name], -1));
			}
		}

		public void SetValue(string name, string text)
		{
			lock (sync) {
				byName[name].Value = Parse(byName[name].Type, text);
			}
		}

		/// <summary>Sets the password of the user with that name (its localised key).</summary>
		public void SetPassword(string user, string password)
		{
			lock (sync) {
				int slot = SlotOf(user);
				keys[slot] = Localise(AuthMethod(slot), password);
			}
		}

		/// <summary>The clock restarts: boots go up, engine time starts again, sessions end.</summary>
		public void Restart()
		{
			lock (sync) {
				Boots++;
				bootTime = DateTime.UtcNow;
				sessions.Clear();
				replies.Clear();
			}
		}

		// ---- values ----------------------------------------------------------------------------

		static object Parse(string type, string text)
		{
			switch (type) {
			case "str":
				return text;
			case "bol":
				return text == "true" || text == "1";
			case "bin":
				return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray();
			case "ip":
				return (text.Length == 0 ? IPAddress.Any : IPAddress.Parse(text)).GetAddressBytes();
			case "oid":
				return text.Split('.').Where(x => x.Length > 0).Select(uint.Parse).ToArray();
			default:
				return text.Length == 0 ? 0L : long.Parse(text, CultureInfo.InvariantCulture);
			}
		}

		static string Text(Obj o, object v)
		{
			switch (o.Type) {
			case "str":
				return (string)v;
			case "bol":
				return (bool)v ? "true" : "false";
			case "bin":
				return string.Concat(((byte[])v).Select(b => b.ToString("x2")));
			case "ip":
				return new IPAddress((byte[])v).ToString();
			case "oid":
				return string.Join(".", (uint[])v);
			default:
				return ((long)v).ToString(CultureInfo.InvariantCulture);
			}
		}

		static Ber ToBer(Obj o, object v)
		{
			switch (o.Type) {
			case "str":
				return Ber.Octet((string)v);
			case "bol":
				return Ber.Int((bool)v ? 1 : 2);
			case "bin":
			case "ip":
				return Ber.Octet((byte[])v);
			case "oid":
				return Ber.Oid((uint[])v);
			default:
				return Ber.Int((long)v);
			}
		}

		/// <summary>The value sent for a Set, or null when its encoding does not fit the object.</summary>
		static object FromBer(Obj o, Ber b)
		{
			switch (o.Type) {
			case "str":
				return b.Tag == 0x04 ? b.AsString() : null;
			case "bol":
				return b.Tag == 0x02 ? (object)(b.AsLong() == 1) : null;
			case "bin":
				return b.Tag == 0x04 ? b.Data : null;
			case "ip":
				return (b.Tag == 0x04 || b.Tag == 0x40) && b.Data.Length == 4 ? b.Data : null;
			case "oid":
				return b.Tag == 0x06 ? b.AsOid() : null;
			default:
				return b.Tag == 0x02 ? (object)b.AsLong() : null;
			}
		}

		object Stored(string name) { return byName[name].Value; }

		DateTime ClockUtc { get { return DateTime.UtcNow; } }

		uint EngineTime { get { return (uint)(DateTime.UtcNow - bootTime).TotalSeconds; } }

		/// <summary>The value of an object as the given user (slot, or -1 for none) reads it.</summary>
		object ValueOf(Obj o, int slot)
		{
			DateTime utc = ClockUtc;
			DateTime local = utc.AddMinutes(byName.ContainsKey("localtime.lst_offset") ? (long)Stored("localtime.lst_offset") : 0);
			switch (o.Name) {
			case "time.utc.year": return (long)utc.Year;
			case "time.utc.month": return (long)utc.Month;
			case "time.utc.day": return (long)utc.Day;
			case "time.utc.hour": return (long)utc.Hour;
			case "time.utc.minute": return (long)utc.Minute;
			case "time.utc.second": return (long)utc.Second;
			case "time.local.year": return (long)local.Year;
			case "time.local.month": return (long)local.Month;
			case "time.local.day": return (long)local.Day;
			case "time.local.hour": return (long)local.Hour;
			case "time.local.minute": return (long)local.Minute;
			case "time.local.second": return (long)local.Second;
			case "file.size.object_desc": return (long)objectDesc.Length;
			case "file.size.user": return (long)userFile.Length;
			}
			if (slot < 0) {
				return o.Value;
			}
			switch (o.Name) {
			case "user.own.auth_method":
			case "user.own.new_auth_method":
				return (long)AuthMethod(slot);
			case "user.own.priv_method":
				return 0L;
			case "user.own.permissions":
				return Permissions(slot);
			case "user.own.must_change_password":
				return Stored("user.must_change_password." + slot);
			case "user.own.group":
				return Stored("user.group." + slot);
			case "user.own.supervisor":
				return Stored("group.supervisor." + ((long)Stored("user.group." + slot) + 1));
			case "user.own.session_timeout":
				return Stored("group.session_timeout." + ((long)Stored("user.group." + slot) + 1));
			}
			return o.Value;
		}

		// ---- users -----------------------------------------------------------------------------

		int SlotOf(string user)
		{
			foreach (var o in byName.Values) {
				if (o.Name.StartsWith("user.name.") && (string)o.Value == user && user.Length > 0) {
					int slot = int.Parse(o.Name.Substring(10));
					if ((long)Stored("user.row_status." + slot) == 1) {
						return slot;
					}
				}
			}
			return -1;
		}

		/// <summary>1 = MD5, 2 = SHA1, from user.auth_protocol.N (1.3.6.1.6.3.10.1.1.{2,3}).</summary>
		int AuthMethod(int slot)
		{
			uint[] oid = (uint[])Stored("user.auth_protocol." + slot);
			return oid.Length == 10 && oid[9] == 3 ? 2 : 1;
		}

		/// <summary>Users of group 0 may write; the others read.</summary>
		bool CanWrite(int slot) { return (long)Stored("user.group." + slot) == 0; }

		string AccessFor(Obj o, int slot)
		{
			if (o.Access == "rw" && !CanWrite(slot) && !o.Name.StartsWith("user.own.")) {
				return "ro";
			}
			return o.Access;
		}

		/// <summary>2 bits per id from id 0, low bits first: 0 none, 1 read, 3 read-write.</summary>
		byte[] Permissions(int slot)
		{
			byte[] p = new byte[byId.Keys.Max() / 4 + 1];
			foreach (var o in byId.Values) {
				string a = AccessFor(o, slot);
				int bits = a == "rw" ? 3 : a == "ro" ? 1 : 0;
				p[o.Id / 4] |= (byte)(bits << ((o.Id & 3) * 2));
			}
			return p;
		}

		static HashAlgorithm Hash(int method) { return method == 2 ? (HashAlgorithm)SHA1.Create() : MD5.Create(); }

		/// <summary>RFC 3414 password to key, localised with the engine id.</summary>
		static byte[] Localise(int method, string password)
		{
			var h = Hash(method);
			byte[] pw = Encoding.ASCII.GetBytes(password);
			byte[] mb = new byte[1048576];
			for (int i = 0; i < mb.Length; i++) {
				mb[i] = pw[i % pw.Length];
			}
			byte[] ku = h.ComputeHash(mb);
			byte[] id = Encoding.ASCII.GetBytes(EngineId);
			return Hash(method).ComputeHash(ku.Concat(id).Concat(ku).ToArray());
		}

		static byte[] Hmac(int method, byte[] key, byte[] msg)
		{
			HMAC h = method == 2 ? (HMAC)new HMACSHA1(key) : new HMACMD5(key);
			return h.ComputeHash(msg).Take(12).ToArray();
		}

		/// <summary>A key change value r || (H(oldKey || r) XOR newKey): gives the new key.</summary>
		static byte[] ChangeKey(int method, byte[] oldKey, byte[] change)
		{
			int len = method == 2 ? 20 : 16;
			if (change.Length != len * 2) {
				return null;
			}
			byte[] h = Hash(method).ComputeHash(oldKey.Take(len).Concat(change.Take(len)).ToArray());
			return Enumerable.Range(0, len).Select(i => (byte)(h[i] ^ change[len + i])).ToArray();
		}

		// ---- object dictionary -----------------------------------------------------------------

		/// <summary>The gzip "object_desc" file: name,id,type,access (bin with ",,ip" for addresses).</summary>
		void BuildObjectDesc()
		{
			var sb = new StringBuilder();
			foreach (var o in byId.Values) {
				if (o.Type == "ip") {
					sb.AppendFormat("{0},{1},bin,{2},,ip\n", o.Name, o.Id, o.Access);
				} else {
					sb.AppendFormat("{0},{1},{2},{3}\n", o.Name, o.Id, o.Type, o.Access);
				}
			}
			var ms = new MemoryStream();
			using (var gz = new GZipStream(ms, CompressionMode.Compress)) {
				byte[] b = Encoding.ASCII.GetBytes(sb.ToString());
				gz.Write(b, 0, b.Length);
			}
			objectDesc = ms.ToArray();
		}

		// ---- the protocol ----------------------------------------------------------------------

		static Ber Report(int code) { return Ber.Seq(0xa8, new[] { Ber.Int(1), Ber.Int(code) }); }

		static Ber FileReply(int port, long n, byte[] data) { return Ber.Seq(0xad, new[] { Ber.Int(port), Ber.Int(n), Ber.Octet(data) }); }

		byte[] Handle(byte[] dgram, string from, out bool reboot)
		{
			reboot = false;
			int pos = 0;
			Ber msg = Ber.Decode(dgram, ref pos);
			if (msg == null || msg.Tag != 0xf0 || msg.Children.Count < 11) {
				return null;
			}
			var c = msg.Children;
			uint session = (uint)c[2].AsLong();
			long requestId = c[5].AsLong();
			string user = c[7].AsString();
			byte[] auth = c[8].Data;
			Ber op = c[10].Tag == 0x04 && c.Count > 11 ? c[11] : c[10];
			bool authenticated = auth.Length > 0;
			int slot = authenticated ? SlotOf(user) : -1;

			bool signs = authenticated && slot >= 0 && keys.ContainsKey(slot) && auth.Length == 12 && Hmac(AuthMethod(slot), keys[slot], Zeroed(dgram, c[8])).SequenceEqual(auth);
			// The reply is signed with the key that the request was checked with, also when the
			// request changes that key: the program takes its new key once the reply is in.
			int signMethod = signs ? AuthMethod(slot) : 0;
			byte[] signKey = signs ? keys[slot] : null;
			string replyKey = from + "/" + requestId + "/" + Convert.ToBase64String(op.Encode());
			byte[] earlier;
			if (signs && replies.TryGetValue(replyKey, out earlier)) {
				return earlier; // a resent request is answered as before
			}

			Ber result;
			uint replySession = session;
			if (c[9].Data.Length > 0) {
				result = Report(5); // no privacy here
			} else if (authenticated && !signs) {
				result = Report(4); // authenticationFailure
			} else if (!authenticated) {
				result = Universal(op, user);
			} else if (op.Tag == 0xa6) {
				do {
					replySession = (uint)rnd.Next(1, int.MaxValue);
				} while (sessions.ContainsKey(replySession));
				sessions[replySession] = slot;
				result = new Ber(0xa7);
			} else if (session != 0 && (!sessions.ContainsKey(session) || sessions[session] != slot)) {
				result = Report(4); // the session is over (logged out or restarted)
			} else {
				result = Authenticated(op, slot, session, out reboot);
			}

			var head = new List<Ber> {
				Ber.Int(0x31), Ber.Octet(EngineId), Ber.Int(replySession), Ber.Int(Boots), Ber.Int(EngineTime),
				Ber.Int(requestId), Ber.Int(0), Ber.Octet(signs ? user : ""),
				Ber.Octet(new byte[signs ? 12 : 0]), Ber.Octet(new byte[0]), result
			};
			Ber reply = Ber.Seq(0xf0, head);
			byte[] bytes = reply.Encode();
			if (signs) {
				Array.Copy(Hmac(signMethod, signKey, bytes), 0, bytes, head[8].ValuePos, 12);
			}
			if (signs) {
				if (replies.Count > 256) {
					replies.Clear();
				}
				replies[replyKey] = bytes;
			}
			return bytes;
		}

		static byte[] Zeroed(byte[] dgram, Ber authParams)
		{
			byte[] m = (byte[])dgram.Clone();
			for (int i = 0; i < authParams.Data.Length; i++) {
				m[authParams.ValuePos + i] = 0;
			}
			return m;
		}

		static IEnumerable<Tuple<int, Ber>> Pairs(Ber op)
		{
			for (int i = 0; i + 1 < op.Children.Count; i += 2) {
				yield return Tuple.Create((int)op.Children[i].AsLong(), op.Children[i + 1]);
			}
		}

		/// <summary>Requests without log-in: the probe, the metadata read and the dictionary.</summary>
		Ber Universal(Ber op, string user)
		{
			if (op.Tag == 0xa0) {
				var res = new List<Ber>();
				foreach (var p in Pairs(op)) {
					res.Add(Ber.Int(p.Item1));
					Obj o;
					if (!byId.TryGetValue(p.Item1 & 0x1fff, out o)) {
						res.Add(new Ber(0x80));
					} else if (p.Item1 >= 32 && o.Name != "file.size.object_desc") {
						res.Add(new Ber(0x83)); // log in first
					} else if (o.Name.StartsWith("user.own.")) {
						int slot = SlotOf(user);
						res.Add(ToBer(o, ValueOf(o, slot)));
					} else {
						res.Add(ToBer(o, ValueOf(o, -1)));
					}
				}
				return Ber.Seq(0xa9, res);
			}
			if (op.Tag == 0xac && op.Children.Count >= 2 && op.Children[0].AsString() == "object_desc") {
				return FileBlock(objectDesc, op.Children[1].AsLong());
			}
			return Report(3); // permissionDenied
		}

		static Ber FileBlock(byte[] file, long seq)
		{
			long at = (seq - 1) * 512;
			if (seq < 1 || at > file.Length) {
				return FileReply(5, 0, new byte[0]);
			}
			return FileReply(3, seq, file.Skip((int)at).Take(512).ToArray());
		}

		Ber Authenticated(Ber op, int slot, uint session, out bool reboot)
		{
			reboot = false;
			switch (op.Tag) {
			case 0xa0: // get
			case 0xaf: // get default
				{
					var res = new List<Ber>();
					foreach (var p in Pairs(op)) {
						res.Add(Ber.Int(p.Item1));
						Obj o;
						if (!byId.TryGetValue(p.Item1 & 0x1fff, out o)) {
							res.Add(new Ber(0x80));
						} else if ((p.Item1 >> 13) != 0) {
							res.Add(new Ber(0x81));
						} else if (AccessFor(o, slot) == "none") {
							res.Add(new Ber(0x83));
						} else {
							res.Add(ToBer(o, op.Tag == 0xaf ? o.Default : ValueOf(o, slot)));
						}
					}
					return Ber.Seq(0xa9, res);
				}
			case 0xa4: // bulk read
				{
					long first = 0, max = 100;
					foreach (var p in Pairs(op)) {
						if (p.Item1 == 7) {
							first = p.Item2.AsLong();
						} else if (p.Item1 == 8) {
							max = p.Item2.AsLong();
						}
					}
					var res = new List<Ber>();
					int size = 0;
					var list = byId.Values.Where(o => o.Id > first && o.Id >= 10 && AccessFor(o, slot) != "none").ToList();
					int n = 0;
					for (; n < list.Count && n < max && size < 8000; n++) {
						Ber v = ToBer(list[n], ValueOf(list[n], slot));
						res.Add(Ber.Int(list[n].Id));
						res.Add(v);
						size += v.Data.Length + 8;
					}
					if (n == list.Count) {
						res.Add(Ber.Int(n > 0 ? list[n - 1].Id : first));
						res.Add(new Ber(0x82)); // endOfMibView
					}
					return Ber.Seq(0xa9, res);
				}
			case 0xa3: // set
			case 0xae: // set default
				return Set(op, slot, out reboot);
			case 0xa1: // proxy set
				return ProxySet(op, out reboot);
			case 0xaa: // log out
				sessions.Remove(session);
				return Report(14);
			case 0xac: // file get
				{
					string name = op.Children[0].AsString();
					long seq = op.Children[1].AsLong();
					if (name == "object_desc") {
						return FileBlock(objectDesc, seq);
					}
					if (name == "user") {
						return FileBlock(userFile, seq);
					}
					return FileReply(5, 2, new byte[0]);
				}
			case 0xab: // file put
				{
					string name = op.Children[0].AsString();
					long seq = op.Children[1].AsLong();
					byte[] data = op.Children[2].Data;
					if ((name != "user" && name != "upgrade") || !CanWrite(slot)) {
						return FileReply(5, 2, new byte[0]);
					}
					if (seq == 1) {
						puts[name] = new List<byte>();
					} else if (!puts.ContainsKey(name)) {
						return FileReply(5, 0, new byte[0]);
					}
					puts[name].AddRange(data);
					if (data.Length < 512) {
						if (name == "user") {
							userFile = puts[name].ToArray();
						} else {
							UpgradeSize = puts[name].Count;
						}
						puts.Remove(name);
					}
					return FileReply(4, seq, new byte[0]);
				}
			}
			return Report(5); // notSupported
		}

		/// <summary>
		/// A change signed earlier by another user (signer name, 12-byte HMAC, then id/value pairs):
		/// the HMAC over the segment with the signature zeroed, keyed with the signer's key, must
		/// match; the values are then set with the signer's rights.
		/// </summary>
		Ber ProxySet(Ber op, out bool reboot)
		{
			reboot = false;
			if (op.Children.Count < 4) {
				return Report(1);
			}
			int signer = SlotOf(op.Children[0].AsString());
			Ber sig = op.Children[1];
			byte[] segment = Zeroed(op.Encode(), sig).Skip(op.ValuePos).ToArray(); // Encode sets the offsets it uses
			if (signer < 0 || !keys.ContainsKey(signer) || !Hmac(AuthMethod(signer), keys[signer], segment).SequenceEqual(sig.Data)) {
				return Report(4); // authenticationFailure
			}
			return Set(Ber.Seq(0xa3, op.Children.Skip(2)), signer, out reboot);
		}

		Ber Set(Ber op, int slot, out bool reboot)
		{
			reboot = false;
			var changes = new List<Tuple<Obj, object>>();
			foreach (var p in Pairs(op)) {
				Obj o;
				if (!byId.TryGetValue(p.Item1 & 0x1fff, out o)) {
					return Report(15); // noSuchObject
				}
				if ((p.Item1 >> 13) != 0) {
					return Report(16); // noSuchInstance
				}
				if (AccessFor(o, slot) != "rw") {
					return Report(3); // permissionDenied
				}
				if (p.Item2.Tag == 0 && p.Item2.Data.Length == 0) {
					continue; // an unset value leaves the object as it is
				}
				object v = FromBer(o, p.Item2);
				if (v == null) {
					return Report(1); // badValue
				}
				changes.Add(Tuple.Create(o, v));
			}
			var newKeys = new Dictionary<int, byte[]>();
			foreach (var ch in changes) {
				string name = ch.Item1.Name;
				if (name == "user.own.auth_key_change" || name.StartsWith("user.admin.auth_key_change.")) {
					int target = name == "user.own.auth_key_change" ? slot : int.Parse(name.Substring(name.LastIndexOf('.') + 1));
					byte[] k = ChangeKey(AuthMethod(target), keys[slot], (byte[])ch.Item2);
					if (k == null) {
						return Report(1);
					}
					newKeys[target] = k;
				}
			}
			foreach (var ch in changes) {
				if (op.Tag == 0xae) {
					ch.Item1.Default = ch.Item2;
				} else if (ch.Item1.Name == "system.licenses.install") {
					// Reads answer the outcome of the last key sent; no key is valid for this stand-in.
					ch.Item1.Value = "failure";
				} else if (!ch.Item1.Name.Contains("_key_change")) {
					ch.Item1.Value = ch.Item2;
				}
				if (ch.Item1.Name == "system.restart") {
					long mode = (long)ch.Item2;
					reboot = mode == 255 || (mode >= 1 && mode <= 3);
				}
			}
			foreach (var k in newKeys) {
				keys[k.Key] = k.Value;
			}
			if (changes.Any(ch => ch.Item1.Name == "user.own.auth_key_change")) {
				byName["user.must_change_password." + slot].Value = false; // the user has chosen a password
			}
			return Ber.Seq(0xa9, op.Children);
		}
	}
}
