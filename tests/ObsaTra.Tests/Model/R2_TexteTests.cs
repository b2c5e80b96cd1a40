using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Client;
using ObsaTra.Model.Data;
using ObsaTra.Model.Validater;

namespace ObsaTra.Tests.Model
{
    /// <summary>
    /// Texts that the code fills in show what it fills: the check's report names what a key lacks,
    /// and a transfer error names the unit and the versions.
    /// </summary>
    public class R2_TexteTests
    {
        [Fact]
        public void KeyWithoutArticle_TheCheckNamesTheMissingArticle()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("r2taste"), 1);
            Key taste = loader.GetKeyCtl().CreateNewKey(1, loader.GetCanNodeCtl().GetMainModule(1), KeyTypeEnum.MODULE);

            TaltanorMessageContainer meldungen = new TaltanorMessageContainer("");
            new KeyValidator().Validate(taste, meldungen, new(), new(), null, null);

            Assert.Contains(Ausgabetexte.DrinkArticle, meldungen.GetMessageStringAllType());
        }

        [Fact]
        public void TransferError_NamesTheUnreachableUnit_AndBothVersions()
        {
            Assert.Equal(Ausgabetexte.NoConnectionTo.Replace("{0}", "127.0.0.1"), TaltanorDeviceVersion.NotReachable.GetTransferError("127.0.0.1", 66));
            string versionen = TaltanorDeviceVersion.Reachable(65).GetTransferError("127.0.0.1", 66);
            Assert.Contains("66", versionen);
            Assert.Contains("65", versionen);
            Assert.DoesNotContain("{", versionen);
        }
    }
}
