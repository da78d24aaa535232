/*
 * Checks the non-visual layers against small fixed inputs: parsing of an object list, saving and
 * reading a configuration with an encrypted section, password key localisation and key change, BER
 * encoding, the legacy binary configuration block and the serial-number file. Each test builds its
 * input in memory or in a temporary file and reads back what it wrote, so the assertions check a
 * round trip.
 */
using System.IO;
using System.Text;
using System;
using System.Linq;
using Asn1Ber;
using Comms;
using ExtensionMethods;
using KAV;
using Xunit;

namespace ValvaVia.Tests
{
    public class CoreTests
    {
        [Fact]
        public void ParseInfoReadsTypesAccessFlagsAndLabels()
        {
            // Fields are comma-separated, with access in the fourth; the empty line between the
            // two entries is passed over, and the part after the semicolon gives enum labels as
            // Label:value.
            var metadata = new ObjectMetadata();
            metadata.ParseInfo(new MemoryStream(Encoding.ASCII.GetBytes(
                "ntp.enable,bol,,rw,,30,F(29:2)\n\nclock.state,e8,,ro,,31;Synced:1,Holdover:2\n")));

            Assert.Equal(KavElement.AccessType.ReadWrite, metadata.GetAccess("ntp.enable"));
            Assert.Equal(KavElement.AccessType.ReadOnly, metadata.GetAccess("clock.state"));
            // An unknown name gives None rather than an error.
            Assert.Equal(KavElement.AccessType.None, metadata.GetAccess("no.such"));
            Assert.Equal("Holdover", metadata.ValueToEnum("clock.state", 2));
            // The label is matched regardless of case: "synced" finds Synced, whose value is 1.
            Assert.Equal(1u, metadata.EnumtoValue("clock.state", "synced"));
            Assert.Equal("clock.state", metadata.GetObjectName(31).Full);
            Assert.True(metadata.GetFlagObjects(29, 0, 4)["ntp.enable"].Bool);
        }

        /// <summary>
        /// Reads a saved file into the given set with ntp.key marked encrypted, as the writer marks
        /// it; a null password leaves EncryptionPassword unset so the NEED_KEY path can be reached.
        /// </summary>
        static AdvancedConfig.ReadResult ReadBack(byte[] file, string password, KavSet into)
        {
            var reader = new AdvancedConfig();
            if (password != null) reader.EncryptionPassword = password;
            reader.encryptedSections.Add("ntp.key");
            return reader.Read(null, into, new MemoryStream(file));
        }

        [Fact]
        public void SavedConfigurationWithEncryptedSectionReadsBackOnlyWithItsPassword()
        {
            var settings = new KavSet();
            settings.Set("system.unitname", "Clock A");
            settings.Set("ntp.key.value.1", "secret");
            var writer = new AdvancedConfig();
            writer.encryptedSections.Add("ntp.key");
            // With an encrypted section in use and no password set, Write returns NEED_KEY.
            Assert.Equal(AdvancedConfig.WriteResult.NEED_KEY, writer.Write(null, new KavSet(), settings, new MemoryStream()));

            writer.EncryptionPassword = "pass";
            var file = new MemoryStream();
            Assert.Equal(AdvancedConfig.WriteResult.OK, writer.Write(null, new KavSet(), settings, file));
            // The key's plain text must not appear anywhere in the written bytes.
            Assert.DoesNotContain("secret", Encoding.UTF8.GetString(file.ToArray()));

            var read = new KavSet();
            Assert.Equal(AdvancedConfig.ReadResult.OK, ReadBack(file.ToArray(), "pass", read));
            Assert.Equal("Clock A", read["system.unitname"].String);
            Assert.Equal("secret", read["ntp.key.value.1"].String);
            // A wrong password gives BAD_KEY and a missing one NEED_KEY, each read into a fresh
            // set.
            Assert.Equal(AdvancedConfig.ReadResult.BAD_KEY, ReadBack(file.ToArray(), "wrong", new KavSet()));
            Assert.Equal(AdvancedConfig.ReadResult.NEED_KEY, ReadBack(file.ToArray(), null, new KavSet()));
        }

