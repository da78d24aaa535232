/*
 * A base connection to a clock whose members are all virtual and which does no I/O itself. Each
 * asynchronous operation returns an already completed task that holds Result.UNIMPLEMENTED, and
 * Open, Watch and Unwatch return that value directly. IsOpen is false, the login status is
 * offline, CheckPassword accepts any password and HasAccess refuses everything. A derived class
 * can override only the operations it supports, so callers get UNIMPLEMENTED as an ordinary result
 * instead of an exception. Debug output goes through a public delegate field that the caller
 * assigns.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using System.Windows.Threading;
using System.Windows.Forms;
using KAV;

namespace Comms
{
	using PairList = List<KeyValuePair<string, KavElement>>;

	internal class ClockConnection
	{
		/// <summary>
		/// A plain delegate field rather than an event, so any holder can replace or invoke it;
		/// both OnDebug overloads read it.
		/// </summary>
		public EventHandler<CommsDebugEventArgs> Debug;
		public ClockConnectionInfo connectionInfo;
		public EventHandler<NotificationEventArgs> notify;

		/// <summary>
		/// Builds the event arguments from the level and message and invokes the handler
		/// synchronously on the caller's thread.
		/// </summary>
		public virtual void OnDebug(CommsDebugLevel level, string msg)
		{
			// With no handler assigned the message is dropped, and no arguments object is
			// allocated.
			if (Debug != null)
			{
				var arg = new CommsDebugEventArgs ();
				arg.Level = level;
				arg.Msg = msg;
				Debug.Invoke (this, arg);
			}
		}
		public bool BroadcastOK { get; set; }

		/// <summary>
		/// Forwards ready-made arguments unchanged, with the same rule of doing nothing when no
		/// handler is assigned.
		/// </summary>
		public virtual void OnDebug (CommsDebugEventArgs args)
		{
			if (Debug != null) {
				Debug (this, args);
			}
		}

		public virtual void Cancel()
		{
		}

		public virtual void UpdateSessionObjects(KavSet values)
		{
		}

		public virtual void UpdateObjectMetadata(ObjectMetadata metadata)
		{
		}

		/// <summary>
		/// The token is never observed; the task is already complete when returned, so awaiting it
		/// finishes at once.
		/// </summary>
		public virtual Task<Result> Login(string userName, string passwordAuth, string passwordPriv,
			CancellationToken ct = new CancellationToken ())
		{
			TaskCompletionSource<Result> t = new TaskCompletionSource<Result> ();
			t.SetResult (Result.UNIMPLEMENTED);
			return t.Task;
		}

		public virtual Task<Result> ChangePassword(string newPasswordAuth, string newPasswordPriv,
			CancellationToken ct = new CancellationToken ())
		{
			TaskCompletionSource<Result> t = new TaskCompletionSource<Result> ();
			t.SetResult (Result.UNIMPLEMENTED);
			return t.Task;
		}

		/// <summary>
		/// The default accepts any password at either level.
		/// </summary>
		public virtual bool CheckPassword (bool priv, string password)
		{
			return true;
		}

		public virtual LoginStatus GetLoginStatus()
		{
			return LoginStatus.LOGIN_OFFLINE;
		}

		public virtual Result Watch(double interval, params string[] keys)
		{
			return Result.UNIMPLEMENTED;
		}

		public virtual Result Unwatch(KavSet values)
		{
			return Result.UNIMPLEMENTED;
		}

		public virtual bool IsOpen
		{
			get
			{
				return false;
			}
		}

		public virtual Task<Result> Get(KavSet values, CancellationToken ct = new CancellationToken())
		{
			TaskCompletionSource<Result> t = new TaskCompletionSource<Result> ();
			t.SetResult (Result.UNIMPLEMENTED);
			return t.Task;
		}

		public virtual Task<Result> Set(KavSet values, CancellationToken ct = new CancellationToken())
		{
			TaskCompletionSource<Result> t = new TaskCompletionSource<Result> ();
			t.SetResult (Result.UNIMPLEMENTED);
			return t.Task;
		}

		/// <summary>
		/// The same as the KavSet overload but takes an ordered list of name and element pairs.
		/// </summary>
		public virtual Task<Result> Set(PairList values, CancellationToken ct = new CancellationToken())
		{
			TaskCompletionSource<Result> t = new TaskCompletionSource<Result> ();
			t.SetResult (Result.UNIMPLEMENTED);
			return t.Task;
		}

		public virtual Task<Result> GetAll(KavSet values, CancellationToken ct = new CancellationToken())
		{
			values = null;
			TaskCompletionSource<Result> t = new TaskCompletionSource<Result> ();
			t.SetResult (Result.UNIMPLEMENTED);
			return t.Task;
		}

		public virtual Task<Result> RefreshMetadata(CancellationToken ct = new CancellationToken())
		{
			TaskCompletionSource<Result> t = new TaskCompletionSource<Result> ();
			t.SetResult (Result.UNIMPLEMENTED);
			return t.Task;
		}

		public virtual Result Open(ClockConnectionInfo info)
		{
			return Result.UNIMPLEMENTED;
		}

		public virtual Task<Result> ReOpen(bool andLogin, CancellationToken ct)
		{
			TaskCompletionSource<Result> t = new TaskCompletionSource<Result> ();
			t.SetResult (Result.UNIMPLEMENTED);
			return t.Task;
		}

		public virtual Task<Result> Close(CancellationToken ct = new CancellationToken())
		{
			TaskCompletionSource<Result> t = new TaskCompletionSource<Result> ();
			t.SetResult (Result.UNIMPLEMENTED);
			return t.Task;
		}

		public virtual Task<Result> PutFile(string filename, byte[] data,
			Func<string, int, int, bool> progress,
			CancellationToken ct = new CancellationToken())
		{
			TaskCompletionSource<Result> t = new TaskCompletionSource<Result> ();
			t.SetResult (Result.UNIMPLEMENTED);
			return t.Task;
		}

		/// <summary>
		/// The default completes with UNIMPLEMENTED and a null byte array, so callers must check
		/// the result before reading the data.
		/// </summary>
		public virtual Task<Tuple<Result, byte[]>> GetFile(string filename,
			Func<string, int, int, bool> progress,
			CancellationToken ct = new CancellationToken())
		{
			TaskCompletionSource<Tuple<Result, byte[]>> t = new TaskCompletionSource<Tuple<Result, byte[]>> ();
			t.SetResult (new Tuple<Result, byte[]> (Result.UNIMPLEMENTED, null));
			return t.Task;
		}

		public virtual Task<Result> Reboot(RebootLevel level, CancellationToken ct = new CancellationToken())
		{
			TaskCompletionSource<Result> t = new TaskCompletionSource<Result> ();
			t.SetResult (Result.UNIMPLEMENTED);
			return t.Task;
		}
		/// <summary>
		/// Returns a new empty set on each call, never null.
		/// </summary>
		public virtual KavSet GetAvailableObjectList()
		{
			return new KavSet ();
		}

		/// <summary>
		/// The default refuses both read and write access for every name.
		/// </summary>
		public virtual bool HasAccess (string var, bool write)
		{
			return false;
		}
	}
}
