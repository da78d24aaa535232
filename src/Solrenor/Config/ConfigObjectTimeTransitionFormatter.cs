/*
 * Renders a clock reading as one sentence from six time.utc.* or time.local.* values, chosen by
 * whether the key contains "time.utc.year". Name and name pattern are the fixed combined name, and
 * processed lists all six keys whether or not they were present.
 */
using System;
using System.Linq;

using Comms;
using KAV;

namespace Solrenor.Config
{
  class ConfigObjectTimeTransitionFormatter : ConfigObjectFormatter
  {
    string combinedNameFormat_;

    public ConfigObjectTimeTransitionFormatter(string nameFormat, string combinedNameFormat)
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
      KavElement found;
      // This table has no padding entry, so a month is looked up at month - 1.
      string[] months = new string[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
      // Values missing from data stay 0 until they are clamped below.
      uint hour = 0, minute = 0, month = 0, instance = 0, day = 0, year = 0, second = 0;
      String endstring = "th";

      if (key.Contains("time.utc.year"))
      {
        processed = new string[]
        {
          "time.utc.year",
          "time.utc.month",
          "time.utc.day",
          "time.utc.hour",
          "time.utc.minute",
          "time.utc.second",
        };
      }
      else
      {
        processed = new string[]
        {
          "time.local.year",
          "time.local.month",
          "time.local.day",
          "time.local.hour",
          "time.local.minute",
          "time.local.second",
        };
      }

      if (data.TryGetValueNP(processed[0], out found))
        year = found.UInt32;
      if (data.TryGetValueNP(processed[1], out found))
        month = found.UInt32;
      if (data.TryGetValueNP(processed[2], out found))
        day = found.UInt32;
      if (data.TryGetValueNP(processed[3], out found))
        hour = found.UInt32;
      if (data.TryGetValueNP(processed[4], out found))
        minute = found.UInt32;
      if (data.TryGetValueNP(processed[5], out found))
        second = found.UInt32;

      // Clamping keeps the month index in 0..11 and the day in 1..31. It does not check the day
      // against the length of the month.
      if (month < 1)
        month = 1;
      if (month > 12)
        month = 12;
      if (day > 31)
        day = 31;
      if (day < 1)
        day = 1;

      // Only days 1 to 3 take st, nd or rd; every other day keeps the default "th".
      switch (day)
      {
        case 1: endstring = "st"; break;
        case 2: endstring = "nd"; break;
        case 3: endstring = "rd"; break;
      }

      // For example, hour 9, minute 5, second 7, day 2 and month 3 give "09:05:07 on 2nd March"
      // followed by the year.
      return string.Format("{0:d2}:{1:d2}:{2:d2} on {3}{4} {5} {6}", hour, minute, second, day, endstring, months[month - 1], year);
    }
  }
}
