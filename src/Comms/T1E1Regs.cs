/*
 * Converts the settings of a T1/J1/E1 line interface between three forms: a dictionary of display
 * strings, a KAV.KavSet of numeric values, and a 17-byte register image. from_simple and from_kav
 * load the private fields and then call validate_and_fill_registers. That method corrects any
 * field that conflicts with the mode and rewrites only the masked bits of each register.
 * from_registers works the other way: it copies a byte image in, decodes the fields from it and
 * returns them through to_kav. The fields and the registers array persist between calls, so
 * settings missing from an input keep their earlier values, and bits outside every mask survive a
 * rewrite.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Comms
{

    /* Makes a registers, from the dictionary given, that are compliant with the DP31S-TE1 Mk4 etc
    */
    class T1E1Regs
    {
        #region Manifests

        /// <summary>
        /// Register indices into the 17-byte image. Index 0 is a control register shared by both
        /// ports, whose bits hold the frequency, long-haul and SSM flags.
        /// </summary>
        private const UInt32 T1E1_CONFIG_CONTROL = 0x000;

        #region Configured elsewhere

        /// <summary>
        /// Set in the control register only when mode is E1. validate_and_fill_registers clears it
        /// and sets it again along with the mode; no input sets it directly.
        /// </summary>
        private const UInt32 T1E1_CONFIG_CONTROL_FREQ_2048 = 0x1;

        #endregion
        #region Global

        /// <summary>
        /// Per-port control flags. Each bit is set when its bool field is true and cleared when it
        /// is false, and from_registers reads them back the same way, so a set SSM_OFF bit gives a
        /// true SSM field.
        /// </summary>
        private const UInt32 T1E1_CONFIG_CONTROL_LONGHAUL_P15 = 0x000000020;
        private const UInt32 T1E1_CONFIG_CONTROL_LONGHAUL_P16 = 0x000000010;
        private const UInt32 T1E1_CONFIG_CONTROL_SSM_OFF_P15 = 0x000000040;
        private const UInt32 T1E1_CONFIG_CONTROL_SSM_OFF_P16 = 0x000000008;

        #region Frequency

        /// <summary>
        /// P14 uses bit 0x2 and P13 uses bit 0x4. validate_and_fill_registers sets the bit for a
        /// 1.544 or 2.048 frequency and clears it for F10.
        /// </summary>
        private const UInt32 T1E1_CONFIG_CONTROL_LOW_FREQ_P14 = 0x00000002; // If set then P14 is low freqency (needs T1E1_CONFIG_X20_T1J1_FRAMING_DIG_MULTI or T1E1_CONFIG_X20_MODE_E1
        private const UInt32 T1E1_CONFIG_CONTROL_LOW_FREQ_P13 = 0x00000004; // If set then P13 is low freqency (needs T1E1_CONFIG_X20_T1J1_FRAMING_DIG_MULTI or T1E1_CONFIG_X20_MODE_E1

        #endregion

        #region Mode

        /// <summary>
        /// Mask 0x9 covers bits 0 and 3. T1 sets bit 0, J1 sets both bits, and E1 clears both. A
        /// value of 8 matches none of the three, and from_registers then leaves mode unchanged. The
        /// mask does not overlap the T1/J1 framing mask 0x6, so mode and framing share
        /// T1E1_CONFIG_020 and T1E1_CONFIG_120.
        /// </summary>
        private const UInt32 T1E1_CONFIG_X20_MODE_MASK = 0x00000009;
        private const UInt32 T1E1_CONFIG_X20_MODE_T1 = 0x00000001;
        private const UInt32 T1E1_CONFIG_X20_MODE_J1 = 0x00000009;
        private const UInt32 T1E1_CONFIG_X20_MODE_E1 = 0x00000000;

        #region Framing

        /// <summary>
        /// T1/J1 framing uses bits 1-2 of T1E1_CONFIG_020 for p16 and T1E1_CONFIG_120 for p15.
        /// SUPER is 0, the same value the bits hold after clearing. A None framing therefore cannot
        /// be told from SuperFrame here, and the NONE code in the X62 register marks it instead.
        /// </summary>
        private const UInt32 T1E1_CONFIG_X20_T1J1_FRAMING_MASK = 0x00000006;
        private const UInt32 T1E1_CONFIG_X20_T1J1_FRAMING_SUPER = 0x00000000;
        private const UInt32 T1E1_CONFIG_X20_T1J1_FRAMING_EXT_SUPER = 0x00000002;
        private const UInt32 T1E1_CONFIG_X20_T1J1_FRAMING_DIG_MULTI = 0x00000004;
        private const UInt32 T1E1_CONFIG_X20_T1J1_FRAMING_SLC96 = 0x00000006;

        #endregion

        #endregion


        #endregion
        #region Per port

        /// <summary>
        /// Indices of the per-port registers. A name starting with 0 belongs to port p16 and a name
        /// starting with 1 to port p15. For example, T1E1_CONFIG_022 (index 3) holds p16 encoding
        /// and T1E1_CONFIG_122 (index 4) holds p15 encoding.
        /// </summary>
        private const UInt32 T1E1_CONFIG_020 = 0x1;
        private const UInt32 T1E1_CONFIG_120 = 0x2;
        private const UInt32 T1E1_CONFIG_022 = 0x3;
        private const UInt32 T1E1_CONFIG_122 = 0x4;

        #region Encoding

        /// <summary>
        /// Only bit 0 is used. Set means AMI; clear means B8ZF or HDB3, and which of those two is
        /// read back depends on mode.
        /// </summary>
        private const UInt32 T1E1_CONFIG_X22_ENCODING_MASK = 0x00000001;
        private const UInt32 T1E1_CONFIG_X22_ENCODING_B8ZF_HDB3 = 0x00000000;
        private const UInt32 T1E1_CONFIG_X22_ENCODING_AMI = 0x00000001;

        #endregion

        #region Output waveform
        /// <summary>
        /// Indices of the registers that hold each port's shaper nibble and high-impedance bit:
        /// T1E1_CONFIG_023 for p16 and T1E1_CONFIG_123 for p15.
        /// </summary>
        private const UInt32 T1E1_CONFIG_023 = 0x5;
        private const UInt32 T1E1_CONFIG_123 = 0x6;
        /// <summary>
        /// The low nibble holds a shaper code, and several names share a value: EXTERNAL and
        /// 120_OHM are 1, while 0_133, 0DB_LBO and 0_655 are all 2. What a code means therefore
        /// depends on context. In E1 the nibble carries the impedance code; in T1 the long-haul
        /// flag picks which table from_registers reads.
        /// </summary>
        private const UInt32 T1E1_CONFIG_X23_W_SHAPER_MASK = 0x0000000F;
        private const UInt32 T1E1_CONFIG_X23_W_SHAPER_75_OHM = 0x00000000;
        private const UInt32 T1E1_CONFIG_X23_W_SHAPER_EXTERNAL = 0x00000001;
        private const UInt32 T1E1_CONFIG_X23_W_SHAPER_120_OHM = 0x00000001;
        private const UInt32 T1E1_CONFIG_X23_W_SHAPER_0_133 = 0x00000002;
        private const UInt32 T1E1_CONFIG_X23_W_SHAPER_0DB_LBO = 0x00000002;
        private const UInt32 T1E1_CONFIG_X23_W_SHAPER_0_655 = 0x00000002;
        private const UInt32 T1E1_CONFIG_X23_W_SHAPER_133_266 = 0x00000003;
        private const UInt32 T1E1_CONFIG_X23_W_SHAPER_266_399 = 0x00000004;
        private const UInt32 T1E1_CONFIG_X23_W_SHAPER_399_533 = 0x00000005;
        private const UInt32 T1E1_CONFIG_X23_W_SHAPER_533_655 = 0x00000006;
        private const UInt32 T1E1_CONFIG_X23_W_SHAPER_75DB_LBO = 0x00000009;
        private const UInt32 T1E1_CONFIG_X23_W_SHAPER_150DB_LBO = 0x0000000A;
        private const UInt32 T1E1_CONFIG_X23_W_SHAPER_225DB_LBO = 0x0000000B;

        #endregion

        #region Hi Z

        /// <summary>
        /// Bit 4 of the same register as the shaper nibble. The two masks do not overlap, so HiZ
        /// and the shaper are written independently.
        /// </summary>
        private const UInt32 T1E1_CONFIG_X23_TX_HIZ_MASK = 0x00000010;
        private const UInt32 T1E1_CONFIG_X23_TX_HIZ_NORMAL = 0x00000000;
        private const UInt32 T1E1_CONFIG_X23_TX_HIZ_HIGH_IMPEDANCE = 0x00000010;

        #endregion

        #region Impedance

        private const UInt32 T1E1_CONFIG_032 = 0x7;
        private const UInt32 T1E1_CONFIG_132 = 0x8;
        /// <summary>
        /// Impedance occupies bits 3-5 (mask 0x38) of T1E1_CONFIG_032 and T1E1_CONFIG_132. The
        /// codes step by 8, from internal 75 (0) to external 9.4 (0x20). The unnamed values 0x28,
        /// 0x30 and 0x38 read back as Internal75.
        /// </summary>
        private const UInt32 T1E1_CONFIG_X32_IMPEDANCE_MASK = 0x00000038;
        private const UInt32 T1E1_CONFIG_X32_IMPEDANCE_75_INT = 0x00000000;
        private const UInt32 T1E1_CONFIG_X32_IMPEDANCE_120_INT = 0x00000008;
        private const UInt32 T1E1_CONFIG_X32_IMPEDANCE_100_INT = 0x00000010;
        private const UInt32 T1E1_CONFIG_X32_IMPEDANCE_110_INT = 0x00000018;
        private const UInt32 T1E1_CONFIG_X32_IMPEDANCE_9_4_EXT = 0x00000020;

        #endregion

        #region Framing

        private const UInt32 T1E1_CONFIG_062 = 0x9;
        private const UInt32 T1E1_CONFIG_162 = 0xA;
        /// <summary>
        /// E1 framing nibble in T1E1_CONFIG_062 and T1E1_CONFIG_162. NONE (1) is also written for
        /// Framing.None in T1 and J1, and from_registers checks for it before looking at mode. In
        /// E1, any unnamed nibble value reads back as BasicFrame.
        /// </summary>
        private const UInt32 T1E1_CONFIG_X62_FRAMING_MASK = 0x0000000F;
        private const UInt32 T1E1_CONFIG_X62_FRAMING_BASIC = 0x00000000;
        private const UInt32 T1E1_CONFIG_X62_FRAMING_NONE = 0x00000001;
        private const UInt32 T1E1_CONFIG_X62_FRAMING_CRC_MULTI = 0x00000002;
        private const UInt32 T1E1_CONFIG_X62_FRAMING_CAS_MULTI = 0x00000006;
        private const UInt32 T1E1_CONFIG_X62_FRAMING_MOD_CRC_MULTI = 0x0000000A;

        #endregion

        #region Fill Pattern

        private const UInt32 T1E1_CONFIG_06C = 0xB;
        private const UInt32 T1E1_CONFIG_16C = 0xC;
        /// <summary>
        /// Two-bit fill code in T1E1_CONFIG_06C and T1E1_CONFIG_16C. 1 is all ones, 2 is all zeros,
        /// and 0 or 3 read back as FillPattern.None.
        /// </summary>
        private const UInt32 T1E1_CONFIG_X6C_FILL_MASK = 0x00000003;
        private const UInt32 T1E1_CONFIG_X6C_FILL_ALL_ZEROS = 0x00000002;
        private const UInt32 T1E1_CONFIG_X6C_FILL_ALL_ONES = 0x00000001;

        #endregion

        /// <summary>
        /// Indices 0xD to 0x10 complete the 17 entries (0 to 0x10) of the register image.
        /// </summary>
        private const UInt32 T1E1_CONFIG_043 = 0xD;
        private const UInt32 T1E1_CONFIG_143 = 0xE;
        private const UInt32 T1E1_CONFIG_070 = 0xF;
        private const UInt32 T1E1_CONFIG_170 = 0x10;
        #endregion
        #endregion

        #region Enums

        /* Which type of TDM we are */
        private enum Mode { T1, J1, E1 };
        /// <summary>
        /// from_kav and to_kav carry these values as plain numbers, so the order is part of the
        /// format: F1_544 is 0, F2_048 is 1 and F10 is 2.
        /// </summary>
        private enum Frequency { F1_544, F2_048, F10 }
        /// <summary>
        /// The member order matches the label array in string_to_framing, which casts the matching
        /// index to Framing. The numeric values are also what to_kav writes, so reordering breaks
        /// both mappings.
        /// </summary>
        private enum Framing { None, SuperFrame, ExtendedSuperFrame, DigitalMultiplexer, SLC_96, BasicFrame, CRCMultiFrame, MofifiedCRCMultiframe, CASMultiframe }
        /// <summary>
        /// Explicit values matter here because from_kav casts stored integers straight to Encoding.
        /// </summary>
        private enum Encoding { AMI = 0, B8ZF = 1, HDB3 = 2}
        private enum FillPattern { None, AllZeros, AllOnes}
        /// <summary>
        /// The order matches the label list in string_to_waveform. The four dB members sit exactly
        /// 6 places after the first four foot ranges, and validate(ref Waveform) relies on that
        /// offset when it converts between them.
        /// </summary>
        private enum Waveform { W0_133FT, W133_266FT, W266_399FT, W399_533FT, W533_655FT, W0_655FT, W0DB, W7_5DB, W15_0DB, W22_5DB}
        /// <summary>
        /// The order matches the labels in string_to_impedance, which casts the matching index to
        /// Impedance.
        /// </summary>
        private enum Impedance { Internal75, Internal100, Internal110, Internal120, External9_4}

        #endregion

        #region Member variables

        /// <summary>
        /// Register image for indices 0 to 0x10. It persists between calls:
        /// validate_and_fill_registers starts from its current contents and keeps the bits outside
        /// each mask, and from_registers overwrites it with the bytes it is given.
        /// </summary>
        private byte[] registers = new byte[17];
        /// <summary>
        /// Decoded settings. Until a from_ method assigns them, they hold the first enum member
        /// (T1, F1_544, no framing, AMI, W0_133FT, Internal75, no fill). Port p15 pairs with p13
        /// frequency and suffix 1 in KAV keys; port p16 pairs with p14 and suffix 2.
        /// </summary>
        Mode mode;
        Frequency p13Frequency, p14Frequency;
        Framing p15Framing, p16Framing;
        Encoding p15Encoding, p16Encoding;
        Waveform p15WaveformShaper, p16WaveformShaper;
        Impedance p15ImpedanceMatching, p16ImpedanceMatching;
        FillPattern p15FillPattern, p16FillPattern;

        /// <summary>
        /// Plain flags with no mode rules. validate(ref Waveform) reads the long-haul flags, but
        /// none of these are corrected.
        /// </summary>
        bool p15HighImpedanceOutput, p16HighImpedanceOutput;
        bool p15LongHaul, p16LongHaul;
        bool p15SynchronousActionsStatusMessage, p16SynchronousActionsStatusMessage;

        #endregion

        #region Members

        /// <summary>
        /// Returns the internal array itself, not a copy. Callers see later updates, and any write
        /// by a caller changes the image that the next validate_and_fill_registers starts from.
        /// </summary>
        public byte[] Registers
        {
            get { return registers; }
        }

        #endregion

        #region Make parameters into simple string versions

        /// <summary>
        /// Decides on the first character only, ignoring case. 'J' gives J1, 'E' gives E1, and 'T'
        /// or anything else gives T1. An empty string throws IndexOutOfRangeException at the
        /// indexer.
        /// </summary>
        private Mode string_to_mode(string val)
        {
            switch (val.ToUpper()[0])
            {
                case 'T':
                default:
                    return Mode.T1;

                case 'J': return Mode.J1;
                case 'E': return Mode.E1;
            }
        }

        /// <summary>
        /// Parses the text before the first space as an invariant-culture number and buckets it.
        /// Below 2 gives F1_544, below 3 gives F2_048, and any larger value or unparseable text
        /// gives F10. For example, "2.048 MHz" parses as 2.048 and gives F2_048, while "10 MHz"
        /// gives F10.
        /// </summary>
        private Frequency string_to_frequency(string val)
        {
            double freq;

            // An empty string splits to a single empty token, which fails to parse and falls
            // through to F10 rather than throwing.
            if (double.TryParse(val.Split(new char[] { ' ' })[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out freq))
            {

                if (freq < 2)
                    return Frequency.F1_544;
                else if (freq < 3)
                    return Frequency.F2_048;
            }
                return Frequency.F10;

        }

        /// <summary>
        /// Matches the whole label, ignoring case, against display labels whose array index equals
        /// the Framing value. Anything unmatched, including a label with extra spaces, gives
        /// Framing.None.
        /// </summary>
        private Framing string_to_framing(string val)
        {
            var framings = new string[] {"No Framing", "Super Frame (SF)", "Extended Super Frame (ESF)", "Digital Multiplexer (DM)", "SLC-96", 
            "Basic Frame", "CRC Multi-Frame", "Modified CRC Multi-Frame", "CAS Multi-Frame"};

            for (int i = 0; i < framings.Length; i++)
            {
                if (framings[i].ToLower() == val.ToLower())
                    return (Framing)i;
            }
            return Framing.None;
        }

        /// <summary>
        /// Uses only the first letter: 'h' gives HDB3, 'b' gives B8ZF, and 'a' or anything else
        /// gives AMI. Whether the encoding suits the mode is checked later by validate(ref
        /// Encoding).
        /// </summary>
        private Encoding string_to_encoding(string val)
        {
            switch (val.ToLower()[0])
            {
                case 'a': // AMI
                    return Encoding.AMI;
                case 'b': // B8ZF
                    return Encoding.B8ZF;
                case 'h':
                    return Encoding.HDB3;
                default:
                    return Encoding.AMI;
            }
        }

        /// <summary>
        /// True when the first character is 't', '1' or 'y' in either case. So "True", "yes" and
        /// "1" are true, while "false", "no" and "0" are false. Empty input throws, as in
        /// string_to_mode.
        /// </summary>
        private bool string_to_boolean(string val)
        {
            switch (val.ToLower()[0])
            {
                case 't':
                case '1':
                case 'y':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Matches the whole label, ignoring case. Unmatched text gives W0_133FT, and fitting the
        /// value to mode and long-haul is left to validate(ref Waveform).
        /// </summary>
        private Waveform string_to_waveform(string val)
        {
            var waveforms = new string[] { "0 ~ 133 ft", "133 ~ 266 ft", "266 ~ 399 ft", "399 ~ 533 ft",
                        "533 ~ 655 ft", "0 ~ 655 ft", "0 dB LBO", "-7.5 dB LBO", "-15.0 dB LBO", "-22.5 dB LBO" };

            for (int i = 0; i < waveforms.Length; i++)
            {
                if (waveforms[i].ToLower() == val.ToLower())
                    return (Waveform)i;
            }
            return Waveform.W0_133FT;
        }

        /// <summary>
        /// Checks for "zero" before "one", so text containing both gives AllZeros; text with
        /// neither gives None.
        /// </summary>
        private FillPattern string_to_fill_pattern(string val)
        {
            if (val.ToLower().Contains("zero"))
                return FillPattern.AllZeros;
            else if(val.ToLower().Contains("one"))
                return FillPattern.AllOnes;
            return FillPattern.None;
        }

        /// <summary>
        /// The labels include the Ω sign, and the external label has a space before it, so the
        /// input must match character for character apart from case. Anything else gives
        /// Internal75.
        /// </summary>
        private Impedance string_to_impedance(string val)
        {
            var impedances = new string[] { "75Ω Internal", "100Ω Internal", "110Ω Internal", "120Ω Internal" , "9.4 Ω External"};

            for (int i = 0; i < impedances.Length; i++)
            {
                if (impedances[i].ToLower() == val.ToLower())
                    return (Impedance)i;
            }
            return Impedance.Internal75;
        }

        #endregion

        #region While not in debugger

        /// <summary>
        /// Applies each recognised key in the dictionary to its field. Keys are matched exactly and
        /// case-sensitively, unknown keys are ignored, and a field with no key keeps its earlier
        /// value. Returns false if validation had to correct any field; the corrected values are
        /// then already in the fields and the registers.
        /// </summary>
        public bool from_simple(Dictionary<String, string> values)
        {
            foreach (KeyValuePair<string, string> pair in values)
            {
                switch (pair.Key)
                {
                    case "t1e1.mode": mode = string_to_mode(pair.Value); break;

                    // Frequency keys name ports p13 and p14, while every other per-port key names
                    // p15 or p16.
                    case "t1e1.p13.frequency": p13Frequency = string_to_frequency(pair.Value); break;
                    case "t1e1.p14.frequency": p14Frequency = string_to_frequency(pair.Value); break;

                    case "t1e1.p15.framing": p15Framing = string_to_framing(pair.Value); break;
                    case "t1e1.p15.encoding": p15Encoding = string_to_encoding(pair.Value); break;
                    case "t1e1.p15.longhaul": p15LongHaul = string_to_boolean(pair.Value); break;
                    case "t1e1.p15.waveform": p15WaveformShaper = string_to_waveform(pair.Value); break;
                    case "t1e1.p15.transmitter_impedance": p15ImpedanceMatching = string_to_impedance(pair.Value); break;
                    case "t1e1.p15.data":
                        // Together with the override below, this leaves the p15 fill pattern as
                        // either AllZeros or None when it is set through this method.
                        p15FillPattern = string_to_fill_pattern(pair.Value);
                        if (p15FillPattern == FillPattern.AllOnes) p15FillPattern = FillPattern.None; // Override as T1 and E1 have different fill pattern sets
                        break;
                    case "t1e1.p15.hiz": p15HighImpedanceOutput = string_to_boolean(pair.Value); break;
                    case "t1e1.p15.ssm": p15SynchronousActionsStatusMessage = string_to_boolean(pair.Value); break;

                    case "t1e1.p16.framing": p16Framing = string_to_framing(pair.Value); break;
                    case "t1e1.p16.encoding": p16Encoding = string_to_encoding(pair.Value); break;
                    case "t1e1.p16.longhaul": p16LongHaul = string_to_boolean(pair.Value); break;
                    case "t1e1.p16.waveform": p16WaveformShaper = string_to_waveform(pair.Value); break;
                    case "t1e1.p16.transmitter_impedance": p16ImpedanceMatching = string_to_impedance(pair.Value); break;
                    case "t1e1.p16.data":
                        p16FillPattern = string_to_fill_pattern(pair.Value); 
                        if (p16FillPattern == FillPattern.AllOnes) p16FillPattern = FillPattern.None; // Override as T1 and E1 have different fill pattern sets
                        break;
                    case "t1e1.p16.hiz": p16HighImpedanceOutput = string_to_boolean(pair.Value); break;
                    case "t1e1.p16.ssm": p16SynchronousActionsStatusMessage = string_to_boolean(pair.Value); break;
                }
            }

            // Registers are rebuilt only after the whole dictionary has been read. Every check
            // therefore sees the final mode, whatever order the keys came in.
            return validate_and_fill_registers();
        }

        /// <summary>
        /// Loads fields from a KavSet whose keys are a base name, optionally followed by a numeric
        /// port suffix. For "telecoms.framing.1", the last segment "1" parses, num becomes 1 and
        /// the key is cut to "telecoms.framing". For "telecoms.mode", the last segment does not
        /// parse, so num is 0 and the key stays whole.
        /// </summary>
        public bool from_kav(KAV.KavSet settings)
        {
            int num;
            string key;
            string t;
            foreach (KeyValuePair<string, KAV.KavElement> pair in settings)
            {
                num = 0;
                key = pair.Key;
                // The key is split on every dot but only the last segment is tested; the cut
                // removes that segment and its dot (t.Length + 1 characters).
                t = pair.Key.Split(new char[] { '.' }).Last<string>();
                if (!int.TryParse(t, out num))
                    num = 0;
                else
                    key = key.Substring(0, key.Length - (t.Length + 1));

                // Suffix 1 selects the p13/p15 field. Any other number, including the 0 left by a
                // missing suffix, selects p14/p16, so "telecoms.framing.2" and a bare
                // "telecoms.framing" both set p16Framing.
                switch (key)
                {
                    // A C# enum cast does not check range, so the stored integer is kept as it is.
                    // It must follow the enum declaration order to mean the intended setting.
                    case "telecoms.mode": mode = (Mode)pair.Value.Int32; break;

                    case "telecoms.frequency": if (num == 1) p13Frequency = (Frequency)pair.Value.Int32; else p14Frequency = (Frequency)pair.Value.Int32; break;

                    case "telecoms.framing": if (num == 1) p15Framing = (Framing)pair.Value.Int32; else p16Framing = (Framing)pair.Value.Int32; break;
                    case "telecoms.encoding": if (num == 1) p15Encoding = (Encoding)pair.Value.Int32; else p16Encoding = (Encoding)pair.Value.Int32; break;
                    case "telecoms.long_haul": if (num == 1) p15LongHaul = pair.Value.Bool; else p16LongHaul = pair.Value.Bool; break;
                    case "telecoms.waveform_shaper": if (num == 1) p15WaveformShaper = (Waveform)pair.Value.Int32; else p16WaveformShaper = (Waveform)pair.Value.Int32; break;
                    case "telecoms.transmitter_impedance_matching": if (num == 1) p15ImpedanceMatching = (Impedance)pair.Value.Int32; else p16ImpedanceMatching = (Impedance)pair.Value.Int32; break;
                    case "telecoms.fill_pattern": if (num == 1) p15FillPattern = (FillPattern)pair.Value.Int32; else p16FillPattern = (FillPattern)pair.Value.Int32; break;
                    case "telecoms.high_impedance_output": if (num == 1) p15HighImpedanceOutput = pair.Value.Bool; else p16HighImpedanceOutput = pair.Value.Bool; break;
                    case "telecoms.synchronous_actions_status_messaging": if (num == 1) p15SynchronousActionsStatusMessage = pair.Value.Bool; else p16SynchronousActionsStatusMessage = pair.Value.Bool; break;
                }
            }

            // Unrecognised keys are skipped, so the return value only reports corrections to
            // fields that are loaded or left from before.
            return validate_and_fill_registers();
        }

        #endregion

        #region Validate

        /// <summary>
        /// 1.544 is kept only outside E1 and 2.048 only in E1; a mismatch becomes F10 and returns
        /// false, and F10 passes in every mode. Every validate overload follows this pattern: it
        /// corrects the field through ref and returns false only when it changed it.
        /// </summary>
        private bool validate(ref Frequency input)
        {
            switch (input)
            {
                case Frequency.F1_544:
                    if (mode == Mode.E1)
                    {
                        input = Frequency.F10;
                        return false;
                    }
                    break;
                case Frequency.F2_048:
                    if (mode != Mode.E1)
                    {
                        input = Frequency.F10;
                        return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// SuperFrame and ExtendedSuperFrame need T1 or J1, DigitalMultiplexer and SLC_96 need T1,
        /// and the four E1 framings need E1. A mismatch becomes None, which passes in every mode.
        /// </summary>
        private bool validate(ref Framing input)
        {
            switch (input)
            {
                case Framing.SuperFrame:
                case Framing.ExtendedSuperFrame:
                    if (mode == Mode.E1)
                    {
                        input = Framing.None;
                        return false;
                    }
                    break;
                case Framing.DigitalMultiplexer:
                case Framing.SLC_96:
                    if (mode != Mode.T1)
                    {
                        input = Framing.None;
                        return false;
                    }
                    break;
                case Framing.BasicFrame:
                case Framing.CRCMultiFrame:
                case Framing.MofifiedCRCMultiframe:
                case Framing.CASMultiframe:
                    if(mode != Mode.E1){
                        input = Framing.None;
                        return false;
                    }
                    break;

            }
            return true;
        }

        /// <summary>
        /// B8ZF is refused in E1 and HDB3 is refused outside E1; both fall back to AMI, which is
        /// accepted in every mode.
        /// </summary>
        private bool validate(ref Encoding input)
        {
            switch (input)
            {
                case Encoding.B8ZF:
                    if(mode == Mode.E1)
                    {
                        input = Encoding.AMI;
                        return false;
                    }
                    break;
                case Encoding.HDB3:
                    if (mode != Mode.E1)
                    {
                        input = Encoding.AMI;
                        return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// J1 allows only W0_655FT, and any other choice becomes it. In T1 and E1, W0_655FT becomes
        /// W0DB under long-haul or W0_133FT without it. Foot ranges are replaced by W0DB under
        /// long-haul, and dB values are kept only under long-haul.
        /// </summary>
        private bool validate(ref Waveform input, bool longHaul)
        {
            switch (input)
            {
                case Waveform.W0_655FT:
                    if (mode != Mode.J1)
                    {
                        input = (longHaul) ? Waveform.W0DB : Waveform.W0_133FT;
                        return false;
                    }
                    break;
                case Waveform.W0_133FT:
                case Waveform.W133_266FT:
                case Waveform.W266_399FT:
                case Waveform.W399_533FT:
                case Waveform.W533_655FT:
                    if (mode == Mode.J1)
                    {
                        input = Waveform.W0_655FT;
                        return false;
                    }
                    else if(longHaul) {
                        input = Waveform.W0DB;
                        return false;
                    }
                    break;
                // Without long-haul, a dB choice maps by its offset from W0DB. For example, W7_5DB
                // is 7, minus 6 gives 1 (W133_266FT), and W22_5DB is 9, giving 3 (W399_533FT).
                case Waveform.W0DB:
                case Waveform.W7_5DB:
                case Waveform.W15_0DB:
                case Waveform.W22_5DB:
                    if (mode == Mode.J1)
                    {
                        input = Waveform.W0_655FT;
                        return false;
                    }
                    else if(!longHaul) {
                        // 0 - 22.5 match up to first 4 of the other enum
                        input = (Waveform)((int)input - (int)Waveform.W0DB);
                        return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// External 9.4 Ω matching is kept only in E1; in T1 and J1 it becomes Internal75. The
        /// internal values pass in every mode.
        /// </summary>
        private bool validate(ref Impedance input)
        {
            if (input == Impedance.External9_4 && mode != Mode.E1)
            {
                input = Impedance.Internal75;
                return false;
            } 
            return true;
        }

        #endregion

        #region To KAV format

        /// <summary>
        /// Builds a KavSet from the current fields, writing enums as their numeric values and using
        /// suffix .1 for p13/p15 and .2 for p14/p16. from_kav parses these keys back to the same
        /// fields, so the output can be fed back into it.
        /// </summary>
        public KAV.KavSet to_kav()
        {
            var ret = new KAV.KavSet();
            ret.Set("telecoms.mode", (int)mode);
            ret.Set("telecoms.frequency.1", (int)p13Frequency);
            ret.Set("telecoms.frequency.2", (int)p14Frequency);

            ret.Set("telecoms.framing.1", (int)p15Framing);
            ret.Set("telecoms.framing.2", (int)p16Framing);
            ret.Set("telecoms.encoding.1", (int)p15Encoding);
            ret.Set("telecoms.encoding.2", (int)p16Encoding);
            ret.Set("telecoms.long_haul.1", p15LongHaul);
            ret.Set("telecoms.long_haul.2", p16LongHaul);
            ret.Set("telecoms.waveform_shaper.1", (int)p15WaveformShaper);
            ret.Set("telecoms.waveform_shaper.2", (int)p16WaveformShaper);
            ret.Set("telecoms.transmitter_impedance_matching.1", (int)p15ImpedanceMatching);
            ret.Set("telecoms.transmitter_impedance_matching.2", (int)p16ImpedanceMatching);
            ret.Set("telecoms.fill_pattern.1", (int)p15FillPattern);
            ret.Set("telecoms.fill_pattern.2", (int)p16FillPattern);
            ret.Set("telecoms.high_impedance_output.1", p15HighImpedanceOutput);
            ret.Set("telecoms.high_impedance_output.2", p16HighImpedanceOutput);
            ret.Set("telecoms.synchronous_actions_status_messaging.1", p15SynchronousActionsStatusMessage);
            ret.Set("telecoms.synchronous_actions_status_messaging.2", p16SynchronousActionsStatusMessage);

            return ret;
        }

        #endregion

        #region From registers

        /// <summary>
        /// Decodes the fields from a register image and returns them as a KavSet, without
        /// validating the fields or rewriting the registers. Given bytes replace the stored image
        /// starting at index 0. A null array decodes the stored image as it is, and a shorter array
        /// replaces only its first bytes while the rest keep their old values.
        /// </summary>
        public KAV.KavSet from_registers(byte[] newRegisters)
        {
            var regs = new UInt32[17];
            if (newRegisters != null)
            {
                for (int i = 0; i < newRegisters.Length; i++)
                {
                    // Only indices 0 to 16 fit the image, so bytes past index 16 are ignored.
                    if (i < T1E1_CONFIG_CONTROL + 17)
                        registers[i] = newRegisters[i];
                }
            }

            // Widened into a UInt32 copy so the bytes can be masked directly against the UInt32
            // constants.
            for (int i = 0; i < registers.Length; i++)
            {
                regs[i] = registers[i];
            }


            // Mode must be decoded first, because frequency, encoding, framing, waveform and
            // impedance below are all interpreted according to it. A mode value of 8 matches no
            // case and leaves mode at its earlier value.
            var m = regs[T1E1_CONFIG_020] & T1E1_CONFIG_X20_MODE_MASK;
            switch (m)
            {
                case T1E1_CONFIG_X20_MODE_T1: mode = Mode.T1; break;
                case T1E1_CONFIG_X20_MODE_J1: mode = Mode.J1; break;
                case T1E1_CONFIG_X20_MODE_E1: mode = Mode.E1; break;
            }
            // A set bit gives true, mirroring how validate_and_fill_registers writes these flags.
            // HiZ for p15 is read from T1E1_CONFIG_123 and for p16 from T1E1_CONFIG_023.
            p15SynchronousActionsStatusMessage = ! ((regs[T1E1_CONFIG_CONTROL] & T1E1_CONFIG_CONTROL_SSM_OFF_P15) == 0);
            p15LongHaul = !((regs[T1E1_CONFIG_CONTROL] & T1E1_CONFIG_CONTROL_LONGHAUL_P15) == 0);
            p15HighImpedanceOutput = !((regs[T1E1_CONFIG_123] & T1E1_CONFIG_X23_TX_HIZ_MASK) == 0);

            p16SynchronousActionsStatusMessage = !((regs[T1E1_CONFIG_CONTROL] & T1E1_CONFIG_CONTROL_SSM_OFF_P16) == 0);
            p16LongHaul = !((regs[T1E1_CONFIG_CONTROL] & T1E1_CONFIG_CONTROL_LONGHAUL_P16) == 0);
            p16HighImpedanceOutput = !((regs[T1E1_CONFIG_023] & T1E1_CONFIG_X23_TX_HIZ_MASK) == 0);

            // The low-frequency flag alone cannot tell 1.544 from 2.048, so mode decides. T1 and
            // J1 (enum values below E1) give F1_544, E1 gives F2_048, and a clear bit gives F10.
            if ((regs[T1E1_CONFIG_CONTROL] & T1E1_CONFIG_CONTROL_LOW_FREQ_P13) != 0)
                p13Frequency = ((int)mode < (int)Mode.E1) ? Frequency.F1_544 : Frequency.F2_048;
            else
                p13Frequency = Frequency.F10;

            if ((regs[T1E1_CONFIG_CONTROL] & T1E1_CONFIG_CONTROL_LOW_FREQ_P14) != 0)
                p14Frequency = ((int)mode < (int)Mode.E1) ? Frequency.F1_544 : Frequency.F2_048;
            else
                p14Frequency = Frequency.F10;

            // A clear encoding bit means B8ZF outside E1 and HDB3 in E1.
            if ((regs[T1E1_CONFIG_122] & T1E1_CONFIG_X22_ENCODING_MASK) == T1E1_CONFIG_X22_ENCODING_AMI)
                p15Encoding = Encoding.AMI;
            else
                p15Encoding = ((mode != Mode.E1) ? Encoding.B8ZF : Encoding.HDB3);

            if ((regs[T1E1_CONFIG_022] & T1E1_CONFIG_X22_ENCODING_MASK) == T1E1_CONFIG_X22_ENCODING_AMI)
                p16Encoding = Encoding.AMI;
            else
                p16Encoding = ((mode != Mode.E1) ? Encoding.B8ZF : Encoding.HDB3);

            // The NONE test comes first because a None framing in T1/J1 leaves the T1/J1 framing
            // bits at 0, which would otherwise read as SuperFrame.
            if ((regs[T1E1_CONFIG_162] & T1E1_CONFIG_X62_FRAMING_MASK) == T1E1_CONFIG_X62_FRAMING_NONE)
                p15Framing = Framing.None;
            else
            {
                switch (mode)
                {
                    case Mode.T1:
                    case Mode.J1:
                        // In J1, the digital-multiplexer and SLC-96 codes read as None, matching
                        // the rule in validate(ref Framing).
                        switch (regs[T1E1_CONFIG_120] & T1E1_CONFIG_X20_T1J1_FRAMING_MASK)
                        {
                            case T1E1_CONFIG_X20_T1J1_FRAMING_SUPER: p15Framing = Framing.SuperFrame; break;
                            case T1E1_CONFIG_X20_T1J1_FRAMING_EXT_SUPER: p15Framing = Framing.ExtendedSuperFrame; break;
                            case T1E1_CONFIG_X20_T1J1_FRAMING_DIG_MULTI: p15Framing = (mode == Mode.T1) ? Framing.DigitalMultiplexer : Framing.None; break;
                            case T1E1_CONFIG_X20_T1J1_FRAMING_SLC96: p15Framing = (mode == Mode.T1) ? Framing.SLC_96 : Framing.None; break;
                            default: p15Framing = Framing.None; break;
                        }
                        break;
                    case Mode.E1:
                        // CRC, CAS and modified-CRC codes map directly; 0 or any other nibble
                        // value gives BasicFrame.
                        switch (regs[T1E1_CONFIG_162] & T1E1_CONFIG_X62_FRAMING_MASK)
                        {
                            case T1E1_CONFIG_X62_FRAMING_CRC_MULTI: p15Framing = Framing.CRCMultiFrame; break;
                            case T1E1_CONFIG_X62_FRAMING_CAS_MULTI: p15Framing = Framing.CASMultiframe; break;
                            case T1E1_CONFIG_X62_FRAMING_MOD_CRC_MULTI: p15Framing = Framing.MofifiedCRCMultiframe; break;
                            case T1E1_CONFIG_X62_FRAMING_BASIC:
                            default: p15Framing = Framing.BasicFrame; break;
                        }
                        break;
                }

            }

            // Same decode for p16, using T1E1_CONFIG_062 for the NONE and E1 codes and
            // T1E1_CONFIG_020 for the T1/J1 bits.
            if ((regs[T1E1_CONFIG_062] & T1E1_CONFIG_X62_FRAMING_MASK) == T1E1_CONFIG_X62_FRAMING_NONE)
                p16Framing = Framing.None;
            else
            {
                switch (mode)
                {
                    case Mode.T1:
                    case Mode.J1:
                        switch (regs[T1E1_CONFIG_020] & T1E1_CONFIG_X20_T1J1_FRAMING_MASK)
                        {
                            case T1E1_CONFIG_X20_T1J1_FRAMING_SUPER: p16Framing = Framing.SuperFrame; break;
                            case T1E1_CONFIG_X20_T1J1_FRAMING_EXT_SUPER: p16Framing = Framing.ExtendedSuperFrame; break;
                            case T1E1_CONFIG_X20_T1J1_FRAMING_DIG_MULTI: p16Framing = (mode == Mode.T1) ? Framing.DigitalMultiplexer : Framing.None; break;
                            case T1E1_CONFIG_X20_T1J1_FRAMING_SLC96: p16Framing = (mode == Mode.T1) ? Framing.SLC_96 : Framing.None; break;
                            default: p16Framing = Framing.None; break;
                        }
                        break;
                    case Mode.E1:
                        switch (regs[T1E1_CONFIG_062] & T1E1_CONFIG_X62_FRAMING_MASK)
                        {
                            case T1E1_CONFIG_X62_FRAMING_CRC_MULTI: p16Framing = Framing.CRCMultiFrame; break;
                            case T1E1_CONFIG_X62_FRAMING_CAS_MULTI: p16Framing = Framing.CASMultiframe; break;
                            case T1E1_CONFIG_X62_FRAMING_MOD_CRC_MULTI: p16Framing = Framing.MofifiedCRCMultiframe; break;
                            case T1E1_CONFIG_X62_FRAMING_BASIC:
                            default: p16Framing = Framing.BasicFrame; break;
                        }
                        break;
                }
            }


            // J1 always reads as W0_655FT, whatever the register holds. In E1 the shaper nibble
            // holds the impedance code, so both waveform fields keep their earlier values.
            if ((mode == Mode.J1))
            {
                // Overridden in J1 mode
                p15WaveformShaper = Waveform.W0_655FT;
                p16WaveformShaper = Waveform.W0_655FT;
            }
            else if (mode != Mode.E1)
            {
                // Only in T1
                if (p15LongHaul)
                    switch (regs[T1E1_CONFIG_123] & T1E1_CONFIG_X23_W_SHAPER_MASK)
                    {
                        // The long-haul flag decoded above selects this dB table. Code 2 (0DB_LBO)
                        // and any unlisted code give W0DB.
                        case T1E1_CONFIG_X23_W_SHAPER_75DB_LBO: p15WaveformShaper = Waveform.W7_5DB; break;
                        case T1E1_CONFIG_X23_W_SHAPER_150DB_LBO: p15WaveformShaper = Waveform.W15_0DB; break;
                        case T1E1_CONFIG_X23_W_SHAPER_225DB_LBO: p15WaveformShaper = Waveform.W22_5DB; break;
                        case T1E1_CONFIG_X23_W_SHAPER_0DB_LBO:
                        default: p15WaveformShaper = Waveform.W0DB; break;
                    }
                else
                    switch (regs[T1E1_CONFIG_123] & T1E1_CONFIG_X23_W_SHAPER_MASK)
                    {
                        // Short-haul table: code 2 and any unlisted code give W0_133FT.
                        case T1E1_CONFIG_X23_W_SHAPER_133_266: p15WaveformShaper = Waveform.W133_266FT; break;
                        case T1E1_CONFIG_X23_W_SHAPER_266_399: p15WaveformShaper = Waveform.W266_399FT; break;
                        case T1E1_CONFIG_X23_W_SHAPER_399_533: p15WaveformShaper = Waveform.W399_533FT; break;
                        case T1E1_CONFIG_X23_W_SHAPER_533_655: p15WaveformShaper = Waveform.W533_655FT; break;
                        case T1E1_CONFIG_X23_W_SHAPER_0_133:
                        default: p15WaveformShaper = Waveform.W0_133FT; break;
                    }
                if (p16LongHaul)
                    switch (regs[T1E1_CONFIG_023] & T1E1_CONFIG_X23_W_SHAPER_MASK)
                    {
                        case T1E1_CONFIG_X23_W_SHAPER_75DB_LBO: p16WaveformShaper = Waveform.W7_5DB; break;
                        case T1E1_CONFIG_X23_W_SHAPER_150DB_LBO: p16WaveformShaper = Waveform.W15_0DB; break;
                        case T1E1_CONFIG_X23_W_SHAPER_225DB_LBO: p16WaveformShaper = Waveform.W22_5DB; break;
                        case T1E1_CONFIG_X23_W_SHAPER_0DB_LBO:
                        default: p16WaveformShaper = Waveform.W0DB; break;
                    }
                else
                    switch (regs[T1E1_CONFIG_023] & T1E1_CONFIG_X23_W_SHAPER_MASK)
                    {
                        case T1E1_CONFIG_X23_W_SHAPER_133_266: p16WaveformShaper = Waveform.W133_266FT; break;
                        case T1E1_CONFIG_X23_W_SHAPER_266_399: p16WaveformShaper = Waveform.W266_399FT; break;
                        case T1E1_CONFIG_X23_W_SHAPER_399_533: p16WaveformShaper = Waveform.W399_533FT; break;
                        case T1E1_CONFIG_X23_W_SHAPER_533_655: p16WaveformShaper = Waveform.W533_655FT; break;
                        case T1E1_CONFIG_X23_W_SHAPER_0_133:
                        default: p16WaveformShaper = Waveform.W0_133FT; break;
                    }
            }

            // External matching is read as such only in E1, and 0 or an unlisted code gives
            // Internal75; both rules match validate(ref Impedance).
            switch (regs[T1E1_CONFIG_132] & T1E1_CONFIG_X32_IMPEDANCE_MASK)
            {
                case T1E1_CONFIG_X32_IMPEDANCE_100_INT: p15ImpedanceMatching = Impedance.Internal100; break;
                case T1E1_CONFIG_X32_IMPEDANCE_110_INT: p15ImpedanceMatching = Impedance.Internal110; break;
                case T1E1_CONFIG_X32_IMPEDANCE_120_INT: p15ImpedanceMatching = Impedance.Internal120; break;
                case T1E1_CONFIG_X32_IMPEDANCE_9_4_EXT: p15ImpedanceMatching = (mode == Mode.E1) ? Impedance.External9_4 : Impedance.Internal75; break;
                case T1E1_CONFIG_X32_IMPEDANCE_75_INT:
                default: p15ImpedanceMatching = Impedance.Internal75; break;
            }
            // Same decode for p16 from T1E1_CONFIG_032.
            switch (regs[T1E1_CONFIG_032] & T1E1_CONFIG_X32_IMPEDANCE_MASK)
            {
                case T1E1_CONFIG_X32_IMPEDANCE_100_INT: p16ImpedanceMatching = Impedance.Internal100; break;
                case T1E1_CONFIG_X32_IMPEDANCE_110_INT: p16ImpedanceMatching = Impedance.Internal110; break;
                case T1E1_CONFIG_X32_IMPEDANCE_120_INT: p16ImpedanceMatching = Impedance.Internal120; break;
                case T1E1_CONFIG_X32_IMPEDANCE_9_4_EXT: p16ImpedanceMatching = (mode == Mode.E1) ? Impedance.External9_4 : Impedance.Internal75; break;
                case T1E1_CONFIG_X32_IMPEDANCE_75_INT:
                default: p16ImpedanceMatching = Impedance.Internal75; break;
            }


            // Fill codes: 1 gives AllOnes, 2 gives AllZeros, and 0 or 3 give None. Unlike
            // from_simple, this path keeps AllOnes.
            switch (regs[T1E1_CONFIG_16C] & T1E1_CONFIG_X6C_FILL_MASK) 
            {
                case T1E1_CONFIG_X6C_FILL_ALL_ONES: p15FillPattern = FillPattern.AllOnes; break;
                case T1E1_CONFIG_X6C_FILL_ALL_ZEROS: p15FillPattern = FillPattern.AllZeros; break;
                default: p15FillPattern = FillPattern.None; break;
                    
            }
            switch (regs[T1E1_CONFIG_06C] & T1E1_CONFIG_X6C_FILL_MASK)
            {
                case T1E1_CONFIG_X6C_FILL_ALL_ONES: p16FillPattern = FillPattern.AllOnes; break;
                case T1E1_CONFIG_X6C_FILL_ALL_ZEROS: p16FillPattern = FillPattern.AllZeros; break;
                default: p16FillPattern = FillPattern.None; break;

            }

            // The KavSet reflects every field, including waveform fields that E1 left at their
            // earlier values.
            return to_kav();
        }
        #endregion

        #region Validate and Fill Registers

        /// <summary>
        /// Validates every field against the mode, then writes each setting into a copy of the
        /// register image by clearing its mask and ORing in its code, and finally stores the copy
        /// back. Bits outside every mask carry over unchanged from the previous image. The copy is
        /// UInt32 and is cut back to bytes at the end.
        /// </summary>
        private bool validate_and_fill_registers()
        {
            var regs = new UInt32[17];
            for (int i = 0; i < registers.Length; i++)
            {
                regs[i] = registers[i];
            }
            // True means nothing was changed, and any correction clears it. The
            // validates all run even after a failure, so every field is corrected in one pass.
            bool allValid = true;

            // Validation runs before any register is written, so every code below comes from
            // corrected values. The waveform checks read the long-haul flags, which are themselves
            // never corrected.
            if (!validate(ref p13Frequency))
            {
                allValid = false;
            }
            if (!validate(ref p14Frequency))
            {
                allValid = false;
            }
            if (!validate(ref p15Framing))
            {
                allValid = false;
            }
            if (!validate(ref p16Framing))
            {
                allValid = false;
            }
            if (!validate(ref p15Encoding))
            {
                allValid = false;
            }
            if (!validate(ref p16Encoding))
            {
                allValid = false;
            }
            if (!validate(ref p15WaveformShaper, p15LongHaul))
            {
                allValid = false;
            }
            if (!validate(ref p16WaveformShaper, p16LongHaul))
            {
                allValid = false;
            }
            if (!validate(ref p15ImpedanceMatching))
            {
                allValid = false;
            }
            if (!validate(ref p16ImpedanceMatching))
            {
                allValid = false;
            }

            // Mode goes into both T1E1_CONFIG_020 and T1E1_CONFIG_120, though from_registers reads
            // only T1E1_CONFIG_020. FREQ_2048 is cleared here and set again only for E1.
            regs[T1E1_CONFIG_020] &= ~T1E1_CONFIG_X20_MODE_MASK;
            regs[T1E1_CONFIG_120] &= ~T1E1_CONFIG_X20_MODE_MASK;
            regs[T1E1_CONFIG_CONTROL] &= ~T1E1_CONFIG_CONTROL_FREQ_2048;

            switch (mode)
            {
                case Mode.T1:
                    regs[T1E1_CONFIG_020] |= T1E1_CONFIG_X20_MODE_T1;
                    regs[T1E1_CONFIG_120] |= T1E1_CONFIG_X20_MODE_T1;
                    break;
                case Mode.J1:
                    regs[T1E1_CONFIG_020] |= T1E1_CONFIG_X20_MODE_J1;
                    regs[T1E1_CONFIG_120] |= T1E1_CONFIG_X20_MODE_J1;
                    break;
                case Mode.E1:
                    regs[T1E1_CONFIG_020] |= T1E1_CONFIG_X20_MODE_E1;
                    regs[T1E1_CONFIG_120] |= T1E1_CONFIG_X20_MODE_E1;
                    regs[T1E1_CONFIG_CONTROL] |= T1E1_CONFIG_CONTROL_FREQ_2048;
                    break;
            }

            // After validation, F2_048 appears only in E1 and F1_544 only outside it, so one
            // low-frequency bit serves both rates and from_registers recovers the rate from mode.
            // For example, E1 with a "1.544" input is corrected to F10, the bit is cleared, and
            // the method returns false.
            switch (p13Frequency)
            {
                case Frequency.F1_544:
                case Frequency.F2_048:
                    regs[T1E1_CONFIG_CONTROL] |= T1E1_CONFIG_CONTROL_LOW_FREQ_P13;
                    break;
                case Frequency.F10:
                default:
                    regs[T1E1_CONFIG_CONTROL] &= ~T1E1_CONFIG_CONTROL_LOW_FREQ_P13;
                    break;
            }
            // Same rule for p14, using bit 0x2 of the control register.
            switch (p14Frequency)
            {
                case Frequency.F1_544:
                case Frequency.F2_048:
                    regs[T1E1_CONFIG_CONTROL] |= T1E1_CONFIG_CONTROL_LOW_FREQ_P14;
                    break;
                case Frequency.F10:
                default:
                    regs[T1E1_CONFIG_CONTROL] &= ~T1E1_CONFIG_CONTROL_LOW_FREQ_P14;
                    break;
            }

            // Encoding bit 0 of both ports is cleared first, so AMI sets it and B8ZF or HDB3 leave
            // it clear.
            regs[T1E1_CONFIG_022] &= ~T1E1_CONFIG_X22_ENCODING_MASK;
            regs[T1E1_CONFIG_122] &= ~T1E1_CONFIG_X22_ENCODING_MASK;
            switch (p15Encoding)
            {
                case Encoding.AMI: 
                    regs[T1E1_CONFIG_122] |= T1E1_CONFIG_X22_ENCODING_AMI; 
                    break;
                case Encoding.B8ZF:
                case Encoding.HDB3: 
                    regs[T1E1_CONFIG_122] |= T1E1_CONFIG_X22_ENCODING_B8ZF_HDB3; 
                    break;
            }
            switch (p16Encoding)
            {
                case Encoding.AMI:
                    regs[T1E1_CONFIG_022] |= T1E1_CONFIG_X22_ENCODING_AMI;
                    break;
                case Encoding.B8ZF:
                case Encoding.HDB3:
                    regs[T1E1_CONFIG_022] |= T1E1_CONFIG_X22_ENCODING_B8ZF_HDB3;
                    break;
            }

            // Both framing fields of both ports are cleared before either is written, because each
            // framing value goes into only one of the two registers. None and the E1 framings go
            // to the X62 register, T1/J1 framings go to the X20 register, and the other register
            // keeps its cleared value 0. The mode bits written above lie outside this mask and
            // survive.
            regs[T1E1_CONFIG_062] &= ~T1E1_CONFIG_X62_FRAMING_MASK;
            regs[T1E1_CONFIG_162] &= ~T1E1_CONFIG_X62_FRAMING_MASK;
            regs[T1E1_CONFIG_020] &= ~T1E1_CONFIG_X20_T1J1_FRAMING_MASK;
            regs[T1E1_CONFIG_120] &= ~T1E1_CONFIG_X20_T1J1_FRAMING_MASK;

            switch (p15Framing)
            {
                case Framing.None:
                    regs[T1E1_CONFIG_162] |= T1E1_CONFIG_X62_FRAMING_NONE;
                    break;
                // SUPER and BASIC are both 0, so those cases leave the cleared bits as they are.
                case Framing.SuperFrame:
                    regs[T1E1_CONFIG_120] |= T1E1_CONFIG_X20_T1J1_FRAMING_SUPER;
                    break;
                case Framing.ExtendedSuperFrame:
                    regs[T1E1_CONFIG_120] |= T1E1_CONFIG_X20_T1J1_FRAMING_EXT_SUPER;
                    break;
                case Framing.DigitalMultiplexer:
                    regs[T1E1_CONFIG_120] |= T1E1_CONFIG_X20_T1J1_FRAMING_DIG_MULTI;
                    break;
                case Framing.SLC_96:
                    regs[T1E1_CONFIG_120] |= T1E1_CONFIG_X20_T1J1_FRAMING_SLC96;
                    break;
                case Framing.BasicFrame:
                    regs[T1E1_CONFIG_162] |= T1E1_CONFIG_X62_FRAMING_BASIC;
                    break;
                case Framing.CRCMultiFrame:
                    regs[T1E1_CONFIG_162] |= T1E1_CONFIG_X62_FRAMING_CRC_MULTI;
                    break;
                case Framing.MofifiedCRCMultiframe:
                    regs[T1E1_CONFIG_162] |= T1E1_CONFIG_X62_FRAMING_MOD_CRC_MULTI;
                    break;
                case Framing.CASMultiframe:
                    regs[T1E1_CONFIG_162] |= T1E1_CONFIG_X62_FRAMING_CAS_MULTI;
                    break;
            }

            // Same placement for p16, using T1E1_CONFIG_062 and T1E1_CONFIG_020.
            switch (p16Framing)
            {
                case Framing.None:
                    regs[T1E1_CONFIG_062] |= T1E1_CONFIG_X62_FRAMING_NONE;
                    break;
                case Framing.SuperFrame:
                    regs[T1E1_CONFIG_020] |= T1E1_CONFIG_X20_T1J1_FRAMING_SUPER;
                    break;
                case Framing.ExtendedSuperFrame:
                    regs[T1E1_CONFIG_020] |= T1E1_CONFIG_X20_T1J1_FRAMING_EXT_SUPER;
                    break;
                case Framing.DigitalMultiplexer:
                    regs[T1E1_CONFIG_020] |= T1E1_CONFIG_X20_T1J1_FRAMING_DIG_MULTI;
                    break;
                case Framing.SLC_96:
                    regs[T1E1_CONFIG_020] |= T1E1_CONFIG_X20_T1J1_FRAMING_SLC96;
                    break;
                case Framing.BasicFrame:
                    regs[T1E1_CONFIG_062] |= T1E1_CONFIG_X62_FRAMING_BASIC;
                    break;
                case Framing.CRCMultiFrame:
                    regs[T1E1_CONFIG_062] |= T1E1_CONFIG_X62_FRAMING_CRC_MULTI;
                    break;
                case Framing.MofifiedCRCMultiframe:
                    regs[T1E1_CONFIG_062] |= T1E1_CONFIG_X62_FRAMING_MOD_CRC_MULTI;
                    break;
                case Framing.CASMultiframe:
                    regs[T1E1_CONFIG_062] |= T1E1_CONFIG_X62_FRAMING_CAS_MULTI;
                    break;
            }

            // The shaper nibble is cleared in every mode but filled from the waveform fields only
            // outside E1; in E1 it receives the impedance code further down.
            regs[T1E1_CONFIG_023] &= ~T1E1_CONFIG_X23_W_SHAPER_MASK;
            regs[T1E1_CONFIG_123] &= ~T1E1_CONFIG_X23_W_SHAPER_MASK;

            if (mode != Mode.E1)
            {
                switch (p15WaveformShaper)
                {
                    case Waveform.W0_133FT: regs[T1E1_CONFIG_123] |= T1E1_CONFIG_X23_W_SHAPER_0_133; break;
                    case Waveform.W133_266FT: regs[T1E1_CONFIG_123] |= T1E1_CONFIG_X23_W_SHAPER_133_266; break;
                    case Waveform.W266_399FT: regs[T1E1_CONFIG_123] |= T1E1_CONFIG_X23_W_SHAPER_266_399; break;
                    case Waveform.W399_533FT: regs[T1E1_CONFIG_123] |= T1E1_CONFIG_X23_W_SHAPER_399_533; break;
                    case Waveform.W533_655FT: regs[T1E1_CONFIG_123] |= T1E1_CONFIG_X23_W_SHAPER_533_655; break;
                    // W0_655FT writes code 2, and validation allows it only in J1.
                    case Waveform.W0_655FT: regs[T1E1_CONFIG_123] |= T1E1_CONFIG_X23_W_SHAPER_0_655; break;
                    case Waveform.W0DB: regs[T1E1_CONFIG_123] |= T1E1_CONFIG_X23_W_SHAPER_0DB_LBO; break;
                    case Waveform.W7_5DB: regs[T1E1_CONFIG_123] |= T1E1_CONFIG_X23_W_SHAPER_75DB_LBO; break;
                    case Waveform.W15_0DB: regs[T1E1_CONFIG_123] |= T1E1_CONFIG_X23_W_SHAPER_150DB_LBO; break;
                    case Waveform.W22_5DB: regs[T1E1_CONFIG_123] |= T1E1_CONFIG_X23_W_SHAPER_225DB_LBO; break;
                    default:
                        break;
                }
                switch (p16WaveformShaper)
                {
                    case Waveform.W0_133FT: regs[T1E1_CONFIG_023] |= T1E1_CONFIG_X23_W_SHAPER_0_133; break;
                    case Waveform.W133_266FT: regs[T1E1_CONFIG_023] |= T1E1_CONFIG_X23_W_SHAPER_133_266; break;
                    case Waveform.W266_399FT: regs[T1E1_CONFIG_023] |= T1E1_CONFIG_X23_W_SHAPER_266_399; break;
                    case Waveform.W399_533FT: regs[T1E1_CONFIG_023] |= T1E1_CONFIG_X23_W_SHAPER_399_533; break;
                    case Waveform.W533_655FT: regs[T1E1_CONFIG_023] |= T1E1_CONFIG_X23_W_SHAPER_533_655; break;
                    case Waveform.W0_655FT: regs[T1E1_CONFIG_023] |= T1E1_CONFIG_X23_W_SHAPER_0_655; break;
                    case Waveform.W0DB: regs[T1E1_CONFIG_023] |= T1E1_CONFIG_X23_W_SHAPER_0DB_LBO; break;
                    case Waveform.W7_5DB: regs[T1E1_CONFIG_023] |= T1E1_CONFIG_X23_W_SHAPER_75DB_LBO; break;
                    case Waveform.W15_0DB: regs[T1E1_CONFIG_023] |= T1E1_CONFIG_X23_W_SHAPER_150DB_LBO; break;
                    case Waveform.W22_5DB: regs[T1E1_CONFIG_023] |= T1E1_CONFIG_X23_W_SHAPER_225DB_LBO; break;
                    default:
                        break;
                }
            }

            // Impedance bits 3-5 are cleared for both ports before the new code is ORed in.
            regs[T1E1_CONFIG_032] &= ~T1E1_CONFIG_X32_IMPEDANCE_MASK;
            regs[T1E1_CONFIG_132] &= ~T1E1_CONFIG_X32_IMPEDANCE_MASK;

            // Starts at 75_OHM (0) for each port; only Internal120 and External9_4 change it, both
            // to 1. The code is ORed into the cleared shaper nibble only in E1. For example, E1
            // with p15 at Internal120 writes 0x08 into T1E1_CONFIG_132 and 1 into the low nibble
            // of T1E1_CONFIG_123.
            var overrideExternalImpedanceCode = T1E1_CONFIG_X23_W_SHAPER_75_OHM;
            switch (p15ImpedanceMatching)
            {
                case Impedance.Internal75: regs[T1E1_CONFIG_132] |= T1E1_CONFIG_X32_IMPEDANCE_75_INT; break;
                case Impedance.Internal100: regs[T1E1_CONFIG_132] |= T1E1_CONFIG_X32_IMPEDANCE_100_INT; break;
                case Impedance.Internal110: regs[T1E1_CONFIG_132] |= T1E1_CONFIG_X32_IMPEDANCE_110_INT; break;
                case Impedance.Internal120: regs[T1E1_CONFIG_132] |= T1E1_CONFIG_X32_IMPEDANCE_120_INT; overrideExternalImpedanceCode = T1E1_CONFIG_X23_W_SHAPER_120_OHM; break;
                case Impedance.External9_4: regs[T1E1_CONFIG_132] |= T1E1_CONFIG_X32_IMPEDANCE_9_4_EXT; overrideExternalImpedanceCode = T1E1_CONFIG_X23_W_SHAPER_EXTERNAL; break;
            }
            if (mode == Mode.E1)
            {
                regs[T1E1_CONFIG_123] |= overrideExternalImpedanceCode;
            }

            // Reset before the p16 pass, so a p15 choice does not carry over to p16.
            overrideExternalImpedanceCode = T1E1_CONFIG_X23_W_SHAPER_75_OHM;
            switch (p16ImpedanceMatching) {
                case Impedance.Internal75: regs[T1E1_CONFIG_032] |= T1E1_CONFIG_X32_IMPEDANCE_75_INT; break;
                case Impedance.Internal100: regs[T1E1_CONFIG_032] |= T1E1_CONFIG_X32_IMPEDANCE_100_INT; break;
                case Impedance.Internal110: regs[T1E1_CONFIG_032] |= T1E1_CONFIG_X32_IMPEDANCE_110_INT; break;
                case Impedance.Internal120: regs[T1E1_CONFIG_032] |= T1E1_CONFIG_X32_IMPEDANCE_120_INT; overrideExternalImpedanceCode = T1E1_CONFIG_X23_W_SHAPER_120_OHM; break;
                case Impedance.External9_4: regs[T1E1_CONFIG_032] |= T1E1_CONFIG_X32_IMPEDANCE_9_4_EXT; overrideExternalImpedanceCode = T1E1_CONFIG_X23_W_SHAPER_EXTERNAL; break;
            }
            if (mode == Mode.E1)
            {
                regs[T1E1_CONFIG_023] |= overrideExternalImpedanceCode;
            }

            // Fill bits are cleared for both ports first.
            regs[T1E1_CONFIG_06C] &= ~T1E1_CONFIG_X6C_FILL_MASK;
            regs[T1E1_CONFIG_16C] &= ~T1E1_CONFIG_X6C_FILL_MASK;
            // FillPattern.None writes no code and leaves 0, which from_registers reads back as
            // None.
            switch (p15FillPattern)
            {
                case FillPattern.AllOnes: regs[T1E1_CONFIG_16C] |= T1E1_CONFIG_X6C_FILL_ALL_ONES; break;
                case FillPattern.AllZeros: regs[T1E1_CONFIG_16C] |= T1E1_CONFIG_X6C_FILL_ALL_ZEROS; break;
            }
            switch (p16FillPattern)
            {
                case FillPattern.AllOnes: regs[T1E1_CONFIG_06C] |= T1E1_CONFIG_X6C_FILL_ALL_ONES; break;
                case FillPattern.AllZeros: regs[T1E1_CONFIG_06C] |= T1E1_CONFIG_X6C_FILL_ALL_ZEROS; break;
            }

            // Each single-bit flag is set or cleared explicitly, so its earlier state in the image
            // does not persist.
            if (p15HighImpedanceOutput) regs[T1E1_CONFIG_123] |= T1E1_CONFIG_X23_TX_HIZ_HIGH_IMPEDANCE;
            else regs[T1E1_CONFIG_123] &= ~T1E1_CONFIG_X23_TX_HIZ_HIGH_IMPEDANCE;
            if (p15LongHaul) regs[T1E1_CONFIG_CONTROL] |= T1E1_CONFIG_CONTROL_LONGHAUL_P15;
            else regs[T1E1_CONFIG_CONTROL] &= ~T1E1_CONFIG_CONTROL_LONGHAUL_P15;
            if (p15SynchronousActionsStatusMessage) regs[T1E1_CONFIG_CONTROL] |= T1E1_CONFIG_CONTROL_SSM_OFF_P15;
            else regs[T1E1_CONFIG_CONTROL] &= ~T1E1_CONFIG_CONTROL_SSM_OFF_P15;

            // Same three flags for p16: HiZ in T1E1_CONFIG_023 and long-haul and SSM in the
            // control register.
            if (p16HighImpedanceOutput) regs[T1E1_CONFIG_023] |= T1E1_CONFIG_X23_TX_HIZ_HIGH_IMPEDANCE;
            else regs[T1E1_CONFIG_023] &= ~T1E1_CONFIG_X23_TX_HIZ_HIGH_IMPEDANCE;
            if (p16LongHaul) regs[T1E1_CONFIG_CONTROL] |= T1E1_CONFIG_CONTROL_LONGHAUL_P16;
            else regs[T1E1_CONFIG_CONTROL] &= ~T1E1_CONFIG_CONTROL_LONGHAUL_P16;
            if (p16SynchronousActionsStatusMessage) regs[T1E1_CONFIG_CONTROL] |= T1E1_CONFIG_CONTROL_SSM_OFF_P16;
            else regs[T1E1_CONFIG_CONTROL] &= ~T1E1_CONFIG_CONTROL_SSM_OFF_P16;

            // Process back to registers
            for (int i = 0; i < registers.Length; i++)
            {
                // The cast keeps the low 8 bits. Every mask and code used above fits within 0xFF,
                // so nothing written here is lost.
                registers[i] = (byte)regs[i];
            }
            

            // False if any validate call corrected a field. The registers are written either way
            // and reflect the corrected values.
            return allValid;
        }
        #endregion
    }
}
