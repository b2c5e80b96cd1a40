using Avalonia.Headless;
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
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D3_ZapfpoolTests).Assembly);

        // In the session, as in the program: the mask shows the placeholder of an article without image.
        [Fact]
        public Task TapPool_NewWithName_IsSaved() => Sitzung.Dispatch(async () =>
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
            return true;
        }, System.Threading.CancellationToken.None);
    }
}
