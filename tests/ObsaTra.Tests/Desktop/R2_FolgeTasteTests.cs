using Avalonia.Headless;
using ObsaTra.DataManager;
using ObsaTra.Desktop;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Desktop.Masken.Stammdaten.ProductKey;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// A second new key of a kind, made after a first one was saved (its defaults come from the saved key), in
    /// the key list and the key editor as the start script drives them.
    /// </summary>
    public class R2_FolgeTasteTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(R2_FolgeTasteTests).Assembly);

        [Fact]
        public Task SecondNewKeyOfAKind_StartsInPriceGroup1() => Sitzung.Dispatch(async () =>
        {
            string datei = TestModuleFile.Create("r2folgetaste");
            DataLoader loader = D3_Masken.Laden(datei);
            DrinkArticle artikel = new DrinkArticle { Plu = 4801, Name = "Pils", ShortName1 = "Pils" };
            artikel.SetType(DrinkArticleTypeEnum.NOT_ASSIGNED);
            Assert.True(loader.GetDrinkArticleCtl().Insert(artikel));
            UcProductKeyListViewModel liste = D3_Masken.Oeffnen<UcProductKeyListViewModel>(FormConnectorEnum.PRODUCT_KEY_LIST);
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            try
            {
                // Both keys take the article (the chooser lists used articles too, as other tests leave it).
                for (int i = 0; i < 2; i++)
                {
                    FrmSelectArticle.Automatik = f => { f.TestUnbenutzt(false); f.TestZeile(0); f.TestAuswaehlen(); return Task.CompletedTask; };
                    FrmProductKey.Automatik = f => StartArgumente.TkAusfuehren(f, new[] { "typ MODULE", "speichern", "exit" });
                    await liste.TestNeueTaste(0);
                }
            }
            finally
            {
                Dialog.FesteAntwort = null;
                FrmSelectArticle.Automatik = null;
                FrmProductKey.Automatik = null;
            }

            loader = D3_Masken.NeuLaden(datei);
            Key[] tasten = loader.GetKeyCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()).ToArray();
            Assert.Equal(2, tasten.Length);
            Assert.All(tasten, k => Assert.Equal((KeyTypeEnum.MODULE, "Pils", 1), (k.Type, k.DrinkArticle?.Name, k.PriceGroup)));
            return true;
        }, System.Threading.CancellationToken.None);
    }
}
