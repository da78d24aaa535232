// Stand-in for a network time-server clock (a device), not the product: runs the stand-in clock until stopped.
using System;
using System.Threading;

namespace ClockStandIn
{
	static class Program
	{
		static int Main(string[] args)
		{
			var clock = new StandInClock(args.Length > 0 ? args[0] : null);
			clock.Start();
			Console.WriteLine("Stand-in clock listening on 127.0.0.1:{0} (engine id {1}). Ctrl+C stops it.", StandInClock.Port, StandInClock.EngineId);
			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();
			clock.Stop();
			return 0;
		}
	}
}
