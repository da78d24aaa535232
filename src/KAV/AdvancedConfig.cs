/*
 * Converts a configuration set (KavSet) to and from an XML document rooted at ClockConfig, and to
 * and from a line-based text form with an OBJECTS header. Write turns each object name into a Key
 * of segments and sorts the keys in a SortedList. It can add proxy-set records under file_info and
 * fold named sections into single AES-encrypted, Base64 entries, then hands the list to KAVToXML,
 * which nests elements by shared key prefixes. Read walks the XML with a stack of segments and
 * calls ImportValue for each leaf, reading decrypted sections recursively into the same set. The
 * encryption key, skip flag and proxy credentials are instance state to set before Write or Read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using Ext = ExtensionMethods.ConfigExtensions;

namespace KAV
{
    class AdvancedConfig
    {
        /// <summary>
        /// Read returns NEED_KEY when it meets an encrypted section with no key and SkipEncrypted
        /// off, and BAD_KEY when a decrypted section does not read back as OK. It returns BAD_XML
        /// on an XmlException, BAD_DATA for a wrong root element or version, and ERROR when no
        /// reader can be created.
        /// </summary>
        public enum ReadResult { OK, NEED_KEY, BAD_KEY, BAD_XML, BAD_DATA, ERROR }
        /// <summary>
        /// Write returns NEED_KEY when an entry falls in an encrypted section with no key and
        /// SkipEncrypted off, and ERROR when KAVToXML cannot create its writer.
        /// </summary>
        public enum WriteResult { OK, NEED_KEY, ERROR }

        /// <summary>
        /// When true, KAVToXML adds access, type and tag attributes to each value element;
        /// ImportValue reads these back to set type and access for objects not already in the
        /// target set.
        /// </summary>
        public bool Verbose { get; set; }

        /// <summary>
        /// 16-byte AES key derived by EncryptionPassword. Null means no key, which Write and Read
        /// report as NEED_KEY unless skipEncrypted is set.
        /// </summary>
        private byte[] encryptionKey;
        private bool skipEncrypted;
        /// <summary>
        /// Object-name prefixes whose entries Write gathers into one encrypted element; each prefix
        /// is matched against the start of a key's ObjectName.
        /// </summary>
        public List<string> encryptedSections = new List<string>();

        /// <summary>
        /// Set together with the auth method and secret by SetProxyData; while this is null, Write
        /// emits no proxy sets.
        /// </summary>
        private string proxyUserName;
        private Comms.AuthenticationMethod proxyAuthMethod;
        private byte[] proxyAuthSecret;
        /// <summary>
        /// Filled by Read with the proxy sets found under file_info.proxy_sets; a recursive Read
        /// for an encrypted section keeps adding to the same instance.
        /// </summary>
        internal ProxyData proxyData;

        public AdvancedConfig()
        {
            Verbose = false;
        }

        /// <summary>
        /// Returns true only when the name, auth secret and auth method keys are all present.
        /// Otherwise it clears the user name, which turns proxy output in Write off, and returns
        /// false.
        /// </summary>
        public bool SetProxyData(KavSet data)
        {
            if (data.ContainsKey("user.own.name")) proxyUserName = data["user.own.name"].String;
            else
            {
                proxyUserName = null;
                return false;
            }

            if (data.ContainsKey("user.own.auth_secret") && data.ContainsKey("user.own.auth_method"))
            {
                proxyAuthSecret = data["user.own.auth_secret"].ByteArray;
                proxyAuthMethod = (Comms.AuthenticationMethod)data["user.own.auth_method"].Int32;
            }
            else
            {
                proxyUserName = null;
                return false;
            }

            return true;
        }



        /// <summary>
        /// Write-only. The key is the first 16 bytes of the SHA-1 hash of the UTF-8 password, and a
        /// null password clears the key. Either way skipEncrypted is turned off, so setting a
        /// password and setting SkipEncrypted undo each other.
        /// </summary>
        public string EncryptionPassword
        {
            set
            {
                skipEncrypted = false;
                if (value == null) {
                    encryptionKey = null;
                    return;
                }
                var hashAgent = SHA1.Create();
                var rawKey = System.Text.Encoding.UTF8.GetBytes(value);
                hashAgent.TransformFinalBlock(rawKey, 0, rawKey.Length);
                encryptionKey = hashAgent.Hash;
                Array.Resize(ref encryptionKey, 16); // 16 bytes (128 bits) for AES-128
            }
        }
        /// <summary>
        /// Setting this, to true or false, also clears the encryption key, so a password has to be
        /// set again afterwards.
        /// </summary>
        public bool SkipEncrypted
        {
            get { return skipEncrypted; }
            set
            {
                skipEncrypted = value;
                encryptionKey = null;
            }
        }

        /// <summary>
        /// Writes the sorted entries as nested XML under a ClockConfig root with version 1.0.
        /// prevKey is a stack of the elements still open. For each entry the code keeps the prefix
        /// it shares with the previous key, closes the rest, opens the remaining segments and
        /// writes the value as text of the innermost one. Example: after a.b.c, the entry a.b.d
        /// closes c and opens d. Returns false only when XmlWriter.Create rejects the settings.
        /// </summary>
        private bool KAVToXML(Comms.ObjectMetadata metadata, IEnumerable<KeyValuePair<Key, KavElement>> elements, XmlWriterSettings xsettings, Stream destination)
        {
            if (xsettings == null) xsettings = new XmlWriterSettings();

            XmlWriter sw;
            try { sw = XmlWriter.Create(destination, xsettings); }
            catch (ArgumentException) { return false; }

            var prevKey = new Key();
            sw.WriteStartDocument();
            sw.WriteStartElement("ClockConfig");
            sw.WriteAttributeString("version", "1.0");
            int prevDevice = 0;
            foreach (var val in elements)
            {
                int i;
                // The shared prefix counts only within the same device; when the device changes
                // the loop stops at 0 and every open segment is closed. Two segments match when
                // KeySeg.CompareTo gives 0, meaning the same index and the same name.index string.
                for (i = 0; prevDevice == val.Key.SubDeviceIndex && i < val.Key.Count && i < prevKey.Count; i++)
                    if (val.Key[i].CompareTo(prevKey[i]) != 0) break;
                while (i < prevKey.Count)
                {
                    sw.WriteEndElement();
                    prevKey.RemoveAt(prevKey.Count - 1);
                }
                
                // Device 0 means no device element. Any other value wraps its entries in a device
                // element with index SubDeviceIndex - 1, because Write stores sub-devices shifted
                // up by one. ImportValue reads this index back as the sub-device number.
                if (prevDevice != val.Key.SubDeviceIndex)
                {
                    if (prevDevice != 0) sw.WriteEndElement();

                    sw.WriteStartElement("device");
                    sw.WriteAttributeString("index", (val.Key.SubDeviceIndex - 1).ToString());
                    sw.WriteAttributeString("id", Comms.ObjectName.subDeviceID(val.Key.SubDeviceIndex - 1));
                    prevDevice = val.Key.SubDeviceIndex;
                }

                // Each new segment becomes an element carrying its attributes (index, encrypted,
                // proxy_set and so on), and a copy goes on the stack so later entries can compare
                // against it.
                for (int p = prevKey.Count; p < val.Key.Count; p++)
                {
                    sw.WriteStartElement(val.Key[p].name);
                    if (val.Key[p].attributes != null) foreach (var a in val.Key[p].attributes)
                        {
                            sw.WriteAttributeString(a.Key, a.Value);
                        }
                    prevKey.Add(new KeySeg(val.Key[p].name, val.Key[p].attributes));
                }
                // These attributes are written right after the innermost start element, so they
                // land on the value's own element.
                if (Verbose)
                {
                    sw.WriteAttributeString("access", val.Value.Access.ToString());
                    sw.WriteAttributeString("type", val.Value.BaseType.ToString());
                    sw.WriteAttributeString("tag", val.Value.Tag.ToString());
                }
                sw.WriteString(val.Value.String);
            }
            // Closes the last entry's segments, then the device element if one is open, then
            // ClockConfig.
            for (int p = 0; p < prevKey.Count; p++) sw.WriteEndElement();
            if (prevDevice != 0) sw.WriteEndElement();
            sw.WriteEndElement();
            sw.Flush();

            return true;
        }
        /// <summary>
        /// Orders the changed objects with metadata.SortKAVSet and lets ProxyCalc split them into
        /// proxy sets, filling entries with each set's object count and auth bytes. proxyList maps
        /// each object name to its (set, position) pair. The result holds, per set, the count, the
        /// auth bytes and the SHA-1 of the proxy ProxyCalc built. It is null when the proxy and
        /// entry counts differ or when the objects outrun the counts.
        /// </summary>
        public List<Tuple<int, byte[], byte[]>> SortAndGenerateHashes(Comms.ObjectMetadata metadata, KavSet changed, out Dictionary<string, Tuple<int, int>> proxyList)
        {
            var entries = new List<Tuple<int, byte[]>>();
            entries.Clear();

            var sets = metadata.SortKAVSet(changed, true);
            
            // These two objects are never placed in a proxy set.
            string[] noProxy = { "system.product_code", "system.serial_number" };
            sets.RemoveAll(x => noProxy.Contains(x.Key));

            var proxies = Comms.ClockConnectionTNC.ProxyCalc(proxyUserName, sets, entries, proxyAuthMethod, proxyAuthSecret);
            proxyList = null;
            
            int setIdx = 0;
            int objIdx = 0;

            // Each entry needs a matching proxy, since the hash loop below indexes both lists
            // together.
            if (proxies.Count != entries.Count)
            {
                return null;
            }

            proxyList = new Dictionary<string, Tuple<int, int>>();
            // Objects are dealt out in order: a set takes as many objects as its count, then the
            // next set starts at position 0. With counts 3 and 2, five objects map to (0,0),
            // (0,1), (0,2), (1,0), (1,1); a sixth makes setIdx reach 2 and returns null.
            foreach (var set in sets)
            {
                if (objIdx >= entries[setIdx].Item1)
                {
                    setIdx++;
                    if (setIdx >= entries.Count) return null;
                    objIdx = 0;
                }
                proxyList.Add(set.Key, new Tuple<int, int>(setIdx, objIdx));

                objIdx++;
            }

            var proxy_out = new List<Tuple<int, byte[], byte[]>>();
            for (int i = 0; i < entries.Count; i++)
            {
                var hashAgent = SHA1.Create();
                hashAgent.TransformFinalBlock(proxies[i], 0, proxies[i].Length);
                proxy_out.Add(new Tuple<int, byte[], byte[]>(entries[i].Item1, entries[i].Item2, hashAgent.Hash));
            }

            return proxy_out;
        }
        /// <summary>
        /// One path segment of a Key: its element name and optional XML attributes. Read uses count
        /// to note that the element has received a child or text.
        /// </summary>
        private class KeySeg : IComparable<KeySeg>
        {
            public int count;
            public string name;
            public Dictionary<string, string> attributes;

            public KeySeg(string name, Dictionary<string, string> attributes)
            {
                this.count = 0;
                this.name = name;
                this.attributes = attributes;
            }
            /// <summary>
            /// Uses Dictionary.Add, so setting the same attribute twice on one segment throws
            /// ArgumentException.
            /// </summary>
            public bool SetAttribute(string attr, string value)
            {
                if (attributes == null) attributes = new Dictionary<string, string>();
                attributes.Add(attr, value);
                return true;
            }
            public bool HasAttribute(string attr)
            {
                return (attributes == null) ? false : attributes.ContainsKey(attr);
            }
            public override string ToString()
            {
                return name;
            }
            /// <summary>
            /// Numeric position of the segment: the index attribute when it parses as an int, else
            /// the name itself when it is numeric, else -1.
            /// </summary>
            public int Index
            {
                get
                {
                    int i;
                    if (HasAttribute("index") && int.TryParse(attributes["index"], out i))
                        return i;

                    if (int.TryParse(name, out i))
                        return i;

                    return -1;
                }
            }
            public string ComparableName
            {
                get
                {
                    if (HasAttribute("index")) return String.Format("{0}.{1}", name, attributes["index"]);
                    else return name;
                }
            }
            /// <summary>
            /// Orders by Index first, so numbered items sort numerically: index 2 comes before
            /// index 10 (2 - 10 &lt; 0), although "10" sorts first as text. Equal indexes fall back
            /// to comparing the name.index strings.
            /// </summary>
            public int CompareTo(KeySeg b)
            {
                var ai = this.Index;
                var bi = b.Index;
                return (ai != bi) ? (ai - bi) : (this.ComparableName.CompareTo(b.ComparableName));
            }
        }
        /// <summary>
        /// An object name split into segments, plus a sub-device number. Its ordering is the one
        /// the SortedList in Write uses, and its segments map one to one onto nested XML elements.
        /// </summary>
        private class Key : List<KeySeg>, IComparable<Key>
        {
            public int SubDeviceIndex { get; set; }
            public Key()
            {
                headOrder.Add("system", 0);
                headOrder.Add("file_info", 1);
            }
            /// <summary>
            /// Builds segments from the name's WithIndex form. A segment that starts with a digit
            /// but also holds other characters, such as 25xxx, becomes xsetting_25xxx, since an XML
            /// element name cannot begin with a digit; ImportValue strips the prefix again.
            /// All-digit segments are kept as they are.
            /// </summary>
            public Key(string inp): this()
            {
                var kn = new Comms.ObjectName(inp);
                this.SubDeviceIndex = kn.SubDeviceIndex;
                var kb = kn.WithIndex;
                foreach (var k in kb.Split('.'))
                {
                    if (k.First() >= '0' && k.First() <= '9')
                    {
                        if (k.Count(x => (x < '0' || x > '9')) > 0) // Check for things like 25xxx
                        {
                            this.Add(new KeySeg(String.Format("xsetting_{0}", k), null));
                            continue;
                        }
                    }
                    this.Add(new KeySeg(k, null));
                }
            }

            /// <summary>
            /// Head names that sort before all others: system first, then file_info, then every
            /// other name as 0xFFFF.
            /// </summary>
            Dictionary<string, int> headOrder = new Dictionary<string, int>();
            public Dictionary<string, string> Attributes
            {
                // Reads and replaces the attributes of the last segment.
                get { return this.Last().attributes; }
                set { this.Last().attributes = value; }
            }

            /// <summary>
            /// Compares PreIndex first, then segment by segment with KeySeg.CompareTo; a key that
            /// is a prefix of the other sorts first. SortedList treats keys that are equal under
            /// this order as duplicates.
            /// </summary>
            public int CompareTo(Key key)
            {
                int ai = PreIndex, bi = key.PreIndex;
                if (ai != bi) return (ai - bi);

                int max = Math.Max(key.Count, this.Count);
                for (int i = 0; i < max; ++i)
                {
                    if (i >= this.Count) return -1;
                    if (i >= key.Count) return 1;
                    if ((ai = this[i].CompareTo(key[i])) != 0) return ai;
                }
                return 0;
            }

            /// <summary>
            /// Puts SubDeviceIndex in the upper bits and the head order of the first segment in the
            /// lower 16. Example: a system key on device 0 gives 0, an ntp key on device 0 gives
            /// 0xFFFF, and a system key on device 1 gives 0x10000, so all device 0 entries come
            /// before any device 1 entry.
            /// </summary>
            private int PreIndex
            {
                get
                {
                    int i = 0;
                    if (!headOrder.TryGetValue(this[i].name, out i)) i = 0xFFFF;
                    return (i | (this.SubDeviceIndex << 16));
                }
            }

            /// <summary>
            /// Segment names joined by dots, without attributes or sub-device.
            /// </summary>
            public string ObjectName
            {
                get
                {
                    return string.Join(".", this.Select(x => x.name));
                }
            }
            public override string ToString()
            {
                // Full form from ObjectName. Write compares its length with that of ObjectName
                // when it cuts section prefixes.
                return new Comms.ObjectName(this.ObjectName, SubDeviceIndex).Full;
            }
        }

        /// <summary>
        /// Serializes one section's entries into an in-memory XML document with default writer
        /// settings and encrypts it. It returns a single entry keyed by the section name, with the
        /// trailing dot trimmed and marked encrypted="true", whose value is the Base64 ciphertext.
        /// Read decrypts this text and reads it as a nested ClockConfig document.
        /// </summary>
        private KeyValuePair<Key, KavElement> EncryptSection(Comms.ObjectMetadata metadata, string encryptBaseKey, List<KeyValuePair<Key, KavElement>> encryptValues)
        {
            var ms = new MemoryStream();
            KAVToXML(metadata, encryptValues, null, ms);

            var key = new Key(encryptBaseKey.TrimEnd('.'));
            key.Last().SetAttribute("encrypted", "true");

            // GetBuffer can be longer than the data written, so ms.Length limits what Encrypt
            // uses.
            var buf = ms.GetBuffer();
            buf = Encrypt(buf, ms.Length, encryptionKey);

            // Base64 length is 4 characters per 3 bytes, rounded up to a multiple of 4. For 20
            // bytes, 4 * 20 / 3 = 26.67 truncates to 26, and 26 % 4 = 2 adds 2, giving 28.
            long encLen = (long)(4.0 * (double)buf.Length / 3.0);
            if (encLen % 4 != 0) encLen += 4 - (encLen % 4);
            char[] cb = new char[encLen];
            Convert.ToBase64CharArray(buf, 0, buf.Length, cb, 0);

            return new KeyValuePair<Key, KavElement>(key, new KavElement(null, new string(cb)));
        }

        /// <summary>
        /// Builds the sorted entry list, then writes it. First come the proxy records, when
        /// metadata and a proxy user are present. Then every settings and general entry is added,
        /// with sub-device and array indexes turned into attributes. Encrypted sections are then
        /// folded into single entries, and KAVToXML writes the result indented.
        /// </summary>
        public WriteResult Write(Comms.ObjectMetadata metadata, KavSet general, KavSet settings, Stream destination)
        {
            var final = new SortedList<Key, KavElement>();
            Dictionary<string, Tuple<int, int>> proxy = null;
            List<Tuple<int, byte[], byte[]>> proxy_options = null;
            /*
             *  The File Export operation needs to have a null metadata object, so we don't
             *  include proxy information in it.
             */
            if (metadata != null && proxyUserName != null)
            {
                proxy_options = SortAndGenerateHashes(metadata, settings, out proxy);
                if (proxy_options == null) proxy = null;
                else
                {
                    // Proxy sets are numbered from 1 in the index attribute of the proxy_set
                    // segment, which keeps the four entries of each set distinct in the sorted
                    // list.
                    int pn = 1;
                    foreach (var p in proxy_options)
                    {
                        var proxy_key = new Key("file_info.proxy_sets.proxy_set.auth");
                        proxy_key[2].SetAttribute("index", pn.ToString());
                        final.Add(proxy_key, new KavElement(null, p.Item2));
                        proxy_key = new Key("file_info.proxy_sets.proxy_set.check");
                        proxy_key[2].SetAttribute("index", pn.ToString());
                        final.Add(proxy_key, new KavElement(null, p.Item3));
                        proxy_key = new Key("file_info.proxy_sets.proxy_set.count");
                        proxy_key[2].SetAttribute("index", pn.ToString());
                        final.Add(proxy_key, new KavElement(null, p.Item1));
                        proxy_key = new Key("file_info.proxy_sets.proxy_set.user");
                        proxy_key[2].SetAttribute("index", pn.ToString());
                        final.Add(proxy_key, new KavElement(null, proxyUserName));
                        pn++;
                    }
                }
            }
            // Names under a device prefix that have a nonzero SubDeviceIndex; only entries whose
            // WithIndex name is in this set keep a device number.
            var subdevs = new HashSet<string>();
            foreach (var val in settings.Where(x => x.Key.StartsWith("device"))) {
                var n = new Comms.ObjectName(val.Key);
                if (n.SubDeviceIndex > 0)
                    subdevs.Add(n.WithIndex);
            }
            foreach (var val in settings.Concat(general))
            {
                Tuple<int, int> p = null;
                if (proxy != null) proxy.TryGetValue(val.Key, out p);
                var n = new Comms.ObjectName(val.Key);
                Key k = new Key(val.Key);
                // Other entries go to device 0 and are written without a device element. Matching
                // entries are moved up by one so that 0 stays free, and KAVToXML subtracts the one
                // again.
                if (!subdevs.Contains(n.WithIndex))
                {
                    k.SubDeviceIndex = 0;
                }
                else if (subdevs.Count > 0) k.SubDeviceIndex += 1;

                // For array objects, the trailing index segment becomes an index attribute on a
                // named segment, and a group segment is inserted before that segment. The first
                // matching ArraySpec wins, so more specific prefixes must come before shorter ones
                // in the table.
                if (n.ArrayIndex != 0)
                {
                    bool resolved = false;
                    foreach (var a in arrays)
                        if (a.indexPos <= k.Count && a.baseK.Length < n.NameOnly.Length &&
                            a.baseK.Equals(n.NameOnly.Substring(0, a.baseK.Length), StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Example: with ntp.key. (indexPos 2) and segments ntp, key, x, 3, key
                            // gets index=3, keys is inserted at position 1, and the trailing 3 is
                            // removed, giving ntp, keys, key[index=3], x.
                            k[a.indexPos - 1].SetAttribute("index", k.Last().name);
                            k.Insert(a.indexPos - 1, new KeySeg(a.groupName, null));
                            k.RemoveAt(k.Count - 1);
                            resolved = true;
                            break;
                        }
                    if (!resolved)
                    {
                        // With no matching spec, the second-to-last segment takes the index and a
                        // group named after it plus s is inserted before it: a, b, 7 becomes a,
                        // bs, b[index=7].
                        k[k.Count - 2].SetAttribute("index", k.Last().name);
                        k.Insert(k.Count - 2, new KeySeg(String.Format("{0}s", k[k.Count - 2].name), null));
                        k.RemoveAt(k.Count - 1);
                    }
                }

                // Marks members of a proxy set with the set number and position from
                // SortAndGenerateHashes; ImportValue uses these to rebuild ProxyData.
                if (p != null)
                {
                    k.Last().SetAttribute("proxy_set", p.Item1.ToString());
                    k.Last().SetAttribute("proxy_order", p.Item2.ToString());
                }

                try
                {
                    // SortedList.Add throws on a key that compares equal to one already present,
                    // and the entry is then dropped, so a settings entry wins over a general entry
                    // with the same key.
                    final.Add(k, val.Value);
                }
                catch (ArgumentException)
                {
                    /*
                     *  This happens when the current object key matches an already existing key
                     *  which is possible due to marking keys as encrypted.
                     */
                }
            }

            string curEncrypt = null;
            List<KeyValuePair<Key, KavElement>> encryptValues = null;

            // Iterates over a copy because the loop removes entries from final and adds new ones;
            // encrypted entries added here are not visited again. Keys are sorted, so each
            // section's entries are contiguous.
            foreach (var fEntry in final.ToList())
            {
                if (curEncrypt != null)
                {
                    // The collected section ends at the first entry whose full name no longer
                    // starts with curEncrypt. The section is then encrypted, and this entry is
                    // checked on its own.
                    if (fEntry.Key.ToString().Length < curEncrypt.Length ||
                        (curEncrypt.CompareTo(fEntry.Key.ToString().Substring(0, curEncrypt.Length))) != 0)
                    {
                        var encr = EncryptSection(metadata, curEncrypt, encryptValues);
                        final.Add(encr.Key, encr.Value);
                        
                        curEncrypt = null;
                        encryptValues = null;
                    }
                    else
                    {
                        encryptValues.Add(new KeyValuePair<Key, KavElement>(fEntry.Key, fEntry.Value));
                        final.Remove(fEntry.Key);
                        continue;
                    }
                }

                foreach (var encr in encryptedSections)
                {
                    if (fEntry.Key.ObjectName.Length >= encr.Length &&
                        (encr.CompareTo(fEntry.Key.ObjectName.Substring(0, encr.Length))) == 0)
                    {
                        if (encryptionKey != null)
                        {
                            // The section prefix in full-name form: the Substring keeps the first
                            // encr.Length characters plus as many characters as ToString adds to
                            // ObjectName.
                            curEncrypt = fEntry.Key.ToString().Substring(0, encr.Length + (fEntry.Key.ToString().Length - fEntry.Key.ObjectName.Length));
                            encryptValues = new List<KeyValuePair<Key, KavElement>>();
                            encryptValues.Add(new KeyValuePair<Key, KavElement>(fEntry.Key, fEntry.Value));
                            final.Remove(fEntry.Key);
                        }
                        else
                        {
                            // SkipEncrypted set means the key is null, since its setter clears the
                            // key and setting a password clears the flag; matching entries then
                            // stay in final and are written as they are.
                            if (!skipEncrypted)
                            {
                                return WriteResult.NEED_KEY;
                            }
                        }
                    }
                }
            }
            // Encrypts the section still open when the last entry belonged to it.
            if (encryptValues != null && encryptValues.Count > 0) {
                var encr = EncryptSection(metadata, curEncrypt, encryptValues);
                final.Add(encr.Key, encr.Value);
            }

            var xws = new XmlWriterSettings();
            xws.Indent = true;
            if (!KAVToXML(metadata, final, xws, destination)) return WriteResult.ERROR;
            return WriteResult.OK;
        }

        /// <summary>
        /// Proxy sets rebuilt by Read: each set holds its auth bytes, SHA-1 check, user, object
        /// count and object names by position.
        /// </summary>
        internal class ProxyData
        {
            public class ProxySet
            {
                public byte[] auth;
                public byte[] check;
                public string user;
                public int count;

                /// <summary>
                /// Pads the list with nulls as needed, so objects can arrive in any order; a
                /// position left null makes pack fail.
                /// </summary>
                public void addObject(string name, int idx)
                {
                    while (idx >= objects.Count) objects.Add(null);
                    objects[idx] = name;
                }
                public List<string> objects = new List<string>();
            }
            /// <summary>
            /// Zero-based; creates the set on first use and pads any missing ones with null.
            /// </summary>
            public ProxySet getSet(int idx)
            {
                while (idx >= sets.Count) sets.Add(null);
                if (sets[idx] == null) sets[idx] = new ProxySet();
                return sets[idx];
            }
            public List<ProxySet> sets = new List<ProxySet>();

            public bool Valid { get { return (sets.Count > 0); } }
            /// <summary>
            /// Recomputes each set's proxy with ProxyCalc from the set's user, its auth bytes and
            /// the current values of its objects in stored order. Returns null when a set is
            /// missing, its count differs from its object list, an object is absent from settings,
            /// or ProxyCalc does not return exactly one proxy. With verify, it also returns null
            /// when the proxy's SHA-1 differs from the stored check. With no sets, final stays
            /// null.
            /// </summary>
            public List<byte[]> pack(KavSet settings, bool verify)
            {
                List<byte[]> final = null;
                foreach (var set in sets)
                {
                    if (set == null) return null;
                    if (set.count != set.objects.Count) return null;

                    var sets = new List<KeyValuePair<string, KavElement>>();
                    var entries = new List<Tuple<int, byte[]>>();
                    entries.Add(new Tuple<int, byte[]>(set.count, set.auth));


                    foreach (var obj in set.objects)
                    {
                        if (obj == null || !settings.ContainsKey(obj)) return null;

                        sets.Add(new KeyValuePair<string, KavElement>(null, settings[obj]));
                    }

                    var proxies = Comms.ClockConnectionTNC.ProxyCalc(set.user, sets, entries, Comms.AuthenticationMethod.AUTH_NONE, null);

                    if (proxies == null || proxies.Count != 1) return null;

                    if (verify)
                    {
                        var hashAgent = SHA1.Create();
                        hashAgent.TransformFinalBlock(proxies.First(), 0, proxies.First().Length);
                        // This is the same hash that SortAndGenerateHashes produced and Write
                        // stored as check.
                        if (!Ext.Compare(set.check, hashAgent.Hash, 0)) return null;
                    }

                    if (final == null) final = new List<byte[]>();
                    final.Add(proxies.First());
                }
                return final;
            }

            /// <summary>
            /// True only when every set packs and matches its check; false when there are no sets.
            /// </summary>
            public bool verify(KavSet settings)
            {
                return (this.pack(settings, true) != null);
            }
        }

        /// <summary>
        /// Turns one leaf of Read's element stack into a setting. The key may start with a device
        /// segment and may contain group segments added by Write; both are undone to recover the
        /// object name. file_info entries only feed proxy data. Type and access come from, in
        /// order: an existing setting, type and access attributes, metadata, or else an untyped
        /// read-only value.
        /// </summary>
        private void ImportValue(Comms.ObjectMetadata metadata, ProxyData proxy, KavSet settings, Key key, string value)
        {
            int subdevice, idx = -1, count = 0, skip = 0;
            // Segment names with the 9-character xsetting_ prefix removed, which reverses the Key
            // constructor.
            var names = new List<string>(key.ToString().Split('.').Select(x => {
                return x.StartsWith("xsetting_") ? x.Substring(9) : x;
            }));

            subdevice = 0;
            // The device element's index is the sub-device number itself, since KAVToXML wrote
            // SubDeviceIndex - 1 after Write had added one. The segment is then skipped when the
            // name is built.
            if (key.First().name == "device" && key.First().HasAttribute("index"))
            {
                if (int.TryParse(key.First().attributes["index"], out subdevice))
                {
                    skip = 1;
                }
            }
            
            if (key.First().name == "file_info")
            {
                // For file_info.proxy_sets.proxy_set[index=n].field, the field is stored in set n
                // - 1, which is zero-based like the proxy_set attributes. Auth and check are
                // parsed as hex strings. Any other file_info entry is ignored.
                if (key.Count > 3 && key[1].name == "proxy_sets" && key[2].HasAttribute("index") &&
                    proxy != null && int.TryParse(key[2].attributes["index"], out count) && count >= 0)
                {
                    count -= 1;
                    var set = proxy.getSet(count);
                    switch (key.Last().name)
                    {
                        case "auth":
                            set.auth = Comms.Helpers.ParseHexString(value);
                            break;
                        case "check":
                            set.check = Comms.Helpers.ParseHexString(value);
                            break;
                        case "count":
                            int.TryParse(value, out set.count);
                            break;
                        case "user":
                            set.user = value;
                            break;
                    }
                }
                return;
            }

            // Undoes Write's array mapping. The first segment with a numeric index attribute is
            // the item; the segment before it is the inserted group, which is removed, and the
            // index goes to the end. So a, bs, b[index=7] gives a, b, 7, and ntp, keys,
            // key[index=3], x gives ntp, key, x, 3.
            for (int i = skip; i < key.Count; i++)
            {
                if (key[i].attributes != null && key[i].HasAttribute("index") &&
                    int.TryParse(key[i].attributes["index"], out count))
                {
                    idx = i;
                    break;
                }
            }
            if (idx != -1)
            {
                names.RemoveAt(idx - 1);
                names.Add(count.ToString());
            }
            names.RemoveRange(0, skip);


            // Converts the joined string to an ObjectName, then applies the sub-device from the
            // device element, or 0 when there is none.
            Comms.ObjectName k = string.Join(".", names);
            k.SubDeviceIndex = subdevice;

            // Records this object at its position in its proxy set; the set number is the
            // zero-based proxy_set attribute.
            if (proxy != null &&
                key.Last().HasAttribute("proxy_set") && key.Last().HasAttribute("proxy_order") &&
                int.TryParse(key.Last().attributes["proxy_set"], out idx) &&
                int.TryParse(key.Last().attributes["proxy_order"], out count))
            {
                var set = proxy.getSet(idx);
                set.addObject(k.Full, count);
            }
            
            // An object already in settings keeps its type, and only its value is replaced;
            // attributes and metadata are not consulted.
            if (settings.ContainsKey(k.Full))
            {
                settings.Set(k.Full, value, settings[k.Full].BaseType);
                return;
            }

            KavElement.Base type;
            // The tag defaults to 0 when it is missing or not a uint. Without a valid access
            // attribute, the value is set with its type but no access call is made.
            if (key.Last().HasAttribute("type") &&
                Enum.TryParse<KavElement.Base>(key.Last().attributes["type"], out type))
            {
                uint tagVal = 0;
                settings.Set(k.Full, value, type);
                if (key.Last().HasAttribute("tag") &&
                    !uint.TryParse(key.Last().attributes["tag"], out tagVal)) tagVal = 0;

                KavElement.AccessType access;
                if (key.Last().HasAttribute("access") &&
                    Enum.TryParse<KavElement.AccessType>(key.Last().attributes["access"], out access))
                {
                    settings.SetAccess(k.Full, access, tagVal);
                    return;
                }
            }
            else
            {
                Comms.ObjectInfo o;
                // Metadata supplies the type, the access for this sub-device and the ordering used
                // as tag.
                if (metadata != null && metadata.TryGetValue(k, out o)) {
                    settings.Set(k.Full, value, o.BaseType);
                    settings.SetAccess(k.Full, o.GetAccess(k.SubDeviceIndex), o.Ordering);
                    return;
                }

                settings.Set(k.Full, value);
                settings.SetAccess(k.Full, KavElement.AccessType.ReadOnly);
            }
        }

        /// <summary>
        /// Reads a ClockConfig document into settings. The state stack of KeySeg mirrors the open
        /// elements below the root. Each element's count tells whether it got a child or text, so
        /// leaves with no content still import an empty value. Encrypted text is decrypted and read
        /// with recursive = true, which keeps proxyData so that proxy sets from all levels collect
        /// in one object.
        /// </summary>
        public ReadResult Read(Comms.ObjectMetadata metadata, KavSet settings, Stream input, bool recursive = false)
        {
            XmlReader sr;
            try { sr = XmlReader.Create(input); }
            catch (ArgumentException) { return ReadResult.ERROR; }
            Dictionary<string, string> attr = null;
            Key state = new Key();
            if (!recursive || proxyData == null) proxyData = new ProxyData();
            uint version = 0;
            try
            {
                while (sr.Read())
                {
                    switch (sr.NodeType)
                    {
                        case XmlNodeType.Element:
                            attr = null;
                            if (sr.HasAttributes)
                            {
                                attr = new Dictionary<string, string>();
                                while (sr.MoveToNextAttribute()) attr.Add(sr.Name, sr.Value);
                                sr.MoveToElement();
                            }
                            if (sr.Depth == 0)
                            {
                                if (sr.Name != "ClockConfig" || attr == null || !attr.ContainsKey("version"))
                                    return ReadResult.BAD_DATA;
                                try
                                {
                                    // The version is packed one byte per dot-separated part, then
                                    // left-aligned to four bytes. 1.0 gives 0x0100, shifted by 8 *
                                    // (3 - 1) = 16 to 0x01000000, which passes; 0.9 gives
                                    // 0x00090000 and is rejected. A part that is not a number from
                                    // 0 to 255 makes Convert.ToByte throw, which gives BAD_DATA.
                                    var vs = attr["version"].Split('.');
                                    foreach (var v in vs.Select(x => Convert.ToByte(x)))
                                    {
                                        version <<= 8;
                                        version |= v;
                                    }
                                }
                                catch
                                {
                                    return ReadResult.BAD_DATA;
                                }

                                version <<= (8 * (3 - attr["version"].Count(x => x == '.')));
                                // This break leaves only the switch, and the root element is never
                                // pushed on the state stack.
                                if (version >= 0x01000000) break;
                                return ReadResult.BAD_DATA;
                            }
                            // Tells the parent it has a child, so its end element does not import
                            // an empty value for it.
                            if (state.Count > 0) state.Last().count += 1;
                            state.Add(new KeySeg(sr.Name, attr));
                            // XmlReader gives no EndElement for an empty element such as <x/>, so
                            // it is imported as "" and popped here.
                            if (sr.IsEmptyElement)
                            {
                                ImportValue(metadata, proxyData, settings, state, "");
                                state.RemoveAt(state.Count - 1);
                            }
                            break;
                        case XmlNodeType.Text:
                            // attr still holds the attributes of the element just opened, which is
                            // how text inside an encrypted element is detected.
                            if (attr != null && attr.ContainsKey("encrypted"))
                            {
                                if (encryptionKey != null)
                                {
                                    // Any result other than OK from the nested read of the
                                    // decrypted bytes is reported as BAD_KEY; one case is a wrong
                                    // key giving bytes that are not a ClockConfig document.
                                    byte[] rawdata = Convert.FromBase64CharArray(sr.Value.ToArray(), 0, sr.Value.Length);
                                    rawdata = Decrypt(rawdata, rawdata.Length, encryptionKey);

                                    MemoryStream rawstream = new MemoryStream(rawdata);
                                    if(Read(metadata, settings, rawstream, true) != ReadResult.OK)
                                        return ReadResult.BAD_KEY;
                                }
                                else if (!skipEncrypted)
                                    return ReadResult.NEED_KEY;
                            }
                            else
                                ImportValue(metadata, proxyData, settings, state, sr.Value.Trim());
                            // Marks the element as having content, so its end element does not
                            // import it again.
                            state.Last().count += 1;
                            break;
                        case XmlNodeType.EndElement:
                            if (state.Count > 0)
                            {
                                // An element closed with no child and no text, such as <x></x>,
                                // imports an empty value.
                                if (state.Last().count == 0) ImportValue(metadata, proxyData, settings, state, "");
                                state.RemoveAt(state.Count - 1);
                            }
                            break;
                        case XmlNodeType.Attribute:
                            break;
                    }
                }
            }
            catch (System.Xml.XmlException)
            {
                return ReadResult.BAD_XML;
            }
            return ReadResult.OK;
        }

        /// <summary>
        /// Uses AES-128 in CFB mode with 128-bit feedback and no padding. The last 16 bytes of
        /// input are the IV and the rest is the payload. The IV bytes that follow the payload in
        /// the stream fill out a partial last block, and the extra output is cut off; this works
        /// because a CFB output byte depends only on ciphertext up to its own position. Example: 36
        /// bytes in gives a 20-byte payload, 32 bytes read and 20 bytes out.
        /// </summary>
        public static byte[] Decrypt(byte[] input, int length, byte[] key)
        {
            var aesAlg = new RijndaelManaged();

            aesAlg.Mode = CipherMode.CFB;
            aesAlg.Padding = PaddingMode.None;
            aesAlg.BlockSize = 128;
            aesAlg.KeySize = 128;
            aesAlg.FeedbackSize = 128;
            aesAlg.Key = key;

            byte[] iv = new byte[aesAlg.BlockSize / 8];
            System.Array.Copy(input, length - iv.Length, iv, 0, iv.Length);
            aesAlg.IV = iv;

            int payloadLength = length - iv.Length;

            var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
            int inputBlocks = (payloadLength + (decryptor.InputBlockSize - 1)) / decryptor.InputBlockSize;
            int outputLength = inputBlocks * decryptor.OutputBlockSize;
            byte[] outBuffer = new byte[outputLength];
            using (MemoryStream decdata = new MemoryStream(input))
            using (var cs = new CryptoStream(decdata, decryptor, CryptoStreamMode.Read))
            {
                cs.Read(outBuffer, 0, inputBlocks * decryptor.InputBlockSize);
                Array.Resize(ref outBuffer, payloadLength);
            }
            return outBuffer;
        }

        /// <summary>
        /// Encrypts with a fresh random IV and the same CFB settings as Decrypt. Input goes in as
        /// 16-byte blocks, with a partial last block filled with 0xFF. The ciphertext is then cut
        /// back to the input length and the IV appended. Example: 20 bytes give 2 blocks (32 bytes
        /// of ciphertext), cut to 20, plus the 16-byte IV for 36 bytes.
        /// </summary>
        public static byte[] Encrypt(byte[] input, long length, byte[] key)
        {
            var aesAlg = new RijndaelManaged();

            aesAlg.Mode = CipherMode.CFB;
            aesAlg.Padding = PaddingMode.None;
            aesAlg.BlockSize = 128;
            aesAlg.KeySize = 128;
            aesAlg.FeedbackSize = 128;
            aesAlg.Key = key;
            aesAlg.GenerateIV();

            var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
            
            // Ceiling division: 20 bytes with 16-byte blocks gives (20 + 15) / 16 = 2.
            int inputBlocks = (int)((length + (encryptor.InputBlockSize - 1)) / encryptor.InputBlockSize);

            byte[] outBuffer = null;
            using (MemoryStream mss = new MemoryStream())
            using (var cs = new CryptoStream(mss, encryptor, CryptoStreamMode.Write))
            {
                for (int i = 0; i < inputBlocks; ++i)
                {
                    if (length >= ((i + 1) * encryptor.InputBlockSize))
                        cs.Write(input, i * encryptor.InputBlockSize, encryptor.InputBlockSize);
                    else
                    {
                        byte[] endbuf = new byte[encryptor.InputBlockSize];
                        for (int j = 0; j < encryptor.InputBlockSize; j++)
                            endbuf[j] = 255;

                        Array.Copy(input, i * encryptor.InputBlockSize, endbuf, 0, length - (i * encryptor.InputBlockSize));
                        cs.Write(endbuf, 0, encryptor.InputBlockSize);
                    }
                    
                }
                outBuffer = mss.ToArray();
            }

            Array.Resize(ref outBuffer, (int)length + aesAlg.IV.Length);
            Array.Copy(aesAlg.IV, 0, outBuffer, length, aesAlg.IV.Length);

            return outBuffer;
        }
        /// <summary>
        /// Array prefixes for Write, checked in order with the first match used. baseK is a
        /// case-insensitive prefix of the name-only form, indexPos is the 1-based segment that
        /// receives the index attribute, and groupName is the segment inserted before it.
        /// </summary>
        private static ArraySpec[] arrays = new ArraySpec[] {
            new ArraySpec("ntp.key.", 2, "keys"),
            new ArraySpec("ptp.port.", 2, "ports"),
            new ArraySpec("ptp.telecom.master.", 3, "masters"),
            new ArraySpec("subscription.", 1, "subscriptions"),
            new ArraySpec("ptp.port.", 2, "ports"),
            new ArraySpec("output.plugin.type.", 3, "types"),
            new ArraySpec("output.irig.", 2, "irig_outputs"),
            new ArraySpec("output.dcf77.", 2, "dcf77_outputs"),
            new ArraySpec("output.", 1, "outputs"),
            new ArraySpec("serial.", 1, "serial_ports"),
            new ArraySpec("user.admin.", 2, "password_changes"),
            new ArraySpec("user.", 1, "users"),
            new ArraySpec("group.access.", 2, "group_access"),
            new ArraySpec("group.", 1, "groups"),
            new ArraySpec("satellite.", 1, "satellites"),
            new ArraySpec("telecoms.", 1, "telecomss"),
        };
        private struct ArraySpec
        {
            public ArraySpec(string baseK, int indexPos, string groupName)
            {
                this.baseK = baseK;
                this.indexPos = indexPos;
                this.groupName = groupName;
            }
            public string baseK;
            public int indexPos;
            public string groupName;
        }

        /// <summary>
        /// Reads the text export. Lines are skipped until one starts with OBJECTS:, whose rest is
        /// stored as system.config_target; if no such line is found, it returns false. The rest is
        /// parsed character by character into records of comma-separated name:value fields, where a
        /// field without a name is the key. Records with key and va become settings. With idOnly,
        /// it returns as soon as every entry in settings has a value.
        /// </summary>
        public static bool ReadCSV(Comms.ObjectMetadata metadata, KavSet settings, Stream source, bool idOnly = false)
        {
            var reader = new StreamReader(source, Encoding.UTF8);

            bool objects = false;
            try
            {
                while (!objects)
                {
                    // At end of stream ReadLine returns null and Trim throws, which the catch
                    // turns into false.
                    var line = reader.ReadLine().Trim();
                    if (line.Length > 0 && line.StartsWith("OBJECTS:"))
                    {
                        settings.Set("system.config_target", line.Substring(8).Trim(), KavElement.Base.String);
                        settings.SetAccess("system.config_target", KavElement.AccessType.ReadOnly, 0);
                        objects = true;
                    }
                }
            }
            catch
            {
                return false;
            }
            if (!objects) return false;
            if (settings.Count == 0) idOnly = false;

            bool backslash = false, quote = false;
            string attrName = null, attrValue = null;
            StringBuilder dblock = new StringBuilder();

            var sv = new Dictionary<string, string>();
            while (!reader.EndOfStream)
            {
                int c = reader.Read();

                // Unescaped quotes only toggle quoting and are not kept. A backslash makes the
                // next character literal, which is the form WriteCSV uses in string values.
                if (!backslash && c == '\"')
                { quote = !quote; continue; }
                else if (!backslash && c == '\\')
                { backslash = true; continue; }

                // An unquoted colon ends the field name, and the text so far becomes attrName.
                if (!backslash && !quote && c == ':')
                {
                    attrName = dblock.ToString();
                    dblock.Clear();
                    continue;
                }
                if (!backslash && !quote)
                {
                    // A comma ends a field, and a newline or carriage return also ends the record.
                    // A CRLF pair makes an extra record with an empty key and no va, which is
                    // discarded. A record not ended by a newline at end of stream is not stored.
                    if (c == ',' || c == '\n' || c == '\r')
                    {
                        attrValue = dblock.ToString();
                        if (attrName != null || attrValue != null) 
                        {
                            // A field with no colon before it is the object name.
                            if (attrName == null) sv.Add("key", attrValue);
                            else sv.Add(attrName, attrValue);
                        }
                        if (c != ',')
                        {
                            if (sv.ContainsKey("key") && sv.ContainsKey("va"))
                            {
                                // Type, access and ordering are layered: the existing setting
                                // first, then metadata (ordering only when nonzero), then the
                                // record's own ty, ac and id fields.
                                var objName = (Comms.ObjectName)(sv["key"]);
                                var baseType = KavElement.Base.Null;
                                var access = KavElement.AccessType.None;
                                uint ordering = 0, order;
                                if (settings.ContainsKey(objName.Full))
                                {
                                    baseType = settings[objName.Full].BaseType;
                                    ordering = settings[objName.Full].Tag;
                                    access = settings[objName.Full].Access;
                                }
                                if (metadata != null && metadata.ContainsKey(objName))
                                {
                                    baseType = metadata.GetBaseType(objName);
                                    access = metadata.GetAccess(objName, objName.SubDeviceIndex);

                                    if (metadata[(Comms.ObjectName)(objName.WithIndex)].Ordering != 0)
                                        ordering = metadata[(Comms.ObjectName)(objName.WithIndex)].Ordering;
                                }

                                if (sv.ContainsKey("ty"))
                                {
                                    // Only the text before '(' is matched, so a suffix in
                                    // parentheses is ignored; an unknown code keeps the earlier
                                    // type.
                                    switch (sv["ty"].Split('(').First().ToUpper())
                                    {
                                        case "BIN":
                                            baseType = KavElement.Base.Binary;
                                            break;
                                        case "BOL":
                                            baseType = KavElement.Base.Boolean;
                                            break;
                                        case "FLT":
                                            baseType = KavElement.Base.Decimal;
                                            break;
                                        case "I32":
                                            baseType = KavElement.Base.Integer;
                                            break;
                                        case "I64":
                                            baseType = KavElement.Base.Integer64;
                                            break;
                                        case "IPV4":
                                            baseType = KavElement.Base.IPAddress;
                                            break;
                                        case "OID":
                                            baseType = KavElement.Base.OID;
                                            break;
                                        case "STR":
                                            baseType = KavElement.Base.String;
                                            break;
                                        case "U32":
                                            baseType = KavElement.Base.Unsigned;
                                            break;
                                        case "U64":
                                            baseType = KavElement.Base.Unsigned64;
                                            break;
                                    }
                                }
                                if (sv.ContainsKey("ac"))
                                {
                                    switch (sv["ac"].ToUpper())
                                    {
                                        case "RW":
                                            access = KavElement.AccessType.ReadWrite;
                                            break;
                                        case "RO":
                                            access = KavElement.AccessType.ReadOnly;
                                            break;
                                        case "NO":
                                            access = KavElement.AccessType.None;
                                            break;
                                    }
                                }
                                if (sv.ContainsKey("id"))
                                {
                                    if (uint.TryParse(sv["id"].Trim(), out order))
                                    {
                                        // An id of 0, or one that does not parse, keeps the
                                        // earlier ordering.
                                        if (order != 0) ordering = order;
                                    }
                                }
                                settings.Set(objName.Full, sv["va"], baseType);
                                settings.SetAccess(objName.Full, access, ordering);

                                // Stops early once every entry in settings holds a set value.
                                if (idOnly && settings.Count(x => (x.Value != null && x.Value.IsSet())) == settings.Count)
                                    return true;
                            }

                            sv = new Dictionary<string, string>();
                        }

                        attrName = null;
                        attrValue = null;
                        dblock.Clear();
                        continue;
                    }
                }
                else { backslash = false; }

                dblock.Append((char)c);
            }
            return true;
        }

        /// <summary>
        /// Writes the text form ReadCSV reads: an OBJECTS header from snmp.sysDescr (or
        /// UNKNOWN[0.00]), a blank line, then one line per entry with fields id, ac, ty and va.
        /// Returns false only if the header cannot be written.
        /// </summary>
        public static bool WriteCSV(Comms.ObjectMetadata metadata, KavSet settings, Stream destination)
        {
            var writer = new StreamWriter(destination, Encoding.UTF8);

            try
            {
                if (settings.ContainsKey("snmp.sysDescr")) writer.WriteLine("OBJECTS: {0}", settings["snmp.sysDescr"].String);
                else writer.WriteLine("OBJECTS: UNKNOWN[0.00]");

                writer.WriteLine();
            }
            catch
            {
                return false;
            }
            foreach (var val in settings)
            {
                var name = new Comms.ObjectName(val.Key);
                writer.Write(name.Full);
                writer.Write(",id:");
                // The entry's tag comes first, then the metadata ordering, else 0.
                if (val.Value.Tag != 0) writer.Write(val.Value.Tag.ToString());
                else if (metadata != null && metadata.ContainsKey(name)) writer.Write(metadata[(Comms.ObjectName)name.WithIndex].Ordering);
                else writer.Write("0");
                writer.Write(",ac:");
                if (val.Value.Access == KavElement.AccessType.ReadOnly) writer.Write("RO");
                else if (val.Value.Access == KavElement.AccessType.ReadWrite) writer.Write("RW");
                else writer.Write("NO");
                writer.Write(",ty:");
                // Any other base type writes an empty ty field, which ReadCSV leaves unmatched.
                switch (val.Value.BaseType)
                {
                    case KavElement.Base.Binary: writer.Write("BIN"); break;
                    case KavElement.Base.Boolean: writer.Write("BOL"); break;
                    case KavElement.Base.Decimal: writer.Write("FLT"); break;
                    case KavElement.Base.Integer: writer.Write("I32"); break;
                    case KavElement.Base.Integer64: writer.Write("I64"); break;
                    case KavElement.Base.IPAddress: writer.Write("IPV4"); break;
                    case KavElement.Base.OID: writer.Write("OID"); break;
                    case KavElement.Base.String: writer.Write("STR"); break;
                    case KavElement.Base.Unsigned: writer.Write("U32"); break;
                    case KavElement.Base.Unsigned64: writer.Write("U64"); break;
                }

                writer.Write(",va:");
                string rawValue = val.Value.String, writeValue = rawValue;
                // String values are quoted, with quotes and backslashes escaped, so commas, colons
                // and newlines inside them survive ReadCSV; other types are written as they are.
                if (val.Value.BaseType == KavElement.Base.String)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append('\"');

                    foreach (char c in rawValue)
                    {
                        if (c == '\"' || c == '\\') sb.Append('\\');
                        sb.Append(c);

                    }
                    sb.Append('\"');
                    writeValue = sb.ToString();
                }
                writer.WriteLine(writeValue);
            }
            // The writer is flushed but not disposed, which leaves destination open.
            writer.Flush();
            return true;
        }
    }
}
