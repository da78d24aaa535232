using System;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;

using Comms;
using KAV;

namespace Solrenor.Config
{
  /// <summary>
  /// ConfigObjects that don't require special processing have an instance of this class.
  /// </summary>
  class ConfigObjectFormatter
  {
    /// <summary>
    /// Shared across all formatters, so each new instance takes the next construction sequence
    /// number as its default order hint.
    /// </summary>
    static int ordering;

    string namePattern_;
    string PrintUnit_;
    string FormattUnit_;

    int orderHint_;

    public string[] linkedObjects_;
    public string[] invalid_;

    public ConfigObjectFormatter(string namePattern, string linkedObjects, string invalid)
    {
      // Construction order becomes the default ordering, so the order in which formatters are
      // created decides display order unless OrderHint is set.
      orderHint_ = ordering++;

      // Namepattern can <name>;<unit>.  For example "domain;invert" or "trigger cycles;Minutes"
      // We cycle between printable and computational units in the PrintUnit_ string.
      string[] parts = namePattern.Split(';');
      // Only the text before the first ';' is the name pattern; with more than two parts the unit
      // is taken from the last one and the middle parts are ignored.
      namePattern_ = parts.First().Trim();
      if (parts.Length > 1)
        PrintUnit_ = parts.Last().Trim();
      // Value and Unit formattting are essentially the same except when formatting value the return type is a string so we convert
      if (PrintUnit_ != null)
        FormattUnit_ = (string)PrintUnit_.Clone();

      // Linked Objects are used for when options can be selected which are invalid because of configuration options for other members
      // of the same object.
      // For example:
      //   Frequency follows with master turn on Phase culling protection but makes nominal frequency and input signal type not selectable because
      //   nominal frequency is ignored and input signal type must be a selection which isn't supported by this setting.
      if (linkedObjects != null)
      {
        // A comma-separated list with surrounding spaces trimmed, so "a, b" yields "a" and "b".
        parts = linkedObjects.Split(',');
        for (int i = 0; i < parts.Length; ++i)
          parts[i] = parts[i].Trim();
        linkedObjects_ = parts;
      }

      // Invalid values are an extention of linkedObjects which must appear due to an encoding issue.  For example:
      //   NTP Reflect mode.  System Mode equal Server with Reflect mode equals Disabled is invalid.  Ideally the options would be 'Disabled' 'Enabled'
      //   however this is not supported.  Instead the enum is DISABLED ENABLED REFLECT META-INFORMATION and if System Mode is Server, REFLECT and META-INFORMATION
      //   are invalid.
      if (invalid != null)
      {
        // Compared for exact, case-sensitive equality against the described value, so each entry
        // must match the printed text exactly.
        parts = invalid.Split(',');
        for (int i = 0; i < parts.Length; ++i)
          parts[i] = parts[i].Trim();
        invalid_ = parts;
      }
    }

    /// <summary>
    /// .DontPrint allows a view to define which printablility when this is false.  Often when printing an array we exclude undefined indexes
    ///  for example aux objects when the source is chan or port
    /// </summary>
    public bool DontPrint { get; set; }

    /// <summary>
    /// OrderGroup groups scoped by order bucket SYSTEM, SOURCE, REFERENCE, ALGORITHM, TRANSPORT ...
    /// </summary>
    public int OrderGroup { get; set; }

    /// <summary>
    /// OrderHint is the natural ordering of objects is processed.  When the order should be decoupled, a oreder hint can be specified.
    /// </summary>
    public int OrderHint { get { return orderHint_; } set { OrderGroup = orderHint_ = value; } }

    /// <summary>
    /// Returns the key pattern this formatter handles
    /// </summary>
    /// <returns></returns>
    public virtual string get_name_pattern()
    {
      return namePattern_;
    }

