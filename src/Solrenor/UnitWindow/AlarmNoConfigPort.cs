/*
 * Builds a descriptive alarm-relay tab. The constructor registers one MyStaticElements entry for
 * each requested AlarmType, each bound to an alarms.active variable, and then SetAlarmText derives
 * a caption and explanation from the end of MyName. MyName must be assigned before SetAlarmText
 * runs, because that method splits it. GetAlarmName maps variable-name strings back to display
 * labels, and the availability check does nothing for this tab.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using KAV;

namespace Solrenor.UnitWindow
{
    partial class AlarmNoConfigPort : UserTabControl
    {
        public enum AlarmType
        {
            power_fail_a,
            power_fail_b,
            satellites_low,
            holdover,
            non_holdover,
            antenna_low,
            antenna_high
        }
        
        /// <summary>
        /// Returns a new array on every read, holding all seven values in declaration order; the
        /// constructor uses it as the default set.
        /// </summary>
        AlarmType[] AlarmTypes { get { return new AlarmType[] { AlarmType.power_fail_a, AlarmType.power_fail_b, AlarmType.satellites_low, AlarmType.holdover, AlarmType.non_holdover, AlarmType.antenna_low, AlarmType.antenna_high }; } }
        
        public AlarmNoConfigPort(string name, KavSet config, HasChanged changed, params AlarmType [] alarms) : base(config)
        {

            InitializeComponent();
            MyChangeFunct = changed;
            MyName = name;
            // Because of params, a call that passes no alarms gets an empty array rather than
            // null, so it registers nothing; only an explicit null selects all seven.
            if (alarms == null)
                alarms = AlarmTypes;



            foreach (AlarmType alarm in alarms)
            {
                // Each case keys the element by the enum name and binds it to "alarms.active."
                // followed by that name. new Control[1] is a one-slot array whose single entry is
                // null.
                switch (alarm)
                {
                    case AlarmType.power_fail_a:
                        MyStaticElements.Add("power_fail_a", new UserElement(null, null, new string[] { "alarms.active.power_fail_a" }, null, new Control[1]));
                        break;
                    case AlarmType.power_fail_b:
                        MyStaticElements.Add("power_fail_b", new UserElement(null, null, new string[] { "alarms.active.power_fail_b" }, null, new Control[1]));
                        break;
                    case AlarmType.satellites_low:
                        MyStaticElements.Add("satellites_low", new UserElement(null, null, new string[] { "alarms.active.satellites_low" }, null, new Control[1]));
                        break;
                    case AlarmType.holdover:
                        MyStaticElements.Add("holdover", new UserElement(null, null, new string[] { "alarms.active.holdover" }, null, new Control[1]));
                        break;
                    case AlarmType.non_holdover:
                        MyStaticElements.Add("non_holdover", new UserElement(null, null, new string[] { "alarms.active.non_holdover" }, null, new Control[1]));
                        break;
                    case AlarmType.antenna_low:
                        MyStaticElements.Add("antenna_low", new UserElement(null, null, new string[] { "alarms.active.antenna_low" }, null, new Control[1]));
                        break;
                    case AlarmType.antenna_high:
                        MyStaticElements.Add("antenna_high", new UserElement(null, null, new string[] { "alarms.active.antenna_high" }, null, new Control[1]));
                        break;

                }
            }
            
            SetAlarmText();

        }

        private void SetAlarmText()
        {
            // Takes the text after the last '-' and trims it. For example, "Relay 2 - Power A"
            // gives "Power A", so the caption is "Power A Alarm Relay" and the lower-cased "power
            // a" matches a case below. A name with no '-' is used whole.
            string name = MyName.Split('-').Last().Trim();
            gbAlarmText.Text = name + " Alarm Relay";


            StringBuilder builder = new StringBuilder();
            // A name that matches none of the four cases gets no specific sentence, so the text
            // begins with the blank line and then the generic contact paragraph.
            switch (name.ToLower())
            {
                case "antenna" :
                    builder.AppendLine("A GPS signal receive fail (Antenna fail) alarm. Alarm signalling is delayed by 5 seconds");
                    break;
                case "sync" :
                    builder.AppendLine("A time source synchronization fail alarm.At the expiry of the sync “Holdover time”, the alarm condition is signaled. When sync is restored, the alarm condition is retained for 5 seconds before being cancelled."
                    + "The holdover time is configured on the I/O tab.");
                    break;
                case "power a":
                    builder.AppendLine("A power “A” fail alarm. Alarm signalling is delayed by 5 seconds");
                    break;
                case "power b":
                    builder.AppendLine("A power “B” fail alarm. Alarm signalling is delayed by 5 seconds");
                    break;


            }
            builder.AppendLine();
            builder.AppendLine("The alarm output is a type A (normally-open) dry contact type (implemented using a solid state relay)."
                + "The “+” and “-“ symbols represent the positive and negative terminals respectively. Contact rating: 200 V, 150 mA DC or 150 V, 100mA AC.");


            rtAlarmText.Text = builder.ToString();
        }

        private string GetAlarmName(string VariableNames)
        {
            if (VariableNames.Contains("power_fail_a"))
                return "Power A";
            if (VariableNames.Contains("power_fail_b"))
                return "Power B";
            if (VariableNames.Contains("satellites_low"))
                return "Low Satellites";
            // non_holdover must be tested before holdover, because any string containing
            // "non_holdover" also contains "holdover" and would otherwise be labelled "Holdover".
            if (VariableNames.Contains("non_holdover"))
                return "Sync";
            if (VariableNames.Contains("holdover"))
                return "Holdover";
            // Both antenna variables map to the same "Antenna" label; a string that matches none
            // of the checks yields an empty string.
            if (VariableNames.Contains("antenna_low"))
                return "Antenna";
            if (VariableNames.Contains("antenna_high"))
                return "Antenna";

            return "";
        }


        /// <summary>
        /// This override is empty, so the tab changes nothing whatever the value of ShowStatic.
        /// </summary>
        public override void CheckFieldAvailability(bool ShowStatic)
        {
        }
    }
}
