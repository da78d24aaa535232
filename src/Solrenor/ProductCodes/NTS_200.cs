using System;
using System.Collections.Generic;
using Solrenor.UnitWindow;

namespace Solrenor.ProductCodes
{
   class NTS_200 : SpecificProduct
   {
      public NTS_200( string ProductCode )
      {
         // Upper-cased here so the prefix check below does not depend on letter case.
         MyProductCode = ProductCode.ToUpper();
      }

      public override List<UserTabControl> Get_Ports( UserTabControl.HasChanged change, KAV.KavSet config )
      {
         List<UserTabControl> products = new List<UserTabControl>();

         String inputString = "P2 - INPUT IRIG-B";

         // Codes that are null, empty or shorter than two characters keep the plain P2 label.
         if ( MyProductCode != null && MyProductCode != "" && MyProductCode.Length >= 2 )
         {
            // Only the first two characters of the code decide the P2 label.
            switch ( MyProductCode.Substring( 0, 2 ) )
            {
               case "E2":
               case "F2":
               case "F4":
                  inputString = "P2 & Fiber - INPUT IRIG-B";
                  break;
            }
         }
         // In this case E2, F2 and F4 get the fiber label. Any other code keeps "P2 - INPUT
         // IRIG-B".
         products.Add( new PulseInputPort( inputString, config, change, 1 ) );
         products.Add( new DCLSIrigPort( "P3 - OUTPUT IRIG-B", config, change, 1 ) );
         // The antenna port raises both the antenna_low and the antenna_high alarm types.
         products.Add( new AlarmNoConfigPort( "P4/A - ALARM Antenna", config, change,
            AlarmNoConfigPort.AlarmType.antenna_low, AlarmNoConfigPort.AlarmType.antenna_high ) );
         products.Add( new AlarmNoConfigPort( "P4/B - ALARM Sync", config, change,
            AlarmNoConfigPort.AlarmType.non_holdover ) );
         products.Add( new AlarmNoConfigPort( "P5/A - ALARM Power A", config, change,
            AlarmNoConfigPort.AlarmType.power_fail_a ) );
         products.Add( new AlarmNoConfigPort( "P5/B - ALARM Power B", config, change,
            AlarmNoConfigPort.AlarmType.power_fail_b ) );
         return products;
      }
   }
}
