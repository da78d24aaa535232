/*
 * Reads a plain text file of "key: value" lines and turns it into a KAV.KavSet of device settings.
 * Load opens the file and hands a StreamReader to simple_to_config, which first collects every
 * non-comment line into a dictionary and then looks up known keys one at a time. Each value is
 * converted with the small static parsers and written under a new key name. The demap overloads
 * join the two stages: each reports whether the key existed and yields a converted value, so most
 * settings are written only when their source key is present. A few groups are written every time,
 * such as the input flags, the seven subscription slots and the eight NTP key slots. Parsing is a
 * single pass with no state shared between calls, but it can stop to show a Yes/No message box
 * when network keys are found.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

namespace Solrenor.Config
{
  /// <summary>
  /// Holds no fields; the parsing helpers are static, and the instance methods drive the
  /// conversion.
  /// </summary>
  class SimpleConfig
  {
    /// <summary>
    /// Opens the named file read-only and passes a reader over it to simple_to_config; both streams
    /// are closed whether parsing returns or throws, and any exception from opening or parsing
    /// reaches the caller.
    /// </summary>
    public KAV.KavSet Load(string fname)
    {
      KAV.KavSet data = null;
      using (var fs = File.OpenRead(fname))
      using (var sr = new StreamReader(fs))
        data = simple_to_config(sr);
      return data;
    }

    /// <summary>
    /// Returns the parsed integer, or 0 for anything Int32.TryParse rejects, such as "", "12a" or a
    /// value beyond the Int32 range, so callers cannot tell a real 0 from bad input.
    /// </summary>
    private static Int32 intor0(string input)
    {
      int res;
      if (Int32.TryParse(input, out res))
        return res;
      else
        return 0;
    }

    private static int month_to_num(string input)
    {
      // Months are matched case-insensitively by the shortest prefix that tells them apart,
      // checked in this order, so "March" and "may" both need three letters; the result runs from
      // 1 to 12.
      string[] mnames = { "ja", "f", "mar", "ap", "may", "jun", "jul", "au", "s", "o", "n", "d" };
      for(int mi=0; mi<mnames.Length;mi++)
      {
        if (input.Length >= mnames[mi].Length && input.Substring(0, mnames[mi].Length).ToLower() == mnames[mi])
          return mi + 1;
      }
      // Any unmatched name, including an empty one, becomes 1.
      return 1;
    }

    /// <summary>
    /// Turns a week word into an instance number from 1 to 5, where "last" gives 5.
    /// </summary>
    private static int week_num(string input)
    {
      if (input.ToLower() == "last")
        return 5;
      // The text up to and including the last digit must be a whole integer, so "2nd" is cut to
      // "2", while "week 2" stays unparsable and becomes 0.
      var i = input.LastIndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
      int n = 1;
      if (i > -1)
        n = intor0(input.Substring(0, i + 1));
      // Out-of-range values are clamped: "0th", "week 2" or text with no digits gives 1, and "7th"
      // gives 5.
      if (n < 1)
        return 1;
      if (n > 5)
        return 5;
      return n;
    }

    private static int week_day_num(string input)
    {
      // Days map to 1 for Sunday through 7 for Saturday; "tu"/"th" and "su"/"sa" need two letters
      // because each pair shares a first letter.
      string[] wdnames = { "su", "m", "tu", "w", "th", "f", "sa" };
      for (int wi = 0; wi < wdnames.Length; wi++)
      {
        // The input must be strictly longer than the prefix, so "mon" matches "m" and gives 2;
        // unmatched input gives 1.
        if (input.Length > wdnames[wi].Length && input.Substring(0, wdnames[wi].Length).ToLower() == wdnames[wi])
          return wi + 1;
      }
      return 1;
    }

    /// <summary>
    /// Returns the zero-based index of the first label that is a case-insensitive prefix of the
    /// input, so "NMEA RMC 2" gives 10; anything unmatched gives 1.
    /// </summary>
    private static int serial_string_num(string input)
    {
      var labels = new string[]
        {
          "GPS Raw",
          "NGTS",
          "IRIG J-17",
          "String-A",
          "String-B",
          "String-C",
          "String-D",
          "String-E",
          "String-F",
          "NMEA ZDA",
          "NMEA RMC",
          "String-G",
          "Clock Monitor",
          "String-13",
          "String-14",
          "No string"
        };
      for (int i = 0; i < labels.Length; i++)
        if (input.Length >= labels[i].Length && input.Substring(0, labels[i].Length).ToLower() == labels[i].ToLower())
          return i;
      return 1;
    }

    /// <summary>
    /// Treats any value starting with t, y or 1, in any case, as true, so "Yes", "TRUE" and "1"
    /// give true while "no", "0" and "" give false.
    /// </summary>
    private static bool bool_or_false(string input)
    {
      var results = new string[] { "t", "y", "1" };
      for (int i = 0; i < results.Length; i++)
        if (input.Length >= results[i].Length && input.Substring(0, results[i].Length).ToLower() == results[i])
          return true;
      return false;
    }

    /// <summary>
    /// Unlike the prefix-based lookups above, the whole value must equal a label, so "9600" gives 3
    /// and "19200" gives 4, while "9600 baud" falls back to the default.
    /// </summary>
    private static int serial_baud_num(string input)
    {
      var labels = new string[]
        {
          "1200",
			    "2400",
			    "4800",
			    "9600",
			    "19200",
			    "38400"
        };
      for (int i = 0; i < labels.Length; i++)
        if (input.Length == labels[i].Length && input.Substring(0, labels[i].Length).ToLower() == labels[i].ToLower())
          return i;
      return 3; //9600 default
    }

    /// <summary>
    /// Exact, case-insensitive match giving 0 for none, 1 for odd and 2 for even; any other text
    /// gives 0.
    /// </summary>
    private static int serial_parity_num(string input)
    {
      var labels = new string[]
        {
          "none",
          "odd",
          "even"
        };
      for (int i = 0; i < labels.Length; i++)
        if (input.Length == labels[i].Length && input.Substring(0, labels[i].Length).ToLower() == labels[i].ToLower())
          return i;
      return 0; //none
    }

    /// <summary>
    /// Exact, case-insensitive match, so "TTM" gives 1 and "am irig-b12" gives 3; other text gives
    /// 0.
    /// </summary>
    private static int output_plugin(string input)
    {
      var labels = new string[]
        {
          "none",
          "ttm",
          "serial",
          "AM IRIG-B12"
        };
      for (int i = 0; i < labels.Length; i++)
        if (input.Length == labels[i].Length && input.Substring(0, labels[i].Length).ToLower() == labels[i].ToLower())
          return i;
      return 0; //none
    }

    private static bool irig_odd_parity(string input)
    {
      // Only the first non-blank character counts: "Odd" gives true, and "even" or "none" gives
      // false.
      return (input.ToLower().Trim()[0] == 'o');
    }

    //simple key value retrieval
    private static bool demap(Dictionary<string, string> map, string key, out string res)
    {
      // The found flag and the value are returned separately, so a missing key yields "" and
      // false, and callers skip the setting instead of writing an empty value.
      if (map.ContainsKey(key))
      {
        res = map[key];
        return true;
      }
      res = "";
      return false;
    }

    //map parts of a dictionary to a single uint as a time (h:mm:ss.xx) in hundredths of a second using valid parts
    private static bool demap_time(Dictionary<string, string> map, string key, int maxT , out uint res)
    {
      // maxT limits how many trailing fields are used: 1 uses hundredths only, 2 adds seconds, 3
      // adds minutes and 4 adds hours; extra leading fields are ignored.
      if (map.ContainsKey(key))
      {
        try
        {
          //start time at 0
          uint t = 0;
          //split different parts of time and fraction out
          var stm = map[key];
          // Example "1:02:03.45" with maxT 4: splitM becomes "1","02","03.45" and splitN becomes
          // "03","45".
          var splitM = stm.Split(new char[] { ':' });
          var splitN = splitM.Last().Split(new char[]{'.'});
          //append fraction to output
          if (splitN.Length > 1)
          {
            // The array grows by one slot and splitN is copied over its last two slots, giving
            // "1","02","03","45", so the hundredths are always the last element.
            Array.Resize(ref splitM, splitM.Length + (splitN.Length - 1));
            Array.Copy(splitN, 0, splitM, splitM.Length - splitN.Length, splitN.Length);
          }
          // The last field is always taken as hundredths, so with maxT above 1 and no dot, "1:30"
          // gives 130, read as 1 second and 30 hundredths; in the example t starts at 45.
          t = Convert.ToUInt32(splitM.Last());
          //append seconds if relevant
          if (maxT > 1 && splitM.Length > 1)
            t += Convert.ToUInt32(splitM[splitM.Length - 2]) * 100;
          //append minutes
          if (maxT > 2 && splitM.Length > 2)
            t += Convert.ToUInt32(splitM[splitM.Length - 3]) * 6000;
          //append hours
          if (maxT > 3 && splitM.Length > 3)
            t += Convert.ToUInt32(splitM[splitM.Length - 4]) * 360000;

          // Continuing the example: 45 + 3×100 + 2×6000 + 1×360000 = 372345 hundredths.
          res = t;
        }
        catch
        {
          // Convert.ToUInt32 throws on a non-numeric, negative or too-large field, so that input
          // is reported as absent and the setting is left unset.
          res = 0;
          return false;
        }

        return true;
      }
      res = 0;
      return false;
    }

    /// <summary>
    /// A present key always returns true, even when the text is not a recognised true word, so
    /// "off" still writes false into the result.
    /// </summary>
    private static bool demap(Dictionary<string, string> map, string key, out bool res)
    {
      if (map.ContainsKey(key))
      {
        res = bool_or_false(map[key]);
        return true;
      }
      res = false;
      return false;
    }

    /// <summary>
    /// As with the bool form, a present but unparsable value such as "abc" returns true with 0, so
    /// the setting is written as 0.
    /// </summary>
    private static bool demap(Dictionary<string, string> map, string key, out int res)
    {
      if (map.ContainsKey(key))
      {
        res = intor0(map[key]);
        return true;
      }
      res = 0;
      return false;
    }

    /// <summary>
    /// Unlike the int form, this one also returns false when the text is not a number, so only real
    /// numbers are written.
    /// </summary>
    private static bool demap(Dictionary<string, string> map, string key, out double res)
    {
      if (map.ContainsKey(key) && double.TryParse(map[key], out res))
        return true;
      res = 0;
      return false;
    }

    /// <summary>
    /// Keeps only ASCII letters, digits and dots, then lowercases the result, so "Main Clock-1"
    /// becomes "mainclock1"; a name with none of these gives "".
    /// </summary>
    private String sanitise_hostname(String input)
    {
      var building = new System.Text.StringBuilder();
      foreach (var c in input)
      {
        if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.')
          building.Append(c);
      }
      return building.ToString().ToLower();
    }

    //raw file contents
    public KAV.KavSet simple_to_config(StreamReader sr)
    {
      //make the dictionary from file
      Dictionary<string, string> ufmap = new Dictionary<string, string>();
      // Each line is split at every colon; the first part is the key and the rest is rejoined
      // below, so "time.localtime.dst.start.time: 02:00" yields that key with the value "02:00".
      while (!sr.EndOfStream)
      {
        var splitLine = sr.ReadLine().Split(new char[]{':'});
        var vcount = splitLine.Length;
        // Lines with no colon, and lines whose key starts with # or ; after trimming, are skipped.
        if (vcount >= 2 && splitLine[0].Trim()[0] != '#' && splitLine[0].Trim()[0] != ';')
        {
          string k = splitLine[0].Trim();
          // Only leading spaces are trimmed from each value part, so trailing spaces stay in the
          // value.
          string v = splitLine[1].TrimStart();
          if (vcount > 2)
          {
            for (int i = 2; i < vcount; i++)
              v += ":" + splitLine[i].TrimStart();
          }
          // Dictionary.Add throws on a repeated key, so a file that sets the same key twice fails
          // to load.
          ufmap.Add(k, v);
        }
      }

      //process it
      var res = new KAV.KavSet();
      int tmp;

      //are we talking version 3 of simple?
      bool v3 = false;
      // Only the number before the first dot decides: "3.1" or "4" set v3, while "2.9" or
      // non-numeric text leave it false; v3 later changes how NTP intervals are read.
      if (demap(ufmap, "clock.version", out string vstr))
      {
        var vstrs = vstr.Split(new char[] { '.' });
        if (Int32.TryParse(vstrs[0], out tmp))
          if (tmp >= 3)
            v3 = true;
      }

      //local time
      if (demap(ufmap, "time.localtime.lst_offset", out tmp))
        res.Set("localtime.lst_offset", tmp);
      if (demap(ufmap, "time.localtime.ldt_offset", out tmp))
        res.Set("localtime.ldt_offset", tmp);

      // Once the type key is present, the time and month keys must also exist or the indexer
      // throws KeyNotFoundException, and the time needs a colon so times[1] exists; "02:30" gives
      // hour 2 and minute 30.
      if (ufmap.ContainsKey("time.localtime.dst.start.type"))
      {
        var times = ufmap["time.localtime.dst.start.time"].Split(new char[]{':'});
        res.Set("localtime.ldt_on.month", month_to_num(ufmap["time.localtime.dst.start.month"]));
        res.Set("localtime.ldt_on.time.hour", intor0(times[0]));
        res.Set("localtime.ldt_on.time.minute", intor0(times[1]));
        // The match is case-sensitive. "absolute" stores the day of the month as the instance with
        // day_of_week 0, "relative" stores week and weekday ("last"/"sun" give 5 and 1), and any
        // other type leaves only month and time set.
        switch (ufmap["time.localtime.dst.start.type"])
        {
          case "absolute":
            res.Set("localtime.ldt_on.day_of_week", (byte)0);
            res.Set("localtime.ldt_on.instance", (byte)intor0(ufmap["time.localtime.dst.start.day"]));
            break;
          case "relative":
            res.Set("localtime.ldt_on.instance", (byte)week_num(ufmap["time.localtime.dst.start.week"]));
            res.Set("localtime.ldt_on.day_of_week", (byte)week_day_num(ufmap["time.localtime.dst.start.dow"]));
            break;
        }
      }
      // Same conversion as the start block, written under the ldt_off keys.
      if (ufmap.ContainsKey("time.localtime.dst.end.type"))
      {
        var times = ufmap["time.localtime.dst.end.time"].Split(new char[] { ':' });
        res.Set("localtime.ldt_off.month", month_to_num(ufmap["time.localtime.dst.end.month"]));
        res.Set("localtime.ldt_off.time.hour", intor0(times[0]));
        res.Set("localtime.ldt_off.time.minute", intor0(times[1]));
        switch (ufmap["time.localtime.dst.end.type"])
        {
          case "absolute":
            res.Set("localtime.ldt_off.day_of_week", (byte)0);
            res.Set("localtime.ldt_off.instance", (byte)intor0(ufmap["time.localtime.dst.end.day"]));
            break;
          case "relative":
            res.Set("localtime.ldt_off.instance", (byte)week_num(ufmap["time.localtime.dst.end.week"]));
            res.Set("localtime.ldt_off.day_of_week", (byte)week_day_num(ufmap["time.localtime.dst.end.dow"]));
            break;
        }
      }

      //gps mode
      if (demap(ufmap, "gps.antenna_cable_delay", out tmp))
        res.Set("gps.cable_delay", tmp);
      if (demap(ufmap, "gps.antenna_mask_angle", out tmp))
        res.Set("gps.maskangle", tmp);

      //unit name, mapped to both unit name and net.hostname, as these are now linked
      if (ufmap.ContainsKey("clock.name"))
      {
        res.Set("system.unitname", ufmap["clock.name"]);
        // The hostname gets the filtered form of the same name, since a clock name may hold spaces
        // or punctuation.
        res.Set("net.hostname", sanitise_hostname(ufmap["clock.name"]));
      }

      //hold over

      if (demap(ufmap, "sync.holdover_seconds", out tmp))
        res.Set("clock.sync_alarm_holdoff", tmp);

      //suppress sync indications if the clock isn't actually locked
      if (demap(ufmap, "sync.relay_forced_on", out bool tmpb))
        res.Set("clock.force_in_sync", tmpb);
      if (demap(ufmap, "sync.suppress_outputs_when_out_of_sync", out tmpb))
        res.Set("clock.suppress_outputs_when_out_of_sync", tmpb);
      // The source key has the opposite sense, so the flag is inverted: report_true_state true
      // writes suppress false.
      if (demap(ufmap, "sync.report_true_state", out tmpb))
        res.Set("clock.suppress_out_of_sync_indicators", !tmpb);

      //outputs

      //TTLs (loop for all )
      for (int i = 0; i < 3; i++)
      {
        // These keys have no dot between the index and the field name, e.g. "outputs.ttl[0]type";
        // source index 0 to 2 maps to output 1 to 3.
        if (demap(ufmap, $"outputs.ttl[{i}]type", out string i_type))
        {
          var itypen = i_type.ToLower().Trim();
          // Prefix checks give dcf 3, irig-b00 1, irig-b22 2 and user 0; any other type leaves the
          // output type unset.
          if ((itypen.Substring(0, 3)) == "dcf")
            res.Set($"output.type.{i + 1}", 3);
          else if (itypen.StartsWith("irig-b00", StringComparison.Ordinal))
            res.Set($"output.type.{i + 1}", 1);
          else if (itypen.StartsWith("irig-b22", StringComparison.Ordinal))
            res.Set($"output.type.{i + 1}", 2);
          else if ((itypen.Substring(0, 4)) == "user")
            res.Set($"output.type.{i + 1}", 0);
        }
        if (demap(ufmap, $"outputs.ttl[{i}]inverted", out tmpb))
          res.Set($"output.invert.{i + 1}", tmpb);
        if (demap(ufmap, $"outputs.ttl[{i}]pulse.count", out tmp))
          res.Set($"output.pulse.frequency.{i + 1}", tmp);
        // Counts how many time fields the duration and offset below may use; it stays 1 unless a
        // frequency is given.
        int offsetTimesCount = 1;
        if (demap(ufmap, $"outputs.ttl[{i}]pulse.frequency", out string i_pf))
        {
          // Only the first letter counts: seconds, minutes, hours and days give bases 3, 2, 1 and
          // 0 and allow 1 to 4 time fields, so a pulse per day can carry an hour offset.
          switch (i_pf.ToLower()[0])
          {
            case 's':
              offsetTimesCount = 1;
              res.Set($"output.pulse.frequency_base.{i + 1}", 3);
              break;
            case 'm':
              offsetTimesCount = 2;
              res.Set($"output.pulse.frequency_base.{i + 1}", 2);
              break
                ;
            case 'h':
              offsetTimesCount = 3;
              res.Set($"output.pulse.frequency_base.{i + 1}", 1);
              break;
            case 'd':
              offsetTimesCount = 4;
              res.Set($"output.pulse.frequency_base.{i + 1}", 0);
              break;
          }
        }
        // Must run after the frequency is read, because the field count depends on it; "12.50"
        // gives 1250 under a minute frequency but only 50 under a second frequency.
        if (demap_time(ufmap, $"outputs.ttl[{i}]pulse.duration", offsetTimesCount, out uint i_pdi))
          res.Set($"output.pulse.duration.{i + 1}", i_pdi);
        if (demap_time(ufmap, $"outputs.ttl[{i}]pulse.offset", offsetTimesCount, out i_pdi))
          res.Set($"output.pulse.offset.{i + 1}", i_pdi);
      }

      //serial / ttm mix
      if (demap(ufmap, "outputs.ttm_type", out string ufplugin))
        res.Set("output.plug_in_type.1", output_plugin(ufplugin));

      //serial ports
      if (demap(ufmap, "outputs.serial.string", out string ufstring))
        res.Set("serial.string.1", serial_string_num(ufstring));
      // Baud and parity set here can be replaced later by the bpa.serial keys, which write the
      // same result keys.
      if (demap(ufmap, "outputs.serial.baud", out ufstring))
        res.Set("serial.baud_rate.1", serial_baud_num(ufstring));
      if (demap(ufmap, "outputs.serial.parity", out ufstring))
        res.Set("serial.parity.1", serial_parity_num(ufstring));

      //dcf77 time scale
      if (demap(ufmap, "outputs.dcf77.utc", out tmpb))
        res.Set("output.dcf77.use_utc_time.1", tmpb);

      //strings time scale
      if (demap(ufmap, "outputs.strings.utc", out tmpb))
        res.Set("serial.string.use_utc_time.1", tmpb);

      //irig time scale
      if (demap(ufmap, "outputs.irig-b.utc", out tmpb))
        res.Set("output.irig.use_utc_time.1", tmpb);
      if (demap(ufmap, "outputs.irig-b.binsecs", out tmpb))
        res.Set("output.irig.binary_seconds.1", tmpb);
      if (demap(ufmap, "outputs.irig-b.extensions", out ufstring))
      {
        // Only the first letter selects the extension: i sets the IEEE 1344 flag, a sets the AFNOR
        // flag, and anything else clears both.
        ufstring = ufstring.ToLower().Trim();
        res.Set("output.irig.ieee1344_extensions.1", ufstring[0] == 'i');
        res.Set("output.irig.afnor_nf_s87_500.1", ufstring[0] == 'a');
      }
      if (demap(ufmap, "outputs.irig-b.extensions.ieee1344.parity", out ufstring))
      {
        res.Set("output.irig.odd_parity.1", irig_odd_parity(ufstring));
      }

      //inputs
      string inputs_0 = " ";
      string inputs_1 = " ";
      // A missing input type becomes "i", which matches neither check below, so neither feature is
      // enabled.
      if (!demap(ufmap, "inputs.input[0].type", out inputs_0))
        inputs_0 = "i";
      if (!demap(ufmap, "inputs.input[1].type", out inputs_1))
        inputs_1 = "i";
      inputs_0 = inputs_0.Trim().ToLower();
      inputs_1 = inputs_1.Trim().ToLower();
      // Blank values become a single space so the [0] index below always has a character to read.
      if (inputs_0.Length == 0)
        inputs_0 = " ";
      if (inputs_1.Length == 0)
        inputs_1 = " ";
      
      //irig time scale monitor
      res.Set("input.irig.monitor", inputs_1[0] == 'm' || inputs_0[0] == 'm');
      // Monitoring turns on if either input starts with m; event recording depends on input 0
      // only.
      res.Set("input.event_recording.enable", inputs_0[0] == 'e');

      //eth1 - only to be done if group of params are set
      if (ufmap.ContainsKey("net.ipv4.usedhcp") ||
          ufmap.ContainsKey("net.ipv4.address") ||
          ufmap.ContainsKey("net.ipv4.netmask") ||
          ufmap.ContainsKey("net.ipv4.gateway"))
      {
        // Network keys are applied only after the user agrees in a modal dialog, so loading waits
        // until it is answered; choosing No leaves all four unset.
        if (MessageBox.Show("Load basic network settings?", "Load with network?", MessageBoxButtons.YesNo) == DialogResult.Yes)
        {
          if (demap(ufmap, "net.ipv4.usedhcp", out tmpb))
            res.Set("ipv4.dhcp.enable", tmpb);
          // IPAddress.Parse throws FormatException on text that is not an address, which stops the
          // whole load.
          if (demap(ufmap, "net.ipv4.address", out ufstring))
            res.Set("ipv4.address", System.Net.IPAddress.Parse(ufstring));
          if (demap(ufmap, "net.ipv4.netmask", out ufstring))
            res.Set("ipv4.mask", System.Net.IPAddress.Parse(ufstring));
          if (demap(ufmap, "net.ipv4.gateway", out ufstring))
            res.Set("ipv4.router", System.Net.IPAddress.Parse(ufstring));
        }
      }

      //satellite reporting - sats in view
      if (demap(ufmap, "net.report_low_satellites", out tmp))
        res.Set("notifications.sat_count.warning", tmp);

      //snmp
      if (demap(ufmap, "net.snmp.community_name", out ufstring))
        res.Set("snmp.community.public", ufstring);

      //syslog and snmp destinations
      var IPs = new List<Tuple<int, System.Net.IPAddress>>();

      //syslog servers
      for (int i = 0; i<2; i++)
      {
        if (demap(ufmap, $"net.syslog.destination[{i}]", out ufstring))
        {
          // Syslog destinations are tagged with type 135 and trap destinations below with 128; at
          // most 2 and 5 are read, so the list holds up to 7 entries, matching the 7 slots.
          IPs.Add(new Tuple<int, System.Net.IPAddress>(135, System.Net.IPAddress.Parse(ufstring)));
        }
      }

      //snmp servers
      for (int i = 0; i < 5; i++)
      {
        if (demap(ufmap, $"net.snmp.trap_destination[{i}]", out ufstring))
        {
          IPs.Add(new Tuple<int, System.Net.IPAddress>(128, System.Net.IPAddress.Parse(ufstring)));
        }
      }

      //syslog facility
      if (demap(ufmap, "net.syslog.localfile", out tmp))
        res.Set("syslog.facility", tmp);
      //start mapping syslog and snmp destinations to subscription entries
      int offset = 1;

      if (IPs.Count > 0)
      {
        foreach (var ip in IPs)
        {
          if (BitConverter.ToUInt32(ip.Item2.GetAddressBytes(), 0) != 0)
          {
            res.Set($"subscription.type.{offset}", ip.Item1);
            res.Set($"subscription.ipv4_address.{offset}", ip.Item2);
            res.Set($"subscription.security_name.{offset}", "");
            res.Set($"subscription.mask.{offset}", 0xFFFFFFFF);
            // Example: one syslog server and two trap destinations fill slots 1 to 3 in that
            // order, and the loop below resets slots 4 to 7.
            offset++;
          }
        }
      }

      //wipe remaining subscriptions
      while (offset <= 7)
      {
        res.Set($"subscription.type.{offset}", 128);
        res.Set($"subscription.ipv4_address.{offset}", System.Net.IPAddress.Any);
        res.Set($"subscription.security_name.{offset}", "");
        res.Set($"subscription.mask.{offset}", 0xFFFFFFFF);
        offset++;
      }

      //ptp
      if (demap(ufmap, "net.ptp.enabled", out tmpb))
        res.Set("ptp.enable", tmpb);
      if (demap(ufmap, "net.ptp.default_port", out tmp))
        res.Set("ptp.default.port", tmp);
      if (demap(ufmap, "net.ptp.domain", out tmp))
        res.Set("ptp.default.domain", tmp);
      // Transport text starting with e gives 1; anything else gives 2.
      if (demap(ufmap, "net.ptp.transport", out ufstring))
        res.Set("ptp.port.transport.1", ufstring.ToLower().Trim()[0] == 'e' ? 1 : 2);
      if (demap(ufmap, "net.ptp.twostep", out tmpb))
        res.Set("ptp.default.two_step", tmpb);
      // A delay mechanism starting with p gives 2; anything else gives 1.
      if (demap(ufmap, "net.ptp.delay_mechanism", out ufstring))
        res.Set("ptp.port.delay_mechanism.1", ufstring.ToLower().Trim()[0] == 'p' ? 2 : 1);
      if (demap(ufmap, "net.ptp.gm_priority_1", out tmp))
        res.Set("ptp.default.priority_1", tmp);
      if (demap(ufmap, "net.ptp.gm_priority_2", out tmp))
        res.Set("ptp.default.priority_2", tmp);
      if (demap(ufmap, "net.ptp.slaveonly", out tmpb))
        res.Set("ptp.default.slave_only", tmpb);
      if (demap(ufmap, "net.ptp.require_tlv_alt_offset", out tmpb))
        res.Set("ptp.tlv.localtime.require", tmpb);
      if (demap(ufmap, "net.ptp.require_tlv_c37238", out tmpb))
        res.Set("ptp.tlv.c37_238.require", tmpb);
      // The value is stored as given in a log-interval key, with no conversion.
      if (demap(ufmap, "net.ptp.delay_request_interval", out tmp))
        res.Set("ptp.port.log_pdelay_req_interval.1", tmp);
      if (demap(ufmap, "net.ptp.announce_interval", out tmp))
        res.Set("ptp.port.log_announce_interval.1", tmp);
      if (demap(ufmap, "net.ptp.sync_interval", out tmp))
        res.Set("ptp.port.log_sync_interval.1", tmp);
      
      //vlan
      if (demap(ufmap, "net.vlan.priority", out tmp))
        res.Set("eth.vlan.priority", (uint)tmp);
      if (demap(ufmap, "net.vlan.vid", out tmp))
        res.Set("eth.vlan.id", (uint)tmp);
      // Runs after the id and priority are read, so an explicit enable of false overrides both
      // with 0.
      if (demap(ufmap, "net.vlan.enable", out tmpb) && !tmpb)
      {
        res.Set("eth.vlan.id", (uint)0);
        res.Set("eth.vlan.priority", (uint)0);
      }

      //ntp
      if (demap(ufmap, "net.ntp.enabled", out tmpb))
        res.Set("ntp.enable", tmpb);
      if (demap(ufmap, "net.ntp.suppress_null_timestamps", out tmpb))
        res.Set("ntp.ignore_when_unsynced", tmpb);
      // Files of version 3 or later already hold log values; older files pass the interval through
      // RCMTranslator.interval_to_log first.
      if (demap(ufmap, "net.ntp.broadcast_interval", out tmp))
        res.Set("ntp.broadcast.log_interval", (v3) ? tmp : Comms.RCMTranslator.interval_to_log(tmp));
      if (demap(ufmap, "net.ntp.multicast_interval", out tmp))
        res.Set("ntp.multicast.log_interval", (v3) ? tmp : Comms.RCMTranslator.interval_to_log(tmp));
      if (demap(ufmap, "net.ntp.multicast_address", out ufstring))
        res.Set("ntp.multicast.ipv4.address", System.Net.IPAddress.Parse(ufstring));

      //ntp md5
      if (demap(ufmap, "net.ntp.use_md5", out tmpb))
        res.Set("ntp.md5_auth", tmpb);
      // Up to five keys are read into slots 1 to 5; a missing or empty key nulls its slot.
      for (int i = 0; i < 5; i++)
      {
        if (demap(ufmap, $"net.ntp.md5_key[{i}]", out ufstring) && (ufstring.Length > 0))
        {
          var bytes = new List<byte>();
          //check for byte format and populate if so
          var Hbytes = ufstring.Split(new char[] { ' ' });
          // A value counts as hex only if it has at least seven space-separated tokens and every
          // one starts with "0x"; "0x01 0x02 0x03 0x04 0x05 0x06 0x07" gives seven bytes.
          if (Hbytes.Length >= 7)
          {
            foreach (var b in Hbytes)
            {
              if (b.Substring(0, 2) != "0x")
              {
                // The first token without the prefix discards the bytes gathered so far, which
                // sends the value to the text form below.
                bytes.Clear();
                break;
              }
              bytes.Add((byte)Convert.ToUInt32(b.Substring(2), 16));
            }
          }
          //if not, do a textual interpretation
          if (bytes.Count == 0)
          {
            // Each character is cast to a byte, so a text key becomes its character codes cut to 8
            // bits.
            foreach (var c in ufstring)
              bytes.Add((byte)c);
          }
          //set it
          res.Set($"ntp.key.value.{i+1}", bytes.ToArray());
          res.Set($"ntp.key.broadcast.{i + 1}", true);
        }
        else
        {
          //eg null it if we're not talking about it
          res.Set($"ntp.key.value.{i + 1}", null);
          // Broadcast is set true for present and absent slots alike.
          res.Set($"ntp.key.broadcast.{i + 1}", true);
        }
      }
      // Slots 6 to 8 have no source key here and are always cleared.
      for (int i = 5; i < 8; i++)
      {
        res.Set($"ntp.key.value.{i + 1}", null);
        res.Set($"ntp.key.broadcast.{i + 1}", true);
      }

      //bpa
      if (demap(ufmap, "bpa.station", out tmp))
        res.Set("serial.bpa.station_id.1", tmp);
      // Written after the outputs.serial keys, so when both are present the bpa values win.
      if (demap(ufmap, "bpa.serial.baud", out ufstring))
        res.Set("serial.baud_rate.1", serial_baud_num(ufstring));
      if (demap(ufmap, "bpa.serial.parity", out ufstring))
        res.Set("serial.parity.1", serial_parity_num(ufstring));
      if (demap(ufmap, "bpa.inhibit_automatic_dst", out tmpb))
        res.Set("time.local.suppress_automatic_dst", tmpb);

      //gps-specific options
      //mobile gps
      if (demap(ufmap, "gps.mobile_gps", out tmpb))
        res.Set("gps.mobile_gps", tmpb);

      //t1e1 port routing from legacy config
      var regs = new Comms.T1E1Regs();
      // The T1E1 register object reads its own keys from the same dictionary, and its settings are
      // merged into the result last.
      regs.from_simple(ufmap);
      res.Set(regs.to_kav(), false);

      return res;
    }

    public bool Save(string fname, KAV.KavSet data)
    {
      return false;
    }
  }
}
