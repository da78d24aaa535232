/*
 * Reads and appends a comma-separated log of device initialisation records and tracks, for each
 * device group, the record with the highest serial and the product codes seen. Each line is parsed
 * by InitialisationRecord.Read, field by field through unescape, and written back by Write, which
 * quotes fields with escape. SerialFile.Open loads every line and passes each parsed record
 * through CheckInitialisationRecord, which fills the latestEntries and productCodes lookups.
 * SerialFile.Add uses the filename given to Open, so Open must run first. NextSerial and
 * LastProduct answer from those lookups, and Next works out the following serial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace ClockRecords
{
    /// <summary>
    /// One log line: the fields are public and are filled either by a caller or by Read, and
    /// set_option, reset_option and has_option treat options as a comma-joined list.
    /// </summary>
    internal class InitialisationRecord
    {
        /// <summary>
        /// RSA public key in the XML form that FromXmlString accepts, used only by set_key to
        /// encrypt the key field.
        /// </summary>
        private static string PublicKey =
@"<RSAKeyValue><Modulus>2mGxNZGVHgsF2KO8CiUTR3xjS2/pSEvkP4hl6dZHTz7TaiAGWWStqNagQPILHVhyiGRuEUQK2rPLSPtkL+ANtxTkn/MreAL6EwPaQLOYgfBwXt5Oo3q+L/fldTBl/ydL52T4OA9A4rOrjOb4LHJs83exXK/s1kb+KflZqSHXu/U1zSELqvyAl1mmwlvHtifNtKeMRa6OUnow71hGRSc0gDDu//M7O7eZM36iQoVgr48nGEG4GxMY8fCZ+OPqwfMwIzh9icUptoixeRj7IZB3FRscr2/NUOEnE0J/LNVY80zW/XFtvdqnYrbvNIBV1bYbKQL4davLAjRvViU0COijhw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Stays at construction time unless Read overwrites it with the parsed date.
        /// </summary>
        public DateTime date = DateTime.UtcNow;
        public string deviceType = "";
        public string serial = "";
        public string key = "";
        public string productCode = "";
        public string options = "";
        public string parentSerial = "";
        /// <summary>
        /// Zero means no slave index: Write leaves the field blank, and Read maps a blank or
        /// unparsable field back to zero.
        /// </summary>
        public int slaveIndex;
        /// <summary>
        /// Written by Write in every record, but Read only takes it from records whose version
        /// field is 2 or higher.
        /// </summary>
        public string versions = "";

        /// <summary>
        /// Encrypts value with the public key, reverses the ciphertext bytes and stores the Base64
        /// text in key, so a reader must decode and reverse before decrypting. A null or empty
        /// value leaves key unchanged.
        /// </summary>
        public void set_key(byte[] value)
        {
            if (value != null && value.Length > 0)
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
                {
                    rsa.FromXmlString(PublicKey);
                    // Passing false selects PKCS#1 v1.5 padding instead of OAEP.
                    byte[] encrypted = rsa.Encrypt(value, false);
                    Array.Reverse(encrypted);
                    key = Convert.ToBase64String(encrypted);
                }
            }
        }

        /// <summary>
        /// Compares case-insensitively against each comma-separated entry without trimming, so with
        /// options "GPS, PTP" the text "ptp" does not match the entry " PTP".
        /// </summary>
        public bool has_option(string option)
        {
            if (options.ToLower().Split(',').Contains(option.ToLower()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds options without any entry equal to option after lower-casing and trimming,
        /// keeping the order of the others. For example "a, B,c" with "b" becomes "a,c".
        /// </summary>
        public void reset_option(string option)
        {
            string[] existing = options.Split(',');
            IEnumerable<string> without = existing.Where(x => x.ToLower().Trim() != option.ToLower());

            StringBuilder sb = new StringBuilder();

            foreach (string s in without)
            {
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.Append(s);
            }
            options = sb.ToString();
        }

        /// <summary>
        /// Appends option after a comma unless has_option already finds it, and returns the
        /// resulting options string either way.
        /// </summary>
        public string set_option(string option)
        {
            if (!has_option(option))
            {
                StringBuilder sb = new StringBuilder(options.Length + option.Length + 1);
                sb.Append(options);
                if (options.Length > 0)
                {
                    sb.Append(",");
                }
                sb.Append(option);
                options = sb.ToString();
            }

            return options;
        }

        /// <summary>
        /// Wraps the text in double quotes only when it holds a comma, quote or backslash, and then
        /// puts a backslash before each quote and backslash. For example a,"b becomes "a,\"b".
        /// unescape reverses this.
        /// </summary>
        private static string escape(string input)
        {
            if (input.Contains(',') || input.Contains('"') || input.Contains('\\'))
            {
                StringBuilder escaped = new StringBuilder(input.Length);
                escaped.Append("\"");
                foreach (char c in input)
                {
                    if ("\"\\".Contains(c))
                    {
                        escaped.Append('\\');
                    }
                    escaped.Append(c);
                }
                escaped.Append("\"");
                return escaped.ToString();
            }
            return new string(input.ToCharArray());
        }

        /// <summary>
        /// Reads one field from the current position: double quotes toggle quoted mode and are
        /// dropped, and a backslash makes the next character literal. The field ends at end of
        /// stream or at an unquoted comma, CR or LF.
        /// </summary>
        private static string unescape(StreamReader r)
        {
            bool inside_quotes = false;
            bool inside_escape = false;

            StringBuilder b = new StringBuilder();
            while (!r.EndOfStream)
            {
                char c = (char)r.Peek();

                if (!inside_escape)
                {
                    if (c == '"')
                    {
                        inside_quotes = !inside_quotes;
                    }
                    else
                        if (c == '\\')
                        {
                            inside_escape = true;
                        }
                        else
                        {
                            // The terminator is left unread, so Read can look at it to tell
                            // whether the record continues or the line has ended.
                            if (!inside_quotes && (c == ',' || c == '\n' || c == '\r'))
                            {
                                break;
                            }
                            b.Append(c);
                        }
                }
                else
                {
                    b.Append(c);
                    inside_escape = false;
                }

                // Peek only inspects a character, so this Read consumes it once it has been
                // handled.
                r.Read();
            }
            return b.ToString();
        }

        /// <summary>
        /// Writes one line in the version 2 layout: version, serial, parent serial, slave index,
        /// date, device type, versions, product code, key, then any options.
        /// </summary>
        public void Write(StreamWriter w)
        {
            w.Write("{0},", 2);
            w.Write("{0},", escape(serial));
            w.Write("{0},", escape(parentSerial));
            w.Write("{0},", slaveIndex > 0 ? slaveIndex.ToString() : "");
            // DateTime.ToString and Read's DateTime.TryParse both use the current culture, so the
            // files round-trip only under matching culture settings.
            w.Write("{0},", escape(date.ToString()));
            w.Write("{0},", escape(deviceType));
            w.Write("{0},", escape(versions));
            w.Write("{0},", productCode != null ? escape(productCode) : "");
            w.Write("{0}", key != null ? escape(key) : "");
            // Options are written without escape, so each comma-separated option becomes its own
            // trailing field, and Read turns every field after key back into an option.
            w.Write("{0}{1}", options != null && options.Length > 0 ? "," : "", options);
            w.WriteLine();
        }

        /// <summary>
        /// Collects the fields of one line, then maps them by position. It returns null when the
        /// version is missing or below 1, when there are 7 or fewer fields, when the serial is
        /// empty, or when the date does not parse.
        /// </summary>
        public static InitialisationRecord Read(StreamReader r)
        {
            InitialisationRecord rec = new InitialisationRecord();
            StringBuilder b = new StringBuilder();
            List<string> items = new List<string>();

            while (!r.EndOfStream)
            {
                /* Remove any leading space or tabs */
                while (!r.EndOfStream && (" \t".Contains((char)r.Peek())))
                {
                    r.Read();
                }

                // Any leading spaces or tabs were skipped above, so a field never starts with them
                // unless they are inside quotes.
                items.Add(unescape(r));

                // Consumes the character that ended the field: a comma means another field follows
                // on the same line.
                char c = (char)r.Read();
                if (c == ',')
                {
                    continue;
                }
                else
                {
                    while (!r.EndOfStream)
                    {
                        if ("\n\r".Contains(c))
                        {
                            break;
                        }
                        c = (char)r.Read();
                    }
                    // Skips every further CR and LF, so CRLF endings and blank lines are used up
                    // and the next call starts on a record.
                    while (!r.EndOfStream)
                    {
                        c = (char)r.Peek();
                        if ("\r\n".Contains(c))
                        {
                            r.Read();
                            continue;
                        }
                        break;
                    }
                    break;
                }
            }

            if (items.Count > 0)
            {
                uint version = 0;

                if (uint.TryParse(items[0], out version) && version >= 1)
                {
                    /* Version 1 has 7 fields, version 2 has an added versions field */
                    if (items.Count > 7)
                    {
                        // c walks the fields after the version in file order, and it moves one
                        // extra place for version 2 and later because of the versions field.
                        int c = 1;

                        /* Serial Number : Mandatory */
                        rec.serial = items[c++];
                        if (rec.serial.Length == 0)
                        {
                            return null;
                        }

                        rec.parentSerial = items[c++];

                        /* The slave index is optional */
                        if (!int.TryParse(items[c++], out rec.slaveIndex))
                        {
                            // Resets the value, since a failed TryParse leaves it at zero anyway
                            // but this keeps the optional case explicit.
                            rec.slaveIndex = 0;
                        }

                        /* date/time : Mandatory */
                        if (!DateTime.TryParse(items[c++], out rec.date))
                        {
                            return null;
                        }

                        rec.deviceType = items[c++];

                        /* The versions for the nodes in this device are optional */
                        if (version >= 2)
                        {
                            rec.versions = items[c++];
                        }

                        /* productCode : Mandatory, even if empty */
                        rec.productCode = items[c++];

                        rec.key = items[c++];

                        // Every field after key is taken as an option, and set_option drops
                        // repeats.
                        for (int i = c; i < items.Count; i++)
                        {
                            /* Parse the options we have */
                            rec.set_option(items[i]);
                        }
                        return rec;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The list keeps every record in load and add order, and the two dictionaries below are keyed
    /// case-insensitively by device name.
    /// </summary>
    internal class SerialFile : List<InitialisationRecord>
    {
        /// <summary>
        /// Per device group, the record with the highest serial as ranked by CompareSerial. Every
        /// device type containing "TCG" shares the group "TCG".
        /// </summary>
        Dictionary<string, InitialisationRecord> latestEntries = new Dictionary<string, InitialisationRecord>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Product codes per device name, newest first, because CheckInitialisationRecord inserts
        /// each new code at the front.
        /// </summary>
        Dictionary<string, List<string>> productCodes = new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);
        string outputFilename;

        public SerialFile() { }

        /// <summary>
        /// Ranks serials by the value of their last run of digits: a non-digit resets the count to
        /// zero. For example "AB123" gives 123 and "12A34" gives 34. Null sorts before any text.
        /// </summary>
        public int CompareSerial(string a, string b)
        {
            ulong x = 0;
            ulong y = 0;

            if (a == null && b == null)
            {
                return 0;
            }

            if (a == null)
            {
                return -1;
            }

            if (b == null)
            {
                return 1;
            }

            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] >= '0' && a[i] <= '9')
                {
                    x *= 10;
                    x += (uint)(a[i] - '0');
                }
                else
                {
                    // Only the digits after the final non-digit count, so a serial ending in a
                    // letter has the value 0.
                    x = 0;
                }
            }

            for (int i = 0; i < b.Length; i++)
            {
                if (b[i] >= '0' && b[i] <= '9')
                {
                    y *= 10;
                    y += (uint)(b[i] - '0');
                }
                else
                {
                    y = 0;
                }
            }
            if (x < y)
            {
                return -1;
            }
            else
                if (x > y)
                {
                    return 1;
                }
            return 0;
        }

        /// <summary>
        /// Stores filename for later appends, then parses records until the stream ends. Lines Read
        /// rejects are skipped, and each accepted record goes through CheckInitialisationRecord
        /// before it joins the list.
        /// </summary>
        public bool Open(string filename, Stream s)
        {
            outputFilename = filename;

            using (StreamReader r = new StreamReader(s))
            {
                while (!r.EndOfStream)
                {
                    InitialisationRecord rec = InitialisationRecord.Read(r);
                    if (rec != null)
                    {
                        CheckInitialisationRecord(rec);
                        base.Add(rec);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false only when the file cannot be opened. Parsing does not fail, since bad
        /// lines are simply dropped.
        /// </summary>
        public bool Open(string filename)
        {
            FileInfo fileinfo;
            FileStream input;
            try
            {
                fileinfo = new FileInfo(filename);
                input = fileinfo.Open(FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                // The output filename is not stored on this path, because only the stream overload
                // sets it.
                return false;
            }

            bool ret = this.Open(filename, input);
            input.Close();
            return ret;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes by a caller alter the lookup. An
        /// unknown device gives a new empty list.
        /// </summary>
        public List<string> product_codes(string device)
        {
            string device_tidy = device;
            if (device_tidy.Contains("TCG02E")) { device_tidy = "TCG02E"; }
            if (device_tidy.Contains("TCG02G")) { device_tidy = "TCG02G"; }

            if (productCodes.ContainsKey(device_tidy))
            {
                return productCodes[device_tidy];
            }
            return new List<string>();
        }

        /// <summary>
        /// Sets the device type to "TNC" when it is empty. It records a non-empty product code
        /// under the trimmed device name and keeps the record in latestEntries if its serial ranks
        /// above the current one for its group.
        /// </summary>
        private void CheckInitialisationRecord(InitialisationRecord rec)
        {
            if (rec.deviceType == null || rec.deviceType.Length == 0)
            {
                /* Set a default deviceType if there wasn't one */
                rec.deviceType = "TNC";
            }

            string device_tidy = rec.deviceType;
            // These names match the keys that product_codes looks up for TCG02E and TCG02G
            // devices.
            if (device_tidy.Contains("TCG02E")) { device_tidy = "TCG02E"; }
            if (device_tidy.Contains("TCG02G")) { device_tidy = "TCG02G"; }

            if (rec.productCode != null && rec.productCode != "")
            {
                if (!productCodes.ContainsKey(device_tidy))
                {
                    productCodes.Add(device_tidy, new List<string>());
                }
                if (!productCodes[device_tidy].Contains(rec.productCode))
                {
                    // Putting the code at index 0 makes the newest distinct code come first. A
                    // code already listed keeps its old position.
                    productCodes[device_tidy].Insert(0, rec.productCode);
                }
            }

            if (rec.serial != null && rec.serial.Length != 0)
            {
                string device_mapped = device_tidy;
                if (device_tidy.Contains("TCG"))
                {
                    device_mapped = "TCG";
                }
                if (latestEntries.ContainsKey(device_mapped))
                {
                    // A strictly greater rank is needed, so with equal serials the earlier record
                    // is kept.
                    if (CompareSerial(rec.serial, latestEntries[device_mapped].serial) > 0)
                    {
                        latestEntries[device_mapped] = rec;
                    }
                }
                else
                {
                    latestEntries.Add(device_mapped, rec);
                }
            }
        }

        /// <summary>
        /// Updates the lookups and the list, then appends the record as a line to the file named in
        /// Open. It returns false if no filename was given or the file cannot be opened.
        /// </summary>
        public bool Add(InitialisationRecord r)
        {
            if (outputFilename.Length == 0)
            {
                return false;
            }

            CheckInitialisationRecord(r);

            // The record joins the list before the file is opened, so it stays in memory even when
            // the append then fails.
            base.Add(r);

            FileInfo fileinfo;
            FileStream app;
            try
            {
                fileinfo = new FileInfo(outputFilename);
                app = fileinfo.Open(FileMode.Append, FileAccess.Write);
            }
            catch (Exception)
            {
                return false;
            }

            using (StreamWriter output = new StreamWriter(app))
            {
                r.Write(output);
            }

            app.Close();

            return true;
        }

        /// <summary>
        /// Adds one to the trailing run of digits with carry, keeping the length: "A199" gives
        /// "A200". The carry stops at the first non-digit, so "X99" gives "X00" and "AB" is
        /// returned unchanged.
        /// </summary>
        public static string Next(string input)
        {
            char[] cs = input.ToArray();
            int i = cs.Length;
            int carry = 1;
            while (carry > 0 && i-- > 0)
            {
                if (cs[i] < '0' || cs[i] > '9')
                    break;

                int v = cs[i] - '0' + carry;
                if (v > 9)
                {
                    v = 0;
                }
                else
                {
                    carry = 0;
                }

                cs[i] = (char)(v + '0');
            }
            return new string(cs);
        }

        /// <summary>
        /// Returns the product code of the highest-serial record for the device's group, or "" if
        /// none is found.
        /// </summary>
        public string LastProduct(string deviceType)
        {
            InitialisationRecord entry = null;

            if (deviceType.Contains("TCG"))
            {
                deviceType = "TCG";
            }

            if (latestEntries.ContainsKey(deviceType))
            {
                entry = latestEntries[deviceType];
            }
            else
                if (!deviceType.ToLower().Contains("tcg") && latestEntries.ContainsKey("TNC"))
                {
                    // A device type with no entry of its own, and not TCG-like, falls back to the
                    // "TNC" group. That is the type CheckInitialisationRecord gives to records
                    // with no device type.
                    entry = latestEntries["TNC"];
                }

            if (entry != null)
            {
                return entry.productCode;
            }

            return "";
        }

        /// <summary>
        /// Uses the same group lookup and TNC fallback as LastProduct, then returns Next of that
        /// record's serial, or "" if no record matches.
        /// </summary>
        public string NextSerial(string deviceType)
        {
            InitialisationRecord entry = null;

            if (deviceType.Contains("TCG"))
            {
                deviceType = "TCG";
            }

            if (latestEntries.ContainsKey(deviceType))
            {
                entry = latestEntries[deviceType];
            }
            else
                if (!deviceType.ToLower().Contains("tcg") && latestEntries.ContainsKey("TNC"))
                {
                    entry = latestEntries["TNC"];
                }

            if (entry != null)
            {
                return Next(entry.serial);
            }

            return "";
        }
    }
}
