using System;
using System.Text;
using Comms;
using KAV;
using Xunit;

namespace ValvaVia.Tests
{
    /// <summary>
    /// RCMTranslator's configuration and status blocks, in both layouts (legacy = plain, normal =
    /// scrambled), built byte by byte where the layout puts each field.
    /// </summary>
    public class LegacyBlockTests
    {
        /// <summary>A configuration block of a TCG01E (unit kind 2), every other byte zero.</summary>
        static byte[] ConfigBlock(bool legacy)
        {
            var block = new byte[legacy ? 263 : 366];
            block[0] = 0x01;
            block[1] = 0x01;
            block[2] = 0x02;
            Encoding.ASCII.GetBytes("LGC1").CopyTo(block, 3);
            new byte[] { 10, 1, 2, 3 }.CopyTo(block, legacy ? 72 : 123);        // ipv4.address
            Encoding.ASCII.GetBytes("public").CopyTo(block, legacy ? 106 : 157);
            Encoding.ASCII.GetBytes("00:30:39").CopyTo(block, legacy ? 54 : 105);
            block[legacy ? 71 : 122] = 0x80;                                    // NTP licence
            block[legacy ? 154 : 205] = 0x04;                                   // NTP enabled
            block[legacy ? 210 : 262] = 0x04;                                   // function1: DTE serial
            return block;
        }

        static void Float(byte[] s, ref int p, float v)
        {
            byte[] b = BitConverter.GetBytes(v);
            Array.Reverse(b);
            b.CopyTo(s, p);
            p += 4;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AConfigBlockIsReadAndWrittenAtTheLayoutsOffsets(bool legacy)
        {
            var trans = new RCMTranslator(legacy);
            byte[] block = ConfigBlock(legacy);
            KavSet config = trans.binary_to_config(block);
            Assert.Equal("TCG01E", config["system.model"].String);
            Assert.Equal("10.1.2.3", config["ipv4.address"].IPv4.ToString());
            Assert.Equal("public", config["snmp.community.public"].String);
            Assert.Equal("12345", config["system.serial_number"].String);       // 0x3039
            Assert.True(config["ntp.enable"].Bool);
            // DTE serial is function1 bit 0x04 both ways (8.5).
            Assert.True(config["host.options.dte_serial"].Bool);

            // As the window sends them: marked ReadWrite (only those are written).
            var changes = new KavSet();
            changes.Set("snmp.community.public", "changed", KavElement.AccessType.ReadWrite);
            changes.Set("ntp.enable", false, KavElement.AccessType.ReadWrite);
            changes.Set("host.options.dte_serial", false, KavElement.AccessType.ReadWrite);
            byte[] written = trans.config_to_binary(block, changes);
            Assert.Equal("changed", Encoding.ASCII.GetString(written, legacy ? 106 : 157, 7));
            Assert.Equal(0, written[legacy ? 210 : 262] & 0x04);
            KavSet again = trans.binary_to_config(written);
            Assert.Equal("changed", again["snmp.community.public"].String);
            Assert.False(again["ntp.enable"].Bool);
            Assert.False(again["host.options.dte_serial"].Bool);
            Assert.Equal("10.1.2.3", again["ipv4.address"].IPv4.ToString());
        }

        /// <summary>
        /// Flags bits 13-15 give gps.status, b1 the antenna alarm, b3 low satellites; the sync byte
        /// gives the state (01 synced, 02 holdover, FF synced in test, else out of sync).
        /// </summary>
        [Theory]
        [InlineData(true, 0x8000, 0x01, 0, "synced")]
        [InlineData(false, 0x8008, 0x02, 0, "holdover,low sats")]
        [InlineData(true, 0x0002, 0x00, 1, "non-holdover,antenna alarm")]
        [InlineData(false, 0x4000, 0xFF, 3, "synced(TEST)")]
        public void AStatusBlockIsReadInTheLayoutsOrder(bool legacy, int flags, int sync, int gpsStatus, string status)
        {
            var trans = new RCMTranslator(legacy);
            trans.binary_to_config(ConfigBlock(legacy));
            var s = new byte[legacy ? 217 : 243];
            int p = legacy ? 32 : 33;
            Float(s, ref p, 0.5f); Float(s, ref p, -0.25f); Float(s, ref p, 12.5f);
            s[p++] = (byte)(flags >> 8); s[p++] = (byte)flags;
            s[p++] = 2;                                         // visible satellites
            p += 12;                                            // an empty record (sv 0)
            s[p] = 7; s[p + 1] = 1; s[p + 2] = 1; s[p + 3] = 40;
            int q = p + 4;
            Float(s, ref q, 0.75f); Float(s, ref q, 1.5f);
            p += 12 * (legacy ? 11 : 13);
            s[p++] = 1;                                         // timing satellites
            p += 6;
            s[p++] = 0xFF; s[p++] = 0xFF;                       // UTC offset 18, stored as 18 - 19
            foreach (int hour in new[] { 8, 7 })                // local time, then UTC
            {
                s[p++] = 2030 >> 8; s[p++] = 2030 & 0xFF; s[p++] = 6; s[p++] = 7; s[p++] = (byte)hour; s[p++] = 9; s[p++] = 10;
            }
            if (legacy)
            {
                s[p] = 1;                                       // s8 hours, then a pad byte
            }
            else
            {
                s[p + 1] = 1;                                   // s16 hours
            }
            p += 2;
            s[p++] = (byte)sync;
            if (!legacy)
            {
                s[p] = 0x03;                                    // both supplies good
            }

            KavSet result = trans.binary_to_status(s);
            Assert.Equal((int)(0.5f * 3600 * 180 / Math.PI * 1000), result["gps.position.latitude"].Int32);
            Assert.Equal((int)(-0.25f * 3600 * 180 / Math.PI * 1000), result["gps.position.longitude"].Int32);
            Assert.Equal(1250, result["gps.position.height"].Int32);
            Assert.Equal(gpsStatus, result["gps.status"].Int32);
            Assert.Equal((flags & 0x08) != 0, result["alarms.active.satellites_low"].Bool);
            Assert.Equal(2, result["gps.sat_count.visible"].Int32);
            Assert.Equal(7, result["satellite.sv.1"].Int32);     // empty records are skipped
            Assert.Equal(40, result["satellite.signal_to_noise.1"].Int32);
            Assert.Equal(0, result[legacy ? "satellite.sv.12" : "satellite.sv.14"].Int32);
            Assert.Equal(1, result["gps.sat_count.timing"].Int32);
            Assert.Equal(18, result["time.utc.offset"].Int32);
            Assert.Equal(2030, result["time.utc.year"].Int32);
            Assert.Equal(7, result["time.utc.hour"].Int32);
            Assert.Equal(8, result["time.local.hour"].Int32);
            Assert.Equal(60, result["time.local.offset"].Int32);
            Assert.Equal(status, result["system.status"].String);
        }
    }
}
