/*
 * Builds a settings tab that shows a clock unit's UTC and local time, its system information and
 * alarms, its local offset and daylight-saving rules, and the priority order of its time sources.
 * The constructor registers named UserElement entries in the base class's static and dynamic
 * tables. Each entry pairs config keys with a Set callback that pushes received KavSet values into
 * controls, and editable entries add a Get callback that writes control values back into a KavSet.
 * Control handlers report edits through MyChangeFunct as old/new strings. Offline mode replaces
 * polled clock data with a local one-second timer.
 */
using Comms;
using KAV;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Solrenor.Controls;
using Solrenor.Windows;

namespace Solrenor.UnitWindow
{
	internal class TimeTab : UserTabControl
	{
		/// <summary>
		/// Full "source.&lt;name&gt;.priority" keys the unit exposes, kept in discovery order; the
		/// combo box items, the tuple indexes in SetSourcePriority and the key lookup in
		/// GetSourcePriority all rely on this order.
		/// </summary>
		List<string> PriorityObjects = new List<string>();
		
		/// <summary>
		/// Transition rules built by SetDaylightSaving from a TimeZoneInfo adjustment rule and
		/// pushed into dstStart and dstEnd.
		/// </summary>
		TimeOnOff MyTimeOn;
		TimeOnOff MyTimeOff;
		
		/// <summary>
		/// Current face shown for each clock; OnLocalClick and OnUtcClick advance these and switch
		/// between the digital and analog controls.
		/// </summary>
		ClockType LocalType = ClockType.Digital24;
		ClockType UTCtype = ClockType.Digital24;

		/// <summary>
		/// True when system.protocol_version is 1; this keeps the test-source controls visible and
		/// changes the year cut-off for "time not available".
		/// </summary>
		bool isRCM;
		Timer fakeTicker;
		string gpsVersion;
		string GNSS;
		int lbStatusMaxHeadingWidth;
		/// <summary>
		/// Set while code changes priority combo selections itself, so cbPriority_SelectChange does
		/// not react to its own changes.
		/// </summary>
		bool ignorecbPriority = false;
		/// <summary>
		/// Grown in SetStatus to the longest heading length plus 11 characters.
		/// </summary>
		int spacing = 20;	// Eg "Eth Firmware: "
		/// <summary>
		/// Latest clock.force_in_sync value, captured in SetStaticValues and read by SetTestState
		/// for the armed-state text.
		/// </summary>
		bool forceSyncMode = false;

		public TimeTab(string name, KavSet config, HasChanged changed) : base(config)
		{
			InitializeComponent();
			MyName = name;
			MyChangeFunct = changed;
			// configNew is read here and not the config argument; both appear to refer to the same
			// set, since later checks mix them.
			isRCM = configNew["system.protocol_version"].Int32 == 1;
			dstStart.setup(MyChangeFunct);
			dstEnd.setup(MyChangeFunct);
			KavElement ver;
			if (config.TryGetValue("gps.version", out ver))
			{
				gpsVersion = ver.String;
				// The label is "GPS" unless the version starts with "c" and gps.constellation is
				// not 1; for example version "c2" with constellation 2 gives "GNSS". If
				// gps.version is missing, both fields stay null and SetStatus adds no version row.
				if (gpsVersion.StartsWith("c") == false || (config.TryGetValue("gps.constellation", out ver) && ver.Int32 == 1))
					GNSS = "GPS";
				else
					GNSS = "GNSS";
			}

			MyPrintExclude.AddRange(new string[] { "system.unitname", "system.model", "system.product_code", "host.serial_number", "system.serial_number", "host.version", "system.version" });

			// The six keys must stay in year, month, day, hour, minute, second order, because
			// SetTime reads them by position. The control order matters too: SetTime treats
			// Controls[0] as the digital clock, Controls[1] as the analog clock and Controls[2] as
			// the date label.
			MyDynamicElements.Add("UTCanalogTime", new UserElement(SetTime, UserElement.pollSpeed.Medium, new String[] { "time.utc.year", "time.utc.month", "time.utc.day", "time.utc.hour",
				"time.utc.minute", "time.utc.second" }, new Control[] { UTCdigitalTime, UTCanalogTime, lUTCdate, lUTCtime, gbTime }));

			MyDynamicElements.Add("LocalAnalogTime", new UserElement(SetTime, UserElement.pollSpeed.Medium, new String[] { "time.local.year", "time.local.month", "time.local.day", "time.local.hour",
				"time.local.minute", "time.local.second" }, new Control[] { LocalDigitalTime, LocalAnalogTime, lLocalDate, lLocalTime }));

			// Two entries route to SetTestState: the test state and time are polled fast, while
			// the UTC offset is polled slowly.
			MyDynamicElements.Add("TestStateFast", new UserElement(SetTestState, UserElement.pollSpeed.Fast, new String[] {"source.test.state","source.test.time" }));
			MyDynamicElements.Add("TestStateSlow", new UserElement(SetTestState, UserElement.pollSpeed.Slow, new String[] { "time.utc.offset" }));

			List<string> sysinfo = new List<string>(new String[] { "system.unitname", "system.model", "system.product_code", "system.serial_number", "system.version", "host.version" });
			if(config.Accessable("host.serial_number"))
				sysinfo.Add("host.serial_number");
			MyStaticElements.Add("system.status", new UserElement(null, null, sysinfo.ToArray(), new String[] { "System Information" }));

			// The status keys start with every alarms.active flag; SetStatus turns any true flag
			// into an alarm line through its default branch, while the fixed keys after it become
			// heading/value rows.
			List<string> status = configNew.GetKeyList("alarms.active");
			status.AddRange(new List<string>() { "system.status" , "system.unitname", "user.own.name",
				"system.model", "system.product_code", "host.serial_number", "system.serial_number", "host.version", "system.version" });

			if(configNew.ContainsKey("time.utc.offset"))
				status.Add("time.utc.offset");
			MyDynamicElements.Add("lInfoName", new UserElement(SetStatus, UserElement.pollSpeed.Fast, status.ToArray(), new Control[] { lbStatus }));

			// Both offsets are minutes from UTC, and the controls convert them to and from a combo
			// index (see SetLxtOffset).
			MyStaticElements.Add("LxtOffset", new UserElement(SetLxtOffset, GetLxtOffset, new String[] { "localtime.lst_offset", "localtime.ldt_offset"},
				new String[] { "Local Time Offset", "Daylight Saving Offset" },
				new Control[] { nudDaylightSaving, cbLstOffset, cbDstObserved, bLookupTimezone, lDaylightSavings, lStdTimeIs, gbLocalization }));

			MyStaticElements.Add("cbDstSameDay", new UserElement(SetDstSameDay, null, new String[] { "localtime.ldt_on.day_of_week", "localtime.ldt_off.day_of_week" }, new string[0], new Control[] { cbDstSameDay}));

			MyStaticElements.Add("dstStart", new UserElement(SetDaylightSavings, GetDaylightSavings, new String[] { "localtime.ldt_on.month", "localtime.ldt_on.day_of_week",
				"localtime.ldt_on.instance", "localtime.ldt_on.time.hour", "localtime.ldt_on.time.minute" }, new String[] { "Daylight Saving Begins on" }, new Control[] { dstStart, lStart }));

			MyStaticElements.Add("dstEnd", new UserElement(SetDaylightSavings, GetDaylightSavings, new String[] {"localtime.ldt_off.month", "localtime.ldt_off.day_of_week",
				"localtime.ldt_off.instance", "localtime.ldt_off.time.hour", "localtime.ldt_off.time.minute"}, new String[] { "Daylight Saving Ends on"},
				new Control[] { dstEnd, lEnd }));

			// Only sources whose priority key is accessible take part, so the number of combo
			// boxes equals the number of keys found here. When none are found, the priority row is
			// hidden and no cbSourcePriority element is registered.
			foreach (string obj in new string[] { "trimble", "irig", "ptp", "ntp" , "test"})
				if (configNew.Accessable(String.Format("source.{0}.priority", obj)))
					PriorityObjects.Add(String.Format("source.{0}.priority", obj));
			if (PriorityObjects.Count > 0)
			{
				SetupSourceOptions();
				MyStaticElements.Add("cbSourcePriority", new UserElement(SetSourcePriority, GetSourcePriority, PriorityObjects.ToArray(), null, new Control[] { flowPriority }));
				flowPriority.Visible = true;
				lPriority.Visible = true;
			}
			else
			{
				flowPriority.Visible = false;
				lPriority.Visible = false;
			}

			if (isRCM)
			{
				lTestState.Visible = true;
				lTestStatus.Visible = true;
				btnTestTime.Visible = true;
				lTest.Visible = true;
			}
			else
			{
				// For protocols other than 1, the test row appears when the test keys give any
				// access, and it is editable only when access is above Read.
				bool show = configNew.MinimumAccess(MyDynamicElements["TestStateFast"].VariableNames) != KavElement.AccessType.None;
				bool allow = configNew.MinimumAccess(MyDynamicElements["TestStateFast"].VariableNames) > KavElement.AccessType.Read;
				lTestState.Visible = show;
				lTestStatus.Visible = show;
				btnTestTime.Visible = show;
				btnTestTime.Enabled = allow;
				lTestStatus.Enabled = allow;
				lTest.Visible = show;
			}

			// The source group is shown when either of its two rows is shown.
			gbSourcePriority.Visible = lTest.Visible | lPriority.Visible;

			SetAccessRights();
			CheckFieldAvailability();

			LocalType = ClockType.Digital24;
			UTCtype = ClockType.Digital24;

			// Both faces of each clock start as 24-hour digital and share one click handler, so a
			// click on either face cycles the same ClockType field.
			UTCdigitalTime.setup(OnUtcClick, UTCtype);
			UTCanalogTime.setup(OnUtcClick, UTCtype);
			LocalDigitalTime.setup(OnLocalClick, LocalType);
			LocalAnalogTime.setup(OnLocalClick, LocalType);
		}

