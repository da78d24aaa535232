/*
 * Shows an NTP rate held as whole seconds, scaled to the largest of day, hour or minute that the
 * value strictly exceeds, or "Off" for zero. A missing key yields an empty, invalid result.
 */
using System;

using Comms;
using KAV;

namespace Solrenor.Config
{
  class ConfigObjectNTPRateFormatter : ConfigObjectFormatter
  {
    public ConfigObjectNTPRateFormatter(string nameFormat)
      : base(nameFormat, null, null)
    {
    }

    public override string describe(ObjectMetadata translation, KavSet data, String key, out string[] processed, out bool valid)
    {
      processed = new string[] { key };
      KavElement found;
      if (data.TryGetValue(key, out found))
      {
        valid = true;
        int x = found.Int32;
        if (x == 0)
        {
          return "Off";
        }
        double rate = x;
        string unit = "Second";
        // The strict comparisons mean 86400 shows as "24 Hours" and 60 as "60 Seconds". 5400 gives
        // 1.5, which the F format prints with two decimals as Hours.
        if (x > 86400)
        {
          rate = rate / 86400;
          unit = "Day";
        }
        else if (x > 3600)
        {
          rate = rate / 3600;
          unit = "Hour";
        }
        else if (x > 60)
        {
          rate = rate / 60;
          unit = "Minute";
        }
        if (rate == Math.Floor(rate))
          return string.Format("{0} {1}{2}", (int)rate, unit, rate > 1 ? "s" : "");
        else
          return string.Format("{0:F} {1}{2}", rate, unit, rate > 1 ? "s" : "");
      }
      valid = false;
      return "";
    }
  }

}
