/*
 * Shows satellite data for one unit in a tab with two sub-panels, Live and Statistics, and two
 * radio buttons that switch between them. The constructor reads MaxSats to build per-satellite
 * variable names. It registers two static settings whose callbacks rewrite the tab caption, and
 * two dynamic groups, one polled slowly and one polled fast. Every dynamic update goes to the
 * shared data logger before the base class hands it on, so both sub-panels work from logged
 * samples. The caption comes from two fields, GNSS and GPSDisabled, which SetGNSS and
 * SetGPSDisabled both read and write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Comms;
using KAV;

namespace Solrenor.UnitWindow
{
    class GpsTab : UserTabControl
    {
        private System.ComponentModel.IContainer components = null;
        private FlowLayoutPanel layoutTabSelect;
        private RadioButton rbLive;
        private RadioButton rbStatistics;
        private Panel panelControls;

        /// <summary>
        /// The caption is GNSS alone, or GNSS followed by " (Disabled)" when this flag is set.
        /// </summary>
        bool GPSDisabled = false;
        /// <summary>
        /// The constructor may replace this with MaxSats, and it is only read there, so a later
        /// config change does not resize the name lists.
        /// </summary>
        int maxChannels = 14;
        string GNSS = "GPS";
        GPSLiveTab panelLive;
        GPSStatisticsTab panelStatistics;
        GPSDataLogger dataLogger;

        /// <summary>
        /// CanShow passes this key to Accessable after the MaxSats checks succeed.
        /// </summary>
        internal override string CanBeVisableString { get { return "gps.maskangle"; } }
        public GpsTab(string name, KavSet config, GPSDataLogger dataLogger, HasChanged changed)
            : base(config)
        {
            this.InitializeComponent();
            this.MyName = name;
            this.MyChangeFunct = changed;
            this.dataLogger = dataLogger;

            // MaxSats is read before the loop below, so it decides how many satellites get
            // variable names.
            if (configNew.ContainsKey("MaxSats"))
            {
                maxChannels = this.configNew["MaxSats"].Int32;
            }

            // Both sub-panels get the same logger that SetDynamicValues feeds, so statistics build
            // up from the live updates.
            panelLive = new GPSLiveTab(config, changed, dataLogger);
            panelStatistics = new GPSStatisticsTab(config, changed, dataLogger);
            panelStatistics.Visible = false;
            panelLive.Visible = true;
            MySubTabs.Add(panelLive);
            MySubTabs.Add(panelStatistics);
            panelControls.Controls.Add(panelLive);
            panelControls.Controls.Add(panelStatistics);

            // The callbacks run with the element, the new data and an update-only flag, and they
            // read the value of the first variable name.
            MyStaticElements.Add("DisableGPSReporting", new UserElement(SetGPSDisabled, null, new string[] { "gps.disable" }, new string[] { "Disable GPS Reporting" }));
            MyStaticElements.Add("cbConstellation", new UserElement(SetConstellation, null, new string[] { "gps.constellation" }, new string[] { "Constellation" }, null));

            List<string> names = new List<string>();
            List<string> snr_names = new List<string>();
            // Indices run from 1 to maxChannels inclusive: with the default of 14, names gets 56
            // entries (four per satellite) and snr_names gets 14.
            for (int i = 1; i <= maxChannels; i++)
            {
                names.AddRange(new string[]{
                    string.Format("satellite.sv.{0}", i),
                    string.Format("satellite.ephemeris.{0}",i),
                    string.Format("satellite.position.azimuth.{0}", i),
                    string.Format("satellite.position.elevation.{0}", i)});
                snr_names.Add(string.Format("satellite.signal_to_noise.{0}", i));
            }

            // Position and ephemeris names are polled slowly, while signal-to-noise is polled fast
            // because it changes more often.
            MyDynamicElements.Add("SatVisibility", new UserElement(null, UserElement.pollSpeed.Slow, names.ToArray(), (Control[])null));
            MyDynamicElements.Add("SatSnr", new UserElement(null, UserElement.pollSpeed.Fast, snr_names.ToArray(), (Control[])null));

            // Checking rbLive raises rb_CheckedChanged, which shows panelLive and repaints it.
            rbLive.Checked = true;
            SetAccessRights();
            // Runs after SetAccessRights so it sees the current access and can disable the
            // selector buttons.
            CheckFieldAvailability(false);
        }

        /// <summary>
        /// Hidden when MaxSats is missing or is zero or less, for example MaxSats = 0; otherwise
        /// visible only if gps.maskangle is accessible.
        /// </summary>
        public override bool CanShow()
        {
            KavElement el;
            if (!configNew.TryGetValue("MaxSats", out el))
            {
                return false;
            }
            if (el.Int32 <= 0)
            {
                return false;
            }
            return this.configNew.Accessable(CanBeVisableString);
        }

        public override void SetOfflineMode(bool offline)
        {
            // Only a change of mode is handled here, but the base call below runs on every call.
            if (offline != MyOfflineMode)
            {
                if (offline)
                {
                    // With no logged samples, Statistics would be empty offline, so the view is
                    // forced to Live and the selector is hidden.
                    if (dataLogger.sampleCount == 0)
                    {
                        rbLive.Checked = true;
                        rbStatistics.Checked = false;
                        layoutTabSelect.Visible = false;
                    }
                }
                else
                {
                    layoutTabSelect.Visible = true;
                }
            }
            base.SetOfflineMode(offline);
        }

        /// <summary>
        /// Any other value leaves GNSS as it was, but the caption is still rewritten. Errors, such
        /// as a missing BaseTabPage, are swallowed and the call does nothing more.
        /// </summary>
        public void SetGNSS(int Constelation)
        {
            try
            {
                switch (Constelation)
                {
                    case (int)GNSS_Types.GPS: GNSS = "GPS"; break;
                    case (int)GNSS_Types.GALILEO: GNSS = "GNSS"; break;
                    case (int)GNSS_Types.BEIDOU: GNSS = "GNSS"; break;
                }

                this.MyName = GNSS;

                if (GPSDisabled)
                {
                    this.BaseTabPage.Text = string.Format("{0} (Disabled)", GNSS);
                }
                else
                {
                    this.BaseTabPage.Text = GNSS;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Raw values 1, 2 and 3 map to GPS, GALILEO and BEIDOU, and any other value also maps to
        /// BEIDOU. The mapped value as a string is compared with OldValue so SetGNSS runs only on a
        /// change. OldValue is stored only when updateOnly is false, so update-only calls keep
        /// refreshing the caption.
        /// </summary>
        public void SetConstellation(UserElement me, KavSet NewData, bool updateOnly)
        {
            KavElement Element;
            if (NewData.TryGetValue(me.VariableNames.First(), out Element))
            {
                int Con = Element.Int32;
                switch (Con)
                {
                    case 1: Con = (int)GNSS_Types.GPS; break;
                    case 2: Con = (int)GNSS_Types.GALILEO; break;
                    case 3: Con = (int)GNSS_Types.BEIDOU; break;
                    default: Con = (int)GNSS_Types.BEIDOU; break;
                }

                string temp = $"{Con}";
                if (me.OldValue != temp)
                {
                    SetGNSS(Con);
                }
                if (!updateOnly)
                {
                    me.OldValue = temp;
                }
            }
        }

        /// <summary>
        /// The caption is rewritten only when the flag actually changes. If reading Bool throws,
        /// the error is ignored and the previous state is kept.
        /// </summary>
        public void SetGPSDisabled(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement Element;
            if (NewData.TryGetValue(me.VariableNames.First(), out Element))
            {
                try
                {
                    bool temp = Element.Bool;
                    if (GPSDisabled != temp)
                    {
                        GPSDisabled = temp;
                        if (BaseTabPage != null)
                        {
                            if (GPSDisabled)
                            {
                                this.BaseTabPage.Text = string.Format("{0} (Disabled)", GNSS);
                            }
                            else
                            {
                                this.BaseTabPage.Text = GNSS;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The button is chosen by its Name. Unchecking the other button also raises this event,
        /// and that is ignored because only a checked sender acts.
        /// </summary>
        private void rb_CheckedChanged(object sender, EventArgs e)
        {
            if (sender is RadioButton)
            {
                RadioButton rb = (RadioButton)sender;
                if (rb.Checked)
                {
                    switch (rb.Name)
                    {
                        case "rbLive":
                            panelLive.Visible = true;
                            panelStatistics.Visible = false;
                            panelLive.Invalidate();
                            break;
                        case "rbStatistics":
                            panelStatistics.Visible = true;
                            panelLive.Visible = false;
                            panelStatistics.Invalidate();
                            break;
                    }
                }
            }
        }
        public override void SetDynamicValues(KavSet NewData)
        {
            // The sample is logged before the base class distributes it to the elements and
            // sub-panels.
            dataLogger.log(configNew, NewData);
            base.SetDynamicValues(NewData);
        }

        public override void CheckFieldAvailability(bool ShowStatic)
        {
            UserElement SatVisibility = MyDynamicElements["SatVisibility"];

            // When no satellite visibility variable can be accessed, both view buttons are
            // disabled. Nothing here enables them again.
            if (configNew.MaximumAccess(SatVisibility.VariableNames) == Comms.ObjectMetadata.Access.None)
            {
                rbLive.Enabled = false;
                rbStatistics.Enabled = false;
            }

            base.CheckFieldAvailability(ShowStatic);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// layoutTabSelect is added before panelControls, so it sits above the filling panel in
        /// z-order and stays visible over it.
        /// </summary>
        private void InitializeComponent()
        {
            this.layoutTabSelect = new FlowLayoutPanel();
            this.rbLive = new RadioButton();
            this.rbStatistics = new RadioButton();
            this.panelControls = new Panel();
            this.layoutTabSelect.SuspendLayout();
            this.SuspendLayout();
            // 
            // layoutTabSelect
            // 
            this.layoutTabSelect.AutoSize = true;
            this.layoutTabSelect.Controls.Add(this.rbLive);
            this.layoutTabSelect.Controls.Add(this.rbStatistics);
            this.layoutTabSelect.FlowDirection = FlowDirection.RightToLeft;
            this.layoutTabSelect.Location = new System.Drawing.Point(490, 8);
            this.layoutTabSelect.Name = "layoutTabSelect";
            this.layoutTabSelect.Size = new System.Drawing.Size(131, 23);
            this.layoutTabSelect.TabIndex = 8;
            // 
            // rbLive
            // 
            this.rbLive.AutoSize = true;
            this.rbLive.Location = new System.Drawing.Point(83, 3);
            this.rbLive.Name = "rbLive";
            this.rbLive.Size = new System.Drawing.Size(45, 17);
            this.rbLive.TabIndex = 0;
            this.rbLive.TabStop = true;
            this.rbLive.Text = "Live";
            this.rbLive.UseVisualStyleBackColor = true;
            this.rbLive.CheckedChanged += new EventHandler(this.rb_CheckedChanged);
            // 
            // rbStatistics
            // 
            this.rbStatistics.AutoSize = true;
            this.rbStatistics.Location = new System.Drawing.Point(10, 3);
            this.rbStatistics.Name = "rbStatistics";
            this.rbStatistics.Size = new System.Drawing.Size(67, 17);
            this.rbStatistics.TabIndex = 1;
            this.rbStatistics.TabStop = true;
            this.rbStatistics.Text = "Statistics";
            this.rbStatistics.UseVisualStyleBackColor = true;
            this.rbStatistics.CheckedChanged += new EventHandler(this.rb_CheckedChanged);
            // 
            // panelControls
            // 
            this.panelControls.Dock = DockStyle.Fill;
            this.panelControls.Location = new System.Drawing.Point(0, 0);
            this.panelControls.Margin = new Padding(0);
            this.panelControls.Name = "panelControls";
            this.panelControls.Size = new System.Drawing.Size(632, 450);
            this.panelControls.TabIndex = 9;
            // 
            // GpsTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.layoutTabSelect);
            this.Controls.Add(this.panelControls);
            this.Name = "GpsTab";
            this.Size = new System.Drawing.Size(632, 450);
            this.layoutTabSelect.ResumeLayout(false);
            this.layoutTabSelect.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
