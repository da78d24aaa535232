/*
 * Converts a time-server unit's raw configuration and status blocks to and from KavSet key/value
 * sets, for either of two byte layouts chosen by the legacy flag. A static field table inside
 * ConfigAccessor maps each key to a big-endian offset in both layouts. binary_to_config copies the
 * directly mapped fields, unpacks flag bytes, pulse bytes, time offsets and version bytes into
 * named keys, and records the detected unit kind on the instance. config_to_binary decodes the
 * input first, overlays the requested changes, writes plain fields directly and repacks shared
 * flag bytes, then decodes the result again to refresh that instance state. binary_to_status
 * parses a separate status block and reads the unit kind left by the last config decode, so a
 * unit's config should be decoded before its status.
 */
using KAV;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Comms
{
    /// <summary>
    /// Per-unit state lives on the instance: the layout choice, the detected kind, the TTM flag and
    /// the dual-supply flag. binary_to_config sets the last three, and config_to_binary and
    /// binary_to_status read them, so one instance serves one unit and its results depend on which
    /// config block it decoded last.
    /// </summary>
    class RCMTranslator
    {
        /// <summary>
        /// binary_to_config publishes the chosen member as host.kind, and config_to_binary reads
        /// host.kind back as this enum to decide which function-byte bits to set.
        /// </summary>
        enum UnitKind
        {
            /// <summary>
            /// Numbering starts at 1, so TTM, OTCCM300 and N1 carry the same numbers (1, 4 and 12)
            /// as the raw unit-kind byte that identifies them; every other member is inferred from
            /// function-byte bits.
            /// </summary>
            TTM = 1,
            TCG01E,
            NTS,
            OTCCM300,
            OTCCM400,
            OTCCM200,
            GEC,
            TCG02E_MPH,
            TCG08E,
            TCG02E_T1E1,
            TCG02E,
            N1,
            TNCGE,
            NTSV2,
            TCG01G,
            TCG02G,
            TCG02G_T1E1,
            TCG02G_MPH
        }

        /// <summary>
        /// Bits of the security options byte. Decoding exposes enable, password change and write
        /// check; encoding rewrites only the low two bits and keeps the rest of the byte.
        /// </summary>
        private const byte RCM_SECURITY_BLOCK_BROADCASTS = 0x08;
        private const byte RCM_SECURITY_WRITE_CHECK = 0x04;
        private const byte RCM_SECURITY_PASSWORD_CHANGE = 0x02;
        private const byte RCM_SECURITY_ENABLE = 0x01;

        /// <summary>
        /// Bits of the licence byte. A clear NTP or PTP bit makes binary_to_config delete every
        /// ntp. or ptp. key from its result, not only the licence key.
        /// </summary>
        private const byte RCM_LICENSE_NTP = 0x80;
        private const byte RCM_LICENSE_PTP = 0x40;
        private const byte RCM_LICENSE_PTP_DEBUG = 0x01;

        /// <summary>
        /// Bits of the NTP flags byte. Encoding changes each one through bc, so any other bits
        /// stored in the byte survive a write.
        /// </summary>
        private const byte RCM_NTP_ENABLE = 0x04;
        private const byte RCM_NTP_SUPPRESS_NULL_TIMESTAMPS = 0x02;
        private const byte RCM_NTP_USE_MD5 = 0x01;

        /// <summary>
        /// Bits of the first PTP flags byte. Peer-to-peer maps to delay mechanism 2 (otherwise 1),
        /// layer 2 maps to transport 1 (otherwise 2), and the low bit tells the decoder that the
        /// second flags byte is valid.
        /// </summary>
        private const byte RCM_PTP_TWO_STEP = 0x80;
        private const byte RCM_PTP_SLAVE_ONLY = 0x40;
        private const byte RCM_PTP_PEER_TO_PEER = 0x20;
        private const byte RCM_PTP_LAYER2 = 0x10;
        private const byte RCM_PTP_ACTIVE = 0x08;
        private const byte RCM_PTP_OFFSET = 0x04;
        private const byte RCM_PTP_MACADDR = 0x02;
        private const byte RCM_PTP_MORE = 0x01;

        /// <summary>
        /// Bits of the second PTP flags byte, which only the newer layout has. The decoder treats
        /// the whole byte as zero unless RCM_PTP_MORE is set in the first byte, and the encoder
        /// sets that bit whenever this byte is non-zero.
        /// </summary>
        private const byte RCM_PTP_PDELAY_ALTERNATIVE = 0x01;
        private const byte RCM_PTP_ALT_OFFSET_ENABLE = 0x02;
        private const byte RCM_PTP_ALT_OFFSET_REQUIRE = 0x04;
        private const byte RCM_PTP_ALT_OFFSET_AUTO = 0x08;
        private const byte RCM_PTP_ALT_OFFSET_UTC_RELATIVE = 0x10;
        private const byte RCM_PTP_ALT_OFFSET_UTC_TIME = 0x20;
        private const byte RCM_PTP_C37_238_TLV_REQUIRE = 0x40;
        private const byte RCM_PTP_MOON_PHASE_ENABLE = 0x80;
        /// <summary>
        /// Raw pulse bytes for one hardware output while decoding. The defaults equal the layout
        /// defaults, so a pulse whose bytes are never read decodes as frequency base 3, frequency
        /// 1, offset 0: day, hour and minute have bit 6 set and second does not.
        /// </summary>
        private class Pulse { public byte hundredth, day = 255, hour = 255, minute = 255, second = 1; }
        /// <summary>
        /// Pulse bytes being built for writing; convert_pulse_spec fills it from a frequency base,
        /// a count and an offset.
        /// </summary>
        private class OldPulseSpec
        {
            public byte hundredth, day = 255, hour = 255, minute = 255, second = 255;
            /// <summary>
            /// Sets every unit coarser than the frequency base to 255 and the rest to 0. The 255
            /// bytes have bit 6 set, which is how the decoder skips past them. For base 2, day and
            /// hour become 255 while minute, second and hundredth start at 0.
            /// </summary>
            public OldPulseSpec(byte freqBase)
            {
                day = (freqBase >= 1) ? (byte)255 : (byte)0;
                hour = (freqBase >= 2) ? (byte)255 : (byte)0;
                minute = (freqBase >= 3) ? (byte)255 : (byte)0;
                second = (freqBase >= 4) ? (byte)255 : (byte)0;
                hundredth = (freqBase >= 5) ? (byte)255 : (byte)0;
            }
        }

        /// <summary>
        /// Describes one exposed key: its value type, the block it belongs to, and whether writes
        /// to it are refused. readOnly sets the access flag set_access puts on decoded values, and
        /// it drives the skip in config_to_binary's key loop.
        /// </summary>
        public class RCMObject
        {
            public enum DataSet { CONFIG, STATUS, LICENSE, RESET, TIME, PASSIVE };
            public KavElement.Base typeHint;
            public bool readOnly;
            public DataSet dataSet;

            public RCMObject(KavElement.Base type, DataSet dataset, bool ro)
            {
                typeHint = type;
                readOnly = ro;
                dataSet = dataset;
            }

            /// <summary>
            /// Maps the base type to the CLR type of the value. IP addresses are carried as raw
            /// byte arrays, the same as Binary, and any base not listed falls back to int.
            /// </summary>
            public Type type
            {
                get
                {
                    switch (typeHint)
                    {
                        case KavElement.Base.Binary: return typeof(byte[]);
                        case KavElement.Base.Boolean: return typeof(bool);
                        case KavElement.Base.Decimal: return typeof(decimal);
                        case KavElement.Base.Integer: return typeof(int);
                        case KavElement.Base.Integer64: return typeof(long);
                        case KavElement.Base.IPAddress: return typeof(byte[]);
                        case KavElement.Base.String: return typeof(string);
                        case KavElement.Base.Unsigned: return typeof(uint);
                        case KavElement.Base.Unsigned64: return typeof(ulong);
                        default: return typeof(int);
                    }
                }
            }
        }

        /// <summary>
        /// Storage forms a layout field can take. Byte, SByte, UInt16, Int16, UInt32, Int32, UInt24
        /// and IPV4 have fixed sizes of 1, 1, 2, 2, 4, 4, 3 and 4 bytes. The string and binary
        /// forms take their size from the length given when the field is registered.
        /// </summary>
        private enum ConfigType
        {
            Byte, SByte, UInt16, Int16, UInt32, Int32, UInt24,
            SString, ZString, ZBinary, Binary,
            IPV4
        }

        /// <summary>
        /// One entry of the layout table. offset is the byte position in the newer layout and
        /// offsetL the position in the legacy one; -1 in offsetL means the field does not exist in
        /// the legacy layout.
        /// </summary>
        private class ConfigField
        {
            public int offset, offsetL, length;
            public ConfigType type;
            public object defaultValue;

            public ConfigField(ConfigType type_, int offset_, int offsetL_, object defaultValue_, int length_)
            {
                offset = offset_;
                offsetL = offsetL_;
                length = length_;
                type = type_;
                defaultValue = defaultValue_;
            }

            /// <summary>
            /// Registers key at the current positions of both layouts, advances both counters by
            /// the field's size, and returns that size. Passing a scratch variable holding -1 as
            /// offsetL records the field as legacy-absent while the real legacy counter stays put.
            /// The scratch variable is advanced as well, so callers reset it to -1 before each
            /// reuse. A repeated key makes Dictionary.Add throw.
            /// </summary>
            public static int add(Dictionary<string, ConfigField> dict,
                string key, ConfigType type,
                ref int offset, ref int offsetL,
                object def, int length = 0)
            {
                const int BYTE_SIZE = 1;
                const int UINT16_SIZE = 2;
                const int UINT24_SIZE = 3;
                const int UINT32_SIZE = 4;
                const int IPV4_SIZE = 4;
                int incr = 0;
                switch (type)
                {
                    case ConfigType.Byte:
                    case ConfigType.SByte:
                        dict.Add(key, new ConfigField(type, offset, offsetL, def, BYTE_SIZE));
                        incr = BYTE_SIZE;
                        break;
                    case ConfigType.UInt16:
                    case ConfigType.Int16:
                        dict.Add(key, new ConfigField(type, offset, offsetL, def, UINT16_SIZE));
                        incr = UINT16_SIZE;
                        break;
                    case ConfigType.UInt32:
                    case ConfigType.Int32:
                        dict.Add(key, new ConfigField(type, offset, offsetL, def, UINT32_SIZE));
                        incr = UINT32_SIZE;
                        break;
                    case ConfigType.UInt24:
                        dict.Add(key, new ConfigField(type, offset, offsetL, def, UINT24_SIZE));
                        incr = UINT24_SIZE;
                        break;
                    case ConfigType.IPV4:
                        dict.Add(key, new ConfigField(type, offset, offsetL, def, IPV4_SIZE));
                        incr = IPV4_SIZE;
                        break;
                    case ConfigType.SString:
                    case ConfigType.ZString:
                    case ConfigType.ZBinary:
                    case ConfigType.Binary:
                        dict.Add(key, new ConfigField(type, offset, offsetL, def, length));
                        incr = length;
                        break;
                    // An unlisted type registers nothing and moves neither counter.
                    default:
                        incr = 0;
                        break;
                }
                offset += incr;
                offsetL += incr;
                return incr;
            }
        }

        /// <summary>
        /// Reads and writes named fields in one config buffer. The reader and writer wrap the same
        /// array, so a set is visible to the next get, and every write lands in the caller's array
        /// itself rather than in a copy.
        /// </summary>
        private class ConfigAccessor
        {
            /// <summary>
            /// Default contents of the first three NTP key fields, written as ASCII bytes.
            /// </summary>
            private const string NTP_KEY_PLACEHOLDER = "CHANGEME";

            /// <summary>
            /// Layout table shared by every instance. It is built once, by the first constructor
            /// call, and later instances reuse it.
            /// </summary>
            public static Dictionary<string, ConfigField> fields = null;

            public BEReader reader;
            public BEWriter writer;
            /// <summary>
            /// Selects offsetL instead of offset for every access and narrows FieldList to fields
            /// that exist in the legacy layout.
            /// </summary>
            public bool legacy;
            public byte[] data;

            /// <summary>
            /// Keys valid for the active layout. binary_to_config walks this list rather than the
            /// whole table.
            /// </summary>
            public List<string> FieldList
            {
                get
                {
                    return fieldList;
                }
            }
            private List<string> fieldList = new List<string>();

            /// <summary>
            /// Builds the static table if needed, then wraps _data without copying it. The reader's
            /// stream is opened read-only, and the writer's stream writes into the same array in
            /// place.
            /// </summary>
            public ConfigAccessor(byte[] _data, bool _legacy)
            {
                init_fields();
                legacy = _legacy;
                data = _data;
                reader = new BEReader(new MemoryStream(data, false));
                writer = new BEWriter(new MemoryStream(data));
                if (legacy)
                {
                    // In the legacy layout only fields with a real legacy offset are listed, so
                    // decoding never visits fields that exist only in the newer layout.
                    fieldList = new List<string>(from field in fields where (field.Value.offsetL >= 0) select field.Key);
                }
                else
                {
                    fieldList = new List<string>(from field in fields  select field.Key);
                }
            }

            /// <summary>
            /// Copies every layout field whose key is also an exposed object straight into a new
            /// set, using get's raw value. Fields with alt. names have no object of their own and
            /// are left for binary_to_config to unpack.
            /// </summary>
            public KavSet copy_from_binary(Dictionary<string, RCMObject> objects)
            {
                KavSet result = new KavSet();
                int show = 0;
                foreach (var field in fields)
                {
                    if (objects.ContainsKey(field.Key))
                    {
                        result.Set(field.Key, this.get(field.Key));
                        // get returns IPv4 fields as raw byte arrays, so their element is retagged
                        // as an IP address here.
                        if (field.Value.type == ConfigType.IPV4)
                            result[field.Key].BaseType = KavElement.Base.IPAddress;
                        show++;
                    }
                    else
                    {
                        // if not, it is an alt type, and is handled by other code
                    }
                }
                return result;
            }

            /// <summary>
            /// Writes every layout field whose key is present in src with read-write access, and
            /// returns those keys in layout order. config_to_binary uses the list to skip keys
            /// already written, so this pass has to run before the packed-byte handling. A
            /// read-only element is skipped even when its value changed.
            /// </summary>
            public List<String> copy_to_binary(KavSet src)
            {
                List<string> result = new List<string>();
                int show = 0;
                foreach (var field in fields)
                {
                    if (src.ContainsKey(field.Key) &&
                        (src[field.Key].Access == KavElement.AccessType.ReadWrite))
                    {
                        var x = src[field.Key].Value;
                        this.set(field.Key, x);
                        result.Add(field.Key);
                        show++;
                    }
                }
                return result;
            }

            /// <summary>
            /// Writes a value at the field's offset for the active layout. Returns false for an
            /// unknown key, for a field absent from this layout, or for an offset outside the
            /// buffer, and also after writing an IPv4 or Int32 field.
            /// </summary>
            public bool set(string key, object value)
            {
                // Unknown keys are refused rather than thrown on, so callers can pass keys built
                // with k for indexes that have no field.
                if (!fields.ContainsKey(key))
                    return false;
                var field = fields[key];
                // Picks the offset for the active layout. A legacy-absent field has -1 here and is
                // refused by the next check.
                var offset = legacy ? field.offsetL : field.offset;
                // Legacy-absent fields and offsets past the end of the buffer are refused without
                // writing anything.
                if (offset < 0 || offset >= data.Length)
                    return false;
                // Seeks the shared writer. Each case then writes its fixed size, or the field's
                // registered length, from that point.
                writer.seek(offset);
                switch (field.type)
                {
                    case ConfigType.IPV4:
                        if (value is System.Net.IPAddress)
                            writer.write_bytes((value as System.Net.IPAddress).GetAddressBytes(), 4);
                        else if (value is string)
                            writer.write_bytes(System.Net.IPAddress.Parse(value as string).GetAddressBytes(), 4);
                        else
                            writer.write_bytes((value as byte[]), 4);
                        break;
                    case ConfigType.Binary:
                        writer.write_bytes((value as byte[]), field.length);
                        return true;
                    case ConfigType.Byte:
                        // Numeric cases go through Convert, so a boxed value of any numeric type
                        // is accepted as long as it fits the target. Convert.ToByte(300) throws an
                        // OverflowException.
                        writer.write_byte(Convert.ToByte(value));
                        return true;
                    case ConfigType.Int16:
                        writer.write_int16(Convert.ToInt16(value));
                        return true;
                    case ConfigType.Int32:
                        writer.write_int32(Convert.ToInt32(value));
                        break;
                    case ConfigType.SByte:
                        writer.write_sbyte(Convert.ToSByte(value));
                        return true;
                    case ConfigType.SString:
                        // Strings and binaries are written at the field's registered length. How
                        // shorter or longer values are padded or cut is left to the writer.
                        writer.write_sstring(value as string, field.length);
                        return true;
                    case ConfigType.UInt16:
                        writer.write_uint16(Convert.ToUInt16(value));
                        return true;
                    case ConfigType.UInt24:
                        writer.write_uint24(Convert.ToUInt32(value));
                        return true;
                    case ConfigType.UInt32:
                        writer.write_uint32(Convert.ToUInt32(value));
                        return true;
                    case ConfigType.ZString:
                        writer.write_zstring(value as string, field.length);
                        return true;
                    case ConfigType.ZBinary:
                        writer.write_bytes((value as byte[]), field.length);
                        return true;
                    default:
                        break;
                }
                return false;
            }

            /// <summary>
            /// Reads one field at the active layout's offset and returns the reader's value boxed.
            /// Unknown keys and legacy-absent fields give null. That is why callers fall back with
            /// ?? for fields that exist only in the newer layout.
            /// </summary>
            public object get(string key)
            {
                if (!fields.ContainsKey(key))
                    return null;

                var field = fields[key];
                var offset = legacy ? field.offsetL : field.offset;
                if (offset < 0)
                    return null;
                reader.seek(offset);
                switch (field.type)
                {
                    case ConfigType.IPV4:
                        // IPv4 fields come back as four raw bytes, not as an IPAddress.
                        return reader.read_bytes(4);
                    case ConfigType.Binary:
                        return reader.read_bytes(field.length);
                    case ConfigType.Byte:
                        return reader.read_byte();
                    case ConfigType.Int16:
                        return reader.read_int16();
                    case ConfigType.Int32:
                        return reader.read_int32();
                    case ConfigType.SByte:
                        // SByte has no reader call of its own, so the byte is reinterpreted; in
                        // the default unchecked context 0xFF reads as -1.
                        return (sbyte)reader.read_byte();
                    case ConfigType.SString:
                        return reader.read_sstring(field.length);
                    case ConfigType.UInt16:
                        return reader.read_uint16();
                    case ConfigType.UInt24:
                        return reader.read_uint24();
                    case ConfigType.UInt32:
                        return reader.read_uint32();
                    case ConfigType.ZString:
                        // ZString reads through read_string and ZBinary through read_zbytes, both
                        // bounded by the registered length.
                        return reader.read_string(field.length);
                    case ConfigType.ZBinary:
                        return reader.read_zbytes(field.length);
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Returns the active layout's byte offset for key. An unknown key gives -1, and so
            /// does a legacy-absent field in legacy mode.
            /// </summary>
            public int offset(string key)
            {
                ConfigField field;
                if(fields.TryGetValue(key, out field))
                {
                    return legacy ? field.offsetL : field.offset;
                }
                else
                {
                    return -1;
                }
            }

            /// <summary>
            /// Writes each field's default value through set. Fields without a default, and fields
            /// absent from the active layout, keep whatever bytes the buffer held. The method
            /// returns true even when individual writes were refused.
            /// </summary>
            public bool defaults()
            {
                foreach (var field in fields)
                {
                    if (field.Value.defaultValue != null)
                        this.set(field.Key, field.Value.defaultValue);
                }
                return true;
            }

            /// <summary>
            /// Builds the layout table once. Both counters start at byte 2, and each add places a
            /// field at the current counters and moves them past it. Explicit += steps skip
            /// padding, and steps that move only one counter make the two layouts drift apart.
            /// Tracing the calls gives minLength 366 and minLengthLegacy 263, the end of the last
            /// field in each layout. Example: ipv4.address lands at offset 123 in the newer layout
            /// and 72 in the legacy one.
            /// </summary>
            private static void init_fields()
            {
                if (fields == null)
                {
                    fields = new Dictionary<string, ConfigField>();

                    // Bytes 0 and 1 belong to no field in either layout.
                    int normal_offset = 2, legacy_offset = 2;

                    // offset for fields that are absent from the legacy layout
                    int ignore = -1;

                    ConfigField.add(fields, "alt.system.unit_kind", ConfigType.Byte, ref normal_offset, ref legacy_offset, null);
                    ConfigField.add(fields, "alt.system.unique_id", ConfigType.Binary, ref normal_offset, ref legacy_offset, null, 4); 
                    // Only the newer layout has a byte between unique_id and system.version.
                    // system.version therefore sits at 8 in the newer layout and 7 in the legacy
                    // one, and later shared fields keep a layout-dependent gap.
                    normal_offset += 1;
                    ConfigField.add(fields, "system.version", ConfigType.ZString, ref normal_offset, ref legacy_offset, null, 0x0b);

                    ConfigField.add(fields, "alt.system.loader_version", ConfigType.UInt16, ref normal_offset, ref legacy_offset, null);

                    ConfigField.add(fields, "ipv4.current.address", ConfigType.IPV4, ref normal_offset, ref legacy_offset, null);
                    ConfigField.add(fields, "ipv4.current.router", ConfigType.IPV4, ref normal_offset, ref legacy_offset, null);
                    ConfigField.add(fields, "ipv4.current.mask", ConfigType.IPV4, ref normal_offset, ref legacy_offset, null);

                    // Present only in the newer layout, at offset 33. It moves the newer counter
                    // to 49 and pushes ignore to 15, which is why ignore is reset before its next
                    // use.
                    ConfigField.add(fields, "system.unitname", ConfigType.ZString, ref normal_offset, ref ignore, "", 0x10);

                    // padding
                    ignore = -1;
                    // The layouts skip different amounts here, 20 legacy bytes and 12 newer ones,
                    // taking the counters from 32 and 49 to 52 and 61.
                    legacy_offset += 0x14;
                    normal_offset += 0x0c;

                    // Newer-only byte at offset 61.
                    ConfigField.add(fields, "system.sub_device_index", ConfigType.Byte, ref normal_offset, ref ignore, null);

                    // padding
                    ignore = -1;
                    // Both layouts skip two bytes, reaching 64 (newer) and 54 (legacy).
                    normal_offset += 2;
                    legacy_offset += 2;

                    // Newer-only block: two 20-byte password fields and the security options byte
                    // fill 64 to 104. The legacy counter is untouched, so mac_tail starts at 105
                    // and 54.
                    ConfigField.add(fields, "alt.security.password.current", ConfigType.Binary, ref normal_offset, ref ignore, null, 20);
                    ignore = -1;

                    ConfigField.add(fields, "alt.security.password.new", ConfigType.Binary, ref normal_offset, ref ignore, null, 20);
                    ignore = -1;
                    ConfigField.add(fields, "alt.security.options", ConfigType.Byte, ref normal_offset, ref ignore, (byte)0x0);
                    ignore = -1;

                    ConfigField.add(fields, "alt.eth.mac_tail", ConfigType.ZString, ref normal_offset, ref legacy_offset, null, 0x8);
                    ConfigField.add(fields, "alt.eth.vlan.enable", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x0);
                    ConfigField.add(fields, "eth.vlan.priority", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x0);
                    // vlan.id is a 16-bit field. Its default is a boxed byte, which set widens
                    // with Convert.ToUInt16.
                    ConfigField.add(fields, "eth.vlan.id", ConfigType.UInt16, ref normal_offset, ref legacy_offset, (byte)0x0);

                    // padding
                    normal_offset += 4;
                    legacy_offset += 4;

                    // From here to the end of the ptp.flags byte, every field exists in both
                    // layouts with a constant gap of 51 bytes: reset_code is at 121 and 70.
                    ConfigField.add(fields, "alt.security.reset_code", ConfigType.Byte, ref normal_offset, ref legacy_offset, null);
                    ConfigField.add(fields, "alt.system.licences", ConfigType.Byte, ref normal_offset, ref legacy_offset, null);

                    // Configured addresses default to all zeros, which binary_to_config reads as
                    // DHCP enabled.
                    ConfigField.add(fields, "ipv4.address",       ConfigType.IPV4, ref normal_offset, ref legacy_offset, new byte[4]);
                    ConfigField.add(fields, "ipv4.router",        ConfigType.IPV4, ref normal_offset, ref legacy_offset, new byte[4]);
                    ConfigField.add(fields, "ipv4.mask",          ConfigType.IPV4, ref normal_offset, ref legacy_offset, new byte[4]);
                    ConfigField.add(fields, "notifications.sat_count.warning", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x0);

                    // pad
                    normal_offset += 0x0c;
                    legacy_offset += 0x0c;

                    ConfigField.add(fields, "syslog.facility", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0);
                    // Two syslog and five trap destinations. binary_to_config turns the non-zero
                    // ones into the seven subscription slots.
                    ConfigField.add(fields, "alt.syslog.destination.ipv4.1", ConfigType.IPV4, ref normal_offset, ref legacy_offset, new byte[4]);
                    ConfigField.add(fields, "alt.syslog.destination.ipv4.2", ConfigType.IPV4, ref normal_offset, ref legacy_offset, new byte[4]);

                    ConfigField.add(fields, "snmp.community.public", ConfigType.ZString, ref normal_offset, ref legacy_offset, "public", 0x10);
                    ConfigField.add(fields, "alt.snmp.trap.destination.ipv4.1", ConfigType.IPV4, ref normal_offset, ref legacy_offset, new byte[4]);
                    ConfigField.add(fields, "alt.snmp.trap.destination.ipv4.2", ConfigType.IPV4, ref normal_offset, ref legacy_offset, new byte[4]);
                    ConfigField.add(fields, "alt.snmp.trap.destination.ipv4.3", ConfigType.IPV4, ref normal_offset, ref legacy_offset, new byte[4]);
                    ConfigField.add(fields, "alt.snmp.trap.destination.ipv4.4", ConfigType.IPV4, ref normal_offset, ref legacy_offset, new byte[4]);
                    ConfigField.add(fields, "alt.snmp.trap.destination.ipv4.5", ConfigType.IPV4, ref normal_offset, ref legacy_offset, new byte[4]);

                    ConfigField.add(fields, "alt.ntp.ref_id", ConfigType.Binary, ref normal_offset, ref legacy_offset, null, 4);
                    ConfigField.add(fields, "ntp.broadcast.interval", ConfigType.UInt16, ref normal_offset, ref legacy_offset, (byte)0x0);
                    ConfigField.add(fields, "ntp.multicast.interval", ConfigType.UInt16, ref normal_offset, ref legacy_offset, (byte)0x0);
                    ConfigField.add(fields, "ntp.multicast.ipv4.address", ConfigType.IPV4, ref normal_offset, ref legacy_offset, new byte[] { 224, 0, 0, 1 });
                    // Default 0x2 sets only the null-timestamp suppression bit, so NTP starts
                    // disabled.
                    ConfigField.add(fields, "alt.ntp.flags", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x2);
                    // The first three keys default to the ASCII bytes of the placeholder constant,
                    // and the last two to eight zero bytes.
                    ConfigField.add(fields, "alt.ntp.md5_key.value.1", ConfigType.ZBinary, ref normal_offset, ref legacy_offset, Encoding.ASCII.GetBytes(NTP_KEY_PLACEHOLDER), 8);
                    ConfigField.add(fields, "alt.ntp.md5_key.value.2", ConfigType.ZBinary, ref normal_offset, ref legacy_offset, Encoding.ASCII.GetBytes(NTP_KEY_PLACEHOLDER), 8);
                    ConfigField.add(fields, "alt.ntp.md5_key.value.3", ConfigType.ZBinary, ref normal_offset, ref legacy_offset, Encoding.ASCII.GetBytes(NTP_KEY_PLACEHOLDER), 8);
                    ConfigField.add(fields, "alt.ntp.md5_key.value.4", ConfigType.ZBinary, ref normal_offset, ref legacy_offset, new byte[8], 8);
                    ConfigField.add(fields, "alt.ntp.md5_key.value.5", ConfigType.ZBinary, ref normal_offset, ref legacy_offset, new byte[8], 8);

                    // Default 129 is 0x80 | 0x01: two-step on and the extended flag set, with PTP
                    // itself inactive.
                    ConfigField.add(fields, "alt.ptp.flags", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)129);
                    // Newer-only bytes at 247 and 248; the legacy counter stays at 196.
                    ConfigField.add(fields, "alt.ptp.flags_2", ConfigType.Byte, ref normal_offset, ref ignore, (byte)0);
                    ignore = -1;
                    ConfigField.add(fields, "ptp.c37_238.gm_identity", ConfigType.Byte, ref normal_offset, ref ignore, (byte)0);
                    ignore = -1;

                    // The legacy layout skips three bytes and the newer one skips one, so the PTP
                    // interval bytes start at 250 (newer) and 199 (legacy).
                    legacy_offset += 0x03;
                    normal_offset += 1;

                    // Log2 intervals stored as signed bytes, each defaulting to 1.
                    ConfigField.add(fields, "ptp.port.log_pdelay_req_interval.1", ConfigType.SByte, ref normal_offset, ref legacy_offset, (sbyte)1);
                    ConfigField.add(fields, "ptp.port.log_announce_interval.1", ConfigType.SByte, ref normal_offset, ref legacy_offset, (sbyte)1);
                    ConfigField.add(fields, "ptp.port.log_sync_interval.1", ConfigType.SByte, ref normal_offset, ref legacy_offset, (sbyte)1);

                    ConfigField.add(fields, "ptp.default.priority_1", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)128);
                    ConfigField.add(fields, "ptp.default.priority_2", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)128);
                    ConfigField.add(fields, "ptp.default.domain", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0);

                    // Newer-only pad byte; the serial number then lands at 257 (newer) and 205
                    // (legacy).
                    normal_offset += 1;

                    ConfigField.add(fields, "host.serial_number", ConfigType.SString, ref normal_offset, ref legacy_offset, null, 0x05);

                    ConfigField.add(fields, "alt.function1", ConfigType.Byte, ref normal_offset, ref legacy_offset, null);
                    ConfigField.add(fields, "alt.function2", ConfigType.Byte, ref normal_offset, ref legacy_offset, null);

                    // Low byte of the sync alarm holdoff, in seconds. The high byte is the
                    // newer-only field near the end of the table.
                    ConfigField.add(fields, "alt.clock.sync_alarm_holdoff", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)6);

                    // Default 0x5E decodes as output 1 type 0, output 2 type 1 and output 3 type
                    // 0, with output 3 not inverted because bit 0 is clear.
                    ConfigField.add(fields, "alt.output_config", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x5e);

                    // Three pulse blocks of eight bytes each: day, hour, minute, second and
                    // hundredths bytes, then a 24-bit duration. The defaults decode as one pulse
                    // per second with no offset, and bit 7 of day set means the output is not
                    // inverted.
                    ConfigField.add(fields, "alt.output.pulse.day.1", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)255);
                    ConfigField.add(fields, "alt.output.pulse.hour.1", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)255);
                    ConfigField.add(fields, "alt.output.pulse.minute.1", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)255);
                    ConfigField.add(fields, "alt.output.pulse.second.1", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)1);
                    ConfigField.add(fields, "alt.output.pulse.hundredths.1", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0);
                    ConfigField.add(fields, "output.pulse.duration.1", ConfigType.UInt24, ref normal_offset, ref legacy_offset, (byte)1);

                    ConfigField.add(fields, "alt.output.pulse.day.2", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)255);
                    ConfigField.add(fields, "alt.output.pulse.hour.2", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)255);
                    ConfigField.add(fields, "alt.output.pulse.minute.2", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)255);
                    ConfigField.add(fields, "alt.output.pulse.second.2", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)1);
                    ConfigField.add(fields, "alt.output.pulse.hundredths.2", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0);
                    ConfigField.add(fields, "output.pulse.duration.2", ConfigType.UInt24, ref normal_offset, ref legacy_offset, (byte)1);

                    ConfigField.add(fields, "alt.output.pulse.day.3", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)255);
                    ConfigField.add(fields, "alt.output.pulse.hour.3", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)255);
                    ConfigField.add(fields, "alt.output.pulse.minute.3", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)255);
                    ConfigField.add(fields, "alt.output.pulse.second.3", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)1);
                    ConfigField.add(fields, "alt.output.pulse.hundredths.3", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0);
                    ConfigField.add(fields, "output.pulse.duration.3", ConfigType.UInt24, ref normal_offset, ref legacy_offset, (byte)1);

                    // Standard-time offset as sign, hours and minutes; a sign of 255 makes it
                    // negative. The default 0, 12, 0 decodes as +720 minutes.
                    ConfigField.add(fields, "alt.localtime.lst_offset.sign", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x00);
                    ConfigField.add(fields, "alt.localtime.lst_offset.hour", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x0c);
                    ConfigField.add(fields, "alt.localtime.lst_offset.minute", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x00);

                    // Daylight-time offset; the default of 13 hours decodes as +780 minutes.
                    ConfigField.add(fields, "alt.localtime.ldt_offset.sign", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x00);
                    ConfigField.add(fields, "alt.localtime.ldt_offset.hour", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x0d);
                    ConfigField.add(fields, "alt.localtime.ldt_offset.minute", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x00);

                    // Daylight start: a packed week-day byte, then month, hour and minute. The
                    // default 0x05 decodes as day_of_week 1, instance 5.
                    ConfigField.add(fields, "alt.localtime.ldt_on.sunday", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x05);
                    ConfigField.add(fields, "localtime.ldt_on.month", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x09);
                    ConfigField.add(fields, "localtime.ldt_on.time.hour", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x02);
                    ConfigField.add(fields, "localtime.ldt_on.time.minute", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x00);

                    // Daylight end; the default 0x01 decodes as day_of_week 1, instance 1.
                    ConfigField.add(fields, "alt.localtime.ldt_off.sunday", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x01);
                    ConfigField.add(fields, "localtime.ldt_off.month", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x04);
                    ConfigField.add(fields, "localtime.ldt_off.time.hour", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x03);
                    ConfigField.add(fields, "localtime.ldt_off.time.minute", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)0x00);

                    ConfigField.add(fields, "gps.maskangle", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)5);

                    ConfigField.add(fields, "alt.gnss.atmos_code", ConfigType.Byte, ref normal_offset, ref legacy_offset, null);
                    ConfigField.add(fields, "gps.cable_delay", ConfigType.UInt16, ref normal_offset, ref legacy_offset, (ushort)30);

                    // Default 49163 is 0xC00B: IRIG binary seconds and IEEE 1344 extensions on,
                    // and serial string format 11 in the low nibble.
                    ConfigField.add(fields, "alt.switch1", ConfigType.UInt16, ref normal_offset, ref legacy_offset, (ushort)49163);

                    ConfigField.add(fields, "serial.bpa.station_id.1", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)58);
                    // Serial control byte: bits 0-1 hold the baud, bits 2-3 the parity, and bit 7
                    // suppresses automatic DST.
                    ConfigField.add(fields, "alt.serial.bpa.flag", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)1);

                    ConfigField.add(fields, "alt.switch2", ConfigType.Byte, ref normal_offset, ref legacy_offset, (byte)1);
                    ConfigField.add(fields, "alt.host.version", ConfigType.Byte, ref normal_offset, ref legacy_offset, null);
                    ConfigField.add(fields, "alt.host.eversion", ConfigType.Byte, ref normal_offset, ref legacy_offset, null);
                    // From here to the T1/E1 block every field is newer-only, starting at offset
                    // 315; the legacy layout ends at 263.
                    ConfigField.add(fields, "alarms.delay.power", ConfigType.Byte, ref normal_offset, ref ignore, (byte)100);
                    ignore = -1;
                    ConfigField.add(fields, "alarms.delay.power_b", ConfigType.Byte, ref normal_offset, ref ignore, (byte)100);
                    ignore = -1;
                    ConfigField.add(fields, "alarms.delay.antenna", ConfigType.Byte, ref normal_offset, ref ignore, (byte)30);
                    ignore = -1;

                    // Default 8 is the one-hot baud code 0x08 (baud index 3) with the parity bits
                    // clear.
                    ConfigField.add(fields, "alt.serial.config.flags", ConfigType.Byte, ref normal_offset, ref ignore, (byte)8);
                    ignore = -1;

                    ConfigField.add(fields, "alt.function3", ConfigType.Byte, ref normal_offset, ref ignore, null);
                    ignore = -1;

                    ConfigField.add(fields, "alt.function4", ConfigType.Byte, ref normal_offset, ref ignore, null);
                    ignore = -1;
                    ConfigField.add(fields, "alt.switch3", ConfigType.Byte, ref normal_offset, ref ignore, (byte)1);
                    ignore = -1;

                    ConfigField.add(fields, "alt.switch4", ConfigType.Byte, ref normal_offset, ref ignore, (byte)1);
                    ignore = -1;

                    ConfigField.add(fields, "alt.build", ConfigType.Byte, ref normal_offset, ref ignore, null);
                    ignore = -1;
                    ConfigField.add(fields, "alt.release", ConfigType.Byte, ref normal_offset, ref ignore, null);
                    ignore = -1;

                    ConfigField.add(fields, "alt.gps_variant", ConfigType.Byte, ref normal_offset, ref ignore, null);
                    ignore = -1;
                    ConfigField.add(fields, "alt.gps_version", ConfigType.UInt16, ref normal_offset, ref ignore, null);
                    ignore = -1;
                    ConfigField.add(fields, "alt.osc_variant", ConfigType.Byte, ref normal_offset, ref ignore, null);
                    ignore = -1;
                    // High byte of the holdoff. 0xff, the default, means there is no high byte.
                    ConfigField.add(fields, "alt.clock.sync_alarm_holdoff_hi", ConfigType.Byte, ref normal_offset, ref ignore, (byte)0xff);
                    ignore = -1;

                    // 19 newer-only padding bytes move the counter from 330 to 349.
                    normal_offset += 19;

                    // 17 T1/E1 register bytes at offsets 349 to 365, decoded and encoded as one
                    // block by T1E1Regs.
                    ConfigField.add(fields, "alt.t1e1.regs", ConfigType.Binary, ref normal_offset, ref ignore, new byte[] { 0x00, 0x03, 0x03, 0x01, 0x01, 0x02, 0x02, 0x07, 0x07, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0x01 }, 0x11);
                    ignore = -1;

                    // The counters now sit just past the last field: 263 in the legacy layout and
                    // 366 in the newer one. binary_to_config refuses shorter buffers.
                    minLengthLegacy = legacy_offset;
                    minLength = normal_offset;
                }
            }

            public static int minLength = 0;
            public static int minLengthLegacy = 0;
        }

        /// <summary>
        /// Every exposed key with its type, block and read-only flag, filled by setup_objects.
        /// copy_from_binary uses it to pick the directly mapped fields, and set_access uses it to
        /// assign access flags.
        /// </summary>
        public Dictionary<string, RCMObject> objects = new Dictionary<string, RCMObject>();
        /// <summary>
        /// Set by every binary_to_config call. binary_to_status reads it for its per-kind alarm
        /// rules, so until a config block has been decoded it holds TTM.
        /// </summary>
        private UnitKind detectedUnitKind = UnitKind.TTM;
        /// <summary>
        /// True after decoding a unit-kind byte of 1, 4 or 12. It switches output numbering,
        /// version handling and port names in both directions of conversion.
        /// </summary>
        public bool isTTM = false;
        private bool legacy = false;
        private List<string> missingObjects = new List<string>();

        /// <summary>
        /// Bits of the output config byte owned by hardware outputs 1, 2 and 3.
        /// </summary>
        private static byte[] outputConfigMask = new byte[] { 0x24, 0x48, 0x90 };
        /// <summary>
        /// One row per hardware output and one column per output type, 0 to 3, giving the masked
        /// bits that select that type. Column 2 is 0x00 in every row, so an output with none of its
        /// mask bits set decodes as type 2.
        /// </summary>
        private static byte[,] outputConfigType = new byte[,] {
            {0x04, 0x20, 0x00, 0x24 },
            {0x40, 0x48, 0x00, 0x08 },
            {0x10, 0x80, 0x00, 0x90 }
        };

        /// <summary>
        /// legacy fixes both the field layout and the status layout for the lifetime of the
        /// instance.
        /// </summary>
        public RCMTranslator(bool _legacy)
        {
            legacy = _legacy;
            setup_objects();
        }

        /// <summary>
        /// Set during unit detection. When it is false, binary_to_config drops the power-supply
        /// alarm keys.
        /// </summary>
        private bool hasDualSupplies = false;

        /// <summary>
        /// Marks each value read-only or read-write from the objects table, with unknown keys
        /// read-only. Elements are tagged 11, 12, and so on, in enumeration order. Each element
        /// also gets the constraints KavElement.CommonConstraints gives for the NameOnly form of
        /// its key. Returns true in every case.
        /// </summary>
        private bool set_access(KavSet values)
        {
            uint tag = 10;
            foreach (var pair in values)
            {
                if (objects.ContainsKey(pair.Key))
                {
                    if (objects[pair.Key].readOnly)
                        pair.Value.Access = KavElement.AccessType.ReadOnly;
                    else
                        pair.Value.Access = KavElement.AccessType.ReadWrite;
                }
                else
                {
                    pair.Value.Access = KavElement.AccessType.ReadOnly;
                }
                pair.Value.Tag = ++tag;
                pair.Value.Constraints = KavElement.CommonConstraints(new ObjectName(pair.Key).NameOnly);
            }
            return true;
        }
        /// <summary>
        /// Decodes a config block into a KavSet, or returns null when the block is null or shorter
        /// than the active layout's minimum. Directly mapped fields are copied first, and a second
        /// pass over the layout fields unpacks the rest into locals and derived keys. The method
        /// then assembles offsets, firmware version, unit kind, pulses, serial settings and
        /// subscriptions, removes keys that do not apply, and sets access flags last. Along the way
        /// it updates isTTM, detectedUnitKind and hasDualSupplies on the instance.
        /// </summary>
        public KavSet binary_to_config(byte[] binary)
        {
            if (binary == null || binary.Length < (legacy ? ConfigAccessor.minLengthLegacy : ConfigAccessor.minLength))
                return null;

            // Model names indexed by the unit-kind byte minus one. A kind of 0, or one beyond the
            // array length, gives Unknown.
            var detectionStrings = new string[] {
                "TTM01E",
                "TCG01E",
                "NTS 02-E",
                "CM300",
                "CM400",
                "CM200",
                "GEC",
                "TCG02E-MPH",
                "TCG08E",
                "TCG02E-T1E1",
                "TCG02E",
                "N1",
                "MULTISYNC",
                "NTS 03-E",
                "TCG01G",
                "TCG02G",
                "TCG02G-T1E1",
                "TCG02G-MPH",
                "TTM01-G",
                "PTP TRANSLATOR",
            };

            // Wraps the caller's array without copying; nothing in this method writes to it.
            ConfigAccessor accessor = new ConfigAccessor(binary, legacy);
            // Directly mapped fields are copied first, so the loop below only has to handle the
            // rest.
            KavSet ks = accessor.copy_from_binary(objects);
            bool has_ntp = false, has_ptp = false;

            // first and second are scratch bytes reused by several cases below.
            byte unitKind = 0, unitIndex, first = 0, second = 0;

            string model = "", version = "", gps_version = null;
            byte function1 = 0, function2 = 0, function3 = 0;
            ushort switch1 = 0;
            byte switch2 = 0;
            byte serial_port_control = 0, serial_port_control_2 = 0;
            ushort firmware_lsw = 0;
            byte gnss_firmware = 0;
            byte out_ctrl = 0;
            byte serial_config = 8;
            byte release_code = 0;
            byte gps_variant = 0;
            byte host_version = 0;
            bool host_ver_83_changed = false;
            ushort gps_major = 0;
            byte host_major = 0;

            // One raw pulse per hardware output, preset to the layout defaults in case a pulse
            // field is never read.
            Pulse[] pulses = new Pulse[] { new Pulse(), new Pulse(), new Pulse() };
            // Subscription destinations in layout order, each tagged with its subscription type.
            List<Tuple<int, IPAddress>> subs = new List<Tuple<int, IPAddress>>();

            // An all-zero configured address means DHCP. config_to_binary writes zeros to
            // ipv4.address when DHCP is turned on, so the two sides agree.
            ks.Set("ipv4.dhcp.enable", BitConverter.ToUInt32(ks["ipv4.address"].ByteArray, 0) == 0);

            ks.Set("ipv4.link_local_only", false);

            // Ensures these keys exist even when nothing above has set them.
            if (!ks.ContainsKey("system.product_code"))
                ks.Set("system.product_code", "");

            //check that the unitname is blank
            if (!ks.ContainsKey("system.unitname"))
                ks.Set("system.unitname", "");

            if (!ks.ContainsKey("system.sub_device_index"))
                ks.Set("system.sub_device_index", (uint)0);

            // lst_offset and ldt_offset use bit 31 as a sign marker, with the magnitude in minutes
            // below it. sa_holdoff gathers the two holdoff bytes.
            uint lst_offset = 0, ldt_offset = 0, sa_holdoff = 0;
            // Walks the layout fields in FieldList order and handles only keys not already copied,
            // chiefly the alt. fields. Several cases depend on earlier ones. unique_id reuses the
            // unit-kind byte left in first, dte_serial reads function1, and the flags_2 case reads
            // rcm.ptp_extended.
            foreach (var field in accessor.FieldList)
            {
                if (!ks.ContainsKey(field))
                {
                    uint uintval = 0;
                    switch (field)
                    {
                        case "alt.system.unit_kind":
                            {
                                first = Convert.ToByte(accessor.get(field));

                                // The low five bits of the raw byte are the unit kind and the top
                                // three the unit index: 0x41 gives kind 1 and index 2. The /P2
                                // suffix then goes only into the SNMP description, because
                                // system.model is set before the suffix is added.
                                ks.Set("rcm.system.unit_kind", unitKind = (byte)(first & 0x1f));
                                ks.Set("rcm.system.unit_index", unitIndex = (byte)(first >> 5));
                                ks.Set("rcm.system.is_ttm", (unitKind == 1));
                                if (unitKind > 0 && unitKind <= detectionStrings.Length)
                                {
                                    model = detectionStrings[unitKind - 1];
                                }
                                else
                                {
                                    model = "Unknown";
                                }
                                ks.Set("system.model", model);
                                if (unitIndex > 0)
                                {
                                    model += String.Format("/P{0}", unitIndex);
                                }
                            }
                            break;
                        case "alt.system.unique_id":
                            // Five bytes: the raw unit-kind byte from the previous case, then the
                            // four id bytes.
                            byte[] data = new byte[5];
                            Array.Copy((byte[])accessor.get(field), 0, data, 1, 4);
                            data[0] = first;
                            ks.Set("rcm.system.unique_id", data);
                            break;
                        case "alt.system.loader_version":
                            version = String.Format("{0}", Convert.ToUInt16(accessor.get(field)));
                            break;
                        case "alt.security.password.current":
                            ks.Set("rcm.security.password.current", (byte[])accessor.get(field));
                            break;
                        case "alt.security.password.new":
                            ks.Set("rcm.security.password.new", (byte[])accessor.get(field));
                            break;
                        case "alt.security.options":
                            first = Convert.ToByte(accessor.get(field));
                            ks.Set("rcm.security.enable", ((first & RCM_SECURITY_ENABLE) == RCM_SECURITY_ENABLE));
                            ks.Set("rcm.security.change", ((first & RCM_SECURITY_PASSWORD_CHANGE) == RCM_SECURITY_PASSWORD_CHANGE));
                            ks.Set("rcm.write_check", ((first & RCM_SECURITY_WRITE_CHECK) == RCM_SECURITY_WRITE_CHECK));
                            break;
                        case "alt.eth.mac_tail":
                            // Prepends a fixed three-octet prefix to the stored tail to form the
                            // MAC address text.
                            ks.Set("system.mac_address", String.Format("00:1d:7f:{0}", (string)accessor.get(field)));
                            uint trail = 0;
                            // Folds the colon-separated hex pairs into an integer, shifting eight
                            // bits per part, and only the last two parts survive the 16-bit mask.
                            // A tail ending in 34:56 gives 0x3456, shown as serial number 13398. A
                            // part that is not exactly two characters long adds zero but still
                            // shifts.
                            foreach (string off in ks["system.mac_address"].String.Split(':'))
                            {
                                trail = trail << 8;
                                if (off.Length == 2)
                                    trail |= Convert.ToUInt32(off, 16);
                            }
                            ks.Set("system.serial_number", String.Format("{0:D5}", trail & 0xffff));
                            break;
                        case "alt.eth.vlan.enable":
                            first = Convert.ToByte(accessor.get(field));
                            // With VLAN tagging off, priority and id are reported as 0 whatever
                            // bytes are stored.
                            if (first == 0)
                            {
                                ks.Set("eth.vlan.priority", (uint)0);
                                ks.Set("eth.vlan.id", (uint)0);
                            }
                            break;
                        case "alt.security.reset_code":
                            ks.Set("rcm.security_reset_code", Convert.ToByte(accessor.get(field)));
                            break;
                        case "alt.system.licences":
                            first = Convert.ToByte(accessor.get(field));
                            // Licence bits become int.MaxValue or 0. has_ntp and has_ptp later
                            // decide whether the ntp. and ptp. keys are kept at all.
                            ks.Set("system.licenses.ntp", (has_ntp = ((first & RCM_LICENSE_NTP) != 0)) ? int.MaxValue : 0);
                            ks.Set("system.licenses.ptp", (has_ptp = ((first & RCM_LICENSE_PTP) != 0)) ? int.MaxValue : 0);
                            ks.Set("system.licenses.block_insecure", 0);
                            ks.Set("system.licenses.install", "");
                            break;
                        case "alt.syslog.destination.ipv4.1":
                        case "alt.syslog.destination.ipv4.2":
                            // Only non-zero destinations become subscriptions, tagged 135 for
                            // syslog. Syslog fields come before trap fields in the layout, so
                            // syslog destinations take the lowest slots.
                            if (BitConverter.ToUInt32((byte[])accessor.get(field), 0) != 0)
                                subs.Add(new Tuple<int, IPAddress>(135, new IPAddress((byte[])accessor.get(field))));
                            break;
                        case "alt.snmp.trap.destination.ipv4.1":
                        case "alt.snmp.trap.destination.ipv4.2":
                        case "alt.snmp.trap.destination.ipv4.3":
                        case "alt.snmp.trap.destination.ipv4.4":
                        case "alt.snmp.trap.destination.ipv4.5":
                            // Non-zero trap destinations are tagged 128.
                            if (BitConverter.ToUInt32((byte[])accessor.get(field), 0) != 0)
                                subs.Add(new Tuple<int, IPAddress>(128, new IPAddress((byte[])accessor.get(field))));
                            break;
                        case "alt.ntp.ref_id":
                            ks.Set("ntp.ref_id", (byte[])accessor.get(field));
                            break;
                        case "alt.ntp.flags":
                            first = Convert.ToByte(accessor.get(field));
                            ks.Set("ntp.enable", ((first & RCM_NTP_ENABLE) != 0));
                            ks.Set("ntp.md5_auth", ((first & RCM_NTP_USE_MD5) != 0));
                            ks.Set("ntp.ignore_when_unsynced", ((first & RCM_NTP_SUPPRESS_NULL_TIMESTAMPS) != 0));
                            break;
                        case "alt.ntp.md5_key.value.1":
                        case "alt.ntp.md5_key.value.2":
                        case "alt.ntp.md5_key.value.3":
                        case "alt.ntp.md5_key.value.4":
                        case "alt.ntp.md5_key.value.5":
                            // The key's numeric suffix, 1 to 5, names the matching ntp.key.value
                            // and ntp.key.broadcast entries. broadcast is true whenever the
                            // decoded key is non-empty.
                            first = Convert.ToByte(field.Split('.').Last());
                            ks.Set(String.Format("ntp.key.value.{0}", first), (byte[])accessor.get(field));
                            ks.Set(String.Format("ntp.key.broadcast.{0}", first), ks[String.Format("ntp.key.value.{0}", first)].ByteArray.Length > 0);
                            break;
                        case "alt.ptp.flags":
                            first = Convert.ToByte(accessor.get(field));
                            // Decodes the first PTP flags byte. rcm.ptp_extended must be set here
                            // before the flags_2 case reads it.
                            ks.Set("ptp.enable", ((first & RCM_PTP_ACTIVE) != 0));
                            ks.Set("ptp.default.two_step", ((first & RCM_PTP_TWO_STEP) != 0));
                            ks.Set("ptp.default.slave_only", ((first & RCM_PTP_SLAVE_ONLY) != 0));
                            ks.Set("ptp.port.delay_mechanism.1", (uint)(((first & RCM_PTP_PEER_TO_PEER) != 0) ? 2 : 1));
                            ks.Set("ptp.port.transport.1", (uint)(((first & RCM_PTP_LAYER2) != 0) ? 0x01 : 0x02));
                            ks.Set("rcm.ptp_extended", ((first & RCM_PTP_MORE) != 0));
                            break;
                        case "alt.ptp.flags_2":
                            first = Convert.ToByte(accessor.get(field));
                            // Without the extended flag from alt.ptp.flags, the second flags byte
                            // is treated as zero, so every key below decodes as false.
                            if (!ks.ContainsKey("rcm.ptp_extended") || !ks["rcm.ptp_extended"].Bool)
                                first = 0;
                            ks.Set("ptp.default.pdelay_alt", ((first & RCM_PTP_PDELAY_ALTERNATIVE) != 0));
                            ks.Set("ptp.tlv.localtime.require", ((first & RCM_PTP_ALT_OFFSET_REQUIRE) != 0));
                            ks.Set("ptp.tlv.localtime.enable", ((first & RCM_PTP_ALT_OFFSET_ENABLE) != 0));
                            ks.Set("ptp.tlv.localtime.utc_relative", ((first & RCM_PTP_ALT_OFFSET_UTC_RELATIVE) != 0));
                            ks.Set("ptp.tlv.localtime.utc_time", ((first & RCM_PTP_ALT_OFFSET_UTC_TIME) != 0));
                            ks.Set("ptp.tlv.c37_238.require", ((first & RCM_PTP_C37_238_TLV_REQUIRE) != 0));
                            ks.Set("ptp.tlv.approx_moon_phase_enable", ((first & RCM_PTP_MOON_PHASE_ENABLE) != 0));
                            break;
                        case "alt.function1":
                            function1 = Convert.ToByte(accessor.get(field));
                            // Function1 bit 0 is the BPA option, which also switches the serial
                            // decoding further down; bit 1 is event recording.
                            ks.Set("host.options.bpa", ((function1 & 0x01) == 0x01));
                            ks.Set("input.event_recording.enable", ((function1 & 0x02) == 0x02));
                            break;
                        case "alt.function2":
                            function2 = Convert.ToByte(accessor.get(field));
                            ks.Set("host.options.fibre_slave", ((function2 & 0x80) == 0x80));
                            ks.Set("host.options.dte_serial", ((function1 & 0x04) == 0x04));
                            break;
                        case "alt.clock.sync_alarm_holdoff":
                            // The low byte fills bits 0-7 of the holdoff, in seconds.
                            sa_holdoff |= Convert.ToUInt16(accessor.get(field));
                            break;
                        case "alt.clock.sync_alarm_holdoff_hi":
                            uintval = Convert.ToUInt16(accessor.get(field));
                            // A high byte of 255 means there is none; otherwise it fills bits
                            // 8-15. Low byte 44 with high byte 1 gives 300 seconds.
                            if (uintval >= 255)
                                break;
                            uintval <<= 8;
                            sa_holdoff |= uintval;
                            break;
                        case "alt.output_config":
                            // Kept until after the loop, where the pulse decode reads the output
                            // types and the third invert flag from it.
                            out_ctrl = Convert.ToByte(accessor.get(field));
                            break;
                        case "alt.output.pulse.day.1":
                        case "alt.output.pulse.day.2":
                        case "alt.output.pulse.day.3":
                            // The suffix 1 to 3, minus one, indexes pulses. The numbering here is
                            // hardware order, before any TTM remapping.
                            first = (byte)(Convert.ToByte(field.Split('.').Last()) - 1);
                            pulses[first].day = Convert.ToByte(accessor.get(field));
                            break;
                        case "alt.output.pulse.hour.1":
                        case "alt.output.pulse.hour.2":
                        case "alt.output.pulse.hour.3":
                            first = (byte)(Convert.ToByte(field.Split('.').Last()) - 1);
                            pulses[first].hour = Convert.ToByte(accessor.get(field));
                            break;
                        case "alt.output.pulse.minute.1":
                        case "alt.output.pulse.minute.2":
                        case "alt.output.pulse.minute.3":
                            first = (byte)(Convert.ToByte(field.Split('.').Last()) - 1);
                            pulses[first].minute = Convert.ToByte(accessor.get(field));
                            break;
                        case "alt.output.pulse.second.1":
                        case "alt.output.pulse.second.2":
                        case "alt.output.pulse.second.3":
                            first = (byte)(Convert.ToByte(field.Split('.').Last()) - 1);
                            pulses[first].second = Convert.ToByte(accessor.get(field));
                            break;
                        case "alt.output.pulse.hundredths.1":
                        case "alt.output.pulse.hundredths.2":
                        case "alt.output.pulse.hundredths.3":
                            first = (byte)(Convert.ToByte(field.Split('.').Last()) - 1);
                            pulses[first].hundredth = Convert.ToByte(accessor.get(field));
                            break;
                        case "alt.localtime.lst_offset.sign":
                            first = Convert.ToByte(accessor.get(field));
                            // A sign byte of 255 sets bit 31 as a negative marker; the hour and
                            // minute cases add the magnitude in minutes below it.
                            if (first == 255)
                                lst_offset |= 0x80000000;
                            break;
                        case "alt.localtime.lst_offset.hour":
                            uintval = Convert.ToUInt32(accessor.get(field));
                            lst_offset += (uintval * 60);
                            break;
                        case "alt.localtime.lst_offset.minute":
                            uintval = Convert.ToUInt32(accessor.get(field));
                            lst_offset += uintval;
                            break;
                        case "alt.localtime.ldt_offset.sign":
                            first = Convert.ToByte(accessor.get(field));
                            if (first == 255)
                                ldt_offset |= 0x80000000;
                            break;
                        case "alt.localtime.ldt_offset.hour":
                            uintval = Convert.ToUInt32(accessor.get(field));
                            ldt_offset += (uintval * 60);
                            break;
                        case "alt.localtime.ldt_offset.minute":
                            uintval = Convert.ToUInt32(accessor.get(field));
                            ldt_offset += uintval;
                            break;
                        case "alt.localtime.ldt_on.sunday":
                            first = Convert.ToByte(accessor.get(field));
                            // Bit 7 set gives day_of_week 0 and a five-bit instance. Otherwise
                            // bits 3-6 plus one give day_of_week and bits 0-2 the instance, so
                            // 0x13 gives day_of_week 3, instance 3.
                            if ((first & 0x80) == 0x80)
                            {
                                ks.Set("localtime.ldt_on.day_of_week", (byte)0);
                                ks.Set("localtime.ldt_on.instance", (byte)((first & 31)));
                            }
                            else
                            {
                                ks.Set("localtime.ldt_on.day_of_week", (byte)((first >> 3) + 1));
                                ks.Set("localtime.ldt_on.instance", (byte)((first & 7)));
                            }
                            break;
                        case "alt.localtime.ldt_off.sunday":
                            first = Convert.ToByte(accessor.get(field));
                            if ((first & 0x80) == 0x80)
                            {
                                ks.Set("localtime.ldt_off.day_of_week", (byte)0);
                                ks.Set("localtime.ldt_off.instance", (byte)((first & 31)));
                            }
                            else
                            {
                                ks.Set("localtime.ldt_off.day_of_week", (byte)((first >> 3) + 1));
                                ks.Set("localtime.ldt_off.instance", (byte)((first & 7)));
                            }
                            break;
                        case "alt.gnss.atmos_code":
                            ks.Set("rcm.gps.atmos_code", Convert.ToByte(accessor.get(field)));
                            break;
                        case "alt.switch1":
                            switch1 = Convert.ToUInt16(accessor.get(field));
                            // Each listed bit of the 16-bit switch word becomes its own key. The
                            // low nibble is the serial string format number, 0 to 15.
                            ks.Set("output.irig.binary_seconds.1", ((switch1 & 0x8000) >> 15) == 1);
                            ks.Set("output.irig.ieee1344_extensions.1", ((switch1 & 0x4000) >> 14) == 1);
                            ks.Set("output.irig.afnor_nf_s87_500.1", ((switch1 & 0x2000) >> 13) == 1);
                            ks.Set("output.irig.use_utc_time.1", ((switch1 & 0x1000) >> 12) == 1);
                            ks.Set("output.dcf77.use_utc_time.1", ((switch1 & 0x0800) >> 11) == 1);
                            ks.Set("serial.string.use_utc_time.1", ((switch1 & 0x0400) >> 10) == 1);
                            ks.Set("clock.force_in_sync", ((switch1 & 0x0200) >> 9) == 1);
                            ks.Set("clock.suppress_out_of_sync_indicators", ((switch1 & 0x0100) >> 8) == 1);
                            ks.Set("clock.suppress_outputs_when_out_of_sync", ((switch1 & 0x0080) >> 7) == 1);
                            ks.Set("output.irig.odd_parity.1", ((switch1 & 0x0020) >> 5) == 1);
                            ks.Set("serial.string.1", (switch1 & 0x000f));
                            break;
                        case "alt.serial.bpa.flag":
                            serial_port_control = Convert.ToByte(accessor.get(field));
                            ks.Set("time.local.suppress_automatic_dst", ((serial_port_control & 0x80) == 0x80));
                            break;
                        case "alt.switch2":
                            switch2 = Convert.ToByte(accessor.get(field));
                            ks.Set("input.irig.monitor", ((switch2 & 0x04) == 0x04));
                            ks.Set("alarms.suppress.power", ((switch2 & 0x10) == 0x10));
                            break;
                        case "alt.host.version":
                            host_version = Convert.ToByte(accessor.get(field));
                            break;
                        case "alt.host.eversion":
                            host_major = Convert.ToByte(accessor.get(field));
                            break;
                        case "alt.serial.config.flags":
                            // Records that the newer serial config byte was read. Legacy blocks
                            // never reach this case, because the field is not in their list.
                            host_ver_83_changed = true;
                            serial_config = Convert.ToByte(accessor.get(field));
                            break;
                        case "alt.function3":
                            function3 = Convert.ToByte(accessor.get(field));
                            break;
                        case "alt.function4":
                            second = Convert.ToByte(accessor.get(field));
                            ks.Set("test.clock.diagnostics", ((second & 0x80) >> 7) == 1);
                            break;
                        case "alt.switch3":
                            serial_port_control_2 = Convert.ToByte(accessor.get(field));
                            // Bits 4 and 5 hide serial configuration and GNSS, and bit 3 is 9-bit
                            // serial. The top two bits choose the constellation: 1 gives 1, 2
                            // gives 2, and both 0 and 3 give 3.
                            ks.Set("config.disable_serial_config", ((serial_port_control_2 & 0x10) == 0x10));
                            ks.Set("gps.disable", ((serial_port_control_2 & 0x20) == 0x20));
                            ks.Set("serial.9bit.1", (serial_port_control_2 & 0x8) != 0);
                            switch (serial_port_control_2 >> 6)
                            {
                                case 0: ks.Set("gps.constellation", 3); break;
                                case 1: ks.Set("gps.constellation", 1); break;
                                case 2: ks.Set("gps.constellation", 2); break;
                                case 3: ks.Set("gps.constellation", 3); break;
                            }
                            break;
                        case "alt.switch4":
                            gnss_firmware = Convert.ToByte(accessor.get(field));
                            break;
                        case "alt.build":
                            // The build byte becomes the two-digit minor part of the version text.
                            firmware_lsw = Convert.ToByte(accessor.get(field));
                            break;
                        case "alt.release":
                            release_code = Convert.ToByte(accessor.get(field));
                            break;
                        case "alt.gps_variant":
                            gps_variant = Convert.ToByte(accessor.get(field));
                            break;
                        case "alt.gps_version":
                            gps_major = Convert.ToUInt16(accessor.get(field));
                            break;
                        case "alt.t1e1.regs":
                            T1E1Regs regs = new T1E1Regs();
                            // T1E1Regs decodes the register block into its own keys, which are
                            // merged into the result.
                            ks.Set(regs.from_registers((byte[])accessor.get(field)), false);
                            break;
                        default:
                            break;
                    }
                }
            }

            // Turns the sign-marked minute totals into signed ints. Sign 255, hour 5, minute 30
            // gives -330; the default 0, 12, 0 gives 720.
            ks.Set("localtime.lst_offset", (int)(((lst_offset & 0x80000000) != 0) ? (uint)(-(int)(lst_offset & 0x7fffffff)) : lst_offset));
            ks.Set("localtime.ldt_offset", (int)(((ldt_offset & 0x80000000) != 0) ? (uint)(-(int)(ldt_offset & 0x7fffffff)) : ldt_offset));
            // The holdoff is stored in whole seconds. The default low byte 6 with high byte 0xff
            // becomes 60.
            ks.Set("clock.sync_alarm_holdoff", sa_holdoff * 10); // convert to deciseconds


            // Decode Version
            version = "E000";
            // Blocks of at least 0x19c bytes carry build and release bytes. When host_major is 242
            // or more and the build is 25 or more, the top two release bits pick r, p, b or a, and
            // the low six bits add a number. Example: major 0xF3, build 27, release 0x83 gives
            // F3.27b3.
            if (binary.Length >= 0x19c)
            {
                if (host_major > 240)
                {
                    if (host_major >= 242 && firmware_lsw >= 25)
                    {
                        char release = 'r';

                        // send the alpha/beta/pre/rc release data
                        switch (release_code & 0xc0)
                        {
                            case 0x80:
                                release = 'b';
                                break;
                            case 0x40:
                                release = 'p';
                                break;
                            case 0xc0:
                                release = 'a';
                                break;
                        }
                        version = String.Format("{0:X2}.{1:D2}{2}", host_major, firmware_lsw, release);
                        if ((release_code & 0x3f) > 0)
                        {
                            version += String.Format("{0}", (release_code & 0x3f));
                        }
                        // A GNSS variant of 0 or 0xff means there is no GNSS version. Otherwise
                        // the version text is the variant byte as a character, then the high byte
                        // and the two-digit low byte of gps_major; gps_major 0x0312 gives that
                        // character followed by 3.18.
                        switch (gps_variant)
                        {
                            case 0x0:
                            case 0xff:
                                break;

                            default:
                                gps_version = String.Format("{0}{1}.{2:D2}", (char)gps_variant, gps_major >> 8, gps_major & 0xff);
                                break;
                        }
                    }
                    else
                    {
                        // Lower majors or builds give the major in hex and a two-digit build, such
                        // as F1.07.
                        version = String.Format("{0:X2}.{1:D2}", host_major, firmware_lsw);
                    }
                }
                else
                {
                    if (host_version == 'D' || host_version == 'E')
                    {
                        version = String.Format("{0}.unknown", (char)host_version, firmware_lsw);
                    }
                }
            }
            else
            {
                // Shorter blocks give only a major number followed by .00.
                if (host_major > 240)
                {
                    version = String.Format("{0:X2}.00", host_major);
                }
                else
                {
                    if (host_version == 'D' || host_version == 'E')
                    {
                        version = String.Format("{0}{1:X2}.00", (char)host_version, host_major);
                    }
                }
            }

            // Unit detection. Raw kinds 1, 12 and 4 mark TTM-style units. Any other kind is
            // resolved from function bytes in this priority: function3 bit 1, function2 bit 4,
            // function1 bit 5 (then function2 bits 1 and 0), function2 bit 1, and finally the
            // single-supply default. Function3 bit 3 picks the G variant wherever one exists, and
            // config_to_binary's host.kind case sets these same bits.
            hasDualSupplies = false;
            isTTM = false;
            if (unitKind == 0x1)
            {
                isTTM = true; // TTM01E
                detectedUnitKind = UnitKind.TTM;
            }
            else if (unitKind == 0x0c)
            {
                isTTM = true;
                detectedUnitKind = UnitKind.N1;
            }
            else if (unitKind == 0x04)
            {
                isTTM = true;
                detectedUnitKind = UnitKind.OTCCM300;
            }
            else if ((function3 & 0x02) == 0x02)
            {
                hasDualSupplies = true;
                detectedUnitKind = (UnitKind)((function3 & 0x8) == 0x8 ? UnitKind.TCG02G : UnitKind.TCG02E);
            }
            else if ((function2 & 0x10) == 0x10)
            {
                detectedUnitKind = UnitKind.TCG08E;
            }
            else if ((function1 & 0x20) == 0x20)
            {
                hasDualSupplies = true;
                if ((function2 & 0x02) == 0x02)
                {
                    detectedUnitKind = UnitKind.OTCCM400;
                }
                else if ((function2 & 0x01) == 0x01)
                {
                    detectedUnitKind = (UnitKind)((function3 & 0x8) == 0x8 ? UnitKind.TCG02G_T1E1 : UnitKind.TCG02E_T1E1);
                }
                else
                {
                    detectedUnitKind = (UnitKind)((function3 & 0x8) == 0x8 ? UnitKind.TCG02G_MPH : UnitKind.TCG02E_MPH);
                }
            }
            else if ((function2 & 0x02) == 0x02)
            {
                detectedUnitKind = UnitKind.OTCCM200;
            }
            else
            {
                detectedUnitKind = (UnitKind)((function3 & 0x8) == 0x8 ? UnitKind.TCG01G : UnitKind.TCG01E);
            }
            // Power-supply alarm keys are kept only for the dual-supply kinds.
            if (!hasDualSupplies)
            {
                if (ks.ContainsKey("alarms.suppress.power"))
                    ks.Remove("alarms.suppress.power");
                if (ks.ContainsKey("alarms.delay.power"))
                    ks.Remove("alarms.delay.power");
            }

            // Without a licence bit, every key of that protocol is removed, including ones set by
            // copy_from_binary. ToList copies the keys first, so removing them does not disturb
            // the enumeration.
            if (!has_ptp)
                foreach (var ptp_key in ks.Keys.Where(x => x.StartsWith("ptp.")).ToList())
                    ks.Remove(ptp_key);

            if (!has_ntp)
                foreach (var ntp_key in ks.Keys.Where(x => x.StartsWith("ntp.")).ToList())
                    ks.Remove(ntp_key);

            // The constellation key is kept only when the GNSS variant byte is 99.
            if (gps_variant != 99)
            {
                if (ks.ContainsKey("gps.constellation"))
                    ks.Remove("gps.constellation");
            }

            // When the executing assembly's full name starts with this prefix, the GNSS and
            // serial-config keys are hidden.
            if (System.Reflection.Assembly.GetExecutingAssembly().FullName.StartsWith("ConfigToolII"))
            {
                if (ks.ContainsKey("gps.disable"))
                    ks.Remove("gps.disable");
                if (ks.ContainsKey("gps.constellation"))
                    ks.Remove("gps.constellation");
                if (ks.ContainsKey("config.disable_serial_config"))
                    ks.Remove("config.disable_serial_config");
            }

            // Decode the pulses
            for (int i = 1; i <= 3; ++i)
            {
                byte outputType = 0;
                int index = i;
                // TTM units expose a single pulse. Hardware pulse 1 is skipped, and hardware pulse
                // 3 is published as output 1 with its duration copied from duration.3 to
                // duration.1.
                if (isTTM)
                {
                    if (index == 1) continue; // one pulse in TTM
                    if (index == 3)
                    {
                        uint duration = ks["output.pulse.duration.3"].UInt32;
                        ks.Set("output.pulse.duration.1", duration);
                        index = 1;
                    }
                }
                int j = i - 1;
                if (i == 3) // pulse three out is noninverting unless low bit of byte is set
                    ks.Set(String.Format("output.invert.{0}", index), (out_ctrl & 1) == 1);
                else  // all other pulses are noninverting if high while low byte of pulse is set
                    ks.Set(String.Format("output.invert.{0}", index), !((pulses[j].day & 0x80) == 0x80));

                outputType = 0;
                // Finds the first type whose pattern equals the output's masked bits. With 0x5E,
                // output 2's masked bits are 0x48, which gives type 1. No match falls back to type
                // 0.
                for (; outputType < 4; outputType++)
                {
                    if ((out_ctrl & outputConfigMask[j]) == outputConfigType[j, outputType])
                        break;
                }
                if (outputType == 4)
                    outputType = 0;
                ks.Set(String.Format("output.type.{0}", index), outputType);
                // The first unit byte with bit 6 clear sets the frequency base: day 0, hour 1,
                // minute 2, second 3. The offset is counted in hundredths from the finer bytes.
                // Hour 1, minute 2, second 3, hundredth 4 on a daily pulse gives 360000 + 12000 +
                // 300 + 4 = 372304.
                if ((pulses[j].day & 0x40) != 0x40)
                {
                    ks.Set(String.Format("output.pulse.frequency_base.{0}", index), (byte)0);
                    // Bit 7 of day is the invert flag, so it is masked off; bit 6 is already known
                    // to be clear here.
                    ks.Set(String.Format("output.pulse.frequency.{0}", index), (uint)(pulses[j].day & 0x7f));
                    ks.Set(String.Format("output.pulse.offset.{0}", index),
                        (uint)((pulses[j].hour * 100 * 60 * 60) +
                        (pulses[j].minute * 100 * 60) +
                        (pulses[j].second * 100) +
                        pulses[j].hundredth));
                }
                else if ((pulses[j].hour & 0x40) != 0x40)
                {
                    ks.Set(String.Format("output.pulse.frequency_base.{0}", index), (byte)1);
                    ks.Set(String.Format("output.pulse.frequency.{0}", index), (uint)(pulses[j].hour));
                    ks.Set(String.Format("output.pulse.offset.{0}", index),
                        (uint)((pulses[j].minute * 100 * 60) +
                        (pulses[j].second * 100) +
                        pulses[j].hundredth));
                }
                else if ((pulses[j].minute & 0x40) != 0x40)
                {
                    ks.Set(String.Format("output.pulse.frequency_base.{0}", index), (byte)2);
                    ks.Set(String.Format("output.pulse.frequency.{0}", index), (uint)(pulses[j].minute));
                    ks.Set(String.Format("output.pulse.offset.{0}", index),
                        (uint)((pulses[j].second * 100) +
                        pulses[j].hundredth));
                }
                else if ((pulses[j].second & 0x40) != 0x40)
                {
                    ks.Set(String.Format("output.pulse.frequency_base.{0}", index), (byte)3);
                    ks.Set(String.Format("output.pulse.frequency.{0}", index), (uint)(pulses[j].second));
                    ks.Set(String.Format("output.pulse.offset.{0}", index), (uint)pulses[j].hundredth);
                }
                else
                {
                    // All four unit bytes have bit 6 set, as in the 1000-per-second form, where
                    // convert_pulse_spec stores second as 255. It is published with offset 0 and
                    // duration 1.
                    ks.Set(String.Format("output.pulse.frequency_base.{0}", index), (byte)3);
                    ks.Set(String.Format("output.pulse.frequency.{0}", index), (uint)1000);
                    ks.Set(String.Format("output.pulse.offset.{0}", index), (uint)0);
                    ks.Set(String.Format("output.pulse.duration.{0}", index), (uint)1);
                }
            }

            // TTM units report no host version and gain the mobile GPS and plug-in type keys.
            // Other units expose the decoded version and copy host.serial_number into
            // system.clock_serial_number.
            if (isTTM)
            {
                version = null;
                ks.Set("gps.mobile_gps", ((function2 & 0x20) == 0x20));
                ks.Remove("serial.9bit.1");
                // The top two bits of switch2, 0, 64, 128 and 192, give plug-in types 12, 13, 4
                // and 0.
                switch (switch2 & 0xc0)
                {
                    case 0: ks.Set("output.plugin.type.1", (uint)12); break;
                    case 64: ks.Set("output.plugin.type.1", (uint)13); break;
                    case 128: ks.Set("output.plugin.type.1", (uint)4); break;
                    case 192: ks.Set("output.plugin.type.1", (uint)0); break;
                    default: break;
                }
            }
            else
            {
                ks.Set("host.version", version);
                if (gps_version != null)
                    ks.Set("gps.version", gps_version);

                // make consistent the two serial number fields
                ks.Set("system.clock_serial_number", ks.Get("host.serial_number").String);
                objects.Remove("gps.mobile_gps");
            }


            // host.kind is published so config_to_binary can receive it back and rewrite the
            // function bytes.
            ks.Set("host.kind", (uint)detectedUnitKind);
            // The 9-bit serial option is removed when the version number is below 0x02190000.
            if (ClockConnectionInfo.NewVersionBreakdown.version_to_uint32(version) < 0x02190000)
            {
                // Remove 9-bit serial param
                ks.Remove("serial.9bit.1");
            }

            // With function1 bit 0 set, baud and parity come from bits 0-1 and 2-3 of the serial
            // control byte, so control byte 0x0B gives baud 3 and parity 2, and 9-bit mode is
            // hidden. Otherwise non-TTM units use the newer serial config byte, provided it was
            // read and is not 0xff.
            if ((function1 & 0x01) == 0x01)
            {
                ks.Set("serial.baud_rate.1", (byte)(serial_port_control & 0x03));
                ks.Set("serial.parity.1", (byte)((serial_port_control & 0x0c) >> 2));
                ks.Remove("serial.9bit.1");
            }
            else if(!isTTM)
            {
                if (host_ver_83_changed && serial_config != 0xff)
                {
                    // The low six bits are one-hot: 0x08 gives baud index 3 and 0x20 gives 5, and
                    // any other pattern leaves the baud key unset. The top two bits give parity: 0
                    // or 1 map to 0, 2 to 2, and 3 to 1.
                    switch (serial_config & 0x3f)
                    {
                        case 0x01: ks.Set("serial.baud_rate.1", (byte)0); break;
                        case 0x02: ks.Set("serial.baud_rate.1", (byte)1); break;
                        case 0x04: ks.Set("serial.baud_rate.1", (byte)2); break;
                        case 0x08: ks.Set("serial.baud_rate.1", (byte)3); break;
                        case 0x10: ks.Set("serial.baud_rate.1", (byte)4); break;
                        case 0x20: ks.Set("serial.baud_rate.1", (byte)5); break;
                    }
                    switch (serial_config >> 6)
                    {
                        case 0: ks.Set("serial.parity.1", (byte)0); break;
                        case 1: ks.Set("serial.parity.1", (byte)0); break;
                        case 2: ks.Set("serial.parity.1", (byte)2); break;
                        case 3: ks.Set("serial.parity.1", (byte)1); break;
                    }
                }
            }
            int i_syslog = 1;
            foreach (Tuple<int, IPAddress> tuple in subs)
            {
                if(BitConverter.ToUInt32(tuple.Item2.GetAddressBytes(),0) != 0)
                {
                    ks.Set(String.Format("subscription.type.{0}", i_syslog), (uint)tuple.Item1);
                    ks.Set(String.Format("subscription.ipv4_address.{0}", i_syslog), tuple.Item2);
                    ks.Set(String.Format("subscription.security_name.{0}", i_syslog), "");
                    ks.Set(String.Format("subscription.mask.{0}", i_syslog), (uint)0xffffffff);
                    i_syslog++;
                }
            }
            for(; i_syslog <= 7; i_syslog++)
            {
                ks.Set(String.Format("subscription.type.{0}", i_syslog), (uint)128);
                ks.Set(String.Format("subscription.ipv4_address.{0}", i_syslog), IPAddress.Any);
                ks.Set(String.Format("subscription.security_name.{0}", i_syslog), "");
                ks.Set(String.Format("subscription.mask.{0}", i_syslog), (uint)0xffffffff);
            }

            // SNMP Version string
            string build = (string)accessor.get("system.version");
            // TTM units, and units without a version, get only the model and build text.
            if (version != null && !isTTM)
            {
                if (gps_version != null)
                {
                    ks.Set("snmp.sysDescr", String.Format("{0} [{1}, {2}, {3}]", model, version, build, gps_version));
                    ks.Set("gps.version", gps_version);
                }
                else
                {
                    ks.Set("snmp.sysDescr", String.Format("{0} [{1}, {2}]", model, version, build));
                }
            }
            else
            {
                ks.Set("snmp.sysDescr", String.Format("{0} [{1}]", model, build));
            }

            // Fixed values for keys that have no bytes in this block.
            ks.Set("user.own.group", 1);
            ks.Set("system.product_code", "");
            ks.Set("system.restart", (uint)0);
            ks.Set("user.own.permissions", new byte[0]);
            ks.Set("user.own.must_change_password", false);
            ks.Set("user.own.supervisor", false);
            ks.Set("user.own.name", "user");
            ks.Set("system.protocol_version", 1);

            ks.Set("system.is_ttm", isTTM);
            // Function2 bit 7, the fibre-slave option, forces MaxSats to 0. Otherwise the existing
            // maximum satellite count is used, or 14 when there is none.
            if ((function2 & 128) == 128)
                ks.Set("MaxSats", 0);
            else if (ks.ContainsKey("gps.sat_count.max"))
                ks.Set("MaxSats", ks["gps.sat_count.max"].Int32);
            else
                ks.Set("MaxSats", 14);
            ks.SetAccess("MaxSats", KavElement.AccessType.ReadOnly);

            if (isTTM)
            {
                // TTM outputs are labelled A and B. Other units get P2 and P3, plus a third port
                // that depends on the kind.
                ks.Set("output.port_designator.1", "A");
                ks.Set("output.port_designator.2", "B");
            }
            else
            {
                ks.Set("output.port_designator.1", "P2");
                ks.Set("output.port_designator.2", "P3");
                switch (detectedUnitKind)
                {
                    case UnitKind.TCG02E_MPH:
                    case UnitKind.TCG02G_MPH:
                        ks.Set("output.port_designator.3", "P11");
                        break;
                    case UnitKind.TCG02E_T1E1:
                    case UnitKind.TCG02G_T1E1:
                        ks.Set("output.port_designator.3", "P9");
                        break;
                    case UnitKind.TCG08E:
                    default:
                        ks.Set("output.port_designator.3", "P4 (Pin1)");
                        break;
                }
            }

            // Access flags and tags are set last, so every key added above receives them.
            set_access(ks);
            return ks;
        }

        /// <summary>
        /// Joins a stem and an index the same way the layout and object keys are numbered:
        /// k("ntp.key.value", 2) gives ntp.key.value.2.
        /// </summary>
        public string k(string key, int index)
        {
            return String.Format("{0}.{1}", key, index);
        }

        /// <summary>
        /// Sets flag in flags when the element is true and clears it otherwise, leaving the other
        /// bits untouched. Flags 0x06 with flag 0x04 and false gives 0x02.
        /// </summary>
        public uint bc(KavElement elt, uint flags, uint flag)
        {
            if (elt.Bool)
                flags |= flag;
            else
                flags &= ~flag;
            return flags;
        }

        /// <summary>
        /// Builds the stored pulse bytes from a base unit, a count per unit, and an offset in
        /// hundredths. The count is clamped: 1..24 per day, 1..60 per hour or minute, 1..50 per
        /// second. Frequency 1000 on the per-second base means 255 in the second byte. The offset
        /// is capped at one period minus one hundredth, then split into hundredths, seconds,
        /// minutes and hours. Example: base 1, count 4, offset 1500 gives day 255, hour 4,
        /// second 15, and every other byte 0.
        /// </summary>
        private OldPulseSpec convert_pulse_spec(byte freqBase, uint freq, uint off)
        {
            OldPulseSpec result = new OldPulseSpec(freqBase);
            uint factor = 0;
            switch (freqBase)
            {
                case 0:
                    result.day = (byte)freq;
                    if (result.day > 24) result.day = 24;
                    if (result.day < 1) result.day = 1;
                    // factor is one period in hundredths: 4 pulses per day gives 2160000.
                    factor = (uint)(3600 * 24 * 100 / result.day);
                    break;
                case 1:
                    result.hour = (byte)freq;
                    if (result.hour > 60) result.hour = 60;
                    if (result.hour < 1) result.hour = 1;
                    factor = (uint)(60 * 60 * 100 / result.hour);
                    break;
                case 2:
                    result.minute = (byte)freq;
                    if (result.minute > 60) result.minute = 60;
                    if (result.minute < 1) result.minute = 1;
                    factor = (uint)(60 * 100 / result.minute);
                    break;
                case 3:
                    // 1000 selects the 1000-per-second form. second becomes 255 and the period is
                    // one hundredth, so any offset collapses to 0.
                    if (freq == 1000)
                    {
                        result.second = 255;
                        factor = 1;
                    }
                    else
                    {
                        result.second = (byte)freq;
                        if (result.second > 50) result.second = 50;
                        if (result.second < 1) result.second = 1;
                        factor = (uint)(100 / result.second);
                    }
                    break;
            }
            // Caps the offset at one period minus one hundredth. A zero offset leaves the
            // constructor's zeros in place.
            uint counter = factor - 1;
            if (off < counter)
                counter = off;
            // Successive divide-and-remainder steps split the hundredths into hundredth, second,
            // minute and hour bytes, each step running only while a quotient remains. 372304 gives
            // 4, 3, 2 and 1.
            if (counter > 0)
            {
                uint md;
                md = counter;
                counter = counter / 100;
                md -= (counter * 100);
                result.hundredth = (byte)(md);
                if (counter > 0)
                {
                    md = counter;
                    counter = counter / 60;
                    md -= (counter * 60);
                    result.second = (byte)(md);
                    if (counter > 0)
                    {
                        md = counter;
                        counter = counter / 60;
                        md -= (counter * 60);
                        result.minute = (byte)(md);
                        if (counter > 0)
                        {
                            md = counter;
                            // Whole days drop out; the counter is already below one period, which
                            // is at most one day.
                            counter = counter / 24;
                            md -= (counter * 24);
                            result.hour = (byte)(md);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a copy of input with every field's layout default written over it for the active
        /// layout; input itself is left unchanged. Fields without a default keep the copied bytes.
        /// </summary>
        public byte[] default_config(byte[] input)
        {
            var result = new byte[input.Length];
            Array.Copy(input, result, input.Length);
            var accessor = new ConfigAccessor(result, legacy);
            accessor.defaults();
            return result;
        }

        /// <summary>
        /// Turns a log2 interval into a plain count. 127 gives 0, negatives give 1, 0 to 14 give 1
        /// &lt;&lt; v (3 gives 8), and 15 or more give 0xffff.
        /// </summary>
        public static ushort log_to_interval(int v)
        {
            if (v == 127)
                v = 0;
            else if (v < 0)
                v = 1;
            else if (v < 15)
                v = 1 << v;
            else
                v = 0xffff;
            return (ushort)v;
        }

        /// <summary>
        /// Reverse direction of log_to_interval: 0 gives 127, and any other input gives the
        /// exponent from 0 to 6 whose power of two is nearest, taking the lower exponent on ties.
        /// 12 is 4 away from both 8 and 16 and gives 3. 100 gives 6, because 128 is never tried. A
        /// negative input is first raised by 0xffff.
        /// </summary>
        public static int interval_to_log(int input)
        {
            if (input == 0)
                return 127;
            if (input < 0)
                input += 0xffff;
            int activeBit = 0, activeDelta = 0x7fffffff;
            for (int i = 0; i < 7; ++i)
            {
                int x = (1 << i) - input;
                if (x < 0)
                    x = -x;
                if (x < activeDelta)
                {
                    activeDelta = x;
                    activeBit = i;
                }
            }
            return activeBit;
        }

        /// <summary>
        /// Builds a new block from input with the changes in config applied; input is copied rather
        /// than modified, and null input gives null. Decoding input produces starter_set, the
        /// current values overlaid with config, so paired keys can be encoded together. Plain
        /// fields are written directly, packed bytes are edited as locals and written back at the
        /// end, and the result is decoded once more so the instance's unit state matches what was
        /// written.
        /// </summary>
        public byte[] config_to_binary(byte[] input, KavSet config)
        {

            if (input == null)
                return null;
            byte[] result = new byte[input.Length];
            Array.Copy(input, result, input.Length);
            ConfigAccessor accessor = new ConfigAccessor(result, legacy);

            // Decoding the input also sets isTTM and detectedUnitKind, which the TTM remapping
            // below relies on.
            KavSet starter_set = binary_to_config(input);
            // config values override the decoded ones, and later reads of paired keys use this
            // merged set.
            starter_set.Set(config, false);
            KavElement elt;

            // For TTM units the two durations trade places before the plain copy, matching the
            // decode that shows hardware pulse 3 as output 1. A requested duration.1 is written to
            // duration.3 and the other way round. A zero or missing duration is dropped instead of
            // written. This edits the caller's config set in place.
            if (isTTM)
            {
                uint p1duration, p3duration;
                p1duration = p3duration = 0;
                if (config.TryGetValue("output.pulse.duration.1", out elt))
                {
                    p1duration = elt.UInt32;
                }
                config.Remove("output.pulse.duration.1");
                if (config.TryGetValue("output.pulse.duration.3", out elt))
                {
                    p3duration = elt.UInt32;
                }
                        config.Remove("output.pulse.duration.3");
                if (p3duration != 0)
                {
                    config.Set("output.pulse.duration.1",
                        p3duration,
                        KavElement.AccessType.ReadWrite);
                }
                if (p1duration != 0)
                {
                    config.Set("output.pulse.duration.3",
                        p1duration,
                        KavElement.AccessType.ReadWrite);
                }
            }

            // Writes every directly mapped read-write key in one pass. The returned list keeps the
            // switch below from handling those keys again.
            var already_set = accessor.copy_to_binary(config);

            // The packed bytes are read after the plain copy. Each case below changes a local
            // copy, and all of them are written back together once the loop ends. Bytes absent
            // from the legacy layout read as 0.
            var ntp_flags_old = (byte)accessor.get("alt.ntp.flags");
            byte ptp_flags_old = (byte)accessor.get("alt.ptp.flags");
            byte ptp2_flags_old = (byte)(accessor.get("alt.ptp.flags_2") ?? (byte)0);
            byte func1_old = (byte)accessor.get("alt.function1");
            byte func2_old = (byte)accessor.get("alt.function2");
            byte func3_old = (byte)(accessor.get("alt.function3") ?? (byte)0);
            ushort switch1_old = (ushort)accessor.get("alt.switch1");
            byte switch2_old = (byte)accessor.get("alt.switch2");
            byte switch3_old = (byte)(accessor.get("alt.switch3") ?? (byte)0);
            byte serial_port_control_old = (byte)accessor.get("alt.serial.bpa.flag");
            byte serial_port_config_old = (byte)(accessor.get("alt.serial.config.flags") ?? (byte)0);
            byte output_ctrl_old = (byte)accessor.get("alt.output_config");
            byte security_options_old = (byte)(accessor.get("alt.security.options") ?? (byte)0);


            // Next free trap and syslog slot numbers, counting from 1.
            int snmptraps = 1, syslogs = 1;
            bool outputsubs = false;
            // -1 means the key was not present in config.
            int vlan_id = -1, vlan_priority = -1;
            // Walks the requested keys once. VLAN values are captured whatever else happens, and
            // every key not already written is routed by its stem.
            foreach (var pair in config)
            {
                if (pair.Key == "eth.vlan.id")
                    vlan_id = (int)pair.Value.UInt32;
                if (pair.Key == "eth.vlan.priority")
                    vlan_priority = (int)pair.Value.UInt32;

                // Splits a trailing number off the key: output.type.2 gives stem output.type and
                // index 2. A key without one keeps the whole key as its stem and index 0.
                if (!already_set.Contains(pair.Key))
                {
                    int index = 0;
                    int index2 = 0;
                    string stem = pair.Key;
                    string last = pair.Key.Split('.').Last();
                    if (!Int32.TryParse(last, out index))
                        index = 0;
                    else
                        stem = stem.Substring(0, stem.Length - last.Length - 1);

                    //Ignored changes to read-only values
                    if (objects.ContainsKey(pair.Key) && objects[pair.Key].readOnly)
                        continue;

                    switch (stem)
                    {
                        case "host.kind":
                            {
                                //If changing the unit type then we need to remove any stale config set by other units
                                //This is needed to stop fields that aren't valid for this unit type being set to random data in the config blob
                                const byte function1_mask = 0xCF;//remove T1E1 and TCG02E
                                const byte function2_mask = 0xE8;//remove TCG02E, TCG08E
                                const byte function3_mask = 0xF5;//remove TCG02E, removing TCG02E here is required for T1E1/MPH units to override the function2 value
                                // The masks clear function1 bits 4-5, function2 bits 0, 1, 2 and
                                // 4, and function3 bits 1 and 3 before the new kind's bits are
                                // set.
                                func1_old &= function1_mask;
                                func2_old &= function2_mask;
                                func3_old &= function3_mask;

                                // Sets the same bits the detection in binary_to_config reads.
                                // TCG02G sets function3 bits 1 and 3, which decodes back as
                                // TCG02G. Kinds not listed keep the masked bytes only.
                                switch ((UnitKind)pair.Value.UInt32)
                                {
                                    case UnitKind.TCG01E:
                                    case UnitKind.NTS:
                                    case UnitKind.OTCCM300:
                                        break;
                                    case UnitKind.TCG02E:
                                        {
                                            func3_old |= 0x02;
                                        }
                                        break;
                                    case UnitKind.TCG02G:
                                        {
                                            func3_old |= 0x0A;
                                        }
                                        break;
                                    case UnitKind.TCG08E:
                                        {
                                            func2_old |= 0x10;
                                        }
                                        break;
                                    case UnitKind.OTCCM400:
                                        {
                                            func1_old |= 0x20; //dual supply
                                            func2_old |= 0x02; //ccm400 unit
                                        }break;
                                    case UnitKind.TCG02E_T1E1:
                                        {
                                            func1_old |= 0x20;//dual supply
                                            func2_old |= 0x01;//wide board
                                        } break;
                                    case UnitKind.TCG02G_T1E1:
                                        {
                                            func1_old |= 0x20;//dual supply
                                            func2_old |= 0x01;//wide board
                                            func3_old |= 0x08;//test card with GNSS
                                        } break;
                                    case UnitKind.TCG02E_MPH:
                                        {
                                            func1_old |= 0x20;//dual supply
                                        } break;
                                    case UnitKind.TCG02G_MPH:
                                        {
                                            func1_old |= 0x20;//dual supply
                                            func3_old |= 0x08;//test card with GNSS
                                        } break;
                                    case UnitKind.OTCCM200:
                                        {
                                            func2_old |= 0x02;
                                        }
                                        break;
                                    case UnitKind.TCG01G:
                                        {
                                            func3_old |= 0x08;
                                        }
                                        break;
                                }
                            }
                            break;

                        // The current password is written as given.
                        case "rcm.security.password.current":
                            accessor.set("alt.security.password.current", pair.Value.ByteArray);
                            already_set.Add(stem);
                            break;
                        case "rcm.security.password.new":
                        case "rcm.security.change":
                        case "rcm.security.enable":
                            {
                                // Both flags are taken from the merged set, so changing only one
                                // of the three keys still encodes all of them together.
                                bool enabled = starter_set["rcm.security.enable"].Bool;
                                bool change = starter_set["rcm.security.change"].Bool;
                                // Clears the enable and change bits; bit 2, the write check, is
                                // kept. With enable on, change also sets its bit and writes the new
                                // password.
                                security_options_old &= 0xfc;
                                if (enabled)
                                {
                                    security_options_old |= RCM_SECURITY_ENABLE;
                                    if (change)
                                    {
                                        security_options_old |= RCM_SECURITY_PASSWORD_CHANGE | RCM_SECURITY_ENABLE;
                                        accessor.set("alt.security.password.new", starter_set["rcm.security.password.new"].ByteArray);
                                    }
                                }
                                already_set.Add("rcm.security.password.new");
                                already_set.Add("rcm.security.change");
                                already_set.Add("rcm.security.enable");
                            }
                            break;
                        case "ipv4.dhcp.enable":
                            // Turning DHCP on zeroes the configured address, the same test
                            // binary_to_config uses. Turning it off leaves the address to the
                            // ipv4.address key.
                            if (pair.Value.Bool)
                                accessor.set("ipv4.address", new byte[4]);
                            already_set.Add(stem);
                            break;
                        case "subscription.type":
                        case "subscription.ipv4_address":
                            outputsubs = true;
                            // Each slot is read from the merged set by its index. Types 0, 1, 3
                            // and 128 fill trap slots 1-5, and types 7 and 135 fill syslog slots
                            // 1-2, in config order. Extra subscriptions, and those with a zero
                            // address, are dropped; both keys of the slot are marked done either
                            // way.
                            if (BitConverter.ToUInt32(starter_set[k("subscription.ipv4_address", index)].ByteArray, 0) != 0)
                            {
                                switch (starter_set[k("subscription.type", index)].Int32)
                                {
                                    case 0:
                                    case 1:
                                    case 3:
                                    case 128: // snmp trap
                                        {
                                            if (snmptraps > 5)
                                                break;
                                            accessor.set(k("alt.snmp.trap.destination.ipv4", snmptraps++), starter_set[k("subscription.ipv4_address", index)].ByteArray);
                                        }
                                        break;
                                    case 7:
                                    case 135: // syslog
                                        {
                                            if (syslogs <= 2)
                                                accessor.set(k("alt.syslog.destination.ipv4", syslogs++), starter_set[k("subscription.ipv4_address", index)].ByteArray);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            already_set.Add(k("subscription.type", index));
                            already_set.Add(k("subscription.ipv4_address", index));
                            break;
                        case "ntp.enable":
                            // The three NTP flags edit a local copy of the flags byte through bc.
                            ntp_flags_old = (byte)bc(pair.Value, ntp_flags_old, RCM_NTP_ENABLE);
                            already_set.Add(stem);
                            break;
                        case "ntp.md5_auth":
                            ntp_flags_old = (byte)bc(pair.Value, ntp_flags_old, RCM_NTP_USE_MD5);
                            already_set.Add(stem);
                            break;
                        case "ntp.ignore_when_unsynced":
                            ntp_flags_old = (byte)bc(pair.Value, ntp_flags_old, RCM_NTP_SUPPRESS_NULL_TIMESTAMPS);
                            already_set.Add(stem);
                            break;
                        case "ntp.key.value":
                            // Key n is written to MD5 key field n. An index outside 1-5 names no
                            // field, and set refuses it.
                            accessor.set(k("alt.ntp.md5_key.value", index), starter_set[k("ntp.key.value", index)].ByteArray);
                            already_set.Add(k("ntp.key.value", index));
                            break;
                        case "ptp.enable":
                            // PTP flag keys edit the first flags byte locally.
                            ptp_flags_old = (byte)bc(pair.Value, ptp_flags_old, RCM_PTP_ACTIVE);
                            already_set.Add(stem);
                            break;
                        case "ptp.default.two_step":
                            ptp_flags_old = (byte)bc(pair.Value, ptp_flags_old, RCM_PTP_TWO_STEP);
                            already_set.Add(stem);
                            break;
                        case "ptp.default.slave_only":
                            ptp_flags_old = (byte)bc(pair.Value, ptp_flags_old, RCM_PTP_SLAVE_ONLY);
                            already_set.Add(stem);
                            break;
                        case "ptp.port.delay_mechanism":
                            if (pair.Value.UInt32 == 2) // p2p
                                ptp_flags_old |= RCM_PTP_PEER_TO_PEER;
                            else
                                ptp_flags_old &= unchecked((byte)~(uint)(RCM_PTP_PEER_TO_PEER));
                            already_set.Add(pair.Key);
                            break;
                        case "ptp.port.transport":
                            if (pair.Value.UInt32 == 1) // layer 2
                                ptp_flags_old |= RCM_PTP_LAYER2;
                            else
                                ptp_flags_old &= unchecked((byte)~(uint)(RCM_PTP_LAYER2));
                            already_set.Add(pair.Key);
                            break;
                        case "ptp.default.pdelay_alt":
                            // Second PTP flags byte. Any non-zero result sets the extended bit
                            // after the loop.
                            ptp2_flags_old = (byte)bc(pair.Value, ptp2_flags_old, RCM_PTP_PDELAY_ALTERNATIVE);
                            already_set.Add(pair.Key);
                            break;
                        case "ptp.tlv.localtime.require":
                            ptp2_flags_old = (byte)bc(pair.Value, ptp2_flags_old, RCM_PTP_ALT_OFFSET_REQUIRE);
                            already_set.Add(pair.Key);
                            break;
                        case "ptp.tlv.localtime.enable":
                            ptp2_flags_old = (byte)bc(pair.Value, ptp2_flags_old, RCM_PTP_ALT_OFFSET_ENABLE);
                            already_set.Add(pair.Key);
                            break;
                        case "ptp.tlv.localtime.utc_relative":
                            ptp2_flags_old = (byte)bc(pair.Value, ptp2_flags_old, RCM_PTP_ALT_OFFSET_UTC_RELATIVE);
                            already_set.Add(pair.Key);
                            break;
                        case "ptp.tlv.localtime.utc_time":
                            ptp2_flags_old = (byte)bc(pair.Value, ptp2_flags_old, RCM_PTP_ALT_OFFSET_UTC_TIME);
                            already_set.Add(pair.Key);
                            break;
                        case "ptp.tlv.c37_238.require":
                            ptp2_flags_old = (byte)bc(pair.Value, ptp2_flags_old, RCM_PTP_C37_238_TLV_REQUIRE);
                            already_set.Add(pair.Key);
                            break;
                        case "ptp.tlv.approx_moon_phase_enable":
                            ptp2_flags_old = (byte)bc(pair.Value, ptp2_flags_old, RCM_PTP_MOON_PHASE_ENABLE);
                            already_set.Add(pair.Key);
                            break;
                        case "host.options.fibre_slave":
                            // Option bits of the function bytes are edited locally and written
                            // after the loop, on top of any host.kind masking.
                            func2_old = (byte)bc(pair.Value, func2_old, 0x80);
                            already_set.Add(pair.Key);
                            break;
                        case "host.options.bpa":
                            func1_old = (byte)bc(pair.Value, func1_old, 0x01);
                            already_set.Add(pair.Key);
                            break;
                        case "host.options.dte_serial":
                            func1_old = (byte)bc(pair.Value, func1_old, 0x04);
                            already_set.Add(pair.Key);
                            break;
                        case "output.irig.binary_seconds":
                            // switch1 bits mirror the decode: bit 15 binary seconds, 14 IEEE 1344,
                            // 13 AFNOR, 12 IRIG UTC, 11 DCF77 UTC, 10 serial UTC, 9 force sync, 8
                            // suppress indicators, 7 suppress outputs, 5 odd parity.
                            switch1_old = (ushort)bc(pair.Value, switch1_old, 0x8000);
                            already_set.Add(pair.Key);
                            break;
                        case "output.irig.ieee1344_extensions":
                            switch1_old = (ushort)bc(pair.Value, switch1_old, 0x4000);
                            already_set.Add(pair.Key);
                            break;
                        case "output.irig.afnor_nf_s87_500":
                            switch1_old = (ushort)bc(pair.Value, switch1_old, 0x2000);
                            already_set.Add(pair.Key);
                            break;
                        case "output.irig.use_utc_time":
                            switch1_old = (ushort)bc(pair.Value, switch1_old, 0x1000);
                            already_set.Add(pair.Key);
                            break;
                        case "output.irig.odd_parity":
                            switch1_old = (ushort)bc(pair.Value, switch1_old, 0x0020);
                            already_set.Add(pair.Key);
                            break;
                        case "output.dcf77.use_utc_time":
                            switch1_old = (ushort)bc(pair.Value, switch1_old, 0x0800);
                            already_set.Add(pair.Key);
                            break;
                        case "gps.mobile_gps":
                            func2_old = (byte)bc(pair.Value, func2_old, 0x20);
                            break;
                        case "serial.string.use_utc_time":
                            switch1_old = (ushort)bc(pair.Value, switch1_old, 0x0400);
                            already_set.Add(pair.Key);
                            break;
                        case "serial.string":
                            // Replaces the low nibble of switch1 with the serial string format
                            // number.
                            switch1_old &= 0xfff0;
                            switch1_old |= (byte)pair.Value.UInt32;
                            break;
                        case "input.irig.monitor":
                            switch2_old = (byte)bc(pair.Value, switch2_old, 0x04);
                            already_set.Add(pair.Key);
                            break;
                        case "alarms.suppress.power":
                            switch2_old = (byte)bc(pair.Value, switch2_old, 0x10);
                            already_set.Add(pair.Key);
                            break;
                        case "input.event_recording.enable":
                            func1_old = (byte)bc(pair.Value, func1_old, 0x02);
                            already_set.Add(pair.Key);
                            break;
                        case "clock.force_in_sync":
                            switch1_old = (ushort)bc(pair.Value, switch1_old, 0x0200);
                            already_set.Add(pair.Key);
                            break;
                        case "clock.suppress_out_of_sync_indicators":
                            switch1_old = (ushort)bc(pair.Value, switch1_old, 0x0100);
                            already_set.Add(pair.Key);
                            break;
                        case "test.clock.diagnostics":
                            // The diagnostics bit is edited directly in the buffer rather than
                            // through a local copy.
                            accessor.set("alt.function4", (byte)bc(pair.Value, Convert.ToByte(accessor.get("alt.function4")), 0x80));
                            already_set.Add(pair.Key);
                            break;
                        case "clock.suppress_outputs_when_out_of_sync":
                            switch1_old = (ushort)bc(pair.Value, switch1_old, 0x0080);
                            already_set.Add(pair.Key);
                            break;
                        case "time.local.suppress_automatic_dst":
                            serial_port_control_old = (byte)bc(pair.Value, serial_port_control_old, 0x80);
                            already_set.Add(pair.Key);
                            break;
                        case "clock.sync_alarm_holdoff":
                            // Convert to seconds
                            uint v = pair.Value.UInt32 / 10;
                            // Splits whole seconds into low and high bytes: 3000 deciseconds is
                            // 300 seconds, written as 44 and 1. In the legacy layout the high byte
                            // has no field and is not written.
                            accessor.set("alt.clock.sync_alarm_holdoff", (byte)(v & 0xff));
                            accessor.set("alt.clock.sync_alarm_holdoff_hi", (byte)((v >> 8) & 0xff));
                            already_set.Add(pair.Key);
                            break;

                        case "host.serial_number":
                        case "system.clock_serial_number":
                            // Read-only
                            break;
                        case "serial.9bit":
                            // switch3 bits: 3 is 9-bit serial, 4 disables serial config, 5
                            // disables GNSS, and the top two hold the constellation.
                            switch3_old = (byte)bc(pair.Value, switch3_old, 0x8);
                            already_set.Add(pair.Key);
                            break;
                        case "config.disable_serial_config":
                            switch3_old = (byte)bc(pair.Value, switch3_old, 0x10);
                            already_set.Add(pair.Key);
                            break;
                        case "gps.disable":
                            switch3_old = (byte)bc(pair.Value, switch3_old, 0x20);
                            already_set.Add(pair.Key);
                            break;
                        case "gps.constellation":
                            switch3_old &= 0x3f; // clear out constellation
                            switch (pair.Value.UInt32)
                            {
                                case 1: switch3_old |= 0x40; break; // GPS only
                                case 2: switch3_old |= 0x80; break; // Glonass only
                                case 3: break; // GPS & Glonass
                            }
                            already_set.Add(pair.Key);
                            break;
                        case "serial.baud_rate":
                        case "serial.parity":
                            {
                                // Baud and parity are always encoded together from the merged set.
                                // The control byte holds the baud capped at 3 and the parity in
                                // bits 2-3. Non-TTM units also get a one-hot newer config byte
                                // with the baud capped at 5, plus 0xC0 for parity 1 or 0x80 for
                                // parity 2. Baud 4 with parity 2 gives control bits 0x0B and
                                // config byte 0x90.
                                byte bpa = (byte)starter_set["serial.baud_rate.1"].UInt32;
                                byte parity = (byte)starter_set["serial.parity.1"].UInt32;
                                // clear the baud rate and parity fields, setting command mode for legacy
                                serial_port_control_old &= 0xf0;
                                serial_port_control_old |= (byte)((bpa>=3)?3:bpa);
                                serial_port_control_old |= (byte)((parity << 2) & 0x0c);
                                if(!isTTM)
                                {
                                    // always set command mode using the safest baud rate for this type of clock
                                    byte fastest = (byte)((1 << ((bpa>=5)?5:bpa)));
                                    serial_port_config_old = fastest;
                                    switch (parity)
                                    {
                                        case 1: serial_port_config_old |= 0xC0; break;
                                        case 2: serial_port_config_old |= 0x80; break;
                                        default: break;
                                    }
                                }
                                already_set.Add("serial.baud_rate.1");
                                already_set.Add("serial.parity.1");
                                break;
                            }
                        case "output.invert":
                            {
                                //TTM outputs are presented as 2 and 4 in the UI, but the firmware
                                //mapping matches the hardware, so outputs 1 and 3 are swapped here
                                index2 = index;
                                if (isTTM)
                                {
                                    if (index == 1) index2 = 3;
                                    else if (index == 3) index2 = 1;
                                }
                                // Outputs 1 and 2 keep their invert flag in bit 7 of their pulse
                                // day byte, cleared when inverted. Output 3 keeps it in bit 0 of
                                // the output config byte.
                                switch (index2)
                                {
                                    case 1:
                                    case 2:
                                        byte pulseDay = (byte)accessor.get(k("alt.output.pulse.day", index2));
                                        if (pair.Value.Bool)
                                            pulseDay &= 0x7f;
                                        else
                                            pulseDay |= 0x80;
                                        accessor.set(k("alt.output.pulse.day", index2), pulseDay);
                                        break;
                                    case 3:
                                        output_ctrl_old = (byte)bc(pair.Value, output_ctrl_old, 0x01);
                                        break;
                                }
                            }
                            break;
                        case "output.type":
                            // Same TTM swap of outputs 1 and 3 as in the invert case.
                            index2 = index;
                            if (isTTM)
                            {
                                if (index == 1) index2 = 3;
                                else if (index == 3) index2 = 1;
                            }
                            // Clears the output's bits and sets the pattern for the requested
                            // type, the reverse of the decode table lookup; type 1 on output 2
                            // sets 0x48.
                            output_ctrl_old &= (byte)~outputConfigMask[index2 - 1];
                            output_ctrl_old |= outputConfigType[index2 - 1, pair.Value.UInt32];
                            already_set.Add(pair.Key);
                            break;
                        case "output.pulse.frequency_base":
                        case "output.pulse.frequency":
                        case "output.pulse.offset":
                            {
                                index2 = index;
                                if (isTTM)
                                {
                                    if (index == 1) index2 = 3;
                                    else if (index == 3) index2 = 1;
                                }
                                // frequency_base, frequency and offset are encoded together from
                                // the merged set into five pulse bytes. Bit 7 of the stored day
                                // byte, the invert flag, is kept.
                                OldPulseSpec spec = convert_pulse_spec(
                                    (byte)starter_set[k("output.pulse.frequency_base", index)].UInt32,
                                    starter_set[k("output.pulse.frequency", index)].UInt32,
                                    starter_set[k("output.pulse.offset", index)].UInt32);
                                byte day = (byte)accessor.get(k("alt.output.pulse.day", index));
                                day &= 0x80; // save prior to-zero polarity information
                                day |= (byte)(spec.day & 0x7f);
                                accessor.set(k("alt.output.pulse.day", index2), day);
                                accessor.set(k("alt.output.pulse.hour", index2), spec.hour);
                                accessor.set(k("alt.output.pulse.minute", index2), spec.minute);
                                accessor.set(k("alt.output.pulse.second", index2), spec.second);
                                accessor.set(k("alt.output.pulse.hundredths", index2), spec.hundredth);
                                already_set.Add(k("output.pulse.frequency_base", index));
                                already_set.Add(k("output.pulse.frequency", index));
                                already_set.Add(k("output.pulse.offset", index));
                            }
                            break;
                        case "localtime.lst_offset":
                        case "localtime.ldt_offset":
                            {
                                Byte sign = 0;
                                // Splits signed minutes into sign, hours and minutes: -330 gives
                                // 0xFF, 5 and 30, the reverse of the decode.
                                int offset = pair.Value.Int32;
                                if (offset < 0)
                                {
                                    sign = 0xff;
                                    offset = -offset;
                                }
                                Byte minute = (Byte)(offset % 60);
                                offset /= 60;
                                // The stem names both the key and its three alt. fields, for
                                // example alt.localtime.lst_offset.sign.
                                accessor.set(String.Format("alt.{0}.sign", stem), sign);
                                accessor.set(String.Format("alt.{0}.hour", stem), (Byte)offset);
                                accessor.set(String.Format("alt.{0}.minute", stem), minute);
                                already_set.Add(pair.Key);
                            }
                            break;
                        case "localtime.ldt_on.day_of_week":
                        case "localtime.ldt_on.instance":
                            {
                                // Packs day_of_week and instance into one byte. Day 0 gives 0x80
                                // with a five-bit instance; otherwise the byte is (day - 1) << 3
                                // with a three-bit instance, so day 3, instance 3 gives 0x13.
                                Byte day_of_week = (Byte)starter_set["localtime.ldt_on.day_of_week"].UInt32;
                                Byte instance = (Byte)starter_set["localtime.ldt_on.instance"].UInt32;
                                if (day_of_week == 0)
                                    day_of_week = (Byte)(0x80 | (instance & 0x1f));
                                else
                                    day_of_week = (Byte)(((day_of_week - 1) << 3) | (instance & 0x7));
                                accessor.set("alt.localtime.ldt_on.sunday", day_of_week);
                                already_set.Add("localtime.ldt_on.day_of_week");
                                already_set.Add("localtime.ldt_on.instance");
                            }
                            break;
                        case "localtime.ldt_off.day_of_week":
                        case "localtime.ldt_off.instance":
                            {
                                // Same packing as the daylight start byte.
                                Byte day_of_week = (Byte)starter_set["localtime.ldt_off.day_of_week"].UInt32;
                                Byte instance = (Byte)starter_set["localtime.ldt_off.instance"].UInt32;
                                if (day_of_week == 0)
                                    day_of_week = (Byte)(0x80 | (instance & 0x1f));
                                else
                                    day_of_week = (Byte)(((day_of_week - 1) << 3) | (instance & 0x7));
                                accessor.set("alt.localtime.ldt_off.sunday", day_of_week);
                                already_set.Add("localtime.ldt_off.day_of_week");
                                already_set.Add("localtime.ldt_off.instance");
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // The T1/E1 block is always rewritten: the current registers are loaded, any telecoms
            // keys in config are applied, and the result is stored.
            var t1e1 = new T1E1Regs();
            t1e1.from_registers((byte[])accessor.get("alt.t1e1.regs"));
            t1e1.from_kav(config);
            accessor.set("alt.t1e1.regs", t1e1.Registers);

            // If only one of id and priority was given, the other comes from the buffer when
            // tagging is on, and is 0 otherwise. Tagging is then enabled when either value ends up
            // non-zero.
            if (vlan_id != -1 || vlan_priority != -1)
            {
                bool vlanActive = (Convert.ToByte(accessor.get("alt.eth.vlan.enable")) != 0);
                if (vlan_id == -1)
                    vlan_id = vlanActive ? Convert.ToInt32(accessor.get("eth.vlan.id")) : 0;
                if (vlan_priority == -1)
                    vlan_priority = vlanActive ? Convert.ToInt32(accessor.get("eth.vlan.priority")) : 0;
                if (vlan_priority != 0 || vlan_id != 0)
                    accessor.set("alt.eth.vlan.enable", 1);
                else
                    accessor.set("alt.eth.vlan.enable", 0);
                accessor.set("eth.vlan.id", vlan_id);
                accessor.set("eth.vlan.priority", vlan_priority);
            }

            // The decoder ignores flags_2 unless this bit is set, so any non-zero second byte sets
            // it.
            if (ptp2_flags_old != 0)
                ptp_flags_old |= RCM_PTP_MORE;

            // Packed bytes are written back last, after the loop. In the legacy layout set refuses
            // the newer-only ones.
            accessor.set("alt.ntp.flags", ntp_flags_old);
            accessor.set("alt.ptp.flags", ptp_flags_old);
            accessor.set("alt.ptp.flags_2", ptp2_flags_old);
            accessor.set("alt.function1", func1_old);
            accessor.set("alt.function2", func2_old);
            accessor.set("alt.function3", func3_old);
            accessor.set("alt.switch1", switch1_old);
            accessor.set("alt.switch2", switch2_old);
            accessor.set("alt.switch3", switch3_old);
            accessor.set("alt.serial.bpa.flag", serial_port_control_old);
            accessor.set("alt.serial.config.flags", serial_port_config_old);
            accessor.set("alt.output_config", output_ctrl_old);
            accessor.set("alt.security.options", security_options_old);

            // Once any subscription was given, the remaining slots are zeroed, so old destinations
            // that no subscription names are cleared.
            if (outputsubs)
            {
                while (snmptraps <= 5)
                    accessor.set(k("alt.snmp.trap.destination.ipv4", snmptraps++), new byte[4]);
                while (syslogs <= 2)
                    accessor.set(k("alt.syslog.destination.ipv4", syslogs++), new byte[4]);
            }

            // Decodes the written block again and discards the set, so isTTM, detectedUnitKind and
            // hasDualSupplies describe the new bytes, for example after a host.kind change.
            binary_to_config(result);
            return result;
        }

        /// <summary>
        /// Exact number of bytes binary_to_status reads: 217 for the legacy block and 243 for the
        /// newer one. The newer block adds one header byte, two satellite slots of 12 bytes each,
        /// and the power byte.
        /// </summary>
        public uint MinimumLengthStatus
        {
            get
            {
                return legacy ? (uint)217 : (uint)243;
            }
        }

        /// <summary>
        /// Parses a status block into status keys, or returns null when the block is null or
        /// shorter than MinimumLengthStatus. Fields are read strictly in sequence, so changing the
        /// size of any read shifts everything after it. The alarm rules depend on detectedUnitKind
        /// from the last config decode.
        /// </summary>
        public KavSet binary_to_status(byte[] binary)
        {
            if (binary == null || binary.Length < MinimumLengthStatus)
                return null;

            MemoryStream ms = new MemoryStream(binary, false);
            BEReader reader = new BEReader(ms);
            KavSet result = new KavSet();

            if (legacy)
            {
                reader.skip(32);
            }
            else
            {
                reader.skip(33);
            }

            // Latitude and longitude arrive as radians in 32-bit floats and are stored as
            // milliarcseconds, so 0.5 rad gives about 103132403. Height is scaled by 100.
            result.Set("gps.position.latitude", (int)(reader.read_float32() * 3600 * 180 / Math.PI * 1000));
            result.Set("gps.position.longitude", (int)(reader.read_float32() * 3600 * 180 / Math.PI * 1000));
            result.Set("gps.position.height", (int)(reader.read_float32() * 100));
            // A 16-bit word packing antenna, survey, satellite and receiver state.
            ushort antenna = reader.read_uint16();

            // Bits 1-2: 0 is OK, 1 or 2 is a failure, and 3 sets no text.
            switch ((antenna & 0x6) >> 1)
            {
                case 0x00: result.Set("status.text.antenna", "Antenna OK"); break;
                case 0x01: result.Set("status.text.antenna", "Antenna Fail"); break;
                case 0x02: result.Set("status.text.antenna", "Antenna Fail"); break;
                default: break;
            }

            result.Set("alarms.active.antenna_low", (antenna & 0x2) == 0x2);
            result.Set("alarms.active.antenna_high", (antenna & 0x4) == 0x4);
            // Bit 7 set reports survey progress 0 and also marks the almanac complete; clear
            // reports 100.
            if ((antenna & 0x80) == 0x80)
                result.Set("gps.survey_progress", 0);
            else
                result.Set("gps.survey_progress", 100);

            // Bit 3 is the low-satellite alarm, reported false for the TTM, OTCCM300 and N1 kinds.
            if(detectedUnitKind == UnitKind.TTM || detectedUnitKind == UnitKind.OTCCM300 || detectedUnitKind == UnitKind.N1)
            {
                result.Set("alarms.active.satellites_low", false);
            }
            else
            {
                result.Set("alarms.active.satellites_low", (antenna & 0x8) == 0x8);
            }

            // The top three bits map 4 to 0, 2 to 3, 3 to 2, and anything else to 1.
            switch (antenna >> 13)
            {
                case 0x04: result.Set("gps.status", 0); break;
                case 0x02: result.Set("gps.status", 3); break;
                case 0x03: result.Set("gps.status", 2); break;
                default: result.Set("gps.status", 1); break;
            }

            result.Set("gps.almanac_complete", ((antenna >> 7) & 0x1) == 1);
            result.Set("gps.sat_count.visible", reader.read_byte());
            int j = 1;
            // Each slot is 12 bytes: number, active, ephemeris and signal-to-noise, then elevation
            // and azimuth floats. Empty slots (number 0) are skipped, and used slots are packed
            // into consecutive indexes from 1, so the output has no gaps.
            for (int i = 1; i <= (legacy ? 12 : 14); ++i)
            {
                byte sv = reader.read_byte();
                if (sv == 0)
                {
                    reader.skip(11);
                    continue;
                }
                result.Set(String.Format("satellite.sv.{0}", j), sv);
                result.Set(String.Format("satellite.active.{0}", j), reader.read_byte() != 0);
                result.Set(String.Format("satellite.ephemeris.{0}", j), reader.read_byte() != 0);
                result.Set(String.Format("satellite.signal_to_noise.{0}", j), reader.read_byte());
                result.Set(String.Format("satellite.position.elevation.{0}", j), String.Format("{0}", reader.read_float32()));
                result.Set(String.Format("satellite.position.azimuth.{0}", j), String.Format("{0}", reader.read_float32()));
                j += 1;
            }

            // Pads the remaining indexes with zeros so every slot key is present.
            for (; j <= (legacy ? 12 : 14); ++j)
            {
                result.Set(String.Format("satellite.sv.{0}", j), 0);
                result.Set(String.Format("satellite.active.{0}", j), false);
                result.Set(String.Format("satellite.ephemeris.{0}", j), false);
                result.Set(String.Format("satellite.signal_to_noise.{0}", j), 0);
                result.Set(String.Format("satellite.position.elevation.{0}", j), "0.0");
                result.Set(String.Format("satellite.position.azimuth.{0}", j), "0.0");
            }

            result.Set("gps.sat_count.timing", reader.read_byte());
            // Six bytes are read and discarded.
            reader.read_uint32();
            reader.read_uint16();
            // The stored offset is published with 19 added.
            result.Set("time.utc.offset", 19 + reader.read_int16());

            result.Set("time.local.year", reader.read_uint16());
            result.Set("time.local.month", reader.read_byte());
            result.Set("time.local.day", reader.read_byte());
            result.Set("time.local.hour", reader.read_byte());
            result.Set("time.local.minute", reader.read_byte());
            result.Set("time.local.second", reader.read_byte());
            result.Set("time.utc.year", reader.read_uint16());
            result.Set("time.utc.month", reader.read_byte());
            result.Set("time.utc.day", reader.read_byte());
            result.Set("time.utc.hour", reader.read_byte());
            result.Set("time.utc.minute", reader.read_byte());
            result.Set("time.utc.second", reader.read_byte());
            if (legacy)
            {
                // Local offset in hours is a signed byte plus a pad byte in legacy blocks and a
                // 16-bit value otherwise. It is published in minutes, so -5 gives -300.
                result.Set("time.local.offset", ((sbyte)reader.read_byte()) * 60);
                reader.skip(1);
            }
            else
            {
                result.Set("time.local.offset", reader.read_int16() * 60);
            }

            // trim selects the sync state: 0x02 is holdover (state 1), 0x01 synced (state 2), 0xff
            // synced under test (test state 3), and anything else not synced (state 0).
            var trim = reader.read_byte();

            //When the test state starts, the product immediately ceases to be synchronized 
            //This means that the normal non-test state condition is true. Therefore when this test
            //state is set we also change the bits that indicate synchronisation statues and outputs validity.
            //test type to give GPS back
            result.Set("source.test.state", 0x0);
            if (trim == 0x02)
            {
                result.Set("clock.state", 1);
                result.Set("alarms.active.non_holdover", false);
                result.Set("alarms.active.holdover", true);
            }
            else
            {
                if (trim == 0x01)
                {
                    result.Set("clock.state", 2);
                    result.Set("alarms.active.non_holdover", false);
                    result.Set("alarms.active.holdover", false);
                }
                else
                {
                    if(trim == 0xff)
                    {
                        result.Set("clock.state", 2);
                        result.Set("alarms.active.non_holdover", false);
                        result.Set("alarms.active.holdover", false);
                        result.Set("source.test.state", 0x3);
                    }
                    else 
                    {
                        result.Set("clock.state", 0);
                        result.Set("alarms.active.non_holdover", true);
                        result.Set("alarms.active.holdover", false);
                    }
                }
            }

            //The power supply bits are only present in the non-legacy status block.
            //TTM-type units set these bits but do not support power supply alarms in the way they appear on the modern units.
            if(!legacy)
            {
                var powerBits = reader.read_byte();

                // Power alarms are false when both supply bits are 0 or the unit is TTM, N1,
                // OTCCM300 or TCG01E. Otherwise a clear bit 1 means supply A failed and a clear
                // bit 0 means supply B failed.
                if(((powerBits & 0x03) == 0) || detectedUnitKind == UnitKind.TTM || detectedUnitKind == UnitKind.N1 || detectedUnitKind == UnitKind.OTCCM300 || detectedUnitKind == UnitKind.TCG01E)
                {
                    result.Set("alarms.active.power_fail_a", false);
                    result.Set("alarms.active.power_fail_b", false);
                }
                else
                {
                    result.Set("alarms.active.power_fail_a", ((powerBits & 0x02) == 0));
                    result.Set("alarms.active.power_fail_b", ((powerBits & 0x01) == 0));
                }
            }

            // Combined status
            StringBuilder status = new StringBuilder();
            // Builds text such as synced(TEST),antenna alarm: the sync state, a test marker, then
            // at most one antenna or satellite note and one power note. Legacy blocks have no
            // power keys, hence the ContainsKey checks.
            if (result["alarms.active.holdover"].Bool)
                status.Append("holdover");
            else if (result["alarms.active.non_holdover"].Bool)
                status.Append("non-holdover");
            else
                status.Append("synced");
            if (result["source.test.state"].Int32 != 0)
                status.Append("(TEST)");

            if (result["alarms.active.antenna_low"].Bool || result["alarms.active.antenna_high"].Bool)
            {
                status.Append(",antenna alarm");
            }
            else if (result["alarms.active.satellites_low"].Bool)
            {
                status.Append(",low sats");
            }
            if (result.ContainsKey("alarms.active.power_fail_a") && result["alarms.active.power_fail_a"].Bool)
                status.Append(",power A fail");
            else if (result.ContainsKey("alarms.active.power_fail_b") && result["alarms.active.power_fail_b"].Bool)
                status.Append(",power B fail");
            result.Set("system.status", status.ToString());

            // Status keys registered in objects are read-only, and unregistered ones become
            // read-only too.
            set_access(result);
            return result;
        }

        /// <summary>
        /// Registers every exposed key once per instance; Dictionary.Add throws on a repeated key.
        /// Indexed families are generated in loops: seven subscription slots, five NTP keys, three
        /// outputs and fourteen satellite slots. A key registered here is copied directly when a
        /// layout field has the same name, and its read-only flag decides whether config_to_binary
        /// accepts changes to it.
        /// </summary>
        private void setup_objects()
        {
            // Registered as writable, though binary_to_status is what sets it, from the trim byte.
            objects.Add("source.test.state", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.TIME, false));

            // Identification & Metadata
            objects.Add("system.model", new RCMObject(KavElement.Base.String, RCMObject.DataSet.CONFIG, true));
            objects.Add("system.product_code", new RCMObject(KavElement.Base.String, RCMObject.DataSet.CONFIG, true));
            objects.Add("snmp.sysDescr", new RCMObject(KavElement.Base.String, RCMObject.DataSet.CONFIG, true));

            // User info
            objects.Add("user.own.group", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.PASSIVE, true));
            objects.Add("user.own.permissions", new RCMObject(KavElement.Base.Binary, RCMObject.DataSet.PASSIVE, true));
            objects.Add("user.own.must_change_password", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.PASSIVE, true));
            objects.Add("user.own.supervisor", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.PASSIVE, true));
            objects.Add("user.own.name", new RCMObject(KavElement.Base.String, RCMObject.DataSet.PASSIVE, true));

            // OEM data
            objects.Add("system.mac_address", new RCMObject(KavElement.Base.String, RCMObject.DataSet.CONFIG, true));
            objects.Add("system.serial_number", new RCMObject(KavElement.Base.String, RCMObject.DataSet.CONFIG, true));
            objects.Add("rcm.system.unit_kind", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, true));
            objects.Add("rcm.system.unit_index", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, true));
            objects.Add("rcm.system.is_ttm", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, true));
            objects.Add("rcm.system.unique_id", new RCMObject(KavElement.Base.Binary, RCMObject.DataSet.CONFIG, true));
            objects.Add("system.version", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, true));
            objects.Add("ipv4.current.address", new RCMObject(KavElement.Base.IPAddress, RCMObject.DataSet.CONFIG, true));
            objects.Add("ipv4.current.router", new RCMObject(KavElement.Base.IPAddress, RCMObject.DataSet.CONFIG, true));
            objects.Add("ipv4.current.mask", new RCMObject(KavElement.Base.IPAddress, RCMObject.DataSet.CONFIG, true));

            objects.Add("system.unitname", new RCMObject(KavElement.Base.String, RCMObject.DataSet.CONFIG, false));
            objects.Add("system.sub_device_index", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));

            // Authentication changes
            objects.Add("rcm.security.password.current", new RCMObject(KavElement.Base.Binary, RCMObject.DataSet.CONFIG, false));
            objects.Add("rcm.security.password.new", new RCMObject(KavElement.Base.Binary, RCMObject.DataSet.CONFIG, false));
            objects.Add("rcm.security.enable", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("rcm.security.change", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("rcm.security.write_check", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));

            // VLAN
            objects.Add("eth.vlan.priority", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("eth.vlan.id", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("rcm.security_reset_code", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, true));

            // IPv4
            objects.Add("ipv4.dhcp.enable", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("ipv4.link_local_only", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("ipv4.address", new RCMObject(KavElement.Base.IPAddress, RCMObject.DataSet.CONFIG, false));
            objects.Add("ipv4.router", new RCMObject(KavElement.Base.IPAddress, RCMObject.DataSet.CONFIG, false));
            objects.Add("ipv4.mask", new RCMObject(KavElement.Base.IPAddress, RCMObject.DataSet.CONFIG, false));
            objects.Add("notifications.sat_count.warning", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));

            // SNMP & Syslog
            objects.Add("syslog.facility", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("snmp.community.public", new RCMObject(KavElement.Base.String, RCMObject.DataSet.CONFIG, false));
            // Seven slots, matching two syslog fields plus five trap fields.
            for (int i = 1; i <= 7; i++)
            {
                objects.Add(String.Format("subscription.type.{0}", i), new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
                objects.Add(String.Format("subscription.ipv4_address.{0}", i), new RCMObject(KavElement.Base.IPAddress, RCMObject.DataSet.CONFIG, false));
                objects.Add(String.Format("subscription.security_name.{0}", i), new RCMObject(KavElement.Base.String, RCMObject.DataSet.CONFIG, false));
                objects.Add(String.Format("subscription.mask.{0}", i), new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            }

            // NTP
            objects.Add("ntp.ref_id", new RCMObject(KavElement.Base.Binary, RCMObject.DataSet.CONFIG, true));
            objects.Add("ntp.broadcast.interval", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("ntp.multicast.interval", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("ntp.multicast.ipv4.address", new RCMObject(KavElement.Base.IPAddress, RCMObject.DataSet.CONFIG, false));
            objects.Add("ntp.enable", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("ntp.md5_auth", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("ntp.ignore_when_unsynced", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            for (int i = 1; i <= 5; i++)
            {
                objects.Add(String.Format("ntp.key.value.{0}", i), new RCMObject(KavElement.Base.Binary, RCMObject.DataSet.CONFIG, false));
                objects.Add(String.Format("ntp.key.broadcast.{0}", i), new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            }

            // PTP
            objects.Add("ptp.enable", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("ptp.default.two_step", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("ptp.default.slave_only", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("ptp.port.delay_mechanism.1", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("ptp.port.transport.1", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("ptp.default.pdelay_alt", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("rcm.ptp_extended", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("ptp.tlv.localtime.require", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("ptp.tlv.c37_238.require", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("ptp.c37_238.gm_identity", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("ptp.port.log_pdelay_req_interval.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("ptp.port.log_announce_interval.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("ptp.port.log_sync_interval.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("ptp.default.priority_1", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("ptp.default.priority_2", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("ptp.default.domain", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("host.serial_number", new RCMObject(KavElement.Base.String, RCMObject.DataSet.CONFIG, false));
            objects.Add("system.clock_serial_number", new RCMObject(KavElement.Base.String, RCMObject.DataSet.CONFIG, true));
            objects.Add("host.version", new RCMObject(KavElement.Base.String, RCMObject.DataSet.CONFIG, true));

            // Sync Alarm
            objects.Add("clock.sync_alarm_holdoff", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));

            // Outputs
            for (int i = 1; i <= 3; i++)
            {
                // Three outputs. For TTM units, keys 1 and 3 map to hardware pulses 3 and 1 in
                // both directions.
                objects.Add(String.Format("output.invert.{0}", i), new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
                objects.Add(String.Format("output.type.{0}", i), new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
                objects.Add(String.Format("output.pulse.duration.{0}", i), new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
                objects.Add(String.Format("output.pulse.frequency_base.{0}", i), new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
                objects.Add(String.Format("output.pulse.frequency.{0}", i), new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
                objects.Add(String.Format("output.pulse.offset.{0}", i), new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            }

            // Local time
            objects.Add("localtime.lst_offset", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("localtime.ldt_offset", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("localtime.ldt_on.month", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("localtime.ldt_on.time.hour", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("localtime.ldt_on.time.minute", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("localtime.ldt_on.day_of_week", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("localtime.ldt_on.instance", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));

            objects.Add("localtime.ldt_off.month", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("localtime.ldt_off.time.hour", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("localtime.ldt_off.time.minute", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("localtime.ldt_off.day_of_week", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("localtime.ldt_off.instance", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));

            // GNSS
            objects.Add("gps.maskangle", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("rcm.gps.atmos_code", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, true));
            objects.Add("gps.cable_delay", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("serial.bpa.station_id.1", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));

            // Alarms
            objects.Add("alarms.delay.power", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));
            objects.Add("alarms.delay.antenna", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, false));

            // Metadata
            objects.Add("host.kind", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));

            objects.Add("host.options.fibre_slave", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("host.options.bpa", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("host.options.dte_serial", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("output.irig.binary_seconds.1", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("output.irig.ieee1344_extensions.1", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("output.irig.afnor_nf_s87_500.1", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("output.irig.use_utc_time.1", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("output.irig.odd_parity.1", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("output.port_designator.1", new RCMObject(KavElement.Base.String, RCMObject.DataSet.PASSIVE, true));
            objects.Add("output.port_designator.2", new RCMObject(KavElement.Base.String, RCMObject.DataSet.PASSIVE, true));
            objects.Add("output.port_designator.3", new RCMObject(KavElement.Base.String, RCMObject.DataSet.PASSIVE, true));
            objects.Add("output.dcf77.use_utc_time.1", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("serial.string.use_utc_time.1", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("serial.string.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("serial.9bit.1", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("input.irig.monitor", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("alarms.suppress.power", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("input.event_recording.enable", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("clock.force_in_sync", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("clock.suppress_out_of_sync_indicators", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("test.clock.diagnostics", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("clock.suppress_outputs_when_out_of_sync", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("time.local.suppress_automatic_dst", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));

            objects.Add("serial.baud_rate.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("serial.parity.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));

            // T1/E1/Bits
            objects.Add("telecoms.mode", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            // Telecom keys are handled by T1E1Regs rather than by the layout table.
            objects.Add("telecoms.frequency.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.framing.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.encoding.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.waveform_shaper.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.transmitter_impedance_matching.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.fill_pattern.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.high_impedance_output.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.long_haul.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.synchronous_actions_status_messaging.1", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.frequency.2", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.framing.2", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.encoding.2", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.waveform_shaper.2", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.transmitter_impedance_matching.2", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.fill_pattern.2", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.high_impedance_output.2", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.long_haul.2", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            objects.Add("telecoms.synchronous_actions_status_messaging.2", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));

            // Status
            objects.Add("gps.version", new RCMObject(KavElement.Base.String, RCMObject.DataSet.CONFIG, true));
            objects.Add("system.status", new RCMObject(KavElement.Base.String, RCMObject.DataSet.STATUS, true));
            objects.Add("gps.position.latitude", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.STATUS, true));
            objects.Add("gps.position.longitude", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.STATUS, true));
            objects.Add("gps.position.height", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.STATUS, true));
            objects.Add("alarms.active.antenna_low", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.STATUS, true));
            objects.Add("alarms.active.antenna_high", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.STATUS, true));
            objects.Add("alarms.active.non_holdover", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.STATUS, true));
            objects.Add("alarms.active.holdover", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.STATUS, true));
            objects.Add("gps.almanac_complete", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.STATUS, true));
            objects.Add("gps.sat_count.visible", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.STATUS, true));
            for (int i = 1; i <= 14; i++)
            {
                // Fourteen satellite slots cover the newer status block; legacy blocks fill
                // twelve.
                objects.Add(String.Format("satellite.sv.{0}", i), new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.STATUS, true));
                objects.Add(String.Format("satellite.active.{0}", i), new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.STATUS, true));
                objects.Add(String.Format("satellite.ephemeris.{0}", i), new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.STATUS, true));
                objects.Add(String.Format("satellite.signal_to_noise.{0}", i), new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.STATUS, true));
                objects.Add(String.Format("satellite.position.elevation.{0}", i), new RCMObject(KavElement.Base.String, RCMObject.DataSet.STATUS, true));
                objects.Add(String.Format("satellite.position.azimuth.{0}", i), new RCMObject(KavElement.Base.String, RCMObject.DataSet.STATUS, true));
            }
            objects.Add("gps.sat_count.timing", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.STATUS, true));
            objects.Add("time.utc.offset", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.STATUS, true));

            objects.Add("time.local.year", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.STATUS, true));
            objects.Add("time.local.month", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.STATUS, true));
            objects.Add("time.local.day", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.STATUS, true));
            objects.Add("time.local.hour", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.STATUS, true));
            objects.Add("time.local.minute", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.STATUS, true));
            objects.Add("time.local.second", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.STATUS, true));
            objects.Add("time.utc.year", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.STATUS, true));
            objects.Add("time.utc.month", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.STATUS, true));
            objects.Add("time.utc.day", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.STATUS, true));
            objects.Add("time.utc.hour", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.STATUS, true));
            objects.Add("time.utc.minute", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.STATUS, true));
            objects.Add("time.utc.second", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.STATUS, true));
            objects.Add("time.local.offset", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.STATUS, true));

            objects.Add("gps.status", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.STATUS, true));
            objects.Add("clock.state", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.STATUS, true));
            objects.Add("alarms.active.power_fail_a", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.STATUS, true));
            objects.Add("alarms.active.power_fail_b", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.STATUS, true));
            objects.Add("alarms.active.satellites_low", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.STATUS, true));
            objects.Add("gps.survey_progress", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.STATUS, true));
            objects.Add("status.text.antenna", new RCMObject(KavElement.Base.String, RCMObject.DataSet.STATUS, true));
            objects.Add("output.plugin.type.1", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, true));
            objects.Add("gps.mobile_gps", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));

            // Options variables
            objects.Add("system.licenses.ntp", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, true));
            objects.Add("system.licenses.ptp", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, true));
            objects.Add("system.licenses.block_insecure", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.CONFIG, true));
            // The licence install key belongs to its own data set and is writable;
            // binary_to_config publishes it empty.
            objects.Add("system.licenses.install", new RCMObject(KavElement.Base.String, RCMObject.DataSet.LICENSE, false));

            // Access options
            objects.Add("system.restart", new RCMObject(KavElement.Base.Unsigned, RCMObject.DataSet.RESET, false));
            objects.Add("system.protocol_version", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.PASSIVE, true));

            // Normalizer
            objects.Add("config.disable_serial_config", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("gps.disable", new RCMObject(KavElement.Base.Boolean, RCMObject.DataSet.CONFIG, false));
            objects.Add("gps.constellation", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.CONFIG, false));
            // Read-only; binary_to_config sets it from function2 and the GNSS maximum count.
            objects.Add("MaxSats", new RCMObject(KavElement.Base.Integer, RCMObject.DataSet.RESET, true));
        }
    }
}
