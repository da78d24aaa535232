/*
 * Lists each Ethernet port's access to the setting as "(na)", "(ro)" or "(rw)", for example
 * "ETH1/ADMIN(ro), ETH2(rw)". The port count is the larger of the non-empty system.mac_address.*
 * and system.serial_number.* entries. With no ports, or no value for the key, the result is an
 * empty, invalid string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Comms;
using KAV;

namespace Solrenor.Config
{
  /// <summary>
  /// This formatter built the text (na) (ro) (rw) for COM slaves on various devices
  /// </summary>
  class ConfigObjectSlaveAccessFormatter : ConfigObjectFormatter
  {
    public ConfigObjectSlaveAccessFormatter(string nameFormat)
      : base(nameFormat, null, null)
    {
    }

    public override string describe(ObjectMetadata translation, KavSet data, String key, out string[] processed, out bool valid)
    {
      valid = false;
      processed = new string[] { key };

      int NumberOfAvailableMacAddresses = Math.Max(
                                                   data.Count(x => x.Key.StartsWith("system.mac_address.") && x.Value.String != ""),
                                                   data.Count(x => x.Key.StartsWith("system.serial_number.") && x.Value.String != ""));
      // Build param for returning humen readable text for ComSetup.MasterSlave
      List<string> r = new List<string>();

      KavElement found;
      if (NumberOfAvailableMacAddresses > 0 && data.TryGetValueNP(key, out found))
      {
        valid = true;
        uint uval = found.UInt32;
        for (int i = 0; i < NumberOfAvailableMacAddresses; ++i)
        {
          // Port i reads bits 2i and 2i+1. Value 9 (binary 1001) gives 1 (ro) for port 0 and 2
          // (rw) for port 1. Codes 2 and 3 both print as rw.
          uint v = (uval >> (i << 1)) & 0x3;
          String name_ = (i == 0) ? "ETH1/ADMIN" : string.Format("ETH{0}", i + 1);
          switch (v)
          {
            case 0: r.Add(string.Format("{0}(na)", name_)); break;
            case 1: r.Add(string.Format("{0}(ro)", name_)); break;
            default: r.Add(string.Format("{0}(rw)", name_)); break;
          }
        }
        return string.Join(", ", r);
      }
      return "";
    }
  }
}
