using System;

namespace Comms
{
	/// <summary>One debug message from a connection.</summary>
	class CommsDebugEventArgs : EventArgs
	{
		public CommsDebugLevel Level { get; set; }
		public string Msg { get; set; }
	}
}
