/*
 * Builds the source priority chain from four source.*.priority values, joined with " => " and
 * ignoring the key it is asked about. Sources missing from data are left out. Name and name
 * pattern both return the fixed combined name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Comms;
using KAV;

namespace Solrenor.Config
{
  class ConfigObjectPriorityFormatter : ConfigObjectFormatter
  {
    string combinedNameFormat_;

    public ConfigObjectPriorityFormatter(string nameFormat, string combinedNameFormat)
      : base(nameFormat, null, null)
    {
      combinedNameFormat_ = combinedNameFormat;
    }

    public override string get_name(KavSet data, string key)
    {
      return combinedNameFormat_;
    }

    public override string get_name_pattern()
    {
      return combinedNameFormat_;
    }

    public override string describe(ObjectMetadata translation, KavSet data, string key, out string[] processed, out bool valid)
    {
      valid = true;
      processed
        = new string[] {
          "source.ntp.priority",
          "source.ptp.priority",
          "source.irig.priority",
          "source.trimble.priority"
        };
      KavElement found;

      List<KeyValuePair<int,String>> priority = new List<KeyValuePair<int,string>>();
      // When MaxSats is absent or above 14, the trimble source is labelled "GNSS"; otherwise it is
      // labelled "GPS".
      bool isGps = true;
      // The existence of MaxSats indicates a GNSS model
      if (data.ContainsKey("MaxSats"))
      {
        isGps = data["MaxSats"].Int32 > 14;
      }
      foreach (string s in processed)
      {
        if (data.TryGetValueNP(s,out found))
        {
          switch (s.Split('.')[1])
          {
            // Each sort key is priority * 10 plus a fixed digit, so lower priorities come first
            // and equal priorities order trimble, IRIG, PTP, NTP. For example, ntp 1 → 14, ptp 1 →
            // 13 and trimble 2 → 21 give "PTP => SNTP => GNSS". The digit keeps keys distinct, so
            // the sort order is fully determined.
            case "ntp":     priority.Add(new KeyValuePair<int,string>((found.Int32 * 10) + 4, "SNTP")); break;
            case "ptp":     priority.Add(new KeyValuePair<int,string>((found.Int32 * 10) + 3, "PTP")); break;
            case "irig":    priority.Add(new KeyValuePair<int,string>((found.Int32 * 10) + 2, "IRIG-B")); break;
            case "trimble": priority.Add(new KeyValuePair<int,string>((found.Int32 * 10) + 1, isGps ? "GNSS" : "GPS")); break;
          }
        }
      }
      priority.Sort(
        delegate(KeyValuePair<int, String> x, KeyValuePair<int, String> y)
        {
          return x.Key.CompareTo(y.Key);
        });

      return string.Join(" => ",priority.Select(x => x.Value));
    }
  }
}
