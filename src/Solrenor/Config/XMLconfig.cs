/*
 * Converts device settings (KavSet) to and from an XML file whose sections sit under a Clock root.
 * ReadConfig walks the XML with XmlReader, tracks the current section and network port, and passes
 * each leaf element's name and text to AddSetting. AddSetting chooses the value type, sets access
 * rights and decodes hex-encoded encrypted values. WriteConfig does the reverse: it writes System
 * values from the general set, optional Proxy hashes from SortAndGenerateHashes, then one section
 * for each page registered through AddPage, with values from the change set. Encrypt and Decrypt
 * share the LastKey field as a chained key, so encrypted values must be read back in the order
 * they were written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using Solrenor.Windows;
using KAV;
using System.Windows.Forms;
using Solrenor.Privacy;
using Solrenor.Controls;
using Comms;
using System.Numerics;
namespace Solrenor.Config
{
    /// <summary>
    /// Instance state outlives a single call: the network prompt answer and the encryption key
    /// chain both carry over to later ReadConfig and WriteConfig calls on the same object.
    /// </summary>
    class XMLconfig
    {
        /// <summary>
        /// Maps a page name such as "Clock", "I/O" or "Network" to the setting names on that page;
        /// WriteConfig emits a section only for page names present here, and only for those names.
        /// Dictionary.Add makes a duplicate page name throw ArgumentException.
        /// </summary>
        Dictionary<string,HashSet<string>> pages = new Dictionary<string,HashSet<string>>();
        /// <summary>
        /// Supplies base types for settings AddSetting cannot classify by name, and the sort order
        /// used before hashing.
        /// </summary>
        private ObjectMetadata MyMetadata;
        /// <summary>
        /// Holds the signing user's own name, secret and method read by SortAndGenerateHashes.
        /// </summary>
        private KavSet MyConfig;
        /// <summary>
        /// Set by the first network prompt and never cleared in this class, so the user is asked at
        /// most once per instance.
        /// </summary>
        private bool HaveAskedForNetwork;
        /// <summary>
        /// The prompt's answer; when true, every later ipv4/eth setting in a network section is
        /// dropped, including on later reads.
        /// </summary>
        private bool MySkipNetwork;
        /// <summary>
        /// True only while ReadConfig is inside a depth-1 element whose name contains
        /// NetworkSettings.
        /// </summary>
        private bool MyInNetwork;
        /// <summary>
        /// Access-control names decoded from the group.access element, recreated by each
        /// ReadConfig; must be filled before any group.access.N value is decoded.
        /// </summary>
        private List<string> MyAccessVars;
        /// <summary>
        /// Name of the current depth-1 section; "System" makes every setting read-only.
        /// </summary>
        private string MySection;

        /// <summary>
        /// ReadConfig and WriteConfig depend on the metadata, and SortAndGenerateHashes depends on
        /// config holding the user's credentials.
        /// </summary>
        public XMLconfig(ObjectMetadata metadata, KavSet config)
        {
            MyMetadata = metadata;
            MyConfig = config;
        }

        /// <summary>
        /// Must be called before WriteConfig for the page's section to be written.
        /// </summary>
        public void AddPage(string name, HashSet<string> data )
        {
            pages.Add(name, data);
        }
        
        //This encrypts the data that is sent to the unit or xml file.
        //The data is encrypted with CFB mode AES, padded with 0xff up to
        //a whole number of blocks.
        //The last 4 bytes is used a CRC32 checksum on the encrypted data
        //This will be checked when we decrypt it and can catch problems with
        //using the wrong last key (probably due to a dropped packet)
        byte[] LastKey = Encoding.ASCII.GetBytes("<initial-key>");
        /// <summary>
        /// Returns the ciphertext with the same length as data, followed by a 4-byte CRC, so the
        /// result is data.Length + 4 bytes; for example, 5 input bytes are padded to 16, encrypted,
        /// cut back to 5 and grown to 9.
        /// </summary>
        private byte[] Encrypt(byte[] key, byte[] data)
        {
            RijndaelManaged tmp = new RijndaelManaged();
            tmp.Padding = PaddingMode.None;
            tmp.Mode = CipherMode.CFB;
            tmp.BlockSize = 128;
            tmp.KeySize = 128;
            tmp.FeedbackSize = 128;
            // Masking with 0xf gives the length modulo 16; for example, 21 bytes give 5, so rem
            // becomes 21 + 16 - 5 = 32.
            int EndRem = (data.Length) & 0xf;
            // Cuts or zero-pads the key to 16 bytes; key is a by-value parameter, so the caller's
            // array (LastKey) keeps its length.
            Array.Resize(ref key, 16);
            tmp.Key = key;
            // The key also serves as the IV. This side runs the CFB decryptor and Decrypt runs the
            // encryptor: with 128-bit feedback each output block here is the input block XOR
            // AES(previous input block), and the encryptor outputs input XOR AES(previous output),
            // so the two undo each other.
            ICryptoTransform PassEncoder = tmp.CreateDecryptor(key, key);
            int blocksize = PassEncoder.InputBlockSize;

            int rem = data.Length;
            if (EndRem != 0)
            {
                rem += blocksize - EndRem;
            }
            byte[] encryptedData = new byte[rem];
            byte[] rawData = new byte[rem];
            Array.Copy(data, rawData, data.Length);

            //Fill the remainder of the bytes with 0xff for padding
            for (int i = data.Length; i < rem; i++)
            {
                rawData[i] = (byte)0xff;
            }

            using (MemoryStream encryptStream = new MemoryStream())
            {
                using (CryptoStream crStream = new CryptoStream(
                    encryptStream, PassEncoder, CryptoStreamMode.Write))
                {
                    crStream.Write(rawData, 0, rawData.Length);
                    crStream.Close();
                    encryptedData = encryptStream.ToArray();
                }
            }
            // In CFB each output byte depends only on earlier blocks and its own input byte, so
            // cutting off the padding's ciphertext leaves the kept bytes recoverable; the 4 extra
            // bytes make room for the CRC.
            Array.Resize(ref encryptedData, data.Length + 4);
            {
                CRC32 crc32 = new CRC32();
                byte[] hashCode;
                // The checksum covers only the kept ciphertext and is written directly after it.
                hashCode = crc32.ComputeHash(encryptedData, 0, data.Length);
                hashCode.CopyTo(encryptedData, data.Length);
                return encryptedData;
            }
        }

        /// <summary>
        /// Reverses Encrypt for the same key: data must be Encrypt's full output with its trailing
        /// CRC. It returns null when the CRC test fails, otherwise data.Length - 4 plaintext bytes.
        /// </summary>
        private byte[] Decrypt(byte[] key, byte[] data)
        {
            //Check the data against the CRC before doing anything else
            CRC32 crc32 = new CRC32();
            if (!crc32.HashTest(data))
            {
                return null;
            }
            // Drops the 4 CRC bytes so only ciphertext is decoded.
            Array.Resize(ref data, data.Length - 4);
            RijndaelManaged tmp = new RijndaelManaged();
            tmp.Padding = PaddingMode.None;
            tmp.Mode = CipherMode.CFB;
            tmp.BlockSize = 128;
            tmp.KeySize = 128;
            tmp.FeedbackSize = 128;
            ICryptoTransform PassEncoder;
            var EndRem = (data.Length) & 0xf;
            Array.Resize(ref key, 16);
            tmp.Key = key;
            // The encryptor is the inverse of the decryptor used in Encrypt (see there).
            PassEncoder = tmp.CreateEncryptor(key, key);
            int blocksize = PassEncoder.InputBlockSize;
            int rem = data.Length;
            if (EndRem != 0)
            {
                rem += blocksize - EndRem;
            }
            byte[] encryptedData = new byte[rem];
            byte[] rawData = new byte[rem];
            // The ciphertext is padded to a whole block as in Encrypt; the padding only affects
            // output bytes that are cut off at the end.
            Array.Copy(data, 0, rawData, 0, data.Length);

            //Fill the remainder of the bytes with 0xff for padding
            for (int i = data.Length; i < rem; i++)
            {
                rawData[i] = (byte)0xff;
            }

            using (MemoryStream encryptStream = new MemoryStream())
            {
                using (CryptoStream crStream = new CryptoStream(
                    encryptStream, PassEncoder, CryptoStreamMode.Write))
                {
                    crStream.Write(rawData, 0, rawData.Length);
                    crStream.Close();
                    encryptedData = encryptStream.ToArray();
                }
            }
            Array.Resize(ref encryptedData, data.Length);

            return encryptedData;
        }


        /// <summary>
        /// Stores one setting read from XML into list, choosing its type from the name or the
        /// metadata. A few encrypted attributes take a decode path that advances LastKey, and
        /// network settings can be dropped on the user's answer.
        /// </summary>
        private void AddSetting(ref KavSet list, string attribute, string value)
        {
            KavElement.AccessType access = KavElement.AccessType.ReadWrite;

            ObjectName Key = attribute;

            if (value == null)
                return;

            // Settings in the System section are stored read-only; every other section stays
            // read-write.
            if(MySection!=null && MySection == "System")
            {
                //Nothing can change the hardware version
                access = KavElement.AccessType.ReadOnly;
            }

            // The prompt only concerns keys starting with ipv4 or eth inside a network section;
            // other keys there are always loaded.
            if(MyInNetwork)
            {
                if(Key.WithIndex.StartsWith("ipv4")
                || Key.WithIndex.StartsWith("eth"))
                {
                    if(MySkipNetwork)
                        return;

                    if(!HaveAskedForNetwork)
                    {
                        HaveAskedForNetwork = true;
                        // Yes lets this and later network keys through; No drops this key and,
                        // through MySkipNetwork, every later one.
                        if(MessageBox.Show("Load basic network settings?",
                            "Load with network?",MessageBoxButtons.YesNo)
                            ==DialogResult.Yes)
                        {
                            MySkipNetwork = false;
                        }
                        else
                        {
                            MySkipNetwork = true;
                            return;
                        }
                    }
                }
            }

            BigInteger tmpBig;
            // Any exception in this block, such as a bad number or hex byte or an unknown key, is
            // swallowed, so reading goes on with the next element.
            try
            {
                //Now form the attribute types
                KavElement.Base bt;		
                // These names get fixed types instead of the metadata's, and the username is
                // stored under change.username rather than system.username.
                if (attribute == "system.username")
                {
                    //This is the mechanism to change the username
                    attribute = "change.username";
                    bt = KavElement.Base.String;
                }
                else if (attribute == "system.login_banner")
                {
                    bt = KavElement.Base.String;
                }
                else if (attribute.StartsWith("Proxy"))
                {
                    bt = KavElement.Base.Binary;
                }
                else if (attribute.StartsWith("user.auth_protocol"))
                {
                    bt = KavElement.Base.OID;
                }
                else if (attribute.StartsWith("user.priv_protocol"))
                {
                    bt = KavElement.Base.OID;
                }
                else
                {
                    // Other names take their type from the metadata, looked up by the indexed
                    // name.
                    bt = MyMetadata.GetBaseType(Key.WithIndex);
                }

                // Binary values given as decimal digits become big-endian bytes; values that do
                // not parse fall through to the later branches.
                if(bt==KavElement.Base.Binary
                && BigInteger.TryParse(value,out tmpBig) )
                {
                    //Binary big ints are given as decimal values
                    byte[] b = tmpBig.ToByteArray();
                    // ToByteArray is little-endian two's complement, so the array is reversed; for
                    // example, "256" gives {0x00,0x01}, stored as {0x01,0x00}, and "255" gives
                    // {0xFF,0x00}, stored as {0x00,0xFF}.
                    Array.Reverse(b);
                    list.Set(attribute,b);
                    list.SetAccess(attribute,access);
                }
                else if (attribute.StartsWith("ntp.key.value")
                    || attribute.StartsWith("group.access"))
                {
                    // These values are dash-separated hex bytes, as BitConverter.ToString writes
                    // them in WriteConfig, and they hold Encrypt output including its CRC.
                    List<byte> tmpbin = new List<byte>();
                    string[] tmpser = value.Split('-');
                    foreach (string b in tmpser)
                        tmpbin.Add(Convert.ToByte(b, 16));

                    {
                        // The received bytes, CRC included, become the next key whether or not
                        // decryption succeeds. This keeps the chain in step with WriteConfig,
                        // which also keeps Encrypt's full output as LastKey.
                        byte[] thisKey = tmpbin.ToArray();
                        byte[] OldKey = 
                            Decrypt(LastKey, tmpbin.ToArray());
                        LastKey = thisKey;

                        // NTP keys are stored as the raw decrypted bytes.
                        if(attribute.Contains("ntp.key"))
                        {
                            list.Set(attribute,OldKey);
                            list.SetAccess(attribute,access);
                        }
                        else
                        {
                            // For access control, each decrypted byte is one character of a text
                            // value.
                            StringBuilder tmpser1 = new StringBuilder();
                            foreach (byte b in OldKey)
                                tmpser1.Append((Char)b);
                            
                            if(attribute=="group.access")
                            {
                                // The group.access element holds the comma-separated list of
                                // access-control names; they are appended in order and give the
                                // positions of the later per-group levels.
                                tmpser = tmpser1.ToString().Split(',');
                                MyAccessVars.AddRange(tmpser);
                            }
                            else
                            {
                                // A group.access.N element holds dot-separated levels, one for
                                // each name in MyAccessVars, in the same order.
                                tmpser = tmpser1.ToString().Split('.');
                                int i =0;
                                foreach(string w in MyAccessVars)
                                {
                                    if(i>= tmpser.Length)
                                        break;
                                    // WriteConfig writes 9 for a name with no value, so only
                                    // levels below 9 are restored. For example, with names x,y and
                                    // "3.9" in group.access.2, only group.access.x.2 = "3" is set.
                                    if (Convert.ToInt32(tmpser[i])<9)
                                    {
                                        string b = string.Format(
                                            "group.access.{0}.{1}",
                                            w,
                                            attribute.Split('.').Last());
                                        list.Set(b,tmpser[i]);
                                        list.SetAccess(b,access);
                                    }
                                    i++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Other values are stored as text, converted by the payload to the chosen base
                    // type.
                    list.SetAccess(attribute,access);
                    list[attribute].set_payload(bt, value);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the settings read from fname, or null if the XML is malformed. XmlReader.Create
        /// runs before the try, so its exceptions reach the caller. Depth 0 is the root, depth 1 a
        /// section, and deeper elements are settings.
        /// </summary>
        public KavSet ReadConfig(string fname)
        {
            XmlReader reader = XmlReader.Create(fname);
            ObjectName Key = null;
            string value = "";
            KavSet ret = new KavSet();
            // Cleared on each read so access names from an earlier file are not reused.
            MyAccessVars = new List<string>();
            int NetworkNumber = 0;
            MyInNetwork = false;

            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.
                            //Work out where you are in the file
                            if(reader.Depth==1)
                            {
                                MyInNetwork = false;
                                MySection = reader.Name;
                                if(reader.Name.Contains("NetworkSettings"))
                                {
                                    MyInNetwork=true;
                                    if(reader.Name.Contains('_'))
                                    {
                                        // Only the last character is read; for example,
                                        // NetworkSettings_ETH2 gives port 1 and
                                        // NetworkSettings_ADMIN_ETH1 gives port 0.
                                        string str = reader.Name.Substring(reader.Name.Length -1);
                                        NetworkNumber =  Convert.ToInt32(str)-1;
                                    }
                                    else
                                        NetworkNumber = 0;
                                }
                            }

                            // Port 0 keeps the plain name; other ports carry the index in the key.
                            if( reader.Depth > 1)
                            {
                                Key =  reader.Name;
                                if(MyInNetwork && NetworkNumber>0)
                                    Key.SubDeviceIndex =NetworkNumber;
                                //Observations of bizarre behaviour means we
                                //should grab empty elements here as they will
                                //not return text elements in otherwise empty 
                                //elements (which are used by proxy only settings
                                if(reader.IsEmptyElement)
                                {
                                    // XmlReader reports <x/> as a single Element node with no
                                    // EndElement, so the setting is stored here with an empty
                                    // value, and Key is cleared so no later EndElement stores it
                                    // again.
                                    AddSetting(ref ret, Key.Full,"");
                                    Key = null;
                                }
                            }

                            // Clearing the value stops text seen before this element from being
                            // stored under its key.
                            value = null;

                            break;

                        case XmlNodeType.Text: //Keep the text of the element.
                            value = reader.Value;
                            break;

                        case XmlNodeType.EndElement: //Store the setting at the end of the element.
                            if (Key != null && value != null)
                                AddSetting(ref ret, Key.Full, value);
                            Key = null;
                            value = null;
                            break;
                        case XmlNodeType.Attribute:
                            break;
                    }
                }
            }
            catch(XmlException)
            {
                // Malformed XML discards everything read so far; the finally still closes the
                // reader.
                return null;
            }
            finally
            {
                reader.Close();
            }

            return ret;
        }
        /// <summary>
        /// Returns the (index, hash) pairs that ClockConnectionTNC.ProxyCalc builds for the sorted
        /// change set, signed with the user's own name, secret and method from MyConfig. If any of
        /// these three is missing it shows a message and returns null.
        /// </summary>
        public List<Tuple<int,byte[]>> SortAndGenerateHashes(KavSet changed)
        {
            List<Tuple<int,byte[]>> temp = new List<Tuple<int,byte[]>>();
            AuthenticationMethod meth;
            string un =null;
            byte[] secret =null;
            if(MyConfig.ContainsKey("user.own.name"))
            {
                un = MyConfig["user.own.name"].String;
            }
            else
            {
                MessageBox.Show("Can't sign without a username");
                return null;
            }
            if(MyConfig.ContainsKey("user.own.auth_secret")
            && MyConfig.ContainsKey("user.own.auth_method"))
            {
                secret = MyConfig["user.own.auth_secret"].ByteArray;
                meth = (AuthenticationMethod)MyConfig["user.own.auth_method"].Int32;
            }
            else
            {
                MessageBox.Show("Can't sign without an authentication secret");
                return null;
            }
            temp.Clear();
            // The change set is sorted by the metadata before hashing.
            List<KeyValuePair<string,KavElement>> sortedKAVS = MyMetadata.SortKAVSet(changed, true);
            ClockConnectionTNC.ProxyCalc(un,sortedKAVS,temp,meth,secret);
            return temp;
        }

        /// <summary>
        /// Writes the Clock document: the System section always, then a section for each registered
        /// page in a fixed order, with values from ChangeList. A file that cannot be created is
        /// reported in a message box and nothing is written.
        /// </summary>
        public void WriteConfig(string fname, KavSet GeneralList, KavSet ChangeList, bool AddProxyHash)
        {

            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Indent = true;
            XmlWriter w;
            try
            {
                w = XmlWriter.Create(fname, xws);
            }
            catch(Exception e)
            {
                // The message shows only the text after the last '/' of the path.
                MessageBoxEx.Show(null,
                    string.Format(
                    "Cannot Create {0}\n{1}",
                    fname.Split('/').Last(),
                    e),
                    "error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
                return;
            }


            w.WriteStartDocument();

            HashSet<string> l;
            string section = "Clock";
            KavElement k;
            List<Tuple<int, byte[]>> tmp=null;
            
            // A null result from hashing, such as when credentials are missing, just leaves out
            // the Proxy elements.
            if(AddProxyHash)
            {
                tmp = SortAndGenerateHashes(ChangeList);
            }
            w.WriteStartElement("Clock");
            
            {
                // System values come from GeneralList, not ChangeList, and are written whether or
                // not they changed.
                w.WriteStartElement("System");
                foreach (string SyElements in new[] {
                "system.product_code",
                "system.model",
                "system.version",
                "system.serial_number",
                "system.username",
                "system.unitname"})
                {
                    if (GeneralList.TryGetValue(SyElements, out k))
                    {
                        try
                        {
                            w.WriteElementString(SyElements, k.String);
                        }
                        catch
                        { }
                    }
                }

                // The counter only advances after a successful write, so Proxy numbers stay
                // consecutive even if an element fails.
                if (tmp != null)
                {
                        int i = 0;
                        foreach (Tuple<int,byte[]> val in tmp)
                        {
                            try
                            {
                                w.WriteElementString(
                                    string.Format("Proxy{0}",i),
                                    BitConverter.ToString(val.Item2));
                                i++;
                            }
                            catch
                            { }
                        }
                }
                w.WriteEndElement();

            // The Clock page goes under TimeSettings; only names ending in one of the listed
            // suffixes are written.
            if (pages.ContainsKey(section))
            {
                w.WriteStartElement("TimeSettings");
                l = pages[section];

                foreach (string el in l)
                {
                    if (ChangeList.TryGetValue(el, out k))
                    {
                        try
                        {
                            // section is reused to hold the value; it is set to the next page name
                            // before its next lookup.
                            section = k.String;

                            switch(el.Split('.').Last())
                            {
                                case "lst_offset":
                                case "ldt_offset":
                                case "day_of_week":
                                case "month":
                                case "instance":
                                case "hour":
                                case "minute":
                                w.WriteElementString(el, section);
                                break;
                            }
                        }
                        catch { }
                    }
                }
                w.WriteEndElement();
            }
            section = "I/O";
            if (pages.ContainsKey(section))
            {
                w.WriteStartElement("IoSettings");
                l = pages[section];

                foreach (string el in l)
                {
                    if (ChangeList.TryGetValue(el, out k))
                    {
                        try
                        {
                            w.WriteElementString(el,k.String);
                        }
                        catch {}
                    }
                }
                w.WriteEndElement();
            }

            section = "Network";
            if (pages.ContainsKey(section))
            {
                // Network settings are grouped by port index, which becomes the number in the
                // section title.
                l = pages[section];

                //First we sort out how many network writes we need, we 
                //might write a hierarchy of ethernet settings here, for
                //Now we will keep it simple
                List<HashSet<string>> subsections = new List<HashSet<string>>();
                foreach( string el in l )
                {
                    ObjectName on = (ObjectName)el;
                    // Port 0 settings go to the first group.
                    if(on.SubDeviceIndex == 0)
                    {
                        if(subsections.Count ==0)
                            subsections.Add(new HashSet<string>());
                        subsections[0].Add(el);
                    }
                    else
                    {
                        int ss = on.SubDeviceIndex;
                        // The loop adds empty groups for unused indices, so group i always holds
                        // port i; a port with no settings still gets an empty section.
                        if(ss>=0)
                        {
                            //Exapned incase we have sparse indicies
                            while(subsections.Count <=ss)
                                subsections.Add(new HashSet<string>());
                        
                            subsections[ss].Add(el);
                        }
                    }
                }
                // A single group is titled NetworkSettings; with several, group 0 is _ADMIN_ETH1
                // and group i is _ETH(i+1), which ReadConfig maps back to the same ports.
                for( int i=0; i < subsections.Count; i++)
                {
                    string NetWorkTitle = "NetworkSettings";
                    if(subsections.Count>1)
                    {
                        if(i==0)
                            NetWorkTitle+="_ADMIN_ETH1";
                        else
                            NetWorkTitle+= string.Format("_ETH{0}",i+1);
                    }
                    // A failed write puts the writer in the Error state, after which later network
                    // sections are skipped.
                    if(w.WriteState!=WriteState.Closed && 
                    w.WriteState != WriteState.Error)
                    {
                        w.WriteStartElement(NetWorkTitle);
                        foreach (string el in subsections[i])
                        {
                            if (ChangeList.TryGetValue(el, out k))
                            {
                                try
                                {
                                    ObjectName on = el;

                                    //List of elements we have to handle specifically
                                    string ele = on.WithIndex;
                                    
                                    /* Skip system.unitname as this is handled elsewhere */
                                    if (ele.Contains("system.unitname")
                        			    || ele.Contains("system.mac_address")
                                        || ele.Contains("group.name"))
                                        continue;

                                    // Addresses are written in IPv4 text form.
                                    if (ele.Contains("ipv4")
                                        && k.GetType() == typeof(byte[]))
                                    {
                                        w.WriteElementString(ele, k.IPv4.ToString());
                                    }
                                    else if (k.BaseType == KavElement.Base.IPAddress)
                                    {
                                        w.WriteElementString(ele, k.IPv4.ToString());
                                    }
                                    else if (ele.Contains("ntp.key.value"))
                                    {
                                        // Each NTP key is encrypted with the current chain key and
                                        // its output becomes the next key, so ReadConfig must meet
                                        // these elements in the same order; an unset key is
                                        // written as an empty element.
                                        if (k.IsSet())
                                        {
                                            byte[] tmpbin = Encrypt(LastKey, k.ByteArray);
                                            LastKey = tmpbin;
                                            w.WriteElementString(ele, BitConverter.ToString(tmpbin));
                                        }
                                        else
                                        {
                                            w.WriteElementString(ele,(string)null);
                                        }
                                    }
                                    else switch(ele)
                                    {
                                        // These values are stored big-endian, so they are reversed
                                        // into BigInteger's little-endian order and written as
                                        // decimal, which AddSetting's Binary path turns back into
                                        // bytes.
                                        case "ptp.time.leapevent.latest":
                                        case "ptp.time.leapevent.expiry":
                                        case "ptp.port.delay_asymmetry.1":
                                        case "ptp.offset_from_master_limit":
                                        byte[] arr= k.ByteArray;
                                        Array.Reverse(arr);
                                        BigInteger bighex = new BigInteger(arr);
                                        w.WriteElementString(ele,bighex.ToString());
                                        break;
                                        default:
									        w.WriteElementString(ele, k.String);
                                        break;
                                    }
                                }
                                catch { }
                            }
                        }
                        // Closing the element is guarded so a writer error does not stop the
                        // remaining sections.
                        try
                        {
                            w.WriteEndElement();
                        }catch{}
                    }
                }
            }
            section = "Maintenance";
            if (pages.ContainsKey(section))
            {
                w.WriteStartElement("MaintenanceSettings");
                l = pages[section];

                foreach (string el in l)
                {
                    try
                    {
                        if (ChangeList.TryGetValue(el, out k))
                        {
                            // Only licences, the unit name and the login banner are written in
                            // this section.
                            if (el.Contains("system.licenses"))
                            {
                                    w.WriteElementString(el, k.String);
                            }
                            else if(el.Contains("system.unitname"))
                            {
                                w.WriteElementString(el, k.String);
                            }
                            else if (el == "system.login_banner")
                            {
                                    w.WriteElementString(el, k.String);
                            }
                        }
                    }
                    catch { }
                }
                w.WriteEndElement();
            }
            
            section = "User";
            if (pages.ContainsKey(section))
            {
                w.WriteStartElement("UserSettings");
                l = pages[section];

                foreach (string el in l)
                {
                    try
                    {
                        // Every user setting except the unit name is written.
                        if (ChangeList.TryGetValue(el, out k)
							&& ! el.Contains("system.unitname"))
                        {
                            w.WriteElementString(el, k.String);
                        }
                    }
                    catch { }
                }
                w.WriteEndElement();
            }

            section = "Access Control";
            if (pages.ContainsKey(section))
            {
                w.WriteStartElement("AccessControlSettings");
                l = pages[section];

                //Handling for the new access control scheme
                //We need this to be backward compatible with the old config
                //scheme as well
                var acl = new StringBuilder();
                // The joined access-control names become the bytes of the group.access element.
                foreach(var w2 in AccessControl.AccessCtrlNames)
                {
                    if(acl.Length!=0)
                        acl.Append(',');
                    acl.Append(w2);
                }
                var a = new List<byte>();
                foreach(var c in acl.ToString())
                    a.Add((byte)c);

                bool procNew =false;
                // Groups are numbered from 1 up to 99, and the loop stops at the first number
                // whose info entry is not on the page.
                for(int i=1; i < 100; i++)
                {
                    if(!l.Contains(
                        string.Format("group.access.info.{0}",i)))
                    {
                        break;
                    }

                    acl.Clear();
                    try
                    {
                        bool HasAccess=false;
                        foreach(var w2 in AccessControl.AccessCtrlNames)
                        {
                            // A name with no value for this group gets 9, which AddSetting treats
                            // as unset; for example, names x,y with only x = 3 give "3.9".
                            int j=9;
                            if(ChangeList.TryGetValue(
                                string.Format("group.access.{0}.{1}",
                                w2,i),out k))
                            {
                                j = k.Int32;
                                HasAccess = true;
                            }
                            if(acl.Length!=0)
                                acl.Append('.');
							acl.Append(j);
                        }
                    
                        // A group with no values is skipped, but later groups are still checked.
                        if(HasAccess==false)
                        {
                            continue;
                        }
                        else
                        {
                            // The names list is encrypted and written once, before the first
                            // group, because ReadConfig needs the names before any group's levels
                            // and the key chain must follow the same order.
                            if(!procNew)
                            {
                                procNew = true;
                                var key = Encrypt(LastKey, a.ToArray());
                                LastKey = key;
                                w.WriteElementString("group.access",
                                        BitConverter.ToString(key));
                            }
                            a.Clear();
                            foreach(var c in acl.ToString())
                                a.Add((byte)c);

                            // Each group's levels are encrypted with the next key in the chain and
                            // written as group.access.N.
                            var key1 = Encrypt(LastKey, a.ToArray());
                            LastKey = key1;
                            w.WriteElementString(
                                string.Format("group.access.{0}",i),
                                    BitConverter.ToString(key1));
                        }
                    }
                    catch
                    {
                        // Any failure while building or writing a group stops all later groups.
                        break;
                    }
                }

                w.WriteEndElement();
            }
			
			section = "GPS";
			if (pages.ContainsKey(section))
			{
				// GPS settings are written as text.
				w.WriteStartElement("GpsSettings");
				l = pages[section];

				foreach (string el in l)
				{
					if (ChangeList.TryGetValue(el, out k))
					{
						try
						{
							w.WriteElementString(el, k.String);
						}
						catch { }
					}
				}
				w.WriteEndElement();
			}
			
			section = "GNSS";
			if (pages.ContainsKey(section))
			{
				// GNSS settings are written as text.
				w.WriteStartElement("GNSSSettings");
				l = pages[section];

				foreach (string el in l)
				{
					if (ChangeList.TryGetValue(el, out k))
					{
						try
						{
							w.WriteElementString(el, k.String);
						}
						catch { }
					}
				}
				w.WriteEndElement();
			}
            
            // Closes the Clock root; Close then flushes the document to the file.
            w.WriteEndElement();
            w.Close();
            }
        }
    }
}