    /// <summary>
    /// Returns the text name of an object based on its name format and subdevice index matching
    /// </summary>
    /// <param name="data"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public virtual string get_name(KavSet data, string key)
    {
      // Defaults to true when neither satellite-count key exists, so the "gnss" placeholder then
      // prints "GNSS".
      bool isGps = true;
      // The existence of MaxSats indicates a GNSS model
      if (data.ContainsKey("MaxSats"))
      {
        isGps = data["MaxSats"].Int32 > 14;
      }
      else if (data.ContainsKey("gps.sat_count.max"))
      {
        isGps = (data["gps.sat_count.max"].Int32 > 14);
      }

      ObjectName o = new ObjectName(key);
      StringBuilder buffer = new StringBuilder();

      // Prefix the name with the subdevice where required
      switch (o.SubDeviceIndex)
      {
        case 1: buffer.Append("(ETH2) "); break;
        case 2: buffer.Append("(ETH3) "); break;
        case 3: buffer.Append("(ETH4) "); break;
        case 4: buffer.Append("(ETH5) "); break;
        case 5: buffer.Append("(ETH6) "); break;
      }

      // This whole block determines if the namePattern we intended to use has an entry for {index}.  If it doesn't we append the {index}
      // value to the default text.  This applies to some things like sources (IRIG, NTP) but not things like outputs and programmable pulses.
      //
      bool indexed = false;
      int pstart = 0;
      int pend = 0;
        // Walks each {placeholder} in turn; pend tracks the end of the last copied segment so
        // literal text between placeholders is kept.
        while ((pstart = namePattern_.IndexOf('{', pend)) > -1)
      {
        buffer.Append(namePattern_.Substring(pend, pstart - pend));
        pend = namePattern_.IndexOf('}', pstart + 1);
        if (pend > -1)
        {
          string pattern = namePattern_.Substring(pstart + 1, pend - (pstart + 1));

          string value = "unknown";
          switch (pattern)
          {
            case "0":
            case "index":
              indexed = true;
              // "{0}" and "{index}" both insert the raw array index.
              buffer.Append(o.ArrayIndex.ToString());
              break;
            case "tfrq":
              indexed = true;
              switch (o.ArrayIndex)
              {
                case 1: buffer.Append("P13"); break;
                case 2: buffer.Append("P14"); break;
                default: buffer.Append(o.ArrayIndex); break;
              }
              break;
            case "twav":
              indexed = true;
              switch (o.ArrayIndex)
              {
                case 1: buffer.Append("P15"); break;
                case 2: buffer.Append("P16"); break;
                default: buffer.Append(o.ArrayIndex); break;
              }
              break;
            case "outputname":
              indexed = true;
              KavElement outp;
              if (data.TryGetValueNP(string.Format("output.port_designator.{0}",o.ArrayIndex),out outp))
                buffer.Append(outp.String);
              else
                buffer.Append(o.ArrayIndex);
              break;
            case "aidx":
              indexed = true;
              // AIDX is a letter A...Z where index A = 1 B = 2.  Zero is unknown.
              buffer.Append((Char)(o.ArrayIndex - 1 + 'A'));
              break;
            case "gnss":
              indexed = true;
              buffer.Append(isGps ? "GNSS" : "GPS");
              break;
            case "user":  // User Group names
              indexed = true;
              value = string.Format("(unnamed)");
              KavElement ue;
              // A row status other than 1 shows "(Disabled)" whatever the stored name is.
              if (data.TryGetValueNP(string.Format("user.row_status.{0}", o.ArrayIndex), out ue) && (ue.Int32 != 1))
              {
                value = string.Format("(Disabled)");
                buffer.Append(value);
              }
              else
              {
                if (data.TryGetValueNP(string.Format("user.name.{0}", o.ArrayIndex), out ue))
                {
                  string name = ue.String;
                  if (name.Length > 0)
                    value = string.Format("({1})", o.ArrayIndex, name);
                }
                buffer.Append(value);
              }
              break;
            case "group":  // Network Management names
              indexed = true;
              value = string.Format("(unnamed)");
              KavElement ge;
              if (data.TryGetValueNP(string.Format("group.name.{0}", o.ArrayIndex), out ge))
              {
                string name = ge.String;
                if (name.Length > 0)
                  value = string.Format("({1})", o.ArrayIndex, name);
              }
              buffer.Append(value);
              break;
            default:
              // Unknown placeholders are copied through unchanged, braces included.
              buffer.Append(namePattern_.Substring(pstart, pend + 1 - pstart));
              break;
          }
        }
        else
        {
          // An unmatched '{' stops parsing, and the rest of the pattern from the '{' on is
          // appended literally below.
          pend = pstart;
          break;
        }
        // Step past the closing '}' so it is not copied with the following literal text.
        ++pend;
      }
      buffer.Append(namePattern_.Substring(pend));
      // Patterns without an index placeholder get "[n]" appended, but only for n > 0.
      if (!indexed && o.ArrayIndex > 0)
      {
        buffer.Append(string.Format("[{0}]", o.ArrayIndex));
      }
      return buffer.ToString();
    }




