/*
 * Reads the unit metadata once at construction to find which optional output plugin is fitted and,
 * from the SNMP system description, a network version number. Get_Ports then uses both values to
 * build the port tabs. Every unit gets two pulse outputs and a sync alarm. A fourth tab is added
 * only for the plugin types handled in the switch. PTPTranslator reuses all of this unchanged.
 */
using System;
using System.Collections.Generic;
using Solrenor.UnitWindow;

namespace Solrenor.ProductCodes
{
   class TTM02E : SpecificProduct
   {
      protected Plugin plugin;
      private uint version;

      public TTM02E( KAV.KavSet metadata )
      {
         // Without the metadata key the plugin stays NONE, which falls to the default case, so no
         // optional tab is added.
         plugin = Plugin.NONE;
         if(metadata.ContainsKey( "output.plugin.type.1" ))
         {
            plugin = ( Plugin )(int)metadata[ "output.plugin.type.1" ].UInt32;
         }

         if ( metadata.ContainsKey( "snmp.sysDescr" ) )
         {
            var netVersion = new Comms.ClockConnectionInfo.NewVersionBreakdown( metadata[ "snmp.sysDescr" ].String );
            version = netVersion.netVersion;
         }
      }

      public override List<UserTabControl> Get_Ports( UserTabControl.HasChanged change, KAV.KavSet config )
      {
         List<UserTabControl> products = new List<UserTabControl>();

         products.Add( new PulsePort( "TTL - OUTPUT", config, change, 1 ) );
         products.Add( new PulsePort( "Tx (FIBER) - OUTPUT", config, change, 2 ) );
         products.Add( new AlarmNoConfigPort( "ALM - ALARM - Sync", config, change,
            AlarmNoConfigPort.AlarmType.non_holdover ) );
         switch ( plugin )
         {          
            case Plugin.SERIAL:
            // The serial tab's numeric argument depends on the parsed network version. When
            // snmp.sysDescr is absent, version keeps its default of 0, so the unit takes the else
            // branch.
            if ( version >= 51208706 )
            {
               products.Add( new SerialPort( "Opt - OUTPUT - Serial String", true, 8191, config, change ) );
            }
            else
            {
               products.Add( new SerialPort( "Opt - OUTPUT - Serial String", true, 7167, config, change ) );
            }
            break;
         case Plugin.TTL:
            products.Add( new PulsePort( "Opt - OUTPUT - TTL", config, change, 3 ) );
            break;
         case Plugin.HVMOSFET:
            products.Add( new PulsePort( "Opt - OUTPUT - High Voltage", config, change, 3 ) );
            break;
         case Plugin.AMPASSIVE:
         case Plugin.AMACTIVE:
            products.Add( new IRIGPort( "Opt - OUTPUT", true, config, change, 3 ) );  
            break;
         default:
            break;
         }

         return products;
      }
   }

   class PTPTranslator : TTM02E
   {
      public PTPTranslator( KAV.KavSet metadata )
         : base( metadata )
      { }
   }

}
