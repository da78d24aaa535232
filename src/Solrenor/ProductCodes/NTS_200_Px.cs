/*
 * Builds the list of port tabs shown for this product: one pulse input tab, one IRIG-B output tab
 * and four alarm tabs, each given the same config set and change callback. Only the input tab's
 * label varies, chosen from the first two characters of the product code.
 */
using System.Collections.Generic;

namespace Solrenor.ProductCodes
{
  class NTS_200_Px : SpecificProduct
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="ProductCode">Product Code</param>
    public NTS_200_Px (string ProductCode)
    {
      // Upper-casing here lets the prefix cases in Get_Ports match codes entered in any case.
      MyProductCode = ProductCode.ToUpper ();
    }

    public override List<UnitWindow.UserTabControl> Get_Ports (UnitWindow.UserTabControl.HasChanged change, KAV.KavSet config)
    {
      List<Solrenor.UnitWindow.UserTabControl> myTabs = new List<UnitWindow.UserTabControl> ();

      // P2 - INPUT or FIBER TIMECODE
      string LabelText = "P2 - INPUT IRIG-B";
      // Guards Substring (0, 2), which would throw on a code shorter than two characters.
      if (MyProductCode != null && MyProductCode != "" && MyProductCode.Length >= 2)
      {
        // For example "f4-abc" was stored as "F4-ABC", giving prefix "F4" and the fiber label; any
        // other prefix keeps the plain "P2 - INPUT IRIG-B" label.
        switch (MyProductCode.Substring (0, 2))
        {
          case "E2":
          case "F2":
          case "F4":
            LabelText = "P2 & Fiber - INPUT IRIG-B";
            break;
        }
      }
      myTabs.Add (new UnitWindow.PulseInputPort (LabelText, config, change, 1));
      // P3 OUTPUT IRIG-B
      myTabs.Add (new UnitWindow.DCLSIrigPort ("P3 - OUTPUT IRIG-B", config, change, 1));
      // P4 Alarms
      myTabs.Add (new UnitWindow.AlarmNoConfigPort ("P4/A - ALARM Antenna", config, change, UnitWindow.AlarmNoConfigPort.AlarmType.antenna_low, UnitWindow.AlarmNoConfigPort.AlarmType.antenna_high));
      // Antenna alarms take two alarm types (low and high), while the sync and power alarms each
      // take one.
      myTabs.Add (new UnitWindow.AlarmNoConfigPort ("P4/B - ALARM Sync", config, change, UnitWindow.AlarmNoConfigPort.AlarmType.non_holdover));
      // P5 Alarms
      myTabs.Add (new UnitWindow.AlarmNoConfigPort ("P5/A - ALARM Power A", config, change, UnitWindow.AlarmNoConfigPort.AlarmType.power_fail_a));
      myTabs.Add (new UnitWindow.AlarmNoConfigPort ("P5/B - ALARM Power B", config, change, UnitWindow.AlarmNoConfigPort.AlarmType.power_fail_b));

      return myTabs;
    }
  }
}