    /// <summary>
    /// Returns a string of the value of an object.  The normal value output is textual including TRUE and FALSE booleans but some objects
    /// like boolean require additional formatting.  If the output is invalid the valid parameter is set as false.  linkedObjects can also
    /// be represented where the configuration of this object depends on another object not related to the parent.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="key"></param>
    /// <param name="valid"></param>
    /// <returns></returns>
    public virtual string describe(ObjectMetadata translation, KavSet data, String key, out String[] processed, out bool valid)
    {
      valid = true;
      string result = null;
      processed = new string[] { key };

      KavElement found;
      if (data.TryGetValueNP(key, out found))
      {
        var found_type = found.BaseType;
        if (found.IsValid)
        {
          // Substring match, so every key containing this text gets the IPv4 reading.
          if (key.Contains("subscription.ipv4_address") && found_type != KavElement.Base.IPAddress)
          {
            // Here's a case where the data isn't typed correctly.  The app "knows" that ipv4_address is an address
            // regardless of whether the underlying type is typed as an address.  This fix reinterprets the string as a IP address.
            result = found.IPv4.ToString();
          }
          else
          {
            switch (found_type)
            {
              case KavElement.Base.Boolean:
                // The "invert" unit flips the printed boolean, e.g. stored true prints "False".
                if (PrintUnit_ == "invert")
                  result = found.Bool ? "False" : "True";
                else
                  result = found.Bool ? "True" : "False";
                break;
              case KavElement.Base.IPAddress:
                result = found.IPv4.ToString();
                break;
              default:
                result = found.String;
                break;
            }
          }
        }
        else
        {
          // An element present but not valid describes as empty text; only a missing key gives the
          // "not found" message.
          result = "";
        }
      }
      if (result != null)
      {
        if (invalid_ != null)
        {
          foreach (string s in invalid_)
          {
            if (result == s)
            {
              valid = false;
              if (linkedObjects_ != null)
              {
                ObjectName on = new ObjectName(key);
                // On an invalid value the linked members of the same object are also reported as
                // processed, with the key first.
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
        // Empty text (an element present but not valid) and the boolean "invert" flag take no unit.
        if (FormattUnit_ != null && result.Length > 0 && FormattUnit_ != "invert")
          result = unitConversion(result, FormattUnit_,out PrintUnit_);                  // this is a formatting operation with the unit of measure
        if (PrintUnit_ != null && result.Length > 0 && PrintUnit_ != "invert")
          return string.Format("{0} {1}", result, result != "1" ? PrintUnit_ + 's' : PrintUnit_); // this is output with the unit of measure, not a formatting operation
      }
      else
      {
        return string.Format("** Key {0} not found.", key);
      }
      return result;
    }

    #region Operator Display Compensation

    /// <summary>
    /// Process seconds units to display as [hour | minute] units
    /// </summary>
    /// <param name="value"></param>
    /// <param name="unit"></param>
    /// <returns></returns>
    public string unitConversion(string value, string unit, out string unit_)
    {
      // The value must parse as a whole Int32; non-numeric text throws FormatException here.
      float t = (float)Int32.Parse(value);
      unit_ = unit;

      switch (unit)
      {
        case "Minute to Hour":
          t = t / 60.0f;
          unit_ = "Hour";
          break;
        case "Second to Minute":
          t = t / 60.0f;
          unit_ = "Minute";
          break;
      }

      return string.Format("{0}", t);
    }

    #endregion
  }
}
