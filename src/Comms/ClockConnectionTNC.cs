using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Text;
using KAV;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using ExtensionMethods;


using Asn1Ber;
namespace Comms {
	internal class ClockConnectionTNC : ClockConnection {
		/// <summary>
		/// Holds one protocol message: the BER tree in eltMessage plus shortcuts to the fields
		/// MessageOpen creates or MessageReceive finds. eltScope is the element the operation hangs
		/// under, either the message itself or the OctetString child that carries an encrypted
		/// scope. scopedData caches the plaintext scope encoding so a resend can encrypt it again.
		/// </summary>
		private class Message {
			public BerElement eltMessage;
			public BerElement eltScope;
			public BerElement eltTime;
			public BerElement eltOp;
			public BerElement eltAuthHash;
			public BerElement eltPrivSalt;
			public byte[] scopedData;
			public uint engineBoots;
			public uint engineTime;
			/// <summary>
			/// Tag of the operation element, or 0 when the message has none.
			/// </summary>
			public uint op { get { return eltOp == null ? 0 : eltOp.Tag; } }
			public bool authenticated;
			public bool encrypted;
			public uint requestId;
			public uint sessionId;
			public uint error;
			public string domain;
			/// <summary>
			/// Reads the object id of the pos-th id/value pair in the operation, whose children
			/// alternate id and value, so pos 1 reads child 2. Returns 0 when there is no
			/// operation, when it is a 0xad reply, which holds no pairs, when the pair is out of
			/// range or when the id child is not an Integer.
			/// </summary>
			public uint tag(int pos) {
				if (eltOp == null) {
					return 0;
				}
				if (eltOp.Tag == (uint)0xad) {
					return 0;
				}
				// A pair needs both its children: for pos 2 the value at index 5 must exist, so
				// ChildCount must be at least 6.
				if (pos * 2 + 1 >= eltOp.ChildCount) {
					return 0;
				}
				if (eltOp.Children[pos * 2].Tag != (uint)BerType.Integer) {
					return 0;
				}
				uint ret;
				eltOp.Children[pos * 2].Get(out ret);
				return ret;
			}
			/// <summary>
			/// Returns the value child of the pos-th pair under the same checks as tag, or null
			/// when any check fails.
			/// </summary>
			public BerElement value(int pos) {
				if (eltOp == null) {
					return null;
				}
				if (eltOp.Tag == (uint)0xad) {
					return null;
				}
				if (pos * 2 + 1 >= eltOp.ChildCount) {
					return null;
				}
				if (eltOp.Children[pos * 2].Tag != (uint)BerType.Integer) {
					return null;
				}
				return eltOp.Children[pos * 2 + 1];
			}
		}

		/// <summary>
		/// Pending side effects of a set, filled by PreSetOperations before the request goes out
		/// and applied by PostSetOperations only after the clock accepts it. They live on the
		/// instance, so each PreSetOperations call overwrites what the previous one recorded.
		/// </summary>
		private byte[] setAuthChange = null;
		private byte[] setPrivChange = null;
		private bool setPrivChanged = false;
		private bool setAuthChanged = false;
		private PrivacyMethod setNewPriv = PrivacyMethod.PRIV_NONE;
		private AuthenticationMethod setNewAuth = AuthenticationMethod.AUTH_NONE;
		private bool setDefaults = false;
		private IPAddress setNewAddress = null;
		private int setNewSessionTimeout = -1;

		private LoginStatus loginStatus;
		/// <summary>
		/// serialPort is set only for serial connections and clockAddress only for UDP ones;
		/// MessageSend and CommunicationsThread choose the transport by which one is non-null.
		/// </summary>
		private SerialPort serialPort;
		private IPEndPoint localAddress, clockAddress;
		/// <summary>
		/// Set by PostSetOperations when the clock's address moves to broadcast; the communications
		/// thread clears it on the next UDP packet and may adopt that packet's sender as the clock
		/// address.
		/// </summary>
		private bool passiveDiscovery = false;
		/// <summary>
		/// clockId is the engine id written into every outgoing message and compared against
		/// incoming ones; authId is the id passwords are localised against, replaced by the
		/// authentication engine id of any reply whose engine id matches clockId.
		/// </summary>
		private byte[] clockId, authId;
		/// <summary>
		/// Difference between the clock's engine time and Helpers.Seconds, so EngineTime can be
		/// computed locally without asking the clock.
		/// </summary>
		private double engineTimeOffset;

		/// <summary>
		/// minimumObjectId is the base object id of the permission bitmaps, taken from the
		/// minimum_object_id entry of the object description.
		/// </summary>
		private uint engineBoots, sessionId, requestId, minimumObjectId;
		private Thread commsThread;
		/// <summary>
		/// Holds the task of a Close in progress so that Open, ReOpen and further Close calls can
		/// wait for it or return it.
		/// </summary>
		private Task<Result> closing;

		/// <summary>
		/// Dictionary entry for one clock object. baseAccess comes from the object description;
		/// access holds the user's rights for sub-device indexes 0 to 5, filled from the permission
		/// bitmaps; parent and bit stay UInt32.MaxValue unless the description gives a boolean an
		/// F(parent:bit) field.
		/// </summary>
		public class ObjInfo {
			public uint id;
			public string name;
			public KavElement.Base typeHint;
			public KavElement.AccessType baseAccess;
			public KavConstraints constraints;
			public KavElement.AccessType[] access = new KavElement.AccessType[6];
			public uint parent;
			public uint bit;
			public ObjInfo(uint i, string n, KavElement.Base t, KavElement.AccessType baseAccess) {
				this.id = i;
				this.name = n;
				this.typeHint = t;
				this.baseAccess = baseAccess;
				this.constraints = null;
			}
		};


		public Dictionary<string, ObjInfo> ObjectsByName { get { return objNames; } }
		public Dictionary<uint, ObjInfo> ObjectsByID { get { return objIds; } }

		/// <summary>
		/// Watched object names and their polling state; locked both by Watch on caller threads and
		/// by the communications thread on every loop.
		/// </summary>
		private Dictionary<string, Subscription> subscriptions = new Dictionary<string, Subscription>();

		/// <summary>
		/// activate and deactivate are requests consumed by the communications thread; asynchronous
		/// marks names served by a subscription group instead of polling; rate and lastQueried are
		/// milliseconds on the Environment.TickCount scale.
		/// </summary>
		private class Subscription {
			public bool activate;
			public bool deactivate;
			public bool asynchronous;
			public uint lastQueried;
			public uint rate;
			public Subscription(double interval) {
				this.asynchronous = false;
				this.activate = true;
				this.deactivate = false;
				this.rate = (uint)(interval * 1000);
				// Starting one rate before tick 0 normally makes now - lastQueried at least rate
				// on the first pass, so the name is polled at once: rate 2000 gives lastQueried
				// 4294965296, and at now 500 the wrapped difference is 2500.
				this.lastQueried = (uint)(0 - rate);
			}
		};


		/// <summary>
		/// True once the clock's object description has been loaded; add_default_objects clears it
		/// so FinaliseLogin fetches the description.
		/// </summary>
		private bool haveDictionary = false;
		private string username;
		private PrivacyMethod privMethod;
		/// <summary>
		/// Localised keys from LocalisePassword; a null or empty key makes MessageOpen leave the
		/// hash or salt field empty, so messages go unsigned or unencrypted.
		/// </summary>
		private byte[] privKey;
		/// <summary>
		/// authMethod signs current traffic; newAuthMethod is the method the clock reports for the
		/// user's next key, and a mismatch makes FinaliseLogin return PASSWORD_CHANGE.
		/// </summary>
		private AuthenticationMethod authMethod, newAuthMethod;
		private byte[] authKey;
		/// <summary>
		/// Two bits per object from minimumObjectId upward, built from each object's baseAccess by
		/// UpdateInherantPermissions.
		/// </summary>
		private byte[] inherantPermissions = null;
		/// <summary>
		/// Requests waiting for the communications thread; a null entry tells the thread to close
		/// the transport and exit.
		/// </summary>
		private ConcurrentQueue<Interaction> outputQueue = new ConcurrentQueue<Interaction>();
		private AutoResetEvent outputReady = new AutoResetEvent(false);
		private Dictionary<uint, ObjInfo> objIds = new Dictionary<uint, ObjInfo>();
		private Dictionary<string, ObjInfo> objNames = new Dictionary<string, ObjInfo>();
		/// <summary>
		/// Number of passwords in the security policy; with 1 the privacy key always follows the
		/// authentication key.
		/// </summary>
		private uint passwordCount = 0;
		/// <summary>
		/// Default token source for operations whose caller passes no cancellable token; Cancel and
		/// Close cancel it and ReOpen replaces it.
		/// </summary>
		private CancellationTokenSource tasks = new CancellationTokenSource();
		/// <summary>
		/// Reference count of watched names per subscription group object; the thread writes 1 to a
		/// group when its count leaves 0 and 2 when it returns to 0.
		/// </summary>
		private Dictionary<string, int> asyncUsers = new Dictionary<string, int>() {
			{ "config.subscription.satellites", 0 },
			{ "config.subscription.position", 0 },
			{ "config.subscription.time", 0 },
			{ "config.subscription.sync_status", 0 },
			{ "config.subscription.alarms", 0 },
			{ "config.subscription.gps_status", 0 },
			{ "config.subscription.ptp_status", 0 },
		};
		/// <summary>
		/// Maps watched names to the group object whose write turns on asynchronous delivery; Watch
		/// demands write access to the group, and names found here are not polled.
		/// </summary>
		private Dictionary<string, string> asyncGroups = new Dictionary<string, string>() {
			{ "satellite.signal_to_noise.1", "config.subscription.satellites" },
			{ "satellite.position.elevation.1", "config.subscription.satellites" },
			{ "satellite.position.azimuth.1", "config.subscription.satellites" },
			{ "satellite.active.1", "config.subscription.satellites" },
			{ "satellite.ephemeris.1", "config.subscription.satellites" },
			{ "satellite.signal_to_noise.2", "config.subscription.satellites" },
			{ "satellite.position.elevation.2", "config.subscription.satellites" },
			{ "satellite.position.azimuth.2", "config.subscription.satellites" },
			{ "satellite.active.2", "config.subscription.satellites" },
			{ "satellite.ephemeris.2", "config.subscription.satellites" },
			{ "satellite.signal_to_noise.3", "config.subscription.satellites" },
			{ "satellite.position.elevation.3", "config.subscription.satellites" },
			{ "satellite.position.azimuth.3", "config.subscription.satellites" },
			{ "satellite.active.3", "config.subscription.satellites" },
			{ "satellite.ephemeris.3", "config.subscription.satellites" },
			{ "satellite.signal_to_noise.4", "config.subscription.satellites" },
			{ "satellite.position.elevation.4", "config.subscription.satellites" },
			{ "satellite.position.azimuth.4", "config.subscription.satellites" },
			{ "satellite.active.4", "config.subscription.satellites" },
			{ "satellite.ephemeris.4", "config.subscription.satellites" },
			{ "satellite.signal_to_noise.5", "config.subscription.satellites" },
			{ "satellite.position.elevation.5", "config.subscription.satellites" },
			{ "satellite.position.azimuth.5", "config.subscription.satellites" },
			{ "satellite.active.5", "config.subscription.satellites" },
			{ "satellite.ephemeris.5", "config.subscription.satellites" },
			{ "satellite.signal_to_noise.6", "config.subscription.satellites" },
			{ "satellite.position.elevation.6", "config.subscription.satellites" },
			{ "satellite.position.azimuth.6", "config.subscription.satellites" },
			{ "satellite.active.6", "config.subscription.satellites" },
			{ "satellite.ephemeris.6", "config.subscription.satellites" },
			{ "satellite.signal_to_noise.7", "config.subscription.satellites" },
			{ "satellite.position.elevation.7", "config.subscription.satellites" },
			{ "satellite.position.azimuth.7", "config.subscription.satellites" },
			{ "satellite.active.7", "config.subscription.satellites" },
			{ "satellite.ephemeris.7", "config.subscription.satellites" },
			{ "satellite.signal_to_noise.8", "config.subscription.satellites" },
			{ "satellite.position.elevation.8", "config.subscription.satellites" },
			{ "satellite.position.azimuth.8", "config.subscription.satellites" },
			{ "satellite.active.8", "config.subscription.satellites" },
			{ "satellite.ephemeris.8", "config.subscription.satellites" },
			{ "satellite.signal_to_noise.9", "config.subscription.satellites" },
			{ "satellite.position.elevation.9", "config.subscription.satellites" },
			{ "satellite.position.azimuth.9", "config.subscription.satellites" },
			{ "satellite.active.9", "config.subscription.satellites" },
			{ "satellite.ephemeris.9", "config.subscription.satellites" },
			{ "satellite.signal_to_noise.10", "config.subscription.satellites" },
			{ "satellite.position.elevation.10", "config.subscription.satellites" },
			{ "satellite.position.azimuth.10", "config.subscription.satellites" },
			{ "satellite.active.10", "config.subscription.satellites" },
			{ "satellite.ephemeris.10", "config.subscription.satellites" },
			{ "satellite.signal_to_noise.11", "config.subscription.satellites" },
			{ "satellite.position.elevation.11", "config.subscription.satellites" },
			{ "satellite.position.azimuth.11", "config.subscription.satellites" },
			{ "satellite.active.11", "config.subscription.satellites" },
			{ "satellite.ephemeris.11", "config.subscription.satellites" },
			{ "satellite.signal_to_noise.12", "config.subscription.satellites" },
			{ "satellite.position.elevation.12", "config.subscription.satellites" },
			{ "satellite.position.azimuth.12", "config.subscription.satellites" },
			{ "satellite.active.12", "config.subscription.satellites" },
			{ "satellite.ephemeris.12", "config.subscription.satellites" },
			{ "satellite.signal_to_noise.13", "config.subscription.satellites" },
			{ "satellite.position.elevation.13", "config.subscription.satellites" },
			{ "satellite.position.azimuth.13", "config.subscription.satellites" },
			{ "satellite.active.13", "config.subscription.satellites" },
			{ "satellite.ephemeris.13", "config.subscription.satellites" },
			{ "satellite.signal_to_noise.14", "config.subscription.satellites" },
			{ "satellite.position.elevation.14", "config.subscription.satellites" },
			{ "satellite.position.azimuth.14", "config.subscription.satellites" },
			{ "satellite.active.14", "config.subscription.satellites" },
			{ "satellite.ephemeris.14", "config.subscription.satellites" },
			{ "gps.position.longitude", "config.subscription.position" },
			{ "gps.position.latitude", "config.subscription.position" },
			{ "gps.position.height", "config.subscription.position" },
			{ "time.utc.hour", "config.subscription.time" },
			{ "time.utc.minute", "config.subscription.time" },
			{ "time.utc.second", "config.subscription.time" },
			{ "time.utc.day", "config.subscription.time" },
			{ "time.utc.month", "config.subscription.time" },
			{ "time.utc.year", "config.subscription.time" },
			{ "time.local.hour", "config.subscription.time" },
			{ "time.local.minute", "config.subscription.time" },
			{ "time.local.second", "config.subscription.time" },
			{ "time.local.day", "config.subscription.time" },
			{ "time.local.month", "config.subscription.time" },
			{ "time.local.year", "config.subscription.time" },
			{ "clock.source", "config.subscription.sync_status" },
			{ "clock.state", "config.subscription.sync_status" },
			{ "clock.accuracy", "config.subscription.sync_status" },
			{ "alarms.active.power_fail_a", "config.subscription.alarms" },
			{ "alarms.active.power_fail_b", "config.subscription.alarms" },
			{ "alarms.active.holdover", "config.subscription.alarms" },
			{ "alarms.active.non_holdover", "config.subscription.alarms" },
			{ "alarms.active.antenna_low", "config.subscription.alarms" },
			{ "alarms.active.antenna_high", "config.subscription.alarms" },
			{ "alarms.active.satellites_low", "config.subscription.alarms" },
			{ "gps.survey_progress", "config.subscription.gps_status" },
			{ "gps.status", "config.subscription.gps_status" },
			{ "gps.sat_count_visible", "config.subscription.gps_status" },
			{ "gps.sat_count_good", "config.subscription.gps_status" },
			{ "ptp.parent.clock_identity", "config.subscription.ptp_status" },
			{ "ptp.parent.port_number", "config.subscription.ptp_status" },
			{ "ptp.parent.gm_identity", "config.subscription.ptp_status" },
			{ "ptp.port.state.1", "config.subscription.ptp_status" },
		};

		/// <summary>
		/// lockEngineTime guards engineBoots and engineTimeOffset, lockRequestId the request
		/// counter and lockSessionId the session id, all shared between caller tasks and the
		/// communications thread.
		/// </summary>
		private object lockEngineTime = new object();
		private object lockRequestId = new object();
		private object lockSessionId = new object();

		/// <summary>
		/// These stay -1 until GetAll finds values; userIndex is the N of the user.name.N entry
		/// equal to username and enables the indexed key and protocol cases in PreSetOperations,
		/// groupIndex enables the session timeout case.
		/// </summary>
		private int sessionTimeout = -1;
		private int userIndex = -1;
		private int groupIndex = -1;
		/// <summary>
		/// Set from user.own.must_change_password by RefreshPermissions and checked by
		/// FinaliseLogin.
		/// </summary>
		private bool passChangeRequired = false;
		/// <summary>
		/// Parsed from the model string; its netVersion decides which objects GetUserInfo reads and
		/// how large GetAll batches are.
		/// </summary>
		private ClockConnectionInfo.NewVersionBreakdown versions;

		/// <summary>
		/// Closing from the finalizer stops the communications thread when the object is collected.
		/// </summary>
		~ClockConnectionTNC() {
			Close();
		}
		/// <summary>
		/// The constructor opens the connection, which starts the communications thread at once;
		/// logging in is a separate step.
		/// </summary>
		public ClockConnectionTNC(ClockConnectionInfo info) {
			Open(info);
		}
		public string UserName { get { return username; } }

