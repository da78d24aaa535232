/*
 * Two product classes build the list of port tabs for a unit, passing each port the shared config
 * and the change callback. TNC100 always returns the same two pulse outputs and one alarm relay.
 * TCG02G reads its product code once in the constructor to find its expansion module. Get_Ports,
 * Get_SubDeviceSupport and Get_GNSS then branch on that module, on the config's BPA option and on
 * characters at fixed positions in the code.
 */
using System;
using System.Collections.Generic;
using KAV;
using Solrenor.UnitWindow;

namespace Solrenor.ProductCodes
{
    class TNC100 : SpecificProduct
    {
        public override List<UserTabControl> Get_Ports(UserTabControl.HasChanged change, KAV.KavSet config)
        {
            return new List<UserTabControl>()
            {
                new PulsePort("P1 - OUTPUT", config, change, 1),
                new PulsePort("P2 - OUTPUT", config, change, 2),
                new AlarmOutputPort("RELAY - ALARM OUTPUT", config, change, null)
            };
        }
    }

    class TCG02G : SpecificProduct
    {
        private enum Expansion { Base, M1, M2, M3 };
        /// <summary>
        /// Stays Base unless the constructor finds an 'M' followed by 1, 2 or 3.
        /// </summary>
        private Expansion ExpansionModule;
        public override bool Get_SubDeviceSupport(bool SubDeviceSupport)
        {
            // Only the M2 module reports sub-device support.
            return (ExpansionModule == Expansion.M2);
        }

        public TCG02G(string ProductCode)
        {
            MyProductCode = ProductCode.ToUpper();
            ExpansionModule = Expansion.Base;
            // The first 'M' followed by 1, 2 or 3 sets the module and returns, so "AM2M3" gives
            // M2. An 'M' followed by any other character is passed over and the scan continues, so
            // "MXM3" gives M3. Because the code is uppercased first, "m2" also matches.
            for(int i = 0; i < MyProductCode.Length; i++)
            {
                if (MyProductCode[i] == 'M' && i < MyProductCode.Length - 1)
                {
                    switch(MyProductCode[i + 1])
                    {
                        case '1':
                            ExpansionModule = Expansion.M1;
                            return;
                        case '2':
                            ExpansionModule = Expansion.M2;
                            return;
                        case '3':
                            ExpansionModule = Expansion.M3;
                            return;
                    }
                }
            }
        }

        public override List<UserTabControl> Get_Ports(UserTabControl.HasChanged change, KAV.KavSet config)
        {
            List<UserTabControl> Output = new List<UserTabControl>();
            KAV.KavElement o;
            bool BPAOption = false;
            // The option is on only when the key exists and its Bool is true. A missing key leaves
            // it off.
            if(config.TryGetValue("host.options.bpa", out o) && o.Bool)
            {
                BPAOption = true;
            }
            Output.Add(new PulsePort("P2 - OUTPUT", config, change, 1));
            Output.Add(new PulsePort("P3 - OUTPUT", config, change, 2));
            Output.Add(new SerialPort("P4 - OUTPUT - Serial String", true, 15359u, config, change));
            // Pulse channel 3 goes on P4 pin 1 only for Base. M1, M2 and M3 add their own channel
            // 3 port further down instead.
            if(ExpansionModule == Expansion.Base)
            {
                Output.Add(new PulsePort("P4 (pin 1) - OUTPUT", config, change, 3));
            }
            Output.Add(new AMIRIGPortNoConfig("P5 - OUTPUT - IRIG-B - AM", config));
            Output.Add(new AlarmNoConfigPort("P6 (A) - ALARM - Power A", config, change, null));
            Output.Add(new AlarmNoConfigPort("P6 (B) - ALARM - Power B", config, change, null));
            Output.Add(new AlarmNoConfigPort("P7 (A) - ALARM - Antenna", config, change, null));
            Output.Add(new AlarmNoConfigPort("P7 (B) - ALARM - Sync", config, change, null));
            if (ExpansionModule == Expansion.M1 || ExpansionModule == Expansion.M2)
            {
                // With BPA, P9 and P10 become FLAR inputs and channel 3 is labelled P11 alone.
                // Without BPA, the inputs are for IRIG-B and event recording, and channel 3 is
                // labelled as shared with P4 pin 1.
                if(BPAOption)
                {
                    Output.Add(new BPAPulseInputPort("P9 & P10 - INPUT - FLAR Inputs", config, change, new string[] { "P9", "P10" }));
                    Output.Add(new PulsePort("P11 - OUTPUT", config, change, 3));
                }
                else
                {
                    Output.Add(new TCGPulseInputPort("P9 & P10 - INPUT - IRIG-B / Event Recording", config, change, new string[] { "P9", "P10" }));
                    Output.Add(new PulsePort("P11 & P4 (pin 1) - OUTPUT", config, change, 3));
                }
            }
            if (ExpansionModule == Expansion.M3)
            {
                Output.Add(new PulsePort("P9 & P4 (pin 1) - OUTPUT", config, change, 3));
                Output.Add(new AMIRIGPortNoConfig("P10-P12 - OUTPUT - IRIG-B - DC/AM", config, true));
                Output.Add(new TelecomPort("P13-P16 - OUTPUT - Telecom", config, change));
            }
            return Output;
        }

        public override Receiver Get_GNSS()
        {
            // The code must be at least three characters long. For example, "F1E" gives
            // FibreSlave, "G1E" gives GPS, "G1A" gives GNSS and "G2A" gives FibreSlave.
            if(MyProductCode[2] == 'E')
            {
                if(MyProductCode[0] == 'F')
                {
                    return Receiver.FibreSlave;
                }
                return Receiver.GPS;
            }
            if(MyProductCode[1] == '1')
            {
                return Receiver.GNSS;
            }
            return Receiver.FibreSlave;
        }

    }
}
