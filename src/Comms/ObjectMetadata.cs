/*
 * Keeps a catalogue of named objects with their type, access, display ordering, flag-bit and
 * enum-label details, and answers lookups against it. ParseInfo fills it from comma-separated
 * text, and AddFakeObjects adds entries cloned from existing ones. UpdateObjectIndex must run
 * after bulk changes so that the ordering-to-name index and the flag-parent set match the entries.
 * Lookups normalise names through WithIndex, and unknown names fall back to read-only, no access,
 * Null type or the raw number.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using KAV;

namespace Comms
{
	class ObjectMetadata : Dictionary<ObjectName, ObjectInfo>
	{
		/// <summary>Rights under the names the tabs compare them with.</summary>
		public static class Access
		{
			public const KavElement.AccessType None = KavElement.AccessType.None;
		}

		/// <summary>
		/// Low 16 bits of each Ordering mapped to its name; when several entries share those bits,
		/// only the first one enumerated is kept.
		/// </summary>
		Dictionary<uint, ObjectName> objIndex = new Dictionary<uint, ObjectName>();
		SortedSet<uint> FlagObjects = new SortedSet<uint>();

		public ObjectMetadata() : base() { }

		public ObjectMetadata(Dictionary<ObjectName, ObjectInfo> copy)
		{
			foreach (var o in copy) {
				Add(new ObjectName(o.Key.Full), new ObjectInfo(o.Value));
			}

			// Rebuilds the indexes after copying, because the Add loop alone leaves objIndex and
			// FlagObjects empty.
			UpdateObjectIndex();
		}

        public bool ResetAccess()
        {
            foreach(var o in this) {
                o.Value.access = null;
            }

            return false;
        }

		/// <summary>
		/// Entries whose ordering has zero low bits are not indexed, and a Parent of 0 marks an
		/// entry that is not a flag. AddFakeObjects does not call this, so call it afterwards if
		/// the new entries must be found by ordering.
		/// </summary>
		public void UpdateObjectIndex()
		{
			objIndex.Clear();
			FlagObjects.Clear();

			foreach (var o in this)
			{
				if ((o.Value.Ordering & 0xffff) != 0 && !objIndex.ContainsKey(o.Value.Ordering & 0xffff)) {
					objIndex.Add(o.Value.Ordering & 0xffff, o.Key);
				}

				if (o.Value.Parent != 0) {
					FlagObjects.Add(o.Value.Parent);
				}
			}
		}

		/// <summary>
		/// Each entry whose Parent equals id yields its name, set to true when bit Bit of value is
		/// 1, with the access for the given sub-device index. For example, Bit 3 and value 0x0C
		/// give 0x0C &amp; 0x08 = 8, so true. Returns null when id is not a flag parent.
		/// </summary>
		public KavSet GetFlagObjects(uint id, int index, uint value)
		{
			KavSet reply = null;

			if (!FlagObjects.Contains(id)) {
				return null;
			}

			foreach (var o in from x in this where x.Value.Parent == id select x)
			{
				if(reply == null)
				{
                    reply = new KavSet();
				}

				reply.Set(o.Key.Full, ((int)value & (1 << (byte)o.Value.Bit)) == 0 ? false : true, o.Value.GetAccess(index));
			}

			return reply;
		}

		public ObjectName GetObjectName(uint id)
		{
			ObjectName name = null;

			if (!objIndex.TryGetValue(id, out name)) {
				name = null;
			}

			return name;
		}

		public bool UpdateFromConnection(ClockConnection conn)
		{
			conn.UpdateObjectMetadata(this);
			return true;
		}

		/// <summary>
		/// The new orderings start at 0x000F0000, so SortKAVSet, which needs a zero high half,
		/// leaves them out. Add throws for keys already present, so a second call on the same
		/// catalogue fails.
		/// </summary>
		public void AddFakeObjects()
		{
			ObjectInfo info;

			// Create Auth Change Objects in a MUCH more detailed way
			if (TryGetValue("user.admin.auth_key_change.1", out info))
			{
				// Entries with another base name count as 0, so one pair is made per index up to
				// the highest.
				var users = this.Max(x => x.Key.NameOnly == "user.admin.auth_key_change" ? x.Key.ArrayIndex : 0);

				for (uint i = 1; i <= users; i++)
				{
                    // Each user gets two consecutive ordering slots above 0x000F0000; for i = 1
                    // these are 0x000F0003 and 0x000F0004.
                    var auth = new ObjectInfo(info);
                    auth.Ordering = 0x000F0000u + 1 + (i*2);
                    Add(String.Format("user.admin.auth_password.{0}", i), auth);

                    var priv = new ObjectInfo(info);
                    priv.Ordering = 0x000F0000u + 2 + (i*2);
					Add(String.Format("user.admin.priv_password.{0}", i), priv);
				}
			}

			// Plug the userlogin banner into the object space
			if (TryGetValue("file.size.user", out info))
			{
				var banner = new ObjectInfo(info);
				banner.Ordering = 0x000F0000u + 1;
				Add("system.login_banner", banner);
			}
		}

		/// <summary>
		/// Field 0 is the name, 1 the type code, 2 a subtype read only for "bin", 3 the access
		/// word, 5 the ordering, and the optional field 6 an F(parent:bit) flag; text after ';'
		/// lists enum labels. Each non-blank line needs six comma fields before any ';', or the
		/// indexing throws.
		/// </summary>
		public bool ParseInfo(Stream input)
		{
			StreamReader reader = new StreamReader(input);
			string line;

			while ((line = reader.ReadLine()) != null)
			{
				// Skip Blank lines
				if (line.Length == 0) {
					continue;
				}

				int split = line.IndexOf(';');
				string[] labels = null;
				string[] metadata = null;
				if(split > -1)
				{
					labels = line.Substring(split+1).Split(',');
					metadata = line.Substring(0, split).Split(',');
				}
				else
				{
					metadata = line.Split(',');
				}

				KavElement.Base baseType = KavElement.Base.Null;
				bool ro = true;
				// Only "rw" makes an object writable; any other word leaves it read-only.
				switch( metadata[3] )
				{
				case "ro":
					ro = true;
					break;
				case "rw":
					ro = false;
					break;
				default: //na
					ro = true;
					break;
				}

				// Signed widths up to 32 bits share Integer, and unsigned and enumerated ones
				// share Unsigned; an unlisted code leaves Null.
				switch( metadata[1] )
				{
				case "i8":
				case "i16":
				case "i32":
					baseType = KavElement.Base.Integer;
					break;
				case "i64":
					baseType = KavElement.Base.Integer64;
					break;
				case "u8":
				case "u16":
				case "u32":
					baseType = KavElement.Base.Unsigned;
					break;
				case "u64":
					baseType = KavElement.Base.Unsigned64;
					break;
				case "e8":
				case "e16":
				case "e32":
					baseType = KavElement.Base.Unsigned;
					break;
				case "bol":
					baseType = KavElement.Base.Boolean;
					break;
				case "str":
					baseType = KavElement.Base.String;
					break;
				case "bin":
					switch (metadata[2])
					{
					case "ip":
						baseType = KavElement.Base.IPAddress;
						break;
					case "rvn":
						baseType = KavElement.Base.Binary;
						break;
					default:
						baseType = KavElement.Base.Binary;
						break;
					}
					break;
				case "oid":
					baseType = KavElement.Base.OID;
					break;
				}

				// get info/make info
				var info = new ObjectInfo();

                uint ordering = 0;
				// An unparsable ordering stays 0, which keeps the object out of the ordering index
				// and out of SortKAVSet.
				if (UInt32.TryParse(metadata[5], out ordering)) {
					info.Ordering = ordering;
				}

				if (metadata.Length > 6 && metadata[6].StartsWith("F("))
				{
					// Trimming F, parentheses and spaces turns "F(12:3)" into "12:3", giving
					// parent 12 and bit 3; if either part fails to parse, neither is set.
					string trimmed = metadata[6].Trim(new char[] {'(', ')', ' ', 'F'});
					string[] split2 = trimmed.Split(':');
					var split2Trimmed = from x in split2 select x.Trim();

					uint parent; uint value;
					if ( UInt32.TryParse(split2Trimmed.First(), out parent) &&
						 UInt32.TryParse(split2Trimmed.Last(), out value) ) {

						info.Parent = parent;
						info.Bit = value;
					}
				}

				info.BaseType = baseType;
				info.ReadOnly = ro;

				if(labels != null)
				{
					info.enumValues = new List<Tuple<int, string>>();
					foreach( var item in labels )
					{
						// A label "Off":0 gives value 0 and the name Off once the quotes are
						// trimmed; a label without a colon, or with a non-numeric value, throws.
						string name = item.Split(':').First();
						string value = item.Substring(name.Length+1).Trim();

                        info.enumValues.Add(new Tuple<int,string>(Convert.ToInt32(value), name.Trim(new char[] {' ', '\"'})));
					}
				}

                Add(metadata[0], info);
			}

			UpdateObjectIndex();

            return false;
		}

		/// <summary>
		/// Hides the base lookup so that keys are normalised through WithIndex first.
		/// </summary>
		public new bool ContainsKey(ObjectName id)
		{
			return base.ContainsKey(id.WithIndex);
		}

		public bool TryGetValue(ObjectName nme, out ObjectInfo info)
		{
			return base.TryGetValue(nme.WithIndex, out info);
		}

		public bool GetReadOnly(ObjectName id)
		{
			ObjectInfo info;

			if (TryGetValue(id, out info)) {
				return info.ReadOnly;
			}

			return true;
		}

		public KavElement.AccessType GetAccess(ObjectName id, int dev = 0)
		{
			ObjectInfo info;

			if (TryGetValue(id, out info)) {
				return info.GetAccess(dev);
			}

			return KavElement.AccessType.None;
		}

		/// <summary>
		/// Matches a label case-insensitively under the current culture, otherwise parses val as a
		/// number, and otherwise returns 0; "5" with no matching label gives 5.
		/// </summary>
		public uint EnumtoValue(ObjectName id, string val)
		{
			ObjectInfo info;

			if( TryGetValue(id, out info) && info.enumValues != null ) {
				Tuple<int, string> match;
				match = info.enumValues.FirstOrDefault(x => x.Item2.Equals(val, StringComparison.CurrentCultureIgnoreCase));

				if(match != null) {
                    return (uint)match.Item1;
                }
			}

			uint idx;
			if(UInt32.TryParse(val, out idx))
			{
                return idx;
			}
			return 0;
		}

		public string ValueToEnum(ObjectName id, int idx)
		{
			ObjectInfo info;

			if (TryGetValue(id, out info) && info.enumValues != null)
			{
                Tuple<int, string> match;
                match = info.enumValues.FirstOrDefault(x => x.Item1 == idx);

                if (match != null)
                {
                    return match.Item2;
                }
			}

			return idx.ToString();
		}

		public KavElement.Base GetBaseType(ObjectName id)
		{
			ObjectInfo info;

			if( TryGetValue(id, out info) ) {
				return info.BaseType;
			}

			return KavElement.Base.Null;
		}

		public System.Type GetType(ObjectName id)
		{
			ObjectInfo info;

			if( TryGetValue(id, out info) ) {
				return info.ManagedType;
			}

			return null;
		}

		/// <summary>
		/// Keeps only elements with known metadata, an ordering from 1 to 0xFFFF and, if filter is
		/// set, ReadWrite access for their sub-device. The sub-device index goes in the top byte,
		/// so ordering 0x12 on sub-device 2 sorts as 0x02000012, after all of sub-device 1. A
		/// repeated ordering and sub-device makes SortedList.Add throw.
		/// </summary>
		public List<KeyValuePair<String, KavElement>> SortKAVSet(KavSet input, bool filter)
		{
			SortedList<uint, KeyValuePair<String, KavElement>> temp = new SortedList<uint, KeyValuePair<String, KavElement>>();

			foreach (var o in input)
			{
				uint ordering = o.Value.Tag;
				ObjectName name = new ObjectName(o.Key);

				ObjectInfo info;
				if (TryGetValue(name.WithIndex, out info))
				{
                    if (!filter || info.GetAccess(name.SubDeviceIndex) == KavElement.AccessType.ReadWrite)
                    {
                        if (info.Ordering > 0 && (info.Ordering & 0xffff0000) == 0)
                        {
                            ordering = info.Ordering;
                            ordering |= (uint)(name.SubDeviceIndex << 24);
                            temp.Add(ordering, new KeyValuePair<String, KavElement>(o.Key, o.Value));
                        }
                    }
				}
			}

			return new List<KeyValuePair<string, KavElement>>(temp.Values);
		}

        /// <summary>
        /// Only element 9 varies; any method other than MD5 or SHA gives 1, and each call returns a
        /// new array.
        /// </summary>
        public static uint[] AuthMethodToOID(AuthenticationMethod auth)
        {
			uint[] OID = new uint[] { 1, 3, 6, 1, 6, 3, 10, 1, 1, 0 };

			switch (auth)
            {
            	case AuthenticationMethod.AUTH_MD5:
                	OID[9] = 2;
                	break;
            	case AuthenticationMethod.AUTH_SHA:
                	OID[9] = 3;
                	break;
            	default:
                	OID[9] = 1;
                	break;
            }

			return OID;
        }

        public static uint[] PrivMethodToOID(PrivacyMethod auth)
        {
            uint[] OID = new uint[] { 1, 3, 6, 1, 6, 3, 10, 1, 2, 0 };

            switch(auth)
            {
            	case PrivacyMethod.PRIV_DES:
                	OID[9] = 2;
                	break;
            	case PrivacyMethod.PRIV_AES:
                	OID[9] = 4;
                	break;
            	default:
                	OID[9] = 1;
                	break;
            }

			return OID;
        }

        /// <summary>
        /// Only the length and element 9 are read; the prefix is not compared.
        /// </summary>
        public static AuthenticationMethod OIDToAuthMethod(uint[] oid)
        {
			if (oid.Length < 10) {
              return AuthenticationMethod.AUTH_NONE;
            }

            switch (oid[9])
            {
                case 2:
                    return AuthenticationMethod.AUTH_MD5;
                case 3:
                    return AuthenticationMethod.AUTH_SHA;
                default:
                    return AuthenticationMethod.AUTH_NONE;
            }
        }

        public static PrivacyMethod OIDToPrivMethod(uint[] oid)
        {
            if (oid.Length < 10)
            {
                return PrivacyMethod.PRIV_NONE;
            }

            // Value 3 maps to PRIV_NONE like any unknown value.
            switch (oid[9])
            {
                case 2:
                    return PrivacyMethod.PRIV_DES;
                case 4:
                    return PrivacyMethod.PRIV_AES;
                case 3:
                default:
                    return PrivacyMethod.PRIV_NONE;
            }
        }
	}
}
