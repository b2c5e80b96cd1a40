using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The tap-pool mask saves a new pool with the article name typed into it.
    /// </summary>
    public class D3_ZapfpoolTests
    {
        [Fact]
        public async Task TapPool_NewWithName_IsSaved()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d3zapfpool"));
            short modul = DataLoaderFactory.Instance.GetActModule().ModuleNr;
            int vorher = loader.GetTapPoolCtl().GetReservoir().GetSmartProducts(modul).Count;

            UcTapPoolViewModel pool = (await UcTapPoolViewModel.NeuPopupAsync())!;
            pool.StartenAlsPopup(pool.PopupKnoten);
            pool.EdtDescription = "Biere vom Fass";
            Assert.True(pool.SaveData());
            Assert.Equal(vorher + 1, loader.GetTapPoolCtl().GetReservoir().GetSmartProducts(modul).Count);
            Assert.Contains(loader.GetTapPoolCtl().GetReservoir().GetSmartProducts(modul), p => p.DrinkArticle?.Name == "Biere vom Fass");
        }
    }
}
