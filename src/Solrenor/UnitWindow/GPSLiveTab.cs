/*
 * Shows a live view of a GPS receiver (sky plot, per-channel signal bars, position and status) and
 * lets the user edit its GPS settings on the same tab. The constructor registers polled display
 * elements in MyDynamicElements and editable settings in MyStaticElements, each tied to config
 * variable names and set/get callbacks defined below. Satellite data arrives separately through
 * the GPSDataLogger events satelliteRatiosUpdated and satelliteUpdated, which feed barChart1 and
 * skyChart1. The device's gps.constellation value is mapped to a combo index, and that index
 * decides the GNSS word ("GPS" or "GNSS") used in the tab header, reset button and status text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using KAV;

using Comms;
using Solrenor.Controls;
using Solrenor.Windows;

namespace Solrenor.UnitWindow
{
	class GPSLiveTab : UserTabControl
	{
		/// <summary>
		/// Source of channel info, status strings, sample count and solution state; the Reset
		/// button also resets it.
		/// </summary>
		Comms.GPSDataLogger dataLogger;

		/// <summary>
		/// Position in degrees and metres, filled by SetGpsLocation; kept between polls, so a poll
		/// lacking one variable reuses that variable's last value.
		/// </summary>
		double MyLongitude = 0;
		double MyLatitude = 0;
		double MyAltitude = 0;

		/// <summary>
		/// Number of bar chart channels, taken from MaxSats; a value below 1 hides both satellite
		/// group boxes.
		/// </summary>
		int maxChannels = 14;

		/// <summary>
		/// Prefix word for labels and the tab header, either "GPS" or "GNSS".
		/// </summary>
		string GNSS = "GPS";
        
		/// <summary>
		/// Last applied gps.disable value; SetGPSDisabled acts only when an incoming value differs
		/// from it.
		/// </summary>
		bool GPSDisabled = false;

		internal override string CanBeVisableString
		{
			get
			{
				return "gps.maskangle";
			}
		}

		/// <summary>
		/// The input form
		/// </summary>
		/// <param name="parent">The parent config file</param>
		/// <param name="changed">The method that should be called if there is a change</param>
		public GPSLiveTab(KavSet config, HasChanged changed, GPSDataLogger data)
			: base(config)
		{
			InitializeComponent();
			MyName = "Live";
			MyChangeFunct = changed;
			dataLogger = data;

			pGPSColor.BackColor = ApplicationBranding.Branding.ColorBrand;
			pGLONASSColor.BackColor = ApplicationBranding.Branding.ColorGLONASS;

			if (configNew.ContainsKey("MaxSats"))
			{
				maxChannels = configNew["MaxSats"].Int32;
			}
			else
			{
				maxChannels = 14;
			}

			// BarEnter and BarLeave run when the pointer enters or leaves a bar, highlighting that
			// satellite on the sky chart.
			barChart1.Initialize(maxChannels, BarEnter, BarLeave);

			#region Dynamic Values
			MyDynamicElements.Add("gbLocation", new UserElement(SetGpsLocation, UserElement.pollSpeed.Normal, new[] { 
				"gps.position.longitude",
				"gps.position.latitude",
				"gps.position.height"
				}, new Control[] { gbLocation }));

			// SetGpsStatus ignores the polled data it is handed and reads ready-made strings from
			// dataLogger instead.
			MyDynamicElements.Add("gbStatus", new UserElement(SetGpsStatus, UserElement.pollSpeed.Normal, new[] { 
				"gps.status", 
				"gps.survey_progress",

				"status.text.antenna"
				}, new Control[] { gbStatus }));
			#endregion

			if (maxChannels < 1)
			{
				gbSatVisability.Visible = false;
				gbReception.Visible = false;
			}

			#region Static Values
			// With no setter or getter, this element only links bResetGPS to system.restart, so
			// its visibility and access rights (see SetOfflineMode and SetAccessRights) apply to
			// the button.
			MyStaticElements.Add("system.restart", new UserElement(null, null, new[] { "system.restart" }, new[] { "Reset" }, new Control[] { bResetGPS }));

			MyStaticElements.Add("cbMobileGPS", new UserElement(SetBool, GetBool, new[] { "gps.mobile_gps" }, null, new Control[] { cbMobileGPS }));

			MyStaticElements.Add("nudMaskAngle", new UserElement(SetMaskNumeric, GetNumeric, new[] { "gps.maskangle" }, new[] { "Mask Angle" }, new Control[] { nudMaskAngle, lMaskAngle, lMaskAngle1, gbConfig }));

			MyStaticElements.Add("nudCableDelay", new UserElement(SetNumeric, GetNumeric, new[] { "gps.cable_delay" }, new[] { "Cable Delay" }, new Control[] { nudCableDelay, lCableDelay, lCableDelay1 }));

			MyStaticElements.Add("nudLowSats", new UserElement(SetNumeric, GetNumeric, new[] { "gps.sat_count.warning" }, new[] { "Low Sats" }, new Control[] { nudLowSats, lLowSats }));

			MyStaticElements.Add("cbConstellation", new UserElement(SetConstellation, GetConstellation, new[] { "gps.constellation" }, new[] { "Constellation" }, new Control[] { cbConstellation, lConstellation }));

			// Has no controls and no getter; it only reacts to incoming gps.disable values.
			MyStaticElements.Add("DisableGPSReporting", new UserElement(SetGPSDisabled, null, new[] { "gps.disable" }, new string[] { "Disable GPS Reporting" }, new Control[0]));
			#endregion

			// Same rule as SetConstellation: a raw value of 1 is plain GPS, and any other value
			// present counts as GNSS.
			if (configNew.ContainsKey("gps.constellation") && configNew["gps.constellation"].Int32 != 1)
			{
				GNSS = "GNSS";
			}
			else
			{
				GNSS = "GPS";
			}

			dataLogger.satelliteRatiosUpdated += UpdateRatios;
			dataLogger.satelliteUpdated += UpdateSatellite;

			// Start with empty bars and a cleared sky chart until the logger raises its first
			// events.
			barChart1.DisableBars(maxChannels);
			skyChart1.Reset();
		}

		/// <summary>
		/// Acts only on a change of mode. Going offline hides the live-only groups, and keeps
		/// location and sky plot only if the logger holds samples; going online restores each group
		/// from its element's visibility or from maxChannels.
		/// </summary>
		public override void SetOfflineMode(bool offline)
		{
			if (offline != MyOfflineMode)
			{
				if (offline)
				{
					bResetGPS.Visible = false;
					gbReception.Visible = false;
					gbStatus.Visible = false;

					if (dataLogger.sampleCount == 0)
					{
						gbLocation.Visible = false;
						gbSatVisability.Visible = false;
					}
				}
				else
				{
					bResetGPS.Visible = MyStaticElements.ContainsKey("system.restart") && MyStaticElements["system.restart"].AnyVisable;
					gbReception.Visible = maxChannels >= 1;
					gbSatVisability.Visible = maxChannels >= 1;
					gbLocation.Visible = MyDynamicElements.ContainsKey("gbLocation") && MyDynamicElements["gbLocation"].AnyVisable;
					gbStatus.Visible = MyDynamicElements.ContainsKey("gbStatus") && MyDynamicElements["gbStatus"].AnyVisable;
				}
			}
			base.SetOfflineMode(offline);
		}

		/// <summary>
		/// Runs after the base rights so that, on a sub-device (non-zero system.sub_device_index),
		/// every restart variable ends with no access, which hides the reset button.
		/// </summary>
		public override void SetAccessRights()
		{
			base.SetAccessRights();

			KavElement newValue;
			if (this.configNew.TryGetValue("system.sub_device_index", out newValue))
			{
				if (newValue != null && newValue.IsValid && newValue.Int32 != 0)
				{
					foreach(string var in MyStaticElements["system.restart"].VariableNames)
					{
						MyStaticElements["system.restart"].SetAccessRights(var, KavElement.AccessType.None);
					}
				}
			}
			
		}

		/// <summary>
		/// Hidden when MaxSats is missing or not positive; otherwise shown only if the mask angle
		/// variable is accessible.
		/// </summary>
		public override bool CanShow()
		{
			KavElement value;

			if (!configNew.TryGetValue("MaxSats", out value) || value.Int32 <= 0)
			{
				return false;
			}
			return configNew.Accessable( CanBeVisableString );
		}

		#region Barchart
        void BarEnter(int SatNumber)
        {
			skyChart1.SelectedSatellite = SatNumber;
        }

        void BarLeave(int SatNumber)
        {
			// -1 clears the highlight.
			skyChart1.SelectedSatellite = -1;
        }
		#endregion

		public void UpdateSatellite(object sender, GPSSatUpdateEventArgs args)
		{
			skyChart1.UpdateSatPos(args.sat.satNumber, args.sat.azimuth, args.sat.elevation, args.sat.active, default(DateTime), false);
		}

		/// <summary>
		/// Bars are numbered from 1 in channelInfo order, and an empty slot draws a zero bar.
		/// Suspend and Resume wrap the updates so the chart repaints once, then the scroll panel is
		/// refreshed.
		/// </summary>
		public void UpdateRatios(object sender, EventArgs args)
		{
			barChart1.Suspend();

			int i = 1;
			foreach (GPSSatellite sat in dataLogger.channelInfo)
			{
				if (sat == null)
				{
					barChart1.SetHeight(i, 0, 0, false);
				}
				else
				{
					barChart1.SetHeight(i, sat.satNumber, sat.signalToNoise, sat.ephemeris);
				}

				++i;
			}
			barChart1.Resume();

			panelBarChart.Refresh();
		}

		/// <summary>
		/// Takes the combo index (0 GPS, 1 GLONASS, 2 GPS + GLONASS), not the raw device value.
		/// Only index 2 shows the colour legend. Any other index leaves GNSS as it was but still
		/// sets the chart and the texts. The low-satellite limit is raised from the designer's 13
		/// to 32.
		/// </summary>
		public void SetGNSS(int Constelation)
		{
			nudLowSats.Maximum = 32;

			try
			{
				switch (Constelation)
				{
					case 0:
					{
						GNSS = "GPS";

						pGPSColor.Visible = false;
						lGPSColor.Visible = false;
						pGLONASSColor.Visible = false;
						lGLONASSColor.Visible = false;
						break;
					}
					case 1:
						{
							GNSS = "GNSS";

							pGPSColor.Visible = false;
							lGPSColor.Visible = false;
							pGLONASSColor.Visible = false;
							lGLONASSColor.Visible = false;
							break;
						}
					case 2:
						{
							GNSS = "GNSS";

							pGPSColor.Visible = true;
							lGPSColor.Visible = true;
							pGLONASSColor.Visible = true;
							lGLONASSColor.Visible = true;

							break;
						}
				}

				skyChart1.Constellation = Constelation;

				bResetGPS.Text = "Reset " + GNSS;

				MyName = GNSS;

				BaseTabPage.Text = GNSS;
				lGPSNotUsedForTiming.Text = string.Format("{0} {1}", GNSS, lGPSNotUsedForTiming.Text);
				lGPSErrorDisbaled.Text = string.Format("{0} {1}", GNSS, lGPSErrorDisbaled.Text);
			}
			catch
			{
				
			}
		}

		/// <summary>
		/// After the base fills the numeric control, its value is copied to the sky chart so the
		/// mask circle follows device data.
		/// </summary>
		public void SetMaskNumeric(UserElement me, KavSet NewData, bool UpdateOnly)
		{
			base.SetNumeric(me, NewData, UpdateOnly);

			skyChart1.MaskAngle = (Double)((NumericUpDown)me.Controls.First()).Value;
		}

		/// <summary>
		/// Maps raw values to combo indexes: 1→0, 2→1, anything else→2 (e.g. 3 gives "GPS +
		/// GLONASS"). The combo and SetGNSS are updated only when the item text differs from
		/// OldValue. OldValue is recorded only on full loads (updateOnly false), and the change
		/// callback then compares it with the shown text. Any exception, such as an index beyond
		/// the items, is ignored.
		/// </summary>
		public void SetConstellation(UserElement me, KavSet NewData, bool updateOnly)
		{
			KavElement KE;

			if (NewData.TryGetValue(me.VariableNames.First(), out KE))
			{
				try
				{
					int tmp = KE.Int32;

					switch (tmp)
					{
						case 1:
							tmp = 0;
							break;

						case 2:
							tmp = 1;
							break;

						default:
							tmp = 2;
							break;
					}

					ComboBox box = (ComboBox)me.Controls.First();

					string ValueToSet = box.Items[tmp].ToString();

					if (me.OldValue != ValueToSet)
					{
						box.SelectedIndex = tmp;
						SetGNSS(tmp);
					}

					if (!updateOnly)
					{
						me.OldValue = ValueToSet;
					}

					MyChangeFunct(me.GetVariableNames, me.OldValue, box.Text);
				}
				catch
				{

				}
			}
		}

		/// <summary>
		/// Inverse of SetConstellation: index 2 writes 3, and index 0 writes 1.
		/// </summary>
		public void GetConstellation(UserElement me, KavSet data, bool FetchAll)
		{
			ComboBox Box = (ComboBox)me.Controls.First();

			// With no selection, only a full fetch writes a value.
			if (Box.SelectedIndex == -1)
			{
				if (FetchAll)
				{
					data.Set(me.VariableNames.First(), 0);
				}
			}
			else
			{
				// A partial fetch writes only after a baseline was recorded and the shown text has
				// moved away from it.
				if (FetchAll || ((me.OldValue != null) && (me.OldValue != Box.Text)))
				{
					data.Set(me.VariableNames.First(), Box.SelectedIndex + 1);
				}
			}
		}

		/// <summary>
		/// When disabled, shows the two warning labels, marks the tab header "(Disabled)" and
		/// disables every static element's controls. When re-enabled, it restores the header and
		/// leaves control availability to CheckFieldAvailability(false).
		/// </summary>
		public void SetGPSDisabled(UserElement me, KavSet NewData, bool UpdateOnly)
		{
			KavElement KE;

			if (NewData.TryGetValue(me.VariableNames.First(), out KE))
			{
				try
				{
					var Disable = KE.Bool;

					if (GPSDisabled != Disable)
					{
						GPSDisabled = Disable;
						lGPSNotUsedForTiming.Visible = GPSDisabled;
						lGPSErrorDisbaled.Visible = GPSDisabled;
						// If it is wired up, change the tab header to display this has been disabled.
						if (this.BaseTabPage != null)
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
						if (GPSDisabled)
						{
							// Disable all static elements that may be activly displayed.
							foreach (KeyValuePair<string, UserElement> KVP in MyStaticElements)
							{
								if (KVP.Value.Controls != null)
								{
									foreach (Control C in KVP.Value.Controls)
									{
										C.Enabled = false;
									}
								}
							}
						}
						else
						{
							CheckFieldAvailability(false);
						}
					}
				}
				catch
				{

				}
			}
		}

        /// <summary>
        /// Writes GPS status string
        /// </summary>
		public void SetGpsStatus(UserElement me, KavSet DynamicData, bool UpdateOnly)
        {
			bool displayTTM = configNew[ "system.protocol_version" ].Int32 == 1;	// Firmware version 1 display is different
			if (displayTTM)
			{
				bool isTTM = configNew["system.is_ttm"].Bool;
			}
            // Produces "<GNSS> <status>", with " (<survey>)" added only when a survey string
            // exists.
            lAlmanac.Text      = dataLogger.gpsSurveyString == null ?
				string.Format( "{0} {1}", GNSS, dataLogger.gpsStatusString ) :
				string.Format( "{0} {1} ({2})", GNSS, dataLogger.gpsStatusString, dataLogger.gpsSurveyString );
            lAntennaStatus.Text = dataLogger.gpsAntennaString;
        }

        /// <summary>
        /// The last part of each variable name picks the field. Latitude and longitude are raw
        /// counts of 3,600,000 per degree (e.g. 185,400,000 → 51.5°), and height is in hundredths
        /// of a metre (12345 → 123.45 m). A value of exactly 0 is labelled S or W. The text is
        /// shown only once the logger has seen a solution.
        /// </summary>
        public void SetGpsLocation(UserElement me, KavSet DynamicData, bool UpdateOnly)
        {
            try
            {
				foreach (string varName in me.VariableNames)
				{
					KavElement lKE;
					if (DynamicData.TryGetValue(varName, out lKE))
					{
						var subName = varName.Split('.').Last();
						switch (subName)
						{
							case "longitude":
								MyLongitude = (double)lKE.Int32 / 3600000;
								break;
							case "latitude":
								MyLatitude = (double)lKE.Int32 / 3600000;
								break;
							case "height":
								MyAltitude = (double)lKE.Int32 / 100;
								break;
						}
					}
				}
                if (dataLogger.gpsSolutionSeen)
				{
					lLocation.Text = string.Format("{0} {1}, {2} {3}, elev {4:F1} m",
						GPSDataLogger.ToDegMin(MyLatitude),
						Math.Sign(MyLatitude) > 0 ? "N" : "S",
						GPSDataLogger.ToDegMin(MyLongitude),
						Math.Sign(MyLongitude) > 0 ? "E" : "W",
						Math.Round(MyAltitude, 2)
						);
				}
				else
				{
					lLocation.Text = "Unknown";
				}
			}
            catch
            {

            }
        }

		#region events

		#region UI

		internal override void nudValueChanged(object sender, EventArgs e)
		{
			base.nudValueChanged(sender, e);
		}
		/// <summary>
		/// Forwards for change tracking, then moves the sky chart mask while the user edits, before
		/// any device round trip.
		/// </summary>
		private void nudMask_ValueChanged(object sender, EventArgs e)
		{
			NumericUpDown nud = (NumericUpDown)sender;
			this.nudValueChanged(sender, e);
			skyChart1.MaskAngle = (Double)nud.Value;
		}

		/// <summary>
		/// Sends system.restart = 0x55 and shows the busy dialog modally. The continuation is
		/// marshalled to the UI thread through Invoke. On OK it closes the dialog, clears the sky
		/// chart, resets the logger to its channel count, ignores updates for 20 seconds and
		/// rewrites the status label itself. Otherwise the dialog shows an error. The dialog is
		/// disposed once ShowDialog returns, and nothing happens without a dispatcher.
		/// </summary>
		private void bResetGPS_Click(object sender, EventArgs e)
		{
			Dispatcher dispatcher = GetDispatcher();
			if (dispatcher != null)
			{
				using (CommsActionInProgress Busy = new CommsActionInProgress(dispatcher))
				{
					KavSet set = new KavSet();
					set.Set("system.restart", 0x55);
					var task = dispatcher.Set(set);
					task.ContinueWith(x =>
						{
							this.Invoke(new MethodInvoker(delegate()
							{
								if (x.Result == Comms.Result.OK)
								{
									Busy.Close();
									if (skyChart1 != null)
									{
										skyChart1.Reset();
									}
									dataLogger.reset( dataLogger.MaxChannels );

									dataLogger.ignoreUpdatesUntil = DateTime.Now.AddSeconds(20);

									//We won't get an update for the new status, so lets overwrite it
									lAlmanac.Text = string.Format("{0} {1}", GNSS, dataLogger.gpsStatusString);
								}
								else
								{
									Busy.Result(string.Format("Error sending {0} reset request.", GNSS));
								}

							}));
						});

					Busy.ShowDialog(this);
				}
			}
		}

		/// <summary>
		/// The chart lives inside a scrolling panel and is redrawn on each scroll.
		/// </summary>
		private void panelBarChart_Scroll(object sender, ScrollEventArgs e)
		{
			barChart1.Refresh();
		}

		internal override void cbSelectedIndexChanged(object sender, EventArgs e)
		{
			base.cbSelectedIndexChanged(sender, e);
		}

		private void cbCheckChanged(object sender, EventArgs e)
		{
			base.cbCheckedChanged(sender, e);
		}
		#endregion
		#endregion

		#region Designer

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Releases the designer container when it exists, then lets the base dispose child
			// controls.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lGPSErrorDisbaled = new System.Windows.Forms.Label();
			this.lGPSNotUsedForTiming = new System.Windows.Forms.Label();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.bResetGPS = new System.Windows.Forms.Button();
			this.gbConfig = new System.Windows.Forms.GroupBox();
			this.cbMobileGPS = new System.Windows.Forms.CheckBox();
			this.lConstellation = new System.Windows.Forms.Label();
			this.cbConstellation = new System.Windows.Forms.ComboBox();
			this.lLowSats = new System.Windows.Forms.Label();
			this.nudLowSats = new System.Windows.Forms.NumericUpDown();
			this.lMaskAngle1 = new System.Windows.Forms.Label();
			this.lCableDelay1 = new System.Windows.Forms.Label();
			this.lCableDelay = new System.Windows.Forms.Label();
			this.nudCableDelay = new System.Windows.Forms.NumericUpDown();
			this.lMaskAngle = new System.Windows.Forms.Label();
			this.nudMaskAngle = new System.Windows.Forms.NumericUpDown();
			this.gbStatus = new System.Windows.Forms.GroupBox();
			this.lAlmanac = new System.Windows.Forms.Label();
			this.lAntennaStatus = new System.Windows.Forms.Label();
			this.gbLocation = new System.Windows.Forms.GroupBox();
			this.lLocation = new System.Windows.Forms.Label();
			this.gbSatVisability = new System.Windows.Forms.GroupBox();
			this.skyChart1 = new Solrenor.Controls.SkyChart();
			this.lGLONASSColor = new System.Windows.Forms.Label();
			this.pGLONASSColor = new System.Windows.Forms.Panel();
			this.lGPSColor = new System.Windows.Forms.Label();
			this.pGPSColor = new System.Windows.Forms.Panel();
			this.gbReception = new System.Windows.Forms.GroupBox();
			this.panelBarChart = new System.Windows.Forms.Panel();
			this.barChart1 = new Solrenor.Controls.barChart();
			this.layoutLHS = new System.Windows.Forms.TableLayoutPanel();
			this.layoutRHS = new System.Windows.Forms.TableLayoutPanel();
			this.flowLayoutPanel1.SuspendLayout();
			this.gbConfig.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudLowSats)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCableDelay)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudMaskAngle)).BeginInit();
			this.gbStatus.SuspendLayout();
			this.gbLocation.SuspendLayout();
			this.gbSatVisability.SuspendLayout();
			this.gbReception.SuspendLayout();
			this.panelBarChart.SuspendLayout();
			this.layoutLHS.SuspendLayout();
			this.layoutRHS.SuspendLayout();
			this.SuspendLayout();
			// 
			// lGPSErrorDisbaled
			// 
			this.lGPSErrorDisbaled.AutoSize = true;
			this.lGPSErrorDisbaled.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lGPSErrorDisbaled.ForeColor = System.Drawing.Color.Red;
			this.lGPSErrorDisbaled.Location = new System.Drawing.Point(334, 418);
			this.lGPSErrorDisbaled.Name = "lGPSErrorDisbaled";
			this.lGPSErrorDisbaled.Size = new System.Drawing.Size(184, 20);
			this.lGPSErrorDisbaled.TabIndex = 10;
			this.lGPSErrorDisbaled.Text = "Error messages disabled";
			this.lGPSErrorDisbaled.Visible = false;
			// 
			// lGPSNotUsedForTiming
			// 
			this.lGPSNotUsedForTiming.AutoSize = true;
			this.lGPSNotUsedForTiming.BackColor = System.Drawing.Color.Transparent;
			this.lGPSNotUsedForTiming.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lGPSNotUsedForTiming.ForeColor = System.Drawing.Color.Red;
			this.lGPSNotUsedForTiming.Location = new System.Drawing.Point(334, 393);
			this.lGPSNotUsedForTiming.Name = "lGPSNotUsedForTiming";
			this.lGPSNotUsedForTiming.Size = new System.Drawing.Size(142, 20);
			this.lGPSNotUsedForTiming.TabIndex = 9;
			this.lGPSNotUsedForTiming.Text = "Not used for timing";
			this.lGPSNotUsedForTiming.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lGPSNotUsedForTiming.Visible = false;
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.bResetGPS);
			this.flowLayoutPanel1.Location = new System.Drawing.Point(2, 314);
			this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(298, 36);
			this.flowLayoutPanel1.TabIndex = 8;
			// 
			// bResetGPS
			// 
			this.bResetGPS.Location = new System.Drawing.Point(3, 3);
			this.bResetGPS.Name = "bResetGPS";
			this.bResetGPS.Size = new System.Drawing.Size(90, 30);
			this.bResetGPS.TabIndex = 8;
			this.bResetGPS.Text = "Reset GPS";
			this.bResetGPS.UseVisualStyleBackColor = true;
			this.bResetGPS.Click += new System.EventHandler(this.bResetGPS_Click);
			// 
			// gbConfig
			// 
			this.gbConfig.AutoSize = true;
			this.gbConfig.Controls.Add(this.cbMobileGPS);
			this.gbConfig.Controls.Add(this.lConstellation);
			this.gbConfig.Controls.Add(this.cbConstellation);
			this.gbConfig.Controls.Add(this.lLowSats);
			this.gbConfig.Controls.Add(this.nudLowSats);
			this.gbConfig.Controls.Add(this.lMaskAngle1);
			this.gbConfig.Controls.Add(this.lCableDelay1);
			this.gbConfig.Controls.Add(this.lCableDelay);
			this.gbConfig.Controls.Add(this.nudCableDelay);
			this.gbConfig.Controls.Add(this.lMaskAngle);
			this.gbConfig.Controls.Add(this.nudMaskAngle);
			this.gbConfig.Location = new System.Drawing.Point(3, 346);
			this.gbConfig.MinimumSize = new System.Drawing.Size(320, 97);
			this.gbConfig.Name = "gbConfig";
			this.gbConfig.Size = new System.Drawing.Size(320, 101);
			this.gbConfig.TabIndex = 6;
			this.gbConfig.TabStop = false;
			this.gbConfig.Text = "Settings";
			// 
			// cbMobileGPS
			// 
			this.cbMobileGPS.AutoSize = true;
			this.cbMobileGPS.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cbMobileGPS.Location = new System.Drawing.Point(195, 47);
			this.cbMobileGPS.Name = "cbMobileGPS";
			this.cbMobileGPS.Size = new System.Drawing.Size(82, 17);
			this.cbMobileGPS.TabIndex = 10;
			this.cbMobileGPS.Text = "Mobile GPS";
			this.cbMobileGPS.UseVisualStyleBackColor = true;
			this.cbMobileGPS.CheckedChanged += new System.EventHandler(this.cbCheckChanged);
			// 
			// lConstellation
			// 
			this.lConstellation.AutoSize = true;
			this.lConstellation.Location = new System.Drawing.Point(2, 74);
			this.lConstellation.Name = "lConstellation";
			this.lConstellation.Size = new System.Drawing.Size(67, 13);
			this.lConstellation.TabIndex = 9;
			this.lConstellation.Text = "Constellation";
			// 
			// cbConstellation
			// 
			this.cbConstellation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbConstellation.FormattingEnabled = true;
			this.cbConstellation.Items.AddRange(new object[] {
            "GPS",
            "GLONASS",
            "GPS + GLONASS"});
			this.cbConstellation.Location = new System.Drawing.Point(71, 71);
			this.cbConstellation.Name = "cbConstellation";
			this.cbConstellation.Size = new System.Drawing.Size(108, 21);
			this.cbConstellation.TabIndex = 8;
			this.cbConstellation.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
			// 
			// lLowSats
			// 
			this.lLowSats.AutoSize = true;
			this.lLowSats.Location = new System.Drawing.Point(186, 22);
			this.lLowSats.Name = "lLowSats";
			this.lLowSats.Size = new System.Drawing.Size(72, 13);
			this.lLowSats.TabIndex = 7;
			this.lLowSats.Text = "Low Satellites";
			// 
			// nudLowSats
			// 
			this.nudLowSats.Location = new System.Drawing.Point(264, 20);
			this.nudLowSats.Maximum = new decimal(new int[] {
            13,
            0,
            0,
            0});
			this.nudLowSats.Name = "nudLowSats";
			this.nudLowSats.Size = new System.Drawing.Size(50, 20);
			this.nudLowSats.TabIndex = 6;
			this.nudLowSats.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudLowSats.ValueChanged += new System.EventHandler(this.nudValueChanged);
			// 
			// lMaskAngle1
			// 
			this.lMaskAngle1.AutoSize = true;
			this.lMaskAngle1.Location = new System.Drawing.Point(131, 22);
			this.lMaskAngle1.Name = "lMaskAngle1";
			this.lMaskAngle1.Size = new System.Drawing.Size(45, 13);
			this.lMaskAngle1.TabIndex = 5;
			this.lMaskAngle1.Text = "degrees";
			// 
			// lCableDelay1
			// 
			this.lCableDelay1.AutoSize = true;
			this.lCableDelay1.Location = new System.Drawing.Point(131, 48);
			this.lCableDelay1.Name = "lCableDelay1";
			this.lCableDelay1.Size = new System.Drawing.Size(18, 13);
			this.lCableDelay1.TabIndex = 4;
			this.lCableDelay1.Text = "ns";
			// 
			// lCableDelay
			// 
			this.lCableDelay.AutoSize = true;
			this.lCableDelay.Location = new System.Drawing.Point(6, 48);
			this.lCableDelay.Name = "lCableDelay";
			this.lCableDelay.Size = new System.Drawing.Size(64, 13);
			this.lCableDelay.TabIndex = 3;
			this.lCableDelay.Text = "Cable Delay";
			// 
			// nudCableDelay
			// 
			this.nudCableDelay.Location = new System.Drawing.Point(71, 46);
			this.nudCableDelay.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
			this.nudCableDelay.Name = "nudCableDelay";
			this.nudCableDelay.Size = new System.Drawing.Size(57, 20);
			this.nudCableDelay.TabIndex = 2;
			this.nudCableDelay.Value = new decimal(new int[] {
            120,
            0,
            0,
            0});
			this.nudCableDelay.ValueChanged += new System.EventHandler(this.nudValueChanged);
			// 
			// lMaskAngle
			// 
			this.lMaskAngle.AutoSize = true;
			this.lMaskAngle.Location = new System.Drawing.Point(6, 22);
			this.lMaskAngle.Name = "lMaskAngle";
			this.lMaskAngle.Size = new System.Drawing.Size(63, 13);
			this.lMaskAngle.TabIndex = 1;
			this.lMaskAngle.Text = "Mask Angle";
			// 
			// nudMaskAngle
			// 
			this.nudMaskAngle.Location = new System.Drawing.Point(71, 20);
			this.nudMaskAngle.Maximum = new decimal(new int[] {
            90,
            0,
            0,
            0});
			this.nudMaskAngle.Name = "nudMaskAngle";
			this.nudMaskAngle.Size = new System.Drawing.Size(57, 20);
			this.nudMaskAngle.TabIndex = 0;
			this.nudMaskAngle.Value = new decimal(new int[] {
            90,
            0,
            0,
            0});
			this.nudMaskAngle.ValueChanged += new System.EventHandler(this.nudMask_ValueChanged);
			// 
			// gbStatus
			// 
			this.gbStatus.Controls.Add(this.lAlmanac);
			this.gbStatus.Controls.Add(this.lAntennaStatus);
			this.gbStatus.Location = new System.Drawing.Point(3, 245);
			this.gbStatus.MinimumSize = new System.Drawing.Size(298, 64);
			this.gbStatus.Name = "gbStatus";
			this.gbStatus.Size = new System.Drawing.Size(298, 64);
			this.gbStatus.TabIndex = 4;
			this.gbStatus.TabStop = false;
			this.gbStatus.Text = "Status";
			// 
			// lAlmanac
			// 
			this.lAlmanac.AutoSize = true;
			this.lAlmanac.Location = new System.Drawing.Point(6, 40);
			this.lAlmanac.Name = "lAlmanac";
			this.lAlmanac.Size = new System.Drawing.Size(48, 13);
			this.lAlmanac.TabIndex = 2;
			this.lAlmanac.Text = "Almanac";
			// 
			// lAntennaStatus
			// 
			this.lAntennaStatus.AutoSize = true;
			this.lAntennaStatus.Location = new System.Drawing.Point(6, 20);
			this.lAntennaStatus.Name = "lAntennaStatus";
			this.lAntennaStatus.Size = new System.Drawing.Size(47, 13);
			this.lAntennaStatus.TabIndex = 1;
			this.lAntennaStatus.Text = "Antenna";
			// 
			// gbLocation
			// 
			this.gbLocation.Controls.Add(this.lLocation);
			this.gbLocation.Location = new System.Drawing.Point(3, 194);
			this.gbLocation.MinimumSize = new System.Drawing.Size(298, 45);
			this.gbLocation.Name = "gbLocation";
			this.gbLocation.Size = new System.Drawing.Size(298, 45);
			this.gbLocation.TabIndex = 3;
			this.gbLocation.TabStop = false;
			this.gbLocation.Text = "Location";
			// 
			// lLocation
			// 
			this.lLocation.AutoSize = true;
			this.lLocation.Location = new System.Drawing.Point(6, 20);
			this.lLocation.Name = "lLocation";
			this.lLocation.Size = new System.Drawing.Size(48, 13);
			this.lLocation.TabIndex = 0;
			this.lLocation.Text = "Location";
			// 
			// gbSatVisability
			// 
			this.gbSatVisability.Controls.Add(this.skyChart1);
			this.gbSatVisability.Controls.Add(this.lGLONASSColor);
			this.gbSatVisability.Controls.Add(this.pGLONASSColor);
			this.gbSatVisability.Controls.Add(this.lGPSColor);
			this.gbSatVisability.Controls.Add(this.pGPSColor);
			this.gbSatVisability.Location = new System.Drawing.Point(3, 3);
			this.gbSatVisability.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
			this.gbSatVisability.MinimumSize = new System.Drawing.Size(320, 340);
			this.gbSatVisability.Name = "gbSatVisability";
			this.gbSatVisability.Size = new System.Drawing.Size(320, 340);
			this.gbSatVisability.TabIndex = 3;
			this.gbSatVisability.TabStop = false;
			this.gbSatVisability.Text = "Satellite Visibility";
			// 
			// skyChart1
			// 
			this.skyChart1.BackColor = System.Drawing.Color.Transparent;
			this.skyChart1.Constellation = 2;
			this.skyChart1.Location = new System.Drawing.Point(15, 18);
			this.skyChart1.MaskAngle = 0D;
			this.skyChart1.Name = "skyChart1";
			this.skyChart1.SelectedSatellite = 0;
			this.skyChart1.ShowHorizon = true;
			this.skyChart1.ShowSatellites = true;
			this.skyChart1.ShowTrails = true;
			this.skyChart1.Size = new System.Drawing.Size(290, 290);
			this.skyChart1.TabIndex = 5;
			// 
			// lGLONASSColor
			// 
			this.lGLONASSColor.AutoSize = true;
			this.lGLONASSColor.Location = new System.Drawing.Point(192, 317);
			this.lGLONASSColor.Name = "lGLONASSColor";
			this.lGLONASSColor.Size = new System.Drawing.Size(58, 13);
			this.lGLONASSColor.TabIndex = 4;
			this.lGLONASSColor.Text = "GLONASS";
			this.lGLONASSColor.Visible = false;
			// 
			// pGLONASSColor
			// 
			this.pGLONASSColor.BackColor = System.Drawing.Color.Indigo;
			this.pGLONASSColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pGLONASSColor.Location = new System.Drawing.Point(167, 313);
			this.pGLONASSColor.Name = "pGLONASSColor";
			this.pGLONASSColor.Size = new System.Drawing.Size(20, 21);
			this.pGLONASSColor.TabIndex = 3;
			this.pGLONASSColor.Visible = false;
			// 
			// lGPSColor
			// 
			this.lGPSColor.AutoSize = true;
			this.lGPSColor.Location = new System.Drawing.Point(101, 317);
			this.lGPSColor.Name = "lGPSColor";
			this.lGPSColor.Size = new System.Drawing.Size(29, 13);
			this.lGPSColor.TabIndex = 2;
			this.lGPSColor.Text = "GPS";
			this.lGPSColor.Visible = false;
			// 
			// pGPSColor
			// 
			this.pGPSColor.BackColor = System.Drawing.Color.DarkCyan;
			this.pGPSColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pGPSColor.Location = new System.Drawing.Point(76, 312);
			this.pGPSColor.Name = "pGPSColor";
			this.pGPSColor.Size = new System.Drawing.Size(20, 21);
			this.pGPSColor.TabIndex = 1;
			this.pGPSColor.Visible = false;
			// 
			// gbReception
			// 
			this.gbReception.Controls.Add(this.panelBarChart);
			this.gbReception.Location = new System.Drawing.Point(3, 3);
			this.gbReception.MinimumSize = new System.Drawing.Size(298, 185);
			this.gbReception.Name = "gbReception";
			this.gbReception.Size = new System.Drawing.Size(298, 185);
			this.gbReception.TabIndex = 2;
			this.gbReception.TabStop = false;
			this.gbReception.Text = "Satellite Signal Reception";
			// 
			// panelBarChart
			// 
			this.panelBarChart.AutoScroll = true;
			this.panelBarChart.Controls.Add(this.barChart1);
			this.panelBarChart.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelBarChart.Location = new System.Drawing.Point(3, 16);
			this.panelBarChart.Name = "panelBarChart";
			this.panelBarChart.Size = new System.Drawing.Size(292, 166);
			this.panelBarChart.TabIndex = 1;
			this.panelBarChart.Scroll += new System.Windows.Forms.ScrollEventHandler(this.panelBarChart_Scroll);
			// 
			// barChart1
			// 
			this.barChart1.AutoSize = true;
			this.barChart1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.barChart1.BackColor = System.Drawing.Color.White;
			this.barChart1.ForeColor = System.Drawing.Color.White;
			this.barChart1.Location = new System.Drawing.Point(2, -2);
			this.barChart1.Margin = new System.Windows.Forms.Padding(4);
			this.barChart1.Name = "barChart1";
			this.barChart1.Size = new System.Drawing.Size(290, 147);
			this.barChart1.TabIndex = 0;
			// 
			// layoutLHS
			// 
			this.layoutLHS.ColumnCount = 1;
			this.layoutLHS.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutLHS.Controls.Add(this.gbSatVisability, 0, 0);
			this.layoutLHS.Controls.Add(this.gbConfig, 0, 1);
			this.layoutLHS.Location = new System.Drawing.Point(0, 0);
			this.layoutLHS.Margin = new System.Windows.Forms.Padding(0);
			this.layoutLHS.Name = "layoutLHS";
			this.layoutLHS.RowCount = 2;
			this.layoutLHS.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutLHS.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutLHS.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.layoutLHS.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.layoutLHS.Size = new System.Drawing.Size(326, 450);
			this.layoutLHS.TabIndex = 11;
			// 
			// layoutRHS
			// 
			this.layoutRHS.ColumnCount = 1;
			this.layoutRHS.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutRHS.Controls.Add(this.gbReception, 0, 0);
			this.layoutRHS.Controls.Add(this.gbLocation, 0, 1);
			this.layoutRHS.Controls.Add(this.gbStatus, 0, 2);
			this.layoutRHS.Controls.Add(this.flowLayoutPanel1, 0, 3);
			this.layoutRHS.Location = new System.Drawing.Point(326, 34);
			this.layoutRHS.Margin = new System.Windows.Forms.Padding(0);
			this.layoutRHS.Name = "layoutRHS";
			this.layoutRHS.RowCount = 4;
			this.layoutRHS.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutRHS.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutRHS.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutRHS.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutRHS.Size = new System.Drawing.Size(304, 352);
			this.layoutRHS.TabIndex = 13;
			// 
			// GPSLiveTab
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.layoutRHS);
			this.Controls.Add(this.layoutLHS);
			this.Controls.Add(this.lGPSErrorDisbaled);
			this.Controls.Add(this.lGPSNotUsedForTiming);
			this.Name = "GPSLiveTab";
			this.Size = new System.Drawing.Size(632, 450);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.gbConfig.ResumeLayout(false);
			this.gbConfig.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudLowSats)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCableDelay)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudMaskAngle)).EndInit();
			this.gbStatus.ResumeLayout(false);
			this.gbStatus.PerformLayout();
			this.gbLocation.ResumeLayout(false);
			this.gbLocation.PerformLayout();
			this.gbSatVisability.ResumeLayout(false);
			this.gbSatVisability.PerformLayout();
			this.gbReception.ResumeLayout(false);
			this.panelBarChart.ResumeLayout(false);
			this.panelBarChart.PerformLayout();
			this.layoutLHS.ResumeLayout(false);
			this.layoutLHS.PerformLayout();
			this.layoutRHS.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		IContainer components;
		GroupBox gbReception;
		GroupBox gbLocation;
		GroupBox gbStatus;
		barChart barChart1;
		Label lLocation;
		Label lAlmanac;
		Label lAntennaStatus;
		#endregion
		private FlowLayoutPanel flowLayoutPanel1;
		private Button bResetGPS;
        private Panel panelBarChart;
		private Label lGPSNotUsedForTiming;
		private Label lGPSErrorDisbaled;
        private NumericUpDown nudMaskAngle;
        private Label lMaskAngle;
        private NumericUpDown nudCableDelay;
        private Label lCableDelay;
        private Label lCableDelay1;
        private Label lMaskAngle1;
		private NumericUpDown nudLowSats;
		private Label lLowSats;
		private ComboBox cbConstellation;
		private Label lConstellation;
		private CheckBox cbMobileGPS;
		private GroupBox gbConfig;
		private GroupBox gbSatVisability;
		private Panel pGPSColor;
		private Label lGPSColor;
		private Panel pGLONASSColor;
		private Label lGLONASSColor;
		private SkyChart skyChart1;
		private TableLayoutPanel layoutLHS;
		private TableLayoutPanel layoutRHS;
    }
}
