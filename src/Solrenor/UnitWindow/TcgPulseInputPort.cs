/*
 * A tab control that lets the user pick how two input ports are used: IRIG-B, monitored IRIG-B,
 * event recording, or event recording on one and monitored IRIG-B on the other. A registered
 * UserElement ties the combo box to two boolean config keys, "input.irig.monitor" and
 * "input.event_recording.enable", with SetIRIGInput mapping config to a combo index and
 * GetIRIGInput mapping it back. Both directions use the same table: 0 = neither key set, 1 =
 * monitor only, 2 = event recording only, 3 = both. Changing the selection rewrites the coloured
 * description in the rich text box below it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using KAV;

namespace Solrenor.UnitWindow
{
  /// <summary>
  /// Pulse Input Port (Configurable Ports)
  /// </summary>
  internal partial class TCGPulseInputPort :
    UserTabControl
  {
    /// <summary>
    /// Indexes 0 and 1 are read when the item and description texts are built, so at least two
    /// labels are required.
    /// </summary>
    private string[] MyPortLabels;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Label Name</param>
    /// <param name="config">the complete config KavSet</param>
    /// <param name="changed">callback for enable apply and revert buttons</param>
    /// <param name="portLabels">array of strings ie. {"port 1","port2"} input only label</param>
    public TCGPulseInputPort (string name, KavSet config, HasChanged changed, string[] portLabels)
      : base (config)
    {
      InitializeComponent ();
      MyName = name;
      MyChangeFunct = changed;
      MyPortLabels = portLabels;

      // SetIRIGInput and GetIRIGInput take me.Controls.First () as the combo box, so cbInputType
      // must stay the first control passed here.
      MyStaticElements.Add ("cbInputType", new UserElement (1, SetIRIGInput, GetIRIGInput,
              new string[] { "input.irig.monitor", "input.event_recording.enable" },
              new string[] { "Input IRIG-B / Event Recording" },
              cbInputType, gbIRIGInput
              ));

      // The order of the added items must match the index table used by SetIRIGInput and
      // GetIRIGInput.
      SetIrigInputOptions ();
    }

    #region Set Controls from KavSet
    /// <summary>
    /// Set the InputOptions from the Current Config
    /// </summary>
    private void SetIrigInputOptions ()
    {
      // With labels {"P1", "P2"} this item reads "P1 IRIG-B & P2 IRIG-B".
      cbInputType.Items.Add (MyPortLabels[0] + " IRIG-B & " + MyPortLabels[1] + " IRIG-B");
      cbInputType.Items.Add (MyPortLabels[0] + " IRIG-B (Monitor) & " + MyPortLabels[1] + " IRIG-B (Monitor)");
      cbInputType.Items.Add (MyPortLabels[0] + " Event Record & " + MyPortLabels[1] + " Event Record");
      cbInputType.Items.Add (MyPortLabels[0] + " Event Record & " + MyPortLabels[1] + " IRIG-B (Monitor)");
    }

    /// <summary>
    /// For each port it appends a heading in TextColor, then the details in HiLiteColor; with no
    /// selection (index -1) no case matches and the box stays empty after Clear.
    /// </summary>
    void SetIrigInputText ()
    {
      rtIrigInputText.Clear ();
      StringBuilder text = new StringBuilder ();
      switch (cbInputType.SelectedIndex)
      {
        case 0:
          SerStringsAppend (MyPortLabels[0] + " IRIG-B\n", this.TextColor);
          text.AppendLine ("Accepts a TTL DCLS IRIG-B signal with C37.118 / IEEE1344.");
          text.AppendLine ("No input alarms.");
          text.AppendLine ();
          SerStringsAppend (text.ToString (), this.HiLiteColor);
          text.Clear ();
          SerStringsAppend (MyPortLabels[1] + " IRIG-B\n", this.TextColor);
          text.AppendLine ("Accepts a TTL DCLS IRIG-B signal with C37.118 / IEEE1344.");
          text.AppendLine ("No input alarms.");
          SerStringsAppend (text.ToString (), this.HiLiteColor);
          break;
        case 1:
          SerStringsAppend (MyPortLabels[0] + " IRIG-B (Monitor)\n", this.TextColor);
          text.AppendLine ("Accepts a TTL DCLS IRIG-B signal with C37.118 / IEEE1344.");
          text.AppendLine ("An alarm is activated when the input is invalid");
          text.AppendLine ();
          SerStringsAppend (text.ToString (), this.HiLiteColor);
          text.Clear ();
          SerStringsAppend (MyPortLabels[1] + " IRIG-B (Monitor)\n", this.TextColor);
          text.AppendLine ("Accepts a TTL DCLS IRIG-B signal with C37.118 / IEEE1344.");
          text.AppendLine ("An alarm is activated when the input is invalid");
          SerStringsAppend (text.ToString (), this.HiLiteColor);
          break;
        case 2:
          SerStringsAppend (MyPortLabels[0] + " Event Recodring\n", this.TextColor);
          text.AppendLine ("Accepts a TTL level pulse corresponding to an external event.");
          text.AppendLine ("Time stamps are recorded on the positive  edge of each pulse.");
          text.AppendLine ();
          SerStringsAppend (text.ToString (), this.HiLiteColor);
          text.Clear ();
          SerStringsAppend (MyPortLabels[1] + " Event Recodring\n", this.TextColor);
          text.AppendLine ("Accepts a TTL level pulse corresponding to an external event.");
          text.AppendLine ("Time stamps are recorded on the positive  edge of each pulse.");
          SerStringsAppend (text.ToString (), this.HiLiteColor);
          break;
        case 3:
          SerStringsAppend (MyPortLabels[0] + " Event Recodring\n", this.TextColor);
          text.AppendLine ("Accepts a TTL level pulse corresponding to an external event.");
          text.AppendLine ("Time stamps are recorded on the positive  edge of each pulse.");
          text.AppendLine ();
          SerStringsAppend (text.ToString (), this.HiLiteColor);
          text.Clear ();
          SerStringsAppend (MyPortLabels[1] + " IRIG-B (Monitor)\n", this.TextColor);
          text.AppendLine ("Accepts a TTL DCLS IRIG-B signal with C37.118 / IEEE1344.");
          text.AppendLine ("An alarm is activated when the input is invalid");
          SerStringsAppend (text.ToString (), this.HiLiteColor);
          break;
      }
    }

    void SerStringsAppend (string text, Color TextColor)
    {
      // Putting a zero-length selection at the end makes the SelectionColor set next apply only to
      // the text appended after it.
      rtIrigInputText.SelectionStart = rtIrigInputText.TextLength;
      rtIrigInputText.SelectionLength = 0;

      rtIrigInputText.SelectionColor = TextColor;
      rtIrigInputText.AppendText (text);
    }

    /// <summary>
    /// Extract and set the irig Input
    /// </summary>
    /// <param name="me">UserElement</param>
    /// <param name="NewData">a new KavSet</param>
    /// <param name="UpdateOnly">if true will not chane the old value</param>
    void SetIRIGInput (UserElement me, KavSet NewData, bool UpdateOnly)
    {
      // A key that is missing, null or not valid counts as false.
      bool irigState = false;
      bool eventState = false;
      int type = 0;

      try
      {
        KavElement kavEle;
        if (NewData.TryGetValue ("input.irig.monitor", out kavEle))
        {
          if (kavEle != null && kavEle.IsValid)
            irigState = kavEle.Bool;
        }

        if (NewData.TryGetValue ("input.event_recording.enable", out kavEle))
        {
          if (kavEle != null && kavEle.IsValid)
            eventState = kavEle.Bool;
        }

        // For example irig true and event false gives 1; both false leaves type at 0.
        if (irigState && !eventState)
          type = 1;
        if (!irigState && eventState)
          type = 2;
        if (irigState && eventState)
          type = 3;

        ComboBox cb = (ComboBox) me.Controls.First ();
        // OldValue keeps the text as loaded, which GetIRIGInput compares against to decide whether
        // anything changed; UpdateOnly keeps the earlier baseline.
        if (!UpdateOnly)
          me.OldValue = cb.Items[type].ToString ();

        cb.SelectedIndex = type;

        // Reports the baseline and the current text to the callback that enables the apply and
        // revert buttons.
        MyChangeFunct (me.GetVariableNames, me.OldValue, cb.Text);
      }
      catch
      {
      }
    }

    /// <summary>
    /// get the Irig Input value
    /// </summary>
    /// <param name="me">UserElement</param>
    /// <param name="data">KavSet</param>
    /// <param name="FetchAll">true -> include data not chaged</param>
    void GetIRIGInput (UserElement me, KavSet data, bool FetchAll)
    {
      ComboBox cb = (ComboBox) me.Controls.First ();
      // With no selection both keys are written false, but only when FetchAll is set; otherwise
      // the keys are written only when FetchAll is set or the text differs from a non-null
      // OldValue.
      if (cb.SelectedIndex == -1)
      {
        if (FetchAll)
        {
          data.Set ("input.irig.monitor", false);
          data.Set ("input.event_recording.enable", false);
        }
      }
      else if (FetchAll || (me.OldValue != null && me.OldValue != cb.Text))
      {
        switch (cb.SelectedIndex)
        {
          case 1:
            data.Set ("input.irig.monitor", true);
            data.Set ("input.event_recording.enable", false);
            break;
          case 2:
            data.Set ("input.irig.monitor", false);
            data.Set ("input.event_recording.enable", true);
            break;
          case 3:
            data.Set ("input.irig.monitor", true);
            data.Set ("input.event_recording.enable", true);
            break;
          // Index 0, and any unexpected index, clears both keys.
          default:// ie 0
            data.Set ("input.irig.monitor", false);
            data.Set ("input.event_recording.enable", false);
            break;
        }
      }
    }
    #endregion

    #region clean up
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose (bool disposing)
    {
      // Disposes the designer's component container before the base class cleanup.
      if (disposing && (components != null))
      {
        components.Dispose ();
      }
      base.Dispose (disposing);
    }
    #endregion

    // Colors used in the input description
    Color HiLiteColor = Color.Black;
    /// <summary>
    /// Both colours are black, so headings and details currently look the same.
    /// </summary>
    Color TextColor = Color.Black;

    /// <summary>
    /// Runs the base handler first, then refreshes the description; this also fires when
    /// SetIRIGInput assigns SelectedIndex to a new value.
    /// </summary>
    internal override void cbSelectedIndexChanged (object sender, EventArgs e)
    {
      base.cbSelectedIndexChanged (sender, e);
      SetIrigInputText ();
    }
  }
}
