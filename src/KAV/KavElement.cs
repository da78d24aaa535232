/*
 * Holds one parameter value as a string payload plus a Base type tag, with access rights, an error
 * code, optional constraints and a device tag alongside. Typed setters and the Value setter turn a
 * managed value into a canonical payload string through set_payload, which fires ValueChanged only
 * when the text really changes. The typed getters and the Value getter parse that string back,
 * falling back to zero, false, empty or null when it does not parse. Each constructor subscribes
 * the owning KavSet's sub_value_change handler last, so later payload changes reach the set but
 * the initial value does not. CommonConstraints is a separate static lookup from parameter names
 * to fixed name-to-number tables.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace KAV {
	/// <summary>
	/// The payload string is the single store for the value. Every typed property reads it by
	/// parsing, so the same element can be read through any accessor, with fallbacks where the text
	/// does not fit that type.
	/// </summary>
	internal class KavElement
	{
		// Types.
		public enum AccessType {
			/// <summary>
			/// The numbers 0, 1 and 3 match the None, Read-only and Read/Write entries that
			/// CommonConstraints gives for the group.access parameters; ReadWrite includes the
			/// ReadOnly bit.
			/// </summary>
			None        = 0,
			ReadOnly    = 1,
			ReadWrite   = 3,
			/// <summary>
			/// These three names and Read below are aliases with the same numeric values as None
			/// and ReadOnly, so a switch can match only one name per value.
			/// </summary>
			NoAccess    = None,
			NotAccessable = None,
			NotVisible  = None,
			Read        = ReadOnly,
		};

		/// <summary>
		/// Where a value came from, or-ed together into the tag of KavSet.SetAccess; above the
		/// 16-bit object ids.
		/// </summary>
		public static class SourceSubsystem
		{
			/// <summary>
			/// Each constant is a single distinct bit (bits 20, 21 and 22), so they can be or-ed
			/// together and tested separately with a bitwise and.
			/// </summary>
			public const uint ConfigTool = 0x00100000;
			public const uint ValueSet   = 0x00200000;
			public const uint Network    = 0x00400000;
		}

        /// <summary>
        /// Selects how the payload string is parsed and which managed type Value returns.
        /// </summary>
        public enum Base
        {
            /// <summary>
            /// Zero, so a new element whose type was never set is Base.Null, and Value then returns
            /// the raw payload.
            /// </summary>
            Null        = 0,
            Boolean     = 1,
            Integer     = 2,
            Unsigned    = 3,
            Integer64   = 4,
            Unsigned64  = 5,
            Decimal     = 6,
            String      = 7,
            OID         = 8,
            Binary      = 9,
            IPAddress   = 10,      // In Java, this is type Binary with size 4, but this is inconvenient for our purposes here.
        }

        /// <summary>
        /// None is zero and is the field default; IsSet and IsError both test against it.
        /// </summary>
        public enum Error {
            None        = 0,
            NoAccess    = 1,
            NoObject    = 2,
            BadValue    = 3,
            EndOfMib    = 4,
        }

        // Properties.
        private KavSet set;
        /// <summary>
        /// A plain public delegate field rather than an event, so outside code can also assign or
        /// invoke it directly.
        /// </summary>
        public EventHandler ValueChanged;

        private uint tag;       // For instance (device-specific) keys.
        private AccessType access;
        /// <summary>
        /// Canonical text form of the value: decimal numbers, "True"/"False", dotted OIDs, or
        /// dash-separated hex bytes for Binary and IPAddress. Null means no value.
        /// </summary>
        private string payload;
        private Error error;
        private Base baseType;
        /// <summary>
        /// Not consulted by any getter or setter here; it is only carried along and copied.
        /// </summary>
        private KavConstraints constraints;
        /// <summary>
        /// Set true by every set_payload call, even one with a null payload; only the constructors
        /// set it false.
        /// </summary>
        private bool hasValue;

        // Constructors.
        // =============

        // Create element as a copy of an existing one, wrapped in a new set.
        public KavElement(KavSet set_, KavElement cpy) {
            // Assigning null through Value stores a null payload under Base.Null and marks
            // hasValue true, so the next line resets it. No handler is wired yet, so nothing
            // fires.
            if (cpy == null) {
                this.Value = cpy;
                hasValue = false;
            } else {
                access = cpy.access;
                if (cpy.payload != null) {
                    // Builds a separate string instance from the source's characters rather than
                    // sharing the reference.
                    this.payload = new string(cpy.payload.ToCharArray());
                } else {
                    this.payload = null;
                }
                error = cpy.error;
                baseType = cpy.baseType;
                // The copy keeps the source's tag and constraints, but not its ValueChanged
                // subscribers; only the new set's handler is added below.
                constraints = cpy.constraints;
                tag = cpy.tag;
                hasValue = cpy.hasValue;
            }
            set = set_;
            // Wire up the "value changed" event to the wrapping set, in case the element changes later 
            if (this.set != null) {
                // Runs after all field assignments, so building the element never notifies the
                // set.
                ValueChanged += new EventHandler(this.set.sub_value_change);
            }
        }

        // Create element from a single value. Given that many Kav parameters are enumerated (and thus sent
        // and received as integers rather than numeric strings), this is the most important constructor.
        public KavElement(KavSet set_, object newValue) {
            // Value runs before set is assigned and before the handler is wired, so this initial
            // assignment never reaches the set. A KavElement argument copies that element's type,
            // access, error, tag and payload.
            this.Value = newValue;
            set = set_;
            this.constraints = null;
            // Overrides the true that set_payload leaves behind, so an element built from null
            // reports no value.
            hasValue = (newValue != null);
            // Wire up the "value changed" event to the wrapping set, in case the element changes later 
            if (this.set != null) {
                ValueChanged += new EventHandler(this.set.sub_value_change);
            }
        }

        // Create a new element with no value, but with an error.
        public KavElement(KavSet set_, Error err) {
            // No payload and a nonzero err make IsError true; err of Error.None leaves both IsSet
            // and IsError false.
            payload = null;
            error = err;
            baseType = Base.Null;
            constraints = null;
            hasValue = false;
            set = set_;
            // Wire up the "value changed" event to the wrapping set, in case the element changes later 
            if (this.set != null) {
                ValueChanged += new EventHandler(this.set.sub_value_change);
            }
        }

        /// <summary>
        /// Called only from set_payload after a change, with this element as sender.
        /// </summary>
        protected virtual void OnValueChanged(EventArgs e)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            EventHandler handler = ValueChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        // Accessors/Mutators
        public AccessType Access {
            get { return access; }
            set { access = value; }
        }

        public String AccessString {
            get {
                switch (access) {
                    case AccessType.ReadOnly:  return "ro";
                    case AccessType.ReadWrite: return "rw";
                    // Any value other than 1 or 3 maps to "none", including an undefined value
                    // such as 2.
                    default:                   return "none";
                };
            }
        }

        public uint Tag {
            get { return tag; }
            set { tag = value; }
        }

        public Base BaseType {
            get { return baseType; }
            set { baseType = value;  }
        }

        /// <summary>
        /// Base.Null and any undefined Base value give null.
        /// </summary>
        public Type ManagedType {
            get {
                switch (baseType) {
                    case Base.Boolean:      return typeof(Boolean);
                    case Base.Integer:      return typeof(int);
                    case Base.Unsigned:     return typeof(uint);
                    case Base.Integer64:    return typeof(Int64);
                    case Base.Unsigned64:   return typeof(UInt64);
                    case Base.Decimal:      return typeof(decimal);
                    case Base.Binary:       return typeof(byte[]);
                    case Base.IPAddress:    return typeof(System.Net.IPAddress);
                    case Base.OID:          return typeof(UInt32[]);
                    case Base.String:       return typeof(String);
                    default:                return null;
                }
            }
        }

        // Constraints limit the allowable range of values, but are not information for the
        // user to see (unless the device complains about a bad value). 
        public KavConstraints Constraints {
            get { return constraints; }
            set { constraints = value; }
        }

        // Get the value in the natural type for the Base type.
        public Object Value {
            get {
                // Each numeric case returns a zero of its own boxed type when the payload is null
                // or does not parse. For example, an Integer payload of "abc" returns int 0, not
                // the text.
                switch (baseType) {
                    case Base.Boolean: {
                        Boolean result;
                        // Parsing is case-insensitive, so a payload of "true" or "TRUE" returns
                        // true.
                        if (payload != null && Boolean.TryParse(payload, out result)) return result; else return false;
                    }

                    case Base.Integer: {
                        int result;
                        if (payload != null && int.TryParse(payload, out result)) return result; else return 0;
                    }

                    case Base.Unsigned: {
                        uint result;
                        if (payload != null && uint.TryParse(payload, out result)) return result; else return (uint)0;
                    }

                    case Base.Integer64: {
                        Int64 result;
                        if (payload != null && Int64.TryParse(payload, out result)) return result; else return 0L;
                    }

                    case Base.Unsigned64: {
                        UInt64 result;
                        if (payload != null && UInt64.TryParse(payload, out result)) return result; else return (UInt64)0;
                    }

                    case Base.Decimal: {
                        decimal result;
                        if (payload != null && Decimal.TryParse(payload, out result)) return result; else return 0M;
                    }

                    case Base.Binary:
                        return this.ByteArray;

                    // IPAddress gives the raw address bytes here, the same as Binary; the String
                    // and IPv4 properties build the IPAddress object.
                    case Base.IPAddress:
                        return this.ByteArray;

                    case Base.OID:
                        return this.OID;

                    // Covers String and Null, returning the stored text as is, possibly null.
                    default:
                        return payload;
                }
            }

            set {
                // The type checks run in this order, and the first match decides the Base type.
                // The chosen type and the value's ToString text then go through set_payload.
                if (value != null) {
                    // Copies the other element's fields in place and re-stores its payload, so
                    // ValueChanged fires only if the payload text differs. hasValue becomes true
                    // even if the source had none.
                    if (value is KavElement) {
                        this.access = ((KavElement)value).access;
                        this.error = ((KavElement)value).error;
                        this.baseType = ((KavElement)value).baseType;
                        this.constraints = ((KavElement)value).constraints;
                        this.tag = ((KavElement)value).tag;
                        if (((KavElement)value).payload != null) {
                            this.set_payload(this.baseType, ((KavElement)value).payload);
                        } else {
                            this.set_payload(this.baseType, null);
                        }
                        return;
                    } else if (value is int || value is Int16 || value is SByte) {
                        this.baseType = Base.Integer;
                    } else if (value is uint || value is UInt16 || value is Byte) {
                        this.baseType = Base.Unsigned;
                    } else if (value is Int64) {
                        this.baseType = Base.Integer64;
                    } else if (value is UInt64) {
                        this.baseType = Base.Unsigned64;
                    } else if (value is Boolean) {
                        this.baseType = Base.Boolean;
                    } else if (value is decimal) {
                        this.baseType = Base.Decimal;
                    } else if (value is double) {
                        this.baseType = Base.Decimal;
                    } else if (value is System.Net.IPAddress) {
                        this.baseType = Base.IPAddress;
                    } else if (value is byte[]) {
                        if (this.baseType != Base.Binary && this.baseType != Base.IPAddress) {
                            this.baseType = Base.Binary;
                        }
                        ByteArray = (byte[])value;
                        return;
                    } else if (value is uint[]) {
                        this.OID = (uint[])value;
                        return;
                    } else {
                        // Any other type, including string and char, falls back to its ToString
                        // text.
                        this.baseType = Base.String;
                    }
                    set_payload(this.baseType, value.ToString());
                    return;
                }
                // A null value keeps the current Base type and clears the payload; this still
                // counts as a change if a payload was there.
                set_payload(this.baseType, null);
            }
        }

        // Checks for a value.
        public Boolean HasValue {
            get { return hasValue; }
        }

        /// <summary>
        /// True only when text is stored and no error is recorded. An element with an error but
        /// leftover payload is neither set nor error.
        /// </summary>
        public Boolean IsSet() {
            return (payload != null && error == Error.None);
        }

        public Boolean IsValid {
            get { return IsSet(); }
        }

        /// <summary>
        /// True only for an error element with no payload, as built by the error constructor.
        /// </summary>
        public Boolean IsError() {
            return (payload == null && error != Error.None);
        }

        /// <summary>
        /// The single write path for the payload. It normalises the text by type, stores it with
        /// the type, and reports whether the text differs from before.
        /// </summary>
        public Boolean set_payload(Base tpe, String newPayload) {
		    if (tpe == Base.IPAddress && newPayload != null) {
                IPAddress addr;
                if (IPAddress.TryParse(newPayload, out addr)) {
                    // BitConverter writes uppercase hex bytes joined by dashes, the form the
                    // ByteArray getter parses. Text that is not an address is stored unchanged.
                    newPayload = BitConverter.ToString(addr.GetAddressBytes());
                }
            } else if (tpe == Base.Boolean && newPayload != null) {
                Boolean result;
                if (Boolean.TryParse(newPayload, out result)) {
                    newPayload = result.ToString();
                }
            }

            // Truncates at the first NUL, so "abc\0def" is stored as "abc"; a string starting with
            // NUL becomes "".
            if (tpe == Base.String && newPayload != null) {
                int index = newPayload.IndexOf('\0');
                if (index >= 0) {
                    newPayload = newPayload.Substring(0, index);
                }
            }
            // String != compares content, so writing the same text again does not count as a
            // change.
            var changed = (payload != newPayload);
            // Type and hasValue are updated even when the text is unchanged, so a retyping write
            // with identical text raises no event.
            hasValue = true;
            baseType = tpe;
            payload = newPayload;

            // Fires after the fields are updated, so handlers see the new payload.
            if (changed) { 
                this.OnValueChanged(new EventArgs());
            }
            return changed;
        }

        public Boolean Bool {
            get
            {
                // Returns false for null or unparseable text, such as "1" or "yes".
                Boolean result = false;
                if (payload != null && Boolean.TryParse(payload, out result))  { return result; }
                return false;
            }
            set {
                set_payload(Base.Boolean, value.ToString());
            }
        }

        public UInt32 UInt32 {
            get
            {
                UInt32 result = 0;
                // A null payload skips parsing and returns 0. Unparseable text, including
                // negatives like "-5", falls to the boolean check below.
                if (payload != null && !UInt32.TryParse(payload, out result)) { 
                    // "True" gives 1, while "False" and any other unparseable text give 2.
                    return Bool ? (UInt32)1 : (UInt32)2;   // Support old (broken) integers that were sent as numbers.
                }
                return result;
            }
            set {
                set_payload(Base.Unsigned, value.ToString());
            }
        }

        public int Int32 {
            get {
                int result = 0;
                // Same fallback as UInt32: a null payload gives 0, "True" gives 1, and other
                // unparseable text such as "2.5" gives 2.
                if (payload != null && !int.TryParse(payload, out result)) {
                    return Bool ? 1 : 2;   // Support old (broken) integers that were sent as numbers.
                }
                return result;
            }
            set {
                set_payload(Base.Integer, value.ToString());
            }
        }

        public UInt64 UInt64 {
            get {
                UInt64 result;
                // Null or unparseable text gives 0; there is no boolean fallback here.
                if (payload != null && UInt64.TryParse(payload, out result)) { return result; }
                return 0;
            }
            set {
                set_payload(Base.Unsigned64, value.ToString());
            }
        }

        public Int64 Int64 {
            get {
                Int64 result = 0;
                if (payload != null && Int64.TryParse(payload, out result)) { return result; }
                return 0;
            }
            set {
                set_payload(Base.Integer64, value.ToString());
            }
        }

        /// <summary>
        /// Reads any numeric text; the setter stores it as Base.Decimal, so no separate double type
        /// appears in BaseType.
        /// </summary>
        public double Double {
            get {
                double result = 0;
                if (payload != null && Double.TryParse(payload, out result)) { return result; }
                return 0;
            }
            set {
                set_payload(Base.Decimal, value.ToString());
            }
        }

        public decimal Decimal {
            get {
                decimal result = 0;
                if (payload != null && decimal.TryParse(payload, out result)) { return result; }
                return 0;
            }
            set {
                set_payload(Base.Decimal, value.ToString());
            }
        }

        public String String {
            get {
                // Null reads as "" rather than null, unlike Value.
                if (payload == null) return "";
                else if (this.BaseType == Base.IPAddress) {
                    return new IPAddress(this.ByteArray).ToString();
                } else {
                    return payload;
                }
            }
            set { set_payload(Base.String, value); }
        }

        public IPAddress IPv4 {
            // Reads the bytes whatever the Base type is, so it throws the same way for payloads
            // that do not decode to 4 or 16 bytes.
            get { return new IPAddress(this.ByteArray); }
            // Goes through ByteArray, so the type becomes Binary unless it was already IPAddress.
            set { this.ByteArray = value.GetAddressBytes(); }
        }

        public UInt32[] OID {
            get {
                if (payload == null) return null;
                else {
                    int i = 0;
                    int dot = 0;
                    // The capacity is only a size hint; the list grows as needed.
                    var l = new List<UInt32>((payload.Length + 1) / 3);
                    do {
                        String token;
                        if ((dot = payload.IndexOf('.', i)) < 0) {
                            token = payload.Substring(i);
                        } else {
                            token = payload.Substring(i, dot - i);
                        }
                        UInt32 byteVal;
                        // Tokens that are not unsigned numbers are dropped, so "1..3" gives {1,
                        // 3}. Text with no number at all gives an empty array.
                        if (UInt32.TryParse(token, out byteVal)) l.Add(byteVal);
                        i = dot + 1;
                    } while (dot != -1);
                    return l.ToArray();
                }
            }
            set {
                // Count() is the LINQ extension, so any UInt32 array works.
                if (value.Count() > 0) {
                    var sb = new StringBuilder();
                    foreach (UInt32 num in value) {
                        sb.Append("."); sb.Append(num);
                    }
                    // Each number gets a leading dot and the first dot is cut off. For example,
                    // {1, 3, 6} builds ".1.3.6" and stores "1.3.6".
                    set_payload(Base.OID, sb.ToString(1, sb.Length - 1)); 
                } else {
                    // An empty array is stored as the single digit "0", which reads back as {0}.
                    set_payload(Base.OID, new string('0', 1));
                }
            }
        }

        public byte[] ByteArray {
            get {
                int i = 0;
                int dash = 0;

                // Null and empty text both give an empty array, never null.
                if (payload == null || payload == "") return new byte[0];

                // Dash hex uses three characters per byte minus the last dash. For example,
                // "C0-A8-01-01" has 11 characters, so (11 + 1) / 3 = 4.
                var l = new List<byte>((payload.Length + 1) / 3);
                do {
                    String token;
                    if ((dash = payload.IndexOf('-', i)) < 0) {
                        token = payload.Substring(i);
                    } else {
                        token = payload.Substring(i, dash - i);
                    }
                    byte byteVal;
                    // Tokens are parsed as hex with the invariant culture; tokens that fail are
                    // skipped rather than becoming zero.
                    if (byte.TryParse(token, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out byteVal)) l.Add(byteVal);
                    i = dash + 1;
                } while (dash != -1);
                return l.ToArray();
            }
            set {
                // Keeps IPAddress or Binary when already set; any other type, including Null,
                // becomes Binary.
                var btype = this.baseType;
                if (this.baseType != Base.Binary && this.baseType != Base.IPAddress) {
                    btype = Base.Binary;
                }
                // An empty array produces "", which the getter reads back as an empty array.
                set_payload(btype, BitConverter.ToString(value));
            }
        }

        // Here are hard-coded constraints for some Kav parameters. These constraints are based on the
        // assumption that constrained values are displayed as a drop-down or combo box.
        public static KavConstraints CommonConstraints(String arrayBase) {
            // Stays null for any name not listed, so callers must handle a null result.
            KavConstraints constraints = null;

            // Matching is exact and case-sensitive. Several names share one table, and a new
            // KavConstraints is built on every call.
            switch (arrayBase) {
                // Enums for password options. We need this so the webUI knows what new user options are valid.
                case "system.security_policy.password_count":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> { { "one", 1 }, { "two", 2 } } 
                    };
                    break;

                // Enums for authentication and privacy. We need this so the webUI knows what new user options are valid.
                case "user.own.auth_method":
                case "user.own.new_auth_method":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> { { "none", 0 }, { "md5", 1 }, { "sha", 2 }, { "any", 3 } } 
                    };
                    break;
                case "user.own.priv_method":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> { { "none", 0 }, { "des", 1 }, { "aes", 2 }, { "any", 3 } } 
                    };
                    break;

                // These values for sync source and clock state reflect the documentation but do not match
                // the legacy webUI.
                case "clock.source":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> { 
                            { "none", 0 }, { "GPS", 1 }, { "IRIG-B", 2 }, { "PTP", 3 }, { "NTP", 4 }, { "TEST", 5 }, { "PEER", 6 } 
                        }
                    };
                    break;
                case "clock.state":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> { { "out of sync", 0 }, { "holdover", 1 }, { "in sync", 2 } } 
                    };
                    break;
                case "clock.accuracy":
                case "source.ptp.accuracy":
                case "source.ntp.accuracy":
                case "source.trimble.accuracy":
                case "source.peer.accuracy":
                case "source.irig.accuracy":
                case "source.test.accuracy":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> { 
                            { "1 nS", 0 },   { "10 nS", 1 },  { "25 nS", 2 },   { "100 nS", 3 }, { "250 nS", 4 },
                            { "1 uS", 5 },   { "2.5 uS", 6 }, { "10 uS", 7 },   { "25 uS", 8 },  { "100 uS", 9 },
                            { "250 uS", 10 },{ "1 mS", 11 },  { "2.5 mS", 12 }, { "10 mS", 13 }, { "25 mS", 14 }, 
                            { "100 mS", 15 },{ "250 mS", 16 },{ "1 S", 17 },    { "10 S", 18 }, { "BAD", 19 } 
                        } 
                    };
                    break; 
                 
                // Local time ldt_on/ldt_off day and month.
                case "localtime.ldt_on.day_of_week":
                case "localtime.ldt_off.day_of_week":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> { 
                            { "Fixed Date", 0 }, { "Sunday", 1 }, { "Monday", 2 }, { "Tuesday", 3 }, { "Wednesday", 4 }, 
                            { "Thursday", 5 },   { "Friday", 6 }, { "Saturday", 7 } 
                        } 
                    }; 
                    break;      
                case "localtime.ldt_on.month":
                case "localtime.ldt_off.month":
                case "input.irig.afnor.month":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> { 
                            { "January", 1 }, { "February", 2 }, { "March", 3 },      { "April", 4 }, 
                            { "May", 5 },     { "June", 6 },     { "July", 7 },       { "August", 8 }, 
                            { "September", 9},{ "Octobe", 10 },  { "November", 11 }, { "December", 12 }
                        }
                    }; 
                    break;

                // GPS status.
                case "test.gps.status":
                case "gps.status":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> { 
                            { "Overdetermined", 0 }, { "Doing Fixes", 1 }, { "Acquiring", 2 }, { "Bad Geometry", 3 } 
                        }
                    }; 
                    break;

                // PTP Port enumerations. In this case, we assume that the values in the control are in the row [n]
                // that we want to operate on, rather than querying them for the current row value.
                case "ptp.port.transport":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> { { "Ethernet (Layer 2)", 1 }, { "UDP (Layer 4)", 2 } }
                    }; 
                    break;
                case "ptp.port.delay_mechanism":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> { { "End-to-End (E2E)", 1 }, { "Peer-to-Peer (P2P)", 2 } }
                    }; 
                    break;
                case "ptp.port.profile_id":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> { 
                            { "Default", 0 }, { "Power", 1 }, { "AS", 2 }, { "LXI", 3 }, { "Telecom", 4 } 
                        }
                    }; 
                    break;
                // The two numbers here are not consecutive, so code must use the table rather than
                // treating the values as indexes.
                case "ptp.degredation_mode":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> { { "Alternative A", 46 }, { "Alternative B", 181 } }
                    }; 
                    break;

                // Plug-in output constraints.
                case "output.plugin.type":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string,int> { 
                            { "TTL", 0 }, { "SERIAL", 4}, { "HV-MOSFET", 5},
                            { "AM-IRIG (Passive)", 8}, { "None", 12}, { "AM-IRIG (Active)", 13}
                        } 
                    }; 
                    break;
                // The numbers are listed out of order and include 128 and 135; lookups go by name
                // or by value, not by position.
                case "subscription.type":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> {
                            { "SNMPv1 (TTM compatable)", 128}, { "SNMPv1", 0}, { "SNMPv2", 1},
                            { "SNMPv3", 3 }, { "Syslog", 7}, { "Syslog (TTM compatable)", 135}
                        } 
                    }; 
                    break;

                // Output formatting constraints.
                case "output.type":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string,int> {
                            { "Programmable Pulse", 0 }, { "IRIG-B (Stream 1)", 1 }, 
                            { "IRIG-B Modified Manchester (Stream 1)", 2 }, { "DCF-77 Emulation", 3 }, 
                            { "IRIG-B (Stream 2)", 4}, { "IRIG-B Modified Manchester (Stream 2)", 5},
                            { "Serial Strings", 6}, {  "AM-IRIG-B Modified Manchester (Stream 1)", 7}, 
                            {  "AM-IRIG-B Modified Manchester (Stream 2)", 8} 
                        } 
                    };
                    break;
                case "output.pulse.frequency_base":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string,int> { 
                            { "per-day", 0 }, { "per-hour", 1 }, { "per-minute", 2 }, { "per-second", 3} 
                        } 
                    };
                    break;
                case "serial.string":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string,int> {
                            { "GPS", 0 }, { "NGTS", 1 }, { "IRIGJ-17", 2 }, { "Solrenor-A", 3 }, { "Solrenor-B", 4 }, 
                            { "Solrenor-C", 5}, { "Solrenor-D", 6 }, { "Solrenor-E", 7 }, { "Solrenor-F", 8 }, { "GPZDA", 9 }, 
                            { "GPRMC", 10 }, { "Solrenor-G",11 }, { "Debug",12 } 
                        } 
                    };
                    break;
                case "serial.baud_rate":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string,int> {
                            { "1200", 0 }, { "2400", 1 }, { "4800", 2 }, { "9600", 3 }, { "19200", 4 }, { "38400", 5 } 
                        } 
                    }; 
                    break;
                case "serial.parity":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string,int> { 
                            { "None", 0  }, { "Odd", 1 }, { "Even", 2 } 
                        } 
                    };
                    break;

                // Source state constraints.
                case "source.ptp.state":
                case "source.ntp.state":
                case "source.trimble.state":
                case "source.peer.state":
                case "source.irig.state":
                case "source.test.state":
                    constraints = new KavConstraints {
                        values = new Dictionary<string, int> {
                            { "Offline", 0 }, { "Unsynced", 1 }, { "Available", 2 }, { "Active", 3 }
                        }
                    };
                    break;

                // User management state constraints.
                case "user.row_status":
                    constraints = new KavConstraints {
                        values = new Dictionary<string, int> {
                            { "Disabled", 0 }, { "Active", 1 }, { "Not in service", 2 }, { "Not ready", 3 }, 
                            { "Create and Go", 4 }, { "Create and Wait", 5 }, { "Destroy", 6 }
                        }
                    };
                    break;

                // Virtual sources.
                case "source.test.id":
                    constraints = new KavConstraints {
                        values = new Dictionary<string, int> { 
                            { "GPS", 1 }, { "IRIG-B", 2 }, { "PTP", 3 }, { "NTP", 4 } 
                        }
                    };
                    break;

                // User management.
                case "sub_device.access_level":
                    constraints = new KavConstraints {
                        values = new Dictionary<string, int> { 
                            { "None", 0 }, { "Device local settings", 1},  
                            { "Device local settings and own password", 2 }, { "Local and shared settings", 3 } 
                        }
                    };
                    break;
                
                // Input formatting.
                case "input.irig.afnor.dow.copper":
                case "input.irig.afnor.dow.fibre":
                    constraints = new KavConstraints {
                        values = new Dictionary<string, int> { 
                            { "Monday", 1}, { "Tuesday", 2}, { "Wednesday", 3}, { "Thursday", 4}, 
                            { "Friday", 5}, { "Saturday", 6}, { "Sunday", 7}
                        }
                    };
                    break;
                case "input.irig.ieee1344.quality.copper":
                case "input.irig.ieee1344.quality.fibre":
                    constraints = new KavConstraints {
                        values = new Dictionary<string, int> {
                            { "Good", 0 }, { "1 nS", 1 }, { "10 nS", 2}, { "100 nS", 3}, { "1 uS", 4}, { "10 uS", 5},
                            {"100 uS", 6}, { "1 mS", 7}, { "10 mS", 8}, { "100 mS", 9}, { "1 S", 10}, 
                            { "10 S", 11}, { "100 S", 12}, { "1000 S", 13}, { "10000 S", 14}, { "Bad", 15}
                        }
                    };
                    break;

                // Web access level things.
                case "group.access.clock":
                case "group.access.debug":
                case "group.access.gps":
                case "group.access.info":
                case "group.access.io":
                case "group.access.maintenance":
                case "group.access.network":
                case "group.access.notifications":
                case "group.access.ntp":
                case "group.access.ptp":
                case "group.access.security":
                case "group.access.test":
                    constraints = new KavConstraints {
                        values = new Dictionary<string, int> { 
                            { "None", 0 }, { "Read-only", 1}, { "Read/Write", 3} 
                        }
                    };
                    break;
                // None maps to 255, not 0, in this table.
                case "input.irig.best_source":
                    constraints = new KavConstraints {
                        values = new Dictionary<string, int> { 
                            { "Copper", 1}, { "Fibre", 2}, { "None", 255} 
                        }
                    };
                    break;

                // Ethernet configuration
                case "eth.mode":
                    constraints = new KavConstraints {
                        values = new Dictionary<string, int> { 
                            { "10 Mbit Half-Duplex", 0}, { "100 MBit Half-Duplex", 1}, { "10 MBit Full-Duplex", 2},
                            { "100 MBit Full-Duplex", 3}, { "Auto-Negotiate", 4}
                        }
                    };
                    break;

                // IPv4 address mode.
                case "ipv4.address_mode":
                    constraints = new KavConstraints { 
                        values = new Dictionary<string, int> { 
                            { "Fixed", 1}, { "Auto-DHCP", 2}, { "Auto-Link Local", 3} 
                        }
                    };
                    break;

                // GNSS constellation
                case "gps.constellation":
                    constraints = new KavConstraints {
                        values = new Dictionary<string, int> { 
                            { "GPS", 1}, { "GLONASS", 2}, { "GPS+GLONASS", 3}
                        }
                    };
                    break;

                // The host subdevice detects and reports our device type here.
                case "host.kind":
                    constraints = new KavConstraints {
                        values = new Dictionary<string, int> { 
                            { "TTM01E", 1}, { "TCG01E", 2}, { "NTS02E", 3}, { "OTCCM300", 4}, { "OTCCM400", 5},
                            { "OTCCM200", 6}, { "GEC", 7}, { "TCG02E_MPH", 8}, { "TCG08E", 9}, { "TCG02E_T1E1", 10},
                            { "TCG02E", 11}, {"N1", 12}, {"TNCGE", 13}, {"NTSV2", 14}, {"TCG01G", 15}, {"TCG02G", 16},
                            {"TCG02G_T1E1", 17}, {"TCG02G_MPH", 18}
                        }
                    };
                    break;

                // User.state
                case "user.state":
                    constraints = new KavConstraints {
                        values = new Dictionary<string, int> { 
                            { "InActive", 0}, { "Active", 1}, { "Initialise", 253}, { "Delete", 254}, 
                            { "Reset-Password", 255}
                        }
                    };
                    break;
            }
            // Returns the table built by the matched case, or null when no case matched.
            return constraints;
        }
	}
}
