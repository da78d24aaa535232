/*
 * Provides a tab for one IRIG-B output port where the user picks stream A or B, and converts that
 * choice to and from an integer output type held in a KavSet. The constructor registers an element
 * whose dispatcher SetType loads the radio buttons from incoming data and whose fetcher GetType
 * writes the type back only when the choice changed. Loading data and clicking a radio button both
 * rebuild the displayed name with GetTypeString, call the parent window updater and report the old
 * and new values through the change callback. The isAM flag picks AM or DCLS codes.
 * SetCallbackParentWindow must run before either path, since both invoke WindowUpdater.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using KAV;

namespace Solrenor.UnitWindow
{
    internal partial class IRIGPort : UserTabControl
    {
        public enum EveryInterval : int { DAY, HOUR, MINUTE, SECOND }
        public enum OutputKind : int { PROGRAMMABLE_PULSE, IRIGB_DCLS, IRIGB_MM, DCF77, IRIGB_ALT_DCLS, IRIGB_ALT_MM, STRING,IRIGB_AM,IRIGB_ALT_AM }
        private int PortIndex;
        public TabControl t1;
        private string portName;
        /// <summary>
        /// Chooses the AM codes (7, 8) over the DCLS codes (1, 4) when reading and writing the
        /// output type.
        /// </summary>
        private bool isAM;

        internal override void SetCallbackParentWindow(ParentWindowUpdate callthis)
        {
            // Stored callback is invoked after every name change; while it is unset, invoking it
            // throws.
            WindowUpdater = callthis;
        }

        ToolTip MyToolTipOutputKind = new ToolTip();
        int[] MaxValue = new int[4];

        public IRIGPort(string name, bool isAM, KavSet config, HasChanged changed, int index) : base(config)
        {
            InitializeComponent();
            MyChangeFunct = changed;
            portName = name.Trim();
            MyName = name;
            MyUsesIrig = true;
            PortIndex = index;
            this.isAM = isAM;
            // The "{0}" in the variable and label names is presumably filled with the port index,
            // so each port reads and writes its own type entry.
            MyStaticElements.Add("cbOutputKind", new UserElement(index, new NewDispatcher(SetType), new NewFetcher(GetType), new string[] { "output.type.{0}" }, new string[] { "Output {0} Type" }));
            MyStaticElements.Add("rbStream", new UserElement(index, null, null, new string[] { "output.irig.binary_seconds.2" }, new string[] { "Output Payload" }, radioStreamA,radioStreamB,lPayload));
        }

        /// <summary>
        /// Any stored type is coerced to one of the two kinds this port supports: the ALT codes
        /// become stream B and all other codes become stream A. For example, 5 (IRIGB_ALT_MM) with
        /// isAM false becomes IRIGB_ALT_DCLS and checks stream B.
        /// </summary>
        private void SetType(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement ke;
            if (NewData.TryGetValue(me.VariableNames.First(), out ke))
            {
                try
                {
                    OutputKind kind = (OutputKind)ke.Int32;
                    if (kind == OutputKind.IRIGB_ALT_DCLS || kind == OutputKind.IRIGB_ALT_MM || kind == OutputKind.IRIGB_ALT_AM)
                    {
                        kind = isAM ? OutputKind.IRIGB_ALT_AM : OutputKind.IRIGB_ALT_DCLS;
                    }
                    else
                    {
                        kind = isAM ? OutputKind.IRIGB_AM : OutputKind.IRIGB_DCLS;
                    }
                    // Setting Checked raises rbCheckedChanged through the designer wiring, so the
                    // change callback can run from there as well as below.
                    radioStreamB.Checked = (kind == OutputKind.IRIGB_ALT_DCLS || kind == OutputKind.IRIGB_ALT_MM || kind == OutputKind.IRIGB_ALT_AM);
                    radioStreamA.Checked = !radioStreamB.Checked;
                    // OldValue is the baseline GetType compares against; it is kept as the string
                    // "True" or "False" of stream A's state.
                    if (!UpdateOnly)
                        me.OldValue = radioStreamA.Checked.ToString();

                    // For AM kinds the baseline is reset even when UpdateOnly is true.
                    if (kind == OutputKind.IRIGB_ALT_AM || kind == OutputKind.IRIGB_AM)
                    {
                        me.OldValue = radioStreamA.Checked.ToString();
                    }

                    MyName = GetTypeString(kind);
                    WindowUpdater.Invoke();
                    MyChangeFunct.Invoke(me.GetVariableNames, me.OldValue, radioStreamA.Checked.ToString());
                }
                catch (Exception)
                { 
                }
            }
        }

        /// <summary>
        /// Writes the type only when FetchAll is set or stream A's state differs from the recorded
        /// baseline. With no baseline and FetchAll false, nothing is written. Example: baseline
        /// "True", stream B now checked, isAM true gives 8.
        /// </summary>
        private void GetType(UserElement me, KavSet data, bool FetchAll)
        {
            OutputKind ok;
            if (radioStreamB.Checked)
                ok = isAM ? OutputKind.IRIGB_ALT_AM : OutputKind.IRIGB_ALT_DCLS;
            else
                ok = isAM ? OutputKind.IRIGB_AM : OutputKind.IRIGB_DCLS;
            if (FetchAll || me.OldValue != null && me.OldValue != radioStreamA.Checked.ToString())
                data.Set(me.VariableNames.First(), (int)ok);
        }

        /// <summary>
        /// Returns null for STRING and for values outside the enum.
        /// </summary>
        private string GetShortTypeString(OutputKind value)
        {
            switch (value)
            {
                case OutputKind.PROGRAMMABLE_PULSE:
                    return "User Defined";
                case OutputKind.IRIGB_DCLS:
                    return "IRIG-B, Stream A, DCLS";
                case OutputKind.IRIGB_MM:
                    return "IRIG-B, Stream A, Manchester";
                case OutputKind.DCF77:
                    return "DCF 77";
                case OutputKind.IRIGB_ALT_DCLS:
                    return "IRIG-B, Stream B, DCLS";
                case OutputKind.IRIGB_ALT_MM:
                    return "IRIG-B, Stream B, Manchester";
                case OutputKind.IRIGB_AM:
                    return "IRIG-B, Stream A, AM";
                case OutputKind.IRIGB_ALT_AM:
                    return "IRIG-B, Stream B, AM";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Prefixes the trimmed port name; the stream letter appears only when MaxIRIG is above
        /// one. For example, IRIGB_ALT_AM with MaxIRIG 2 gives "&lt;port&gt; - IRIG-B - Stream B -
        /// AM". STRING and unknown values yield just the port name.
        /// </summary>
        private string GetTypeString(OutputKind value)
        {
            StringBuilder ret = new StringBuilder(portName);
            switch (value)
            {
                case OutputKind.PROGRAMMABLE_PULSE:
                    ret.Append(" - User Defined Pulse");
                    break;
                case OutputKind.IRIGB_DCLS:
                    if(MaxIRIG > 1)
                        ret.Append(" - IRIG-B - Stream A - DCLS");
                    else
                        ret.Append(" - IRIG-B - DCLS");
                    break;
                case OutputKind.IRIGB_MM:
                    if (MaxIRIG > 1)
                        ret.Append(" - IRIG-B - Stream A - Manchester");
                    else
                        ret.Append(" - IRIG-B - Manchester");
                    break;
                case OutputKind.DCF77:
                    ret.Append(" - DCF 77");
                    break;
                case OutputKind.IRIGB_ALT_DCLS:
                    if (MaxIRIG > 1)
                        ret.Append(" - IRIG-B - Stream B - DCLS");
                    else
                        ret.Append(" - IRIG-B - DCLS");
                    break;
                case OutputKind.IRIGB_ALT_MM:
                    if (MaxIRIG > 1)
                        ret.Append(" - IRIG-B - Stream B - Manchester");
                    else
                        ret.Append(" - IRIG-B - Manchester");
                    break;
                case OutputKind.IRIGB_AM:
                    if (MaxIRIG > 1)
                        ret.Append(" - IRIG-B - Stream A - AM");
                    else
                        ret.Append(" - IRIG-B - AM");
                    break;
                case OutputKind.IRIGB_ALT_AM:
                    if (MaxIRIG > 1)
                        ret.Append(" - IRIG-B - Stream B - AM");
                    else
                        ret.Append(" - IRIG-B - AM");
                    break;
            }
            return ret.ToString();
        }

        /// <summary>
        /// Selects the first tab in t1 whose title contains "(A)", "(B)" or, when the radio buttons
        /// are hidden, "IRIG". If no title matches, the selection stays as it is. t1 must be
        /// assigned first.
        /// </summary>
        public void refreshGlobalSettingsDisplay()
        {
            string SearchString = "Defualt";
            if (radioStreamA.Visible)
            {
                if (radioStreamA.Checked)
                    SearchString = "(A)";
                else
                    SearchString = "(B)";
            }
            else
                SearchString = "IRIG";

            foreach (var i in t1.TabPages)
            {
                if (((TabPage)i).Text.Contains(SearchString))
                {
                    t1.SelectedTab = (TabPage)i;
                    break;
                }
            }
        }

        /// <summary>
        /// Both radio buttons share this handler, so one click raises it twice: once for the button
        /// losing its check and once for the button gaining it.
        /// </summary>
        private void rbCheckedChanged(object sender, EventArgs e)
        {
            UserElement me = MyStaticElements["cbOutputKind"];
            if (me != null)
            {
                OutputKind value;
                // The name is always built from the AM kinds here, whatever isAM holds.
                if (radioStreamB.Checked)
                    value = OutputKind.IRIGB_ALT_AM;
                else
                    value = OutputKind.IRIGB_AM;
                MyName = GetTypeString(value);
                refreshGlobalSettingsDisplay();
                WindowUpdater.Invoke();
                MyChangeFunct.Invoke(me.GetVariableNames, me.OldValue, radioStreamA.Checked.ToString());
            }
        }
    }
}
