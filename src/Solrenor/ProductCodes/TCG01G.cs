/*
 * Describes a TCG01G-type unit from its product code, which the constructor upper-cases. Get_GNSS
 * works out the receiver kind from the first three characters. Get_Ports returns a fixed list of
 * eight output, input and alarm tabs, whose order and port numbers do not depend on the code.
 */
using KAV;
using System;
using System.Collections.Generic;
using System.Linq;
using Solrenor.UnitWindow;

namespace Solrenor.ProductCodes
{
    class TCG01G : SpecificProduct
    {
        /// <summary>
        /// Needs a code of at least three characters. A third character 'E' gives GPS unless the
        /// first character is 'F'; otherwise a second character '1' gives GNSS. For example, "A1E"
        /// gives GPS, "F1E" FibreSlave, "A1X" GNSS and "A2X" FibreSlave.
        /// </summary>
        public override SpecificProduct.Receiver Get_GNSS()
        {
            if (MyProductCode[2] == 'E') {
                if (MyProductCode[0] != 'F') {
                    return Receiver.GPS;
                }
                return Receiver.FibreSlave;
            }
            if (MyProductCode[1] == '1') {
                return Receiver.GNSS;
            }
            return Receiver.FibreSlave;
        }
        private bool MySubDeviceSupport;
        /// <summary>
        /// The argument is ignored; the result is the field, which is false unless it is assigned.
        /// </summary>
        public override bool Get_SubDeviceSupport(bool SubDeviceSupport)
        {
            return MySubDeviceSupport;
        }
        /// <summary>
        /// Generic Config Type (TCG01G)
        /// </summary>
        /// <param name="ProductCode">Product code from the unit</param>
        public TCG01G(string ProductCode)
        {
            MyProductCode = ProductCode.ToUpper();
        }
        /// <summary>
        /// Return the relevant legacy code tabcontrols for this unit
        /// </summary>
        public override List<UserTabControl> Get_Ports(UserTabControl.HasChanged change, KavSet config)
        {
            List<UserTabControl> tabControlList = new List<UserTabControl>();

            tabControlList.Add(new PulsePort("P2 - OUTPUT", config, change, 1));
            tabControlList.Add(new PulsePort("P3 - OUTPUT", config, change, 2));
            tabControlList.Add(new PulsePort("P4 (pin 1) - OUTPUT", config, change, 3));
            tabControlList.Add(new SerialPort("P4 - OUTPUT - Serial String", true, 0x3BFF, config, change));
            tabControlList.Add(new AMIRIGPortNoConfig("P5 - OUTPUT - IRIG-B - AM", config));
            tabControlList.Add(new TCGPulseInputPort("P6 (A & B) - INPUT - IRIG-B / Event Recording", config, change, new string[] { "P6(A)", "P6(B)" }));
            tabControlList.Add(new AlarmNoConfigPort("P7 (A) - ALARM - Antenna", config, change, null));
            tabControlList.Add(new AlarmNoConfigPort("P7 (B) - ALARM - Sync", config, change, null));
            return tabControlList;
        }
    }
}
