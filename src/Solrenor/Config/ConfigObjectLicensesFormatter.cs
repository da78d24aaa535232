/*
 * Summarises which licences are still current as a comma-separated list, ignoring the key it is
 * asked about. Each of four system.licenses values is read as an expiry day count and compared
 * with the days elapsed since the Unix epoch. Name and name pattern both return the fixed combined
 * name.
 */
using System;
using System.Text;
using System.Linq;

using Comms;
using KAV;

namespace Solrenor.Config
{
  class ConfigObjectLicensesFormatter : ConfigObjectFormatter
  {
    string combinedNameFormat_;

    public ConfigObjectLicensesFormatter(string nameFormat, string combinedNameFormat)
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
			"system.licenses.ptp", 
			"system.licenses.ntp",
			"system.licenses.advanced_config",
			"system.licenses.block_insecure"
		};
      KavElement found;

      StringBuilder description = new StringBuilder();
      // The cast truncates TotalDays, so a licence whose expiry equals today's count is already
      // left out.
      uint nowDays = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalDays;
      foreach (string s in processed)
      {
        if (data.TryGetValueNP(s,out found))
        {
          uint expiration = found.UInt32;
          if (expiration > nowDays || expiration >= 0x7fffffff)
          {
            if (description.Length > 0)
              description.Append(", ");

            String[] parts = s.Split('.');
            String part = parts.Last();
            bool upper = false;
            switch(part)
            {
              #region Magic scaling to make licensing printable
              case "ptp":
              case "ntp":
                description.Append(part.ToUpper());
                break;
              case "advanced_config":
              case "block_insecure":
                // Characters before the underscore are copied as they are, the underscore becomes
                // a space, and everything after it is upper-cased, so "advanced_config" prints as
                // "advanced CONFIG".
                foreach (char c in part)
                {
                  if (upper)
                  {
                    description.Append(Char.ToUpper(c));
                  }
                  else
                  {
                    if (c == '_')
                    {
                      description.Append(' ');
                      upper = true;
                    }
                    else
                      description.Append(c);
                  }
                }
                break;
              #endregion
            }
          }
        }
      }
      // Keys that are absent or expired are skipped, and with none current the result is empty.
      // For example, with only ptp and ntp current the result is "PTP, NTP".
      return description.ToString();
    }
  }
}