		/// <summary>
		/// Rebuilds the system-information list from one poll: heading/value rows from the device
		/// keys, a Status row, an optional test-source line, the GNSS version and any alarms. With
		/// UpdateOnly or offline mode, the status reads "offline" and alarm flags are skipped.
		/// </summary>
		void SetStatus(UserElement me, KavSet DynamicData, bool UpdateOnly)
		{
			KavElement ret;
			List<string> alarms = null;
			List<StatusItem> pairList = new List<StatusItem>();
			bool ethPresent = false;
			String systemSerial = "";
			String stat = "";

			if (DynamicData.TryGetValue("system.serial_number", out ret) && ret.IsValid)
			{
				systemSerial = ret.String;
			}

			// A host serial that is valid and differs from the system serial means two boards
			// report separately; headings then switch to the "Eth"/"Clock" pairs. Otherwise host.*
			// rows get an empty heading and are dropped below.
			if (DynamicData.TryGetValue("host.serial_number", out ret) && ret.IsValid && ret.String != systemSerial)
				ethPresent = true;

			if (configNew.ContainsKey("system.is_ttm") && configNew["system.is_ttm"].Bool)
				ethPresent = false;

			// A forced sync starts the alarm list, so any alarms found in the status text below
			// are not added.
			if (configNew.TryGetValue("clock.force_in_sync", out ret) && ret.Bool)
			{
				alarms = new List<String>();
				alarms.Add("Sync Forced");
			}

			foreach (string element in me.VariableNames)
			{
				if (DynamicData.TryGetValue(element, out ret))
				{
					try
					{
					
					// Device strings can carry a NUL terminator, so text from the first NUL on is
					// cut; a NUL at index 0 leaves the string untouched.
					string value = ret.String;
						int endix = value.IndexOf('\0');
						if(endix > 0)
							value = value.Substring(0, endix);
					String heading = "";
					switch (element)
					{
						case "system.unitname": heading = "Clock Name:"; break;
						case "system.serial_number": heading = ethPresent ? "Eth Serial:" : "Serial Number:"; break;
						case "host.serial_number": heading = ethPresent ? "Clock Serial:" : ""; break;
						case "system.model": heading = "Model:"; break;
						case "system.version": heading = ethPresent ? "Eth Firmware:" : "Firmware Version:"; break;
						case "host.version": heading = ethPresent ? "Clock Firmware:" : ""; break;
						case "system.product_code": heading = "Product Code:"; break;
						case "user.own.name": heading = "User:"; break;
						// The status gets no heading, so it is not added as a pair here; it is
						// split and inserted as the first row after the loop.
						case "system.status":
							if (MyOfflineMode || UpdateOnly)
								stat = "offline";
							else
								stat = value;
							break;
						case "time.utc.offset":
							heading = "UTC -> TAI offset:";
							// Offline there is no clock value, so the local
							// Comms.Helpers.LeapSeconds result is shown with its returned date
							// moved on one day, formatted as "dd MMM yyyy".
							if (MyOfflineMode)
							{
								DateTime local;
								int taiutc = Comms.Helpers.LeapSeconds(DateTime.Now, out local);
								local = local + new TimeSpan(1, 0, 0, 0);
								value = String.Format("{0} ({1})", taiutc, local.ToString("dd MMM yyyy"));
							}
							else
								GetWindow().taiUTCOffset = ret.Int32;
							break;
						default:
							// Any other key is one of the alarms.active flags; a true flag adds
							// its display text from getAlarmString.
							if (!MyOfflineMode && !UpdateOnly)
							{
								if (ret.Bool)
								{
									if (alarms == null)
										alarms = new List<string>();
									alarms.Add(getAlarmString(element));
								}
							}
							break;
					}

					// Rows with an empty heading or empty value are dropped, for example
					// host.version when ethPresent is false. Example: "Clock Firmware:" is 15
					// characters, which raises spacing to 26.
					if (heading != "" && value != "")
					{
						if (heading.Length + 11 > this.spacing)
							this.spacing = heading.Length + 11;
						pairList.Add(new StatusItem(heading, value));
					}
					}
					catch
					{
					}
				}
			}

			if(gpsVersion != null)
				pairList.Add(new StatusItem(String.Format("{0} Version", GNSS), gpsVersion));

			// Status text may carry comma-separated extras: "ok,low battery" becomes status "ok"
			// with the alarm "Low Battery" in title case. The extras are used only when no alarm
			// list exists yet from flags or forced sync.
			String[] readable = stat.Split(new char[] { ',' });
			if (readable != null && readable.Length > 1)
			{
				stat = readable[0];
				if (alarms == null)
				{
					TextInfo ti = new CultureInfo("en-US", false).TextInfo;
					for (int i = 1; i < readable.Length; i++)
					{
						if (alarms == null)
							alarms = new List<string>();
						alarms.Add(ti.ToTitleCase(readable[i]));
					}
				}
			}

			// Each insert is at index 0, so the final order is Status, the optional test line, a
			// blank spacer, then the info rows.
			pairList.Insert(0, new StatusItem(null, (string)null));
			// The test line depends on the colour SetTestState last gave lTestStatus: green
			// (armed) or red (running).
			if(lTestStatus.ForeColor == Color.Green)
				pairList.Insert(0, new StatusItem("", "Test Source Available", Color.Red));
			else if (lTestStatus.ForeColor == Color.Red)
				pairList.Insert(0, new StatusItem("", "Test Source In Use", Color.Red));
			pairList.Insert(0, new StatusItem("Status:", stat));

			if (alarms != null)
			{
				pairList.Add(new StatusItem(null, (string)null));
				pairList.Add(new StatusItem("Alarms", alarms, Color.Red));
			}

			// The list is cleared and refilled only when some row differs by StatusItem.Equals, so
			// unchanged fast polls leave the list box alone.
			bool equal = false;
			if (lbStatus.Items.Count == pairList.Count)
			{
				equal = true;
				for (int i = 0; equal && i < pairList.Count; i++)
				{
					if (!(lbStatus.Items[i] as StatusItem).Equals(pairList[i]))
						equal = false;
				}
			}

			if (!equal)
			{
				// The heading column is as wide as the widest heading plus one "X"; DrawItem and
				// MeasureItem use it as the value column's left edge.
				lbStatusMaxHeadingWidth = 0;
				foreach (var p in pairList)
				{
					Size s = TextRenderer.MeasureText(p.heading, lbStatus.Font);
					int width = s.Width;
					if (width > lbStatusMaxHeadingWidth)
						lbStatusMaxHeadingWidth = width;
				}

				// Add a little padding on the right side
				lbStatusMaxHeadingWidth += TextRenderer.MeasureText("X", lbStatus.Font).Width;

				lbStatus.SuspendLayout();
				lbStatus.Items.Clear();
				lbStatus.Items.AddRange(pairList.ToArray());
				lbStatus.ResumeLayout();
			}

		}

		/// <summary>
		/// Creates one drop-down per priority key, each listing every source name in
		/// PriorityObjects order, so a box's SelectedIndex is directly an index into
		/// PriorityObjects. The trimble key is shown as "GNSS", and the others use the middle key
		/// segment in upper case, e.g. "source.ptp.priority" gives "PTP". All boxes share the
		/// widest name's width plus 18 pixels.
		/// </summary>
		void SetupSourceOptions()
		{
			List<string> names = new List<String>();
			Graphics g = flowPriority.CreateGraphics();
			double maxWidth = 0;
			foreach (var item in PriorityObjects)
			{
				if (item.Contains("trimble"))
					names.Add("GNSS");
				else
					names.Add(item.Split(new char[]{'.'})[1].ToUpper());
				double width = g.MeasureString(names.Last(), flowPriority.Font).Width + 18;  // add in some extra room for the combobox arrow and cell spacing
				if (width > maxWidth)
					maxWidth = width;
			}
			for (int i = 0; i < names.Count; i++)
			{
				ComboBox c = new ComboBox();
				c.Name = String.Format("cbPriority{0}", i + 1);
				c.DropDownStyle = ComboBoxStyle.DropDownList;
				c.Margin = new Padding(3, 0, 3, 0);
				c.SelectedIndexChanged += cbPriority_SelectChange;
				foreach (var item in names)
					c.Items.Add(item);
				c.Width = (int)Math.Ceiling(maxWidth);
				flowPriority.Controls.Add(c);
			}

		}

		/// <summary>
		/// Keeps the selections a permutation after the user picks a name already used by another
		/// box. The boxes after the changed one (wrapping around) each take the previous box's old
		/// value until the duplicate box is reached. Example: A=0, B=1, C=2; the user sets B to 0,
		/// so A is the duplicate and 1 is free. C takes 1, then A takes C's old 2 and the loop
		/// stops, giving A=2, B=0, C=1.
		/// </summary>
		void cbPriority_SelectChange(object sender, EventArgs args)
		{
			if (ignorecbPriority == true)
				return;
			ComboBox cb = sender as ComboBox;
			ComboBox missing = null;
			if (cb == null)
				return;

			/* Create a list of [0..n] where n is the number of rows/cbs. 
			 * If a value is in the current list it is removed, leaving only the values not selected by any combobox.
			 * If there is only one value left in the list then a swap is required.
			 * (e.g. A:[1, 2, n], B:[3, 4, 5]  ==== will swap to ==== A:[3, 2, n], B:[1, 4, 5] )
			 */
			List<int> priorities = new List<int>(Enumerable.Range(0, cb.Items.Count));
			var allcb = new List<ComboBox>(flowPriority.Controls.OfType<ComboBox>());
			priorities.Remove(cb.SelectedIndex);
			int i = 0, index = 0;
			foreach (var c in allcb)
			{
				if (c == cb)
					index = i;
				else if (!priorities.Remove(c.SelectedIndex))
					missing = c;
				i++;
			}

			if (priorities.Count == 1)
			{
				int replace_with = priorities.First();
				// Setting SelectedIndex raises this same handler again, so the guard stays set
				// until the rotation is complete.
				ignorecbPriority = true;
				for (i = 1; i < allcb.Count; i++)
				{
					if (++index >= allcb.Count)
						index = 0;
					int old = allcb[index].SelectedIndex;
					allcb[index].SelectedIndex = replace_with;
					if (allcb[index] == missing)
						break;
					replace_with = old;
				}
				ignorecbPriority = false;
			}
			var x = MyStaticElements["cbSourcePriority"];
			MyChangeFunct(x.GetVariableNames, x.OldValue, PriorityOrderString());
		}

		/// <summary>
		/// Joins the box texts in display order with " =&gt; " and trims the final separator, e.g.
		/// "GNSS =&gt; IRIG =&gt; NTP". This relies on at least one box, which holds wherever the
		/// cbSourcePriority element exists.
		/// </summary>
		String PriorityOrderString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (var cb in flowPriority.Controls.OfType<ComboBox>())
			{
				sb.Append(cb.Text);
				sb.Append(" => ");
			}
			return sb.ToString(0, sb.Length - 4);
		}

