/*
 * Runs all traffic for one clock connection through a single manager thread. Public calls such as
 * Get, Set, Login and GetAll wrap their arguments in a Transaction and put it on a queue. They
 * then signal transactionWaiting and block on the transaction's event for up to opTimeout. The
 * manager thread takes each transaction off the queue, runs the matching private handler, stores
 * the result and sets the event. Between transactions the same thread polls subscribed keys at
 * fast and slow rates for owners whose poll groups are enabled, tracks the session timeout, and
 * raises the lost, made, changed, timeout and address events. Owners join with Associate; when the
 * last one leaves, or Disassociate(null) is called, the thread is stopped and the connection
 * closed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using KAV;
using static KAV.AdvancedConfig;
using ObmeLix;

namespace Comms
{
	// Gatekeeper for comms calls which handles bundling of requests,
	// based on the target obtained from the handle, to minimize the number of opens/closes required
	internal class Dispatcher
	{
		/// <summary>
		/// One queued request passed from a caller thread to the manager thread. The caller waits
		/// on ev, and the handler fills result and, for reads, outputArgs before setting it.
		/// </summary>
		public class Transaction
		{
			/// <summary>
			/// EXIT is the sentinel that Disassociate queues to make ManagerThread return.
			/// </summary>
			public enum Type { GET, SET, GET_ALL, LOGIN, SESSION, PERMISSIONS, EXIT }
			public Type type;
			public uint timeout;		// create timer for timeout whenever timer comes due
			public uint timer;			// decremented when enough time has passed; when 0, retry
			public uint retries;
			public KavSet inputArgs;
			public KavSet outputArgs;

			/// <summary>
			/// Stays UNIMPLEMENTED until a handler on the manager thread assigns the real outcome.
			/// </summary>
			public Result result = Result.UNIMPLEMENTED;

			/// <summary>
			/// A manual-reset event stays signalled once set, so the caller's WaitOne still returns
			/// even if the handler finishes before the caller starts waiting.
			/// </summary>
			public ManualResetEvent ev;

			/// <summary>
			/// The parameterless form builds an EXIT transaction with no arguments; it is used only
			/// as the shutdown signal.
			/// </summary>
			public Transaction()
			{
				type = Type.EXIT;
				timer = timeout = 3000;
				retries = 3;
				inputArgs = null;
				outputArgs = null;
				ev = new ManualResetEvent(false);
			}

			public Transaction(Type tpe, KavSet args)
			{
				timer = timeout = 3000;
				retries = 3;
				type = tpe;
				inputArgs = args;
				outputArgs = null;
				ev = new ManualResetEvent(false);
			}
		}

		/// <summary>
		/// A SET whose values go through ProxyData. On a TNC connection, Set packs them into a byte
		/// bundle and sends them with ProxySet instead of a plain set.
		/// </summary>
		public class ProxyTransaction : Transaction
		{
			public ProxyData proxy;

			public ProxyTransaction(ProxyData proxy, KavSet args)
				: base(Type.SET, args)
			{
				this.proxy = proxy;
			}
		}

		/// <summary>
		/// These are public delegate fields rather than C# events, so Disassociate can read their
		/// invocation lists and strip one owner's handlers.
		/// </summary>
		public EventHandler<ConnectionLostEventArgs> ConnectionLost;
		public EventHandler<ConnectionMadeEventArgs> ConnectionMade;
		public EventHandler<ConnectionMadeEventArgs> ConnectionChanged;
		public EventHandler<AddressChangedEventArgs> AddressChanged;
		public EventHandler<EventArgs> ConnectionTimeout;
		public EventHandler<EventArgs> NoMoreUsers;

		/// <summary>
		/// Owners that are currently associated. When this becomes empty, Disassociate shuts the
		/// dispatcher down.
		/// </summary>
		HashSet<object> users = new HashSet<object>();
		/// <summary>
		/// Keyed by owner, rate and group. An entry is polled only while an equal SubKey is also in
		/// activeSubscriptionGroups.
		/// </summary>
		Dictionary<SubKey, Subscription> subscriptions = new Dictionary<SubKey, Subscription>();
		HashSet<SubKey> activeSubscriptionGroups = new HashSet<SubKey>();
		ConcurrentQueue<Transaction> pendingTransactions = new ConcurrentQueue<Transaction>();
		/// <summary>
		/// Outcome of the most recent device call, shared by every handler and by QueryClock.
		/// QueryClock also stores PASSWORD_CHANGE here.
		/// </summary>
		Result transactionResult;
		ClockConnection conn;
		/// <summary>
		/// Owners ordered by their last activity, most recent last; LastUser returns the last
		/// entry.
		/// </summary>
		List<object> history = new List<object>();
		/// <summary>
		/// Set stores the connection info here when a successful set changed the remote address.
		/// The SET case in the loop clears it first and reads it afterwards.
		/// </summary>
		ClockConnectionInfo addressChanged = null;
		Thread managerThread = null;
		AutoResetEvent transactionWaiting = new AutoResetEvent(false);
		/// <summary>
		/// Token passed to every device call. Cancel, CommsNotify and Disassociate cancel it, and
		/// the manager thread swaps in a new source before each transaction it takes off the queue.
		/// Because the field is replaced, code locks on the current instance.
		/// </summary>
		CancellationTokenSource cancelTransactions = new CancellationTokenSource();
		/// <summary>
		/// Milliseconds of inactivity allowed before the session times out; 0 turns the timeout
		/// off.
		/// </summary>
		int sessionTimeout;
		/// <summary>
		/// TickCount-style deadline for the session timeout, built with TimeAdvance.
		/// </summary>
		int ticksAtSessionTimeout;
		/// <summary>
		/// Tick deadline before which polling is skipped; 0 means no pause. TimeAdvance never
		/// returns 0, so a real deadline is never mistaken for 0.
		/// </summary>
		int pauseUntil;
		/// <summary>
		/// Last ipv4.current.address seen for each sub-device index, compared on every poll to
		/// detect a change.
		/// </summary>
		Dictionary<int, string> reportedAddresses = new Dictionary<int, string>();
		object shutdownLock = new object();
		ObjectMetadata metadata;
		/// <summary>
		/// How long each public call waits for its transaction, in milliseconds (300000 ms is five
		/// minutes).
		/// </summary>
		int opTimeout = 300000;
		string username;

		public bool DisableTimeout
		{
			get { return disableTimeout; }
			// Turning the timeout back on restarts the session deadline from now, so a long
			// disabled stretch does not expire the session at once.
			set { disableTimeout = value; if (!disableTimeout) RegisterActivity(null); }
		}

		// does not stop anything from happening, just prevents the sending of query commands
		public bool Paused
		{
			// True while any pause deadline is set; the manager thread resets pauseUntil to 0 once
			// that deadline has passed.
			get { return pauseUntil > 0; }
			set 
			{ 
				// Both branches set the deadline relative to now: true holds off polling for 60000
				// ms, false for 500 ms.
				pauseUntil = Environment.TickCount;
				if (value)
					pauseUntil = TimeAdvance(pauseUntil, 60000);
				else
					pauseUntil = TimeAdvance(pauseUntil, 500);
			}
		}

		bool disableTimeout = false;
		bool offlineRequested = false;
		bool online = false;
		bool timedOut = false;
		bool kickedOff = false;

		/// <summary>
		/// The manager thread starts here, so transactions can be queued as soon as the constructor
		/// returns.
		/// </summary>
		public Dispatcher(ClockConnection conn, ObjectMetadata metadata, string username)
		{
			sessionTimeout = 0;
			this.conn = conn;
			this.metadata = new ObjectMetadata(metadata);
			this.username = username;
			// start manager thread
			if (managerThread == null || managerThread.IsAlive == false)
			{
				managerThread = new Thread(ManagerThread);
				managerThread.Start();
			}
		}

		/// <summary>
		/// The finalizer runs the same teardown as an explicit Disassociate(null).
		/// </summary>
		~Dispatcher()
		{
			Disassociate(null);
		}

		public bool Online
		{
			get { return online; }
		}

		public ClockConnectionInfo ConnectionInfo
		{
			get { return conn.connectionInfo; }
		}

		public string Username
		{
			get { return username; }
		}

		/// <summary>
		/// Disassociates from any owner, kills server threads, and returns ownership of the connection to the caller
		/// </summary>
		/// <returns>the connection object which now belongs to caller</returns>
		public ClockConnection HijackConnection()
		{
			// Disassociate(null) does its shutdown on a background task that also closes conn.
			// That task may still be stopping the thread and closing this connection when the
			// method returns.
			Disassociate(null);
			return conn;
		}

		// Associate and Disassociate handle resource management, in addition to having
		// console semantics
		public void Associate(object owner)
		{
			// Ownership is kept as a set, so associating the same owner twice has no further
			// effect.
			if (users.Contains(owner) == false)
				users.Add(owner);
		}

		public ObjectMetadata Metadata
		{
			get { return metadata; }
		}

		/// <summary>
		/// Disassociate from server, removing any subscriptions and settings attached to the owner.
		/// Disassociating from null will kill the connection outright.
		/// </summary>
		/// <param name="owner"></param>
		public void Disassociate(object owner)
		{
			// First holds whether the owner is associated, then is reused for whether any owners
			// remain.
			bool count;
			int hindex;

			lock (users)
				count = users.Contains(owner);
			if (owner != null)
			{
				if (count)
				{
					// owner is legitimate?
					lock (users)
						users.Remove(owner);
					// Cleanup covers the owner's subscriptions, history entry, and handlers on
					// ConnectionLost, ConnectionMade and ConnectionTimeout. ConnectionChanged,
					// AddressChanged and NoMoreUsers are not touched.
					RemoveSubscriptions(owner);
					hindex = history.IndexOf(owner);
					if (hindex != -1)
						history.RemoveAt(hindex);
					if (ConnectionLost != null)
					{
						// Matches only delegates whose Target is the owner object itself, meaning
						// instance methods of that owner.
						var remove = ConnectionLost.GetInvocationList().Where(x => x.Target == owner).ToList();
						foreach (var d in remove)
							ConnectionLost = (EventHandler<ConnectionLostEventArgs>)Delegate.RemoveAll(ConnectionLost, d);
					}
					if (ConnectionMade != null)
					{
						var remove = ConnectionMade.GetInvocationList().Where(x => x.Target == owner).ToList();
						foreach (var d in remove)
							ConnectionMade = (EventHandler<ConnectionMadeEventArgs>)Delegate.RemoveAll(ConnectionMade, d);
					}
					if (ConnectionTimeout != null)
					{
						var remove = ConnectionTimeout.GetInvocationList().Where(x => x.Target == owner).ToList();
						foreach (var d in remove)
							ConnectionTimeout = (EventHandler<EventArgs>)Delegate.RemoveAll(ConnectionTimeout, d);
					}
				}
			}
			lock (users)
				count = users.Count > 0;
			// Shutdown runs when no owners remain or when null was passed. It happens on a task,
			// so the caller does not block on the Join and Close waits of up to 5000 ms each.
			if (count == false || owner == null)
			{
				Task.Factory.StartNew(() =>
					{
						lock (shutdownLock)
						{
							// Cancelling first makes any device call now running on the manager
							// thread return, so the thread can get back to the queue and see EXIT.
							lock (cancelTransactions)
								if (!cancelTransactions.IsCancellationRequested)
									cancelTransactions.Cancel();
							if (managerThread != null && managerThread.IsAlive == false)
								managerThread = null;
							if (managerThread != null)
							{
								// EXIT makes ManagerThread return. The reference is cleared only
								// if Join confirms the thread ended within 5000 ms.
								pendingTransactions.Enqueue(new Transaction());
								transactionWaiting.Set();
								if (managerThread.Join(5000))
									managerThread = null;
							}
							if (conn != null)
								conn.Close().Wait(5000);
							// NoMoreUsers fires only when a real owner was the last to leave, not
							// on a forced Disassociate(null). BeginInvoke runs the handler
							// asynchronously.
							if (owner != null)
								NoMoreUsers.BeginInvoke(this, new EventArgs(), null, null);
						}
					});
			}
		}

		/// <summary>
		/// Value identity of a subscription: owner, rate, and group name (stored in key). Two
		/// instances built from equal parts compare equal and hash alike, which lets HashSet and
		/// Dictionary lookups use freshly built keys.
		/// </summary>
		class SubKey : IEquatable<SubKey>
		{
			public object owner;
			public Subscription.Rate rate;
			public string key;

			public SubKey(object owner, Subscription.Rate rate, string key)
			{
				this.owner = owner;
				this.rate = rate;
				this.key = key;
			}

			public bool Equals(SubKey b2)
			{
				// Uses owner.Equals, so the owner must not be null.
				if (!owner.Equals(b2.owner)) return false;
				if (!rate.Equals(b2.rate)) return false;
				if (!key.Equals(b2.key)) return false;
				return true;
			}

			public override bool Equals(object obj)
			{
				if (obj is SubKey)
					return Equals(obj as SubKey);
				else
					return false;
			}

			public static bool operator == (SubKey a, SubKey b)
			{
				return a.Equals(b);
			}

			public static bool operator != (SubKey a, SubKey b)
			{
				return !a.Equals(b);
			}

			public override int GetHashCode()
			{
				// Joins the owner's hash, the rate's text and the key into one string and hashes
				// that. For example, owner hash 42, rate FAST and group "status" give
				// "42FASTstatus".
				return string.Format("{0}{1}{2}", owner.GetHashCode(), rate, key).GetHashCode();
			}
		}

		/// <summary>
		/// Adds a subscription attached to the specified owner.  Key strings are KAV keys
		/// which apply to that owner's data model.  Subscriptions will be removed when
		/// the manager disassociates the owner.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="keys"></param>
		public void AddSubscription(object owner, string group, Subscription.Rate rate, EventHandler<NotificationEventArgs> handler, params string[] keys)
		{
			// see if the owner/group pair already exists; in this case we need to add keys
			// only and atach the handler if not present
			lock (subscriptions)
			{
				// The group string fills SubKey's key field; the individual KAV keys are kept
				// inside the Subscription.
				SubKey k = new SubKey(owner, rate, group);
				if (subscriptions.ContainsKey(k))
				{
					foreach (string key in keys)
					{
						// An existing subscription only gains keys it lacks, and a handler is
						// attached only if it is not already in the invocation list.
						if (!subscriptions[k].keys.Contains(key))
							subscriptions[k].keys.Add(key);
					}
					if (handler != null)
					{
						if (subscriptions[k].handler == null || subscriptions[k].handler.GetInvocationList().Contains(handler) == false)
							subscriptions[k].handler += handler;
					}
				}
				else
				{
					// A new subscription starts inactive; nothing is polled until EnablePollGroup
					// adds the same owner, rate and group.
					Subscription s = new Subscription();
					s.keys = new List<string>(keys);
					s.rate = rate;
					s.handler += handler;
					subscriptions.Add(k, s);
				}
			}
		}

		/// <summary>
		/// Removes all subscriptions associated with the specified owner
		/// </summary>
		/// <param name="owner"></param>
		public void RemoveSubscriptions(object owner)
		{
			List<SubKey> l;

			lock (activeSubscriptionGroups)
			{
				// Active groups and subscriptions are each cleared under their own lock, matching
				// the lock order QueryClock uses.
				activeSubscriptionGroups.RemoveWhere(x => x.owner.Equals(owner));
			}
			lock (subscriptions)
			{
				l = subscriptions.Keys.Where(x => x.owner.Equals(owner)).ToList();
				foreach (SubKey k in l)
				{
					subscriptions.Remove(k);
				}
			}
		}

		/// <summary>
		/// Activates a polling group for a given owner.
		/// </summary>
		/// <param name="group"></param>
		public void EnablePollGroup(object owner, string group)
		{
			// Marks the group active at all three rates, so whichever rate the group was
			// subscribed with gets polled. Keys with no matching subscription are harmless,
			// because QueryClock walks the subscriptions, not this set.
			List<SubKey> l = new List<SubKey>();
			lock (activeSubscriptionGroups)
			{
				l.Add(new SubKey(owner, Subscription.Rate.SLOW, group));
				l.Add(new SubKey(owner, Subscription.Rate.FAST, group));
				l.Add(new SubKey(owner, Subscription.Rate.STATIC, group));
				foreach (SubKey k in l)
				{
					if (!activeSubscriptionGroups.Contains(k))
						activeSubscriptionGroups.Add(k);
				}
			}
		}

		/// <summary>
		/// Removes the same three rate keys that EnablePollGroup adds.
		/// </summary>
		public void DisablePollGroup(object owner, string group)
		{
			// remove all subkeys associated with this owner/group
			List<SubKey> l = new List<SubKey>();
			lock (activeSubscriptionGroups)
			{
				l.Add(new SubKey(owner, Subscription.Rate.SLOW, group));
				l.Add(new SubKey(owner, Subscription.Rate.FAST, group));
				l.Add(new SubKey(owner, Subscription.Rate.STATIC, group));
				foreach (SubKey k in l)
				{
					if (activeSubscriptionGroups.Contains(k))
						activeSubscriptionGroups.Remove(k);
				}
			}
		}

		/// <summary>
		/// Returns the owner that most recently called RegisterActivity with itself as setter, or
		/// null if there is none.
		/// </summary>
		public object LastUser()
		{
			if (history.Count > 0)
				return history.Last();
			return null;
		}

		/// <summary>
		/// Moves the session deadline to now plus sessionTimeout and clears the pending-timeout
		/// warning. A non-null setter moves to the end of history.
		/// </summary>
		public void RegisterActivity(object setter)
		{
			timedOut = false;
			if (sessionTimeout != 0)
			{
				ticksAtSessionTimeout = TimeAdvance(Environment.TickCount, sessionTimeout);
			}
			else
				ticksAtSessionTimeout = 0;
			if (setter != null)
			{
				int hindex = history.IndexOf(setter);
				if (hindex != -1)
					history.RemoveAt(hindex);
				history.Add(setter);
			}
		}

		/// <summary>
		/// A timeout of 0 turns the session timeout off; either way the activity clock restarts.
		/// </summary>
		public void SetTimeout(object setter, int timeout)
		{
			sessionTimeout = timeout;
			RegisterActivity(setter);
		}

		/// <summary>
		/// Same pattern as every queued call: a thread-pool task queues the transaction, wakes the
		/// manager and blocks up to opTimeout. On TIMEOUT the transaction stays queued and may
		/// still run later.
		/// </summary>
		public Task<Result> ProxySet(ProxyData proxy, KavSet values)
		{
			return Task.Factory.StartNew(() =>
			{
				Transaction tact = new ProxyTransaction(proxy, values);
				pendingTransactions.Enqueue(tact);
				transactionWaiting.Set();
				if (tact.ev.WaitOne(opTimeout))
					return tact.result;
				else
					return Result.TIMEOUT;
			});
		}

		/// <summary>
		/// The result comes only from the manager thread's Set handler; values are not written
		/// back.
		/// </summary>
		public Task<Result> Set(KavSet values)
		{
			return Task.Factory.StartNew(() =>
				{
					Transaction tact = new Transaction(Transaction.Type.SET, values);
					pendingTransactions.Enqueue(tact);
					transactionWaiting.Set();
					if (tact.ev.WaitOne(opTimeout))
						return tact.result;
					else
						return Result.TIMEOUT;
				});
		}

		/// <summary>
		/// Packs the credentials into KAV keys, which Login(Transaction) unpacks on the manager
		/// thread.
		/// </summary>
		public Task<Result> Login(bool relogin, string username, string authPass, string privPass)
		{
			return Task.Factory.StartNew(() =>
				{
					var args = new KavSet();
					args.Set("login.relogin", relogin);
					args.Set("user.own.name", username);
					args.Set("login.password.authentication", authPass);
					args.Set("login.password.privacy", privPass);
					Transaction tact = new Transaction(Transaction.Type.LOGIN, args);
					pendingTransactions.Enqueue(tact);
					transactionWaiting.Set();
					if (tact.ev.WaitOne(opTimeout))
						return tact.result;
					else
						return Result.TIMEOUT;
				});
		}

		/// <summary>
		/// When the manager finishes, the values it read are merged back into the caller's own set.
		/// </summary>
		public Task<Result> Get(KavSet values)
		{
			return Task.Factory.StartNew(() =>
				{
					Transaction tact = new Transaction(Transaction.Type.GET, values);
					pendingTransactions.Enqueue(tact);
					transactionWaiting.Set();
					if (tact.ev.WaitOne(opTimeout))
					{
						if (tact.outputArgs != null)
							values.Set(tact.outputArgs);
						return tact.result;
					}
					else
						return Result.TIMEOUT;
				});
		}

		public Task<Result> UpdatePermissions()
		{
			return Task.Factory.StartNew(() =>
				{
					Transaction tact = new Transaction(Transaction.Type.PERMISSIONS, null);
					pendingTransactions.Enqueue(tact);
					transactionWaiting.Set();
					if (tact.ev.WaitOne(opTimeout))
					{
						return tact.result;
					}
					else
						return Result.TIMEOUT;
				});
		}

		/// <summary>
		/// Unlike the other calls, this one blocks the calling thread directly for up to opTimeout.
		/// It writes into values only on SUCCESS.
		/// </summary>
		public bool UpdateSessionObjects(KavSet values)
		{
			Transaction tact = new Transaction(Transaction.Type.SESSION, null);
			pendingTransactions.Enqueue(tact);
			transactionWaiting.Set();
			if (tact.ev.WaitOne(opTimeout))
			{
				if (tact.result == Result.SUCCESS)
				{
					values.Set(tact.outputArgs, true);
					return true;
				}
			}
			return false;
		}

		public bool CheckPassword(bool priv, string password)
		{
			// Goes straight to the connection, bypassing the transaction queue.
			return conn.CheckPassword(priv, password);
		}

		/// <summary>
		/// Sets the logged-in user's own new passwords, as a log-in answered PASSWORD_CHANGE asks.
		/// </summary>
		public Task<Result> ChangePassword(string authPass, string privPass)
		{
			// Also bypasses the queue and returns the connection's own task.
			return conn.ChangePassword(authPass, privPass);
		}

		/// <summary>
		/// The manager fills outputArgs with every value, and these are merged into the caller's
		/// set.
		/// </summary>
		public Task<Result> GetAll(KavSet values)
		{
			return Task.Factory.StartNew(() =>
				{
					Transaction tact = new Transaction(Transaction.Type.GET_ALL, null);
					pendingTransactions.Enqueue(tact);
					transactionWaiting.Set();
					if (tact.ev.WaitOne(opTimeout))
					{
						if (tact.outputArgs != null)
							values.Set(tact.outputArgs);
						return tact.result;
					}
					else
						return Result.TIMEOUT;
				});
		}

		public void Cancel()
		{
			// Affects only the device call now running; the manager thread replaces the token
			// before the next transaction it takes off the queue.
			lock (cancelTransactions)
				cancelTransactions.Cancel();
		}

		/// <summary>
		/// Collects the keys of every active subscription at the given rate (a rate equal to 0
		/// matches all), reads them in one Get, then calls the combined handlers once. It returns
		/// false only on a failed read or a required password change. A closed connection or a
		/// cancelled read returns true, so polling does not report a lost connection.
		/// </summary>
		bool QueryClock(Subscription.Rate rate)
		{
			KavSet keys = new KavSet();
			EventHandler<NotificationEventArgs> ret = null;

			lock (subscriptions)
			{
				foreach (KeyValuePair<SubKey, Subscription> sub in subscriptions)
				{
					bool act;
					lock (activeSubscriptionGroups)
						act = activeSubscriptionGroups.Contains(sub.Key);
					if (act == true)
					{
						// polling if listed at the rate
						if (rate == 0 || sub.Value.rate == rate)
						{
							// unique handlers only first
							if (ret == null || ret.GetInvocationList().Contains(sub.Value.handler) == false)
								ret += sub.Value.handler;
							foreach (string k in sub.Value.keys)
								keys.Set(k, null);
						}
					}
				}
			}
			if (ret != null || keys.Keys.Count() > 0)
			{
				if (keys.Keys.Count() > 0)
				{
					// Skips the poll while the connection is closed and reports success, so a
					// closed link is not reported from here.
					if (conn.IsOpen == false)
						return true;
					// TNC polls always ask for this flag as well, so a forced password change is
					// noticed within one poll.
					if (conn is ClockConnectionTNC)
						keys.Set("user.own.must_change_password", null);
					try
					{
						// .Result blocks the manager thread until the read ends; any exception
						// from the task is caught below and counts as failure.
						if ((transactionResult = conn.Get(keys, cancelTransactions.Token).Result) != Result.SUCCESS)
						{
							if (transactionResult == Result.CANCELLED)
								return true;
							ObmeLix.Logger.debug.dprint("QueryClock(): get returned {0}", transactionResult.ToString());
							return false;
						}
					}
					catch (Exception e)
					{
						ObmeLix.Logger.debug.dprint("QueryClock(): exception {0}", e.ToString());
						return false;
					}
				}

				KavElement el;
				// When the device demands a password change, PASSWORD_CHANGE is recorded and false
				// is returned. The caller then closes the connection and reports
				// AUTO_REQUEST_FAILED.
				if (keys.TryGetValue("user.own.must_change_password", out el))
				{
					if (el.Bool)
					{
						transactionResult = Result.PASSWORD_CHANGE;
						return false;
					}
				}
				foreach (KeyValuePair<string, KavElement> kvp in keys)
				{
					ObjectName key = new ObjectName(kvp.Key);

					// The event fires only when an earlier value exists for that sub-device index
					// and differs. For example, first "A" is just recorded; a later "B" raises
					// AddressChanged("A", "B").
					if (key.NameOnly == "ipv4.current.address")
					{
						if (reportedAddresses.ContainsKey(key.SubDeviceIndex) && reportedAddresses[key.SubDeviceIndex] != kvp.Value.String)
						{
							if (AddressChanged != null)
								AddressChanged(this, new AddressChangedEventArgs(reportedAddresses[key.SubDeviceIndex], kvp.Value.String));
						}
						reportedAddresses[key.SubDeviceIndex] = kvp.Value.String;
					}
					else if (key.Full == "system.status")
					{
						// Keeps the connection info's status text current with each poll.
						conn.connectionInfo.Status = kvp.Value.String;
					}
				}

				// send notification event
				if (ret != null)
					ret(this, new NotificationEventArgs(keys));
			}
			return true;
		}

		/// <summary>
		/// Handles SET and proxy transactions. It returns false only for results the loop treats as
		/// a comms failure; SUCCESS and CANCELLED return true.
		/// </summary>
		bool Set(Transaction tact)
		{
			List<KeyValuePair<string, KavElement>> sargs = null;

			if (conn.IsOpen == false)
			{
				conn.ReOpen(true, cancelTransactions.Token).Wait();
			}
			if (conn is ClockConnectionTNC)
				sargs = metadata.SortKAVSet(tact.inputArgs, !(tact is ProxyTransaction));
			else
				sargs = tact.inputArgs.ToList();

			// switch to bundled transaction if so requested
			List<byte[]> bundle = null;
			if (tact is ProxyTransaction && conn is ClockConnectionTNC)
			{
				ProxyData pd = (tact as ProxyTransaction).proxy;
				// If ProxyData cannot pack the values, the set fails with AUTH_FAILURE without
				// contacting the device.
				if ((bundle = pd.pack(tact.inputArgs, true)) == null)
				{
					tact.result = Result.AUTH_FAILURE;
					tact.ev.Set();
					return false;
				}
			}
			else
			{
				// On TNC the login banner is written as the file "user", in the form "<character
				// count>,<text>", instead of being sent as a value.
				if (conn is ClockConnectionTNC && tact.inputArgs.ContainsKey("system.login_banner"))
				{
					string s = tact.inputArgs["system.login_banner"].String;
					int i;
					// size limit on login banner
					for (i = s.Length; Encoding.UTF8.GetByteCount(s.Substring(0, i)) > 32762; i--)
						;

					// The count prefix is a number of characters, not bytes; GetLoginBanner reads
					// it back. For example, "Hello" is stored as "5,Hello".
					byte[] b = Encoding.UTF8.GetBytes(string.Format("{0},{1}", i, s.Substring(0, i)));
					try
					{
						tact.result = transactionResult = conn.PutFile("user", b, null, cancelTransactions.Token).Result;
					}
					catch (Exception)
					{
						tact.result = transactionResult = Result.PROTOCOL_ERROR;
					}
					// A failed banner write ends the transaction. Only CANCELLED returns true;
					// anything else counts as a comms failure.
					if (tact.result != Result.SUCCESS)
					{
						tact.ev.Set();
						return (tact.result == Result.CANCELLED);
					}
				}
				// On RCM, source.test.time is sent with send_set_time after the offset is taken
				// away. The offset comes from the connection's status when present, otherwise the
				// default below.
				if (conn is ClockConnectionRCM && tact.inputArgs.ContainsKey("source.test.time"))
				{
					// fix the time for UTC
					Int64 time = tact.inputArgs["source.test.time"].Int64;
					// SUBTRACT local offset
					ClockConnectionRCM conn_rcm = conn as ClockConnectionRCM;
					// see if we have a local offset set.. if not, use nominal
					int local_offset = 36;
					if (conn_rcm.Status != null && conn_rcm.Status.ContainsKey("time.utc.offset"))
					{
						local_offset = conn_rcm.Status["time.utc.offset"].Int32;
					}
					time -= local_offset;
					// fit into UNIX epoch
					DateTime epoch = (new DateTime(1970, 1, 1) + new TimeSpan(time * TimeSpan.TicksPerSecond));
					if (conn_rcm.send_set_time(epoch) == false)
					{
						tact.result = transactionResult = Result.PROTOCOL_ERROR;
						tact.ev.Set();
						return true;
					}
					// remove in local arglist
					int i;
					// Removes the first time.utc.offset entry from the list to be sent, if there
					// is one.
					for (i = 0; i < sargs.Count; i++)
					{
						if (sargs[i].Key == "time.utc.offset")
						{
							break;
						}
					}
					if (i < sargs.Count)
						sargs.RemoveAt(i);
				}
			}


			// When nothing is left to send and there is no bundle, the set succeeds without a
			// device call.
			if (sargs.Count == 0)
			{
				if (bundle == null || bundle.Count == 0)
				{
					tact.result = transactionResult = Result.SUCCESS;
					tact.ev.Set();
					return true;
				}
			}

			// Captured before the set so a change of remote address can be detected afterwards.
			string addr = conn.connectionInfo.RemoteAddress;

			try
			{
				// switch to bundle if requested
				if (bundle != null)
				{
					tact.result = transactionResult = (conn as ClockConnectionTNC).ProxySet(bundle, sargs, cancelTransactions.Token).Result;
				}
				else
				{
					// break into argument lists depending on the connection
					// parse out user authentication stuff
					List<List<KeyValuePair<string, KavElement>>> argv = new List<List<KeyValuePair<string, KavElement>>>();
					argv.Add(sargs);
					// If any user.auth_protocol. key is present, everything from the first
					// user.admin. key to the end moves to a second list, which is sent after the
					// first. For example, [a, user.auth_protocol.x, user.admin.y, b] becomes [a,
					// user.auth_protocol.x] then [user.admin.y, b].
					int i = sargs.FindLastIndex(x => x.Key.StartsWith("user.auth_protocol."));
					if (i != -1)
					{
						i = sargs.FindIndex(x => x.Key.StartsWith("user.admin."));
						if (i >= 0)
						{
							argv.Add(sargs.GetRange(i, sargs.Count - i));
							sargs.RemoveRange(i, sargs.Count - i);
						}
					}

					foreach (List<KeyValuePair<string, KavElement>> args in argv)
					{
						// Lists are sent in order, stopping at the first one that does not
						// succeed.
						if ((transactionResult = conn.Set(args, cancelTransactions.Token).Result) != Result.SUCCESS)
							break;
					}
					tact.result = transactionResult;
					if (transactionResult == Result.SUCCESS)
					{
						// A successful system.restart sets offlineRequested, which is reported
						// with the next ConnectionLost.
						if (sargs.Count(x => x.Key == "system.restart") > 0)
							offlineRequested = true;
						// check address change?
						if (addr != conn.connectionInfo.RemoteAddress)
							addressChanged = conn.connectionInfo;
					}
				}
			}
			catch (Exception)
			{
				transactionResult = tact.result = Result.PROTOCOL_ERROR;
			}
			tact.ev.Set();
			// CANCELLED counts as success for connection health, so a cancelled set does not close
			// the connection.
			switch (transactionResult)
			{
				case Result.SUCCESS:
					return true;
				case Result.CANCELLED:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Fills outputArgs with the login banner and removes the banner key from inputArgs. On TNC
		/// the banner is read from the file "user"; a whitespace-only banner becomes null. Other
		/// connection types get null with access None.
		/// </summary>
		bool GetLoginBanner(Transaction tact)
		{
			tact.outputArgs = new KavSet();
			if (conn is ClockConnectionTNC)
			{
				Tuple<Result, byte[]> res;
				try
				{
					res = conn.GetFile("user", null, cancelTransactions.Token).Result;
				}
				catch (Exception)
				{
					res = new Tuple<Result, byte[]>(Result.PROTOCOL_ERROR, null);
				}
				if (res.Item1 != Result.SUCCESS)
				{
					tact.result = transactionResult = res.Item1;
					tact.ev.Set();
					return false;
				}
				int i = res.Item2.Length;
				// Bytes of value 255 at the end of the file are dropped before decoding.
				while (i > 0 && res.Item2[i - 1] == 255)
					i--;
				string s = null;
				try
				{
					s = new string(Encoding.UTF8.GetChars(res.Item2, 0, i));
				}
				catch (Exception)
				{
				}
				// see if we're getting a count tag at the beginning
				if (s != null)
				{
					int cPos = s.IndexOf(',');
					if (cPos > 0)
					{
						try
						{
							// The count is capped to what actually follows the comma. For example,
							// "5,Hi" gives n = 2 and the text "Hi". A prefix that is not a number
							// leaves the whole string unchanged.
							int n = Convert.ToInt32(s.Substring(0, cPos));
							if (n > s.Length - (cPos + 1))
								n = s.Length - (cPos + 1);
							s = s.Substring(cPos + 1, n);
						}
						catch (FormatException)
						{
						}
					}
				}
				if (s.TrimEnd().Length == 0)
					tact.outputArgs.Set("system.login_banner", null);
				else
					tact.outputArgs.Set("system.login_banner", s);
				// The banner's access is taken from the metadata access of file.size.user.
				tact.outputArgs.SetAccess("system.login_banner", metadata.GetAccess("file.size.user"), 131073u);
			}
			else
			{
				tact.outputArgs.Set("system.login_banner", null);
				tact.outputArgs.SetAccess("system.login_banner", KavElement.AccessType.None, 131073u);
			}

			// remove from actual argument list
			tact.inputArgs.Remove("system.login_banner");
			return true;
		}

		/// <summary>
		/// A null inputArgs means a metadata refresh rather than a read. A failed reopen ends the
		/// transaction but returns true, so it is not counted as a comms failure.
		/// </summary>
		bool Get(Transaction tact)
		{
			if (conn.IsOpen == false)
			{
				if ((transactionResult = conn.ReOpen(true, cancelTransactions.Token).Result) != Result.SUCCESS)
				{
					tact.result = transactionResult;
					tact.ev.Set();
					return true;
				}
			}
			if (tact.inputArgs == null)		// refresh metadata
			{
				try
				{
					tact.result = transactionResult = conn.RefreshMetadata(cancelTransactions.Token).Result;
				}
				catch (Exception)
				{
					tact.result = Result.PROTOCOL_ERROR;
				}
				tact.ev.Set();
				// Access data is reset after every refresh attempt, whether or not it succeeded.
				metadata.ResetAccess();
				return true;
			}

			// The login banner is read as a file, not as a value. GetLoginBanner removes it from
			// inputArgs, and a banner-only request then succeeds with no device Get. A failed read
			// ends the request with its result, and only a cancel is not a comms failure.
			if (tact.inputArgs.ContainsKey("system.login_banner"))
			{
				if (!GetLoginBanner(tact))
					return tact.result == Result.CANCELLED;
			}
			if (tact.inputArgs.Count == 0)
			{
				tact.result = transactionResult = Result.SUCCESS;
				tact.ev.Set();
			}
			else
			{
				try
				{
					tact.result = transactionResult = conn.Get(tact.inputArgs, cancelTransactions.Token).Result;
				}
				catch (Exception)
				{
					tact.result = Result.PROTOCOL_ERROR;
					tact.ev.Set();
					return false;
				}
			}
			if (tact.outputArgs == null)
				tact.outputArgs = new KavSet();
			// The connection's Get fills inputArgs in place; those values are merged over
			// outputArgs, which may already hold the banner.
			tact.outputArgs.Set(tact.inputArgs);
			tact.ev.Set();
			switch (transactionResult)
			{
				case Result.SUCCESS:
					return true;
				case Result.CANCELLED:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Unpacks the keys that the public Login set, reopens the connection if needed, and logs
		/// in or re-logs in.
		/// </summary>
		bool Login(Transaction tact)
		{
			bool relogin = false;
			string username = null;
			string auth = null;
			string priv = null;

			foreach (KeyValuePair<string, KavElement> kvp in tact.inputArgs)
			{
				switch (kvp.Key)
				{
					case "login.relogin":
						relogin = kvp.Value.Bool;
						break;
					case "user.own.name":
						username = kvp.Value.String;
						break;
					case "login.password.authentication":
						// A password that is present but not set is passed as null.
						auth = kvp.Value.IsSet() ? kvp.Value.String : null;
						break;
					case "login.password.privacy":
						priv = kvp.Value.IsSet() ? kvp.Value.String : null;
						break;
				}
			}

			if (conn.IsOpen == false)
			{
				conn.ReOpen(false, cancelTransactions.Token).Wait();
			}
			try
			{
				if (relogin)
				{
					// A relogin needs a TNC connection; the cast result is used directly.
					tact.result = transactionResult = (conn as ClockConnectionTNC).ReLogin(cancelTransactions.Token);
				}
				else
				{
					tact.result = transactionResult = conn.Login(username, auth, priv, cancelTransactions.Token).Result;
				}
			}
			catch (Exception)
			{
				tact.result = Result.PROTOCOL_ERROR;
				tact.ev.Set();
				return false;
			}
			if (transactionResult == Result.SUCCESS)
			{
				// Success sets online, which turns on polling and session-timeout checks in the
				// manager loop, and refreshes metadata from the connection.
				online = true;
				this.username = username;
				metadata.UpdateFromConnection(conn);
			}
			tact.ev.Set();
			if (transactionResult != Result.SUCCESS && transactionResult != Result.CANCELLED)
				return false;
			return true;
		}

		/// <summary>
		/// Only TNC connections refresh permissions; any other type succeeds at once.
		/// </summary>
		bool UpdatePermissions(Transaction tact)
		{
			if (conn.IsOpen == false)
			{
				conn.ReOpen(true, cancelTransactions.Token).Wait();
			}
			ClockConnectionTNC tnc = conn as ClockConnectionTNC;
			if (tnc == null)
			{
				tact.result = transactionResult = Result.SUCCESS;
				tact.ev.Set();
				return true;
			}
			try
			{
				tact.result = transactionResult = tnc.RefreshPermissions(cancelTransactions.Token).Result;
				if (transactionResult == Result.SUCCESS)
					metadata.UpdateFromConnection(conn);
			}
			catch (Exception)
			{
				tact.result = transactionResult = Result.PROTOCOL_ERROR;
			}
			tact.ev.Set();
			switch (transactionResult)
			{
				case Result.SUCCESS:
					return true;
				case Result.CANCELLED:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Reads every value into a fresh outputArgs; CANCELLED is treated like SUCCESS for
		/// connection health.
		/// </summary>
		bool GetAll(Transaction tact)
		{
			if (conn.IsOpen == false)
			{
				conn.ReOpen(true, cancelTransactions.Token).Wait();
			}
			tact.outputArgs = new KavSet();
			try
			{
				tact.result = transactionResult = conn.GetAll(tact.outputArgs, cancelTransactions.Token).Result;
				tact.ev.Set();
			}
			catch (Exception)
			{
				tact.result = Result.PROTOCOL_ERROR;
				tact.ev.Set();
				return false;
			}
			switch (transactionResult)
			{
				case Result.SUCCESS:
					return true;
				case Result.CANCELLED:
					return true;
				default:
					return false;
			}
		}

		// calculate time (remaining) to timeout; returns 0 or less if greater than current time
		int TimeTill(int ticksNow, int ticksThen)
		{
			// TickCount wraps from int.MaxValue to int.MinValue, and a very negative difference is
			// corrected by adding 2^31. For example, now = 2147483000 and then = 352 give
			// -2147482648, which is corrected to 1000.
			int tillThen = ticksThen - ticksNow;
			if (tillThen < -1073741823)
				tillThen -= int.MinValue;
			return tillThen;
		}

		// adjust timeout; returns new ticks value
		int TimeAdvance(int ticksNow, int amount)
		{
			// Deadlines that overflow wrap into the non-negative range. For example, 2147483000 +
			// 1000 wraps to -2147483296, which becomes 352. Zero is bumped to 1 because 0 means
			// "no deadline" for pauseUntil.
			int then = ticksNow + amount;
			if (then < 0)
				then -= int.MinValue;
			if (then == 0)
				then++;
			return then;
		}

		void CommsNotify(object sender, NotificationEventArgs args)
		{
			// A special.notification value marks the session as kicked off and cancels the current
			// device call. The manager loop then reports KICKED_OFF.
			if (args.values.ContainsKey("special.notification"))
			{
				kickedOff = true;
				lock (cancelTransactions)
					cancelTransactions.Cancel();
			}
		}

		void NotifyError(ConnectionLostEventArgs.Reason reason)
		{
			// Only the first failure while online is reported; clearing online stops polling and
			// timeout checks until the next successful login.
			if (!online)
				return;
			online = false;
			if (ConnectionLost != null)
				Task.Factory.StartNew(() =>
				{
					// The offlineRequested flag is reported with the event and then cleared, so a
					// restart is flagged only once.
					Thread.Sleep(10);		// IMPORTANT! Allow thread to relinquish control for other tasks, otherwise switch hopping occurs and another connection is formed with dispatcher destroyed, thus sequential crashes
					Logger.debug.dprint("NotifyError({0})", reason.ToString());
					ConnectionLost(this, new ConnectionLostEventArgs(conn.connectionInfo, reason, offlineRequested));
					offlineRequested = false;
				});
		}

		/// <summary>
		/// Single consumer of the transaction queue and owner of every device call. It loops while
		/// conn is non-null and returns only when it takes an EXIT transaction off the queue.
		/// </summary>
		void ManagerThread()
		{
			// set up timeouts
			int currTime = Environment.TickCount;
			int queryFast = TimeAdvance(currTime, 100);
			int querySlow = TimeAdvance(currTime, 100);	// IMPORTANT!: Don't get comms crashing on first open, so delay by 100 ms
			ticksAtSessionTimeout = TimeAdvance(currTime, sessionTimeout);
			timedOut = false;

			kickedOff = false;

			cancelTransactions = new CancellationTokenSource();

			// register for comms notifications so we can see dropouts
			if (conn != null)
			{
				// Removing the handler before adding it keeps CommsNotify registered only once if
				// the thread is started again.
				conn.notify -= CommsNotify;
				conn.notify += CommsNotify;
			}

			while (conn != null)
			{
				currTime = Environment.TickCount;

				// The wait is shortened to the nearest poll or session deadline while online, and
				// to 0 when a transaction is already queued.
				int timeout = 1000;	// maximum 1 second

				// find next timeout 
				if (online)
				{
					if (TimeTill(currTime, queryFast) < timeout)
						timeout = TimeTill(currTime, queryFast);
					if (TimeTill(currTime, querySlow) < timeout)
						timeout = TimeTill(currTime, querySlow);
					if (sessionTimeout != 0 && TimeTill(currTime, ticksAtSessionTimeout) < timeout)
						timeout = TimeTill(currTime, ticksAtSessionTimeout);
				}
				Transaction next;
				if (pendingTransactions.TryPeek(out next))
					timeout = 0;

				if (kickedOff)
				{
					NotifyError(ConnectionLostEventArgs.Reason.KICKED_OFF);
					kickedOff = false;
					// hold off notifications by killing connection
					conn.Close();
					// After closing, online is false, so later passes only wait for transactions.
					continue;
				}

				// A negative timeout means a deadline is overdue, so the wait is skipped.
				if (timeout >= 0)
					transactionWaiting.WaitOne(timeout);

				// process transactions
				Transaction tact;
				if (pendingTransactions.TryDequeue(out tact))
				{
					// reset cancel
					lock (cancelTransactions)
						cancelTransactions = new CancellationTokenSource();
					bool success = true;
					switch (tact.type)
					{
						case Transaction.Type.EXIT:
							// EXIT's event is never set; nothing waits on it.
							return;			// killed by destructor

						case Transaction.Type.GET:
							success = Get(tact);
							break;

						case Transaction.Type.GET_ALL:
							success = GetAll(tact);
							break;

						case Transaction.Type.LOGIN:
							// A failed login leaves success true, so it never triggers the close
							// below. Success restarts the session clock and raises ConnectionMade
							// on a task after a 10 ms sleep.
							if (Login(tact))
							{
								timedOut = false;
								kickedOff = false;
								ticksAtSessionTimeout = TimeAdvance(currTime, sessionTimeout);
								if (ConnectionMade != null)
									Task.Factory.StartNew(() =>
										{
											Thread.Sleep(10);
											ConnectionMade(this, new ConnectionMadeEventArgs(ConnectionInfo));
										});
							}
							break;

						case Transaction.Type.SET:
							// Cleared first so an address change from an earlier set is not
							// reported again.
							addressChanged = null;
							success = Set(tact);
							if (addressChanged != null && ConnectionChanged != null)
							{
								ConnectionChanged(this, new ConnectionMadeEventArgs(addressChanged));
							}
							break;

						case Transaction.Type.PERMISSIONS:
							success = UpdatePermissions(tact);
							break;

						case Transaction.Type.SESSION:
							// Session objects are read inline and always reported as SUCCESS.
							tact.outputArgs = new KavSet();
							conn.UpdateSessionObjects(tact.outputArgs);
							tact.result = Result.SUCCESS;
							tact.ev.Set();
							break;
					}
					// Failures close the connection only while online; an offline failure just
					// returns its result to the caller.
					if (online)
					{
						if (success == false)
						{
							conn.Close().Wait(5000);
							NotifyError(ConnectionLostEventArgs.Reason.NO_RESULT);
							continue;
						}

					}
				}

				currTime = Environment.TickCount;

				// do timeout checking once again
				if (online)
				{
					// timeout?
					if (sessionTimeout != 0 && disableTimeout == false && TimeTill(currTime, ticksAtSessionTimeout) < 0)
					{
						// force a logout; another logout will likely be detected instead of a timeout
						if (timedOut)
						{
							conn.Close().Wait(5000);
							NotifyError(ConnectionLostEventArgs.Reason.TIMEOUT);
							continue;
						}
						else
						{
							if (ConnectionTimeout != null)
								ConnectionTimeout(this, new EventArgs());
							timedOut = true;
							ticksAtSessionTimeout = TimeAdvance(Environment.TickCount, 15000); // 15 seconds
						}
					}
					// querying queries
					if (pauseUntil == 0 || TimeTill(currTime, pauseUntil) < 0)
					{
						pauseUntil = 0;
						// Fast ticks every 1000 ms and slow every 4000 ms. When both are due in
						// the same pass, one query is sent at Rate.STATIC and both deadlines
						// advance. Otherwise the slow or the fast group is queried alone.
						if (TimeTill(currTime, queryFast) < 0 && TimeTill(currTime, querySlow) < 0)
						{
							// Deadlines move forward from their previous value, not from now, so
							// the cadence does not drift. A deadline that fell far behind moves by
							// one step only and fires again on the next pass.
							querySlow = TimeAdvance(querySlow, 4000);
							queryFast = TimeAdvance(queryFast, 1000);
							if (QueryClock(Subscription.Rate.STATIC) == false)
							{
								// comms lost! Close connection if not already closed, then alert anyone listening
								conn.Close().Wait(5000);
								NotifyError(ConnectionLostEventArgs.Reason.AUTO_REQUEST_FAILED);
							}
						}
						else
							if (TimeTill(currTime, querySlow) < 0)
							{
								querySlow = TimeAdvance(querySlow, 4000);
								if (QueryClock(Subscription.Rate.SLOW) == false)
								{
									// comms lost! Close connection if not already closed, then alert anyone listening
									conn.Close().Wait(5000);
									NotifyError(ConnectionLostEventArgs.Reason.AUTO_REQUEST_FAILED);
								}
							}
							else
								if (TimeTill(currTime, queryFast) < 0)
								{
									queryFast = TimeAdvance(queryFast, 1000);
									if (QueryClock(Subscription.Rate.FAST) == false)
									{
										// comms lost! Close connection if not already closed, then alert anyone listening
										conn.Close().Wait(5000);
										NotifyError(ConnectionLostEventArgs.Reason.AUTO_REQUEST_FAILED);
									}
								}
					}
				}
			}
		}
	}
}
