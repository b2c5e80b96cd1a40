using Avalonia.Headless;
using ObsaTra.DataManager;
using ObsaTra.Desktop;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Desktop.Masken.Stammdaten.ProductKey;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Desktop.Views;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// Product keys built in the key editor as the start script drives it, the article lists by
    /// type, the group of an article and the beverage group of a code-cap key.
    /// </summary>
    public class R2_TastenArtikelTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(R2_TastenArtikelTests).Assembly);

        private static Task<bool> Headless(Func<Task> ablauf) =>
            Sitzung.Dispatch(async () =>
            {
                Dialog.FesteAntwort = DialogErgebnis.Ja;
                try
                {
                    await ablauf();
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                    FrmSelectArticle.Automatik = null;
                    FrmProductKey.Automatik = null;
                    TaltanorPopupFenster.Automatik = null;
                }
                return true;
            }, System.Threading.CancellationToken.None);

        [Fact]
        public Task KeyEditor_DrivenByTheStartScript_SavesAKeyWithItsArticleAndAFollowUpArticle() => Headless(async () =>
        {
            string datei = TestModuleFile.Create("r2tasteneditor");
            DataLoader loader = D3_Masken.Laden(datei);
            D3_MaskenFensterTests.Artikel(loader, 4801, "Pils", DrinkArticleTypeEnum.KNOWN);
            D3_MaskenFensterTests.Artikel(loader, 4802, "Saft", DrinkArticleTypeEnum.NOT_ASSIGNED);
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);

            // The key list's new key opens the editor; its article chooser takes Saft, the chooser of
            // the follow-up button Pils.
            string[] args =
            {
                "--testlauf", "--datei", datei,
                "--schritt", @"gehe FormConnectorEnum_BASIC_DATA\FormConnectorEnum_PRODUCT_KEY_LIST",
                "--schritt", "artikelwahl reiter 0;filter;unbenutzt aus;zeile 1;waehlen|reiter 0;filter;unbenutzt aus;zeile 0;waehlen",
                "--schritt", "tasteneditor typ MODULE;knopf FolgekreditNeuCommand;speichern;exit",
                "--schritt", "rufe TestNeueTaste:0",
            };
            HauptfensterViewModel vm = new HauptfensterViewModel();
            Hauptfenster fenster = new Hauptfenster { DataContext = vm };
            StartArgumente.Anwenden(args, fenster, vm, null);
            fenster.Show();
            // The file opens in the background: a read of the model before it is open would build the
            // article list from the unopened file, and the article chooser would stay empty.
            for (int i = 0; i < 200 && (vm.Laedt || !vm.DatenGeladen); i++)
                await Task.Delay(50);
            Key taste = null;
            for (int i = 0; i < 300 && taste == null; i++)
            {
                await Task.Delay(50);
                taste = DataLoaderFactory.Instance.GetDataLoader()?.GetKeyCtl().GetReservoir()
                    .GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()).FirstOrDefault(k => k.DrinkArticle?.Name == "Saft");
            }
            fenster.Close();

            Assert.NotNull(taste);
            Assert.Equal(KeyTypeEnum.MODULE, taste.Type);
            Assert.Equal("Pils", Assert.Single(DataLoaderFactory.Instance.GetDataLoader().GetDedicatedArticleCtl().GetDedicatedArticles(taste)).DrinkArticle.Name);
        });

        [Fact]
        public Task ArticleLists_EachShowsOnlyItsTypes() => Headless(() =>
        {
            DataLoader loader = D3_Masken.Laden(TestModuleFile.Create("r2artikellisten"));
            D3_MaskenFensterTests.Artikel(loader, 4801, "Pils", DrinkArticleTypeEnum.KNOWN);
            D3_MaskenFensterTests.Artikel(loader, 4802, "Kakao", DrinkArticleTypeEnum.UNKNOWN);
            D3_MaskenFensterTests.Artikel(loader, 4803, "Saft", DrinkArticleTypeEnum.NOT_ASSIGNED);
            D3_MaskenFensterTests.Artikel(loader, 4804, "Tee", DrinkArticleTypeEnum.IGNORED);
            MenueBaum baum = new MenueBaum(DataLoaderFactory.Instance.GetActiveModuleNr());
            baum.CrtFormConnectorTree(TaltanorUserLevel.DEVELOPMENT);
            string[] Liste(FormConnectorEnum fce) =>
                new ButtonMenue(baum.FindKnoten(fce), ShowTreeNodeState.ALL).AlleKacheln.Select(k => (k.Produkt as DrinkArticle)?.Name).OrderBy(n => n).ToArray();

            Assert.Equal(new[] { "Pils" }, Liste(FormConnectorEnum.ARTICLE_KNOWN));
            Assert.Equal(new[] { "Kakao", "Saft" }, Liste(FormConnectorEnum.ARTICLE_UNKNOWN));
            Assert.Equal(new[] { "Tee" }, Liste(FormConnectorEnum.ARTICLE_IGNORED));
            Assert.Equal(4, Liste(FormConnectorEnum.ARTICLE_ALL).Length);
            return Task.CompletedTask;
        });

        [Fact]
        public Task Article_GroupOfThePlusButton_IsChosenAndStored_ATapPoolArticleKeepsItsBeverageGroup() => Headless(async () =>
        {
            string datei = TestModuleFile.Create("r2artikelgruppe");
            DataLoader loader = D3_Masken.Laden(datei);
            D3_MaskenFensterTests.Artikel(loader, 4801, "Pils", DrinkArticleTypeEnum.NOT_ASSIGNED);
            UcTapPoolViewModel pool = (await UcTapPoolViewModel.NeuPopupAsync())!;
            pool.StartenAlsPopup(pool.PopupKnoten);
            pool.EdtDescription = "Fass";
            Assert.True(pool.SaveData());
            DrinkArticleGroup poolGruppe = loader.GetDrinkArticleCtl().GetReservoir().GetSmartProducts().Single(a => a.Type == DrinkArticleTypeEnum.TAP_POOL).DrinkArticleGroup;
            Assert.Equal(DrinkArticleGroupTypeEnum.POOL, poolGruppe.Type);

            // The tap pool's article (no PLU, a beverage group) shows unchanged in the article mask.
            UcArticleViewModel vm = D3_Masken.Oeffnen<UcArticleViewModel>(FormConnectorEnum.ARTICLE_ALL, p => (p as DrinkArticle)?.Name == "Fass");
            Assert.False(vm.DataChanged());
            vm.EdtShortName2 = "vom Fass";
            Assert.True(await vm.SpeichernAsync());

            vm = D3_Masken.Oeffnen<UcArticleViewModel>(FormConnectorEnum.ARTICLE_ALL, p => (p as DrinkArticle)?.Name == "Pils");
            TaltanorPopupFenster.Automatik = (_, gruppe) =>
            {
                ((UcDrinkArticleGroupViewModel)gruppe).EdtNumber = "8";
                ((UcDrinkArticleGroupViewModel)gruppe).EdtName = "Flasche";
                return gruppe.SpeichernAsync();
            };
            await vm.AddProductGroupAsync();
            Assert.Equal("Flasche", vm.DrpProductGroup.Name);
            Assert.True(await vm.SpeichernAsync());

            loader = D3_Masken.NeuLaden(datei);
            Assert.Equal("Flasche", loader.GetDrinkArticleCtl().GetArticleByPlu(4801).DrinkArticleGroup.Name);
            Assert.Equal(poolGruppe.Id, loader.GetDrinkArticleCtl().GetReservoir().GetSmartProducts().Single(a => a.Type == DrinkArticleTypeEnum.TAP_POOL).DrinkArticleGroup.Id);
        });

        [Fact]
        public Task CodeCapKey_ChosenBeverageGroup_IsStored_TheReopenedKeyIsUnchanged() => Headless(async () =>
        {
            string datei = TestModuleFile.Create("r2codecap");
            DataLoader loader = D3_Masken.Laden(datei);
            D3_MaskenFensterTests.Artikel(loader, 4801, "Cola", DrinkArticleTypeEnum.NOT_ASSIGNED);
            Assert.True(loader.GetDrinkArticleGroupsCtl().Insert(new DrinkArticleGroup { Type = DrinkArticleGroupTypeEnum.POOL, Name = "Bier", Number = 5 }));
            UcCodeCapKeyViewModel vm = D3_Masken.Oeffnen<UcCodeCapKeyViewModel>(FormConnectorEnum.CODE_CAP_KEY);
            FrmSelectArticle.Automatik = f => { f.TestReiter(0); f.TestFilter(""); f.TestUnbenutzt(false); f.TestZeile(0); f.TestAuswaehlen(); return Task.CompletedTask; };
            await vm.NeuCommand.ExecuteAsync(null);
            vm.DrpBeverageGroup = vm.BeverageGroups.Single(g => g.Name == "Bier");
            Assert.True(await vm.SpeichernAsync());

            D3_Masken.NeuLaden(datei);
            vm = D3_Masken.Oeffnen<UcCodeCapKeyViewModel>(FormConnectorEnum.CODE_CAP_KEY);
            Assert.Equal("Cola", vm.EdtKeyDescription);
            Assert.Equal("Bier", vm.DrpBeverageGroup.Name);
            Assert.False(vm.DataChanged());
        });
    }
}
