/*
 * Describes a programmable pulse output as one sentence built from its duration, frequency,
 * frequency base and offset at the key's array index. An output whose output.type matches one of
 * the class's own invalid strings is reported invalid with no text. If any of the four values is
 * missing, the text is empty and processed is cleared.
 */
using System;

using Comms;
using KAV;

namespace Solrenor.Config
{
  class ConfigObjectPulseFormatter : ConfigObjectFormatter
  {
    string combinedNameFormat_;
    /// <summary>
    /// This field hides the base invalid_, so describe tests output.type against these five strings
    /// rather than the list passed to the constructor.
    /// </summary>
    String[] invalid_ = new String[]{"1","2","3","4","5"};

    public ConfigObjectPulseFormatter(string nameFormat, string linkedObjects, string invalid, string combinedNameFormat)
      : base(nameFormat, linkedObjects, invalid)
    {
      combinedNameFormat_ = combinedNameFormat;
    }

    /// <summary>
    /// Input is in hundredths of a second. Each branch splits off the larger units and prints the
    /// remainder as milliseconds (×10). 366050 gives "01:01:00.500 hour", and exactly 360000 falls
    /// to the minute branch as "60:00.000 minute". Values of 100 or less print as milliseconds, so
    /// 50 gives "500 mS". plural adds "s" only when the leading unit exceeds 1.
    /// </summary>
    private string convert_hundredths(uint input, bool plural)
    {
      if (input > (60 * 60 * 100))
      {
        uint hours = input / (60 * 60 * 100);
        input = input - hours * (60 * 60 * 100);
        uint minutes = input / (60 * 100);
        input = input - minutes * (60 * 100);
        uint seconds = input / (100);
        input = input - seconds * (100);
        return string.Format("{0:d2}:{1:d2}:{2:d2}.{3:d3} hour{4}", hours, minutes, seconds, input * 10, plural && hours > 1 ? "s" : "");
      }
      else if (input > (60 * 100))
      {
        uint minutes = input / (60 * 100);
        input = input - minutes * (60 * 100);
        uint seconds = input / (100);
        input = input - seconds * (100);
        return string.Format("{0:d2}:{1:d2}.{2:d3} minute{3}", minutes, seconds, input * 10, plural && minutes > 1 ? "s" : "");
      }
      else if (input > 100)
      {
        uint seconds = input / (100);
        input = input - seconds * (100);
        return string.Format("{0:d2}.{1:d3} second{2}", seconds, input * 10, plural && seconds > 1 ? "s" : "");
      }
      else
      {
        return string.Format("{0} mS", input * 10);
      }
    }

    public override string describe(ObjectMetadata translation, KavSet data, string key, out string[] processed, out bool valid)
    {
      ObjectName element = new ObjectName(key);

      valid = true;
      processed = new string[]{
        string.Format("output.pulse.duration.{0}",element.ArrayIndex),
        string.Format("output.pulse.frequency.{0}",element.ArrayIndex),
        string.Format("output.pulse.frequency_base.{0}",element.ArrayIndex),
        string.Format("output.pulse.offset.{0}",element.ArrayIndex)
      };

      KavElement found;
      if (data.TryGetValueNP(string.Format("output.type.{0}",element.ArrayIndex), out found) && found != null && found.IsValid)
      {
        String type = found.String;
        if (invalid_ != null)
        {
          foreach (string s in invalid_)
          {
            if (type == s)
            {
              valid = false;
              return "";
            }
          }
        }
      }
      // Values are stored in the order they are found, so i reaches 4 only when all four keys
      // exist.
      uint[] foundv = new uint[4];
      int i = 0;
      foreach (string s in processed)
      {
        if (data.TryGetValueNP(s, out found))
        {
          foundv[i++] = found.UInt32;
        }
      }
      if (i == 4)
      {
        String pfs = "second";
        // The frequency base picks the period word: 0 is day, 1 hour, 2 minute, 3 second, and
        // anything else second.
        switch (foundv[2])
        {
          case 0:
            pfs = "day";
            break;
          case 1:
            pfs = "hour";
            break;
          case 2:
            pfs = "minute";
            break;
          case 3:
            pfs = "second";
            if (foundv[1] == 1000)
              return "1Khz Square wave";
            break;
        }
        // A zero frequency or zero duration is shown as 1.
        if (foundv[1] == 0)
          foundv[1] = 1;
        if (foundv[0] == 0)
          foundv[0] = 1;
        // For example, duration 50, frequency 1, base 3 and offset 0 give "1 500 mS pulse per
        // second offset by 0 mS".
        return string.Format("{0} {1} pulse{2} per {3} offset by {4}", foundv[1], convert_hundredths(foundv[0], false), foundv[1] > 1 ? "s" : "", pfs, convert_hundredths(foundv[3], true));
      }
      processed = new string[0];
      return "";
    }
  }
}