		/// <summary>
		/// Writes each box's position as that source's priority (first box 0, next 1, and so on).
		/// This happens on a full fetch, or when a recorded OldValue differs from the current order
		/// string.
		/// </summary>
		void GetSourcePriority(UserElement me, KavSet data, bool FetchAll)
		{
			if (FetchAll || (me.OldValue != null && me.OldValue != PriorityOrderString()))
			{
				var cbList = flowPriority.Controls.OfType<ComboBox>().Select(x => x.Text).ToArray();
				for (int i = 0; i < cbList.Length; i++)
				{
					String srch;
					// Update config list for each value in each cb as appropriate
					if (cbList[i].Contains("GNSS") || cbList[i].Contains("GPS"))
						srch = "source.trimble.priority";
					else
						srch = String.Format("source.{0}.priority", cbList[i].ToLower());
					// A failing Set for one label is ignored so the rest are still written.
					try
					{
						var obj = PriorityObjects.Find(x => x == srch);
						data.Set(obj, i);
					}
					catch { }
				}
			}


		}

		/// <summary>
		/// Sorts sources by the priority values received (a missing key counts as 0); equal
		/// priorities keep PriorityObjects order because the tuples compare by index next. Example:
		/// trimble 2, irig 0, ntp 1 sorts to (0,1,IRIG), (1,2,NTP), (2,0,GNSS), so the boxes show
		/// IRIG, NTP, GNSS. It then reports "IRIG =&gt; NTP =&gt; GNSS" as the new value.
		/// </summary>
		void SetSourcePriority(UserElement me, KavSet NewData, bool UpdateOnly)
		{
			List<Tuple<int, int, string>> sortedName = new List<Tuple<int, int, string>>();
			int i = 0;
			foreach (var obj in PriorityObjects)
			{
				int pri = 0;
				KavElement ret;
				if (NewData.TryGetValue(obj, out ret))
					pri = ret.Int32;
				if (obj.Contains("trimble"))
					sortedName.Add(new Tuple<int, int, string>(pri, i, "GNSS"));
				else
					sortedName.Add(new Tuple<int, int, string>(pri, i, obj.Split(new char[] { '.' })[1].ToUpper()));
				i++;
			}

			int items = sortedName.Count;
			sortedName.Sort();

			// The boxes are set directly, so the swap handler must not run while they change.
			ignorecbPriority = true;

			StringBuilder sb = new StringBuilder(items * 10);
			var orderedList = flowPriority.Controls.OfType<ComboBox>().ToArray();
			i = 0;
			while (i < items)
			{
				ComboBox cb = orderedList[i];
				cb.SelectedIndex = sortedName[i].Item2;
				sb.Append(sortedName[i].Item3);
				if (++i < items)
					sb.Append(" => ");
			}
			ignorecbPriority = false;
			if(!UpdateOnly)
				me.OldValue = sb.ToString();
			MyChangeFunct(me.GetVariableNames, me.OldValue, sb.ToString());
		}

		/// <summary>
		/// Both offsets arrive in minutes, and -1 marks "not received", so the controls change only
		/// when both keys are present. The combo index is minutes/15 + 48; for example, 600 minutes
		/// gives index 88, "UTC +10:00", and 660 minutes for daylight time sets the delta box to 60
		/// and ticks the observed box.
		/// </summary>
		void SetLxtOffset(UserElement me, KavSet NewData, bool UpdateOnly)
		{
			KavElement ret;
			Int32 lst_offset = -1, ldt_offset = -1;
			foreach (string elementname in me.VariableNames)
			{
				if (NewData.TryGetValue(elementname, out ret))
				{
					try
					{
						Int32 value = ret.Int32;
						if (elementname.Contains("lst"))
							lst_offset = value;
						else if (elementname.Contains("ldt"))
							ldt_offset = value;
					}
					catch { }
				}
			}
			if (lst_offset != -1 && ldt_offset != -1)
			{
				try
				{
					if (UpdateOnly == false)
						me.OldValue = String.Format("{0}:{1}", lst_offset, ldt_offset);
					cbLstOffset.SelectedIndex = (lst_offset / 15) + 48;
					cbDstObserved.Checked = lst_offset != ldt_offset;
					nudDaylightSaving.Value = ldt_offset - lst_offset;
					MyChangeFunct(me.GetVariableNames, me.OldValue, String.Format("{0}:{1}", lst_offset, ldt_offset));
				}
				catch { }
			}
		}

		/// <summary>
		/// Inverse of SetLxtOffset: index 34 gives (34-48)*15 = -210 minutes; when DST is not
		/// observed the daylight offset equals the standard one. VariableNames[0] is the lst key
		/// and [1] the ldt key, in registration order.
		/// </summary>
		void GetLxtOffset(UserElement me, KavSet data, bool FetchAll)
		{
			int lstOffset = 0, ldtOffset = 0;
			lstOffset = (cbLstOffset.SelectedIndex - 48) * 15;
			if (cbDstObserved.Checked == true)
				ldtOffset = (int)nudDaylightSaving.Value + lstOffset;
			else
				ldtOffset = lstOffset;
			data.Set(me.VariableNames[0], lstOffset);
			data.Set(me.VariableNames[1], ldtOffset);
		}

