/*
 * Renders a daylight-saving transition rule as one sentence built from five localtime values. Keys
 * containing "ldt_on" select the start rule; any other key selects the end rule. Name and name
 * pattern are both the fixed combined name given to the constructor, whatever key is asked for.
 * describe lists all five source keys in processed, whether or not each was present in data.
 */
using System;
using System.Linq;

using Comms;
using KAV;

namespace Solrenor.Config
{
  class ConfigObjectDSTTransitionFormatter : ConfigObjectFormatter
  {
    string combinedNameFormat_;

    public ConfigObjectDSTTransitionFormatter(string nameFormat, string combinedNameFormat)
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
      // Entry 0 pads the month table so month numbers 1 to 12 index it directly. The day table
      // uses 0 for a fixed date and 1 to 7 for Sunday to Saturday.
      string[] months = new string[] { "Invalid", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
      string[] days = new string[] { "Fixed Date", "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
      // Any value missing from data stays 0 and is then clamped below.
      uint hour = 0, minute = 0, month = 0, instance = 0, day = 0;

      if (key.Contains("ldt_on"))
      {
        processed = new string[]
        {
          "localtime.ldt_on.day_of_week",
          "localtime.ldt_on.instance",
          "localtime.ldt_on.month",
          "localtime.ldt_on.time.hour",
          "localtime.ldt_on.time.minute",
        };
      }
      else
      {
        processed = new string[]
        {
          "localtime.ldt_off.day_of_week",
          "localtime.ldt_off.instance",
          "localtime.ldt_off.month",
          "localtime.ldt_off.time.hour",
          "localtime.ldt_off.time.minute",
        };
      }

      if (data.TryGetValueNP(processed[0], out found))
        day = found.UInt32;
      if (data.TryGetValueNP(processed[1], out found))
        instance = found.UInt32;
      if (data.TryGetValueNP(processed[2], out found))
        month = found.UInt32;
      if (data.TryGetValueNP(processed[3], out found))
        hour = found.UInt32;
      if (data.TryGetValueNP(processed[4], out found))
        minute = found.UInt32;

      // Clamping keeps both table lookups in range: month goes to 1..12, day to at most 7, and
      // instance to at least 1.
      if (month < 1)
        month = 1;
      if (month > 12)
        month = 12;
      if (day > 7)
        day = 7;
      if (instance < 1)
        instance = 1;

      if (day < 1)
      {
        // Specific date "1st June at 01:40"
        String endstring = "th";
        // In fixed-date mode instance is the day of the month. 11 to 13 fall inside 4..20 and take
        // "th", while endings 1, 2 and 3 elsewhere take st, nd and rd, so 22 gives "22nd" and 12
        // gives "12th".
        if (!(instance >= 4 && instance <= 20) && instance % 10 < 4 && instance % 10 > 0)
          switch (instance % 10)
          {
            case 1: endstring = "st"; break;
            case 2: endstring = "nd"; break;
            case 3: endstring = "rd"; break;
          }

        return string.Format("{0}{1} {2} at {3:d2}:{4:d2}", instance, endstring, months[month], hour, minute);
      }
      else
      {
        String endstring;
        // Instances 1 to 4 pick the nth weekday, and anything larger means the last one. For
        // example, day 1, instance 5, month 3, hour 2 gives "Last Sunday of March at 02:00".
        switch (instance)
        {
          case 1: endstring = "st"; break;
          case 2: endstring = "nd"; break;
          case 3: endstring = "rd"; break;
          case 4: endstring = "th"; break;
          default:
            return string.Format("Last {0} of {1} at {2:d2}:{3:d2}", days[day], months[month], hour, minute);
        }
        return string.Format("{0}{1} {2} of {3} at {4:d2}:{5:d2}", instance, endstring, days[day], months[month], hour, minute);
      }
    }
  }
}
