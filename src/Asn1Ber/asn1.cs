/*
 * Builds, writes and parses ASN.1 BER data as a tree of BerElement nodes. Leaves get their payload
 * from the Set overloads, and containers get children through AddChild or AddPair; lengths are not
 * stored but worked out from the tree each time they are read. BerEncoder writes one element per
 * call, with a payload only for leaves, so calling it on each node in the depth-first order the
 * enumerator yields produces the full encoding. BerDecoder reads one element per Decode call, and
 * DecodeAll rebuilds the tree by keeping a stack of containers that are still open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using KAV;

namespace Asn1Ber
{
    /// <summary>
    /// Tag values as held in BerElement.Tag. The low byte is the identifier octet: bit 0x20 marks a
    /// constructed element, and low bits 0x1f mean a high tag number follows, which is then kept in
    /// the bits above the low byte.
    /// </summary>
    internal class BerTag
    {
        public const uint UniversalEoc = 0;
        public const uint UniversalBoolean = 1;
        public const uint UniversalInteger = 2;
        public const uint UniversalBitString = 3;
        public const uint UniversalOctetString = 4;
        public const uint UniversalNull = 5;
        public const uint UniversalOid = 6;
        public const uint Real = 0x07;

        /// <summary>
        /// 0x30 is the universal SEQUENCE number with the constructed bit 0x20 set, so it is the
        /// whole identifier octet rather than the bare tag number.
        /// </summary>
        public const uint UniversalSequence = 0x30;

        /// <summary>
        /// These context-class tags carry the constructed bit. Several of them share values with
        /// the SNMP PDU tags below, so a tag alone does not tell which group applies.
        /// </summary>
        public const uint SolrenorSequence = 0xf0;
        public const uint SolrenorSecurity = 0xb0;
        public const uint SolrenorGet = 0xa0;
        public const uint SolrenorProxySet = 0xa1;
        public const uint SolrenorSet = 0xa3;
        public const uint SolrenorGetBulk = 0xa4;
        public const uint SolrenorNotification = 0xa5;
        public const uint SolrenorLogin = 0xa6;
        public const uint SolrenorLoginRes = 0xa7;
        public const uint SolrenorReport = 0xa8;
        public const uint SolrenorResult = 0xa9;
        public const uint SolrenorLogout = 0xaa;
        public const uint SolrenorFilePut = 0xab;
        public const uint SolrenorFileGet = 0xac;
        public const uint SolrenorFileRes = 0xad;
        public const uint SolrenorSetDefault = 0xae;
        public const uint SolrenorGetDefault = 0xaf;

        public const uint SnmpIpAddress = 0x40;
        public const uint SnmpCounter32 = 0x41;
        /// <summary>
        /// SnmpGuage32 and SnmpUnsigned32 are both 0x42, so they compare equal and cannot both be
        /// case labels in one switch.
        /// </summary>
        public const uint SnmpGuage32 = 0x42;
        public const uint SnmpUnsigned32 = 0x42;
        public const uint SnmpTimeTicks = 0x43;
        public const uint SnmpOpaque = 0x44;
        public const uint SnmpCounter64 = 0x46;
        public const uint SnmpGetRequest = 0xa0;
        public const uint SnmpGetNextRequest = 0xa1;
        public const uint SnmpResponse = 0xa2;
        public const uint SnmpSetRequest = 0xa3;
        public const uint SnmpTrap = 0xa4;
        public const uint SnmpGetBulkRequest = 0xa5;
        public const uint SnmpInformRequest = 0xa6;
        public const uint SnmpSnmpV2Trap = 0xa7;

        /// <summary>
        /// These are primitive context-class tags (no 0x20 bit), so Decode treats them as leaves
        /// and reads their payload bytes.
        /// </summary>
        public const uint NullNoSuchObject = 0x80;
        public const uint NullNoSuchInstance = 0x81;
        public const uint NullEndOfMibView = 0x82;
        public const uint NullNoAccess = 0x83;
        public const uint NullBadValue = 0x84;

    }

    /// <summary>
    /// Numbered value kinds from 1 to 8, kept as plain uint constants rather than an enum, so any
    /// uint is accepted wherever a hint is expected.
    /// </summary>
    internal class TypeHint
    {
        public const uint Flag = 1;
        public const uint Uint = 2;
        public const uint Int = 3;
        public const uint Enum = 4;
        public const uint Binary = 5;
        public const uint String = 6;
        public const uint OID = 7;
        public const uint IPAddress = 8;
    }

    /// <summary>
    /// A node of a BER tree: a tag plus either a child list (a container) or a raw payload (a
    /// leaf). The Set overloads turn a value into payload bytes and drop any children. The Get
    /// overloads read the payload back and fail when the node has children or its tag has the
    /// constructed bit.
    /// </summary>
    internal class BerElement : IEnumerable
    {
        /// <summary>
        /// Offset of this element's payload in the encoded stream; BerEncoder.Encode and
        /// BerDecoder.Decode fill it in, and PayloadPos exposes it.
        /// </summary>
        uint decodePos;

        uint tag;
        byte[] rawData;

        /// <summary>
        /// Null for a leaf. A non-null list, even an empty one, marks the node as a container for
        /// HasChildren and Length.
        /// </summary>
        List<BerElement> children;

        /// <summary>
        /// A new element has tag 0 (EOC) and neither children nor payload, so it encodes as the two
        /// bytes 00 00 until Set or Tag changes it.
        /// </summary>
        public BerElement()
        {
            tag = BerTag.UniversalEoc;
        }

        /// <summary>
        /// Turns the element back into an empty leaf with the given tag; the old children are
        /// dropped from this node, not altered.
        /// </summary>
        public void Clear(uint newTag)
        {
            tag = newTag;
            children = null;
            rawData = null;
        }

        public BerElement(uint newTag)
        {
            tag = newTag;
        }

        /// <summary>
        /// Depth-first iteraton across all children
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Pre-order: a node is yielded before its descendants, which matches BER placing a
            // container's header before its contents.
            yield return this;

            if (children != null)
            {
                foreach (BerElement elt in children)
                {
                    foreach (var e in (IEnumerable)elt)
                    {
                        yield return e;
                    }
                }
            }
        }

        public string ToString(uint typeHint)
        {
            return "";
        }

        /// <summary>
        /// Reads a BOOLEAN. Any non-zero first byte means true, and bytes after the first are
        /// ignored.
        /// </summary>
        public bool Get(out bool res)
        {
            res = false;
            if (children != null && children.Count > 0)
            {
                return false;
            }

            if ((tag & 0x20) != 0)
            {
                return false;
            }

            if (rawData == null || rawData.Length == 0)
            {
                return false;
            }

            res = rawData[0] == 0 ? false : true;
            return true;
        }

        /// <summary>
        /// Takes the sign-extended 64-bit value from GetNumber and keeps its low 32 bits, so in the
        /// default unchecked context out-of-range values wrap instead of failing.
        /// </summary>
        public bool Get(out int res)
        {
            ulong v = 0;
            if (GetNumber(out v))
            {
                res = (int)v;
                return true;
            }
            res = 0;
            return false;
        }

        /// <summary>
        /// A payload with the sign bit set, such as the single byte 0xFF, comes back as 0xFFFFFFFF
        /// because GetNumber sign-extends before the cast.
        /// </summary>
        public bool Get(out uint res)
        {
            ulong v = 0;
            if (GetNumber(out v))
            {
                res = (uint)v;
                return true;
            }
            res = 0;
            return false;
        }

        /// <summary>
        /// The ulong bits are reinterpreted as signed, so the payload FF 7F yields -129.
        /// </summary>
        public bool Get(out long res)
        {
            ulong v = 0;
            if (GetNumber(out v))
            {
                res = (long)v;
                return true;
            }
            res = 0;
            return false;
        }

        /// <summary>
        /// Negative encodings come back as large unsigned values: the single byte 0xFF yields
        /// ulong.MaxValue.
        /// </summary>
        public bool Get(out ulong res)
        {
            return GetNumber(out res);
        }


        /// <summary>
        /// Maps each payload byte to the char with the same code (0-255), with no text decoding. A
        /// leaf with no payload succeeds with an empty string, unlike the numeric getters, which
        /// fail.
        /// </summary>
        public bool Get(out string res)
        {
            res = "";
            if (children != null && children.Count > 0)
            {
                return false;
            }

            if ((tag & 0x20) != 0)
            {
                return false;
            }

            if (rawData == null)
            {
                return true;
            }

            char[] chars = new char[rawData.Length];
            Array.Copy(rawData, chars, rawData.Length);

            res = new string(chars);
            return true;
        }

        /// <summary>
        /// Decodes a big-endian two's-complement INTEGER into 64 bits. Returns false for
        /// containers, for constructed tags and for an empty payload.
        /// </summary>
        private bool GetNumber(out ulong res)
        {
            res = 0;

            if (children != null && children.Count > 0)
            {
                return false;
            }

            if ((tag & 0x20) != 0)
            {
                return false;
            }

            if (rawData == null || rawData.Length == 0)
            {
                return false;
            }

            uint pos = 0;
            uint len = (uint)rawData.Length;
            res = 0;

            // Filling with all ones first gives sign extension: each byte shifted in replaces the
            // low 8 bits, and the leading ones stay above it. For FF 7F the value goes all ones,
            // then ...FFFF, then ...FF7F, which is -129 as a long.
            if ((rawData[pos] & 0x80) != 0)
            {
                res = ulong.MaxValue;
            }

            // Only the last 8 bytes fit. For the 9-byte payload 00 80 00 00 00 00 00 00 00, the
            // leading 00 has already set the sign to positive and is then skipped, giving
            // 0x8000000000000000.
            if (len > 8)
            {
                pos += len - 8;
            }

            while (pos < len)
            {
                res = (res << 8) | rawData[pos++];
            }

            return true;
        }

        /// <summary>
        /// Decodes an OBJECT IDENTIFIER by appending arcs to the caller's list, which is not
        /// cleared first. An empty payload appends a single 0.
        /// </summary>
        public bool Get(List<uint> res)
        {
            if (children != null && children.Count > 0)
            {
                return false;
            }

            if ((tag & 0x20) != 0)
            {
                return false;
            }

            if (rawData.Length == 0)
            {
                res.Add(0);
                return true;
            }

            uint v = 0;

            uint pos = 0;
            uint idx = 0;
            while (pos < rawData.Length)
            {
                if (idx == 0)
                {
                    // The first byte packs the first two arcs as first*40+second, so 0x2B (43)
                    // splits into 1 and 3.
                    v = rawData[pos] / 40u;
                    res.Add(v);
                    v = rawData[pos] - (v * 40);
                    res.Add(v);
                    v = 0;
                }
                else
                {
                    // Each later arc is a run of 7-bit groups, most significant first, with 0x80
                    // set on every byte but the last: 82 2C gives (2 << 7) | 44 = 300.
                    v = (v << 7) | (uint)(rawData[pos] & 0x7f);
                    if ((rawData[pos] & 0x80) == 0)
                    {
                        res.Add(v);
                        v = 0;
                    }
                }
                pos++;
                idx++;
            }


            return true;
        }

        /// <summary>
        /// Encodes a KavElement according to its base type; a newTag of 0 means the universal tag
        /// for that type. If IsSet returns false, this node is left unchanged.
        /// </summary>
        public void Set(KavElement elt, uint newTag = 0)
        {
            if (!elt.IsSet())
            {
                return;
            }

            switch (elt.BaseType)
            {
                case KavElement.Base.Null:
                    {
                        tag = newTag == 0 ? BerTag.UniversalNull : newTag;
                        children = null;
                        rawData = null;
                    }
                    break;

                case KavElement.Base.Boolean:
                    {
                        bool b = (bool)elt.Value;
                        Set(b ? 1 : 2, newTag == 0 ? BerTag.UniversalInteger : newTag);
                    }
                    break;

                case KavElement.Base.Integer:
                    {
                        // Integer and Unsigned values both go to the Int64 overload, because C#
                        // prefers long over ulong for int and uint arguments; that overload passes
                        // non-negative values on to the UInt64 one.
                        int i = (int)elt.Value;
                        Set(i, newTag == 0 ? BerTag.UniversalInteger : newTag);
                    }
                    break;

                case KavElement.Base.Unsigned:
                    {
                        uint u = (uint)elt.Value;
                        Set(u, newTag == 0 ? BerTag.UniversalInteger : newTag);
                    }
                    break;

                case KavElement.Base.Integer64:
                    {
                        Int64 i = (Int64)elt.Value;
                        Set(i, newTag == 0 ? BerTag.UniversalInteger : newTag);
                    }
                    break;

                case KavElement.Base.Unsigned64:
                    {
                        UInt64 u = (UInt64)elt.Value;
                        Set(u, newTag == 0 ? BerTag.UniversalInteger : newTag);
                    }
                    break;

                case KavElement.Base.Decimal:
                    {
                        // The decimal is stored as its ToString text in an OCTET STRING, so the
                        // bytes follow the current culture's number format.
                        Decimal d = (Decimal)elt.Value;
                        Set(d.ToString(), newTag == 0 ? BerTag.UniversalOctetString : newTag);
                    }
                    break;

                case KavElement.Base.String:
                    {
                        string s = (string)elt.Value;
                        Set(s, newTag == 0 ? BerTag.UniversalOctetString : newTag);
                    }
                    break;

                case KavElement.Base.OID:
                    {
                        List<uint> oid = new List<uint>(elt.OID);
                        Set(oid, newTag == 0 ? BerTag.UniversalOid : newTag);
                    }
                    break;

                case KavElement.Base.Binary:
                case KavElement.Base.IPAddress:
                    {
                        // IP addresses are written like binary data, as raw bytes in an OCTET
                        // STRING unless newTag says otherwise; a zero-length array stores no
                        // payload.
                        byte[] bin = elt.ByteArray;
                        Set(bin, 0, (uint)bin.Length, newTag == 0 ? BerTag.UniversalOctetString : newTag);
                    }
                    break;
            }
        }

        /// <summary>
        /// Encodes an OBJECT IDENTIFIER in two passes. The first pass sizes the buffer and the
        /// second fills it, so the size rules here and the bytes written below must stay in step.
        /// </summary>
        public void Set(List<uint> res, uint newTag = BerTag.UniversalOid)
        {
            children = null;
            tag = newTag;

            uint pos = 0;
            // The first two arcs share one byte. Each later arc takes 1 to 4 bytes of 7 bits each;
            // for example, 300 is above 0x7f and needs 2.
            uint resLen = 1;
            foreach (uint oid in res)
            {
                if (pos > 1)
                {
                    if (oid > 0x1fffff)
                    { // >= 2^21
                        resLen += 4;
                    }
                    else if (oid > 0x3fff)
                    { // >= 2^14
                        resLen += 3;
                    }
                    else if (oid > 0x7f) // >= 2^7
                    {
                        resLen += 2;
                    }
                    else
                    {
                        resLen += 1;
                    }
                }
                pos++;
            }

            pos = 0;
            rawData = new byte[resLen];
            // An empty list still gives the one-byte payload 00, which Get(List<uint>) reads back
            // as the arcs 0 and 0.
            if (res.Count == 0)
            {
                rawData[0] = 0;
                return;
            }

            resLen = 0;
            pos = 0;
            foreach (uint oid in res)
            {
                if (pos == 0)
                {
                    // The first arc times 40 and the second arc go into the same byte, so 1.3
                    // becomes 43 (0x2B); resLen only moves on after the second arc.
                    rawData[resLen] = (byte)(oid * 40);
                }
                else if (pos == 1)
                {
                    rawData[resLen] += (byte)oid;
                    resLen++;
                }
                else
                {
                    int l = 0;
                    uint tmp = oid;
                    // Shifting left by 3 puts the top 7-bit group of a 28-bit arc in bits 30..24,
                    // where (tmp >> 24) & 0x7f picks it out; the loop skips up to three leading
                    // empty groups. For 300, tmp is 2400, two groups are skipped, and then 0x82
                    // and 0x2C are written.
                    tmp <<= 3;
                    while ((tmp & 0x7f000000) == 0 && (l < 3))
                    {
                        tmp <<= 7;
                        l++;
                    }
                    for (; l < 3; l++)
                    {
                        // Every group except the last carries the continuation bit 0x80.
                        rawData[resLen++] = (byte)(((tmp >> 24) & 0x7f) | 0x80);
                        tmp <<= 7;
                    }
                    rawData[resLen++] = (byte)((tmp >> 24) & 0x7f);
                }
                pos++;
            }
        }

        /// <summary>
        /// Copies length bytes from offset into a new array, so later changes to val do not reach
        /// this element. A length of 0 stores no payload, which Get(string) reads as empty and the
        /// numeric getters reject.
        /// </summary>
        public void Set(byte[] val, uint offset, uint length, uint newTag = BerTag.UniversalOctetString)
        {
            tag = newTag;
            children = null;
            if (length > 0)
            {
                rawData = new byte[length];
                Array.Copy(val, offset, rawData, 0, length);
            }
            else
            {
                rawData = null;
            }
        }

        /// <summary>
        /// Stores one byte per char and keeps only the low 8 bits of each, so chars above 0xFF do
        /// not come back the same through Get(string).
        /// </summary>
        public void Set(string val, uint newTag = BerTag.UniversalOctetString)
        {
            tag = newTag;
            children = null;
            rawData = new byte[val.Length];
            uint pos = 0;
            foreach (uint c in val) {
                rawData[pos++] = (byte)c;
            }
        }

        /// <summary>
        /// Writes the shortest two's-complement form of a signed value; non-negative values go to
        /// the UInt64 overload, which gives the same bytes.
        /// </summary>
        public void Set(Int64 val, uint newTag = BerTag.UniversalInteger) {

            int maxLen = 8;
            children = null;
            tag = newTag;

            if (val >= 0) {
                Set((UInt64)val, newTag);
                return ;
            }

            if (val < 0) {
                // Drops leading 0xFF bytes down to one byte, then adds one back if the top
                // remaining byte lacks the sign bit. For -129 (...FF7F) the loop stops at 7F,
                // which would read as positive, so the result is FF 7F; -1 gives the single byte
                // FF.
                for (; maxLen > 1 && ((val >> ((maxLen -1 ) * 8)) & 0xff) == 0xff; maxLen--) {
                }

                if (((val >> ((maxLen - 1) * 8)) & 128) == 0) {
                    maxLen++;
                }
            } else {
                Set((UInt64)val, newTag);
                return;
            }

            rawData = new byte[maxLen];
            // Bytes are filled from the end; the arithmetic shift keeps val negative, so the sign
            // byte added above becomes FF.
            while (maxLen > 0) {
                rawData[--maxLen] = (byte)(val & 0xff);
                val >>= 8;
            }
        }

        /// <summary>
        /// Writes the shortest big-endian form of an unsigned value, adding a leading 00 when the
        /// top bit is set so it does not read as negative: 200 becomes 00 C8 and 0 becomes 00.
        /// Values of 2^63 and above take 9 bytes.
        /// </summary>
        public void Set(UInt64 val, uint newTag = BerTag.UniversalInteger) {
            int maxLen = 8;
            UInt64 ffMask = ((UInt64)0xff) << (maxLen - 1) * 8;
            tag = newTag;
            children =  null;
            for (; maxLen > 1 && ((val & ffMask) == 0); maxLen--, ffMask >>= 8) {
            }

            if (((val >> ((maxLen - 1) * 8)) & 0x80) == 0x80) {
                maxLen++;
            }

            rawData = new byte[maxLen];
            // Bytes are written from the end until val runs out; the next loop then zeroes the
            // leading places that are left, such as the 00 prefix.
            for (; val != 0; val >>= 8) {
                rawData[--maxLen] = (byte)(val & 0xff);
            }
            while (maxLen > 0) {
                rawData[--maxLen] = 0;
            }
        }

        /// <summary>
        /// Returns the second child, a NULL placeholder, so the caller can Set its value
        /// afterwards. The two children are linked only by their order in the list.
        /// </summary>
        public BerElement AddPair( uint tag) {
            if (children == null) {
                children = new List<BerElement>();
            }
            BerElement result = new BerElement();

            // This resolves to Set(Int64), which passes the tag on to Set(UInt64), so the first child
            // becomes an INTEGER holding the tag value.
            result.Set(tag);
            children.Add( result);

            result = new BerElement(BerTag.UniversalNull);
            children.Add(result);

            return result;
        }

        /// <summary>
        /// Appends an empty EOC-tagged element and returns it for the caller to fill. Creating the
        /// list is what makes this node a container.
        /// </summary>
        public BerElement AddChild()
        {
            if (children == null)
            {
                children = new List<BerElement>();
            }
            BerElement result = new BerElement();
            children.Add(result);
            return result;
        }

        /// <summary>
        /// No copy is made: the caller's instance becomes the child and is also the return value.
        /// </summary>
        public BerElement AddChild(BerElement elt)
        {
            if (children == null)
            {
                children = new List<BerElement>();
            }

            children.Add(elt);
            return elt;
        }

        public BerElement AddChild(uint tag)
        {
            if (children == null)
            {
                children = new List<BerElement>();
            }
            BerElement result = new BerElement(tag);
            children.Add(result);

            return result;
        }

        /// <summary>
        /// Gives the live list, so changes made through it alter Length and the encoding directly.
        /// </summary>
        public List<BerElement> Children
        {
            get { return children; }
            set { children = value; }
        }

        public uint Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        /// <summary>
        /// Size of the whole encoding: the payload Length, plus the length field (1 byte up to
        /// 0x7f, otherwise a 0x8n byte and n more), plus the identifier bytes. A payload of 300
        /// gives 300 + 3 + 1 = 304, which must match what BerEncoder.Encode writes.
        /// </summary>
        public uint TotalLength
        {
            get
            {
                uint result = Length;

                if (result <= 0x7f)
                {
                    result += 1;
                }
                else if (result <= 0xff)
                {
                    result += 2;
                }
                else if (result <= 0xffff)
                {
                    result += 3;
                }
                else if (result <= 0xffffff)
                {
                    result += 4;
                }
                else
                {
                    result += 5;
                }

                result += 1; // first tag char.

                // A high tag number, held above the low byte, adds 1 to 4 base-128 bytes after the
                // first identifier byte.
                if ((tag & 0x1f) == 0x1f)
                {
                    uint tagSub = tag >> 8;
                    if (tagSub > 0x1fffff)
                    {
                        result += 4;
                    }
                    else if (tagSub > 0x3fff)
                    {
                        result += 3;
                    }
                    else if (tagSub > 0x7f)
                    {
                        result += 2;
                    }
                    else
                    {
                        result += 1;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Worked out again on every read. A container sums its children's TotalLength, so the cost
        /// grows with the size of the subtree, and an empty child list gives 0.
        /// </summary>
        public uint Length
        {
            get
            {
                if (children != null)
                {
                    uint result = 0;
                    foreach (BerElement elt in children)
                    {
                        result += elt.TotalLength;
                    }
                    return result;
                }
                else if (rawData != null)
                {
                    return (uint)rawData.Length;
                }
                return 0;
            }
        }

        public byte[] RawData
        {
            get { return rawData; }
            set { rawData = value; }
        }

        public uint ChildCount
        {
            get
            {
                if (children != null)
                {
                    return (uint)children.Count();
                }
                return 0;
            }
        }

        /// <summary>
        /// True whenever a list exists, even an empty one, so such a node encodes as a container
        /// header with no payload.
        /// </summary>
        public bool HasChildren
        {
            get { return children != null; }
        }

        public uint PayloadPos
        {
            get { return decodePos; }
            set { decodePos = value; }
        }
    }

    /// <summary>
    /// Writes BER elements to a stream and keeps running offsets: pos counts bytes written since
    /// reset, and the Last properties describe the element written most recently. Only leaves get
    /// their payload written, so a container's children must be encoded right after it, in order;
    /// walking a tree with its enumerator and calling Encode on each item gives that order.
    /// </summary>
    internal class BerEncoder
    {
        private uint pos;
        private uint dataLen;
        private uint dataPos;
        private uint lastLen;
        private uint lastPos;

        public BerEncoder() {
            reset();
        }

        public uint OffsetLast { get { return lastPos; } }
        public uint LengthLast { get { return lastLen; } }

        public uint OffsetDataLast { get { return dataPos; } }
        public uint LengthDataLast { get { return dataLen; } }

        public uint LengthTotal { get { return pos; } }

        public void reset()
        {
            pos = 0;
            dataLen = 0;
            dataPos = 0;
            lastLen = 0;
            lastPos = 0;
        }

        /// <summary>
        /// Returns the number of bytes this call wrote (header plus any leaf payload). Returns 0
        /// without touching the offsets when the stream cannot be written.
        /// </summary>
        public uint Encode(Stream writer, BerElement elt)
        {
            uint headLen = 1;
            uint tmp = 0;

            if (!writer.CanWrite)
            {
                return 0;
            }

            lastPos = pos;

            // Only the low byte of Tag is written as the first identifier byte; for a high tag
            // number its low five bits must already be 11111.
            writer.WriteByte((byte)(elt.Tag & 0xff));

            if ((elt.Tag & 0x1f) == 0x1f)
            {
                uint tagSub = (elt.Tag >> 8);

                if (tagSub > 0x1fffff)
                {
                    tmp = 4;
                }
                else if (tagSub > 0x3fff)
                {
                    tmp = 3;
                }
                else if (tagSub > 0x7f)
                {
                    tmp = 2;
                }
                else
                {
                    tmp = 1;
                }

                // Writes the tag number in 7-bit groups, most significant first, with 0x80 on all
                // but the last: tag number 200 gives 81 48.
                for (; tmp-- > 0; )
                {
                    headLen++;
                    writer.WriteByte((byte)(((tagSub >> (int)(tmp * 7)) & 0x7f) | (tmp == 0 ? 0u : 0x80u)));
                }
            }

            // Uses the definite-length form only. Lengths up to 0x7f take one byte; larger ones
            // get a prefix from 0x81 to 0x84 giving how many big-endian bytes follow, so 300
            // becomes 82 01 2C.
            tmp = elt.Length;

            if (tmp <= 0x7f)
            {
                headLen++;
                writer.WriteByte((byte)(tmp));
            }
            else if (tmp <= 0xff)
            {
                headLen += 2;
                writer.WriteByte((byte)0x81);
                writer.WriteByte((byte)tmp);
            }
            else if (tmp <= 0xffff)
            {
                headLen += 3;
                writer.WriteByte((byte)0x82);
                writer.WriteByte((byte)((tmp >> 8) & 0xff));
                writer.WriteByte((byte)(tmp & 0xff));
            }
            else if (tmp <= 0xffffff)
            {
                headLen += 4;
                writer.WriteByte((byte)0x83);
                writer.WriteByte((byte)((tmp >> 16) & 0xff));
                writer.WriteByte((byte)((tmp >> 8) & 0xff));
                writer.WriteByte((byte)(tmp & 0xff));
            }
            else if (tmp <= 0xffffffff)
            {
                headLen += 5;
                writer.WriteByte((byte)0x84);
                writer.WriteByte((byte)((tmp >> 24) & 0xff));
                writer.WriteByte((byte)((tmp >> 16) & 0xff));
                writer.WriteByte((byte)((tmp >> 8) & 0xff));
                writer.WriteByte((byte)(tmp & 0xff));
            }

            // The payload offset is recorded for containers too; there it is where the first
            // child's header will start.
            dataPos = pos + headLen;
            dataLen = tmp;
            elt.PayloadPos = dataPos;
            // Containers write no payload here, and their bytes come from encoding each child
            // afterwards; dataLen still records the container's full content length.
            if (!elt.HasChildren && elt.Length > 0)
            {
                headLen += elt.Length;
                writer.Write(elt.RawData, 0, (int)elt.Length);
            }

            lastLen = headLen;
            pos += headLen;

            return headLen;
        }
    }

    /// <summary>
    /// Reads BER elements from a stream one element per call and counts the bytes taken in
    /// totalRead. The count carries over between calls, so positions are relative to where this
    /// instance started reading.
    /// </summary>
    internal class BerDecoder {
        uint totalRead;

        uint lastPosition;
        uint lastLength;
        uint lastDecodedLength;

        public BerDecoder() {
            totalRead = 0;
            lastLength = 0;
            lastPosition = 0;
            lastDecodedLength = 0;
        }

        /// <summary>
        /// Stages of header parsing; reaching Payload ends the byte loop in Decode and consumes no
        /// bytes itself.
        /// </summary>
        enum DecodeState {
            TagFirst,
            TagSub,
            LengthFirst,
            LengthSub,
            Payload
        };


        /// <summary>
        /// An open container paired with the content length its header declared, so DecodeAll can
        /// tell when the container is complete.
        /// </summary>
        struct StackVal {
            public BerElement elt;
            public uint length;

            public StackVal(BerElement elt_, uint length_) {
                elt = elt_;
                length = length_;
            }
        };

        /// <summary>
        /// Rebuilds a tree from successive Decode results. The first element becomes the root, each
        /// later one is added to the innermost open container, and a constructed element with a
        /// non-zero length opens a new level. Returns null when the stream gives no element.
        /// </summary>
        public BerElement DecodeAll(Stream reader) {
            BerElement root = null;

            BerElement elt;

            Stack<StackVal> stack = new Stack<StackVal>();

            while ((elt = Decode(reader, 0)) != null) {
                // An element with tag 0 and length 0 is an end-of-contents marker: it closes the
                // innermost open container and is not kept in the tree. Indefinite-length
                // containers are pushed with 0xffffffff, which the size check below never reaches,
                // so only such a marker closes them.
                if (elt.Tag == BerTag.UniversalEoc && lastDecodedLength == 0) {
                    if (stack.Count() > 0) {
                        stack.Pop();
                    }
                } else {
                    if (root == null) {
                        root = elt;
                    } else {
                        if (stack.Count() > 0) {
                            // A Stack enumerates from the top, so First() is the container pushed
                            // most recently.
                            stack.First().elt.AddChild(elt);

                            // A container's Length sums its children as they are added, so one new
                            // child can complete several nested containers at once, and every
                            // complete one is popped. For 30 06 02 01 05 04 01 41, the SEQUENCE is
                            // pushed with 6, the INTEGER raises its Length to 3, the OCTET STRING
                            // raises it to 6, and the SEQUENCE is popped.
                            while (stack.Count() > 0 && stack.First().length > 0 && (stack.First().elt.Length >= stack.First().length)) {
                                stack.Pop();
                            }
                        }
                    }

                    // The push comes after the element joins its parent, so its own children go
                    // into it while the parent's Length grows with them. A constructed element of
                    // length 0 is already complete and is not pushed.
                    if ((elt.Tag & 0x20) != 0 && lastDecodedLength != 0) {
                        stack.Push(new StackVal(elt, lastDecodedLength));
                    }
                }
            }

            return root;
        }


        /// <summary>
        /// Reads one element: the header byte by byte, then the payload for primitive tags only. A
        /// constructed element comes back empty, with its contents left in the stream for later
        /// calls. An expectedTag of 0 accepts any tag. Returns null at end of stream, on a tag
        /// mismatch, or for a primitive payload over 0xfffe bytes; in the last two cases the header
        /// bytes stay consumed.
        /// </summary>
        public BerElement Decode(Stream reader, uint expectedTag)
        {
            BerElement res = null;

            uint current;
            uint tag = 0;
            uint length = 0;
            uint current_length = 0;
            uint dataPos = 0;

            DecodeState state = DecodeState.TagFirst;

            if (!reader.CanRead)
            {
                return null;
            }

            while (state != DecodeState.Payload)
            {
                int i = reader.ReadByte();
                if (i < 0)
                {
                    return null;
                }
                // lastPosition becomes the offset of the byte just read, and totalRead moves past
                // it.
                totalRead = (lastPosition = totalRead) + 1;
                current = (uint)i;

                switch (state)
                {
                    case DecodeState.TagFirst:
                        {
                            tag = current;
                            // Low five bits 11111 mean the tag number follows in base-128 bytes;
                            // length is reused here to collect it.
                            if ((tag & 0x1f) == 0x1f)
                            {
                                state = DecodeState.TagSub;
                                length = 0;
                            }
                            else
                            {
                                state = DecodeState.LengthFirst;
                            }
                        }
                        break;
                    case DecodeState.TagSub:
                        {
                            length <<= 7;
                            length |= (current & 0x7f);
                            if ((current & 0x80) == 0)
                            {
                                // The tag number is stored above the identifier byte, the layout
                                // BerEncoder and TotalLength expect: 9F 81 48 gives 0x9F | (200 <<
                                // 8).
                                tag |= (length << 8);
                                state = DecodeState.LengthFirst;
                            }
                        }
                        break;
                    case DecodeState.LengthFirst:
                        {
                            // 0x8n means n big-endian length bytes follow; 0x80 on its own is the
                            // indefinite form, marked with 0xffffffff.
                            if ((current & 0x80) != 0)
                            {
                                length = current & 0x7f;
                                current_length = 0;
                                state = DecodeState.LengthSub;
                                if (length == 0)
                                {
                                    current_length = 0xffffffff;
                                    state = DecodeState.Payload;
                                }
                            }
                            else
                            {
                                // Short form: the byte is the length itself, and the payload
                                // starts at the current read count.
                                current_length = current;
                                state = DecodeState.Payload;
                                dataPos = totalRead;
                            }
                        }
                        break;
                    case DecodeState.LengthSub:
                        {
                            current_length <<= 8;
                            current_length |= current;
                            if (--length == 0)
                            {
                                state = DecodeState.Payload;
                            }
                        }
                        break;
                    case DecodeState.Payload:
                        {
                        }
                        break;
                }
            }

            if ((expectedTag != 0) && (expectedTag != tag))
            {
                return null;
            }
            
            // Constructed elements are returned without reading any payload.
            if ((tag & 0x20) != 0)
            {
                res = new BerElement(tag);
            }
            else
            {
                // Caps primitive payloads; this also rejects the indefinite-length marker on a
                // primitive tag.
                if (current_length > 0xfffe)
                {
                    return null;
                }

                byte[] data = null;
                if (current_length > 0)
                {
                    data = new byte[current_length];
                    // If the stream ends early, zeros are left at the end of data, and the element
                    // keeps the full declared length.
                    uint got = 0;
                    int n;
                    // Read may return fewer bytes than asked for, so it is called again until the
                    // payload is full or the stream returns 0.
                    while (got < current_length && (n = reader.Read(data, (int)got, (int)(current_length - got))) > 0)
                    {
                        got += (uint)n;
                    }
                    current = got;
                    if (current > 0)
                    {
                        totalRead += current;
                    }
                }

                res = new BerElement(tag);
                res.RawData = data;
            }

            res.PayloadPos = dataPos;

            // DecodeAll reads this to spot end-of-contents markers and to learn the declared size
            // of containers.
            lastDecodedLength = current_length;

            lastLength = totalRead - lastPosition;
            return res;
        }
    }
}