		/// <summary>
		/// Packs the two day_of_week keys into bits: the on value sets bit 1 and the off value bit
		/// 0 when non-zero, and ematch records which keys were present. The checkbox changes only
		/// when both are present and agree: both zero (val 0) ticks "same dates every year", both
		/// non-zero (val 3) clears it, and mixed values leave it alone.
		/// </summary>
		void SetDstSameDay(UserElement me, KavSet NewData, bool UpdateOnly)
		{
			int val = 0;
			int ematch = 0;
			try
			{
				foreach (var el in me.VariableNames)
				{
					val <<= 1;
					ematch <<= 1;
					if (NewData.ContainsKey(el))
					{
						val |= NewData[el].Int32 == 0 ? 0 : 1;
						ematch |= 1;
					}
				}

				if (ematch == 3)
				{
					if ((val == 0  || val == 3))
					{
						if (UpdateOnly == false)
							me.OldValue = (val == 0).ToString();
						cbDstSameDay.Checked = val == 0;
						MyChangeFunct(me.GetVariableNames, me.OldValue, cbDstSameDay.Checked.ToString());
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Collects the five rule fields, each setting one bit, and applies the rule only when all
		/// five bits are set (31). A partial update is ignored, and the first key's ldt_on/ldt_off
		/// prefix picks the target control.
		/// </summary>
		void SetDaylightSavings(UserElement me, KavSet NewData, bool UpdateOnly)
		{
			try
			{
				int state = 0;
				TimeOnOff time = new TimeOnOff();
				KavElement ret;
				foreach (string elementname in me.VariableNames)
				{
					if (NewData.TryGetValue(elementname, out ret))
					{
						int value = ret.Int32;
						switch (elementname.Split(new char[] { '.' }).Last())
						{
							case "month": time.Month = value; state |= 1; break;
							case "day_of_week": time.DayOfWeek = value; state |= 2; break;
							case "instance": time.Instance = value; state |= 4; break;
							case "hour": time.Hour = value; state |= 8; break;
							case "minute": time.Minute = value; state |= 16; break;
						}
					}
				}
				if (state == 31)
				{
					if (me.VariableNames.First().Contains("ldt_on"))
						dstStart.SetTime(time, UpdateOnly);
					else if (me.VariableNames.First().Contains("ldt_off"))
						dstEnd.SetTime(time, UpdateOnly);
				}
			}
			catch { }
		}

		/// <summary>
		/// The force-sync flag is captured before base dispatch so callbacks run during this update
		/// already see it.
		/// </summary>
		public override void SetStaticValues(KavSet NewData, bool UpdateOnly)
		{
			KavElement ret;
			if(NewData.TryGetValue("clock.force_in_sync", out ret))
				forceSyncMode = ret.Bool;
			base.SetStaticValues(NewData, UpdateOnly);
		}

		public override void SetDynamicValues(KavSet NewData)
		{
			// For protocol 1 the test source is shown as available on every dynamic update unless
			// it is running.
			if (isRCM)
			{
				KavElement ret;
				if (NewData.TryGetValue("time.utc.year", out ret))
				{
					int year = ret.Int32;

				}
				if (lTestStatus.Text != "Active")
				{
					lTestStatus.Text = "Available";
					btnTestTime.Enabled = true;
				}
			}
			base.SetDynamicValues(NewData);
		}

		/// <summary>
		/// Maps the test state to label text and colour: 0 and 1 show "Offline" in the normal label
		/// colour, 2 green "Available", 3 red "Active"; other values change nothing. SetStatus and
		/// SetTime read this label's colour and text later.
		/// </summary>
		void SetTestState(UserElement me, KavSet NewData, bool UpdateOnly)
		{
			DateTime when;
			KavElement ret;

			if (NewData.TryGetValue("source.test.time", out ret))
			{
				int utcoffset = 36;
				if (configNew.ContainsKey("time.utc.offset"))
					utcoffset = configNew["time.utc.offset"].Int32;
				when = new DateTime(1970, 1, 1);
				long lt = ret.Int64;
				lt -= utcoffset;
				when = (when + new TimeSpan(lt * TimeSpan.TicksPerSecond)).ToLocalTime();
			}

			if (NewData.TryGetValue("source.test.state", out ret))
			{
				switch (ret.Int32)
				{
					case 0: //OFF
						lTestStatus.Text = "Offline";
						lTestStatus.ForeColor = lTestState.ForeColor;
						break;
					case 1:	//FAULT
						lTestStatus.Text = "Offline";
						lTestStatus.ForeColor = lTestState.ForeColor;
						break;
					case 2:	// ARMED
						if (forceSyncMode)
							lTestStatus.Text = "Available (Test Mode)";
						else
							lTestStatus.Text = "Available";
						lTestStatus.ForeColor = Color.Green;
						break;
					case 3: //RUNNING
						lTestStatus.Text = "Active";
						lTestStatus.ForeColor = Color.Red;
						break;
				}
			}
		}

		/// <summary>
		/// Writes the five rule fields from the matching DST control, but only on a full fetch or
		/// after that control reports a change; the first key's prefix picks the control.
		/// </summary>
		void GetDaylightSavings(UserElement me, KavSet data, bool FetchAll)
		{
			TimeOnOff time;
			string changed = null;
			if (me.VariableNames.First().Contains("ldt_on"))
			{
				if (FetchAll || dstStart.HasChanged)
					changed = "dstStart";
				time = dstStart.GetTime();
			}
			else if(me.VariableNames.First().Contains("ldt_off"))
			{
				if (FetchAll || dstEnd.HasChanged)
					changed = "dstEnd";
				time = dstEnd.GetTime();
			}
			else
				return;
			if (changed != null)
			{
				foreach (string elementname in me.VariableNames)
				{
					switch (elementname.Split(new char[] { '.' }).Last())
					{
						case "month": data.Set(elementname, time.Month); break;
						case "day_of_week": data.Set(elementname, time.DayOfWeek); break;
						case "instance": data.Set(elementname, time.Instance); break;
						case "hour": data.Set(elementname, time.Hour); break;
						case "minute": data.Set(elementname, time.Minute); break;
					}
				}
			}

		}

		/// <summary>
		/// Reads the six time parts by position, where a missing key stays 0. Impossible values,
		/// such as month 0, make the DateTime constructor throw, and the catch leaves the display
		/// as it was.
		/// </summary>
		void SetTime(UserElement me, KavSet DynamicData, bool UpdateOnly)
		{
			if (MyOfflineMode)
				return;
			try
			{
				var times = new int[6];
				int i = 0;

				foreach (string e in me.VariableNames)
				{
					KavElement ret;
					if (i < 6 && DynamicData.TryGetValue(e, out ret))
						times[i] = ret.Int32;
					i++;
				}
				DateTime time = new DateTime(times[0], times[1], times[2], times[3], times[4], times[5], DateTimeKind.Utc);

				if (me.VariableNames.Count(x => x.Contains("utc")) > 0)
					GetWindow().timeAtClock = time;

				// A year below 1971, or below 2014 on protocol 1, swaps in the "Time Not
				// Available" group; a clock reporting 1970-01-01 lands here.
				if ((configNew["system.protocol_version"].Int32 == 1 && (time.Year < 2014)) || time.Year < 1971)
				{
					gbTime.Visible = false;
					gbNoTime.Visible = true;
				}
				else
				{
					gbNoTime.Visible = false;
					gbTime.Visible = true;
				}

				UTCdigitalTime.ReadOnly = true;
				LocalDigitalTime.ReadOnly = true;
				lTestMode.Visible = lTestStatus.Visible && lTestStatus.Text == "Active";

				// Only the face currently shown is updated; the click handlers copy the time
				// across when the face switches.
				if (me.Controls[0].Visible)
					((Solrenor.Controls.DigitalClockControl)me.Controls[0]).Time = time;
				else
					((Solrenor.Controls.AnalogClockControl)me.Controls[1]).Time = time;
				me.Controls[2].Text = time.ToString("dd MMM yyyy");
			}
			catch { }
		}

		/// <summary>
		/// The first tick was timed to the next whole second, so the interval is reset to a full
		/// second here; both clocks then show this PC's time.
		/// </summary>
		void fakeTicker_Tick(object source, EventArgs e)
		{
			fakeTicker.Interval = 1000;
			DateTime UTCS = DateTime.UtcNow;
			if (UTCdigitalTime.Visible)
				UTCdigitalTime.Time = UTCS;
			else
				UTCanalogTime.Time = UTCS;
			if (LocalDigitalTime.Visible)
				LocalDigitalTime.Time = UTCS.ToLocalTime();
			else
				LocalAnalogTime.Time = UTCS.ToLocalTime();
			lLocalDate.Text = UTCS.ToLocalTime().ToString("dd MMM yyyy");
			lUTCdate.Text = UTCS.ToString("dd MMM yyyy");
		}

		/// <summary>
		/// Uses the first adjustment rule whose end date falls in year 9999, the last year DateTime
		/// can hold, and ignores other rules. DayOfWeek is System.DayOfWeek plus 1, so Sunday gives
		/// 1; a fixed-date rule stores instance 0 instead.
		/// </summary>
		public void SetDaylightSaving(TimeZoneInfo NewTimeZone)
		{
			foreach (System.TimeZoneInfo.AdjustmentRule ar in NewTimeZone.GetAdjustmentRules())
			{
				if (ar.DateEnd.Year == 9999)
				{
					MyTimeOn = new TimeOnOff();
					MyTimeOff = new TimeOnOff();
					MyTimeOn.Month = ar.DaylightTransitionStart.Month;
					MyTimeOn.Hour = ar.DaylightTransitionStart.TimeOfDay.Hour;
					MyTimeOn.Minute = ar.DaylightTransitionStart.TimeOfDay.Minute;
					MyTimeOff.Month = ar.DaylightTransitionEnd.Month;
					MyTimeOff.Hour = ar.DaylightTransitionEnd.TimeOfDay.Hour;
					MyTimeOff.Minute = ar.DaylightTransitionEnd.TimeOfDay.Minute;
					if (ar.DaylightTransitionStart.IsFixedDateRule == true)
					{
						MyTimeOn.Instance = 0;
						MyTimeOff.Instance = 0;
					}
					else
					{
						MyTimeOn.Instance = ar.DaylightTransitionStart.Week;
						MyTimeOn.DayOfWeek = (int)ar.DaylightTransitionStart.DayOfWeek + 1;
						MyTimeOff.Instance = ar.DaylightTransitionEnd.Week;
						MyTimeOff.DayOfWeek = (int)ar.DaylightTransitionEnd.DayOfWeek + 1;
					}

					// Combo index from the base offset: +05:30 gives 5*4 + 30/15 + 48 = 70 ("UTC
					// +05:30"), and -03:30 gives -12 - 2 + 48 = 34.
					int lstOffsetIndex = NewTimeZone.BaseUtcOffset.Hours * 4 + (NewTimeZone.BaseUtcOffset.Minutes / 15) + 48;
					UserElement ue;
					int delta = (int)ar.DaylightDelta.TotalMinutes;
					ue = MyStaticElements["LxtOffset"];
					ue.OldValue = String.Format("{0}:{1}", NewTimeZone.BaseUtcOffset.TotalMinutes, NewTimeZone.BaseUtcOffset.TotalMinutes + ar.DaylightDelta.TotalMinutes);
					nudDaylightSaving.Value = delta;
					cbLstOffset.SelectedIndex = lstOffsetIndex;
					cbDstObserved.Checked = NewTimeZone.SupportsDaylightSavingTime;
					dstStart.SetTime(MyTimeOn, false);
					dstEnd.SetTime(MyTimeOff, false);
					return;
				}
			}
		}

		private void UTCtime_Click(object sender, EventArgs e)
		{
			OnUtcClick();
		}

		/// <summary>
		/// Advances UTCtype to the next ClockType value: Digital12 or Digital24 shows the digital
		/// face in the matching hour mode, and any other value becomes Analog.
		/// lTimeUnavailable.Visible reads false whenever gbNoTime is hidden, so the cycle runs only
		/// while a time is shown.
		/// </summary>
		void OnUtcClick()
		{
			if (lTimeUnavailable.Visible == false)
			{
				switch (UTCtype = (ClockType)(((int)UTCtype) + 1))
				{
					default:
						UTCtype = ClockType.Analog;
						UTCanalogTime.Time = UTCdigitalTime.Time;
						UTCanalogTime.Visible = true;
						UTCdigitalTime.Visible = false;
						break;
					case ClockType.Digital12:
					case ClockType.Digital24:
						UTCdigitalTime.Hour24 = UTCtype == ClockType.Digital24;
						UTCdigitalTime.Time = UTCanalogTime.Time;
						UTCanalogTime.Visible = false;
						UTCdigitalTime.Visible = true;
						break;
				}
			}
			else
			{
				UTCdigitalTime.Hour24 = UTCtype == ClockType.Digital24;
				UTCdigitalTime.Time = UTCanalogTime.Time;
				UTCanalogTime.Visible = false;
				UTCdigitalTime.Visible = true;
			}
		}

		private void LocalTime_Click(object sender, EventArgs e)
		{
			OnLocalClick();
		}

		void OnLocalClick()
		{
			if (lTimeUnavailable.Visible == false)
			{
				switch (LocalType = (ClockType)(((int)LocalType) + 1))
				{
					default:
						LocalType = ClockType.Analog;
						LocalAnalogTime.Time = LocalDigitalTime.Time;
						LocalAnalogTime.Visible = true;
						LocalDigitalTime.Visible = false;
						break;
					case ClockType.Digital12:
					case ClockType.Digital24:
						LocalDigitalTime.Hour24 = LocalType == ClockType.Digital24;
						LocalDigitalTime.Time = LocalAnalogTime.Time;
						LocalAnalogTime.Visible = false;
						LocalDigitalTime.Visible = true;
						break;
				}
			}
			else
			{
				UTCdigitalTime.Hour24 = UTCtype == ClockType.Digital24;
				UTCdigitalTime.Time = UTCanalogTime.Time;
				UTCanalogTime.Visible = false;
				UTCdigitalTime.Visible = true;
			}
		}

		/// <summary>
		/// Fixed-date mode is pushed to both DST controls; the first value seen is kept as OldValue
		/// so later toggles report against it.
		/// </summary>
		private void cbSameDay_CheckedChanged(object sender, EventArgs e)
		{
			CheckBox cb = (CheckBox)sender;
			dstStart.FixedDate = cb.Checked;
			dstEnd.FixedDate = cb.Checked;
			UserElement U = MyStaticElements[cb.Name];

			if(U.OldValue == null)
				U.OldValue = cb.Checked.ToString();
			MyChangeFunct(U.GetVariableNames, U.OldValue, cb.Checked.ToString());
		}

		/// <summary>
		/// Passes the current offset in minutes ((index-48)*15), the delta and both rules into the
		/// dialog, and copies everything back only when it returns true. A day-of-week of 0 in
		/// either rule counts as a fixed date.
		/// </summary>
		private void bLookupTimezone_Click(object sender, EventArgs e)
		{
			using (LookupTimeZone ltz = new LookupTimeZone())
			{
				ltz.TimeOn = dstStart.GetTime();
				ltz.TimeOff = dstEnd.GetTime();
				ltz.UtcOffset = (cbLstOffset.SelectedIndex - 48) * 15;
				ltz.DaylightDelta = (int)nudDaylightSaving.Value;
				ltz.DstObserved = cbDstObserved.Checked;
				if (ltz.ShowDialog() == true)
				{
					cbDstObserved.Checked = ltz.DstObserved;
					dstStart.UpdateTime(ltz.TimeOn);
					dstEnd.UpdateTime(ltz.TimeOff);
					cbLstOffset.SelectedIndex = (ltz.UtcOffset / 15) + 48;
					nudDaylightSaving.Value = ltz.DaylightDelta;
					cbDstSameDay.Checked = (ltz.TimeOn.DayOfWeek == 0 || ltz.TimeOff.DayOfWeek == 0);
				}
			}
		}

		/// <summary>
		/// Showing or hiding the DST controls follows the checkbox; a delta box that was hidden is
		/// reset to 60 before it reappears. With index 88 and delta 60, the new value reported is
		/// "600:660".
		/// </summary>
		private void cbDstObserved_CheckedChanged(object sender, EventArgs e)
		{
			CheckBox ck = (CheckBox)sender;
			cbDstSameDay.Visible = ck.Checked;
			if (nudDaylightSaving.Visible == false)
				nudDaylightSaving.Value = 60;
			nudDaylightSaving.Visible = ck.Checked;
			lDaylightSavings.Visible = ck.Checked;
			dstStart.Visible = ck.Checked;
			dstEnd.Visible = ck.Checked;
			lStart.Visible = ck.Checked;
			lEnd.Visible = ck.Checked;
			int lstOffset, ldtOffset;
			if (ck.Checked == true)
			{
				ck.Text = "Region observes daylight savings of";
				lstOffset = (cbLstOffset.SelectedIndex - 48) * 15;
				ldtOffset = lstOffset + (int)nudDaylightSaving.Value;
			}
			else
			{
				ck.Text = "Region observes daylight savings";
				lstOffset = ldtOffset = 0;
			}
			UserElement U = MyStaticElements["LxtOffset"];
			MyChangeFunct(U.GetVariableNames, U.OldValue, String.Format("{0}:{1}", lstOffset, ldtOffset));
		}

		private void nudLdtOffset_Changed(object sender, EventArgs e)
		{
			// Skipped while no offset is chosen, since index -1 would give -735 minutes.
			if (cbLstOffset.SelectedIndex != -1)
			{
				int lstOffset = (cbLstOffset.SelectedIndex - 48) * 15;
				int ldtOffset = lstOffset + (int)nudDaylightSaving.Value;
				NumericUpDown nud = (NumericUpDown)sender;
				UserElement U = MyStaticElements["LxtOffset"];
				MyChangeFunct(U.GetVariableNames, U.OldValue, String.Format("{0}:{1}", lstOffset, ldtOffset));
			}
		}

		private void cbLstOffset_SelectedIndexChanged(object sender, EventArgs e)
		{
			int lstOffset = (cbLstOffset.SelectedIndex - 48) * 15;
			int ldtOffset = lstOffset + (int)nudDaylightSaving.Value;
			ComboBox cba = (ComboBox)sender;
			UserElement U = MyStaticElements["LxtOffset"];
			MyChangeFunct(U.GetVariableNames, U.OldValue, String.Format("{0}:{1}", lstOffset, ldtOffset));
		}

		/// <summary>
		/// Known alarm keys have fixed texts; any other key uses its last segment with underscores
		/// as spaces, e.g. "alarms.active.over_temp" gives "over temp".
		/// </summary>
		String getAlarmString(string Object)
		{
			String statuss;

			switch (Object)
			{
				case "alarms.active.power_fail_a": statuss = "No Power A"; break;
				case "alarms.active.power_fail_b": statuss = "No Power B"; break;
				case "alarms.active.satellites_low": statuss = "Satellites Low"; break;
				case "alarms.active.non_holdover": statuss = "No Sync"; break;
				case "alarms.active.holdover": statuss = "Holdover"; break;
				case "alarms.active.antenna_low": statuss = "No Antenna"; break;
				case "alarms.active.antenna_high": statuss = "Antenna Short"; break;
				case "alarms.active.irig": statuss = "No IRIG-B Input"; break;
				default: statuss = Object.Split(new char[] { '.' }).Last().Replace("_", " "); break;
			}
			return statuss;
		}

		private void bTestMode_Click(object sender, EventArgs e)
		{
			Comms.Dispatcher d = GetDispatcher();
			if (d == null)
				return;

			// True when the test label shows a running or armed source; it is passed to the
			// dialog.
			bool active = lTestStatus.Text == "Active" || lTestStatus.Text.Contains("Available");
			int utcoffset = 36;	// put a default in, but the clock will probably send us an acurate one
			if (configNew.ContainsKey("time.utc.offset"))
				utcoffset = configNew["time.utc.offset"].Int32;
			KavSet set = new KavSet();
			using (TestSourceConfiguration tsc = new TestSourceConfiguration(DateTime.UtcNow, true, isRCM, active))
			{
				switch (tsc.ShowDialog(this))
				{
					case System.Windows.Forms.DialogResult.OK:
						{
							DateTime val = tsc.Value;
							DateTime epoch = new DateTime(1970, 1, 1);
							// The chosen time is sent as whole seconds since 1970 (UTC) plus the
							// unit's time.utc.offset, with state 2.
							long seconds = (long)(tsc.Value.ToUniversalTime() - epoch).TotalSeconds;
							seconds += utcoffset;
							set.Set("source.test.time", seconds);
							set.Set("source.test.state", 2);
							lTestStatus.Text = "Active";
							lTestStatus.ForeColor = Color.Red;
							break;
						}
					case System.Windows.Forms.DialogResult.No:
						{
							set.Set("source.test.state", 0);
							break;
						}
					// Cancel leaves the set empty, so nothing is sent below.
					case System.Windows.Forms.DialogResult.Cancel:
						break;
				}
			}

			if (set.Count > 0)
			{
				// The progress dialog stays modal until the continuation, marshalled to the UI
				// thread with Invoke, closes it on success or shows a failure message.
				using (CommsActionInProgress msg = new CommsActionInProgress(d))
				{
					d.Set(set).ContinueWith(x =>
						{
							this.Invoke(new MethodInvoker(delegate
							{
								if (x.Result == Result.Success)
								{
									msg.Close();
								}
								else
								{
									msg.Result("Unable to set test source config.");
								}
							}));
						});
					msg.ShowDialog(this);
				}
			}
		}

		private void cbSourcePriority_SelectedIndexChanged(object sender, EventArgs e)
		{
			cbSelectedIndexChanged(sender, e);
		}

		/// <summary>
		/// Does work only on a real change of mode. Offline hides the test row, rebuilds the status
		/// list from stored config with UpdateOnly so it reads "offline", and starts a timer
		/// aligned to the next second. Online restores the test row and stops the timer.
		/// </summary>
		public override void SetOfflineMode(bool offline)
		{
			if (offline != MyOfflineMode)
			{
				if (offline)
				{
					lTestState.Visible = false;
					lTestStatus.Visible = false;
					btnTestTime.Visible = false;
					lTest.Visible = false;
					lOffline.Visible = true;
					gbTime.Visible = true;
					gbNoTime.Visible = false;
					lTestMode.Visible = false;
					SetStatus(MyDynamicElements["lInfoName"], configNew, true);
					fakeTicker = new Timer();
					fakeTicker.Interval = 1000 - DateTime.Now.Millisecond;
					fakeTicker.Tick += new EventHandler(fakeTicker_Tick);
					fakeTicker.Start();
				}
				else
				{
					bool show = isRCM || (MyDynamicElements.ContainsKey("TestStateFast") && MyDynamicElements["TestStateFast"].AnyVisable);
					lTestState.Visible = show;
					lTestStatus.Visible = show;
					btnTestTime.Visible = show;
					lTest.Visible = show;
					lOffline.Visible = false;
					fakeTicker.Stop();
					fakeTicker = null;
				}
				gbSourcePriority.Visible = lTest.Visible | lPriority.Visible;
			}
			base.SetOfflineMode(offline);
		}

		/// <summary>
		/// Wraps each value in the width left of the heading column and stores each line's height
		/// on the item for DrawItem to use. The last line is measured with GenericDefault and the
		/// earlier ones with the tighter GenericTypographic, so a multi-line alarm list stacks
		/// closely. The row only grows beyond the default height, rounded to the nearest pixel.
		/// </summary>
		private void lbStatus_MeasureItem(object sender, MeasureItemEventArgs e)
		{
			ListBox lb = sender as ListBox;
			StatusItem i = lb.Items[e.Index] as StatusItem;
			int headingWidth = i.heading == null ? 0 : lbStatusMaxHeadingWidth;
			if (i.values != null)
			{
				float height = 0;
				int availableWidth = lb.Width - 6 - headingWidth;
				i.valueHeights = new float[i.values.Length];
				for (int j = 0; j < i.values.Length; j++)
				{
					if (j == i.values.Length - 1)
						i.valueHeights[j] = e.Graphics.MeasureString(i.values[j], lb.Font, availableWidth, StringFormat.GenericDefault).Height;
					else
						i.valueHeights[j] = e.Graphics.MeasureString(i.values[j], lb.Font, availableWidth, StringFormat.GenericTypographic).Height;
					height += i.valueHeights[j];
				}
				if (height > e.ItemHeight)
					e.ItemHeight = (int)(height + 0.5);
			}
		}

		/// <summary>
		/// Headings draw at the left edge; values stack in the column after the widest heading,
		/// using the heights from MeasureItem. A null heading puts values at the left edge, and the
		/// default colour means the list's own text colour.
		/// </summary>
		private void lbStatus_DrawItem(object sender, DrawItemEventArgs e)
		{
			ListBox lb = sender as ListBox;
			StatusItem i = lb.Items[e.Index] as StatusItem;

			using (var back = new System.Drawing.SolidBrush(lb.BackColor))
				e.Graphics.FillRectangle(back, e.Bounds);

			int headingWidth = lbStatusMaxHeadingWidth;
			if (i.heading == null)
			{
				headingWidth = 0;
			}
			else
			{
				using (var fore = new System.Drawing.SolidBrush(lb.ForeColor))
					e.Graphics.DrawString(i.heading, this.Font, fore, e.Bounds.X, e.Bounds.Y);
			}

			if (i.values != null)
			{
				var dest = new System.Drawing.RectangleF(e.Bounds.X + headingWidth, e.Bounds.Y, e.Bounds.Width - headingWidth, 0);
				using (var fore = new System.Drawing.SolidBrush(i.colour == default(System.Drawing.Color) ? lb.ForeColor : i.colour))
				{
					for (int j = 0; j < i.values.Length; j++)
					{
						dest.Height = i.valueHeights[j];
						e.Graphics.DrawString(i.values[j], lb.Font, fore, dest);
						dest.Y += dest.Height;
					}
				}
			}
		}

		/// <summary>
		/// One list row: a heading (null for a spacer row) and one or more value lines with an
		/// optional colour.
		/// </summary>
		private class StatusItem
		{
			public StatusItem(string heading, string value, Color color = default(Color))
			{
				this.heading = heading;
				this.values = new string[] { value };
				this.colour = color;
			}

			public StatusItem(string heading, IEnumerable<string> values, Color color = default(Color))
			{
				this.heading = heading;
				this.values = values.ToArray();
				this.colour = color;
			}

			// null heading for an empty line
			public string heading;
			public string[] values;
			public float[] valueHeights;
			public Color colour;

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// Compares colour, heading and each value line in order; measured heights are ignored,
			/// so SetStatus can tell whether a rebuilt list really changed.
			/// </summary>
			public override bool Equals(object obj)
			{
				StatusItem la = obj as StatusItem;
				if (la == null)
					return false;

				if (this.colour != la.colour)
					return false;

				if (this.heading != la.heading)
					return false;

				if (this.values == null && la.values != null)
					return false;

				if (this.values != null && la.values == null)
					return false;

				if (this.values == null && la.values == null)
					return true;

				if (this.values.Length != la.values.Length)
					return false;

				for (int i = 0; i < this.values.Length; i++)
				{
					if (this.values[i] != la.values[i])
						return false;
				}

				return true;
			}
		}

		#region Component Designer generated code

		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout; it also wires the click, value-change and owner-draw handlers used
		/// above.
		/// </summary>
		private void InitializeComponent()
		{
			this.gbSourcePriority = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.lTestState = new System.Windows.Forms.Label();
			this.lPriority = new System.Windows.Forms.Label();
			this.lTest = new System.Windows.Forms.Label();
			this.btnTestTime = new System.Windows.Forms.Button();
			this.lTestStatus = new System.Windows.Forms.Label();
			this.flowPriority = new System.Windows.Forms.FlowLayoutPanel();
			this.gbSysInfo = new System.Windows.Forms.GroupBox();
			this.gbLocalization = new System.Windows.Forms.GroupBox();
			this.dstEnd = new Solrenor.Controls.DST_end_selection();
			this.dstStart = new Solrenor.Controls.DST_start_selection();
			this.lEnd = new System.Windows.Forms.Label();
			this.lStart = new System.Windows.Forms.Label();
			this.cbLstOffset = new System.Windows.Forms.ComboBox();
			this.bLookupTimezone = new System.Windows.Forms.Button();
			this.lDaylightSavings = new System.Windows.Forms.Label();
			this.nudDaylightSaving = new System.Windows.Forms.NumericUpDown();
			this.cbDstSameDay = new System.Windows.Forms.CheckBox();
			this.cbDstObserved = new System.Windows.Forms.CheckBox();
			this.lStdTimeIs = new System.Windows.Forms.Label();
			this.tlpNoAccess = new System.Windows.Forms.TableLayoutPanel();
			this.lNoAccess = new System.Windows.Forms.Label();
			this.gbTime = new System.Windows.Forms.GroupBox();
			this.lOffline = new System.Windows.Forms.Label();
			this.lTestMode = new System.Windows.Forms.Label();
			this.lLocalTime = new System.Windows.Forms.Label();
			this.lUTCtime = new System.Windows.Forms.Label();
			this.lLocalDate = new System.Windows.Forms.Label();
			this.lUTCdate = new System.Windows.Forms.Label();
			this.LocalDigitalTime = new Solrenor.Controls.DigitalClockControl();
			this.LocalAnalogTime = new Solrenor.Controls.AnalogClockControl();
			this.UTCdigitalTime = new Solrenor.Controls.DigitalClockControl();
			this.UTCanalogTime = new Solrenor.Controls.AnalogClockControl();
			this.gbNoTime = new System.Windows.Forms.GroupBox();
			this.lTimeUnavailable = new System.Windows.Forms.Label();
			this.lbStatus = new System.Windows.Forms.ListBox();
			this.gbSourcePriority.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.gbSysInfo.SuspendLayout();
			this.gbLocalization.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudDaylightSaving)).BeginInit();
			this.tlpNoAccess.SuspendLayout();
			this.gbTime.SuspendLayout();
			this.gbNoTime.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbSourcePriority
			// 
			this.gbSourcePriority.Controls.Add(this.tableLayoutPanel1);
			this.gbSourcePriority.Location = new System.Drawing.Point(3, 369);
			this.gbSourcePriority.Name = "gbSourcePriority";
			this.gbSourcePriority.Size = new System.Drawing.Size(387, 78);
			this.gbSourcePriority.TabIndex = 12;
			this.gbSourcePriority.TabStop = false;
			this.gbSourcePriority.Text = "Clock Sources";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 7;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 70F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
			this.tableLayoutPanel1.Controls.Add(this.lTestState, 4, 2);
			this.tableLayoutPanel1.Controls.Add(this.lPriority, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.lTest, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.btnTestTime, 2, 2);
			this.tableLayoutPanel1.Controls.Add(this.lTestStatus, 5, 2);
			this.tableLayoutPanel1.Controls.Add(this.flowPriority, 2, 1);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(381, 59);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// lTestState
			// 
			this.lTestState.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.lTestState.AutoSize = true;
			this.lTestState.Location = new System.Drawing.Point(241, 33);
			this.lTestState.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.lTestState.Name = "lTestState";
			this.lTestState.Size = new System.Drawing.Size(64, 13);
			this.lTestState.TabIndex = 5;
			this.lTestState.Text = "Test Status:";
			this.lTestState.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lPriority
			// 
			this.lPriority.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.lPriority.AutoSize = true;
			this.lPriority.Location = new System.Drawing.Point(40, 8);
			this.lPriority.Name = "lPriority";
			this.lPriority.Size = new System.Drawing.Size(38, 13);
			this.lPriority.TabIndex = 1;
			this.lPriority.Text = "Priority";
			this.lPriority.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lTest
			// 
			this.lTest.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.lTest.AutoSize = true;
			this.lTest.Location = new System.Drawing.Point(13, 33);
			this.lTest.Name = "lTest";
			this.lTest.Size = new System.Drawing.Size(65, 13);
			this.lTest.TabIndex = 2;
			this.lTest.Text = "Test Source";
			this.lTest.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// btnTestTime
			// 
			this.btnTestTime.Location = new System.Drawing.Point(84, 28);
			this.btnTestTime.Name = "btnTestTime";
			this.btnTestTime.Size = new System.Drawing.Size(75, 23);
			this.btnTestTime.TabIndex = 3;
			this.btnTestTime.Text = "Configure";
			this.btnTestTime.UseVisualStyleBackColor = true;
			this.btnTestTime.Click += new System.EventHandler(this.bTestMode_Click);
			// 
			// lTestStatus
			// 
			this.lTestStatus.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.lTestStatus.AutoSize = true;
			this.lTestStatus.Location = new System.Drawing.Point(307, 33);
			this.lTestStatus.Margin = new System.Windows.Forms.Padding(2, 0, 3, 0);
			this.lTestStatus.Name = "lTestStatus";
			this.lTestStatus.Size = new System.Drawing.Size(48, 13);
			this.lTestStatus.TabIndex = 6;
			this.lTestStatus.Text = "Disabled";
			this.lTestStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// flowPriority
			// 
			this.flowPriority.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.flowPriority, 5);
			this.flowPriority.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowPriority.Location = new System.Drawing.Point(81, 5);
			this.flowPriority.Margin = new System.Windows.Forms.Padding(0);
			this.flowPriority.MinimumSize = new System.Drawing.Size(0, 20);
			this.flowPriority.Name = "flowPriority";
			this.flowPriority.Size = new System.Drawing.Size(300, 20);
			this.flowPriority.TabIndex = 7;
			// 
			// gbSysInfo
			// 
			this.gbSysInfo.Controls.Add(this.lbStatus);
			this.gbSysInfo.Location = new System.Drawing.Point(396, 3);
			this.gbSysInfo.Name = "gbSysInfo";
			this.gbSysInfo.Size = new System.Drawing.Size(227, 444);
			this.gbSysInfo.TabIndex = 5;
			this.gbSysInfo.TabStop = false;
			this.gbSysInfo.Text = "System Information";
			// 
			// gbLocalization
			// 
			this.gbLocalization.Controls.Add(this.dstEnd);
			this.gbLocalization.Controls.Add(this.dstStart);
			this.gbLocalization.Controls.Add(this.lEnd);
			this.gbLocalization.Controls.Add(this.lStart);
			this.gbLocalization.Controls.Add(this.cbLstOffset);
			this.gbLocalization.Controls.Add(this.bLookupTimezone);
			this.gbLocalization.Controls.Add(this.lDaylightSavings);
			this.gbLocalization.Controls.Add(this.nudDaylightSaving);
			this.gbLocalization.Controls.Add(this.cbDstSameDay);
			this.gbLocalization.Controls.Add(this.cbDstObserved);
			this.gbLocalization.Controls.Add(this.lStdTimeIs);
			this.gbLocalization.Location = new System.Drawing.Point(3, 152);
			this.gbLocalization.Name = "gbLocalization";
			this.gbLocalization.Size = new System.Drawing.Size(387, 211);
			this.gbLocalization.TabIndex = 1;
			this.gbLocalization.TabStop = false;
			this.gbLocalization.Text = "Localization";
			// 
			// dstEnd
			// 
			this.dstEnd.BackColor = System.Drawing.Color.White;
			this.dstEnd.Location = new System.Drawing.Point(6, 172);
			this.dstEnd.Margin = new System.Windows.Forms.Padding(4);
			this.dstEnd.Name = "dstEnd";
			this.dstEnd.Size = new System.Drawing.Size(361, 30);
			this.dstEnd.TabIndex = 10;
			// 
			// dstStart
			// 
			this.dstStart.BackColor = System.Drawing.Color.White;
			this.dstStart.Location = new System.Drawing.Point(6, 123);
			this.dstStart.Margin = new System.Windows.Forms.Padding(4);
			this.dstStart.Name = "dstStart";
			this.dstStart.Size = new System.Drawing.Size(361, 30);
			this.dstStart.TabIndex = 9;
			// 
			// lEnd
			// 
			this.lEnd.AutoSize = true;
			this.lEnd.Location = new System.Drawing.Point(14, 156);
			this.lEnd.Name = "lEnd";
			this.lEnd.Size = new System.Drawing.Size(91, 13);
			this.lEnd.TabIndex = 8;
			this.lEnd.Text = "And finishing on...";
			// 
			// lStart
			// 
			this.lStart.AutoSize = true;
			this.lStart.Location = new System.Drawing.Point(14, 107);
			this.lStart.Name = "lStart";
			this.lStart.Size = new System.Drawing.Size(78, 13);
			this.lStart.TabIndex = 7;
			this.lStart.Text = "Beginning on...";
			// 
			// cbLstOffset
			// 
			this.cbLstOffset.BackColor = System.Drawing.SystemColors.Window;
			this.cbLstOffset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLstOffset.FormattingEnabled = true;
			this.cbLstOffset.Items.AddRange(new object[] {
			"UTC -12:00", "UTC -11:45", "UTC -11:30", "UTC -11:15",
			"UTC -11:00", "UTC -10:45", "UTC -10:30", "UTC -10:15",
			"UTC -10:00", "UTC -09:45", "UTC -09:30", "UTC -09:15",
			"UTC -09:00", "UTC -08:45", "UTC -08:30", "UTC -08:15",
			"UTC -08:00", "UTC -07:45", "UTC -07:30", "UTC -07:15",
			"UTC -07:00", "UTC -06:45", "UTC -06:30", "UTC -06:15",
			"UTC -06:00", "UTC -05:45", "UTC -05:30", "UTC -05:15",
			"UTC -05:00", "UTC -04:45", "UTC -04:30", "UTC -04:15",
			"UTC -04:00", "UTC -03:45", "UTC -03:30", "UTC -03:15",
			"UTC -03:00", "UTC -02:45", "UTC -02:30", "UTC -02:15",
			"UTC -02:00", "UTC -01:45", "UTC -01:30", "UTC -01:15",
			"UTC -01:00", "UTC -00:45", "UTC -00:30", "UTC -00:15",
			"UTC",
			"UTC +00:15", "UTC +00:30", "UTC +00:45", "UTC +01:00",
			"UTC +01:15", "UTC +01:30", "UTC +01:45", "UTC +02:00",
			"UTC +02:15", "UTC +02:30", "UTC +02:45", "UTC +03:00",
			"UTC +03:15", "UTC +03:30", "UTC +03:45", "UTC +04:00",
			"UTC +04:15", "UTC +04:30", "UTC +04:45", "UTC +05:00",
			"UTC +05:15", "UTC +05:30", "UTC +05:45", "UTC +06:00",
			"UTC +06:15", "UTC +06:30", "UTC +06:45", "UTC +07:00",
			"UTC +07:15", "UTC +07:30", "UTC +07:45", "UTC +08:00",
			"UTC +08:15", "UTC +08:30", "UTC +08:45", "UTC +09:00",
			"UTC +09:15", "UTC +09:30", "UTC +09:45", "UTC +10:00",
			"UTC +10:15", "UTC +10:30", "UTC +10:45", "UTC +11:00",
			"UTC +11:15", "UTC +11:30", "UTC +11:45", "UTC +12:00",
			"UTC +12:15", "UTC +12:30", "UTC +12:45", "UTC +13:00",
			"UTC +13:15", "UTC +13:30", "UTC +13:45", "UTC +14:00"});
			this.cbLstOffset.Location = new System.Drawing.Point(150, 23);
			this.cbLstOffset.Name = "cbLstOffset";
			this.cbLstOffset.Size = new System.Drawing.Size(95, 21);
			this.cbLstOffset.TabIndex = 6;
			this.cbLstOffset.SelectedIndexChanged += new System.EventHandler(this.cbLstOffset_SelectedIndexChanged);
			// 
			// bLookupTimezone
			// 
			this.bLookupTimezone.Location = new System.Drawing.Point(251, 21);
			this.bLookupTimezone.Name = "bLookupTimezone";
			this.bLookupTimezone.Size = new System.Drawing.Size(52, 23);
			this.bLookupTimezone.TabIndex = 5;
			this.bLookupTimezone.Text = "lookup";
			this.bLookupTimezone.UseVisualStyleBackColor = true;
			this.bLookupTimezone.Click += new System.EventHandler(this.bLookupTimezone_Click);
			// 
			// lDaylightSavings
			// 
			this.lDaylightSavings.AutoSize = true;
			this.lDaylightSavings.Location = new System.Drawing.Point(272, 62);
			this.lDaylightSavings.Name = "lDaylightSavings";
			this.lDaylightSavings.Size = new System.Drawing.Size(43, 13);
			this.lDaylightSavings.TabIndex = 4;
			this.lDaylightSavings.Text = "minutes";
			// 
			// nudDaylightSaving
			// 
			this.nudDaylightSaving.Location = new System.Drawing.Point(208, 60);
			this.nudDaylightSaving.Maximum = new decimal(new int[] {
			120,
			0,
			0,
			0});
			this.nudDaylightSaving.Name = "nudDaylightSaving";
			this.nudDaylightSaving.Size = new System.Drawing.Size(58, 20);
			this.nudDaylightSaving.TabIndex = 3;
			this.nudDaylightSaving.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nudDaylightSaving.Value = new decimal(new int[] {
			60,
			0,
			0,
			0});
			this.nudDaylightSaving.ValueChanged += new System.EventHandler(this.nudLdtOffset_Changed);
			// 
			// cbDstSameDay
			// 
			this.cbDstSameDay.AutoSize = true;
			this.cbDstSameDay.Checked = true;
			this.cbDstSameDay.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbDstSameDay.Location = new System.Drawing.Point(6, 84);
			this.cbDstSameDay.Name = "cbDstSameDay";
			this.cbDstSameDay.Size = new System.Drawing.Size(167, 17);
			this.cbDstSameDay.TabIndex = 2;
			this.cbDstSameDay.Text = "On the same dates every year";
			this.cbDstSameDay.UseVisualStyleBackColor = true;
			this.cbDstSameDay.CheckedChanged += new System.EventHandler(this.cbSameDay_CheckedChanged);
			// 
			// cbDstObserved
			// 
			this.cbDstObserved.AutoSize = true;
			this.cbDstObserved.Checked = true;
			this.cbDstObserved.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbDstObserved.Location = new System.Drawing.Point(6, 61);
			this.cbDstObserved.Name = "cbDstObserved";
			this.cbDstObserved.Size = new System.Drawing.Size(196, 17);
			this.cbDstObserved.TabIndex = 1;
			this.cbDstObserved.Text = "Region observes daylight savings of";
			this.cbDstObserved.UseVisualStyleBackColor = true;
			this.cbDstObserved.CheckedChanged += new System.EventHandler(this.cbDstObserved_CheckedChanged);
			// 
			// lStdTimeIs
			// 
			this.lStdTimeIs.AutoSize = true;
			this.lStdTimeIs.Location = new System.Drawing.Point(6, 26);
			this.lStdTimeIs.Name = "lStdTimeIs";
			this.lStdTimeIs.Size = new System.Drawing.Size(138, 13);
			this.lStdTimeIs.TabIndex = 0;
			this.lStdTimeIs.Text = "Local standard time (LST) is";
			// 
			// tlpNoAccess
			// 
			this.tlpNoAccess.ColumnCount = 1;
			this.tlpNoAccess.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tlpNoAccess.Controls.Add(this.lNoAccess, 0, 0);
			this.tlpNoAccess.Enabled = false;
			this.tlpNoAccess.Location = new System.Drawing.Point(20, 142);
			this.tlpNoAccess.Name = "tlpNoAccess";
			this.tlpNoAccess.RowCount = 1;
			this.tlpNoAccess.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tlpNoAccess.Size = new System.Drawing.Size(353, 60);
			this.tlpNoAccess.TabIndex = 6;
			this.tlpNoAccess.Visible = false;
			// 
			// lNoAccess
			// 
			this.lNoAccess.AutoSize = true;
			this.lNoAccess.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lNoAccess.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lNoAccess.Location = new System.Drawing.Point(3, 0);
			this.lNoAccess.Name = "lNoAccess";
			this.lNoAccess.Size = new System.Drawing.Size(347, 60);
			this.lNoAccess.TabIndex = 0;
			this.lNoAccess.Text = "Please contact the system administrator to enable access to clock settings";
			this.lNoAccess.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// gbTime
			// 
			this.gbTime.Controls.Add(this.lOffline);
			this.gbTime.Controls.Add(this.lTestMode);
			this.gbTime.Controls.Add(this.lLocalTime);
			this.gbTime.Controls.Add(this.lUTCtime);
			this.gbTime.Controls.Add(this.lLocalDate);
			this.gbTime.Controls.Add(this.lUTCdate);
			this.gbTime.Controls.Add(this.LocalDigitalTime);
			this.gbTime.Controls.Add(this.LocalAnalogTime);
			this.gbTime.Controls.Add(this.UTCdigitalTime);
			this.gbTime.Controls.Add(this.UTCanalogTime);
			this.gbTime.Location = new System.Drawing.Point(3, 3);
			this.gbTime.Name = "gbTime";
			this.gbTime.Size = new System.Drawing.Size(387, 143);
			this.gbTime.TabIndex = 0;
			this.gbTime.TabStop = false;
			this.gbTime.Text = "Time";
			// 
			// lOffline
			// 
			this.lOffline.AutoSize = true;
			this.lOffline.BackColor = System.Drawing.Color.Transparent;
			this.lOffline.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lOffline.ForeColor = System.Drawing.Color.Red;
			this.lOffline.Location = new System.Drawing.Point(153, 116);
			this.lOffline.Name = "lOffline";
			this.lOffline.Size = new System.Drawing.Size(78, 16);
			this.lOffline.TabIndex = 9;
			this.lOffline.Text = "Local Clock";
			this.lOffline.Visible = false;
			// 
			// lTestMode
			// 
			this.lTestMode.AutoSize = true;
			this.lTestMode.BackColor = System.Drawing.Color.Transparent;
			this.lTestMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lTestMode.ForeColor = System.Drawing.Color.Red;
			this.lTestMode.Location = new System.Drawing.Point(153, 117);
			this.lTestMode.Name = "lTestMode";
			this.lTestMode.Size = new System.Drawing.Size(73, 16);
			this.lTestMode.TabIndex = 8;
			this.lTestMode.Text = "Test Mode";
			// 
			// lLocalTime
			// 
			this.lLocalTime.AutoSize = true;
			this.lLocalTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
			this.lLocalTime.Location = new System.Drawing.Point(203, 18);
			this.lLocalTime.Name = "lLocalTime";
			this.lLocalTime.Size = new System.Drawing.Size(146, 20);
			this.lLocalTime.TabIndex = 7;
			this.lLocalTime.Text = "Local Daylight Time";
			// 
			// lUTCtime
			// 
			this.lUTCtime.AutoSize = true;
			this.lUTCtime.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
			this.lUTCtime.Location = new System.Drawing.Point(67, 18);
			this.lUTCtime.Name = "lUTCtime";
			this.lUTCtime.Size = new System.Drawing.Size(79, 20);
			this.lUTCtime.TabIndex = 6;
			this.lUTCtime.Text = "UTC Time";
			// 
			// lLocalDate
			// 
			this.lLocalDate.AutoSize = true;
			this.lLocalDate.Location = new System.Drawing.Point(240, 119);
			this.lLocalDate.MaximumSize = new System.Drawing.Size(80, 13);
			this.lLocalDate.MinimumSize = new System.Drawing.Size(80, 13);
			this.lLocalDate.Name = "lLocalDate";
			this.lLocalDate.Size = new System.Drawing.Size(80, 13);
			this.lLocalDate.TabIndex = 5;
			this.lLocalDate.Text = "33 333 3333";
			this.lLocalDate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lUTCdate
			// 
			this.lUTCdate.AutoSize = true;
			this.lUTCdate.Location = new System.Drawing.Point(66, 119);
			this.lUTCdate.MaximumSize = new System.Drawing.Size(80, 13);
			this.lUTCdate.MinimumSize = new System.Drawing.Size(80, 13);
			this.lUTCdate.Name = "lUTCdate";
			this.lUTCdate.Size = new System.Drawing.Size(80, 13);
			this.lUTCdate.TabIndex = 4;
			this.lUTCdate.Text = "33 333 3333";
			this.lUTCdate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// LocalDigitalTime
			// 
			this.LocalDigitalTime.BackColor = System.Drawing.Color.White;
			this.LocalDigitalTime.Location = new System.Drawing.Point(209, 38);
			this.LocalDigitalTime.Margin = new System.Windows.Forms.Padding(4);
			this.LocalDigitalTime.Name = "LocalDigitalTime";
			this.LocalDigitalTime.Size = new System.Drawing.Size(140, 75);
			this.LocalDigitalTime.TabIndex = 3;
			this.LocalDigitalTime.Time = new System.DateTime(((long)(0)));
			this.LocalDigitalTime.Click += new System.EventHandler(this.LocalTime_Click);
			// 
			// LocalAnalogTime
			// 
			this.LocalAnalogTime.BackColor = System.Drawing.Color.White;
			this.LocalAnalogTime.Location = new System.Drawing.Point(230, 42);
			this.LocalAnalogTime.Margin = new System.Windows.Forms.Padding(4);
			this.LocalAnalogTime.Name = "LocalAnalogTime";
			this.LocalAnalogTime.Size = new System.Drawing.Size(140, 75);
			this.LocalAnalogTime.TabIndex = 1;
			this.LocalAnalogTime.Time = new System.DateTime(((long)(0)));
			this.LocalAnalogTime.Click += new System.EventHandler(this.LocalTime_Click);
			// 
			// UTCdigitalTime
			// 
			this.UTCdigitalTime.BackColor = System.Drawing.Color.White;
			this.UTCdigitalTime.Location = new System.Drawing.Point(35, 38);
			this.UTCdigitalTime.Margin = new System.Windows.Forms.Padding(4);
			this.UTCdigitalTime.Name = "UTCdigitalTime";
			this.UTCdigitalTime.Size = new System.Drawing.Size(140, 75);
			this.UTCdigitalTime.TabIndex = 0;
			this.UTCdigitalTime.Time = new System.DateTime(((long)(0)));
			this.UTCdigitalTime.Click += new System.EventHandler(this.UTCtime_Click);
			// 
			// UTCanalogTime
			// 
			this.UTCanalogTime.BackColor = System.Drawing.Color.White;
			this.UTCanalogTime.Location = new System.Drawing.Point(56, 42);
			this.UTCanalogTime.Margin = new System.Windows.Forms.Padding(4);
			this.UTCanalogTime.Name = "UTCanalogTime";
			this.UTCanalogTime.Size = new System.Drawing.Size(140, 75);
			this.UTCanalogTime.TabIndex = 2;
			this.UTCanalogTime.Time = new System.DateTime(((long)(0)));
			this.UTCanalogTime.Click += new System.EventHandler(this.UTCtime_Click);
			// 
			// gbNoTime
			// 
			this.gbNoTime.Controls.Add(this.lTimeUnavailable);
			this.gbNoTime.Location = new System.Drawing.Point(3, 3);
			this.gbNoTime.Name = "gbNoTime";
			this.gbNoTime.Size = new System.Drawing.Size(387, 143);
			this.gbNoTime.TabIndex = 11;
			this.gbNoTime.TabStop = false;
			this.gbNoTime.Text = "Time";
			// 
			// lTimeUnavailable
			// 
			this.lTimeUnavailable.AutoSize = true;
			this.lTimeUnavailable.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
			this.lTimeUnavailable.Location = new System.Drawing.Point(119, 39);
			this.lTimeUnavailable.Name = "lTimeUnavailable";
			this.lTimeUnavailable.Size = new System.Drawing.Size(139, 20);
			this.lTimeUnavailable.TabIndex = 9;
			this.lTimeUnavailable.Text = "Time Not Available";
			// 
			// lbStatus
			// 
			this.lbStatus.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbStatus.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this.lbStatus.Enabled = false;
			this.lbStatus.FormattingEnabled = true;
			this.lbStatus.Location = new System.Drawing.Point(3, 16);
			this.lbStatus.Name = "lbStatus";
			this.lbStatus.Size = new System.Drawing.Size(221, 425);
			this.lbStatus.TabIndex = 0;
			this.lbStatus.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.lbStatus_DrawItem);
			this.lbStatus.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.lbStatus_MeasureItem);
			// 
			// TimeTab
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.gbSourcePriority);
			this.Controls.Add(this.gbSysInfo);
			this.Controls.Add(this.gbLocalization);
			this.Controls.Add(this.tlpNoAccess);
			this.Controls.Add(this.gbTime);
			this.Controls.Add(this.gbNoTime);
			this.Name = "TimeTab";
			this.Size = new System.Drawing.Size(632, 461);
			this.gbSourcePriority.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.gbSysInfo.ResumeLayout(false);
			this.gbLocalization.ResumeLayout(false);
			this.gbLocalization.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudDaylightSaving)).EndInit();
			this.tlpNoAccess.ResumeLayout(false);
			this.tlpNoAccess.PerformLayout();
			this.gbTime.ResumeLayout(false);
			this.gbTime.PerformLayout();
			this.gbNoTime.ResumeLayout(false);
			this.gbNoTime.PerformLayout();
			this.ResumeLayout(false);

		}

		private System.Windows.Forms.GroupBox gbTime;
		private System.Windows.Forms.GroupBox gbLocalization;
		private System.Windows.Forms.Label lLocalTime;
		private System.Windows.Forms.Label lUTCtime;
		private System.Windows.Forms.Label lLocalDate;
		private System.Windows.Forms.Label lUTCdate;
		private Solrenor.Controls.AnalogClockControl LocalAnalogTime;
		private Solrenor.Controls.DigitalClockControl LocalDigitalTime;
		private Solrenor.Controls.AnalogClockControl UTCanalogTime;
		private Solrenor.Controls.DigitalClockControl UTCdigitalTime;
		private System.Windows.Forms.Label lEnd;
		private System.Windows.Forms.Label lStart;
		/// <summary>
		/// Holds 105 offsets from UTC -12:00 to UTC +14:00 in 15-minute steps, with plain "UTC" at
		/// index 48; every minutes/index conversion in this class depends on that layout.
		/// </summary>
		private System.Windows.Forms.ComboBox cbLstOffset;
		private System.Windows.Forms.Button bLookupTimezone;
		private System.Windows.Forms.Label lDaylightSavings;
		private System.Windows.Forms.CheckBox cbDstSameDay;
		private System.Windows.Forms.CheckBox cbDstObserved;
		private System.Windows.Forms.Label lStdTimeIs;
		private Solrenor.Controls.DST_end_selection dstEnd;
		private Solrenor.Controls.DST_start_selection dstStart;
		private System.Windows.Forms.GroupBox gbSysInfo;
		private System.Windows.Forms.TableLayoutPanel tlpNoAccess;
		private System.Windows.Forms.Label lNoAccess;
		private System.Windows.Forms.GroupBox gbNoTime;
		private System.Windows.Forms.Label lTimeUnavailable;
		private System.Windows.Forms.Label lTestMode;
		/// <summary>
		/// Daylight delta in minutes, 0 to 120, starting at 60.
		/// </summary>
		private System.Windows.Forms.NumericUpDown nudDaylightSaving;
		private System.Windows.Forms.GroupBox gbSourcePriority;
		private System.Windows.Forms.Button btnTestTime;
		private System.Windows.Forms.Label lTest;
		private System.Windows.Forms.Label lPriority;
		private System.Windows.Forms.Label lTestState;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Label lTestStatus;
		private System.Windows.Forms.Label lOffline;
		private System.Windows.Forms.FlowLayoutPanel flowPriority;
		/// <summary>
		/// Owner-drawn with variable row heights and disabled, so rows come only from SetStatus and
		/// are painted by the handlers above.
		/// </summary>
		private System.Windows.Forms.ListBox lbStatus;

		#endregion
	}
}
