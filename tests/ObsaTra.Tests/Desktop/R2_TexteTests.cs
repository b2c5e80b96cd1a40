using System.Text.Json;
using Avalonia.Headless;
using ObsaTra.DataManager;
using ObsaTra.Desktop;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Desktop.Views;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The licences file of menu ?, and Module › Import naming the new module after its source module
    /// and bringing its key with the article.
    /// </summary>
    public class R2_TexteTests
    {
        [Fact]
        public void Licences_TheFileShipsInTheProgramFolder_AndNamesEachPackageTheProgramRuns()
        {
            string ordner = Util.GetTaltanorPgmFolder();
            string text = File.ReadAllText(Path.Combine(ordner, "Drittanbieter-Lizenzen.txt"));
            using JsonDocument deps = JsonDocument.Parse(File.ReadAllText(Path.Combine(ordner, "ObsaTra.Desktop.deps.json")));

            foreach (JsonProperty paket in deps.RootElement.GetProperty("libraries").EnumerateObject()
                         .Where(p => p.Value.GetProperty("type").GetString() == "package"))
                Assert.Contains(paket.Name.Replace('/', ' ') + "\n    Lizenz:", text);
            Assert.Contains("Liberation Sans", text);
            Assert.Contains("SIL Open Font License 1.1", text);
        }

        [Fact]
        public async Task ModuleImport_NamesTheNewModuleAfterItsSourceModule_AndBringsItsKeyWithItsArticle()
        {
            string quelle = TestModuleFile.Create("r2quelle");
            string ziel = TestModuleFile.Create("r2ziel");
            // The source is saved in the session that made its article (new DrinkArticle, as the
            // article and RCD imports make it) and its key, before it is opened again.
            DataLoader loader = D3_Masken.Laden(quelle);
            Key taste = loader.GetKeyCtl().CreateNewKey(1, loader.GetCanNodeCtl().GetMainModule(DataLoaderFactory.Instance.GetActiveModuleNr()), KeyTypeEnum.MODULE);
            taste.SetDrinkArticle(D3_MaskenFensterTests.Artikel(loader, 4801, "Pils", DrinkArticleTypeEnum.KNOWN));
            Assert.True(loader.GetKeyCtl().Insert(taste));
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            HeadlessUnitTestSession sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(R2_TexteTests).Assembly);

            List<string> module = await sitzung.Dispatch(async () =>
            {
                Dialog.FesteAntwort = DialogErgebnis.Ok;
                HauptfensterViewModel vm = new HauptfensterViewModel();
                Hauptfenster fenster = new Hauptfenster { DataContext = vm };
                StartArgumente.Anwenden(new[] { "--testlauf", "--datei", ziel }, fenster, vm, null);
                fenster.Show();
                for (int i = 0; i < 200 && (vm.Laedt || !vm.DatenGeladen); i++)
                    await Task.Delay(50);
                // As the user picks them: the file, its module 1, Ok to the copy, number 2.
                ArtikelBilder.FesteTaltanorDatei = quelle;
                HauptfensterViewModel.FesteModulDatei = "ConfigModule.1.sqlite";
                Dialog.FesteEingabe = "2";
                await vm.ModulImportieren();
                fenster.Close();
                Dialog.FesteAntwort = null;
                Dialog.FesteEingabe = null;
                Key kopie = Assert.Single(DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl().GetReservoir().GetSmartProducts(2));
                Assert.Equal((KeyTypeEnum.MODULE, "Pils"), (kopie.Type, kopie.DrinkArticle?.Name));
                return DataLoaderFactory.Instance.GetModuls().Select(m => m.Description).ToList();
            }, System.Threading.CancellationToken.None);

            Assert.Equal(new[] { "Modul 1", "Copy of Modul 1" }, module);
        }
    }
}