		/// <summary>
		/// Builds a hex dump of a message for the debug event, one line per BER element in
		/// depth-first order, indented by depth and prefixed with &lt; for received (RxnTx 1) or
		/// &gt; for sent. Top-level fields are labelled by their position in the header layout
		/// MessageOpen writes, padded to column cut so labels line up.
		/// </summary>
		private void DumpMessage(int RxnTx, Message msg) {
			int cut = 50;
			StringBuilder sb = new StringBuilder();
			int pos = 0;
			int cnt = 0;
			bool authPayl = false;
			BerEncoder dump = new BerEncoder();
			if (RxnTx == 1) {
				if (serialPort != null) {
					sb.AppendFormat("<<< from {0}\n", serialPort.PortName);
				} else {
					sb.AppendFormat("<<< from {0}\n", clockAddress.ToString());
				}
			} else {
				if (serialPort != null) {
					sb.AppendFormat(">>>>> to {0}\n", serialPort.PortName);
				} else {
					sb.AppendFormat(">>>>> to {0}\n", clockAddress.ToString());
				}
			}
			using (MemoryStream stmp = new MemoryStream()) {
				// An explicit stack holds (depth, element) pairs; children are pushed last-first
				// so they pop in document order.
				Stack<Tuple<int, BerElement>> stack = new Stack<Tuple<int, BerElement>>();
				stack.Push(new Tuple<int, BerElement>(0, msg.eltMessage));
				while (stack.Count() > 0) {
					Tuple<int, BerElement> elt = stack.Pop();
					if (RxnTx == 1) {
						sb.Append('<');
					} else {
						sb.Append('>');
					}
					sb.Append(' ', elt.Item1);
					pos += elt.Item1;
					stmp.SetLength(0);
					// Each element is re-encoded on its own, so a parent's line shows its whole
					// encoding including its children.
					dump.Encode(stmp, elt.Item2);
					foreach (byte b in stmp.ToArray()) {
						sb.Append(string.Format("{0:X2} ", b));
						pos += 3;
					}
					if (elt.Item1 == 1) {
						if (pos < cut) {
							sb.Append(' ', cut - pos);
						}
						// cnt is the index of the next header field expected; cases that meet an
						// optional field leave cnt unchanged so the next element is tested against
						// the same case again.
						switch (cnt) {
						case 0:
							sb.Append(String.Format("- version & flags"));
							cnt++;
							break;
						case 1:
							sb.Append(String.Format("- Engine ID"));
							cnt++;
							break;
						// An OctetString here is the optional authentication engine id that
						// MessageReceive also accepts; otherwise this element is the session id
						// and the label moves on.
						case 2:
							if (elt.Item2.Tag == (uint)BerType.OctetString) {
								sb.Append(String.Format("- Authentication engine ID"));
							} else {
								sb.Append(String.Format("- Session key"));
								cnt++;
							}
							break;
						case 3:
							sb.Append(String.Format("- engine boots"));
							cnt++;
							break;
						case 4:
							sb.Append(String.Format("- engine time"));
							cnt++;
							break;
						case 5:
							sb.Append(String.Format("- request id"));
							cnt++;
							break;
						case 6:
							sb.Append(String.Format("- error"));
							cnt++;
							break;
						case 7:
							sb.Append(String.Format("- username"));
							cnt++;
							break;
						case 8:
							sb.Append(String.Format("- auth hash"));
							cnt++;
							break;
						case 9:
							sb.Append(String.Format("- priv salt"));
							// A salt longer than one byte means the scope is encrypted, so domain
							// and operation appear one level deeper, under the privacy scope
							// element.
							if (elt.Item2.Tag == (uint)BerType.OctetString && elt.Item2.Length > 1) {
								authPayl = true;
							}
							cnt++;
							break;
						case 10:
							// Without encryption the optional domain string and then the operation
							// sit at top level; with it they are labelled at depth 2 in the branch
							// below.
							if (authPayl) {
								sb.Append(String.Format("- privacy scope"));
								cnt++;
							} else if (elt.Item2.Tag == (uint)BerType.OctetString) {
								sb.Append(String.Format("- domain"));
							} else {
								sb.Append(String.Format("- operation"));
								cnt++;
							}
							break;
						}
					} else if (authPayl && elt.Item1 == 2) {
						if (pos < cut) {
							sb.Append(' ', cut - pos);
						}
						if (elt.Item2.Tag == (uint)BerType.OctetString) {
							sb.Append(String.Format("- domain"));
						} else {
							sb.Append(String.Format("- operation"));
						}
					}
					sb.Append("\n");
					pos = 0;
					if (elt.Item2.HasChildren) {
						int child = elt.Item2.Children.Count();
						while (child-- > 0) {
							stack.Push(new Tuple<int, BerElement>(elt.Item1 + 1, elt.Item2.Children[child]));
						}
					}
				}
			}
			CommsDebugEventArgs myCDELegacyFormat = new CommsDebugEventArgs();
			myCDELegacyFormat.Msg = sb.ToString();
			myCDELegacyFormat.Level = (RxnTx == 1 ? CommsDebugLevel.DECODE_DEBUG : CommsDebugLevel.ENCODE_DEBUG);
			OnDebug(myCDELegacyFormat);
		}
		/// <summary>
		/// Indexes the entry by id and by name; a later entry with the same id or the same name
		/// replaces the earlier one in that dictionary.
		/// </summary>
		private void SetObjectInfo(ObjInfo objInfo) {
			objIds[objInfo.id] = objInfo;
			objNames[objInfo.name] = objInfo;
		}

		/// <summary>
		/// Packs each object's baseAccess into two bits, four objects per byte, starting at
		/// minimumObjectId: 0 none, 1 read-only, 3 read-write. For id 106 with minimum 100, nom is
		/// 6, so the bits go to byte 1 at shift 4 under mask 0x30, and read-write writes 0x30.
		/// </summary>
		private void UpdateInherantPermissions() {
			// Needs at least one object, as Max throws on an empty collection. The array has (last
			// + 3) / 4 + 1 bytes, enough for offset last: last 6 needs byte 1 and gets 3 bytes.
			uint last = objIds.Keys.Max() - minimumObjectId;
			inherantPermissions = new byte[((last + 3) / 4) + 1];
			int i;
			for (i = 0; i < inherantPermissions.Length; i++) {
				inherantPermissions[i] = 0;
			}
			foreach (KeyValuePair<uint, ObjInfo> x in objIds) {
				if (x.Key < minimumObjectId) {
					continue;
				}
				uint nom = x.Key - minimumObjectId;
				uint pos = nom >> 2;
				byte shift = (byte)((nom & 3) << 1);
				byte mask = (byte)(3 << shift);
				byte bits = 0;
				switch (x.Value.baseAccess) {
				case KavElement.AccessType.None:
					break;
				case KavElement.AccessType.ReadOnly:
					bits = (byte)(1 << shift);
					break;
				case KavElement.AccessType.ReadWrite:
					bits = (byte)(3 << shift);
					break;
				}
				// Objects without access in the description are logged and left at 0.
				if (bits == 0) {
					OnDebug(CommsDebugLevel.DECODE_DEBUG, String.Format("no access set for {0}", x.Value.name));
				}
				// Clearing the object's two bits before setting them lets a repeated id overwrite
				// the earlier value instead of merging with it.
				inherantPermissions[pos] &= (byte)~mask;
				inherantPermissions[pos] |= bits;
			}
		}

		/// <summary>
		/// One caller request tracked by the communications thread: timeout is the wait per attempt
		/// in milliseconds, timer the time left on the current attempt, retries the resends still
		/// allowed. ev is set when a reply arrives or the thread gives up; response is then the
		/// reply or null, which ProcessResponse reports as TIMEOUT.
		/// </summary>
		private class Interaction {
			public uint timeout;
			public uint timer;
			public uint retries;
			public Message request;
			public Message response;
			public ManualResetEvent ev;
			public Interaction() {
				this.timer = this.timeout = 3000;
				this.retries = 3;
				this.request = this.response = null;
				this.ev = new ManualResetEvent(false);
			}
		};
		/// <summary>
		/// Resets the interaction so one object can be sent again, as PutFile and GetFile do for
		/// each block, then wakes the thread. With the default 3000 ms and 3 retries a silent clock
		/// is reported after about 12 s: sends at 0, 3, 6 and 9 s and failure at 12 s.
		/// </summary>
		private void enqueue(Interaction msg) {
			msg.ev.Reset();
			msg.timer = msg.timeout;
			msg.retries = 3;
			msg.response = null;
			outputQueue.Enqueue(msg);
			outputReady.Set();
		}

		/// <summary>
		/// A poll or subscription message generated by the thread itself; lastSent is on the
		/// Environment.TickCount scale and retries counts sends.
		/// </summary>
		private class LocalMessage {
			public Message msg;
			public double lastSent;
			public uint retries;
			public LocalMessage(Message msg) {
				this.msg = msg;
				this.lastSent = 0;
				this.retries = 0;
			}
		};

		/// <summary>
		/// Splits the serial byte stream into whole messages: a 0xf0 tag byte, a BER length in
		/// short or long form, then that many payload bytes. Completed frames, tag and length bytes
		/// included, go to incomingPackets and set serialInputReady. All state is static, so every
		/// serial connection in the process shares this one parser.
		/// </summary>
		private class SerialParser {
			public static ConcurrentQueue<byte[]> incomingPackets = new ConcurrentQueue<byte[]>();
			public static ManualResetEvent serialInputReady = new ManualResetEvent(false);
			private static MemoryStream serialMs = new MemoryStream();
			private enum State : int {
				TAG,
				LENGTH_BASE,
				LENGTH_CONT,
				PAYLOAD,
				DONE,
			};
			private static State state = State.TAG;
			private static uint lengthLength;
			private static uint length;
			private static uint timeout;
			/// <summary>
			/// Runs on the serial port's event thread, so it only queues frames and signals;
			/// decoding happens on the communications thread.
			/// </summary>
			public static void SerialRx(object sender, SerialDataReceivedEventArgs e) {
				SerialPort sp = (SerialPort)sender;
				if (!sp.IsOpen) {
					return;
				}
				int read_bytes;
				byte[] read_buf;
				read_bytes = sp.BytesToRead;
				read_buf = new byte[read_bytes];
				sp.Read(read_buf, 0, read_bytes);
				uint now = (uint)Environment.TickCount;
				// A partial frame is dropped when more than 1000 ms passed since its tag. The sign
				// bit of timeout - now shows whether now has passed timeout, which holds across a
				// TickCount wrap: timeout 1000 and now 1200 give 0xFFFFFF38, sign set, so the
				// frame is reset.
				if (state != State.TAG) {
					if (((timeout - now) & 0x80000000) != 0) {
						state = State.TAG;
						serialMs.Dispose();
						serialMs = new MemoryStream();
					}
				}
				foreach (byte b in read_buf) {
					switch (state) {
					// Bytes before a 0xf0 are skipped and not buffered.
					case State.TAG:
						if (b == 0xf0) {
							state = State.LENGTH_BASE;
							timeout = now + 1000;
						}
						break;
					case State.LENGTH_BASE:
						// A length byte of 0x00 or 0x80 returns to hunting for a tag.
						if ((b & 0x7f) == 0) {
							state = State.TAG;
							length = 0;
						} else if ((b & 0x80) != 0) {
							lengthLength = (byte)(b & 0x7f);
							length = 0;
							state = State.LENGTH_CONT;
						} else {
							length = (byte)(b & 0x7f);
							state = State.PAYLOAD;
						}
						break;
					case State.LENGTH_CONT:
						length <<= 8;
						length |= b;
						if (--lengthLength == 0) {
							state = State.PAYLOAD;
						}
						break;
					case State.PAYLOAD:
						// Counts payload bytes down; the frame completes on the last one.
						if (--length == 0) {
							state = State.DONE;
						}
						break;
					}

					// This write comes after the switch, so the tag byte is stored because the
					// state has already left TAG, while bytes skipped during hunting are not.
					if (state != State.TAG) {
						serialMs.WriteByte(b);
					}
					if (state == State.DONE) {
						incomingPackets.Enqueue(serialMs.ToArray());
						serialMs.Dispose();
						serialMs = new MemoryStream();
						serialInputReady.Set();
						state = State.TAG;
						lengthLength = 0;
						length = 0;
					}
				}
			}
		}

		/// <summary>
		/// Owns the transport and every timer. Each loop ages in-flight requests and resends or
		/// fails them, turns subscription changes and due polls into thread-owned messages, then
		/// waits on the outbound event and the receive handle for at most nextEvent ms, so timers
		/// and polls need no separate clock. Returns when a null interaction is dequeued or the
		/// serial port cannot be opened.
		/// </summary>
		private void CommunicationsThread() {
			// Requests sent and awaiting a reply, keyed by request id; only this thread touches
			// it.
			Dictionary<uint, Interaction> inFlight = new Dictionary<uint, Interaction>();
			// wh[0] wakes on new outbound work and wh[1] on received data; the index WaitAny
			// returns picks the branch below.
			WaitHandle[] wh = new WaitHandle[2];
			IAsyncResult udpAsync = null;
			UdpClient udp = null;
			Queue<LocalMessage> localMessages = new Queue<LocalMessage>();

			wh[0] = outputReady;
			// UDP binds to localAddress and keeps one BeginReceive outstanding; its wait handle is
			// replaced in wh[1] after every receive.
			if (clockAddress != null) {
				udp = new UdpClient(localAddress);
				udpAsync = udp.BeginReceive(null, null);
				wh[1] = udpAsync.AsyncWaitHandle;
			} else {
				int retries = 10;
				serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialParser.SerialRx);
				wh[1] = SerialParser.serialInputReady;
				// Makes nine attempts to open the port, two seconds apart; if all fail the thread
				// ends and IsOpen turns false.
				while (--retries > 0) {
					try {
						serialPort.Open();
					} catch (Exception) {
						Thread.Sleep(2000);
						continue;
					}
					break;
				}
				if (retries == 0) {
					return;
				}
			}

