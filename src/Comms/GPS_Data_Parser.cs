/*
 * Turns periodic key/value snapshots from a GPS receiver into satellite statistics, a sky-plot
 * history and an appended CSV log, all limited to an optional scheduled test window. The caller
 * passes each poll to log(). It updates alarms, position and status strings, then gathers
 * per-channel satellite fields into a staging array. A record moves into channelInfo and
 * satelliteInfo once it is complete, and then feeds the minimum-elevation masks and the
 * GPSSatelliteTrail for its satellite. When every channel has delivered a complete record, one
 * sample is counted, the averages and usage histogram are updated, a log line is written and
 * listeners are notified. schedule() and reset() set the window and replace all accumulated state;
 * GPSSatelliteTrail keeps a ring of packed SatCord points that becomes polylines for drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace Comms
{
    public partial class GPSDataLogger
    {
        /// <summary>
        /// log() derives the state from alarms: a non-holdover alarm gives OUT_OF_SYNC, otherwise a
        /// holdover alarm gives HOLDOVER, otherwise IN_SYNC.
        /// </summary>
        public enum SyncState { OUT_OF_SYNC, HOLDOVER, IN_SYNC };

        /// <summary>
        /// Raised by log() for each promoted channel record, but only after the first full round of
        /// all channels has set dataComplete.
        /// </summary>
        public EventHandler<GPSSatUpdateEventArgs> satelliteUpdated;
        /// <summary>
        /// Raised by reset(), after each counted sample inside the test window, and once when the
        /// test window closes.
        /// </summary>
        public EventHandler<EventArgs> satelliteStatsUpdated;
        /// <summary>
        /// Raised by reset() with an empty EventArgs, and by log() with null arguments whenever
        /// every staging slot holds a signal-to-noise value.
        /// </summary>
        public EventHandler<EventArgs> satelliteRatiosUpdated;

        /// <summary>
        /// Read and written only under logFileLock, together with newLogFile.
        /// </summary>
        string logFileName;
        /// <summary>
        /// Set to the current time by every reset().
        /// </summary>
        public DateTime testStarted = DateTime.MinValue;
        /// <summary>
        /// DateTime.MinValue means the test has no end; schedule() sets it.
        /// </summary>
        public DateTime testEnd = DateTime.MinValue;
        /// <summary>
        /// DateTime.MinValue means the test starts at once; schedule() only stores a start more
        /// than 5 seconds ahead.
        /// </summary>
        public DateTime testStart = DateTime.MinValue;

        public DateTime lastSample = DateTime.MinValue;
        /// <summary>
        /// Until this time log() still stores alarms, position and status codes, but returns before
        /// any other processing.
        /// </summary>
        public DateTime ignoreUpdatesUntil = DateTime.MinValue;

        /// <summary>
        /// Last complete record for each receiver channel, indexed from 0.
        /// </summary>
        public GPSSatellite[] channelInfo;
        /// <summary>
        /// Indexed by satellite number, so numbers from 0 to 99 are kept and others are skipped.
        /// </summary>
        public GPSSatellite[] satelliteInfo;
        /// <summary>
        /// Staging slots: fields from several polls accumulate here until all four base bits are
        /// set, then the record is promoted and the slot cleared.
        /// </summary>
        GPSSatellite[] newChannelInfo;
        public GPSSatelliteTrail[] satelliteTrail;
        /// <summary>
        /// Lowest elevation seen in each whole-degree azimuth bucket; reset() refills it with 90 so
        /// any real reading lowers it.
        /// </summary>
        public double[] minElevationGPS = new double[360];
        public double[] minElevationGLONASS = new double[360];
        /// <summary>
        /// A run of identical sync states is one entry whose duration keeps being extended.
        /// </summary>
        public List<StatusPeriod> syncStateHistory;

        public GPSDataLogger(int maxChannels)
        {
            // The arrays are allocated by reset(), so they exist right after construction.
            reset(maxChannels);
        }

        /// <summary>
        /// True until the header has been written to the current log file.
        /// </summary>
        bool newLogFile = true;
        object logFileLock = new object();

        double locationLatitude;
        double locationLongitude;
        double locationHeight;

        /// <summary>
        /// Each alarm keeps its last reported value; a poll without the key leaves it unchanged.
        /// </summary>
        bool alarmNonHoldover;
        bool alarmHoldover;
        bool alarmLowSats;
        bool alarmAntennaLow;
        bool alarmAntennaHigh;
        /// <summary>
        /// Codes 0 to 3 map to status strings in log(); other codes keep the previous string.
        /// </summary>
        int gpsStatus;
        int gpsSurveyProgress;
        /// <summary>
        /// Set once a solution is reported and cleared only by reset().
        /// </summary>
        public bool gpsSolutionSeen;
        public string gpsStatusString;
        public string gpsSurveyString;
        public string gpsAntennaString;

        /// <summary>
        /// Histogram of active-channel counts per sample; maxChannels+1 buckets cover 0 up to
        /// maxChannels active channels.
        /// </summary>
        public uint[] usage;
        /// <summary>
        /// Starts true, so with no schedule every poll counts as part of the test.
        /// </summary>
        bool testInProgress = true;
        /// <summary>
        /// One flag per channel, set when that channel's record is promoted; all are cleared
        /// together once every channel has been seen.
        /// </summary>
        private bool[] dataSeen;
        /// <summary>
        /// Stays true after the first full round until the next reset().
        /// </summary>
        bool dataComplete = false;

        private int maxSatellites = 100;
        private int maxChannels = 14;

        /// <summary>
        /// Sum of the per-sample averages; dividing it by sampleCount gives signalToNoiseAverage.
        /// </summary>
        private double signalToNoiseAccumulator;
        public double signalToNoiseAverage;
        public uint sampleCount;

        /// <summary>
        /// DateTime.MinValue whenever the latest sample had at least one active channel.
        /// </summary>
        public DateTime zeroRunStarted;
        public DateTime maxZeroRunStarted;
        public TimeSpan maxZeroRunSpan;

        /// <summary>
        /// State of the open period in syncStateHistory; compared on each poll to decide whether a
        /// new period begins.
        /// </summary>
        private SyncState statePeriodState;
        public DateTime statePeriodStarted;

        public int MaxChannels
        {
            get
            {
                return maxChannels;
            }
        }

        public bool TestInProgress
        {
            get
            {
                return testInProgress;
            }
        }

        public bool TestCompleted
        {
            get
            {
                // False when no end is set, even after the test has run.
                return (DateTime.Now > testEnd && testEnd != DateTime.MinValue);
            }
        }

        public string MaxZeroRunSpanText
        {
            get
            {
                // Examples: 3725 seconds gives "1:02:05 hours", 125 seconds gives "2:05 minutes",
                // 42.5 seconds gives "42.50 seconds".
                string s;
                if (maxZeroRunSpan.TotalSeconds >= 3600)
                {
                    s = String.Format("{0}:{1:D2}:{2:D2} hours", Math.Floor(maxZeroRunSpan.TotalHours),
                        maxZeroRunSpan.Minutes, maxZeroRunSpan.Seconds);
                }
                else if (maxZeroRunSpan.TotalSeconds >= 60)
                {
                    s = String.Format("{0}:{1:D2} minutes", maxZeroRunSpan.Minutes, maxZeroRunSpan.Seconds);
                }
                else
                {
                    s = String.Format("{0:F} seconds", maxZeroRunSpan.TotalSeconds);
                }
                return s;
            }
        }

        public string MaxZeroRunText
        {
            get
            {
                string s;
                // maxZeroRunStarted stays at DateTime.MinValue until log() has counted a sample
                // with no active channel.
                if (maxZeroRunStarted == DateTime.MinValue)
                {
                    s = "No periods observed with zero satellites usable.";
                }
                else
                {
                    s = String.Format("Longest period with zero usable satellites was{0} {1}, starting at {2}.", 
                        System.Environment.NewLine, MaxZeroRunSpanText, maxZeroRunStarted.ToString());
                }
                return s;
            }
        }

        public string LogFileName
        {
            get
            {
                string result;
                // The lock keeps the name and newLogFile consistent between readers and writers.
                lock (logFileLock) { result = logFileName; }
                return result;
            }

            set
            {
                lock (logFileLock)
                {
                    // Only assigning a name when none was set asks for a new header; switching
                    // from one name to another leaves newLogFile as it was.
                    if (logFileName == null)
                    {
                        newLogFile = true;
                    }
                    logFileName = value;
                }
            }
        }

        /// <summary>
        /// Sets the test window and reports whether the start is deferred. Example: start an hour
        /// ahead with a two-hour duration gives testStart one hour ahead, testEnd three hours ahead
        /// and returns true. A start only 3 seconds ahead is dropped, so testEnd becomes now plus
        /// two hours and the result is false. A zero duration means no end. If either bound is set,
        /// reset() clears all statistics.
        /// </summary>
        public bool schedule(DateTime start, TimeSpan duration)
        {
            DateTime now = System.DateTime.Now;

            if (start != DateTime.MinValue && start - now > TimeSpan.FromSeconds(5))
            {
                testStart = start;
            }
            else
            {
                testStart = DateTime.MinValue;
            }

            if(duration.TotalSeconds > 0)
            {
                testEnd = testStart == DateTime.MinValue ? now + duration : testStart + duration;
            }
            else
            {
                testEnd = DateTime.MinValue;
            }

            if (testStart != DateTime.MinValue || testEnd != DateTime.MinValue)
            {
                // Only clears when a window was set; with neither bound the collected statistics
                // are kept.
                reset(0);
            }

            return testStart != DateTime.MinValue;
        }

        /// <summary>
        /// Replaces every statistics array with a new one and clears counters, alarms, status
        /// strings and zero-run tracking. A value of 0 or below keeps the current channel count.
        /// The previous arrays are no longer updated afterwards. Both stats and ratios listeners
        /// are then notified, so displays redraw empty.
        /// </summary>
        public void reset(int newMaxChannels=0)
        {
            if(newMaxChannels > 0)
            {
                maxChannels = newMaxChannels;
            }
            testStarted = DateTime.Now;

            satelliteInfo = new GPSSatellite[maxSatellites];
            channelInfo = new GPSSatellite[maxChannels];
            satelliteTrail = new GPSSatelliteTrail[maxSatellites];
            newChannelInfo = new GPSSatellite[maxChannels];
            dataSeen = new bool[maxChannels];
            usage = new uint[maxChannels+1];
            syncStateHistory = new List<StatusPeriod>();
            statePeriodStarted = DateTime.MinValue;
            dataComplete = false;
            sampleCount = 0;
            signalToNoiseAccumulator = 0;
            signalToNoiseAverage = 0.0;
            gpsSolutionSeen = false;
            alarmAntennaHigh = false;
            alarmAntennaLow = false;
            alarmHoldover = false;
            alarmLowSats = false;
            alarmNonHoldover = false;
            gpsStatusString = "Startup";
            gpsSurveyString = null;
            gpsSurveyProgress = 0;
            gpsStatus = 0;
            zeroRunStarted = DateTime.MinValue;
            // Starting at the smallest TimeSpan lets the first zero run of any length pass the >=
            // test in log() and be recorded.
            maxZeroRunSpan = TimeSpan.MinValue;
            maxZeroRunStarted = DateTime.MinValue;

            for (int i = 0; i < maxChannels; ++i)
            {
                dataSeen[i] = false;
                usage[i] = 0;
            }

            for (int i = 0; i < 360; ++i)
            {
                minElevationGLONASS[i] = 90.0;
                minElevationGPS[i] = 90.0;
            }

            if (satelliteStatsUpdated != null)
            {
                satelliteStatsUpdated(this, new EventArgs());
            }

            if (satelliteRatiosUpdated != null)
            {
                satelliteRatiosUpdated(this, new EventArgs());
            }
        }

        #region LogSatsData
        /// <summary>
        /// Writes UTC time; the comma in the format splits date and time into the two columns named
        /// Date and Time in the header.
        /// </summary>
        private void RecordStamp(Stream s)
        {
            DateTime now = DateTime.UtcNow;
            byte[] data = Encoding.UTF8.GetBytes(now.ToString("dd MMM yyyy, HH:mm:ss"));
            s.Write(data, 0, data.Length);
        }

        private void RecordNewLine(Stream s)
        {
            byte[] data = Encoding.UTF8.GetBytes(Environment.NewLine);
            s.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Appends one line for the current sample, opening and closing the file each time. If the
        /// file cannot be opened the sample is silently not logged. The first write after a new
        /// name is requested is preceded by a header with the unit identifier and serial number.
        /// </summary>
        void RecordSatsLog(KAV.KavSet config)
        {
            string fileName = LogFileName;

            if (fileName != null)
            {
                FileStream s;
                try
                {
                    s = new FileStream(fileName, FileMode.Append);
                }
                catch
                {
                    return;
                }

                if (newLogFile)
                {
                    string sn = null;
                    KAV.KavElement e;

                    // The host serial number is preferred; the system one is used only when the
                    // host key is absent.
                    if(config.TryGetValue("host.serial_number", out e))
                    {
                        sn = e.String;
                    }
                    else  if(config.TryGetValue("system.serial_number", out e))
                    {
                        sn = e.String;
                    }

                    // An empty value or "*****" is shown as "Not Set" in the header.
                    if(sn == null || sn.Length == 0 || sn == "*****")
                    {
                        sn = null;
                    }

                    string headerText = "Clock Tested: {0}, SN:{1}"
                        + Environment.NewLine + Environment.NewLine
                        + "Date,Time,Latitude,Longitude,Height,Rx State,,Number,Used,SignalStrength,Azimuth,Elevation,,....."
                        + Environment.NewLine;

                    string prefix = String.Format(headerText, Solrenor.UnitWindow.UnitWind.UnitIdentifier(config), sn == null ? "Not Set" : sn);

                    byte[] newdata = Encoding.UTF8.GetBytes(prefix);
                    s.Write(newdata, 0, newdata.Length);
                    newLogFile = false;
                }

                RecordStamp(s);

                StringBuilder sb = new StringBuilder();

                // The leading separator puts latitude in the column after the time written by
                // RecordStamp.
                sb.Append(", ");
                sb.AppendFormat("{0}, {1}, {2:F1}, {3}",
                    ToDegMin(locationLatitude, "North", "South"),
                    ToDegMin(locationLongitude, "East", "West"),
                    Math.Round(locationHeight, 2),
                    gpsStatusString);

                // Channels with satellite number 0 or zero signal-to-noise are left out of the
                // line.
                foreach (GPSSatellite s2 in channelInfo)
                {
                    if (s2.satNumber != 0 && s2.signalToNoise != 0)
                    {
                        // The builder already holds the position text, so every satellite is
                        // preceded by ",,", giving the empty column between satellites shown in
                        // the header.
                        if (sb.Length > 0)
                        {
                            sb.Append(",,");
                        }

                        string used = (s2.active) ? "used for time" : "not used";
                        // Negative angles, which log() sets to -1 when a record lacked position,
                        // are written as 0.
                        sb.AppendFormat("{0:D2}, {1}, {2:D2}, {3:F1}, {4:F1}", s2.satNumber, used, s2.signalToNoise, s2.azimuth < 0 ? 0 : s2.azimuth, s2.elevation < 0 ? 0 : s2.elevation);
                    }
                }

                byte[] newsatdata = Encoding.UTF8.GetBytes(sb.ToString());
                s.Write(newsatdata, 0, newsatdata.Length);
                RecordNewLine(s);

                s.Close();
            }
        }

        /// <summary>
        /// Formats an angle as whole degrees and minutes with three truncated decimals. Example:
        /// 10.25 gives 10 degrees, 0.25*60 = 15 minutes and 0 thousandths, so "10° 15.000 North";
        /// -10.25 gives the same text with "South". A value of exactly 0 takes the second
        /// direction, since Math.Sign(0) is not positive.
        /// </summary>
        internal static string ToDegMin(double value, params string[] directions)
        {

            double val = Math.Abs(value);
            int deg = (int)val;

            val = (val - deg) * 60;
            int min = (int)val;

            val = (val - min) * 1000;
            int dmin = (int)val;

            if (directions.Length >= 2)
            {
                return String.Format("{0}° {1}.{2:D3} {3}", deg, min, dmin, Math.Sign(value) > 0 ? directions[0] : directions[1]);
            }
            return String.Format("{0}° {1}.{2:D3}", deg, min, dmin);
        }

        #endregion
        /// <summary>
        /// Processes one poll. Alarms and position are stored first, even inside the ignore period.
        /// Next the test window is evaluated, status strings are built and the sync history
        /// updated. Satellite keys are then staged, complete records promoted, and a sample is
        /// counted when every channel has reported. Statistics change only while testInProgress is
        /// true.
        /// </summary>
        internal void log(KAV.KavSet staticData, KAV.KavSet dynamicData)
        {
            // showPos can only be true in the protocol-1 mode, and it changes which string holds
            // the status.
            bool ttm = staticData["system.protocol_version"].Int32 == 1;
            bool showPos = ttm && staticData["system.is_ttm"].Bool;

            DateTime now = DateTime.Now;

            KAV.KavElement e;
            if (dynamicData.TryGetValue("alarms.active.non_holdover", out e))
                alarmNonHoldover = e.Bool;
            if (dynamicData.TryGetValue("alarms.active.holdover", out e))
                alarmHoldover = e.Bool;
            if (dynamicData.TryGetValue("alarms.active.antenna_low", out e))
                alarmAntennaLow = e.Bool;
            if (dynamicData.TryGetValue("alarms.active.antenna_high", out e))
                alarmAntennaHigh = e.Bool;
            if (dynamicData.TryGetValue("alarms.active.satellites_low", out e))
                alarmLowSats = e.Bool;

            // Example: a raw value of 180000000 divided by 3600000.0 gives 50.0.
            if (dynamicData.TryGetValue("gps.position.longitude", out e))
                locationLongitude = e.Int32 / 3600000.0;
            if (dynamicData.TryGetValue("gps.position.latitude", out e))
                locationLatitude = e.Int32 / 3600000.0;
            // Example: a raw value of 12345 becomes 123.45.
            if (dynamicData.TryGetValue("gps.position.height", out e))
                locationHeight = e.Int32 / 100.0;
            if (dynamicData.TryGetValue("gps.status", out e))
                gpsStatus = e.Int32;
            if (dynamicData.TryGetValue("gps.survey_progress", out e))
                gpsSurveyProgress = e.Int32;

            if (now < ignoreUpdatesUntil)
            {
                return;
            }


            // Kept so that a change into or out of the test window can be detected below.
            bool previousTestStatus = testInProgress;

            // The test is off before its start and again from its end onward; a missing bound does
            // not limit it.
            if (testStart != DateTime.MinValue
                && testStart >= now)
            {
                testInProgress = false;
            }
            else
            {
                testInProgress = true;
            }

            if (testEnd != DateTime.MinValue
                && testEnd <= now)
            {
                testInProgress = false;
            }

            // Entering the window clears everything collected before it, so a scheduled test
            // begins from empty statistics.
            if (!previousTestStatus && testInProgress)
            {
                reset(0);
            }

            if (!showPos)
            {
                switch (gpsStatus)
                {
                    case 0:
                        gpsStatusString = "Position Hold";
                        gpsSolutionSeen = true;
                        break;
                    case 1:
                        gpsStatusString = "Doing Fixes";
                        gpsSolutionSeen = true;
                        break;
                    case 2:
                        gpsStatusString = "Acquiring";
                        break;
                    case 3:
                        gpsStatusString = "Bad Geometry";
                        break;
                    default:
                        break;
                }
            }

            if (ttm)
            {
                string almanacStatusString;
                // A survey progress of zero is read as an incomplete almanac; any other value as
                // OK, which also counts as a solution seen.
                if (gpsSurveyProgress == 0)
                {
                    almanacStatusString = String.Format("Almanac Incomplete");
                }
                else
                {
                    almanacStatusString = String.Format("Almanac OK");
                    gpsSolutionSeen = true;
                }

                // With showPos the almanac text replaces the status string; otherwise it is shown
                // as the survey string only while incomplete.
                if (showPos)
                {
                    gpsSurveyString = null;
                    gpsStatusString = almanacStatusString;
                }
                else if (gpsSurveyProgress == 0)
                {
                    gpsSurveyString = almanacStatusString;
                }
                else
                {
                    gpsSurveyString = null;
                }
            }
            else
            {
                // Outside the protocol-1 mode, progress is shown until it reaches 100.
                if (gpsSurveyProgress < 100)
                    gpsSurveyString = String.Format("Progress {0}%", gpsSurveyProgress);
                else
                    gpsSurveyString = null;
            }

            if (alarmAntennaLow)
            {
                gpsAntennaString = "Antenna current low";
            }
            else if (alarmAntennaHigh)
            {
                gpsAntennaString = "Antenna current high";
            }
            else
            {
                gpsAntennaString = "Antenna OK";
            }

            if (testInProgress)
            {
                SyncState syncState = SyncState.IN_SYNC;
                if (alarmNonHoldover)
                {
                    syncState = SyncState.OUT_OF_SYNC;
                }
                else if (alarmHoldover)
                {
                    syncState = SyncState.HOLDOVER;
                }

                // A new period opens when the state changes or none has started since reset().
                // Example: IN_SYNC at 0 s adds an entry, IN_SYNC at 10 s sets its duration to 10,
                // HOLDOVER at 12 s adds a new entry with duration 0.
                if(syncState != statePeriodState || statePeriodStarted == DateTime.MinValue)
                {
                    syncStateHistory.Add(new StatusPeriod(syncState));
                    statePeriodStarted = System.DateTime.Now;
                    statePeriodState = syncState;
                }
                else
                {
                    if (syncStateHistory.Count > 0)
                    {
                        syncStateHistory.Last().durationInSeconds = (int)(System.DateTime.Now - statePeriodStarted).TotalSeconds;
                    }
                }
            }
            else
            {
                // No history is kept outside the window; remembering OUT_OF_SYNC means a later
                // IN_SYNC or HOLDOVER reading opens a new period.
                statePeriodState = SyncState.OUT_OF_SYNC;
            }

            // Keys have the form "satellite.<field>.<channel>", where the channel number is
            // 1-based and taken from the last segment.
            foreach (var kv in dynamicData.Where(x => x.Key.StartsWith("satellite.")))
            {
                int line;
                if (int.TryParse(kv.Key.Split('.').Last(), out line))
                {
                    --line;
                    // Channel numbers that fall outside the staging array are ignored.
                    if (line < maxChannels
                        && line < newChannelInfo.Length
                        && line >= 0)
                    {
                        GPSSatellite s = newChannelInfo[line];
                        if (s == null)
                        {
                            s = newChannelInfo[line] = new GPSSatellite();
                            s.lastUpdate = DateTime.Now;
                        }

                        // Skips the 10 characters of "satellite." and drops the channel suffix.
                        // Example: "satellite.position.azimuth.3" gives "position.azimuth" for
                        // index 2.
                        string keyHead = kv.Key.Substring(10, kv.Key.LastIndexOf('.') - 10);
                        switch (keyHead)
                        {
                            case "signal_to_noise":
                                s.signalToNoise = kv.Value.Int32;
                                // Field bits: 0 signal-to-noise, 1 either angle, 2 ephemeris, 3
                                // satellite number, 4 azimuth, 5 elevation. A record is complete
                                // when bits 0 to 3 are all set.
                                s.fields |= (1 << 0);
                                // The newest signal-to-noise value is also copied to the promoted
                                // record at once, without waiting for the rest of the fields.
                                if (line < channelInfo.Length
                                    && channelInfo[line] != null)
                                {
                                    channelInfo[line].signalToNoise = s.signalToNoise;
                                }
                                break;

                            case "position.elevation":
                                // The value arrives in radians; it is converted to degrees and
                                // clamped to the range 0 to 90.
                                s.elevation = kv.Value.Double / (Math.PI / 180);
                                if (s.elevation >= 90)
                                {
                                    s.elevation = 90;
                                }
                                else if (s.elevation < 0)
                                {
                                    s.elevation = 0;
                                }
                                s.fields |= ((1 << 1) | (1 << 5));
                                break;

                            case "position.azimuth":
                                // Converted to degrees and wrapped by one turn into 0 up to 360.
                                s.azimuth = kv.Value.Double / (Math.PI / 180);
                                if (s.azimuth >= 360)
                                {
                                    s.azimuth -= 360;
                                }
                                else if (s.azimuth < 0)
                                {
                                    s.azimuth += 360;
                                }
                                s.fields |= ((1 << 1) | (1 << 4));
                                break;

                            case "active":
                                // Sets no field bit, so it does not affect completeness; the
                                // logged "used" flag comes from GPSSatellite.active instead.
                                s.usedInSolution = kv.Value.Bool;
                                break;

                            case "ephemeris":
                                // Ephemeris may arrive as a boolean or as an integer, where 1
                                // means present.
                                if(kv.Value.BaseType == KAV.KavElement.Base.Boolean)
                                {
                                    s.ephemeris = kv.Value.Bool;
                                }
                                else
                                {
                                    s.ephemeris = kv.Value.Int32 == 1;
                                }

                                s.fields |= (1 << 2);
                                break;

                            case "sv":
                                s.satNumber = kv.Value.Int32;
                                s.fields |= (1 << 3);
                                break;

                            default:
                                break;
                        }
                    }
                }
            }


            // Counts staging slots holding a signal-to-noise value not yet promoted; listeners are
            // told only when every channel has one.
            if (newChannelInfo.Count(x => x != null && ((x.fields & (1 << 0)) == (1 << 0))) == maxChannels)
            {
                if (satelliteRatiosUpdated != null)
                {
                    satelliteRatiosUpdated(this, null);
                }
            }

            for (int i = 0; i < maxChannels; ++i)
            {
                GPSSatellite g = newChannelInfo[i];
                // 0xF covers bits 0 to 3, so a record needs signal-to-noise, an angle, ephemeris
                // and a satellite number before it is promoted.
                if (g != null && (g.fields & 0xF) == (0xF))
                {
                    dataSeen[i] = true;

                    if(g.satNumber >= 0 && g.satNumber < satelliteInfo.Length)
                    {
                        satelliteInfo[g.satNumber] = g;
                    }

                    channelInfo[i] = g;
                    // Clearing the slot makes the next poll for this channel start a fresh object,
                    // so the promoted record is not changed by later staging.
                    newChannelInfo[i] = null;

                    if (testInProgress)
                    {
                        // Masks and trails need both angles in this record; records with only one
                        // angle get -1 for both below.
                        if ((g.fields & ((1 << 4) | (1 << 5))) == ((1 << 4) | (1 << 5)))
                        {
                            // Rounding to one decimal and then truncating picks the bucket.
                            // Example: 123.96 becomes 124.0, so bucket 124; 123.94 becomes 123.9,
                            // so bucket 123.
                            int az = (int)Math.Round(g.azimuth, 1);
                            if (az >= 0 && az < 360 && g.ephemeris)
                            {
                                if (g.constellation == GPSSatellite.Constellation.GLONASS)
                                {
                                    if (g.elevation < minElevationGLONASS[az])
                                    {
                                        minElevationGLONASS[az] = g.elevation;
                                    }
                                }
                                else
                                {
                                        if (g.elevation < minElevationGPS[az])
                                    {
                                        minElevationGPS[az] = g.elevation;
                                    }
                                }
                            }

                            // Only satellites with ephemeris and a number below the trail array's
                            // length add to the sky-plot trail.
                            if (g.ephemeris &&
                                g.satNumber >= 0 && g.satNumber < satelliteTrail.Length)
                            {
                                if (satelliteTrail[g.satNumber] == null)
                                {
                                    satelliteTrail[g.satNumber] = new GPSSatelliteTrail();
                                }
                                satelliteTrail[g.satNumber].update(g);
                            }
                        }
                        else
                        {
                            g.elevation = -1.0;
                            g.azimuth = -1.0;
                        }
                    }

                    if (dataComplete)
                    {
                        if (satelliteUpdated != null)
                        {
                            satelliteUpdated(this, new GPSSatUpdateEventArgs(i, g));
                        }
                    }
                }
            }

            // A round is complete once every channel has been promoted at least once since the
            // last round; only then is a sample counted.
            if (dataSeen.Count(x => x) == maxChannels)
            {
                for (int i = 0; i < maxChannels; ++i)
                {
                    dataSeen[i] = false;
                }

                dataComplete = true;
                if (testInProgress)
                {
                    ++sampleCount;

                    lastSample = System.DateTime.Now;

                    double avgStoN = 0.0;
                    int avgCount = 0;
                    // Averages only channels that GPSSatellite.active accepts. Example: SNRs 40
                    // and 44 active and 30 not gives an average of 42 and a count of 2, so
                    // usage[2] is incremented.
                    foreach (var g in channelInfo)
                    {
                        if (g.active && g.signalToNoise != 0)
                        {
                             avgStoN += g.signalToNoise;
                            ++avgCount; 
                        }
                    }

                    if (avgCount != 0)
                    {
                        avgStoN /= avgCount;
                    }
                    else
                    {
                        avgStoN = 0.0;
                    }

                    signalToNoiseAccumulator += avgStoN;
                    // A sample with no active channel adds 0, which lowers the running mean.
                    signalToNoiseAverage = signalToNoiseAccumulator / sampleCount;

                    if (avgCount < usage.Length)
                    {
                        usage[avgCount]++;
                    }

                    // The first zero sample of a run marks its start; each later zero sample
                    // measures the run so far. With >=, a run as long as an earlier one replaces
                    // it as the longest.
                    if (avgCount == 0)
                    {
                        if (zeroRunStarted == DateTime.MinValue)
                        {
                            zeroRunStarted = DateTime.Now;
                        }

                        TimeSpan runSpan = DateTime.Now - zeroRunStarted;
                        if (runSpan >= maxZeroRunSpan)
                        {
                            maxZeroRunSpan = runSpan;
                            maxZeroRunStarted = zeroRunStarted;
                        }
                    }
                    else
                    {
                        zeroRunStarted = DateTime.MinValue;
                    }

                    // Only counted samples inside the test window are written to the log file.
                    RecordSatsLog(staticData);

                    if (satelliteStatsUpdated != null)
                    {
                        satelliteStatsUpdated(this, new EventArgs());
                    }
                }
            }

            if (!testInProgress)
            {
                // Listeners are notified once when the test stops, not on every later poll.
                if (previousTestStatus != testInProgress && satelliteStatsUpdated != null)
                {
                    satelliteStatsUpdated(this, new EventArgs());
                }
            }
        }
    }

  
    #region Satellite Trail
    /// <summary>
    /// Sky-plot history for one satellite, kept as a ring of at most 2500 packed SatCord points.
    /// head is the next slot to write; while the ring is filling it equals trail.Count, and once
    /// full it points at the oldest entry. Marker entries split the history into separate lines.
    /// </summary>
    public class GPSSatelliteTrail : System.Collections.IEnumerable
    {
        private static int MaxTrailLength = 2500;

        public GPSSatellite.Constellation constellation;

        /// <summary>
        /// Holds the previous reading, whether or not it was stored, so jumps are measured between
        /// consecutive readings.
        /// </summary>
        private DateTime lastUpdate = DateTime.MinValue;
        private float lastAz;
        private float lastEl;
        public DateTime FirstSample { get { return firstSample; } }
        /// <summary>
        /// Time of the oldest retained point; moved forward by the time delta of each entry that
        /// gets overwritten.
        /// </summary>
        private DateTime firstSample = DateTime.MinValue;
        private int head = 0;

        private List<SatCord> trail = new List<SatCord>();

        private Enumerator GetEnumerator()
        {
            return new Enumerator(trail, head, MaxTrailLength);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Stores a reading unless it is within 2 degrees on both axes of the last stored point; in
        /// that case it returns true without storing. The stored time delta is the seconds since
        /// the previous reading, stored or not. Returns false when a discontinuity was recorded.
        /// </summary>
        public bool update(GPSSatellite sat)
        {
            float az = (float)sat.azimuth;
            float el = (float)sat.elevation;

            bool discontinuity = false;
            bool sampleUpdate = true;

            DateTime now = System.DateTime.Now;

            // On the first call the delta becomes 0 and the trail's start time is set.
            if (lastUpdate == System.DateTime.MinValue)
            {
                lastUpdate = now;
                firstSample = now;
            }
            int timeDelta = (int)(now - lastUpdate).TotalSeconds;
            // With no stored points, the first reading is always stored and never treated as a
            // discontinuity.
            if (trail.Count > 0)
            {
                float angleDeltaAz = Math.Abs(az - trail.Last().azimuth);
                float angleDeltaEl = Math.Abs(el - trail.Last().elevation);
                float stepAz = Math.Abs(az - lastAz);
                float stepEl = Math.Abs(el - lastEl);

                // A gap of more than 60 seconds, or a jump of more than 2 degrees on either axis
                // since the previous reading, starts a new segment, so the sky plot does not draw
                // a line across the jump.
                if (timeDelta > (60) ||
                    stepEl > (2.0) ||
                    stepAz > (2.0))
                {
                    discontinuity = true;
                }
                else if ((angleDeltaEl < 2.0) && (angleDeltaAz < 2.0))
                {
                    sampleUpdate = false;
                }
            }

            lastUpdate = now;
            lastAz = az;
            lastEl = el;
            constellation = sat.constellation;

            if (!sampleUpdate)
            {
                return true;
            }

            // Before the point, a marker carrying the delta is added on a discontinuity or a long
            // gap; the point itself then stores 0.
            if (discontinuity ||
                (timeDelta > 16383 && trail.Count > 0))
            {
                add(new SatCord(timeDelta));
                timeDelta = 0;
            }

            add(new SatCord(timeDelta, az, el, sat.active));

            return !discontinuity;
        }

        /// <summary>
        /// Walks the ring from the oldest entry to head and maps each point to screen coordinates
        /// with SatCord.x and y. Each marker ends the current polyline, so a trail with two jumps
        /// gives up to three collections. An empty trail gives an empty list.
        /// </summary>
        public List<PointCollection> get_cartesian_points(double width, double height)
        {
            List<PointCollection> ret = new List<PointCollection>();

            PointCollection currentSet = null;
            if (trail.Count == 0)
            {
                return ret;
            }

            int start;
            // While the ring is filling, entries run from 0 up to Count, and head equals Count, so
            // the loop stops after the newest entry.
            if (trail.Count < MaxTrailLength)
            {
                start = 0;
            }
            else
            {
                start = head;
            }

            do
            {
                SatCord cord = trail[start];

                if (cord.discontinuity > 0)
                {
                    // Complete the current set and start a new one
                    if (currentSet != null)
                    {
                        ret.Add(currentSet);
                    }
                    currentSet = null;
                }
                else 
                {
                    if (currentSet == null)
                    {
                        currentSet = new PointCollection();
                    }
                    currentSet.Add(new Point(cord.x(width), cord.y(height)));
                }

                start = (start + 1) % MaxTrailLength;
            } while (start != head);

            if (currentSet != null)
            {
                ret.Add(currentSet);
            }
            return ret;
        }

        /// <summary>
        /// Appends while the ring is filling; once full, overwrites the oldest entry at head and
        /// moves firstSample past its delta.
        /// </summary>
        private void add(SatCord cord)
        {
            if (trail.Count < MaxTrailLength)
            {
                trail.Add(cord);
            }
            else
            {
                firstSample += TimeSpan.FromSeconds(trail[head].tdelta);
                trail[head] = cord;
            }

            head = (head + 1) % MaxTrailLength;
        }

        /// <summary>
        /// Enumerates from the oldest entry. marker is -1 before the first MoveNext and -2 after
        /// the end. Example: with 3 entries, head 3 and max 2500, it yields indexes 0, 1, 2 and
        /// stops when the index reaches 3.
        /// </summary>
        public class Enumerator : System.Collections.IEnumerator
        {
            List<SatCord> trail;
            int marker = -1;
            int head = -1;
            int max = -1;

            public Enumerator(List<SatCord> trail, int head, int max)
            {
                this.max = max;
                this.head = head;
                this.trail = trail;
                marker = -1;
            }

            public bool MoveNext()
            {
                if (marker == -1)
                {
                    if (trail.Count == 0)
                    {
                        return false;
                    }
                    else if (trail.Count < max)
                    {
                        marker = 0;
                    }
                    else
                    {
                        marker = head;
                    }
                }
                else
                {
                    if (marker == -2)
                    {
                        return false;
                    }
                    ++marker;

                    if (marker == max)
                    {
                        marker = 0;
                    }
                    if (marker == head)
                    {
                        marker = -2;
                        return false;
                    }
                }

                return true;
            }

            public void Reset()
            {
                marker = -1;
            }

            object System.Collections.IEnumerator.Current { get { return Current; } }

            private SatCord Current
            {
                get
                {
                    try
                    {
                        return trail[marker];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        throw new InvalidOperationException();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Packs one trail point into a 32-bit word: bit 31 is the active flag, bits 18 to 30 the time
    /// delta, bits 8 to 17 the azimuth and bits 0 to 7 the elevation, both in half degrees.
    /// Example: delta 5, azimuth 123.4, elevation 45.2, active gives 0x80000000 | 0x140000 | 0xF600
    /// | 0x5A = 0x8014F65A, which reads back as azimuth 123.0 and elevation 45.0.
    /// </summary>
    public class SatCord
    {
        UInt32 raw;

        static UInt32 uMask = 0x80000000;
        static UInt32 tMask = 0x7FFC0000;
        static UInt32 aMask = 0x0003FF00;
        static UInt32 eMask = 0x000000FF;

        static Byte tShift = 18;
        static Byte aShift = 8;
        static Byte eShift = 0;

        public SatCord(int tDelta, float azimuth, float elevation, bool active)
        {
            // Rounding to one decimal and casting truncates to whole half degrees in most cases.
            // Example: 123.4*2 = 246.8 becomes 246, while 246.96 rounds to 247.0 first and becomes
            // 247.
            UInt32 azimuthRounded = (UInt32)Math.Round(azimuth * 2, 1);
            UInt32 elevationRounded = (UInt32)Math.Round(elevation * 2, 1);

            // Each part is masked, so values too wide for their field lose their high bits instead
            // of spilling into the neighbouring field.
            raw = (active ? uMask : 0) |
                ((uint)(tDelta << tShift) & tMask) |
                ((azimuthRounded << aShift) & aMask) |
                ((elevationRounded << eShift) & eMask);
        }

        public SatCord(int tDelta)
        {
            // A marker record: all eight elevation bits set means "discontinuity", and the
            // remaining bits carry the time delta shifted by aShift (8), so they overlap the
            // azimuth and time fields. A normal sample always has an elevation no higher than 90
            // degrees (180 half degrees), so it can never hit the 255 sentinel.
            raw = ((uint)(tDelta << aShift)) | eMask;
        }

        /// <summary>
        /// Sets or clears only bit 31 and leaves the other fields as they are.
        /// </summary>
        public bool active
        {
            set 
            { 
                if (value)
                {
                    raw |= uMask;
                }
                else
                {
                    raw &= ~uMask;
                }
            }

            get
            {
                return (raw & uMask) == uMask;
            }
        }

        public float azimuth 
        {
            set
            {
                int v = (int)Math.Round(value * 2.0, 1);
                // Keeps only the time and elevation fields before the new half-degree azimuth is
                // written.
                raw &= tMask | eMask;
                raw |= ((uint)(v << aShift) & aMask);
            }

            get 
            {
                return (float) (((raw & aMask) >> aShift) / 2.0);
            }
        }

        public float elevation
        {
            set
            {
                int v = (int)Math.Round(value * 2.0, 1);
                // Keeps only the time and azimuth fields before the new half-degree elevation is
                // written.
                raw &= tMask | aMask;
                raw |= ((uint)(v << eShift) & eMask);
            }

            get
            {
                return (float)(((raw & eMask) >> eShift) / 2.0);
            }
        }

        public int tdelta
        {
            set
            {
                // Keeps the elevation and azimuth fields and replaces the time field.
                raw &= eMask | aMask;
                raw |= ((uint)(value << tShift) & tMask);
            }

            get
            {
                // Marker records keep their delta above the sentinel bits in the whole word, so the
                // field layout used for samples does not apply to them.
                if ((raw & eMask) == eMask)
                {
                    return (int)(raw >> aShift);
                }
                else
                {
                    return (int)((raw & tMask) >> tShift);
                }
            }
        }

        /// <summary>
        /// Nonzero only for marker records, for which the whole packed word is returned.
        /// </summary>
        public uint discontinuity
        {
            get
            {
                if ((raw & eMask) == eMask)
                {
                    return raw >> eShift;
                }
                return 0;
            }
        }

        private static double deg_rad(double degrees)
        {
            // Converts degrees to radians for the Math.Sin and Math.Cos calls in x and y.
            return degrees * Math.PI / 180.0;
        }

        /// <summary>
        /// Example: elevation 0, azimuth 90 and width 200 give sin(90°) * 90/91 * 100 + 100, about
        /// 198.9; elevation 90 gives 100, the centre.
        /// </summary>
        public double x(double width)
        {
            double hw = width / 2;
            // The getters already return degrees. The radius comes out at (90 - el)/91 of the
            // half width, so the zenith is at the centre and the horizon falls just inside the edge.
            return Math.Sin(deg_rad(azimuth)) * ((90D - elevation) / 91) * hw + hw;
        }

        public double y(double height)
        {
            double hh = height / 2;
            // Screen y grows downward, so the negated cosine puts azimuth 0 at the top and azimuth
            // 180 at the bottom.
            return -Math.Cos(deg_rad(azimuth)) * ((90D - elevation) / 91) * hh + hh;
        }
    }

    #endregion

    #region GPS Satellite Data
    /// <summary>
    /// Carries the 0-based channel index and the record just promoted to it.
    /// </summary>
    public class GPSSatUpdateEventArgs : EventArgs
    {
        public int channel;
        public GPSSatellite sat;

        public GPSSatUpdateEventArgs(int channel, GPSSatellite sat)
        {
            this.sat = sat;
            this.channel = channel;
        }
    }
     
    /// <summary>
    /// One run of a single sync state; log() keeps extending durationInSeconds while the state
    /// stays the same, and it starts at 0.
    /// </summary>
    public class StatusPeriod
    {
        public GPSDataLogger.SyncState state;
        public int durationInSeconds;

        public StatusPeriod(GPSDataLogger.SyncState state)
        {
            this.state = state;
        }
    }

    /// <summary>
    /// One channel's reading as gathered by log(); fields records which parts have arrived, using
    /// the bit layout set there.
    /// </summary>
    public class GPSSatellite
    {
        public enum Constellation { GPS=1, GLONASS=2 };
        /// <summary>
        /// Satellite numbers from 65 through 97 inclusive are treated as GLONASS and every other
        /// number as GPS.
        /// </summary>
        public static Tuple<int,int> GLONASS_RANGE = new Tuple<int,int>(65, 97);

        public DateTime lastUpdate;
        public bool ephemeris;
        public double elevation;
        public double azimuth;
        public int signalToNoise;
        public int satNumber;
        public bool usedInSolution;
        public byte seen;
        public byte fields;

        /// <summary>
        /// This, rather than usedInSolution, decides "used for time" in the log and which channels
        /// enter the signal-to-noise average. Example: SNR 33 with ephemeris and number 5 is
        /// active; SNR 32 is not.
        /// </summary>
        public bool active{ get { return signalToNoise > 32 && ephemeris 
            && satNumber != 0;} }

        public Constellation constellation
        {
            get
            {
                if (
                    satNumber >= GLONASS_RANGE.Item1 &&
                    satNumber <= GLONASS_RANGE.Item2)
                {
                    return Constellation.GLONASS;
                }
                return Constellation.GPS;
            }
        }

        /// <summary>
        /// Changes only the listed values; signalToNoise, fields and lastUpdate stay as they were.
        /// </summary>
        public void set(int number, double elevation, double azimuth, bool ephemeris,
            bool usedInSolution)
        {
            this.elevation = elevation;
            this.azimuth = azimuth;
            this.satNumber = number;
            this.ephemeris = ephemeris;
            this.usedInSolution = usedInSolution;
        }
    }
    #endregion
}
