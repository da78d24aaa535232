/*
 * Shows live satellite statistics from a GPS data logger: a sky chart, a pie of the logger's usage
 * counts split into four bands of visible-satellite count, an average signal-strength bar, and
 * labels for the test's start and duration. The constructor sets colours, registers configuration
 * elements whose callbacks (SetConstellation, SetMaskNumeric, SetGPSDisabled) react to new KavSet
 * data, and subscribes UpdateSatellites to the logger's stats event. The Control buttons schedule
 * or reset the logger, switch file logging, and set the dispatcher's timeout flag. The GNSS text
 * and cbDisableCheckState are shared between these handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Solrenor.UnitWindow
{
    partial class GPSStatisticsTab : UserTabControl
    {
        /// <summary>
        /// Last seen value of gps.disable; SetGPSDisabled acts only when a new value differs from
        /// it.
        /// </summary>
        bool GPSDisabled = false;
        Comms.GPSDataLogger dataLogger;
        /// <summary>
        /// The user's own choice for cbDisableTimeout. It is saved only while the checkbox is
        /// enabled, so a check forced by bSchedule_Click does not overwrite it, and it is restored
        /// once a scheduled test has ended.
        /// </summary>
        bool cbDisableCheckState = false;

        internal override string CanBeVisableString
        {
            get
            {
                return "gps.maskangle";
            }
        }

        /// <summary>
        /// Defaults to 14 and is replaced by MaxSats when present. A value below 1 hides the sky
        /// chart group, and in UpdateSatellites it bounds the loop over dataLogger.usage, which
        /// needs at least this many entries.
        /// </summary>
        int maxChannels = 14;
        /// <summary>
        /// Used in the availability title and in the log dialog's title and default file name.
        /// </summary>
        string GNSS = "GPS";

        public GPSStatisticsTab(KAV.KavSet config, UserTabControl.HasChanged changed, Comms.GPSDataLogger data)
            : base(config)
        {
            InitializeComponent();

            this.MyName = "Live";
            MyChangeFunct = changed;

            // Protocol version 1 hides the automatic-logout checkbox.
            bool ver1 = this.configNew["system.protocol_version"].Int32 == 1;

            pGPSColor.BackColor = ApplicationBranding.Branding.ColorBrand;
            pGLONASSColor.BackColor = ApplicationBranding.Branding.ColorGLONASS;

            // The list needs four entries before the legend panels below index them by 0 to 3.
            pieAvailability.colours = new List<Color>();
            this.bPrint.Visible = false;
            if (ver1)
            {
                cbDisableTimeout.Visible = false;
            }
            // Fractions 0, 0.25, 0.5 and 1 step from the very light brand colour to the brand
            // colour, and each legend panel copies its slice colour so the legend matches the pie.
            pieAvailability.colours.Add(Gradient(ApplicationBranding.Branding.ColorBrandVLight, ApplicationBranding.Branding.ColorBrand, 0.00));
            pieAvailability.colours.Add(Gradient(ApplicationBranding.Branding.ColorBrandVLight, ApplicationBranding.Branding.ColorBrand, 0.25));
            pieAvailability.colours.Add(Gradient(ApplicationBranding.Branding.ColorBrandVLight, ApplicationBranding.Branding.ColorBrand, 0.50));
            pieAvailability.colours.Add(Gradient(ApplicationBranding.Branding.ColorBrandVLight, ApplicationBranding.Branding.ColorBrand, 1.00));
            panelPie0.BackColor = pieAvailability.colours[0];
            panelPie1.BackColor = pieAvailability.colours[1];
            panelPie4.BackColor = pieAvailability.colours[2];
            panelPie8.BackColor = pieAvailability.colours[3];
            // Placeholder values give the pie four slices before the first update.
            // UpdateSatellites overwrites them by index, so the list must keep exactly four
            // entries.
            pieAvailability.values = new List<double>();
            pieAvailability.values.Add(1);
            pieAvailability.values.Add(2);
            pieAvailability.values.Add(3);
            pieAvailability.values.Add(4);

            if (configNew.ContainsKey("MaxSats"))
                maxChannels = configNew["MaxSats"].Int32;

            this.dataLogger = data;

            this.MyStaticElements.Add("cbConstellation", new UserElement(SetConstellation, null, new string[]{"gps.constellation"}, new string[]{"Constellation"}));
            if (this.maxChannels < 1)
                gbSatVisability.Visible = false;

            this.MyStaticElements.Add("DisableGPSReporting", new UserElement(SetGPSDisabled, null, new string[] { "gps.disable" }, new string[] { "Disable GPS Reporting" }, new System.Windows.Forms.Control[] { }));
            this.MyStaticElements.Add("nudMaskAngle", new UserElement(SetMaskNumeric, null, new string[] { "gps.maskangle" }, new string[] { "Mask Angle" }));


            // A stored value of 1 means GPS only, matching SetConstellation, which maps 1 to
            // display mode 0.
            if (configNew.ContainsKey("gps.constellation") && configNew["gps.constellation"].Int32 != 1)
                GNSS = "GNSS";
            else
                GNSS = "GPS";


            // From here on, UpdateSatellites runs on every stats update from the logger.
            data.satelliteStatsUpdated += new EventHandler<EventArgs>(UpdateSatellites);
            skyChart1.Reset();
        }

        /// <summary>
        /// Takes the display mode from SetConstellation: 0 GPS, 1 GLONASS, 2 both. The two-colour
        /// legend is shown only for 2. Any other value leaves the legend as it is but is still
        /// passed to the sky chart, and all exceptions are swallowed.
        /// </summary>
        public void SetGNSS(int Constelation)
        {
            try
            {
                switch (Constelation)
                {
                    case 0: //GPS
                        GNSS = "GPS";

                        this.pGPSColor.Visible = false;
                        this.lGPSColor.Visible = false;
                        this.pGLONASSColor.Visible = false;
                        this.lGLONASSColor.Visible = false;
                        break;
                    case 1: //GLONASS
                        GNSS = "GNSS";

                        this.pGPSColor.Visible = false;
                        this.lGPSColor.Visible = false;
                        this.pGLONASSColor.Visible = false;
                        this.lGLONASSColor.Visible = false;
                        break;
                    case 2: //GLONASS+GPS
                        GNSS = "GNSS";

                        this.pGPSColor.Visible = true;
                        this.lGPSColor.Visible = true;
                        this.pGLONASSColor.Visible = true;
                        this.lGLONASSColor.Visible = true;
                        break;
                }
                skyChart1.Constellation = Constelation;
                this.gbAvailability.Text = string.Format("{0} Availability", GNSS);
            }
            catch
            { }
        }

        public override void SetOfflineMode(bool offline)
        {
            base.SetOfflineMode(offline);
        }

        /// <summary>
        /// Interpolates each channel linearly and gives an opaque colour. For example, with begin R
        /// 200, end R 0 and progress 0.25: 200 + (0 - 200) * 0.25 = 150. Rounding to one decimal
        /// and then casting truncates, so 149.94 becomes 149.
        /// </summary>
        private Color Gradient(Color begin, Color end, double progress)
        {
            return Color.FromArgb(
            (int)Math.Round((begin.R + (end.R - begin.R) * progress), 1),
            (int)Math.Round((begin.G + (end.G - begin.G) * progress), 1),
            (int)Math.Round((begin.B + (end.B - begin.B) * progress), 1));
        }

        /// <summary>
        /// Reads the first variable name, gps.maskangle, and updates the chart only when that key
        /// is accessible in the new data.
        /// </summary>
        public void SetMaskNumeric(UserElement me, KAV.KavSet NewData, bool UpdateOnly)
        {
            if (NewData.Accessable(me.VariableNames.First()))
            {
                skyChart1.MaskAngle = NewData[me.VariableNames.First()].Int32;
            }
        }

        /// <summary>
        /// Maps config 1 to 0, 2 to 1, and 3 or anything else to 2, so config 3 shows both
        /// constellations with the legend. SetGNSS runs only when the string form differs from
        /// OldValue. OldValue is stored only when updateOnly is false, so update-only calls can
        /// reapply the same mode.
        /// </summary>
        public void SetConstellation(UserElement me, KAV.KavSet NewData, bool updateOnly)
        {
            KAV.KavElement e;
            
            if (NewData.TryGetValue(me.VariableNames.First(), out e))
            {
                try
                {
                    int temp = e.Int32;

                    switch (temp)
                    {
                        case 1:
                            temp = 0;
                            break;
                        case 2:
                            temp = 1;
                            break;
                        case 3:
                            temp = 2;
                            break;
                        default:
                            temp = 2;
                            break;
                    }

                    String s = String.Format("{0}", temp);
                    if (me.OldValue != s)
                        SetGNSS(temp);

                    if (!updateOnly)
                        me.OldValue = s;
                }
                catch
                { }
            }
        }

        /// <summary>
        /// A start time still in the future is shown as the scheduled start under "Starting:".
        /// Otherwise the actual start time is shown.
        /// </summary>
        public void UpdateSatellites(object sender, EventArgs args)
        {
            if (dataLogger.testStart > DateTime.Now)
            {
                lStart.Text = "Starting:";
                lRecordingStarted.Text = dataLogger.testStart.ToString();
            } else
            {
                lStart.Text = "Started:";
                lRecordingStarted.Text = dataLogger.testStarted.ToString();
            }
            
            TimeSpan duration; 
            // Picks one of four durations: time left to a future end, time run so far, total run
            // of a finished test, or the planned length.
            if (dataLogger.TestInProgress)
            {
                skyChart1.ShowSatellites = true;
                // testEnd equal to DateTime.MinValue means no end time is set.
                if (dataLogger.testEnd != DateTime.MinValue && dataLogger.testEnd > DateTime.Now)
                {
                    duration = dataLogger.testEnd - DateTime.Now;
                    lDuration.Text = "Remaining:";
                }
                else
                {
                    // Measured up to the last sample, not up to now.
                    duration = dataLogger.lastSample - dataLogger.testStarted;
                    lDuration.Text = "Running:";
                }
            } else
            {
                this.skyChart1.ShowSatellites = false;
                if (dataLogger.testEnd != DateTime.MinValue && dataLogger.testEnd < DateTime.Now)
                {
                    duration = dataLogger.lastSample - dataLogger.testStarted;
                    lDuration.Text = "Ran for:";
                    // Once a scheduled end has passed, re-enable the checkbox and restore the
                    // user's choice. Checked is set while the box is still disabled, so the change
                    // handler does not re-save it.
                    if (!cbDisableTimeout.Enabled)
                    {
                        cbDisableTimeout.Checked = cbDisableCheckState;
                        cbDisableTimeout.Enabled = true;
                    }
                } else
                {
                    lDuration.Text = "Run for:";
                    // With no end set, testEnd is MinValue, which makes this negative, and the
                    // text below shows "Indefinate".
                    duration = dataLogger.testEnd - dataLogger.testStart;
                }
            }

            StringBuilder durS = new StringBuilder();
            // For example, 3725 s (1:02:05) gives "1 Hour, 02 Minutes, and 05 seconds." Minutes
            // and Seconds are the parts left within the hour and minute, and a value of 1 or 0
            // takes the singular word.
            if (duration.TotalSeconds < 0)
            {
                durS.Append("Indefinate");
            } else
            {
                if (duration.TotalHours >= 1)
                {
                    durS.AppendFormat("{0} Hour{1}, ", (int)(Math.Floor(duration.TotalHours)), duration.TotalHours >= 2 ? "s" : "");
                }
                if (duration.TotalMinutes >= 1)
                {
                    durS.AppendFormat("{0:D2} Minute{1}, and ", duration.Minutes, duration.Minutes>1?"s":"");
                }
                durS.AppendFormat("{0:D2} second{1}.", duration.Seconds, duration.Seconds>1?"s":"");
            }
            lRunningFor.Text = durS.ToString();

            


            // Charts change only while a test is running. Otherwise they keep their last values.
            if (dataLogger.TestInProgress)
            {
                skyChart1.UpdateFromDataLogger(dataLogger);

                // Sums usage into the legend bands: index 0, indices 1 to 3, 4 to 8, and 9 to
                // maxChannels - 1. With 14 channels the last band is indices 9 to 13. Slice 3 is
                // written only when maxChannels is greater than 9.
                UInt32 temp = 0;
                for (int i = 0; i < maxChannels; i++)
                {
                    temp += dataLogger.usage[i];
                    if (i == 0)
                    {
                        pieAvailability.values[0] = temp;
                        temp = 0;
                    }
                    else if (i == 3)
                    {
                        pieAvailability.values[1] = temp;
                        temp = 0;
                    }
                    else if (i == 8)
                    {
                        pieAvailability.values[2] = temp;
                        temp = 0;
                    }
                    else if (i == (maxChannels - 1))
                    {
                        pieAvailability.values[3] = temp;
                        break;
                    }
                }
                pieAvailability.Invalidate();

                barStrength.value = dataLogger.signalToNoiseAverage;
                barStrength.Invalidate();

                lNoSats.Text = dataLogger.MaxZeroRunText;
            }
        }

        /// <summary>
        /// On a change to true, disables every control of every registered element. On a change to
        /// false, hands back to CheckFieldAvailability. Exceptions are swallowed.
        /// </summary>
        public void SetGPSDisabled(UserElement me, KAV.KavSet NewData, bool UpdateOnly)
        {
            KAV.KavElement e;

            if (NewData.TryGetValue(me.VariableNames.First(), out e))
            {
                try
                {
                    bool state = e.Bool;
                    
                    if (this.GPSDisabled != state)
                    {
                        this.GPSDisabled = state;

                        if (GPSDisabled)
                        {
                            foreach (KeyValuePair<string, UserElement> u in MyStaticElements)
                            {
                                if (u.Value.Controls != null)
                                    foreach (System.Windows.Forms.Control el in u.Value.Controls)
                                        el.Enabled = false;
                            }
                        }
                        else
                        {
                            CheckFieldAvailability(false);
                        }
                    }
                }
                catch
                { }
            }
        }


        internal override void cbSelectedIndexChanged(object sender, EventArgs e)
        {
            base.cbSelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Calls reset(0) on the logger.
        /// </summary>
        private void bReset_Click(object sender, EventArgs e)
        {
            dataLogger.reset(0);
        }

        private void bPrint_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Does nothing without a dispatcher, not even saving the choice. Otherwise it copies the
        /// checked state to the dispatcher's DisableTimeout.
        /// </summary>
        private void cbDisableTimeout_CheckedChanged(object sender, EventArgs e)
        {
            Comms.Dispatcher d = GetDispatcher();
            if (d == null)
                return;

            // A disabled box means bSchedule_Click forced the check, so only user-made changes are
            // remembered.
            if (cbDisableTimeout.Enabled) cbDisableCheckState = cbDisableTimeout.Checked;

            if (cbDisableTimeout.Checked)
            {
                d.DisableTimeout = true;
            }
            else
            {
                d.DisableTimeout = false;
            }
        }

        /// <summary>
        /// Logging counts as active when the logger has a file name. Checking the box with no log
        /// opens a save dialog, and unchecking it with a log clears the name. On cancel, the box is
        /// unchecked, which re-enters this handler and matches neither branch.
        /// </summary>
        private void cbLog_CheckedChanged(object sender, EventArgs e)
        {
            bool logActive = (dataLogger.LogFileName != null);

            if (cbLog.Checked && !logActive)
            {
                // Request file logging regime
                SaveFileDialog saveLog = new SaveFileDialog();
                DateTime start = DateTime.Now;
                
                saveLog.Title = String.Format("{0} Log file.", GNSS);
                saveLog.CheckPathExists = true;
                saveLog.CheckFileExists = false;
                // The unit identifier has spaces turned into underscores and is followed by GNSS
                // and a timestamp whose year, month, day, hour and minute are padded to 4, 2, 2, 2
                // and 2 digits.
                saveLog.FileName = String.Format("{0}_{1}_{2:D4}{3:D2}{4:D2}-{5:D2}{6:D2}.txt", UnitWind.UnitIdentifier(configNew).Replace(' ', '_'), 
                    GNSS, start.Year, start.Month, start.Day, start.Hour, start.Minute);
                saveLog.Filter = "Text Files (*.TXT)|*.txt|All Files (*.*)|*.*";
                saveLog.FilterIndex = 1;

                System.Windows.Forms.DialogResult saveLogResult = saveLog.ShowDialog(this);

                if (saveLogResult == System.Windows.Forms.DialogResult.OK)
                {
                    dataLogger.LogFileName = saveLog.FileName;

                    String displayName = saveLog.FileName;
                    String startText = "Log to: ";
                    // The space for the label is the availability group width, less the checkbox's
                    // left offset and a 20 px margin.
                    int width = this.gbAvailability.Width - this.cbLog.Left - 20; // (define a few px)

                    using (Graphics g = cbLog.CreateGraphics())
                    {
                        // Drops leading characters of the path until the text fits, and adds "..."
                        // to the prefix once.
                        while (g.MeasureString(startText + displayName, cbLog.Font).Width > width)
                        {
                            displayName = displayName.Substring(1);
                            if (!startText.EndsWith("..."))
                                startText += "...";
                        }
                    }

                    this.cbLog.Text = startText + displayName;
                }
                else
                {
                    this.cbLog.Checked = false;
                }
            }
            else if (!cbLog.Checked && logActive)
            {
                // Cancel file logging
                dataLogger.LogFileName = null;
                this.cbLog.Text = "Log to file";
            }
        }

        /// <summary>
        /// On OK, passes the chosen start and duration to the logger. The result of GetDispatcher
        /// is not used.
        /// </summary>
        private void bSchedule_Click(object sender, EventArgs e)
        {
            using (ValvaVia.CommissioningSetup setup = new ValvaVia.CommissioningSetup())
            {
                DialogResult result = setup.ShowDialog(this);
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    GetDispatcher();
                    dataLogger.schedule(setup.StartTime, setup.Duration);

                    // For a future start or a set end, the timeout box is disabled before it is
                    // checked, so the forced check is not saved as the user's choice, and the sky
                    // chart is reset. Otherwise the user's choice is restored.
                    if (dataLogger.testStart > DateTime.Now || dataLogger.testEnd != DateTime.MinValue) 
                    {
                        cbDisableTimeout.Enabled = false;
                        cbDisableTimeout.Checked = true;
                        skyChart1.Reset();
                    }
                    else
                    {
                        cbDisableTimeout.Checked = cbDisableCheckState;
                        cbDisableTimeout.Enabled = true;
                    }

                    // Refreshes the labels at once. UpdateSatellites does not read sender or args,
                    // so passing nulls is fine.
                    UpdateSatellites(null, null);
                }
            }
        }
    }
}
