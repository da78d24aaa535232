/*
 * Shows alarm configuration and live alarm state for a unit in one list view, with a row for each
 * alarm display name. The constructor registers a static element for each "alarms.relay.*" key and
 * a dynamic, slowly polled element for each "alarms.active.*" key found in the configuration.
 * SetAlarmEn creates or updates the row and its check box, and GetAlarmEn reads the check box
 * back. SetAlarmStatus writes the status column. Rows are matched by display name through
 * GetAlarmName and FindRow, so the two antenna alarms share one row. Check-box edits go through
 * lvAlarm_ItemChecked, which reports changes or reverts read-only rows.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Solrenor.UnitWindow
{
    partial class AlarmOutputPort : UserTabControl
    {
        /// <summary>
        /// Each name is used verbatim as the suffix of the "alarms.relay." and "alarms.active."
        /// configuration keys.
        /// </summary>
        public enum AlarmType
        {
            power_fail_a, power_fail_b,
            satellites_low, holdover, non_holdover,
            antenna_low, antenna_high,
        };

        /// <summary>
        /// Lists all seven alarm types in a new array on each read, and the constructor uses it
        /// when the caller passes no list.
        /// </summary>
        AlarmType[] AlarmTypes
        {
            get
            {
                return new AlarmType[]
                { 
                    AlarmType.power_fail_a,
                    AlarmType.power_fail_b,
                    AlarmType.satellites_low,
                    AlarmType.holdover,
                    AlarmType.non_holdover,
                    AlarmType.antenna_low,
                    AlarmType.antenna_high
                };
            }
        }

        /// <summary>
        /// Registers only the elements whose keys exist in config. The global enable and invert
        /// check boxes are bound only if their keys are present, and the designer leaves them
        /// hidden.
        /// </summary>
        public AlarmOutputPort(string name, KAV.KavSet config, HasChanged changed, AlarmType[] alarms = null)
            : base(config)
        {
            this.InitializeComponent();

            this.MyChangeFunct = changed;
            this.MyName = name;

            if (alarms == null) { alarms = AlarmTypes; }

            if (config.ContainsKey("system.alarm.enable"))
            {
                this.MyStaticElements.Add("cbAlarmEnable", new UserElement(SetBool, GetBool, new string[] { "system.alarm.enable" }, new string[] { "Alarm Enable" }, new Control[] { cbAlarmEnable }));
            }
            if (config.ContainsKey("system.alarm.invert"))
            {
                this.MyStaticElements.Add("cbAlarmInvert", new UserElement(SetBool, GetBool, new string[] { "system.alarm.invert" }, new string[] { "Alarm Invert Level" }, new Control[] { cbAlarmInvert }));
            }

            bool found = false;
            foreach (AlarmType alarm in alarms)
            {
                string enable = string.Format("alarms.relay.{0}", alarm.ToString());
                string status = string.Format("alarms.active.{0}", alarm.ToString());

                if (config.ContainsKey(enable))
                {
                    // The element's control array has one empty slot, because its rows are created
                    // later by SetAlarmEn rather than bound here.
                    this.MyStaticElements.Add(alarm.ToString(), new UserElement(SetAlarmEn, GetAlarmEn, new string[] { enable }, null, new Control[1]));
                    found = true;
                }
                if (config.ContainsKey(status))
                {
                    this.MyDynamicElements.Add(string.Format("active.{0}", alarm.ToString()), new UserElement(SetAlarmStatus, UserElement.pollSpeed.SLOW, new string[] { status }, new Control[] { lvAlarms }));
                }
            }

            // Check boxes are shown only when at least one alarm has an enable key.
            lvAlarms.CheckBoxes = found;
        }

        /* Return the status line name for a variable */
        string GetAlarmName(string VariableNames)
        {
            // The order matters: "non_holdover" is tested before "holdover" because it contains
            // that text. Both antenna variables map to the same "Antenna" row.
            if (VariableNames.Contains("power_fail_a")) { return "Power A"; }
            if (VariableNames.Contains("power_fail_b")) { return "Power B"; }
            if (VariableNames.Contains("satellites_low")) { return "Low Satellites"; }
            if (VariableNames.Contains("non_holdover")) { return "Sync"; }
            if (VariableNames.Contains("holdover")) { return "Holdover"; }
            if (VariableNames.Contains("antenna_low")) { return "Antenna"; }
            if (VariableNames.Contains("antenna_high")) { return "Antenna"; }
            return "";
        }

        public override void CheckFieldAvailability(bool ShowStatic)
        {
            return; /* Board objects enable all of their controls, the unit panel handles the overall enable */
        }

        // Finds the row for a particular variable
        ListViewItem FindRow(ListView entry, string name)
        {
            // Matches on the first column's text, which is the display name, so alarms sharing a
            // name resolve to the same row.
            foreach (ListViewItem item in entry.Items)
            {
                if (item.SubItems[0].Text == name)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Hides the check boxes when the element has nothing visible. Otherwise it reads the
        /// enable value, stores it as OldValue unless UpdateOnly, and creates or resets the row. It
        /// then tags the row with the element, sets its check state and reports the value through
        /// the change callback.
        /// </summary>
        void SetAlarmEn(UserElement me, KAV.KavSet NewData, bool UpdateOnly)
        {
            if (!me.AnyVisable)
            {
                /* No alarms available, hide the checkboxes! */
                this.lvAlarms.CheckBoxes = false;
                this.lvAlarms.Columns[0].Text = "Alarm";
                return;
            }
            this.lvAlarms.CheckBoxes = true;
            this.lvAlarms.Columns[0].Text = "Alarm Enable";
            string name = GetAlarmName(me.VariableNames.First());
            if (name == "") { return; }
            KAV.KavElement item;

            if (NewData.TryGetValue(me.VariableNames.First(), out item))
            {
                try
                {
                    bool value = item.Bool;
                    if (!UpdateOnly) { me.OldValue = value.ToString(); }
                    ListViewItem row = FindRow(lvAlarms, name);
                    if (row == null)
                    {
                        row = new ListViewItem(new string[] { name, "" });
                        this.lvAlarms.Items.Add(row);
                    }
                    else
                    {
                        row.SubItems[0].Text = name;
                        row.SubItems[1].Text = "";
                    }
                    // Any access other than ReadWrite greys the row, and lvAlarm_ItemChecked
                    // refuses edits to it.
                    if (me.AccessRights.First() != KAV.KavElement.AccessType.ReadWrite)
                    {
                        row.ForeColor = SystemColors.GrayText;
                    }
                    // The tag links the row to its element for GetAlarmEn and lvAlarm_ItemChecked.
                    row.Tag = me;
                    row.Checked = value;
                    row.UseItemStyleForSubItems = false;
                    row.SubItems[1].ForeColor = System.Drawing.Color.Red;
                    this.MyChangeFunct(me.GetVariableNames, me.OldValue, row.Checked.ToString());
                }
                catch { /* Most likely cause of error is converting to bool failing */ }
            }
        }

        /// <summary>
        /// Writes the row's check state into data when FetchAll is set or when it differs from the
        /// OldValue of the element tagged on the row.
        /// </summary>
        internal void GetAlarmEn(UserElement me, KAV.KavSet data, bool FetchAll)
        {
            // Note that this is fake, the alarms tab behaves differently to all other tabs
            string name = GetAlarmName(me.VariableNames.First());
            ListViewItem item = FindRow(this.lvAlarms, name);
            if (item != null)
            {
                UserElement shown = item.Tag as UserElement ?? me;
                if (FetchAll || (shown.OldValue != null && shown.OldValue != item.Checked.ToString()))
                {
                    data.Set(me.VariableNames.First(), item.Checked);
                }
            }
        }

        /// <summary>
        /// Fills the status column from the live value, creating the row if the enable element has
        /// not done so yet.
        /// </summary>
        void SetAlarmStatus(UserElement me, KAV.KavSet DynamicData, bool UpdateOnly)
        {
            if (!me.AnyVisable) { return; }
            string name = GetAlarmName(me.VariableNames.First());
            if (name == "") { return; }
            ListViewItem alarm = FindRow(lvAlarms, name);
            if (alarm == null)
            {
                alarm = new ListViewItem(new string[] { name, "" });
                alarm.UseItemStyleForSubItems = false;
                this.lvAlarms.Items.Add(alarm);
            }

            string value = "";
            System.Drawing.Color valuecolour = System.Drawing.Color.Green;
            KAV.KavElement item;
            if (DynamicData.TryGetValue(me.VariableNames.First(), out item) && item.IsValid)
            {
                try
                {
                    bool result = item.Bool;
                    switch (me.VariableNames.First())
                    {
                        // With both antenna alarms sharing one row, a false reading turns the text
                        // to Inactive only if it shows Inactive, this alarm's own fault text or
                        // nothing. That keeps one alarm from clearing the other's fault.
                        case "alarms.active.antenna_low":
                            if (result)
                            {
                                value = "Not Connected";
                                valuecolour = System.Drawing.Color.Red;
                            }
                            else if (alarm.SubItems[1].Text.ToUpper() == "INACTIVE" ||
                                alarm.SubItems[1].Text.ToUpper() == "NOT CONNECTED" ||
                                alarm.SubItems[1].Text == "")
                            {
                                value = "Inactive";
                                valuecolour = System.Drawing.Color.Green;
                            }
                            break;
                        case "alarms.active.antenna_high":
                            if (result)
                            {
                                value = "Short Circuit";
                                valuecolour = System.Drawing.Color.Red;
                            }
                            else if (alarm.SubItems[1].Text.ToUpper() == "INACTIVE" ||
                                alarm.SubItems[1].Text.ToUpper() == "SHORT CIRCUIT" ||
                                alarm.SubItems[1].Text == "")
                            {
                                value = "Inactive";
                                valuecolour = System.Drawing.Color.Green;
                            }
                            break;
                        default:
                            if (result)
                            {
                                value = "Alarm"; valuecolour = System.Drawing.Color.Red;
                            }
                            else
                            {
                                value = "Inactive"; valuecolour = System.Drawing.Color.Green;
                            }
                            break;
                    }
                }
                catch { /* Most likely cause of error is converting to bool failing */ }
            }

            // Enabled (checked) alarms show their status in capitals.
            if (alarm.Checked) { value = value.ToUpper(); }

            // An empty value, from an invalid reading or a kept antenna fault, leaves the column
            // alone, and unchanged text is not rewritten.
            if (alarm != null && value != "" && (alarm.SubItems[1].Text != value))
            {
                alarm.SubItems[1].ForeColor = valuecolour;
                alarm.SubItems[1].Text = value;
            }
        }

        internal override void cbCheckedChanged(object sender, EventArgs e)
        {
            base.cbCheckedChanged(sender, e);
        }

        /// <summary>
        /// Reports a user's check-box change through the change callback with the element's
        /// OldValue as the previous state.
        /// </summary>
        private void lvAlarm_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            bool dest_state = e.Item.Checked;
            UserElement me = (UserElement)e.Item.Tag;
            if (me != null)
            {
                if (me.AccessRights.First() != KAV.KavElement.AccessType.ReadWrite)
                {
                    // Read only access, reject the state and re-set the state
                    e.Item.Checked = Convert.ToBoolean(me.OldValue);
                    return;
                }
                if (me.OldValue == null)
                {
                    // Base values are whatever we read - recover from errors where me.oldvalue may not be set
                    me.OldValue = (!dest_state).ToString();
                }
                this.MyChangeFunct(me.GetVariableNames, me.OldValue, dest_state.ToString());
            }
        }
    }
}