			uint now = (uint)Environment.TickCount;
			uint last = now;
			uint delta;
			uint nextEvent;
			while (true) {
				Message pollOp = null;
				Message hintOp = null;
				nextEvent = 1000;
				now = (uint)Environment.TickCount;
				// Unsigned subtraction keeps the elapsed time right across a TickCount wrap.
				delta = now - last;
				// Copied to an array because failed entries are removed from the dictionary inside
				// the loop.
				Interaction[] commands = inFlight.Values.ToArray();
				foreach (Interaction i in commands) {
					if (i.timer > delta) {
						i.timer = i.timer - delta;
						if (i.timer < nextEvent) {
							nextEvent = i.timer;
						}
					} else if (i.timer > 0) {
						i.timer = 0;
						if (i.retries > 0) {
							i.timer = i.timeout;
							if (i.timer < nextEvent) {
								nextEvent = i.timer;
							}
							OnDebug(CommsDebugLevel.ENCODE_DEBUG, "Resending request.");
							i.retries--;
							if (!MessageSend(udp, i.request)) {
								OnDebug(CommsDebugLevel.ENCODE_DEBUG, "Serial port closed.");
								if (i.ev != null) {
									i.response = null;
									i.ev.Set();
								}
								inFlight.Remove(i.request.requestId);
							}
						} else {
							OnDebug(CommsDebugLevel.ENCODE_DEBUG, "Maximum retries reached.");
							if (i.ev != null) {
								i.response = null;
								i.ev.Set();
							}
							inFlight.Remove(i.request.requestId);
						}
					}
				}

				// subscriptions is locked because Watch adds and updates entries from caller
				// threads.
				lock (subscriptions) {
					foreach (KeyValuePair<string, Subscription> subs in subscriptions) {
						// Releasing a grouped name: when the group's last user goes, the group
						// object is written 2 in the single 0xa3 hint message built for this pass.
						if (subs.Value.deactivate) {
							if (asyncGroups.ContainsKey(subs.Key) && asyncUsers[asyncGroups[subs.Key]] > 0) {
								if (--asyncUsers[asyncGroups[subs.Key]] == 0) {
									if (hintOp == null) {
										hintOp = MessageOpen(0xa3);
									}
									hintOp.eltOp.AddChild().Set(objNames[asyncGroups[subs.Key]].id, (uint)BerType.Integer);
									hintOp.eltOp.AddChild().Set(2, (uint)BerType.Integer);
								}
							}
							subs.Value.activate = false;
						} else if (subs.Value.activate) {
							// A new watch on a grouped name is served asynchronously; only the
							// group's first user adds the write of 1 to the group object.
							subs.Value.activate = false;
							if (asyncGroups.ContainsKey(subs.Key)) {
								subs.Value.asynchronous = true;
								if (asyncUsers[asyncGroups[subs.Key]]++ == 0) {
									OnDebug(CommsDebugLevel.ENCODE_DEBUG, String.Format("subscribing to {0} {1}", asyncGroups[subs.Key], objNames[asyncGroups[subs.Key]].id));
									if (hintOp == null) {
										hintOp = MessageOpen(0xa3);
									}
									hintOp.eltOp.AddChild().Set(objNames[asyncGroups[subs.Key]].id, (uint)BerType.Integer);
									hintOp.eltOp.AddChild().Set(1, (uint)BerType.Integer);
								}
							}
						}
						// Polled names: once rate has elapsed the id joins one read message shared
						// by every due name, and the wait is cut to the time until the next poll,
						// so rate 1000 with 400 ms elapsed leaves 600 ms.
						if (!subs.Value.deactivate && !subs.Value.asynchronous) {
							uint sampleAt = now - subs.Value.lastQueried;
							if (sampleAt >= subs.Value.rate) {
								if (pollOp == null) {
									pollOp = MessageOpen(0xa0);
								}
								pollOp.eltOp.AddPair(objNames[subs.Key].id);
								subs.Value.lastQueried = now;
								sampleAt = subs.Value.rate;
							} else {
								sampleAt = subs.Value.rate - sampleAt;
							}
							if (sampleAt < nextEvent) {
								nextEvent = sampleAt;
							}
						}
					}
				}
				// Thread-generated messages bypass inFlight and are matched only against the head
				// of localMessages.
				if (pollOp != null) {
					localMessages.Enqueue(new LocalMessage(pollOp));
				}
				if (hintOp != null) {
					localMessages.Enqueue(new LocalMessage(hintOp));
				}
				// Only the head is sent; it is resent every 3000 ms and dropped on the fourth
				// check, so it goes out at most three times. lastSent starting at 0 normally makes
				// the first send immediate.
				if (localMessages.Count > 0) {
					LocalMessage head = localMessages.Peek();
					if (Environment.TickCount - head.lastSent > 3000) {
						if (++head.retries > 3) {
							localMessages.Dequeue();
						} else {
							MessageSend(udp, head.msg);
						}
						head.lastSent = Environment.TickCount;
					}
				}

				last = now;
				// Waits at most until the nearest timer or poll, 1000 ms when nothing is pending.
				int idx = WaitHandle.WaitAny(wh, (int)nextEvent);
				switch (idx) {
				case 0: // outputReady
#region Outbound
					Interaction outbound;
					while (outputQueue.TryDequeue(out outbound)) {
						// The null sentinel from Close or Reboot closes UDP or serial and ends the
						// thread; anything queued behind it is never sent.
						if (outbound == null) {
							OnDebug(CommsDebugLevel.ENCODE_DEBUG, "Close connection (as requested)");
							if (udp != null) {
								udp.Close();
							}
							if (serialPort != null) {
								try {
									serialPort.Close();
								} catch (System.IO.IOException) {
									serialPort.Dispose();
								}
							}
							return;
						} else {
							// Only requests written successfully are tracked; a failed write
							// signals the caller at once with a null response.
							if (MessageSend(udp, outbound.request)) {
								inFlight.Add(outbound.request.requestId, outbound);
							} else if (outbound.ev != null) {
								outbound.response = null;
								outbound.ev.Set();
							}
						}
					}
#endregion
					break;
				case 1: // inbound packet
#region Inbound
					byte[] buf = null;
					do {
						if (udp != null) {
							wh[1].Close();
							IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
							// The packet is collected and the next BeginReceive issued right away,
							// so the socket keeps listening while this packet is processed.
							buf = udp.EndReceive(udpAsync, ref remote);
							// After an address change to broadcast, the first reply's sender
							// becomes the clock address when the address is still the broadcast
							// one and is_on_remote_network returns false for that sender.
							if (passiveDiscovery) {
								passiveDiscovery = false;
								if (clockAddress.Address.Equals(Helpers.BroadcastAddress) && !ClockDiscovery.is_on_remote_network(remote, localAddress.Address, ClockDiscovery.get_netmask(localAddress.Address))) {
									clockAddress.Address = new IPAddress(remote.Address.GetAddressBytes());
									connectionInfo.BroadcastOnly = false;
									connectionInfo.RemoteAddress = clockAddress.ToString();
								}
							}
							// slight race condition here, do ASAP
							udpAsync = udp.BeginReceive(null, null);
							wh[1] = udpAsync.AsyncWaitHandle;
						} else {
							// more race conditions!
							SerialParser.serialInputReady.Reset();
							// One queued frame is taken per pass of the do/while; the loop
							// condition drains the rest before waiting again.
							SerialParser.incomingPackets.TryDequeue(out buf);
						}

						// MessageReceive returns null for frames that fail to parse, check or
						// authenticate, and those are dropped here.
						Message inbound = MessageReceive(buf);
						if (inbound != null && inbound.eltOp != null) {
							// Notifications answer no request, so they are decoded without one and
							// handed to notify.
							if (inbound.eltOp.Tag == (uint)0xa5) { // notification
								KavSet res = new KavSet();
								PayloadToKAV(inbound.eltOp, out res, null);
								int hint = res["special.notification"].Int32;
								if (notify != null) {
									notify.Invoke(this, new NotificationEventArgs(res));
								}
							} else if (localMessages.Count > 0 && localMessages.Peek().msg.requestId == inbound.requestId) {
								LocalMessage head = localMessages.Dequeue();
								KavSet res = new KavSet();
								Result rc = ProcessResponse(head.msg, inbound, out res, CancellationToken.None);
								if (head.msg.eltOp.Tag == 0xa0) { // ... and expect a report
									if (inbound.eltOp.Tag == 0xa9 && inbound.eltOp.ChildCount > 0) {
										OnDebug(CommsDebugLevel.DECODE_DEBUG, String.Format("Unsolicited notification."));
										if (notify != null) {
											notify.Invoke(this, new NotificationEventArgs(res));
										}
									}
								}
							} else if (inFlight.ContainsKey(inbound.requestId)) {
								Interaction info = inFlight[inbound.requestId];
								inFlight.Remove(inbound.requestId);
								if (info.ev != null) {
									info.response = inbound;
									info.ev.Set();
								}
							}
						}
					} while (udp == null && SerialParser.incomingPackets.Count > 0) ;
#endregion
					break;
				case WaitHandle.WaitTimeout:
				default:
					break;
				}
			}
		}
		/// <summary>
		/// Turns a reply into a Result and, for replies with values, a KavSet; request matters
		/// because results of 0xae and 0xaf requests are named under the default prefix. A null msg
		/// means the thread gave up and is reported as TIMEOUT, though cancellation of ct is
		/// checked first and wins.
		/// </summary>
		private Result ProcessResponse(Message request, Message msg, out KavSet res, CancellationToken ct) {
			res = null;
			uint tag;
			if (ct.IsCancellationRequested) {
				return Result.CANCELLED;
			}
			if (msg == null || msg.eltOp == null) {
				return Result.TIMEOUT;
			} else if (msg.eltOp.Tag == (uint)0xa8) { // report
				// A report carries one pair: the special.report object id and a status code, of
				// which only 14 means success.
				if (msg.eltOp.ChildCount < 2) {
					return Result.PROTOCOL_ERROR;
				}
				if (msg.eltOp.Children[0].Tag != (uint)BerType.Integer) {
					return Result.PROTOCOL_ERROR;
				}
				if (!msg.eltOp.Children[0].Get(out tag) || tag != objNames["special.report"].id) {
					return Result.PROTOCOL_ERROR;
				}
				if (msg.eltOp.Children[1].Tag != (uint)BerType.Integer) {
					return Result.PROTOCOL_ERROR;
				}
				if (!msg.eltOp.Children[1].Get(out tag)) {
					return Result.PROTOCOL_ERROR;
				}
				// Codes not listed here fall through to NO_ACCESS at the end of the method.
				switch (tag) {
				case 1: // badValue
					return Result.PROTOCOL_ERROR;
				case 2: // commitFailure
					return Result.PROTOCOL_ERROR;
				case 3: // permissionDenied
					return Result.AUTH_FAILURE;
				case 4: // authenticationFailure
					return Result.AUTH_FAILURE;
				case 5: // notSupported
					return Result.AUTH_FAILURE;
				case 7: // internalError
					return Result.AUTH_FAILURE;
				case 8: // badOid
					return Result.AUTH_FAILURE;
				case 9: // noSuchName
					return Result.AUTH_FAILURE;
				case 10: // objectUnavailable
					return Result.AUTH_FAILURE;
				case 11: // noCreation
					return Result.AUTH_FAILURE;
				case 12: // inconsistentName
					return Result.AUTH_FAILURE;
				case 13: // inconsistentValue
					return Result.AUTH_FAILURE;
				case 14: // success
					return Result.SUCCESS;
				case 15: // noSuchObject
					return Result.BAD_OBJECT;
				case 16: // noSuchInstance
					return Result.BAD_OBJECT;
				case 17: // authenticationWarning
					return Result.AUTH_FAILURE;
				case 18: // privacyWarning
					return Result.AUTH_FAILURE;
				case 19: // scopeMismatch
					return Result.NO_ACCESS;
				}
			} else if (msg.eltOp.Tag == (uint)0xa7) { // background
				return Result.SUCCESS;
			} else if (msg.eltOp.Tag == (uint)0xad) { // getNextResult
				uint responseType;
				uint responseValue;
				if (msg.eltOp.ChildCount < 3) {
					return Result.PROTOCOL_ERROR;
				}
				if (!msg.eltOp.Children[0].Get(out responseType) || !msg.eltOp.Children[1].Get(out responseValue)) {
					return Result.PROTOCOL_ERROR;
				}
				switch (responseType) {
				case 3:
					res = new KavSet();
					res.Set("file_res.payload", msg.eltOp.Children[2].RawData);
					res.Set("file_res.blocknum", responseValue);
					break;
				case 4:
					break;
				case 5:
					switch (responseValue) {
					case 0: // hardwareError
						return Result.HARDWARE_ERROR;
					case 1: // badVersion
						return Result.BAD_OBJECT;
					case 2: // noAccess
						return Result.NO_ACCESS;
					default:
						return Result.NO_ACCESS;
					}
				default:
					return Result.NO_ACCESS;
				}
				return Result.SUCCESS;
			} else if (msg.eltOp.Tag == (uint)0xa9) { // result
				if (request.eltOp.Tag == 0xae) { // proxySet
					return PayloadToKAV(msg.eltOp, out res, "default");
				} else if (request.eltOp.Tag == 0xaf) { // set
					return PayloadToKAV(msg.eltOp, out res, "default");
				} else {
					return PayloadToKAV(msg.eltOp, out res, null);
				}
			}
			return Result.NO_ACCESS;
		}

		/// <summary>
		/// True while the communications thread runs; a failed serial open, Close or the stop step
		/// of Reboot ends it.
		/// </summary>
		public override bool IsOpen { get {
			return commsThread != null && commsThread.IsAlive;
		} }
		/// <summary>
		/// Cancels the default token, ending the waits of every operation started without a token
		/// of its own.
		/// </summary>
		public override void Cancel() {
			tasks.Cancel();
		}

