/*
 * Edits one daylight saving rule as a set of fields: instance, weekday, month, hour and minute.
 * With FixedDate, the instance list becomes the days 1 to 31 and the weekday box is hidden.
 * SetTime fills the fields from a TimeOnOff with MyUpdating set, which silences each field's own
 * change event, and then reports once; GetTime reads the fields back as 1-based numbers. Changes
 * are detected by comparing rule text: MyOldValue holds the text of the loaded rule, and each
 * report passes the object names, that old text and the current text to the callback.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Solrenor.UnitWindow;

namespace Solrenor.Controls
{
    /// <summary>
    /// Edits the rule that starts daylight saving: "2nd Sunday of March at 02:00", or with
    /// FixedDate "14 of March at 02:00". Edits are reported through the HasChanged callback under
    /// the names of the clock objects the rule is stored in, the same names TimeTab's element
    /// for this control carries.
    /// </summary>
    class DST_start_selection : UserControl
    {
        /// <summary>
        /// The list index plus one is the stored Instance, so "last" is 5.
        /// </summary>
        static readonly string[] InstanceNames = { "1st", "2nd", "3rd", "4th", "last" };

        string MyVariableNames;
        UserTabControl.HasChanged MyChangeFunct;
        string MyOldValue;
        bool MyFixedDate;
        // Set while the fields are filled from code, so each field does not report on its own.
        bool MyUpdating;

        private ComboBox cbInstance;
        private ComboBox cbDay;
        private Label lOf;
        private ComboBox cbMonth;
        private Label lAt;
        private NumericUpDown nudHour;
        private Label lColon;
        private NumericUpDown nudMinute;

        public DST_start_selection()
            : this("localtime.ldt_on")
        {
        }

        protected DST_start_selection(string objectPrefix)
        {
            // A comma-separated list of the five object names; for example, the prefix
            // "localtime.ldt_on" gives "localtime.ldt_on.month" first.
            MyVariableNames = String.Format("{0}.month,{0}.day_of_week,{0}.instance,{0}.time.hour,{0}.time.minute", objectPrefix);
            InitializeComponent();
            // The selections below would fire FieldChanged; MyUpdating keeps them quiet, so
            // MyOldValue stays null until the first load or edit sets it.
            MyUpdating = true;
            DateTimeFormatInfo dtfi = CultureInfo.CurrentCulture.DateTimeFormat;
            FillInstances();
            // DayNames begins with Sunday, so a stored DayOfWeek of 1 is Sunday. MonthNames has a
            // thirteenth, empty entry, which is why only 12 are added.
            for (int i = 0; i < 7; i++)
                cbDay.Items.Add(dtfi.DayNames[i]);
            for (int i = 0; i < 12; i++)
                cbMonth.Items.Add(dtfi.MonthNames[i]);
            cbInstance.SelectedIndex = 0;
            cbDay.SelectedIndex = 0;
            cbMonth.SelectedIndex = 0;
            MyUpdating = false;
        }

        private void InitializeComponent()
        {
            this.cbInstance = new System.Windows.Forms.ComboBox();
            this.cbDay = new System.Windows.Forms.ComboBox();
            this.lOf = new System.Windows.Forms.Label();
            this.cbMonth = new System.Windows.Forms.ComboBox();
            this.lAt = new System.Windows.Forms.Label();
            this.nudHour = new System.Windows.Forms.NumericUpDown();
            this.lColon = new System.Windows.Forms.Label();
            this.nudMinute = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.nudHour)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinute)).BeginInit();
            this.SuspendLayout();
            // 
            // cbInstance
            // 
            this.cbInstance.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbInstance.Location = new System.Drawing.Point(0, 4);
            this.cbInstance.Name = "cbInstance";
            this.cbInstance.Size = new System.Drawing.Size(50, 21);
            this.cbInstance.TabIndex = 0;
            this.cbInstance.SelectedIndexChanged += new System.EventHandler(this.FieldChanged);
            // 
            // cbDay
            // 
            this.cbDay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDay.Location = new System.Drawing.Point(54, 4);
            this.cbDay.Name = "cbDay";
            this.cbDay.Size = new System.Drawing.Size(86, 21);
            this.cbDay.TabIndex = 1;
            this.cbDay.SelectedIndexChanged += new System.EventHandler(this.FieldChanged);
            // 
            // lOf
            // 
            this.lOf.Location = new System.Drawing.Point(142, 7);
            this.lOf.Name = "lOf";
            this.lOf.Size = new System.Drawing.Size(18, 15);
            this.lOf.Text = "of";
            // 
            // cbMonth
            // 
            this.cbMonth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMonth.Location = new System.Drawing.Point(160, 4);
            this.cbMonth.Name = "cbMonth";
            this.cbMonth.Size = new System.Drawing.Size(86, 21);
            this.cbMonth.TabIndex = 2;
            this.cbMonth.SelectedIndexChanged += new System.EventHandler(this.FieldChanged);
            // 
            // lAt
            // 
            this.lAt.Location = new System.Drawing.Point(249, 7);
            this.lAt.Name = "lAt";
            this.lAt.Size = new System.Drawing.Size(18, 15);
            this.lAt.Text = "at";
            // 
            // nudHour
            // 
            this.nudHour.Location = new System.Drawing.Point(268, 4);
            this.nudHour.Maximum = new decimal(new int[] { 23, 0, 0, 0 });
            this.nudHour.Name = "nudHour";
            this.nudHour.Size = new System.Drawing.Size(40, 20);
            this.nudHour.TabIndex = 3;
            this.nudHour.ValueChanged += new System.EventHandler(this.FieldChanged);
            // 
            // lColon
            // 
            this.lColon.Location = new System.Drawing.Point(309, 7);
            this.lColon.Name = "lColon";
            this.lColon.Size = new System.Drawing.Size(8, 15);
            this.lColon.Text = ":";
            // 
            // nudMinute
            // 
            this.nudMinute.Location = new System.Drawing.Point(318, 4);
            this.nudMinute.Maximum = new decimal(new int[] { 59, 0, 0, 0 });
            this.nudMinute.Name = "nudMinute";
            this.nudMinute.Size = new System.Drawing.Size(40, 20);
            this.nudMinute.TabIndex = 4;
            this.nudMinute.ValueChanged += new System.EventHandler(this.FieldChanged);
            // 
            // DST_start_selection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cbInstance);
            this.Controls.Add(this.cbDay);
            this.Controls.Add(this.lOf);
            this.Controls.Add(this.cbMonth);
            this.Controls.Add(this.lAt);
            this.Controls.Add(this.nudHour);
            this.Controls.Add(this.lColon);
            this.Controls.Add(this.nudMinute);
            this.Name = "DST_start_selection";
            this.Size = new System.Drawing.Size(361, 30);
            ((System.ComponentModel.ISupportInitialize)(this.nudHour)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinute)).EndInit();
            this.ResumeLayout(false);
        }

        #region Public members

        /// <summary>
        /// Reports made before this is called are dropped, although MyOldValue is still captured.
        /// </summary>
        public void setup(UserTabControl.HasChanged changed)
        {
            MyChangeFunct = changed;
        }

        /// <summary>
        /// Shows a rule; a DayOfWeek of 0 shows it as a fixed date. Unless updateOnly, the rule
        /// also becomes the loaded value that HasChanged compares with.
        /// </summary>
        public void SetTime(TimeOnOff time, bool updateOnly)
        {
            MyUpdating = true;
            try
            {
                // The mode is set before the instance because FixedDate refills the instance list;
                // selecting the instance first would pick from the wrong list.
                FixedDate = time.DayOfWeek == 0;
                // Out-of-range values clear the selection instead of throwing; for example, an
                // Instance of 0 gives index -1.
                SelectIndex(cbInstance, time.Instance - 1);
                if (!MyFixedDate)
                    SelectIndex(cbDay, time.DayOfWeek - 1);
                SelectIndex(cbMonth, time.Month - 1);
                // Values are clamped to the box ranges, 0 to 23 and 0 to 59; for example, an Hour
                // of 25 shows 23.
                nudHour.Value = Math.Max(nudHour.Minimum, Math.Min(nudHour.Maximum, time.Hour));
                nudMinute.Value = Math.Max(nudMinute.Minimum, Math.Min(nudMinute.Maximum, time.Minute));
            }
            finally
            {
                MyUpdating = false;
            }
            // With updateOnly, the old text stays, so HasChanged becomes true if the shown rule
            // now differs from the loaded one.
            if (!updateOnly)
                MyOldValue = RuleText();
            // One report after all fields are set, instead of one per field.
            ReportChange();
        }

        /// <summary>
        /// Shows a rule chosen by the user elsewhere (the time zone lookup): a change against the
        /// loaded value.
        /// </summary>
        public void UpdateTime(TimeOnOff time)
        {
            SetTime(time, true);
        }

        /// <summary>
        /// A cleared selection reads back as 0, because SelectedIndex is -1.
        /// </summary>
        public TimeOnOff GetTime()
        {
            TimeOnOff time = new TimeOnOff();
            time.Month = cbMonth.SelectedIndex + 1;
            // Writing 0 in fixed-date mode lets SetTime recognise the same mode when the value
            // comes back; Instance is then the day of the month.
            time.DayOfWeek = MyFixedDate ? 0 : cbDay.SelectedIndex + 1;
            time.Instance = cbInstance.SelectedIndex + 1;
            time.Hour = (int)nudHour.Value;
            time.Minute = (int)nudMinute.Value;
            return time;
        }

        public bool HasChanged
        {
            // Before any value is loaded, this is false.
            get { return MyOldValue != null && MyOldValue != RuleText(); }
        }

        /// <summary>
        /// A fixed-date rule names a day of the month (1 to 31) instead of an instance of a
        /// weekday. Switching keeps the instance number where the new list has it.
        /// </summary>
        public bool FixedDate
        {
            get { return MyFixedDate; }
            set
            {
                if (value == MyFixedDate)
                    return;
                // The flag is saved and restored, so a call from SetTime neither reports on its
                // own nor clears SetTime's MyUpdating early.
                bool updating = MyUpdating;
                MyUpdating = true;
                MyFixedDate = value;
                int index = cbInstance.SelectedIndex;
                FillInstances();
                // The old index is kept where possible; for example, day 20 (index 19) becomes
                // "last" (index 4), and "3rd" becomes day "3".
                SelectIndex(cbInstance, Math.Min(index, cbInstance.Items.Count - 1));
                cbDay.Visible = !value;
                MyUpdating = updating;
                if (!updating)
                    ReportChange();
            }
        }

        #endregion

        #region Private methods

        void FillInstances()
        {
            cbInstance.Items.Clear();
            if (MyFixedDate)
            {
                for (int day = 1; day <= 31; day++)
                    cbInstance.Items.Add(day.ToString());
            }
            else
                cbInstance.Items.AddRange(InstanceNames);
        }

        static void SelectIndex(ComboBox cb, int index)
        {
            // A selection of -1 shows empty text, which RuleText then includes as it is.
            cb.SelectedIndex = (index >= 0 && index < cb.Items.Count) ? index : -1;
        }

        /// <summary>
        /// The rule as shown, as the change list and HasChanged see it.
        /// </summary>
        string RuleText()
        {
            // Under an English culture, for example, "14 March at 02:00"; with a weekday it reads
            // "2nd Sunday of March at 02:00".
            if (MyFixedDate)
                return String.Format("{0} {1} at {2:00}:{3:00}", cbInstance.Text, cbMonth.Text, nudHour.Value, nudMinute.Value);
            return String.Format("{0} {1} of {2} at {3:00}:{4:00}", cbInstance.Text, cbDay.Text, cbMonth.Text, nudHour.Value, nudMinute.Value);
        }

        void ReportChange()
        {
            // As in UserTabControl's handlers, a change before any load takes the value at that
            // point as the loaded one.
            if (MyOldValue == null)
                MyOldValue = RuleText();
            // The callback is called even when the old and new text are equal, so the receiver can
            // drop a change that was edited back to the loaded value.
            if (MyChangeFunct != null)
                MyChangeFunct(MyVariableNames, MyOldValue, RuleText());
        }

        private void FieldChanged(object sender, EventArgs e)
        {
            // Only edits made by the user reach here with MyUpdating clear; each one is reported
            // at once.
            if (!MyUpdating)
                ReportChange();
        }

        #endregion
    }
}
