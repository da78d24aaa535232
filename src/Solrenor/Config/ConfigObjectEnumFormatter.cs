/*
 * Maps an integer configuration value to a name from a list given at construction, and flags names
 * listed as invalid. The constructor reads each entry as "NAME(n)" to key the name by n. describe
 * looks the element's Int32 up in that map and falls back to the base formatter when the key is
 * absent from data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Comms;
using KAV;

namespace Solrenor.Config
{
  class ConfigObjectEnumFormatter : ConfigObjectFormatter
  {
    /// <summary>
    /// Keys come from the "(n)" suffix, and entries without a readable one are keyed -1.
    /// Dictionary.Add throws if two entries share a key.
    /// </summary>
    Dictionary<int,string> enumeration_ = new Dictionary<int,string>();
    public ConfigObjectEnumFormatter(string namePattern, string linkedObjects, string invalid, params string[] values)
      : base(namePattern, linkedObjects, invalid)
    {
      foreach (string value in values)
      {
        string item = value.Trim();
        int index = -1;
        if (item.Last() == ')')
        {
          // For "ENABLED(2)" split is 7, the text between the parentheses is "2", and the name
          // becomes "ENABLED". Non-numeric text inside the parentheses leaves index -1 and the
          // full text as the name.
          int split = item.LastIndexOf('(');
          try
          {
            index = Convert.ToInt32(item.Substring(split + 1, item.Length - (split + 2)));
            item = item.Substring(0, split);
          }
          catch (FormatException) { }
        }
        enumeration_.Add(index, item);
      }
    }

    /// <summary>
    /// Enum print formatter
    /// </summary>
    /// <param name="translation"></param>
    /// <param name="data"></param>
    /// <param name="key"></param>
    /// <param name="valid"></param>
    /// <param name="processed"></param>
    /// <returns></returns>
    public override string describe(ObjectMetadata translation, KavSet data, string key, out string[] processed, out bool valid)
    {
      valid = true;

      KavElement found;
      if (data.TryGetValueNP(key, out found))
      {
        processed = new string[]{key};
        int value = found.Int32;
        if (enumeration_.ContainsKey(value))
        {
          // A matching invalid name marks the value invalid. If linked objects are configured,
          // processed is extended with the key plus each linked name applied to the key through
          // ObjectName.NameOnly.
          if (invalid_ != null)
          {
            foreach (string s in invalid_)
            {
              if (enumeration_[value] == s)
              {
                valid = false;
                if (linkedObjects_ != null)
                {
                  ObjectName on = new ObjectName(key);
                  processed = new string[1 + linkedObjects_.Length];
                  processed[0] = key;
                  for (int i = 0; i < linkedObjects_.Length; ++i)
                  {
                    on.NameOnly = linkedObjects_[i];
                    processed[i + 1] = on.Full;
                  }
                }
                break;
              }
            }
          }
          return enumeration_[value];
        }
        // Values missing from the map still report valid as true.
        return string.Format("* bad value ({0})", value);
      }
      return base.describe(translation, data, key, out processed, out valid);
    }
  }
}
