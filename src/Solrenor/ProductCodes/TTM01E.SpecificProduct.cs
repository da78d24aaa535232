/*
 * Builds the port tabs for one product. The constructor reads the output plugin type from metadata
 * key output.plugin.type.1 and keeps Plugin.NONE when that key is absent. Get_Ports then adds tabs
 * by type: SERIAL gives a pulse port and a serial string port, TTL two pulse ports, and either AM
 * type one AM IRIG port without settings. Any other type adds no output port, and the alarm tab is
 * appended last in every case.
 */
using System.Collections.Generic;
using KAV;
using Solrenor.UnitWindow;

namespace Solrenor.ProductCodes
{
    class TTM01E : SpecificProduct
    {
        internal override string[] AccessString => new string[]
        {
            "info", "clock", "io", "notifications", "maintenance", "security", "network", "ntp", "ptp", "test"
        };

        protected Plugin plugin = Plugin.NONE;

        public TTM01E(KavSet metadata)
        {
            if (metadata.ContainsKey("output.plugin.type.1"))
            {
                // The stored UInt32 is cast through int to the enum, so an unknown value is kept
                // and later adds no output ports.
                plugin = (Plugin)(int)metadata["output.plugin.type.1"].UInt32;
            }
        }

        public override List<UserTabControl> Get_Ports(UserTabControl.HasChanged change, KavSet config)
        {
            List<UserTabControl> list = new List<UserTabControl>();
            switch (plugin)
            {
                case Plugin.SERIAL:
                    list.Add(new PulsePort("A - OUTPUT", config, change, 1));
                    list.Add(new Solrenor.UnitWindow.SerialPort("B - OUTPUT - Serial String", false, 7167u, config, change));
                    break;
                case Plugin.TTL:
                    list.Add(new PulsePort("A - OUTPUT", config, change, 1));
                    list.Add(new PulsePort("B - OUTPUT", config, change, 2));
                    break;
                case Plugin.AMPASSIVE:
                case Plugin.AMACTIVE:
                    list.Add(new AMIRIGPortNoConfig("A - OUTPUT - AM IrigB", config));
                    break;
            }
            list.Add(new AlarmNoConfigPort("ALM - ALARM - Sync", config, change, AlarmNoConfigPort.AlarmType.non_holdover));
            return list;
        }
    }
}
