using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop;
using ObsaTra.Desktop.Export;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The start part of the desktop: the menu tree and the ribbon over a module file the test
    /// creates, the shortcuts, the window positions, the topology drawing and the start's login
    /// branch.
    /// </summary>
    public class D1_StartTests
    {
        private static MenueKnoten Baum(string name)
        {
            Assert.NotNull(TestModuleFile.Open(TestModuleFile.Create(name)));
            return new MenueBaum(DataLoaderFactory.Instance.GetActiveModuleNr())
                .CrtFormConnectorTree(ObsaTraConfig.Instance.GetLoginLevel());
        }

        private static IEnumerable<MenueKnoten> Alle(MenueKnoten knoten) =>
            knoten.TreeChilds.Concat(knoten.TreeChilds.SelectMany(Alle));

        [Fact]
        public void MenuTree_OfAModuleFile_HasTheFourCategoryRoots_AndEachFormOnce()
        {
            MenueKnoten wurzel = Baum("d1baum");

            Assert.Equal(FormConnectorEnum.ROOT, wurzel.FormConnectorEnum);
            Assert.Equal(
                new[] { FormConnectorEnum.MODULE_SETTINGS, FormConnectorEnum.DEVICES_AND_CASHES, FormConnectorEnum.SYSTEM_COMPONENTS, FormConnectorEnum.BASIC_DATA },
                wurzel.TreeChilds.Select(k => k.FormConnectorEnum));
            // The ribbon and the start options find a node by its form: each form stands once.
            List<FormConnectorEnum> formen = Alle(wurzel).Select(k => k.FormConnectorEnum).ToList();
            Assert.Equal(formen.Count, formen.Distinct().Count());
            Assert.Contains(FormConnectorEnum.FLOW_COUNTER, formen);
            Assert.Contains(FormConnectorEnum.USER, formen);
        }

        [Fact]
        public void Ribbon_PinnedTiles_AreGroupedByCategory_AndADropIntoTheFreeAreaIsKept()
        {
            RibbonListe.SetEntries(new List<string>(), null);
            List<FormConnectorEnum> geoeffnet = new List<FormConnectorEnum>();
            RibbonViewModel ribbon = new RibbonViewModel(geoeffnet.Add);
            ribbon.Umschalten(FormConnectorEnum.FLOW_COUNTER);
            ribbon.Umschalten(FormConnectorEnum.BON_PRINT);
            ribbon.Umschalten(FormConnectorEnum.VALVES_AND_TAPS);

            // Tiles of one category stay together, a separator stands between two categories.
            Assert.Equal(new[] { "FLOW_COUNTER", "VALVES_AND_TAPS", null, "BON_PRINT" }, ribbon.Elemente.Select(e => e.Eintrag));
            Assert.True(ribbon.Elemente[2].IstTrenner);

            ribbon.AktivierenCommand.Execute(ribbon.Elemente[0]);
            Assert.Equal(new[] { FormConnectorEnum.FLOW_COUNTER }, geoeffnet);
            // After a drag the release is no click.
            ribbon.KlickUnterdruecken = true;
            ribbon.AktivierenCommand.Execute(ribbon.Elemente[0]);
            Assert.Single(geoeffnet);

            ribbon.CreateFreeAreaCommand.Execute(null);
            ribbon.Ablegen(ribbon.Elemente.First(e => e.Eintrag == "BON_PRINT"), true, null);
            Assert.Equal(new[] { "BON_PRINT" }, ObsaTraConfig.Instance.RibbonFreeEntrys);
            Assert.True(ribbon.Elemente[0].Frei && ribbon.Elemente[1].IstPlatzhalter);

            ribbon.Umschalten(FormConnectorEnum.FLOW_COUNTER);
            Assert.DoesNotContain("FLOW_COUNTER", ObsaTraConfig.Instance.RibbonEntrys);
        }

        [Fact]
        public void Shortcuts_TheFirstListedActionWins_AndAnswersAlsoTakeAlt()
        {
            KeyEventArgs strgN = new KeyEventArgs { Key = Key.N, KeyModifiers = KeyModifiers.Control };
            Assert.Equal(TastenAktion.Neu, Tastenkuerzel.Finde(strgN, TastenAktion.Neu, TastenAktion.TasteSpeichernUndNeu));
            Assert.Equal(TastenAktion.TasteSpeichernUndNeu, Tastenkuerzel.Finde(strgN, TastenAktion.Speichern, TastenAktion.TasteSpeichernUndNeu));

            Assert.True(Tastenkuerzel.Passt(new KeyEventArgs { Key = Key.J, KeyModifiers = KeyModifiers.Alt }, TastenAktion.AntwortJa));
            Assert.False(Tastenkuerzel.Passt(new KeyEventArgs { Key = Key.S, KeyModifiers = KeyModifiers.Control | KeyModifiers.Shift }, TastenAktion.Speichern));
            Assert.Equal("L-öschen", Tastenkuerzel.StrgText("Löschen", TastenAktion.Loeschen));
        }

        [Fact]
        public void WindowPosition_IsStoredInTheSettings_AndRestoredOnTheNextWindow()
        {
            HeadlessUnitTestSession sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D1_StartTests).Assembly);
            sitzung.Dispatch(() =>
            {
                Window fenster = new Window { Width = 640, Height = 420 };
                fenster.Show();
                FensterPosition.Speichern(4711, fenster);
                fenster.Close();

                Window neu = new Window { Width = 300, Height = 200 };
                neu.Show();
                FensterPosition.Laden(4711, neu);
                Assert.Equal(640, neu.Width);
                Assert.Equal(420, neu.Height);
                neu.Close();
            }, System.Threading.CancellationToken.None);
        }

        [Fact]
        public void TopologyDrawing_OfAModuleFile_IsWrittenAsPdf()
        {
            Assert.NotNull(TestModuleFile.Open(TestModuleFile.Create("d1anlage")));
            string pdf = Path.Combine(TestModuleFile.Folder, "d1anlage.pdf");

            Assert.True(new AnlagenZeichnung(pdf, _ => null).Print());

            Assert.True(new FileInfo(pdf).Length > 0);
            Assert.StartsWith("%PDF", File.ReadAllText(pdf).Substring(0, 4));
        }

        [Fact]
        public async Task ListExport_ToAFileEndingInCsv_WritesTheLinesAsTheyAre()
        {
            Directory.CreateDirectory(TestModuleFile.Folder);
            string csv = Path.Combine(TestModuleFile.Folder, "d1liste.csv");
            List<string> zeilen = new List<string> { "Nr;Name", "1;\"Pils;hell\"" };
            ExportDialoge.FesteDatei = csv;
            Dialog.FesteAntwort = DialogErgebnis.Ok;

            await ExportDialoge.ExportCsvOrXlsxAsync(zeilen);
            Dialog.FesteAntwort = null;

            Assert.Equal(zeilen, File.ReadAllLines(csv));
            Assert.Equal(Ausgabetexte.ExportDone.Replace("{0}", csv), Dialog.LetzterText);
        }

        [Fact]
        public void Start_WithoutAStoredLogin_AsksForTheLoginFirst_AlsoInATestRun()
        {
            ObsaTraConfig.Instance.SetConfigValue(ObsaTraConfigEnum.TALTANOR_USER_LOGIN, "");

            Assert.True(StartArgumente.VorDemStart(new[] { "--testlauf", "--datei", "x.taltanor" }));
            Assert.True(StartArgumente.TestLauf);
            Assert.True(StartArgumente.VorDemStart(new[] { "--datei", "x.taltanor" }));
            Assert.False(StartArgumente.TestLauf);
        }
    }
}
