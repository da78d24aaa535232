/*
 * Builds the port tab list for an NTS-100 unit from its product code. The constructor stores the
 * code in upper case. Get_Ports reads the code's first two characters only to choose the label of
 * the P2 input tab, and always returns the same four tabs in the same order.
 */
using KAV;
using System;
using System.Collections.Generic;
using System.Linq;
using Solrenor.UnitWindow;

namespace Solrenor.ProductCodes
{
    class NTS_100_Px : SpecificProduct
    {
        /// <summary>
        /// NTS-100 with plug options
        /// </summary>
        /// <param name="ProductCode">Product code from the unit</param>
        public NTS_100_Px(string ProductCode)
        {
            MyProductCode = ProductCode.ToUpper();
        }
        /// <summary>
        /// Return the relevant legacy code tabcontrols for this unit
        /// </summary>
        public override List<UserTabControl> Get_Ports(UserTabControl.HasChanged change, KavSet config)
        {
            List<UserTabControl> tabControlList = new List<UserTabControl>();
            String irigb_p2_name = "P2 - INPUT IRIG-B";
            // Codes that are null, empty or shorter than two characters keep the default P2 label
            // instead of failing in Substring.
            if (MyProductCode != null && MyProductCode != "" && MyProductCode.Length >= 2)
            {
                String pos = MyProductCode.Substring(0, 2);

                // The code was upper-cased in the constructor, so matching ignores case: "f4..."
                // becomes "F4" and selects the fiber label, while "E1..." keeps the default.
                switch (pos)
                {
                    case "E2":
                    case "F2":
                    case "F4":
                        irigb_p2_name = "P2 & Fiber - INPUT IRIG-B";
                        break;
                }
            }

            tabControlList.Add(new PulseInputPort(irigb_p2_name, config, change, 1));
            tabControlList.Add(new DCLSIrigPort("P3 - OUTPUT IRIG-B", config, change, 1));
            tabControlList.Add(new AlarmNoConfigPort("P4/A - ALARM Antenna", config, change, new AlarmNoConfigPort.AlarmType[] { AlarmNoConfigPort.AlarmType.antenna_low, AlarmNoConfigPort.AlarmType.antenna_high }));
            tabControlList.Add(new AlarmNoConfigPort("P4/B - ALARM Sync", config, change, new AlarmNoConfigPort.AlarmType[] { AlarmNoConfigPort.AlarmType.non_holdover }));

            return tabControlList;
        }
    }
}
