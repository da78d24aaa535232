/*
 * Builds a descriptive tab for an IRIG-B output port. The constructor sets the group box caption
 * and the rich-text explanation, and registers the group box in MyStaticElements with an IRIG
 * extensions variable pattern. One constructor always uses the AM wording; the other chooses DC/AM
 * or AM wording from a flag.
 */
using System.Windows.Forms;
using KAV;

namespace Solrenor.UnitWindow
{
    partial class AMIRIGPortNoConfig : UserTabControl
    {
        public TabControl t1;

        /// <summary>
        /// Calls InitializeComponent first because gbAMIRIG and rtAMIRIGB stay null until it runs,
        /// and every later line uses them.
        /// </summary>
        public AMIRIGPortNoConfig(string name, KavSet config) : base(config)
        {
            InitializeComponent();
            this.MyName = name;


            // The "{0}" placeholders in the variable and label patterns are not filled in here;
            // both strings are passed to UserElement as they are.
            MyStaticElements.Add("gbAMIRIG", new UserElement(1, null, null, new string[] { "output.irig.ieee1344_extensions.{0}" }, new string[] { "IRIG {0} Extensions" }, gbAMIRIG));
            MyUsesIrig = true;
            gbAMIRIG.Text = "AM IRIG-B";
            rtAMIRIGB.Text = "An amplitude modulated IRIG-B (B12x) signal. The mark/space amplitude modulation ratio is 10:3, and peak to peak output level is 8 V (max), 120 Ω output impedance.\n\nThe content of the IRIG-B signal is configured using the IRIG-B sub-tab.";
        }

        public AMIRIGPortNoConfig(string name, KavSet config, bool DCAM) : base(config)
        {
            InitializeComponent();
            this.MyName = name;


            MyStaticElements.Add("gbAMIRIG", new UserElement(1, null, null, new string[] { "output.irig.ieee1344_extensions.{0}" }, new string[] { "IRIG {0} Extensions" }, gbAMIRIG));
            // When DCAM is true, the text describes a switch that selects a B12x or B00x signal.
            // When it is false, the text is the same AM wording as the two-argument constructor.
            if (DCAM)
            {
                gbAMIRIG.Text = "DC/AM IRIG-B";
                rtAMIRIGB.Text = "Use the switch below the port to select between amplitude modulated IRIG-B (B12x) signal or DCLS IRIG-B (B00x) signal.\n\nThe content of the IRIG-B signal is configured using the IRIG-B sub-tab.";
            }
            else
            {
                gbAMIRIG.Text = "AM IRIG-B";
                rtAMIRIGB.Text = "An amplitude modulated IRIG-B (B12x) signal. The mark/space amplitude modulation ratio is 10:3, and peak to peak output level is 8 V (max), 120 Ω output impedance.\n\nThe content of the IRIG-B signal is configured using the IRIG-B sub-tab.";
            }
        }

      
    }
}
