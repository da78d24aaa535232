/*
 * Formats time values of a configured unit, deferring the text itself to the base formatter. The
 * constructor turns a units word into the Units enum and writes the chosen unit to the console.
 * describe checks whether a non-integer element holds decimal text before handing the key to
 * base.describe.
 */
using System;

using Comms;
using KAV;

namespace Solrenor.Config
{
  /// <summary>
  /// This formatter works for formatting time related to stamps and intervals.
  /// </summary>
  class ConfigObjectTimeFormater : ConfigObjectFormatter
  {
    string suffix_;
    /// <summary>
    /// Stays SECONDS when the units word matches none of the cases.
    /// </summary>
    Units unit_ = Units.SECONDS;
    private enum Units
    {
      NTP_TIMESTAMP,
      PTP_INTERVAL,
      PTP_TIMESTAMP,
      NANOS,
      MILLIS,
      HUNDREDTHS,
      SECONDS,
      MINUTES,
      TAI_TIME_AND_DATE,
      UTC_TIME_AND_DATE,
    };

    private ConfigObjectTimeFormater(string nameFormat, string units, string suffix)
      : base(nameFormat, null, null)
    {
      suffix_ = suffix;
      // Matching uses the trimmed, lower-cased word, so " Seconds" selects SECONDS. Only the
      // spelling "miliseconds" selects MILLIS, and a null units throws at Trim.
      switch (units.Trim().ToLower())
      {
        case "ntp_timestamp": unit_ = Units.NTP_TIMESTAMP; break;
        case "ptp_timestamp": unit_ = Units.PTP_TIMESTAMP; break;
        case "ptp_interval": unit_ = Units.PTP_INTERVAL; break;
        case "nanoseconds": unit_ = Units.NANOS; break;
        case "miliseconds": unit_ = Units.MILLIS; break;
        case "hundredths": unit_ = Units.HUNDREDTHS; break;
        case "seconds": unit_ = Units.SECONDS; break;
        case "minutes": unit_ = Units.MINUTES; break;
        case "utc": unit_ = Units.UTC_TIME_AND_DATE; break;
        case "tai": unit_ = Units.TAI_TIME_AND_DATE; break;
      }

      Console.WriteLine("unit {0}", unit_);
    }

    public override string describe(ObjectMetadata translation, KavSet data, String key, out string[] processed, out bool valid)
    {
      valid = true;
      KavElement found;
      if (data.TryGetValueNP(key, out found) && found.IsValid)
      {
        switch (found.BaseType)
        {
          // Integer-typed elements need no parse check.
          case KavElement.Base.Integer:
          case KavElement.Base.Unsigned:
          case KavElement.Base.Integer64:
          case KavElement.Base.Unsigned64:
            break;
          default:
            #region Try to interpret the string value as a decimal
            try
            {
              // Text that is not a decimal throws FormatException, which is caught and answered by
              // base.describe.
              Convert.ToDecimal(found.String);
            }
            catch (FormatException)
            {
              return base.describe(translation, data, key, out processed, out valid);
            }
            #endregion
            break;
        }
      }
      return base.describe(translation, data, key, out processed, out valid);
    }
  }
}
