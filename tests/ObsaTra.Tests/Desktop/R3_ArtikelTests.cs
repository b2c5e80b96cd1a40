using Avalonia.Headless;
using ObsaTra.DataManager;
using ObsaTra.Desktop;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Desktop.Views;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// An article that no key uses, deleted from its type list, and Module › Import from a file
    /// whose articles were made as the importers make them and saved before it was opened again.
    /// </summary>
    public class R3_ArtikelTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(R3_ArtikelTests).Assembly);

        private static Task<bool> Headless(Func<Task> ablauf) =>
            Sitzung.Dispatch(async () =>
            {
                try
                {
                    await ablauf();
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                    Dialog.FesteEingabe = null;
                }
                return true;
            }, System.Threading.CancellationToken.None);

        [Fact]
        public Task UnusedArticle_DeletedFromItsTypeList_NoKeepsIt() => Headless(async () =>
        {
            string datei = TestModuleFile.Create("r3loeschen");
            DataLoader loader = D3_Masken.Laden(datei);
            D3_MaskenFensterTests.Artikel(loader, 4801, "Saft", DrinkArticleTypeEnum.NOT_ASSIGNED);
            UcArticleViewModel vm = D3_Masken.Oeffnen<UcArticleViewModel>(FormConnectorEnum.ARTICLE_UNKNOWN, p => (p as DrinkArticle)?.Plu == 4801);

            Dialog.FesteAntwort = DialogErgebnis.Nein;
            await vm.LoeschenCommand.ExecuteAsync(null);
            Assert.NotNull(loader.GetDrinkArticleCtl().GetArticleByPlu(4801));
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            await vm.LoeschenCommand.ExecuteAsync(null);
            Assert.Null(D3_Masken.NeuLaden(datei).GetDrinkArticleCtl().GetArticleByPlu(4801));
        });

        [Fact]
        public Task ModuleImport_FromAFileSavedWithItsNewArticles_BringsTheKeyWithItsArticle() => Headless(async () =>
        {
            // The source file is saved in the session that made its article (new DrinkArticle, as
            // the article and RCD imports make it) and its key, before it is opened again.
            string quelle = TestModuleFile.Create("r3quelle");
            string ziel = TestModuleFile.Create("r3ziel");
            DataLoader loader = D3_Masken.Laden(quelle);
            Key taste = loader.GetKeyCtl().CreateNewKey(1, loader.GetCanNodeCtl().GetMainModule(DataLoaderFactory.Instance.GetActiveModuleNr()), KeyTypeEnum.MODULE);
            taste.SetDrinkArticle(D3_MaskenFensterTests.Artikel(loader, 4801, "Pils", DrinkArticleTypeEnum.KNOWN));
            Assert.True(loader.GetKeyCtl().Insert(taste));
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);

            HauptfensterViewModel vm = new HauptfensterViewModel();
            Hauptfenster fenster = new Hauptfenster { DataContext = vm };
            StartArgumente.Anwenden(new[] { "--testlauf", "--datei", ziel }, fenster, vm, null);
            fenster.Show();
            for (int i = 0; i < 200 && (vm.Laedt || !vm.DatenGeladen); i++)
                await Task.Delay(50);
            // As the user picks them: the file, its module 1, Ok to the copy, number 2.
            ArtikelBilder.FesteTaltanorDatei = quelle;
            HauptfensterViewModel.FesteModulDatei = "ConfigModule.1.sqlite";
            Dialog.FesteAntwort = DialogErgebnis.Ok;
            Dialog.FesteEingabe = "2";
            await vm.ModulImportieren();
            fenster.Close();

            Key kopie = Assert.Single(DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl().GetReservoir().GetSmartProducts(2));
            Assert.Equal((KeyTypeEnum.MODULE, "Pils"), (kopie.Type, kopie.DrinkArticle?.Name));
        });
    }
}
