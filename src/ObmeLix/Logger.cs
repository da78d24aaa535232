/*
 * Holds a log file name and a stopwatch that starts timing when the instance is built; one shared
 * static instance targets debug.log.
 */
using System;
using System.Diagnostics;

namespace ObmeLix
{ 
    public class Logger
    {
        private String logFileName;
        private Stopwatch runTime;

        public static Logger debug = new Logger("debug.log");

        public Logger(string logFile)
        {
            logFileName = logFile;
            
            // Reset then Start, so elapsed time counts from construction.
            runTime = new Stopwatch();
            runTime.Reset();
            runTime.Start();
        }

        public void dprint(String format, params object[] values)
        {
        }
    }
}
