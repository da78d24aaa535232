using System;
using KAV;

namespace Comms
{
	/// <summary>Values a clock sent of its own accord.</summary>
	class NotificationEventArgs : EventArgs
	{
		public KavSet values;

		public NotificationEventArgs(KavSet values)
		{
			this.values = values;
		}
	}
}
