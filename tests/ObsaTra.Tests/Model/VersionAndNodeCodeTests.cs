using ObsaTra.Model.Data;
using ObsaTra.Model.Tools;

namespace ObsaTra.Tests.Model
{
    public class VersionAndNodeCodeTests
    {
        [Fact]
        public void UpdateFileNameAndVersionTextGiveTheSameVersion()
        {
            var fromFile = new SsaVersion();
            fromFile.InitByUpdateFileName("SSAlpha_UPD_2.2.5RC4.sac");
            var fromText = new SsaVersion();
            fromText.InitByVersion("2.2.5RC4");

            Assert.Equal(fromFile, fromText);
            Assert.Equal("2.2.5 RC4", fromFile.ToString());
        }

        [Fact]
        public void NodeCodeIsShownAsPaddedHexInTwoHalves()
        {
            var code = new LongHexNodeCode(0x1A2B3);
            Assert.Equal("0001.A2B3", code.StringValue);

            code.SetValue("FFEE0011");
            Assert.Equal(0xFFEE0011L, code.LongValue);
            Assert.Equal("FFEE.0011", code.ToString());
            Assert.Throws<FormatException>(() => code.SetValue("FFEE.0011"));
        }
    }
}
