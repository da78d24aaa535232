using System.IO;
using System.Text;
using Comms;
using KAV;
using Xunit;

namespace ValvaVia.Tests
{
    public class CoreTests
    {
        [Fact]
        public void ParseInfoReadsTypesAccessFlagsAndLabels()
        {
            var metadata = new ObjectMetadata();
            metadata.ParseInfo(new MemoryStream(Encoding.ASCII.GetBytes(
                "ntp.enable,bol,,rw,,30,F(29:2)\n\nclock.state,e8,,ro,,31;Synced:1,Holdover:2\n")));

            Assert.Equal(KavElement.AccessType.ReadWrite, metadata.GetAccess("ntp.enable"));
            Assert.Equal(KavElement.AccessType.ReadOnly, metadata.GetAccess("clock.state"));
            Assert.Equal(KavElement.AccessType.None, metadata.GetAccess("no.such"));
            Assert.Equal("Holdover", metadata.ValueToEnum("clock.state", 2));
            Assert.Equal(1u, metadata.EnumtoValue("clock.state", "synced"));
            Assert.Equal("clock.state", metadata.GetObjectName(31).Full);
            Assert.True(metadata.GetFlagObjects(29, 0, 4)["ntp.enable"].Bool);
        }
    }
}
