using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Stammdaten.Tasten;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Tools;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The key editor (Tasten) writes a value that is ticked onto every key it was opened with.
    /// </summary>
    public class D3_TastenTests
    {
        [Fact]
        public async Task EditKeys_TickedRestriction_IsSavedOnEveryKey()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d3tasten"));
            short modul = DataLoaderFactory.Instance.GetActModule().ModuleNr;
            CanNode hauptmodul = loader.GetCanNodeCtl().GetMainModule(modul);
            DrinkArticle pils = new DrinkArticle { Plu = 4801, Name = "Pils", ShortName1 = "Pils" };
            pils.SetType(DrinkArticleTypeEnum.KNOWN);
            Assert.True(loader.GetDrinkArticleCtl().Insert(pils));
            foreach (int platz in new[] { 1, 2 })
            {
                Key taste = loader.GetKeyCtl().CreateNewKey(platz, hauptmodul, KeyTypeEnum.MODULE);
                taste.Description = "Buchung " + platz;
                taste.SetDrinkArticle(pils);
                Assert.True(loader.GetKeyCtl().Insert(taste));
            }
            List<Key> tasten = loader.GetKeyCtl().GetReservoir().GetSmartProducts(modul).Where(k => k.Type == KeyTypeEnum.MODULE).ToList();
            Assert.Equal(2, tasten.Count);

            FrmEditKeysViewModel vm = new FrmEditKeysViewModel(tasten, new KeyFilter());
            vm.Restrictions.Checked = true;
            vm.Restrictions.Waehle((int)TastenfreigabeEnum.DEBITLOCK);
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            try
            {
                Assert.True(await vm.SaveDataAsync());
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }

            Assert.All(tasten, k => Assert.Equal(TastenfreigabeEnum.DEBITLOCK, loader.GetKeyCtl().GetReservoir().GetSmartProduct(k.DBKey, true).Restrictions));
        }
    }
}