		/// <summary>
		/// Seeds the fixed objects needed before the object description is loaded, such as serial
		/// number and the user's security methods, and marks the dictionary as not yet loaded.
		/// </summary>
		private void add_default_objects() {
			SetObjectInfo(new ObjInfo(1, "special.report", KavElement.Base.Unsigned, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(4, "special.notification", KavElement.Base.Unsigned, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(7, "special.bulk.first", KavElement.Base.Unsigned, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(8, "special.bulk.max", KavElement.Base.Unsigned, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(10, "system.serial_number", KavElement.Base.String, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(11, "system.unitname", KavElement.Base.String, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(12, "snmp.sysDescr", KavElement.Base.String, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(13, "system.status", KavElement.Base.String, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(14, "system.security_policy.password_count", KavElement.Base.Unsigned, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(15, "user.own.auth_method", KavElement.Base.Unsigned, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(16, "user.own.priv_method", KavElement.Base.Unsigned, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(17, "user.own.new_auth_method", KavElement.Base.Unsigned, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(18, "system.product_code", KavElement.Base.String, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(19, "file.size.object_desc", KavElement.Base.Unsigned, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(20, "system.identify", KavElement.Base.Unsigned, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(21, "system.sub_device_index", KavElement.Base.Unsigned, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(22, "system.security_policy.insecure", KavElement.Base.Boolean, KavElement.AccessType.ReadWrite));
			SetObjectInfo(new ObjInfo(24, "system.clock_serial_number", KavElement.Base.String, KavElement.AccessType.ReadOnly));

			// The security_policy.flags entry is seeded only while no module serial is known.
			if (connectionInfo.ModuleSerial == null || connectionInfo.ModuleSerial.Length == 0) {
				SetObjectInfo(new ObjInfo(836, "system.security_policy.flags", KavElement.Base.Unsigned, KavElement.AccessType.ReadWrite));
			}
			haveDictionary = false;
		}
		/// <summary>
		/// Restarts the communications thread if it stopped, keeping the existing dictionary,
		/// addresses and keys, then probes the clock with an unsigned read of the serial number.
		/// With andLogin and a remembered username it then logs in again through ReLogin.
		/// </summary>
		public override Task<Result> ReOpen(bool andLogin, CancellationToken ct) {
			return Task<Result>.Factory.StartNew((Object x) => {
				if (closing != null && !closing.IsCompleted) {
					closing.Wait();
				}
				if (connectionInfo == null) {
					return Result.AUTH_FAILURE;
				}
				if (commsThread == null || !commsThread.IsAlive) {
					Random rnd = new Random();
					// A fresh queue and event drop anything an earlier thread left behind,
					// including its null sentinel.
					outputQueue = new ConcurrentQueue<Interaction>();
					outputReady = new AutoResetEvent(false);
					closing = null;
					sessionId = 0;
					requestId = (uint)rnd.Next();
					if ((connectionInfo.Protocol & 3) != 0) {
						serialPort = new SerialPort();
						serialPort.PortName = connectionInfo.RemoteAddress;
						serialPort.BaudRate = 921600;
						serialPort.DataBits = 8;
						serialPort.StopBits = StopBits.One;
						serialPort.Parity = Parity.None;
					}
					loginStatus = LoginStatus.LOGIN_OFFLINE;
					commsThread = new Thread(CommunicationsThread);
					commsThread.Start();
				}
				// Replacing tasks lets new operations run after an earlier Cancel.
				tasks = new CancellationTokenSource();
				if (!ct.CanBeCanceled) {
					ct = tasks.Token;
				}

				Interaction s = new Interaction();
				Result ret;
				KavSet res;

				// Clearing username while MessageOpen runs puts an empty user name into the probe;
				// the name is restored right after.
				string temp = username;
				username = null;
				s.request = MessageOpen(0xa0, "", true);
				s.request.eltOp.AddPair(objNames["system.serial_number"].id);
				enqueue(s);
				// Waits without a timeout of its own; the Interaction's retries bound the wait to
				// about 12 s unless ct fires first.
				WaitHandle.WaitAny(new [] {s.ev, ct.WaitHandle});
				username = temp;
				ret = ProcessResponse(s.request, s.response, out res, ct);

				if (ret != Result.SUCCESS) {
					return ret;
				}

				if (andLogin && username != null) {
					return ReLogin(ct);
				}

				return Result.SUCCESS;
			}, ct);
		}
		/// <summary>
		/// Resets every piece of session state for info, picks the transport from info.Protocol and
		/// starts the communications thread. If a thread is already running it returns SUCCESS
		/// without applying info.
		/// </summary>
		public override Result Open(ClockConnectionInfo info) {
			if (closing != null && !closing.IsCompleted) {
				closing.Wait();
			}
			Random rnd = new Random();
			if (commsThread != null && commsThread.IsAlive) {
				return Result.SUCCESS;
			}
			subscriptions = new Dictionary<string, Subscription>();
			outputQueue = new ConcurrentQueue<Interaction>();
			outputReady = new AutoResetEvent(false);
			objIds = new Dictionary<uint, ObjInfo>();
			objNames = new Dictionary<string, ObjInfo>();
			closing = null;
			tasks = new CancellationTokenSource();
			username = null;
			userIndex = -1;
			authKey = null;
			privKey = null;
			sessionId = 0;
			requestId = (uint)rnd.Next();
			connectionInfo = info;
			versions = new ClockConnectionInfo.NewVersionBreakdown(info.Model);
			add_default_objects();
			// Any of bits 0x7c selects UDP to port 9997, at the broadcast address when
			// BroadcastOnly; otherwise bits 0x3 select a serial port named by RemoteAddress at
			// 921600 baud, 8 data bits, one stop bit, no parity.
			if ((info.Protocol & 0x7c) != 0) {
				if (info.BroadcastOnly) {
					clockAddress = Helpers.StringToEP(Helpers.BroadcastAddress.ToString(), 9997);
				} else {
					clockAddress = Helpers.StringToEP(info.RemoteAddress, 9997);
				}
				if (info.LocalAddress != null) {
					// Only the host part of LocalAddress is used; the local port is left for the
					// system to choose.
					localAddress = Helpers.StringToEP(info.LocalAddress.Split(new [] {':'})[0], 0);
				} else {
					localAddress = new IPEndPoint(IPAddress.Any, 0);
				}
				serialPort = null;
			} else if ((info.Protocol & 3) != 0) {
				clockAddress = null;
				serialPort = new SerialPort();
				serialPort.PortName = info.RemoteAddress;
				serialPort.BaudRate = 921600;
				serialPort.DataBits = 8;
				serialPort.StopBits = StopBits.One;
				serialPort.Parity = Parity.None;
			}
			loginStatus = LoginStatus.LOGIN_OFFLINE;
			// Each character of the id strings is narrowed to its low byte.
			clockId = new byte[info.ClockId.Length];
			for (var i = 0; i < info.ClockId.Length; ++i) {
				clockId[i] = (byte)info.ClockId[i];
			}
			authId = new byte[info.AuthID.Length];
			for (var i = 0; i < info.AuthID.Length; ++i) {
				authId[i] = (byte)info.AuthID[i];
			}
			// Seeds engine time and boots from info so the first messages carry these values
			// before any reply updates them.
			lock (lockEngineTime) {
				engineTimeOffset = info.EngineTime - Helpers.Seconds;
				engineBoots = info.EngineBoots;
			}
			lock (lockSessionId) {
				sessionId = 0;
			}
			lock (lockRequestId) {
				requestId = 0;
			}
			commsThread = new Thread(CommunicationsThread);
			commsThread.Start();
			return Result.SUCCESS;
		}
		/// <summary>
		/// Forgets the user first, so Close skips the 0xaa message and its wait.
		/// </summary>
		public Task<Result> CloseNow(CancellationToken ct = default(CancellationToken)) {
			username = null;
			userIndex = -1;
			return Close(ct);
		}
		/// <summary>
		/// Returns a task that, when a user is logged in, sends a 0xaa message and waits for its
		/// reply or timeout, then queues the null sentinel and joins the thread. A call while
		/// closing gets the same task; a closed connection gets a completed SUCCESS.
		/// </summary>
		public override Task<Result> Close(CancellationToken ct = default(CancellationToken)) {
			if (closing != null && !closing.IsCompleted) {
				return closing;
			}

			try {
				if (commsThread == null || !commsThread.IsAlive) {
					TaskCompletionSource<Result> nowt = new TaskCompletionSource<Result>();
					nowt.SetResult(Result.SUCCESS);
					return nowt.Task;
				}
			} catch (System.Threading.ThreadStateException) {
				TaskCompletionSource<Result> nowt = new TaskCompletionSource<Result>();
				nowt.SetResult(Result.SUCCESS);
				return nowt.Task;
			}

			closing = Task<Result>.Factory.StartNew(() => {
				// Cancelling tasks first releases any operation waiting on the default token.
				tasks.Cancel();
				if (username != null && username != "") {
					Interaction s = new Interaction();
					s.request = MessageOpen(0xaa, "", false);
					enqueue(s);
					WaitHandle.WaitAny(new[] {s.ev});
				}
				loginStatus = LoginStatus.LOGIN_OFFLINE;
				outputQueue.Enqueue(null);
				outputReady.Set();
				commsThread.Join();
				// A closed connection holds no thread, so a later Close (from a finalizer) does
				// not touch a thread object that may already be finalized.
				commsThread = null;
				return Result.SUCCESS;
			});
			return closing;
		}

		/// <summary>
		/// Logs in again with the keys already held, as ReOpen and Reboot need. Only a timeout or
		/// cancel while reading the user's methods aborts; the session id is reset to 0 for the
		/// 0xa6 request, and on success the reply's session id is adopted before FinaliseLogin.
		/// </summary>
		public Result ReLogin(CancellationToken ct) {
			loginStatus = LoginStatus.LOGIN_CONNECTING;

			Result ret;
			KavSet res = new KavSet();
			Interaction commsInfo = new Interaction();
			ret = GetUserInfo(ct);
			if (ret == Result.TIMEOUT || ret == Result.CANCELLED) {
				OnDebug(CommsDebugLevel.ENCODE_DEBUG, String.Format("prope response {0}", ret.ToString()));
				loginStatus = LoginStatus.LOGIN_FAILED;
				return ret;
			}

			lock (lockSessionId) {
				sessionId = 0;
			}

			// In insecure mode the fixed user name and password replace the held credentials, and
			// both keys are localised from that password.
			if (connectionInfo.Insecure) {
				username = "user";
				authKey = LocalisePassword(authMethod, "password", authId);
				privKey = LocalisePassword(authMethod, "password", authId);
				userIndex = -1;
			}

			commsInfo.request = MessageOpen((uint)0xa6);
			OnDebug(CommsDebugLevel.ENCODE_DEBUG, "Sending login...");
			enqueue(commsInfo);
			WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});

			if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
				loginStatus = LoginStatus.LOGIN_FAILED;
				return ret;
			}

			lock (lockSessionId) {
				sessionId = commsInfo.response.sessionId;
			}

			return FinaliseLogin(ct);
		}

		/// <summary>
		/// Localises password with the current authentication method and authId and compares it
		/// with the stored privacy or authentication key using the Compare extension.
		/// </summary>
		public override bool CheckPassword(bool priv, string password) {
			byte[] local_pass = LocalisePassword(authMethod, password, authId);
			if (priv) {
				return local_pass.Compare(privKey);
			}
			return local_pass.Compare(authKey);
		}
		/// <summary>
		/// Sends key-change values built by GeneratePasswordChange from the current keys,
		/// localising the new passwords with newAuthMethod. The privacy change is sent only when
		/// the policy has more than one password; otherwise the privacy key follows the new
		/// authentication key. Keys and authMethod change locally only after the clock accepts the
		/// set; insecure connections report success without sending.
		/// </summary>
		public override Task<Result> ChangePassword(string newPasswordAuth, string newPasswordPriv, CancellationToken ct = default(CancellationToken)) {
			if (connectionInfo.Insecure) {
				TaskCompletionSource<Result> nowt = new TaskCompletionSource<Result>();
				nowt.SetResult(Result.SUCCESS);
				return nowt.Task;
			}

			if (!ct.CanBeCanceled) {
				ct = tasks.Token;
			}
			return Task.Factory.StartNew(() => {
				Result ret = Result.BAD_VALUE;
				KavSet res;
				Interaction commsInfo = new Interaction();

				byte[] authLocalised = LocalisePassword(newAuthMethod, newPasswordAuth, authId);
				byte[] privLocalised = LocalisePassword(newAuthMethod, newPasswordPriv, authId);
				byte[] authChange = GeneratePasswordChange(false, newAuthMethod, authKey, authLocalised);
				byte[] privChange = GeneratePasswordChange(true, newAuthMethod, privKey, privLocalised);

				commsInfo.request = MessageOpen((uint)0xa3);
				// user.own.auth_key_change is not a default object, so the object description must
				// be loaded first.
				commsInfo.request.eltOp.AddChild().Set(objNames["user.own.auth_key_change"].id, (uint)BerType.Integer);
				commsInfo.request.eltOp.AddChild().Set(new KavElement((KavSet)null, authChange), 0);
				if (passwordCount > 1) {
					commsInfo.request.eltOp.AddChild().Set(objNames["user.own.priv_key_change"].id, (uint)BerType.Integer);
					commsInfo.request.eltOp.AddChild().Set(new KavElement((KavSet)null, privChange), 0);
				}
				enqueue(commsInfo);
				WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});
				if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
					loginStatus = LoginStatus.LOGIN_FAILED;
					return ret;
				}
				authKey = authLocalised;
				if (passwordCount > 1) {
					privKey = privLocalised;
				} else {
					privKey = authLocalised;
				}
				authMethod = newAuthMethod;
				return ret;
			}, ct);
		}
		/// <summary>
		/// Load test that queues count identical unsigned reads of the identity objects. With wait
		/// it then waits for completions, up to 5 s per wait, and returns TIMEOUT unless count
		/// completions were seen; without wait it returns SUCCESS once all are queued.
		/// </summary>
		public Task<Result> HammerTest(int count, bool wait, CancellationToken ct = default(CancellationToken)) {
			if (!ct.CanBeCanceled) {
				ct = tasks.Token;
			}
			return Task<Result>.Factory.StartNew(() => {
				Result ret = Result.SUCCESS;
				Interaction[] hammer = new Interaction[count];
				Dictionary<WaitHandle, int> hammering = new Dictionary<WaitHandle, int>();

				for (int i = 0; i < count; i++) {
					hammer[i] = new Interaction();
					hammer[i].request = MessageOpen(0xa0, "", true);
					hammer[i].request.eltOp.AddPair(objNames["system.serial_number"].id);
					hammer[i].request.eltOp.AddPair(objNames["system.unitname"].id);
					hammer[i].request.eltOp.AddPair(objNames["snmp.sysDescr"].id);
					hammer[i].request.eltOp.AddPair(objNames["system.status"].id);
					hammer[i].request.eltOp.AddPair(objNames["system.security_policy.password_count"].id);
					hammer[i].request.eltOp.AddPair(objNames["system.security_policy.insecure"].id);
					hammer[i].request.eltOp.AddPair(objNames["system.product_code"].id);
					enqueue(hammer[i]);
					if (wait) {
						hammering.Add(hammer[i].ev, i);
					}
				}
				if (wait) {
					hammering.Add(ct.WaitHandle, count);
				}
				if (wait) {
					int missed = 0;
					while (hammering.Keys.Count > 1) {
						int arse = WaitHandle.WaitAny(hammering.Keys.ToArray(), 5000);
						if (arse == WaitHandle.WaitTimeout || arse == count) {
							break;
						}
						missed++;
						WaitHandle hand = hammering.Keys.ToArray()[arse];
						hammering.Remove(hand);
					}
					if (missed < count) {
						ret = Result.TIMEOUT;
					}
				}
				return ret;
			}, ct);
		}
		/// <summary>
		/// Reads identity and policy values without logging in, stores them in connectionInfo and
		/// reloads the object description. Values the clock does not return keep the defaults set
		/// below because the reads sit in a try; a failed description fetch still returns the
		/// read's result.
		/// </summary>
		public override Task<Result> RefreshMetadata(CancellationToken ct = default(CancellationToken)) {
			if (!ct.CanBeCanceled) {
				ct = tasks.Token;
			}
			return Task<Result>.Factory.StartNew(() => {
				Result ret;
				KavSet res;
				Interaction commsInfo = new Interaction();
				ClockConnectionInfo.NewVersionBreakdown versions = new ClockConnectionInfo.NewVersionBreakdown(connectionInfo.Model);
				string savedUsername = username;
				// username is blanked only while MessageOpen runs, so the request carries an empty
				// user name, and is restored before anything else.
				username = "";

				commsInfo.request = MessageOpen(0xa0, "", true);
				username = savedUsername;
				commsInfo.request.eltOp.AddPair(objNames["system.serial_number"].id);
				commsInfo.request.eltOp.AddPair(objNames["system.unitname"].id);
				commsInfo.request.eltOp.AddPair(objNames["snmp.sysDescr"].id);
				commsInfo.request.eltOp.AddPair(objNames["system.status"].id);
				commsInfo.request.eltOp.AddPair(objNames["system.security_policy.password_count"].id);
				// The insecure flag and product code are requested only when the model's
				// netVersion is above this threshold.
				if (versions.netVersion > 50426368u) {
					commsInfo.request.eltOp.AddPair(objNames["system.security_policy.insecure"].id);
					commsInfo.request.eltOp.AddPair(objNames["system.product_code"].id);
				}
				enqueue(commsInfo);
				WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});
				if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
					return ret;
				}
				string serial = null;
				string unitname = null;
				string sysDesc = null;
				string status = null;
				uint passes = 2;
				bool insecure = false;
				string product = null;
				try {
					serial = res.Get("system.serial_number").String;
					unitname = res.Get("system.unitname").String;
					sysDesc = res.Get("snmp.sysDescr").String;
					status = res.Get("system.status").String;
					passes = res.Get("system.security_policy.password_count").UInt32;
					insecure = res.Get("system.security_policy.insecure").Bool;
					product = res.Get("system.product_code").String;
				} catch (Exception) {
				}
				connectionInfo.Insecure = insecure;
				connectionInfo.ModuleSerial = serial;
				connectionInfo.Model = sysDesc;
				connectionInfo.Name = unitname;
				connectionInfo.PassCount = passes;
				connectionInfo.ProductCode = product;

				OnDebug(CommsDebugLevel.ENCODE_DEBUG, "grab object description");
				byte[] rawFile;
				Tuple<Result, byte[]> fileReturn;
				if ((fileReturn = GetFile("object_desc", null, new CancellationToken()).Result).Item1 == Result.SUCCESS) {
					rawFile = fileReturn.Item2;
					OnDebug(CommsDebugLevel.ENCODE_DEBUG, "Got object description");
					ProcessObjectDescription(rawFile);
					haveDictionary = true;
				}

				return ret;
			}, ct);
		}
		/// <summary>
		/// Reads the user's permission bitmap, preferring the extended form when the dictionary has
		/// it, and the must-change-password flag, then applies them to every ObjInfo.access. Needs
		/// the loaded dictionary, since must_change_password is not a default object.
		/// </summary>
		public Task<Result> RefreshPermissions(CancellationToken ct = default(CancellationToken)) {
			if (!ct.CanBeCanceled) {
				ct = tasks.Token;
			}
			return Task<Result>.Factory.StartNew(() => {
				Interaction commsInfo = new Interaction();
				KavSet res = new KavSet();

				commsInfo.request = MessageOpen(0xa0);
				if (objNames.ContainsKey("user.own.permissions_extended")) {
					commsInfo.request.eltOp.AddPair(objNames["user.own.permissions_extended"].id);
				} else if (objNames.ContainsKey("user.own.permissions")) {
					commsInfo.request.eltOp.AddPair(objNames["user.own.permissions"].id);
				}
				commsInfo.request.eltOp.AddPair(objNames["user.own.must_change_password"].id);
				enqueue(commsInfo);
				WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});
				OnDebug(CommsDebugLevel.ENCODE_DEBUG, "... got permissions");

				Result ret;
				if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
					OnDebug(CommsDebugLevel.ENCODE_DEBUG, "... login failed");
					loginStatus = LoginStatus.LOGIN_FAILED;
					return ret;
				}
				if (res.ContainsKey("user.own.permissions")) {
					OnDebug(CommsDebugLevel.ENCODE_DEBUG, "... apply permissions");
					ApplyObjectPermissions(res["user.own.permissions"].ByteArray);
				} else if (res.ContainsKey("user.own.permissions_extended")) {
					OnDebug(CommsDebugLevel.ENCODE_DEBUG, "... apply permissions");
					ApplyObjectPermissionsExtended(res["user.own.permissions_extended"].ByteArray);
				} else {
					OnDebug(CommsDebugLevel.ENCODE_DEBUG, "... unable to retrieve permission data");
				}
				if (res.ContainsKey("user.own.must_change_password")) {
					passChangeRequired = res["user.own.must_change_password"].Bool;
				}
				return Result.SUCCESS;
			}, ct);
		}
		/// <summary>
		/// Reads the policy's password count and the user's current, new and privacy methods with
		/// an unsigned request and maps them: 1 is MD5 or DES, 2 is SHA or AES, anything else none.
		/// A reply missing any of the four values gives PROTOCOL_ERROR.
		/// </summary>
		private Result GetUserInfo(CancellationToken ct) {
			Interaction commsInfo = new Interaction();
			Result ret;
			KavSet res;
			commsInfo.request = MessageOpen(0xa0, "", true);
			commsInfo.request.eltOp.AddPair(objNames["system.security_policy.password_count"].id);
			commsInfo.request.eltOp.AddPair(objNames["user.own.auth_method"].id);
			commsInfo.request.eltOp.AddPair(objNames["user.own.new_auth_method"].id);
			commsInfo.request.eltOp.AddPair(objNames["user.own.priv_method"].id);
			if (versions.netVersion > 50426368u) {
				commsInfo.request.eltOp.AddPair(objNames["system.security_policy.insecure"].id);
			}
			enqueue(commsInfo);
			WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});
			if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
				loginStatus = LoginStatus.LOGIN_FAILED;
				return ret;
			}

			uint authMeth = 0, privMeth = 0, passCount = 0, newAuthMeth = 0;
			KavElement ele;
			try {
				authMeth = res.Get("user.own.auth_method").UInt32;
				newAuthMeth = res.Get("user.own.new_auth_method").UInt32;
				privMeth = res.Get("user.own.priv_method").UInt32;
				passCount = res.Get("system.security_policy.password_count").UInt32;
			} catch (Exception) {
				loginStatus = LoginStatus.LOGIN_FAILED;
				return Result.PROTOCOL_ERROR;
			}
			if (res.TryGetValue("system.security_policy.insecure", out ele)) {
				connectionInfo.Insecure = ele.Bool;
			}
			passwordCount = passCount;
			switch (authMeth) {
			case 1:
				authMethod = AuthenticationMethod.AUTH_MD5;
				break;
			case 2:
				authMethod = AuthenticationMethod.AUTH_SHA;
				break;
			default:
				authMethod = AuthenticationMethod.AUTH_NONE;
				break;
			}
			switch (newAuthMeth) {
			case 1:
				newAuthMethod = AuthenticationMethod.AUTH_MD5;
				break;
			case 2:
				newAuthMethod = AuthenticationMethod.AUTH_SHA;
				break;
			default:
				newAuthMethod = AuthenticationMethod.AUTH_NONE;
				break;
			}
			switch (privMeth) {
			case 1:
				privMethod = PrivacyMethod.PRIV_DES;
				break;
			case 2:
				privMethod = PrivacyMethod.PRIV_AES;
				break;
			default:
				privMethod = PrivacyMethod.PRIV_NONE;
				break;
			}
			return Result.SUCCESS;
		}
		/// <summary>
		/// Completes a login: loads the object description if it is not loaded yet, refreshes
		/// permissions and marks the session online. Returns PASSWORD_CHANGE, while staying online,
		/// when the clock demands a new password or a different authentication method.
		/// </summary>
		private Result FinaliseLogin(CancellationToken ct) {
			Result ret;
			if (!haveDictionary) {
				byte[] rawFile;
				Tuple<Result, byte[]> fileResult;
				if ((fileResult = GetFile("object_desc", null, new CancellationToken()).Result).Item1 == Result.SUCCESS) {
					rawFile = fileResult.Item2;
					OnDebug(CommsDebugLevel.ENCODE_DEBUG, "Got object description");
					ProcessObjectDescription(rawFile);
					haveDictionary = true;
				} else {
					OnDebug(CommsDebugLevel.ENCODE_DEBUG, "... unable to retreive dictionary");
					loginStatus = LoginStatus.LOGIN_FAILED;
					return Result.HARDWARE_ERROR;
				}
			}
			OnDebug(CommsDebugLevel.ENCODE_DEBUG, "... and looking for permissions");
			if ((ret = RefreshPermissions(ct).Result) != Result.SUCCESS) {
				return ret;
			}
			OnDebug(CommsDebugLevel.ENCODE_DEBUG, "Login successful");
			loginStatus = LoginStatus.LOGIN_ONLINE;
			if (passChangeRequired || newAuthMethod != authMethod) {
				return Result.PASSWORD_CHANGE;
			}
			return Result.SUCCESS;
		}
		/// <summary>
		/// Stores the user name before the task starts, so requests built meanwhile already carry
		/// it, then reads the user's methods, localises both passwords against authId and sends the
		/// 0xa6 login with session id 0. Both keys use the authentication method's hash; in
		/// insecure mode the fixed user and password replace the arguments.
		/// </summary>
		public override Task<Result> Login(string userName, string passwordAuth, string passwordPriv, CancellationToken ct = default(CancellationToken)) {
			if (connectionInfo.Insecure) {
				username = userName = "user";
				userIndex = -1;
			} else {
				username = userName;
				userIndex = -1;
			}
			if (!ct.CanBeCanceled) {
				ct = tasks.Token;
			}
			return Task<Result>.Factory.StartNew(() => {
				Result ret;
				KavSet res;
				Interaction commsInfo = new Interaction();

				loginStatus = LoginStatus.LOGIN_CONNECTING;
				if ((ret = GetUserInfo(ct)) != Result.SUCCESS) {
					return ret;
				}
				if (connectionInfo.Insecure) {
					authKey = LocalisePassword(authMethod, "password", authId);
					privKey = LocalisePassword(authMethod, "password", authId);
				} else {
					authKey = LocalisePassword(authMethod, passwordAuth, authId);
					privKey = LocalisePassword(authMethod, passwordPriv, authId);
				}
				lock (lockSessionId) {
					sessionId = 0;
				}

				commsInfo.request = MessageOpen((uint)0xa6);
				enqueue(commsInfo);
				WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});

				if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
					if (authKey != null) {
						OnDebug(CommsDebugLevel.ENCODE_DEBUG, String.Format("Login failed (auth {0})", authMethod.ToString()));
					} else {
						OnDebug(CommsDebugLevel.ENCODE_DEBUG, String.Format("Login failed (no auth)"));
					}
					loginStatus = LoginStatus.LOGIN_FAILED;
					return ret;
				}

				lock (lockSessionId) {
					sessionId = commsInfo.response.sessionId;
				}

				return FinaliseLogin(ct);
			}, ct);
		}

		public override LoginStatus GetLoginStatus() {
			return loginStatus;
		}
		/// <summary>
		/// Every name is checked before any is registered, so one unknown or unreadable name leaves
		/// all subscriptions unchanged. An existing watch only gets its rate updated; a new one is
		/// picked up by the communications thread on its next pass.
		/// </summary>
		public override Result Watch(double interval, params string[] keys) {
			foreach (string k in keys) {
				if (!objNames.ContainsKey(k)) {
					return Result.BAD_OBJECT;
				}
				// Read access is judged for sub-device 0 only.
				if (objIds[objNames[k].id].access[0] == KavElement.AccessType.None) {
					return Result.NO_ACCESS;
				}
				if (asyncGroups.ContainsKey(k) && objIds[objNames[asyncGroups[k]].id].access[0] != KavElement.AccessType.ReadWrite) {
					OnDebug(CommsDebugLevel.ENCODE_DEBUG, String.Format("need write access to {0} (have {1})", asyncGroups[k], objIds[objNames[asyncGroups[k]].id].access.ToString()));
					return Result.NO_ACCESS;
				}
			}

			foreach (string k in keys) {
				lock(subscriptions) {
					if (subscriptions.ContainsKey(k)) {
						subscriptions[k].rate = (uint)(interval * 1000);
					} else {
						subscriptions[k] = new Subscription(interval);
					}
				}
			}
			return Result.SUCCESS;
		}
		/// <summary>
		/// Always returns UNIMPLEMENTED.
		/// </summary>
		public override Result Unwatch(KavSet values) {
			return Result.UNIMPLEMENTED;
		}
		/// <summary>
		/// Answers names that exist only on this side of the connection from local state and marks
		/// them read-only; returns false for any other name so it is requested from the clock.
		/// </summary>
		private bool CheckSpecials(KavSet values, string key) {
			switch (key) {
			case "user.own.name":
				values.Set(key, username);
				values.SetAccess(key, KavElement.AccessType.ReadOnly);
				return true;
			case "user.own.auth_secret":
				values.Set(key, authKey);
				values.SetAccess(key, KavElement.AccessType.ReadOnly);
				return true;
			case "user.own.priv_secret":
				values.Set(key, privKey);
				values.SetAccess(key, KavElement.AccessType.ReadOnly);
				return true;
			case "system.engine_id.auth":
				values.Set(key, authId);
				values.SetAccess(key, KavElement.AccessType.ReadOnly);
				return true;
			case "system.engine_id.agent":
				values.Set(key, clockId);
				values.SetAccess(key, KavElement.AccessType.ReadOnly);
				return true;
			case "system.minimum_object_id":
				values.Set(key, minimumObjectId);
				values.SetAccess(key, KavElement.AccessType.ReadOnly);
				return true;
			case "system.protocol_version":
				values.Set(key, 2);
				values.SetAccess(key, KavElement.AccessType.ReadOnly);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Reads values into the given set. Local special names are answered by CheckSpecials; any
		/// other name must be in the dictionary or the call fails with BAD_OBJECT before anything
		/// is sent. The rest are requested in batches of up to 101 ids, each name the reply returns
		/// is crossed off, and passes repeat until none is left.
		/// </summary>
		public override Task<Result> Get(KavSet values, CancellationToken ct = default(CancellationToken)) {
			if (!ct.CanBeCanceled) {
				ct = tasks.Token;
			}
			return Task<Result>.Factory.StartNew(() => {
				Result ret;
				var reqs = values;
				Interaction commsInfo;
				uint count;
				KavSet res;
				bool heapScope = false;
				var toBeGot = new List<string>();
				foreach (string k in reqs.Keys) {
					ObjectName n = new ObjectName(k);
					// A negative sub-device index switches the whole request to the 0xaf form with
					// plain ids; once set, later names also skip CheckSpecials.
					if (n.SubDeviceIndex < 0) {
						heapScope = true;
					}
					if (!heapScope && CheckSpecials(values, k)) {
						continue;
					}
					ObjInfo info;
					if (!objNames.TryGetValue(n.WithIndex, out info)) {
						ret = Result.BAD_OBJECT;
						return ret;
					}
					toBeGot.Add(k);
				}

				do {
					commsInfo = new Interaction();
					// Before login the request is unsigned, as in the probes.
					if (username == null) {
						commsInfo.request = MessageOpen((uint)(heapScope ? 0xaf : 0xa0), "", true);
					} else {
						commsInfo.request = MessageOpen((uint)(heapScope ? 0xaf : 0xa0));
					}
					count = 0;
					foreach (string k in reqs.Keys) {
						ObjectName n = new ObjectName(k);
						if (toBeGot.Contains(k)) {
							uint id = objNames[n.WithIndex].id;
							if (!heapScope) {
								// The sub-device index goes in bits 13 to 15 above the 13-bit
								// object id, so id 21 for sub-device 2 becomes 0x4015.
								id |= (uint)(n.SubDeviceIndex << 13);
							}
							commsInfo.request.eltOp.AddPair(id);
							if (++count > 100) {
								break;
							}
						}
					}
					if (count > 0) {
						enqueue(commsInfo);
						WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});
						ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct);
						// Without a result set, as after a timeout, the error is returned and
						// values keeps what it already had.
						if (res == null) {
							return ret;
						}
						foreach (string s in res.Keys) {
							toBeGot.Remove(s);
						}
						values.assume(res);
					}
				} while (count > 0);

				return Result.SUCCESS;
			}, ct);
		}

		/// <summary>
		/// Splits a list of sets into signed segments of about 1024 bytes at most for ProxySet.
		/// Each segment is the proxy user name, a 12-byte security field, then id/value pairs. With
		/// secret it signs every segment and records (pair count, signature) in signatures; without
		/// it the recorded pair counts rebuild the same segments and the recorded signatures are
		/// inserted. Returns null when a segment has no signature.
		/// </summary>
		public static List<byte[]> ProxyCalc(string proxyusername, List<KeyValuePair<string, KavElement>> values, List<Tuple<int, byte[]>> signatures, AuthenticationMethod method = AuthenticationMethod.AUTH_NONE, byte[] secret = null) {
			List<BerElement> segmentElts = null;
			List<byte[]> ret = new List<byte[]>();
			BerElement elt = null;
			BerElement security = null;

			byte[] priv = new byte[12];
			for (int i = 0; i < 12; i++) {
				priv[i] =0;
			}
			uint len = 0;
			uint frag = 1024;
			int max = 0;
			int cnt = 0;

			int sigCnt = 0;
			// max is the pair count of the current segment: taken from the recorded signatures,
			// or, for lists holding user.auth_protocol entries, chosen so the first segment ends
			// one pair before the first user.admin entry; 0 means no limit.
			if (sigCnt < signatures.Count) {
				max = signatures[sigCnt].Item1;
			} else if (values.FindIndex(x => x.Key.StartsWith("user.auth_protocol.")) >= 0) {
				max = values.FindIndex(x => x.Key.StartsWith("user.admin.")) - 1;
				if (max < 0) {
					max = 0;
				}
			}
			int idx = 0;
			while (idx < values.Count) {
				KeyValuePair<string, KavElement> kv = values[idx];
				if (segmentElts == null) {
					segmentElts = new List<BerElement>();
					segmentElts.Add(elt = new BerElement(4));
					elt.Set(proxyusername, 4);
					len = elt.TotalLength;

					segmentElts.Add(elt = new BerElement(4));
					elt.Set(priv, 0, 12, 4);
					security = elt;
					len += elt.TotalLength;
				}
				// The id is written with tag 2, the BER Integer tag, and the value with its own
				// type.
				segmentElts.Add(elt = new BerElement());
				elt.Set(kv.Value.Tag, 2);
				len += elt.TotalLength;
				segmentElts.Add(elt = new BerElement());
				elt.Set(kv.Value, 0);
				len += elt.TotalLength;
				cnt++;
				// A segment closes at the end of the list, at max pairs or once it passes 1024
				// bytes; in the last case the pair that overflowed is removed and idx steps back
				// so that pair starts the next segment.
				if (++idx == values.Count || (max > 0 && cnt == max) || len > frag) {
					if (len > frag) {
						idx--;
						cnt--;
						segmentElts.RemoveRange(segmentElts.Count - 2, 2);
					}

					// Encode
					MemoryStream msg = new MemoryStream();
					BerEncoder ber = new BerEncoder();
					uint highlight = 0;
					foreach (BerElement elt2 in segmentElts)
					{
						ber.Encode(msg, elt2);
						if (security == elt2)
						{
							// highlight keeps the offset the encoder reports for the security
							// element; the signature is copied into the encoded segment there.
							highlight = ber.OffsetDataLast;
						}
					}

					// Sign
					byte[] segment = msg.ToArray();
					if (highlight != 0) {
						byte[] signature = null;
						if (secret != null) {
							signature = new byte[12];
							// The HMAC is taken over the segment while the security field is still
							// zero, and its first 12 bytes are kept.
							Authenticate(
								method, secret, segment, signature
							);
							if (sigCnt < signatures.Count) {
								signatures[sigCnt] = new Tuple<int, byte[]>(
									cnt, signature
								);
							} else
							{
								signatures.Add(
									new Tuple<int, byte[]>(cnt, signature)
								);
							}
						} else if (sigCnt < signatures.Count) {
							signature = signatures[sigCnt].Item2;
						}
						if (signature != null) {
							Array.Copy(signature, 0, segment, highlight, 12);
							ret.Add(segment);
						} else {
							return null;
						}
					} else {
						return null;
					}
					// The next segment's pair limit comes from the next recorded signature, if
					// any.
					sigCnt++;
					if (sigCnt < signatures.Count) {
						max = signatures[sigCnt].Item1;
					} else {
						max = 0;
					}
					cnt = 0;
					segmentElts = null;
				}
			}
			return ret;
		}
		/// <summary>
		/// Clears the pending set state and scans values for names with side effects on this
		/// connection: address, DHCP or link-local changes, own or indexed key changes, protocol
		/// changes for userIndex and the session timeout for groupIndex. Returns false at the first
		/// name not in the dictionary; side effects wait for PostSetOperations.
		/// </summary>
		private bool PreSetOperations(List<KeyValuePair<string, KavElement>> values) {
			setAuthChange = null;
			setPrivChange = null;
			setPrivChanged = setAuthChanged = false;
			setNewPriv = PrivacyMethod.PRIV_NONE;
			setNewAuth = AuthenticationMethod.AUTH_NONE;
			setDefaults = false;
			setNewAddress = null;
			setNewSessionTimeout = -1;

			foreach (KeyValuePair<string, KavElement> kv in values) {
				ObjectName k = new ObjectName(kv.Key);
				if (!objNames.ContainsKey(k.WithIndex)) {
					return false;
				}
				if (k.SubDeviceIndex < 0) {
					setDefaults = true;
				}
				if (k.SubDeviceIndex == 0) {
					if (k.WithIndex == "ipv4.address") {
						setNewAddress = new IPAddress(kv.Value.IPv4.GetAddressBytes());
					} else if (k.WithIndex == "ipv4.dhcp.enable" || k.WithIndex == "ipv4.link_local_only") {
						// Enabling DHCP or link-local leaves the new address unknown, so it is
						// recorded as broadcast.
						if (kv.Value.Bool) {
							setNewAddress = IPAddress.Broadcast;
						}
					} else if (k.WithIndex == "user.own.auth_key_change") {
						setAuthChange = kv.Value.ByteArray.ToArray();
					} else if (k.WithIndex == "user.own.priv_key_change") {
						setPrivChange = kv.Value.ByteArray.ToArray();
					} else if (userIndex != -1 && k.WithIndex == String.Format("user.admin.auth_key_change.{0}", userIndex)) {
						setAuthChange = kv.Value.ByteArray.ToArray();
					} else if (userIndex != -1 && k.WithIndex == String.Format("user.admin.priv_key_change.{0}", userIndex)) {
						setPrivChange = kv.Value.ByteArray.ToArray();
					} else if (userIndex != -1 && k.WithIndex == String.Format("user.auth_protocol.{0}", userIndex)) {
						setNewAuth = ObjectMetadata.OIDToAuthMethod(kv.Value.OID);
						setAuthChanged = true;
					} else if (userIndex != -1 && k.WithIndex == String.Format("user.priv_protocol.{0}", userIndex)) {
						setNewPriv = ObjectMetadata.OIDToPrivMethod(kv.Value.OID);
						setPrivChanged = true;
					} else if(groupIndex != -1 && k.WithIndex == String.Format("group.session_timeout.{0}", groupIndex + 1)) {
						setNewSessionTimeout = kv.Value.Int32;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Applies the recorded side effects after the clock accepted the set, so local keys keep
		/// matching the clock's. A key change is decoded with ProcessPasswordChange under
		/// newAuthMethod, after which both methods are equal; with one password the privacy key
		/// follows. An address change is written to clockAddress and RemoteAddress.
		/// </summary>
		private void PostSetOperations(KavSet values) {
			// A protocol change alone only updates newAuthMethod; with a key change in the same
			// set it also takes effect for signing.
			if (setAuthChanged) {
				newAuthMethod = setNewAuth;
				if (setAuthChange != null) {
					authMethod = setNewAuth;
				}
			}
			if (setAuthChange != null) {
				authKey = ProcessPasswordChange(false, newAuthMethod, authKey, setAuthChange);
				if (passwordCount == 1) {
					privKey = authKey;
				}
				authMethod = newAuthMethod;
			}
			if (passwordCount > 1 && setPrivChange != null) {
				privKey = ProcessPasswordChange(true, newAuthMethod, privKey, setPrivChange);
			}
			if (setPrivChanged) {
				privMethod = setNewPriv;
			}
			if (setNewSessionTimeout != -1) {
				sessionTimeout = setNewSessionTimeout;
			}
			if (setNewAddress != null) {
				if ((connectionInfo.Protocol & 124) != 0) {
					clockAddress.Address = new IPAddress(setNewAddress.GetAddressBytes());
					// If the new address is broadcast, or is_on_remote_network holds for it on a
					// local-network connection, the connection switches to broadcast with passive
					// discovery, so the thread adopts the next reply's sender.
					if (clockAddress.Address.Equals(IPAddress.Broadcast) ||
						(!connectionInfo.BroadcastOnly && connectionInfo.LocalNetwork &&
						ClockDiscovery.is_on_remote_network(clockAddress, localAddress.Address, ClockDiscovery.get_netmask(localAddress.Address)))) {
						passiveDiscovery = true;
						connectionInfo.BroadcastOnly = true;
						clockAddress.Address = Helpers.BroadcastAddress;
					}
					connectionInfo.RemoteAddress = setNewAddress.ToString();
				}
			}
		}
		/// <summary>
		/// Sends segments built by ProxyCalc one by one as 0xa1 messages whose operation carries
		/// the raw segment bytes, stopping at the first failure. values feeds PreSetOperations
		/// only; PostSetOperations is not run here.
		/// </summary>
		public Task<Result> ProxySet(List<byte[]> segments, List<KeyValuePair<string, KavElement>> values, CancellationToken ct = default(CancellationToken)) {
			if (!ct.CanBeCanceled) {
				ct = tasks.Token;
			}
			return Task.Factory.StartNew(() => {
				if (!PreSetOperations(values)) {
					return Result.BAD_OBJECT;
				}
				Result ret;
				KavSet res;
				foreach (var segment in segments) {
					Interaction commsInfo = new Interaction();
					commsInfo.request = MessageOpen(0xa1);
					commsInfo.request.eltOp.RawData = segment;
					enqueue(commsInfo);
					WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});

					if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
						return ret;
					}
				}
				return Result.SUCCESS;
			}, ct);
		}
		/// <summary>
		/// Like the overload above, but builds the segments from values and the recorded signatures
		/// with ProxyCalc.
		/// </summary>
		public Task<Result> ProxySet(string proxyUserName, List<Tuple<int, byte[]>> signatures, List<KeyValuePair<string, KavElement>> values, CancellationToken ct = default(CancellationToken)) {
			if (!ct.CanBeCanceled) {
				ct = tasks.Token;
			}
			return Task.Factory.StartNew(() => {
				if (!PreSetOperations(values)) {
					return Result.BAD_OBJECT;
				}
				Result ret;
				var overSegments = ProxyCalc(proxyUserName, values, signatures);
				KavSet res;
				foreach (var segment in overSegments) {
					Interaction commsInfo = new Interaction();
					commsInfo.request = MessageOpen(0xa1);
					commsInfo.request.eltOp.RawData = segment;
					enqueue(commsInfo);
					WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});
					if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
						return ret;
					}
				}
				return Result.SUCCESS;
			}, ct);
		}
		/// <summary>
		/// Writes values in one message: 0xa3 with the sub-device in each id, or 0xae with plain
		/// ids when any name has a negative sub-device index. A message over 1500 bytes returns
		/// TOO_BIG unsent, and local side effects are applied only on success.
		/// </summary>
		public override Task<Result> Set(List<KeyValuePair<string, KavElement>> values, CancellationToken ct = default(CancellationToken)) {
			if (!ct.CanBeCanceled) {
				ct = tasks.Token;
			}
			return Task.Factory.StartNew(() => {
				Result ret;
				Interaction commsInfo = new Interaction();
				if (!PreSetOperations(values)) {
					return Result.BAD_OBJECT;
				}
				commsInfo.request = MessageOpen(setDefaults ? (uint)0xae : (uint)0xa3);
				KavSet res;
				foreach (KeyValuePair<string, KavElement> kv in values) {
					ObjectName k = (ObjectName)kv.Key;
					uint objId = objNames[k.WithIndex].id;
					if (!setDefaults) {
						objId |= (uint)(k.SubDeviceIndex << 13);
					}
					commsInfo.request.eltOp.AddChild().Set(objId, (uint)BerType.Integer);
					commsInfo.request.eltOp.AddChild().Set(kv.Value, 0);
				}
				if (commsInfo.request.eltMessage.TotalLength > 1500) {
					return Result.TOO_BIG;
				}
				enqueue(commsInfo);
				WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});
				if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
					return ret;
				}
				PostSetOperations(res);
				return Result.SUCCESS;
			}, ct);
		}
		/// <summary>
		/// Same as the list form, and also merges the values the clock returns into values.
		/// </summary>
		public override Task<Result> Set(KavSet values, CancellationToken ct = default(CancellationToken)) {
			if (!ct.CanBeCanceled) {
				ct = tasks.Token;
			}
			return Task.Factory.StartNew(() => {
				Result ret;
				Interaction commsInfo = new Interaction();
				if (!PreSetOperations(values.ToList())) {
					return Result.BAD_OBJECT;
				}
				commsInfo.request = MessageOpen(setDefaults ? (uint)0xae : (uint)0xa3);
				KavSet res;
				foreach (var k in values.Keys) {
					ObjectName obj = (ObjectName)k;
					uint objId = objNames[obj.WithIndex].id;
					if (!setDefaults) {
						objId |= (uint)(obj.SubDeviceIndex << 13);
					}
					commsInfo.request.eltOp.AddChild().Set(objId, (uint)BerType.Integer);
					commsInfo.request.eltOp.AddChild().Set(values[k], 0);
				}
				if (commsInfo.request.eltMessage.TotalLength > 1500) {
					return Result.TOO_BIG;
				}
				enqueue(commsInfo);
				WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});
				if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
					return ret;
				}
				PostSetOperations(res);
				values.assume(res);
				return Result.SUCCESS;
			}, ct);
		}
		/// <summary>
		/// Writes 255 to system.restart. RL_SESSION then only closes the connection. Otherwise it
		/// stops the thread, waits 5.5 s, starts a new thread and tries ReLogin up to four times,
		/// repeating while the result is a timeout or engineBoots still equals the count read
		/// before the restart.
		/// </summary>
		public override Task<Result> Reboot(RebootLevel level, CancellationToken ct = default(CancellationToken)) {
			if (!ct.CanBeCanceled) {
				ct = tasks.Token;
			}
			return Task.Factory.StartNew(() => {
				if (!objNames.ContainsKey("system.restart")) {
					return Result.PROTOCOL_ERROR;
				}
				Result ret;
				KavSet res;
				Interaction commsInfo = new Interaction();
				// Boot count before the restart, compared below with the value MessageReceive
				// updates from replies.
				uint boots = engineBoots;
				OnDebug(CommsDebugLevel.ENCODE_DEBUG, String.Format("engine boots {0}", boots));
				commsInfo.request = MessageOpen((uint)0xa3);
				commsInfo.request.eltOp.AddChild().Set(objNames["system.restart"].id, (uint)BerType.Integer);
				commsInfo.request.eltOp.AddChild().Set(255, (uint)BerType.Integer);
				enqueue(commsInfo);
				WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});
				if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
					return ret;
				}
				if (level == RebootLevel.RL_SESSION) {
					username = null;
					userIndex = -1;
					Close();
					return Result.SUCCESS;
				}
				// The serial port is closed here and a new one is built after the wait, which the
				// new thread opens on start.
				if ((connectionInfo.Protocol & 3) != 0) {
					serialPort.Close();
					serialPort = null;
				}
				loginStatus = LoginStatus.LOGIN_OFFLINE;
				outputQueue.Enqueue(null);
				outputReady.Set();
				commsThread.Join();
				OnDebug(CommsDebugLevel.ENCODE_DEBUG, "waiting for reboot to occurr..");
				Thread.Sleep(5500);
				OnDebug(CommsDebugLevel.ENCODE_DEBUG, "Finished waiting...");
				if ((connectionInfo.Protocol & 3) != 0) {
					clockAddress = null;
					serialPort = new SerialPort();
					serialPort.PortName = connectionInfo.RemoteAddress;
					serialPort.BaudRate = 921600;
					serialPort.DataBits = 8;
					serialPort.StopBits = StopBits.One;
					serialPort.Parity = Parity.None;
				}
				commsThread = new Thread(CommunicationsThread);
				commsThread.Start();
				int retries = 4;
				while (retries-- > 0 && ((ret = ReLogin(ct)) == Result.TIMEOUT || engineBoots == boots)) {
					OnDebug(CommsDebugLevel.ENCODE_DEBUG, "not yet...");
					if (ct.IsCancellationRequested) {
						return Result.CANCELLED;
					}
				}
				if (loginStatus == LoginStatus.LOGIN_FAILED) {
					return ret;
				}
				return Result.SUCCESS;
			}, ct);
		}
		/// <summary>
		/// Uploads data in 512-byte blocks numbered from 1 with 0xab messages, calling progress
		/// after each block; progress returning false cancels. The first block waits 30 s per
		/// attempt and later blocks 3 s.
		/// </summary>
		public override Task<Result> PutFile(string filename, byte[] data, Func<string, int, int, bool> progress, CancellationToken ct = default(CancellationToken)) {
			if (!ct.CanBeCanceled) {
				ct = tasks.Token;
			}
			return Task.Factory.StartNew(() => {
				var size_key = filename.Substring(0, 4) == "rcm_" ? "file.size." + filename.Substring(4) : "file.size." + filename;
				Result ret;
				int seq = 0;
				uint position = 0;
				uint length = (uint)data.Length;
				uint chunk = 512;
				KavSet res;
				Interaction commsInfo = new Interaction();
				OnDebug(CommsDebugLevel.ENCODE_DEBUG, "put file");
				// An upgrade is refused with NEED_REBOOT while system.alt_version holds a value.
				if (filename == "upgrade") {
					if (objNames.ContainsKey("system.alt_version")) {
						commsInfo.request = MessageOpen(0xa0);
						commsInfo.request.eltOp.AddPair(objNames["system.alt_version"].id);
						enqueue(commsInfo);
						WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});
						if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
							OnDebug(CommsDebugLevel.ENCODE_DEBUG, String.Format("Failed to get alt_version {0}", ret.ToString()));
							return ret;
						}
						if (res["system.alt_version"].IsSet()) {
							OnDebug(CommsDebugLevel.ENCODE_DEBUG, "need a reboot");
							return Result.NEED_REBOOT;
						}
					}
				}

				commsInfo.timeout = commsInfo.timer = 30000;
				// Runs while data remains or the last block was a full 512, so a size that is a
				// multiple of 512 ends with an empty block: 1024 bytes go as 512, 512, 0.
				do {
					chunk = 512;
					if (length - position < chunk) {
						chunk = length - position;
					}
					seq++;
					OnDebug(CommsDebugLevel.ENCODE_DEBUG, String.Format("sending {0} bytes at offset {1} (block {2})", chunk, position, seq));
					commsInfo.request = MessageOpen(0xab);
					commsInfo.request.eltOp.AddChild().Set(filename, (uint)BerType.OctetString);
					commsInfo.request.eltOp.AddChild().Set(seq, (uint)BerType.Integer);
					commsInfo.request.eltOp.AddChild().Set(data, position, chunk, (uint)BerType.OctetString);
					enqueue(commsInfo);
					WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});
					if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
						return ret;
					}
					if (progress != null && !progress(null, (int)(position + chunk), (int)length)) {
						return Result.CANCELLED;
					}
					position += chunk;
					commsInfo.timeout = commsInfo.timer = 3000;
				} while (position < length || chunk == 0x200);
				return Result.SUCCESS;
			});
		}
		/// <summary>
		/// Adds local session values to values as read-only, with ids 0x10000 to 0x10006 for names
		/// the clock lacks and dictionary ids for the method objects. Needs the method objects in
		/// the dictionary, and user.own.session_timeout when a timeout is known.
		/// </summary>
		public override void UpdateSessionObjects(KavSet values) {
			string key;
			values.Set(key = "user.own.name", username);
			values.SetAccess(key, KavElement.AccessType.ReadOnly, 0x10000);
			values.Set(key = "user.own.auth_secret", authKey);
			values.SetAccess(key, KavElement.AccessType.ReadOnly, 0x10001);
			values.Set(key = "user.own.priv_secret", privKey);
			values.SetAccess(key, KavElement.AccessType.ReadOnly, 0x10002);
			values.Set(key = "system.engine_id.auth", authId);
			values.SetAccess(key, KavElement.AccessType.ReadOnly, 0x10003);
			values.Set(key = "system.engine_id.agent", clockId);
			values.SetAccess(key, KavElement.AccessType.ReadOnly, 0x10004);
			values.Set(key = "system.minimum_object_id", minimumObjectId);
			values.SetAccess(key, KavElement.AccessType.ReadOnly, 0x10005);
			values.Set(key = "system.protocol_version", 2);
			values.SetAccess(key, KavElement.AccessType.ReadOnly, 0x10006);
			values.Set(key = "user.own.auth_method", (int)authMethod);
			values.SetAccess(key, KavElement.AccessType.ReadOnly, objNames[key].id);
			values.Set(key = "user.own.new_auth_method", (int)newAuthMethod);
			values.SetAccess(key, KavElement.AccessType.ReadOnly, objNames[key].id);
			values.Set(key = "user.own.priv_method", (int)privMethod);
			values.SetAccess(key, KavElement.AccessType.ReadOnly, objNames[key].id);
			if (sessionTimeout != -1) {
				values.Set(key = "user.own.session_timeout", sessionTimeout);
				values.SetAccess(key, KavElement.AccessType.ReadOnly, objNames[key].id);
			}
		}
		/// <summary>
		/// Reads every object with repeated 0xa4 bulk requests of up to 100 values, or 1000 above
		/// the version threshold, each starting at the index the previous reply reported. Stops
		/// when that index goes backwards or a request fails, keeping partial values on BAD_OBJECT,
		/// then adds session objects and derives userIndex, groupIndex, sessionTimeout and MaxSats.
		/// </summary>
		public override Task<Result> GetAll(KavSet values, CancellationToken ct = default(CancellationToken)) {
			if (!ct.CanBeCanceled) {
				ct = tasks.Token;
			}
			return Task<Result>.Factory.StartNew(() => {
				Result ret;
				uint first = 0;
				Interaction commsInfo = new Interaction();
				KavSet res;
				uint max = 100;
				if (versions.netVersion > 51052545u) {
					max = 1000;
				}
				while (true) {
					commsInfo = new Interaction();
					commsInfo.request = MessageOpen(0xa4);
					commsInfo.request.eltOp.AddPair(objNames["special.bulk.first"].id).Set((long)first, (uint)BerType.Integer);
					commsInfo.request.eltOp.AddPair(objNames["special.bulk.max"].id).Set((long)max, (uint)BerType.Integer);
					enqueue(commsInfo);
					WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});
					uint index = 0;
					if (!ct.IsCancellationRequested && commsInfo.response != null) {
						// The continuation index is read from the reply's second-to-last child
						// before ProcessResponse runs.
						commsInfo.response.eltOp.Children[(int)commsInfo.response.eltOp.ChildCount - 2].Get(out index);
					}
					if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
						if (ret == Result.BAD_OBJECT) {
							values.Set(res, false);
						}
						break;
					}
					values.Set(res, false);
					res.Clear();

					if (index < first) {
						break;
					}
					first = index;
				}
				UpdateSessionObjects(values);
				// userIndex becomes N from the user.name.N entry whose value equals username.
				foreach (KeyValuePair<string, KavElement> kv in values.Where(x => x.Key.StartsWith("user.name."))) {
					if (kv.Value.String == username) {
						Int32.TryParse(kv.Key.Split('.').Last(), out userIndex);
					}
				}
				KavElement ele;
				if (values.TryGetValue("user.own.group", out ele)) {
					groupIndex = ele.Int32;
				}
				if (values.TryGetValue("user.own.session_timeout", out ele)) {
					sessionTimeout = ele.Int32;
				}
				if (values.TryGetValue("gps.sat_count.max", out ele)) {
					if (ele != null && ele.IsSet()) {
						values.Set("MaxSats", ele.Int32);
						values.SetAccess("MaxSats", KavElement.AccessType.ReadOnly);
					}
				}
				ret = Result.SUCCESS;
				return ret;
			}, ct);
		}
		/// <summary>
		/// Checks the access recorded for the sub-device, using index 0 for a negative index;
		/// unknown names have no access.
		/// </summary>
		public override bool HasAccess(string @var, bool write) {
			ObjectName k = (ObjectName)@var;
			if (!objNames.ContainsKey(k.WithIndex)) {
				return false;
			}
			int accessIndex = k.SubDeviceIndex < 0 ? 0 : k.SubDeviceIndex;
			if (write) {
				return objNames[k.WithIndex].access[accessIndex] == KavElement.AccessType.ReadWrite;
			}
			return objNames[k.WithIndex].access[accessIndex] > KavElement.AccessType.None;
		}
		/// <summary>
		/// Downloads a file with 0xac block requests numbered from 1 until a block shorter than 512
		/// bytes arrives: 1100 bytes come as 512, 512 and 76. The size is read first for progress,
		/// except for the user file without a progress callback. A cancel from progress returns
		/// what was read so far.
		/// </summary>
		public override Task<Tuple<Result, byte[]>> GetFile(string filename, Func<string, int, int, bool> progress, CancellationToken ct = default(CancellationToken)) {
			if (!ct.CanBeCanceled) {
				ct = tasks.Token;
			}
			return Task.Factory.StartNew(() => {
				Result ret;
				KavSet res;
				string size_key;
				// An rcm_ prefix is dropped from the size object's name.
				if (filename.Length > 4 && filename.Substring(0, 4) == "rcm_") {
					size_key = "file.size." + filename.Substring(4);
				} else {
					size_key = "file.size." + filename;
				}
				uint fileSize = 0;
				if (filename != "user" || progress != null) {
					if (!objNames.ContainsKey(size_key)) {
						return new Tuple<Result, byte[]>(Result.BAD_OBJECT, null);
					}
				} else {
					size_key = null;
				}
				List<byte> readIn = new List<byte>();
				int seq = 1;
				uint location = 0;
				bool full = false;

				Interaction commsInfo = new Interaction();
				if (size_key != null) {
					commsInfo.request = MessageOpen(0xa0);
					commsInfo.request.eltOp.AddPair(objNames[size_key].id);
					enqueue(commsInfo);
					WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});
					if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
						OnDebug(CommsDebugLevel.ENCODE_DEBUG, String.Format("size request failed! {0}", ret.ToString()));
						return new Tuple<Result, byte[]>(ret, null);
					}
					commsInfo.response.value(0).Get(out fileSize);
				}
				do {
					commsInfo.request = MessageOpen(0xac);
					commsInfo.request.eltOp.AddChild().Set(filename, (uint)BerType.OctetString);
					commsInfo.request.eltOp.AddChild().Set(seq, (uint)BerType.Integer);
					location = (uint)((seq - 1) * 512);
					enqueue(commsInfo);
					WaitHandle.WaitAny(new [] {commsInfo.ev, ct.WaitHandle});
					if ((ret = ProcessResponse(commsInfo.request, commsInfo.response, out res, ct)) != Result.SUCCESS) {
						return new Tuple<Result, byte[]>(ret, null);
					}

					byte[] readback = res["file_res.payload"].ByteArray;
					int numRead = readback.Length;
					readIn.AddRange(readback);
					if (progress != null && !progress(null, (int)(location + numRead), (int)fileSize)) {
						return new Tuple<Result, byte[]>(Result.CANCELLED, readIn.ToArray());
					}
					full = (numRead == 512);
					seq++;
				} while (full);
				return new Tuple<Result, byte[]>(Result.SUCCESS, readIn.ToArray());
			}, ct);
		}
		/// <summary>
		/// Decodes alternating id/value children into res, naming each by its dictionary entry,
		/// prefix and sub-device index and typing it by the dictionary's hint. Unknown ids become
		/// obj_&lt;id&gt; strings with no access, and a non-Integer id stops decoding. Returns
		/// SUCCESS unless a value is an error marker, in which case the last marker's result is
		/// returned.
		/// </summary>
		public Result PayloadToKAV(BerElement op, out KavSet res, string prefix) {
			Result rc = Result.SUCCESS;
			res = new KavSet();
			uint tag = 0;
			for (int i = 0; i < op.ChildCount; i++) {
				if ((i & 1) == 0) {
					if (op.Children[i].Tag != (uint)BerType.Integer) {
						break;
					}
					op.Children[i].Get(out tag);
					continue;
				}
				KavElement.Base hint = KavElement.Base.Null;
				ObjectName name;
				KavElement.AccessType access = KavElement.AccessType.None;
				// The low 13 bits are the object id and bits 13 to 15 the sub-device: 0x4015 gives
				// object 21 on sub-device 2. Sub-devices 6 and 7 lie beyond access and get no
				// access.
				uint objID = tag & 8191;
				uint subDevID = (tag & 0xe000) >> 13;
				if (objIds.ContainsKey(objID)) {
					name = new ObjectName(objIds[objID].name);
					hint = objIds[objID].typeHint;
					if (subDevID < objIds[objID].access.Length) {
						access = objIds[objID].access[subDevID];
					} else {
						access = KavElement.AccessType.None;
					}
				} else {
					name = new ObjectName($"obj_{objID}");
					hint = KavElement.Base.String;
					access = KavElement.AccessType.None;
				}
				name.Prefix = prefix;
				name.SubDeviceIndex = (int)subDevID;
				bool status;
				switch (op.Children[i].Tag) {
				case (uint)BerType.Boolean:
					if (op.Children[i].RawData[0] == 0) {
						status = false;
					} else {
						status = true;
					}
					res.Set(name.Full, status);
					break;
				case (uint)BerType.ObjectIdentifier:
					List<uint> cp = new List<uint>();
					if (op.Children[i].Get(cp)) {
						res.Set(name.Full, cp.ToArray());
					}
					break;
				case (uint)BerType.OctetString:
				case (uint)BerType.IPAddress:
				case (uint)BerType.Opaque:
					// An empty payload decodes by hint: empty string, null address or null binary.
					if (op.Children[i].RawData == null) {
						// null string is blank string
						if (hint == KavElement.Base.String) {
							res.Set(name.Full, "", hint);
						} else if (hint == KavElement.Base.IPAddress) {
							res.Set(name.Full, (string)null, hint);
						} else {
							res.Set(name.Full, (string)null, KavElement.Base.Binary);
						}
					} else {
						if (hint == KavElement.Base.Binary) {
							res.Set(name.Full, op.Children[i].RawData);
						} else if (hint == KavElement.Base.IPAddress) {
							res.Set(name.Full, op.Children[i].RawData);
							res[name.Full].BaseType = KavElement.Base.IPAddress;
						} else {
							res.Set(name.Full, Encoding.UTF8.GetString(op.Children[i].RawData));
						}
					}
					break;
				case (uint)BerType.Integer:
				case (uint)BerType.Counter:
				case (uint)BerType.Gauge:
				case (uint)BerType.TimeTicks:
				case (uint)BerType.Counter64:
					if (hint == KavElement.Base.Boolean) {
						Int32 tmp = 0;
						op.Children[i].Get(out tmp);
						if (tmp == 1) {
							status = true;
						} else {
							status = false;
						}
						res.Set(name.Full, status);
					} else if (hint == KavElement.Base.Unsigned ||
					           hint == KavElement.Base.Unsigned64) {
						UInt64 t2 = 0;
						op.Children[i].Get(out t2);
						// Unsigned values that fit in 32 bits are stored as UInt32, larger ones as
						// UInt64.
						if (t2 == (t2 & 0xffffffff)) {
							UInt32 t1 = (UInt32)t2;
							res.Set(name.Full, t1);
						} else {
							res.Set(name.Full, t2);
						}
					} else {
						Int64 t2 = 0;
						op.Children[i].Get(out t2);
						// Non-negative values below 2^32 are stored as Int32, every other value as
						// Int64.
						if (t2 == (t2 & 0xffffffff)) {
							Int32 t1 = (Int32)t2;
							res.Set(name.Full, t1);
						} else {
							res.Set(name.Full, t2);
						}
					}
					break;
				case (uint)BerType.Null:
					res.Set(name.Full, (object)null);
					break;
				case (uint)BerType.NoSuchObject:
					res.SetError(name.Full, KavElement.Error.NoObject);
					rc = Result.BAD_OBJECT;
					break;
				case (uint)BerType.NoSuchInstance:
					res.SetError(name.Full, KavElement.Error.NoObject);
					rc = Result.BAD_OBJECT;
					break;
				case (uint)BerType.EndOfMibView:
					// endOfMibView is stored under its own name rather than the object's.
					res.SetError("endOfMibView", KavElement.Error.NoObject);
					name = new ObjectName("endOfMibView");
					rc = Result.BAD_OBJECT;
					break;
				case (uint)BerType.AccessDenied:
					res.SetError(name.Full, KavElement.Error.NoAccess);
					rc = Result.NO_ACCESS;
					break;
				case (uint)BerType.BadValue:
					res.SetError(name.Full, KavElement.Error.BadValue);
					rc = Result.BAD_VALUE;
					break;
				}
				// Constraints and access are attached only to entries actually stored.
				if (res.ContainsKey(name.Full)) {
					if (objIds.ContainsKey(objID)) {
						res[name.Full].Constraints = objIds[objID].constraints;
					}
					res.SetAccess(name.Full, access, tag);
				}
			}
			return rc;
		}
		/// <summary>
		/// Encrypts or decrypts msg in place with the localised privacy key; prv is the 8-byte
		/// salt, filled with fresh random bytes when encrypting and read when decrypting. AES uses
		/// the first 16 key bytes in 128-bit CFB with an IV of boots and time in network order
		/// followed by the salt; DES uses the first 8 key bytes in CBC with the salt XORed with key
		/// bytes 8 to 15 as IV. Empty input is left untouched.
		/// </summary>
		public static bool Privatise(bool decrypt, PrivacyMethod method, byte[] keySource, uint boots, uint time, ref byte[] msg, ref byte[] prv) {
			RandomNumberGenerator rnd = RandomNumberGenerator.Create();
			SymmetricAlgorithm enc = null;
			int origLen = msg.Length;
			byte[] iv;
			byte[] key = new byte[keySource.Length];

			if (msg.Length == 0) {
				// nothing to crypt
				return true;
			}
			Array.Copy(keySource, key, keySource.Length);
			if (method == PrivacyMethod.PRIV_AES) {
				uint[] salt = new uint[4]; // boots(32) | time(32) | RND(64)
				// Keys shorter than 16 bytes are zero-extended.
				Array.Resize(ref key, 16);
				salt[0] = (UInt32)IPAddress.HostToNetworkOrder((Int32)boots);
				salt[1] = (UInt32)IPAddress.HostToNetworkOrder((Int32)time);
				if (decrypt) {
					Buffer.BlockCopy(prv, 0, salt, 8, 8);
				} else {
					byte[] saltRandom = new byte[8];
					rnd.GetBytes(saltRandom);
					Buffer.BlockCopy(saltRandom, 0, salt, 8, 8);
					Buffer.BlockCopy(salt, 8, prv, 0, 8);
				}
				iv = new byte[16];
				Buffer.BlockCopy(salt, 0, iv, 0, 16);

				// The cipher runs on whole blocks, so the input is zero-padded here and cut back
				// to its original length at the end.
				if ((msg.Length & 15) != 0) {
					Array.Resize(ref msg, msg.Length + (16 - (msg.Length & 15)));
				}
				enc = new RijndaelManaged();
				enc.Mode = CipherMode.CFB;
				enc.Padding = PaddingMode.None;
				enc.BlockSize = 128;
				enc.KeySize = 128;
				enc.FeedbackSize = 128;
				enc.Key = key;
				enc.IV = iv;
			} else if (method == PrivacyMethod.PRIV_DES) {
				iv = new byte[8];
				if (decrypt) {
					Buffer.BlockCopy(prv, 0, iv, 0, 8);
				} else {
					rnd.GetBytes(iv);
					Buffer.BlockCopy(iv, 0, prv, 0, 8);
				}
				for (int i = 0; i < 8; i++) {
					// XOR with part two of the local key:
					iv[i] ^= key[i + 8];
				}
				// DES input is padded with 0xff to a multiple of 8 and origLen moves to the padded
				// size, so the padding stays in the result: 13 bytes become 16.
				if ((msg.Length & 7) != 0) {
					int cnt = msg.Length;
					Array.Resize(ref msg, msg.Length + (8 - (msg.Length & 7)));
					while (cnt < msg.Length) {
						msg[cnt++] = 0xff;
					}
				}
				origLen = msg.Length;
				Array.Resize(ref key, 8);
				enc = DES.Create();
				enc.Mode = CipherMode.CBC;
				enc.Padding = PaddingMode.None;
				enc.BlockSize = 64;
				enc.KeySize = 64;
				enc.Key = key;
				enc.IV = iv;
			}

			byte[] result = null;
			if (decrypt) {
				ICryptoTransform decryptor = enc.CreateDecryptor(enc.Key, enc.IV);
				using (MemoryStream msDecrypt = new MemoryStream(msg)) {
					using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read)) {
						result = new byte[msg.Length];
						csDecrypt.Read(result, 0, result.Length);
					}
				}
			} else {
				ICryptoTransform encryptor = enc.CreateEncryptor(enc.Key, enc.IV);
				using (MemoryStream msEncrypt = new MemoryStream()) {
					using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)) {
						csEncrypt.Write(msg, 0, msg.Length);
						result = msEncrypt.ToArray();
					}
				}
			}
			if (result != null) {
				Buffer.BlockCopy(result, 0, msg, 0, result.Length);
			}
			Array.Resize(ref msg, origLen);
			return true;
		}
		/// <summary>
		/// Computes HMAC-MD5 or HMAC-SHA1 of msg under key and compares its first auth.Length bytes
		/// with auth, overwriting each differing byte with the computed one. So it verifies when
		/// auth holds a received hash and signs when auth starts as zeros, returning whether they
		/// already matched. With no key it succeeds only when auth is null.
		/// </summary>
		public static bool Authenticate(AuthenticationMethod method, byte[] key, byte[] msg, byte[] auth) {
			HMAC h = null;
			if (key == null) {
				return auth == null ? true : false;
			}

			if (method == AuthenticationMethod.AUTH_MD5) {
				h = new HMACMD5(key);
			} else if (method == AuthenticationMethod.AUTH_SHA) {
				h = new HMACSHA1(key);
			}
			if (h.TransformBlock(msg, 0, msg.Length, null, 0) != msg.Length) {
				return false;
			}
			h.TransformFinalBlock(msg, 0, 0);
			bool match = true;
			for (int i = 0; i < auth.Length; i++) {
				if (auth[i] != h.Hash[i]) {
					match = false;
					auth[i] = h.Hash[i];
				}
			}
			return match;
		}
		/// <summary>
		/// Decodes a key change value: its first length bytes are a random part r and the next
		/// length bytes are H(old key || r) XOR new key, with the old key cut to length bytes.
		/// length is 16 for MD5, 20 for SHA and 16 for any privacy key, so SHA authentication takes
		/// a 40-byte value.
		/// </summary>
		public static byte[] ProcessPasswordChange(bool forPriv, AuthenticationMethod method, byte[] srcKey, byte[] changeVal) {
			HashAlgorithm h = null;
			int length = 0;
			if (method == AuthenticationMethod.AUTH_MD5) {
				h = MD5.Create();
				length = 16;
			} else if (method == AuthenticationMethod.AUTH_SHA) {
				h = SHA1.Create();
				length = 20;
			}
			if (forPriv) {
				length = 16;
			}
			int sourceMax = srcKey.Length;
			if (length < srcKey.Length) {
				sourceMax = length;
			}
			int off = h.TransformBlock(srcKey, 0, sourceMax, null, 0);
			off = h.TransformBlock(changeVal, 0, length, null, 0);
			h.TransformFinalBlock(srcKey, 0, 0);
			var ck = h.Hash;
			var nk = new byte[length];
			for (int i = 0; i < length; i++) {
				nk[i] = (byte)(ck[i] ^ changeVal[length + i]);
			}
			return nk;
		}
		/// <summary>
		/// Builds the value ProcessPasswordChange decodes: fresh random r, then H(srcKey || r) XOR
		/// dstKey, so a holder of srcKey can recover dstKey.
		/// </summary>
		public static byte[] GeneratePasswordChange(bool forPriv, AuthenticationMethod method, byte[] srcKey, byte[] dstKey) {
			HashAlgorithm h = null;
			int length = 0;
			if (method == AuthenticationMethod.AUTH_MD5) {
				h = MD5.Create();
				length = 16;
			} else if (method == AuthenticationMethod.AUTH_SHA) {
				h = SHA1.Create();
				length = 20;
			}
			if (forPriv) {
				length = 16;
			}
			byte[] ret, key;
			ret = new byte[length * 2];
			key = new byte[length];
			RandomNumberGenerator rnd = RandomNumberGenerator.Create();
			rnd.GetBytes(key);
			int sourceMax = srcKey.Length;
			if (length < srcKey.Length) {
				sourceMax = length;
			}
			int off = h.TransformBlock(srcKey, 0, sourceMax, null, 0);
			off = h.TransformBlock(key, 0, key.Length, null, 0);
			h.TransformFinalBlock(srcKey, 0, 0);

			Array.Copy(key, ret, length);
			Array.Copy(h.Hash, 0, ret, length, length);
			for (int i = 0; i < length; i++) {
				ret[length + i] ^= dstKey[i];
			}
			return ret;
		}
		/// <summary>
		/// Derives a key from a password: hashes 1,048,576 bytes of the password repeated,
		/// abcabc... for abc, then hashes that digest, the engine id and the digest again. The
		/// result is 16 bytes for MD5 and 20 for SHA; an empty password or no method gives null.
		/// </summary>
		public static byte[] LocalisePassword(AuthenticationMethod method, string password, byte[] clockId) {
			int index = 0;
			if (password == null || password.Length == 0) {
				return null;
			}
			HashAlgorithm h = null;
			if (method == AuthenticationMethod.AUTH_MD5) {
				h = MD5.Create();
			} else if (method == AuthenticationMethod.AUTH_SHA) {
				h = SHA1.Create();
			} else {
				return null;
			}
			int hashLength = h.HashSize / 8;

			byte[] expanded = new byte[64];
			for (int i = 0; i < 1048576; i += 64) {
				for (int j = 0; j < 64; j++) {
					expanded[j] = (byte)password[(index++) % password.Length];
				}
				h.TransformBlock(expanded, 0, 64, null, 0);
			}
			h.TransformFinalBlock(expanded, 0, 0);
			byte[] temp = new byte[hashLength * 2 + clockId.Length];
			Array.Copy(h.Hash, temp, hashLength);
			Array.Copy(clockId, 0, temp, hashLength, clockId.Length);
			Array.Copy(h.Hash, 0, temp, clockId.Length + hashLength, hashLength);
			var ret = new byte[hashLength];
			h.Initialize();
			Array.Copy(h.ComputeHash(temp), ret, hashLength);
			return ret;
		}

		/// <summary>
		/// Builds a header in the order MessageReceive expects: version 49, clockId, session id (0
		/// when universal), engine boots, a time placeholder MessageSend fills, a new request id,
		/// error 0, user name, hash and salt fields, then optional domain and the operation. The
		/// hash field holds 12 zero bytes only when signing applies; the salt holds 8 zero bytes
		/// only for signed messages with privacy, which also adds the OctetString that becomes the
		/// encrypted scope.
		/// </summary>
		private Message MessageOpen(uint tag, string domain = "", bool universal = false) {
			Message res = new Message();
			res.eltScope = res.eltMessage = new BerElement(0xf0);
			res.eltMessage.AddChild().Set(49, (uint)BerType.Integer);
			res.eltMessage.AddChild().Set(clockId, 0, (uint)clockId.Length, (uint)BerType.OctetString);
			lock (lockSessionId) {
				res.sessionId = sessionId;
			}
			lock (lockRequestId) {
				// Every message takes a new request id, which is how the thread matches replies to
				// requests.
				res.requestId = requestId++;
			}
			lock (lockEngineTime) {
				res.engineBoots = engineBoots;
			}
			if (universal) {
				res.eltMessage.AddChild().Set(0, (uint)BerType.Integer);
			} else {
				res.eltMessage.AddChild().Set(res.sessionId, (uint)BerType.Integer);
			}
			res.eltMessage.AddChild().Set(res.engineBoots, (uint)BerType.Integer);
			res.eltTime = res.eltMessage.AddChild();
			res.eltTime.Set(0, (uint)BerType.Integer);
			res.eltMessage.AddChild().Set(res.requestId, (uint)BerType.Integer);
			res.eltMessage.AddChild().Set(0, (uint)BerType.Integer);
			if (username != null) {
				res.eltMessage.AddChild().Set(username, (uint)BerType.OctetString);
			} else {
				res.eltMessage.AddChild().Set("", (uint)BerType.OctetString);
			}
			res.encrypted = false;
			res.authenticated = false;
			if (universal || authKey == null || authKey.Length == 0 || authMethod == AuthenticationMethod.AUTH_NONE) {
				res.eltAuthHash = res.eltMessage.AddChild();
				res.eltAuthHash.Set("", (uint)BerType.OctetString);
			} else {
				res.eltAuthHash = res.eltMessage.AddChild();
				res.eltAuthHash.Set(new String('\0', 12), (uint)BerType.OctetString);
				res.authenticated = true;
			}
			if (universal || privKey == null || privKey.Length == 0 || privMethod == PrivacyMethod.PRIV_NONE || !res.authenticated) {
				res.eltPrivSalt = res.eltMessage.AddChild();
				res.eltPrivSalt.Set("", (uint)BerType.OctetString);
			} else {
				res.eltPrivSalt = res.eltMessage.AddChild();
				res.eltPrivSalt.Set(new String('\0', 8), (uint)BerType.OctetString);
				res.eltScope = res.eltMessage.AddChild((uint)BerType.OctetString);
			}
			if (domain.Length != 0) {
				res.eltScope.AddChild().Set(domain, (uint)BerType.OctetString);
			}
			res.eltOp = res.eltScope.AddChild(tag);
			return res;
		}
		/// <summary>
		/// Stamps the current engine time, encrypts the scope when the message has a salt, encodes,
		/// signs the full encoding and writes it to UDP or serial. A resend repeats every step, so
		/// it gets a fresh time, salt and hash. Returns false only when the serial write fails.
		/// </summary>
		private bool MessageSend(UdpClient udp, Message res) {
			if (res.eltTime != null) {
				lock(lockEngineTime) {
					res.engineTime = (uint)EngineTime;
				}
				res.eltTime.Set(res.engineTime, (uint)BerType.Integer);
			}
			DumpMessage(0, res);
			if (res.eltPrivSalt.Length > 0 && privKey != null && privKey.Length != 0) {
				res.encrypted = true;
				// The plaintext scope is encoded once and kept, because encryption replaces the
				// scope element's content and a resend must encrypt the original again.
				if (res.scopedData == null) {
					using (MemoryStream scope = new MemoryStream()) {
						BerEncoder out2 = new BerEncoder();
						int count = 0;
						foreach (BerElement elt in res.eltScope) {
							if (count++ > 0) {
								out2.Encode(scope, elt);
							}
						}
						res.scopedData = scope.ToArray();
					}
				}
				byte[] msg = new byte[res.scopedData.Length];
				Array.Copy(res.scopedData, msg, msg.Length);
				byte[] prv = new byte[8];
				Privatise(false, privMethod, privKey, res.engineBoots, res.engineTime, ref msg, ref prv);

				res.eltPrivSalt.RawData = prv;
				res.eltScope.Clear((uint)BerType.OctetString);
				res.eltScope.RawData = msg;
			}
			MemoryStream msgout = new MemoryStream();
			BerEncoder berout = new BerEncoder();
			foreach (BerElement elt in res.eltMessage) {
				berout.Encode(msgout, elt);
			}
			byte[] res2 = msgout.ToArray();
			if (res.authenticated && authKey != null && authKey.Length != 0) {
				// The hash field is zeroed in the encoding before the HMAC is taken, then replaced
				// by the hash's first bytes.
				byte[] auth = new byte[res.eltAuthHash.Length];
				for (uint i = res.eltAuthHash.PayloadPos; i < res.eltAuthHash.PayloadPos + auth.Length; i++) {
					res2[i] = 0;
				}
				Authenticate(authMethod, authKey, res2, auth);
				Array.Copy(auth, 0, res2, res.eltAuthHash.PayloadPos, auth.Length);
			}
			if (udp != null) {
				udp.Send(res2, res2.Length, clockAddress);
			} else if (serialPort != null) {
				try {
					serialPort.Write(res2, 0, res2.Length);
				} catch (IOException) {
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Parses and checks a reply header in the order MessageOpen writes it, accepting an
		/// optional authentication engine id after the engine id. Returns null on an unexpected
		/// type, a failed hash for this user, a bad salt or a scope that does not decode. When the
		/// engine id equals clockId, its boots, time and authentication id replace the connection's
		/// values.
		/// </summary>
		private Message MessageReceive(byte[] msg) {
			MemoryStream stmp = new MemoryStream(msg);
			BerDecoder ber = new BerDecoder();
			var umsg = ber.DecodeAll(stmp);
			BerElement op = umsg;
			Message res = null;
			int pos = 0;
			if (umsg == null) {
				OnDebug(CommsDebugLevel.DECODE_DEBUG, String.Format("Got back an unparsable message?"));
				return null;
			}
			if (umsg.Tag == (uint)0xf0 && umsg.ChildCount > 9) {
				res = new Message();
				res.eltScope = res.eltMessage = umsg;
				if (umsg.Children[pos].Tag != (uint)BerType.Integer) {
					return null;
				}
				uint typeTag;
				umsg.Children[pos++].Get(out typeTag);
				// Only the low four bits of the version are checked; 49 has low nibble 1.
				if ((typeTag & 0xf) != 1) {
					return null;
				}
				if (umsg.Children[pos].Tag != (uint)BerType.OctetString) {
					return null;
				}
				byte[] engineId = umsg.Children[pos++].RawData;
				byte[] authEngineId = null;
				if (umsg.Children[pos].Tag == (uint)BerType.OctetString) {
					authEngineId = umsg.Children[pos++].RawData;
				}
				if (umsg.Children[pos].Tag != (uint)BerType.Integer) {
					return null;
				}
				umsg.Children[pos++].Get(out res.sessionId);
				if (umsg.Children[pos].Tag != (uint)BerType.Integer) {
					return null;
				}
				uint boot;
				umsg.Children[pos++].Get(out boot);
				if (umsg.Children[pos].Tag != (uint)BerType.Integer) {
					return null;
				}
				res.eltTime = umsg.Children[pos];
				umsg.Children[pos++].Get(out res.engineTime);
				bool engineIdMatches = true;
				if (engineId.Length != clockId.Length) {
					engineIdMatches = false;
				} else {
					for (int i = 0; i < engineId.Length && engineIdMatches != false; i++) {
						if (engineId[i] != clockId[i]) {
							engineIdMatches = false;
						}
					}
				}
				if (engineIdMatches) {
					lock (lockEngineTime) {
						engineBoots = boot;
						engineTimeOffset = res.engineTime - Helpers.Seconds;
					}
					if (authEngineId != null) {
						authId = new byte[authEngineId.Length];
						Array.Copy(authEngineId, authId, authEngineId.Length);
					}
				}
				if (umsg.Children[pos].Tag != (uint)BerType.Integer) {
					return null;
				}
				umsg.Children[pos++].Get(out res.requestId);
				if (umsg.Children[pos].Tag != (uint)BerType.Integer) {
					return null;
				}
				umsg.Children[pos++].Get(out res.error);
				if (umsg.Children[pos].Tag != (uint)BerType.OctetString) {
					return null;
				}
				string username;
				umsg.Children[pos++].Get(out username);
				if (umsg.Children[pos].Tag != (uint)BerType.OctetString) {
					return null;
				}
				res.eltAuthHash = umsg.Children[pos];
				byte[] authHash = umsg.Children[pos++].RawData;
				// Only replies naming this connection's user and carrying a hash are verified; the
				// hash field in the received bytes is zeroed first, matching how MessageSend
				// computes it.
				if (username != null && username == this.username) {
					if (authHash != null && authHash.Length != 0) {
						for (int i = 0; i < authHash.Length; i++) {
							msg[i + (int)res.eltAuthHash.PayloadPos] = 0;
						}
						if (Authenticate(authMethod, authKey, msg, authHash)) {
							res.authenticated = true;
						} else {
							OnDebug(CommsDebugLevel.DECODE_DEBUG, String.Format("Authentication Failed {0}", BitConverter.ToString(authHash)));
							return null;
						}
					}
				}
				if (umsg.Children[pos].Tag != (uint)BerType.OctetString) {
					return null;
				}
				res.eltPrivSalt = umsg.Children[pos];
				byte[] privParams = umsg.Children[pos++].RawData;
				// An encrypted scope needs an 8-byte salt and a privacy key; the decrypted bytes
				// are decoded and put back as the scope element's child, so op then points at that
				// inner level.
				if (privParams != null && privParams.Length > 0) {
					if (privParams.Length != 8) {
						return null;
					}
					if (privKey == null || privKey.Length == 0) {
						return null;
					}
					if (umsg.Children[pos].Tag != (uint)BerType.OctetString) {
						return null;
					}
					res.eltScope = umsg.Children[pos];
					byte[] scopePDU = umsg.Children[pos].RawData;
					if (Privatise(true, privMethod, privKey, boot, res.engineTime, ref scopePDU, ref privParams)) {
						stmp = new MemoryStream(scopePDU);
						BerElement inner = ber.DecodeAll(stmp);
						if (inner == null) {
							return null;
						}
						umsg.Children[pos].RawData = null;
						umsg.Children[pos].AddChild(inner);
						op = umsg.Children[pos];
						pos = 0;
						res.encrypted = true;
					}
				}

				if (op.Children[pos].Tag == (uint)BerType.OctetString) {
					op.Children[pos++].Get(out res.domain);
				}
				if (pos >= op.ChildCount) {
					return null;
				}
				res.eltOp = op.Children[pos];
				DumpMessage(1, res);
			}
			return res;
		}
		/// <summary>
		/// Reads the extended bitmap: two big-endian bytes give the number of code bytes, each
		/// holding four 2-bit codes for consecutive objects from minimumObjectId. Code 2 takes six
		/// more 2-bit codes, one per sub-device, from the bytes after the code bytes; any other
		/// code sets sub-device 0 and gives the other five no access. In the per-sub-device codes
		/// 0, 1 and 3 mean none, read-only and read-write, and 2 leaves the entry unchanged.
		/// </summary>
		private void ApplyObjectPermissionsExtended(byte[] ary) {
			uint i;
			uint last;
			byte t;
			byte have = 0;
			byte haveCount = 4;
			if (ary == null || ary.Length < 2) {
				return;
			}
			UInt16 count = ary[0];
			count <<= 8;
			count |= ary[1];
			i = 2;
			last = i + count;
			if (last > ary.Length) {
				last = (uint)ary.Length;
			}
			uint j = last;
			uint m = minimumObjectId;

			for (; i < last; i++) {
				for (t = 0; t < 4; t++) {
					uint bits = (byte)((ary[i] >> (t << 1)) & 3);
					if (bits == 2) {
						bits = 0;
						for (int k = 0; k < 6; k++) {
							if (haveCount == 4) {
								// Decoding stops when the extension bytes run out.
								if (j >= ary.Length) {
									return;
								}
								have = ary[j++];
								haveCount = 0;
							}
							// Each sub-device code lands at a 4-bit stride, matching the shift by
							// 4 per sub-device in the apply loop below.
							bits |= (uint)((have & 3) << (k << 2));
							have >>= 2;
							haveCount++;
						}
					}
					if (objIds.ContainsKey(m)) {
						for (int k = 0; k < 6; k++, bits >>= 4) {
							switch (bits & 3) {
							case 0:
								objIds[m].access[k] = KavElement.AccessType.None;
								break;
							case 1:
								objIds[m].access[k] = KavElement.AccessType.ReadOnly;
								break;
							case 3:
								objIds[m].access[k] = KavElement.AccessType.ReadWrite;
								break;
							}
						}
					}
					m++;
				}
			}
		}
		/// <summary>
		/// Reads the plain bitmap: four 2-bit codes per byte for consecutive objects from
		/// minimumObjectId, setting sub-device 0 only; codes 2 and 3 both mean read-write.
		/// </summary>
		private void ApplyObjectPermissions(byte[] ary) {
			for (uint i = 0; i < ary.Length; i++) {
				for (byte j = 0; j < 4; j++) {
					uint o = minimumObjectId + i * 4 + j;
					byte bits = (byte)((ary[i] >> (j << 1)) & 3);
					if (objIds.ContainsKey(o)) {
						switch (bits) {
						case 0:
							objIds[o].access[0] = KavElement.AccessType.None;
							break;
						case 1:
							objIds[o].access[0] = KavElement.AccessType.ReadOnly;
							break;
						case 2:
							objIds[o].access[0] = KavElement.AccessType.ReadWrite;
							break;
						default:
						case 3:
							objIds[o].access[0] = KavElement.AccessType.ReadWrite;
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// Lists every dictionary object by name with no value, its base access and its id.
		/// </summary>
		public override KavSet GetAvailableObjectList() {
			var ret = new KavSet();

			foreach (KeyValuePair<uint, ObjInfo> o in this.objIds) {
				ret.Set(o.Value.name, null);
				ret.SetAccess(o.Value.name, o.Value.baseAccess, o.Value.id);
			}
			return ret;
		}

		/// <summary>
		/// Merges the dictionary into metadata: existing entries get the current access, ordering
		/// by id, type and, when known, parent and bit; new entries are added with a read-only flag
		/// from baseAccess. The index is rebuilt at the end.
		/// </summary>
		public override void UpdateObjectMetadata(ObjectMetadata metadata) {
			foreach (var meta in ObjectsByName) {
				var ro = meta.Value.baseAccess != KavElement.AccessType.ReadWrite;
				ObjectInfo current;
				if (metadata.TryGetValue((ObjectName)meta.Key, out current)) {
					current.access = meta.Value.access.ToArray();
					if (meta.Value.parent < UInt32.MaxValue) {
						current.Parent = meta.Value.parent;
						current.Bit = meta.Value.bit;
					}
					if (current.Ordering != meta.Value.id) {
						current.Ordering = meta.Value.id;
					}
					if (current.BaseType != meta.Value.typeHint) {
						current.BaseType = meta.Value.typeHint;
					}
				} else {
					current = new ObjectInfo();
					current.access = meta.Value.access.ToArray();
					current.BaseType = meta.Value.typeHint;
					current.Ordering = meta.Value.id;
					
					current.ReadOnly = ro;
					metadata.Add((ObjectName)meta.Key, current);
				}
			}
			metadata.UpdateObjectIndex();
		}

		/// <summary>
		/// Parses the gzip object description: each line is comma separated, its leading spaces
		/// give its depth and its first field names that level. The full name joins the level names
		/// 0 to depth with dots, so " address,..." after "ipv4" becomes ipv4.address. Lines with
		/// fewer than four fields only set a level name; others give id, type code and ro or rw
		/// access, with field 5 refining binaries and field 7 holding F(parent:bit) for booleans.
		/// </summary>
		private void ProcessObjectDescription(byte[] rawFile) {
			using (GZipStream gz = new GZipStream(new MemoryStream(rawFile), CompressionMode.Decompress)) {
				StreamReader sr = new StreamReader(gz);
				// Eight slots allow depths 0 to 7.
				string[] names = new string[8];
				string line;
				while ((line = sr.ReadLine()) != null) {
					if (line.Length == 0) {
						continue;
					}
					int outerIndex = line.IndexOf(c => c != ' ');
					string[] bits = line.Split(',');
					names[outerIndex] = bits[0];
					if (bits.Length < 4) continue;
					uint objectId = 0;
					try {
						// A line whose id is not a number is skipped after setting its level name.
						objectId = Convert.ToUInt32(bits[1]);
					} catch (FormatException) {
						continue;
					}
					int innerIndex = 0;
					StringBuilder nom = new StringBuilder();
					while (innerIndex <= outerIndex) {
						nom.Append(names[innerIndex].Trim());
						if (++innerIndex > outerIndex) {
							continue;
						}
						nom.Append(".");
					}

					KavElement.Base baseKavType = KavElement.Base.Null;

					KavElement.AccessType baseAccess = KavElement.AccessType.None;
					switch (bits[3]) {
					case "ro":
						baseAccess = KavElement.AccessType.ReadOnly;
						break;
					case "rw":
						baseAccess = KavElement.AccessType.ReadWrite;
						break;
					}
					uint parent = UInt32.MaxValue;
					uint bit = UInt32.MaxValue;
					switch (bits[2]) {
					case "i8":
					case "i16":
					case "i32":
						baseKavType = KavElement.Base.Integer;
						break;
					case "i64":
						baseKavType = KavElement.Base.Integer64;
						break;
					case "u8":
					case "u16":
					case "u32":
						baseKavType = KavElement.Base.Unsigned;
						break;
					case "u64":
						baseKavType = KavElement.Base.Unsigned64;
						break;
					case "e8":
					case "e16":
					case "e32":
						baseKavType = KavElement.Base.Unsigned;
						break;
					case "bol":
						baseKavType = KavElement.Base.Boolean;
						if (bits.Length > 7 && bits[7].StartsWith("F(")) {
							string f = bits[7].Trim(new [] {'F', '(', ')'});
							var f_args = f.Split(new[] {':'}).Select(x => x.Trim());
							if (!(UInt32.TryParse(f_args.First(), out parent) &&
							      UInt32.TryParse(f_args.Last(), out bit))) {
								parent = bit = UInt32.MaxValue;
							}
						}
						break;
					case "str":
						baseKavType = KavElement.Base.String;
						break;
					case "bin":
						if (bits.Length > 5) {
							switch (bits[5]) {
							case "ip":
								baseKavType = KavElement.Base.IPAddress;
								break;
							case "rvn":
								baseKavType = KavElement.Base.Binary;
								break;
							default:
								baseKavType = KavElement.Base.Binary;
								break;
							}
						} else {
							baseKavType = KavElement.Base.Binary;
						}
						break;
					case "oid":
						baseKavType = KavElement.Base.OID;
						break;
					default:
						OnDebug(CommsDebugLevel.DECODE_DEBUG, String.Format("Unknown type hint {0}", bits[2]));
						break;
					}

					// This entry sets the bitmap base instead of becoming an object.
					if (nom.ToString() == "minimum_object_id") {
						minimumObjectId = objectId;
					} else {
						ObjInfo next = new ObjInfo(objectId, nom.ToString(), baseKavType, baseAccess);

						next.parent = parent;
						next.bit = bit;

						var obj_index = nom.ToString();
						var tokens = obj_index.Split('.');
						int index = 0;
						// A trailing positive number is dropped for the constraints lookup, so
						// user.name.3 uses user.name, while a trailing 0 is kept.
						if (tokens.Last().Count(x => x < '0' || x > '9') == 0) {
							index = Convert.ToInt32(tokens.Last());
							if (index > 0) {
								Array.Resize(ref tokens, tokens.Length - 1);
								obj_index = String.Join(".", tokens);
							}
						}
						next.constraints = KavElement.CommonConstraints(obj_index);

						SetObjectInfo(next);
					}
				}
			}
			// Rebuilt after every load, since ids and minimumObjectId may have changed.
			UpdateInherantPermissions();
		}
		/// <summary>
		/// Clock's engine time in seconds, from local time plus the offset of the last matching
		/// reply: offset -9500 and local 10030 give 530.
		/// </summary>
		public int EngineTime {
			get {
				lock(lockEngineTime) {
					return (int)(Helpers.Seconds + engineTimeOffset);
				}
			}
		}
	}
}