        [Theory]
        [InlineData(1, "526f5eed9fcce26f8964c2930787d82b")]
        [InlineData(2, "6695febc9288e36282235fc7151f128497b38f3f")]
        public void PasswordLocalisesAsRfc3414AndChangesThroughKeyChange(int methodCode, string expected)
        {
            // Codes 1 and 2 select the two hash methods, whose expected keys are 16 and 20 bytes
            // long (32 and 40 hex digits).
            var method = (AuthenticationMethod)methodCode;
            // Twelve-byte engine ID, all zero except the last byte, which is 2.
            var engine = new byte[12];
            engine[11] = 2;
            var key = ClockConnectionTNC.LocalisePassword(method, "maplesyrup", engine);
            Assert.Equal(expected, BitConverter.ToString(key).Replace("-", "").ToLower());
            // An empty password gives null rather than a key.
            Assert.Null(ClockConnectionTNC.LocalisePassword(method, "", engine));

            var newKey = ClockConnectionTNC.LocalisePassword(method, "newsyrup", engine);
            // Processing the change against the old key must yield the new key, and processing it
            // against the new key must not.
            var change = ClockConnectionTNC.GeneratePasswordChange(false, method, key, newKey);
            Assert.True(ClockConnectionTNC.ProcessPasswordChange(false, method, key, change).Compare(newKey));
            Assert.False(ClockConnectionTNC.ProcessPasswordChange(false, method, newKey, change).Compare(newKey));
        }

        [Fact]
        public void BerMessageRoundTripsIntegersStringsAndNesting()
        {
            // A sequence holding an integer, a string and a nested set of four integers, one of
            // them negative and one needing all 32 unsigned bits.
            var message = new BerElement(BerTag.SolrenorSequence);
            message.AddChild().Set(0x31, (uint)BerType.Integer);
            message.AddChild().Set("engine", (uint)BerType.OctetString);
            var op = message.AddChild(BerTag.SolrenorSet);
            op.AddChild().Set(4107, (uint)BerType.Integer);
            op.AddChild().Set(-200L, (uint)BerType.Integer);
            op.AddChild().Set(4108, (uint)BerType.Integer);
            op.AddChild().Set(0xFFFFFFFFUL, (uint)BerType.Integer);

            var wire = new MemoryStream();
            var encoder = new BerEncoder();
            foreach (BerElement element in message)
                encoder.Encode(wire, element);
            // Each element the message enumerates is encoded in turn into one stream, and
            // rewinding lets DecodeAll read from the start.
            wire.Position = 0;
            var decoded = new BerDecoder().DecodeAll(wire);

            Assert.Equal(BerTag.SolrenorSequence, decoded.Tag);
            string engine;
            decoded.Children[1].Get(out engine);
            Assert.Equal("engine", engine);
            var ops = decoded.Children[2];
            Assert.Equal(BerTag.SolrenorSet, ops.Tag);
            int negative; ulong large;
            // -200 read into an int and 0xFFFFFFFF read into a ulong show that sign and width
            // survive the round trip.
            ops.Children[1].Get(out negative);
            ops.Children[3].Get(out large);
            Assert.Equal(-200, negative);
            Assert.Equal(0xFFFFFFFFUL, large);
        }
    
        [Fact]
        public void LegacyConfigBlockWritesSettingsAndReadsThemBack()
        {
            var translator = new RCMTranslator(false);
            // A 412-byte block with its first three bytes set parses into a configuration, while a
            // 20-byte block gives null, as the last assert shows.
            var block = new byte[412];
            block[0] = 1;
            block[1] = 1;
            block[2] = 1; // unit kind
            var config = translator.binary_to_config(block);
            config.Set("ipv4.dhcp.enable", false);
            config.Set("ipv4.address", "192.0.2.10");
            config.Set("eth.vlan.id", 1234);

            // Writing the edited set into the block and parsing the result again must give back
            // the new address and VLAN id.
            var written = translator.binary_to_config(translator.config_to_binary(block, config));

            Assert.Equal("192.0.2.10", written["ipv4.address"].String);
            Assert.Equal(1234, written["eth.vlan.id"].Int32);
            Assert.Null(translator.binary_to_config(new byte[20]));
        }
    
        [Fact]
        public void SerialFileAppendsARecordThatReadsBackAndGivesTheNextSerial()
        {
            // A new temporary file, deleted in finally even when an assert fails.
            var path = Path.GetTempFileName();
            try
            {
                var file = new ClockRecords.SerialFile();
                file.Open(path);
                // The key holds a comma, which checks that the field comes back whole on reading.
                var record = new ClockRecords.InitialisationRecord { serial = "A199", deviceType = "TCG02G", productCode = "R1-LLPP", key = "k,1" };
                Assert.True(file.Add(record));

                var reread = new ClockRecords.SerialFile();
                Assert.True(reread.Open(path));
                Assert.Equal("A199", reread[0].serial);
                Assert.Equal("k,1", reread[0].key);
                Assert.Equal("R1-LLPP", reread.LastProduct("TCG02G"));
                // NextSerial steps the last serial of the type by one, keeping the letter prefix:
                // A199 gives A200.
                Assert.Equal("A200", reread.NextSerial("TCG02G"));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
