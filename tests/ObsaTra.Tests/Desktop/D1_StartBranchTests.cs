using Avalonia;
using Avalonia.Headless;
using ObsaTra.Desktop;
using Avalonia.VisualTree;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Desktop.Views;
using ObsaTra.Model;

[assembly: AvaloniaTestApplication(typeof(ObsaTra.Tests.Desktop.D1_TestApp))]

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The desktop's own application (App.axaml: theme, resources, view locator) on the headless
    /// platform, for the tests that show the real windows.
    /// </summary>
    public static class D1_TestApp
    {
        public static AppBuilder BuildAvaloniaApp() =>
            AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    /// <summary>
    /// The start of the program with its start options, as App.Starten joins it: the main window
    /// opens the module file given with --datei; a missing or broken file leaves the program on
    /// its welcome page with a message; an unknown option is passed over.
    /// </summary>
    public class D1_StartBranchTests
    {
        /// <summary>
        /// Builds the main window as the start does, applies the options and opens the window;
        /// returns once the opening has settled.
        /// </summary>
        private static Task<HauptfensterViewModel> Starten(params string[] args)
        {
            HeadlessUnitTestSession sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D1_StartBranchTests).Assembly);
            return sitzung.Dispatch(async () =>
            {
                Dialog.FesteAntwort = DialogErgebnis.Ok;
                StartArgumente.VorDemStart(args);
                HauptfensterViewModel vm = new HauptfensterViewModel();
                Hauptfenster fenster = new Hauptfenster { DataContext = vm };
                StartArgumente.Anwenden(args, fenster, vm, null);
                fenster.Show();
                for (int i = 0; i < 200 && (vm.Laedt || !vm.DatenGeladen && vm.Meldung == null); i++)
                    await Task.Delay(50);
                fenster.Close();
                Dialog.FesteAntwort = null;
                return vm;
            }, System.Threading.CancellationToken.None);
        }

        [Fact]
        public async Task Start_WithAModuleFile_OpensItAndShowsTheMenuTree()
        {
            string datei = TestModuleFile.Create("d1start");

            HauptfensterViewModel vm = await Starten("--testlauf", "--datei", datei);

            Assert.True(vm.DatenGeladen);
            Assert.Equal(4, vm.Baum.Count);
            Assert.False(vm.BegruessungSichtbar);
        }

        [Fact]
        public async Task Start_WithAMissingOrBrokenModuleFile_StaysOnTheWelcomePage()
        {
            string fehlt = Path.Combine(TestModuleFile.Folder, "fehlt.66.taltanor");
            string kaputt = Path.Combine(TestModuleFile.Folder, "kaputt.66.taltanor");
            File.WriteAllText(kaputt, "kein Archiv");

            foreach (string datei in new[] { fehlt, kaputt })
            {
                HauptfensterViewModel vm = await Starten("--testlauf", "--datei", datei);
                Assert.False(vm.DatenGeladen);
                Assert.True(vm.BegruessungSichtbar);
                Assert.Contains(datei, vm.Meldung ?? Dialog.LetzterText);
            }
        }

        [Fact]
        public async Task Tree_EachNodeWithAMask_OpensItsView()
        {
            string datei = TestModuleFile.Create("d1baummasken");
            HeadlessUnitTestSession sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D1_StartBranchTests).Assembly);

            List<string> ohneAnsicht = await sitzung.Dispatch(async () =>
            {
                Dialog.FesteAntwort = DialogErgebnis.Ok;
                HauptfensterViewModel vm = new HauptfensterViewModel();
                Hauptfenster fenster = new Hauptfenster { DataContext = vm };
                StartArgumente.Anwenden(new[] { "--testlauf", "--datei", datei }, fenster, vm, null);
                fenster.Show();
                for (int i = 0; i < 200 && (vm.Laedt || !vm.DatenGeladen); i++)
                    await Task.Delay(50);
                List<string> fehlt = new List<string>();
                foreach (MenueKnoten knoten in vm.Baum.SelectMany(Alle).Where(k => MaskenFabrik.IstUebertragen(k.FormConnectorEnum)).ToList())
                {
                    MaskeViewModel vorher = vm.Maske;
                    vm.AusgewaehlterKnoten = knoten;
                    bool offen = false;
                    for (int i = 0; i < 100 && !offen; i++)
                    {
                        await Task.Delay(20);
                        string ansicht = vm.Maske?.GetType().Name.Replace("ViewModel", "View");
                        offen = vm.Maske != vorher && fenster.GetVisualDescendants().Any(v => v.GetType().Name == ansicht);
                    }
                    if (!offen)
                        fehlt.Add(knoten.FormConnectorEnum.ToString());
                }
                fenster.Close();
                Dialog.FesteAntwort = null;
                return fehlt;
            }, System.Threading.CancellationToken.None);

            Assert.Empty(ohneAnsicht);
        }

        private static IEnumerable<MenueKnoten> Alle(MenueKnoten knoten) =>
            new[] { knoten }.Concat(knoten.TreeChilds.SelectMany(Alle));

        [Fact]
        public async Task Login_InATestRun_TheServerIsBarred_AndTheOfflineRuleOfTheFirstDaysDecides()
        {
            ObsaTraConfig.Instance.SetConfigValue(ObsaTraConfigEnum.TALTANOR_USER_LOGIN, "");
            HeadlessUnitTestSession sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D1_StartBranchTests).Assembly);

            // As the start does: the start options set the login steps, then the login window runs
            // them; the sign-in fails (barred), the alternative chosen is Offline, the rule decides.
            ObsaTra.Model.PWA.PwaConnection verbindung = await sitzung.Dispatch(async () =>
            {
                Assert.True(StartArgumente.VorDemStart(new[] { "--testlauf", "--anmeldung", "benutzer ci@example.org;passwort geheim;wahl 0;antwort Ok;anmelden" }));
                ObsaTra.Model.PWA.PwaConnection ergebnis = await ObsaTra.Desktop.Masken.Auswahl.FrmLogin.CheckUserLoginAsync(_ => { });
                Dialog.FesteAntwort = null;
                return ergebnis;
            }, System.Threading.CancellationToken.None);

            Assert.True(ObsaTra.Desktop.Masken.Auswahl.FrmLogin.ServerGesperrt);
            Assert.Null(Dialog.FesteAuswahl);
            Assert.NotNull(verbindung);
            // An offline login stores nothing: the next start asks again.
            Assert.True(StartArgumente.VorDemStart(new[] { "--testlauf" }));
        }

        [Fact]
        public async Task Start_AnUnknownOption_IsPassedOver()
        {
            string datei = TestModuleFile.Create("d1unbekannt");

            HauptfensterViewModel vm = await Starten("--testlauf", "--gibtsnicht", "x", "--datei", datei);

            Assert.True(vm.DatenGeladen);
        }
    }
}
