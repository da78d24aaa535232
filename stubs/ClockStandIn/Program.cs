// Stand-in for a network time-server clock (a device), not the product: runs the stand-in clock until stopped.
using System;
using System.Linq;
using System.Threading;

namespace ClockStandIn
{
	static class Program
	{
		static int Main(string[] args)
		{
			// [objects file] [legacy | legacy-scrambled]: the second makes this process a legacy unit instead
			string[] files = args.Where(a => !a.StartsWith("legacy")).ToArray();
			var clock = new StandInClock(files.Length > 0 ? files[0] : null);
			if (args.Contains("legacy") || args.Contains("legacy-scrambled")) {
				clock.Legacy = new LegacyClock(args.Contains("legacy-scrambled"));
			}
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
