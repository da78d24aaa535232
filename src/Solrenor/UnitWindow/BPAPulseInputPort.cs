/*
 * Configuration page for two FLAR pulse inputs that shows a colored description of each port and
 * binds one UserElement to the input.irig.monitor and input.event_recording.enable settings. When
 * settings arrive, SetIRIGInput turns the two flags into a selection index and reports it through
 * the change callback, while GetIRIGInput writes fixed values for both settings on fetch.
 */
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using KAV;
using ValvaVia.Properties;

namespace Solrenor.UnitWindow
{
	/// <summary>
	/// Description of UnitPulse
	/// </summary>
	/// 
	internal partial class BPAPulseInputPort : UserTabControl
	{      
        string[] MyPortLabels;

        public BPAPulseInputPort(string name, KavSet config, UserTabControl.HasChanged changed, string[] portLabels) : base(config)
		{
            // gbIRIGInput and rtIrigInputText are created there, so registering the element or
            // filling the text earlier would pass or use null controls.
            InitializeComponent();//Must be called before MyStaticElements.add
			MyName = name;
			MyChangeFunct = changed;
            // Needs at least two labels, since SetIrigInputText reads entries 0 and 1.
            MyPortLabels = portLabels;
            MyStaticElements.Add("cbInputType", new UserElement(1, SetIRIGInput, GetIRIGInput, new string[] { "input.irig.monitor", "input.event_recording.enable"}, new string[] { "Input IRIG-B / Event Recording"}, new Control[] { this.gbIRIGInput }));
            SetIrigInputText();

        }

        private void SetIrigInputText()
        {
            rtIrigInputText.Clear();

            StringBuilder b = new StringBuilder();

           
            SerStringsAppend(MyPortLabels[0] + " FLAR Input\n", TextColor);         
            b.AppendLine("Accepts a TTL level pulse corresponding to an external event.");
            b.AppendLine("Time stamps are recorded on the positive  edge of each pulse.");
            b.AppendLine();
            SerStringsAppend(b.ToString(), HiLiteColor);
            b.Clear();


            SerStringsAppend(MyPortLabels[1] + " FLAR Input\n", TextColor);
            b.AppendLine("Accepts a TTL level pulse corresponding to an external event.");
            b.AppendLine("Time stamps are recorded on the positive  edge of each pulse.");         
            SerStringsAppend(b.ToString(), HiLiteColor);                 
        }

        private void SerStringsAppend(string text, Color TextColor)
        {
            // An empty selection placed at the end makes SelectionColor apply to the text appended
            // next; the parameter hides the field of the same name.
            rtIrigInputText.SelectionStart = rtIrigInputText.TextLength;
            rtIrigInputText.SelectionLength = 0;
            rtIrigInputText.SelectionColor = TextColor;
            rtIrigInputText.AppendText(text);
        }


        private void SetIRIGInput(UserElement me, KavSet NewData, bool UpdateOnly)
		{
			bool irigon = false;
            bool eventon = false;
            int itemIndex = 0;

			try
            {
                KavElement value;
                
                if (NewData.TryGetValue("input.irig.monitor", out value))
				{
					// A missing, null or invalid value leaves its flag false.
					if (value != null) if (value.IsValid)
					{
                        irigon = value.Bool;
					}
				}

                if (NewData.TryGetValue("input.event_recording.enable", out value))
                {
                    if (value != null) if (value.IsValid)
                        {
                            eventon = value.Bool;
                        }
                }
                // selection items are 0 ( "not set" ), 1 , 2 ,
                if (irigon)
                { 
                     if (!eventon)
                    {
                        itemIndex = 1;
                    }
                }
                else
                {
                    if (eventon)
                    {
                        itemIndex = 2;
                    }
                }

                // Together with the block above, neither flag gives 0, IRIG only gives 1, event
                // recording only gives 2, and both give 3, which is set here because the block
                // above leaves it at 0.
                if (irigon)
                {
                    if (eventon)
                    {
                        itemIndex = 3;
                    }
                }

                // Passes the comma-joined variable names, the literal "2" and the index as text,
                // such as "input.irig.monitor,input.event_recording.enable", "2", "3" when both
                // flags are on; any exception here is caught and ignored.
                MyChangeFunct(me.GetVariableNames, "2", itemIndex.ToString());
			} catch {}
		}

		private void GetIRIGInput(UserElement me, KavSet data, bool FetchAll)
		{
            // Ignores the page state and FetchAll, so every fetch sets IRIG monitoring off and
            // event recording on.
            data.Set("input.irig.monitor", false);
            data.Set("input.event_recording.enable", true);
		}
    }
}
