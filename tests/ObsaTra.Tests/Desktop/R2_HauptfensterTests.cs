using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.VisualTree;
using ObsaTra.DataManager;
using ObsaTra.Desktop;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.GeraeteUndKassen;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Desktop.Views;
using ObsaTra.Model;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The main window over a module file the test creates, clicked with the mouse: the device
    /// buttons, the mask footer, the colour scheme's areas and the tree's quality filter.
    /// </summary>
    public class R2_HauptfensterTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(R2_HauptfensterTests).Assembly);

        /// <summary>Opens the file in the main window as the start does with --datei.</summary>
        private static async Task<(HauptfensterViewModel, Hauptfenster)> Oeffnen(string datei)
        {
            HauptfensterViewModel vm = new HauptfensterViewModel();
            Hauptfenster fenster = new Hauptfenster { DataContext = vm };
            StartArgumente.Anwenden(new[] { "--testlauf", "--datei", datei }, fenster, vm, null);
            fenster.Show();
            for (int i = 0; i < 200 && (vm.Laedt || !vm.DatenGeladen); i++)
                await Task.Delay(50);
            return (vm, fenster);
        }

        private static Button Knopf(Window fenster, string name)
        {
            // A layout pass first, so buttons of items that were just added have their containers.
            fenster.UpdateLayout();
            return fenster.GetVisualDescendants().OfType<Button>().Single(b => b.Name == name || ToolTip.GetTip(b) as string == name);
        }

        /// <summary>A left click of the mouse in the middle of the button.</summary>
        private static async Task Klicken(Window fenster, Button knopf)
        {
            fenster.UpdateLayout();
            Point mitte = knopf.TranslatePoint(new Point(knopf.Bounds.Width / 2, knopf.Bounds.Height / 2), fenster)!.Value;
            fenster.MouseDown(mitte, MouseButton.Left);
            fenster.MouseUp(mitte, MouseButton.Left);
            await Task.Delay(100);
        }

        [Fact]
        public async Task DeviceButtons_AreBoundToTheDeviceCommands_AndRebootAsksFirst()
        {
            string datei = TestModuleFile.Create("r2geraet");

            string frage = await Sitzung.Dispatch(async () =>
            {
                (HauptfensterViewModel vm, Hauptfenster fenster) = await Oeffnen(datei);
                Assert.Same(vm.GeraetRebootCommand, Knopf(fenster, "btnReboot").Command);
                Assert.Same(vm.GeraetRestartCommand, Knopf(fenster, "btnRestart").Command);
                Assert.Same(vm.VncCommand, Knopf(fenster, "btnVnc").Command);
                Assert.Same(vm.AnlageAuswaehlenCommand, Knopf(fenster, "btnAnlage").Command);
                Assert.True(Knopf(fenster, "btnRestart").IsEffectivelyVisible);

                Dialog.FesteAntwort = DialogErgebnis.Nein;
                await Klicken(fenster, Knopf(fenster, "btnReboot"));
                Dialog.FesteAntwort = null;
                fenster.Close();
                return Dialog.LetzterText;
            }, System.Threading.CancellationToken.None);

            Assert.Equal(Ausgabetexte.RestartObsatra.Replace("{0}", ObsaTra.DataManager.DataLoaderFactory.Instance.IpAddress), frage);
        }

        [Fact]
        public async Task MaskFooter_OnDevices_NewSaveCancelAndDelete_AreClickedWithTheMouse()
        {
            string datei = TestModuleFile.Create("r2fuss");

            List<string> geraete = await Sitzung.Dispatch(async () =>
            {
                (HauptfensterViewModel vm, Hauptfenster fenster) = await Oeffnen(datei);
                vm.SelectBaumpfad("FormConnectorEnum_DEVICES_AND_CASHES\\FormConnectorEnum_DEVICES");
                for (int i = 0; i < 100 && vm.Maske is not UcDeviceViewModel; i++)
                    await Task.Delay(20);
                UcDeviceViewModel maske = Assert.IsType<UcDeviceViewModel>(vm.Maske);
                Dialog.FesteAntwort = DialogErgebnis.Ja;
                foreach (string name in new[] { "Theke", "Keller" })
                {
                    await Klicken(fenster, Knopf(fenster, "btnNew"));
                    maske.EdtDescription = name;
                    await Klicken(fenster, Knopf(fenster, "btnSave"));
                }
                // Keller is shown: a change is cancelled, then Keller is deleted.
                maske.EdtDescription = "verworfen";
                await Klicken(fenster, Knopf(fenster, "btnCancel"));
                Assert.Equal("Keller", maske.EdtDescription);
                await Klicken(fenster, Knopf(fenster, "btnDelete"));
                Dialog.FesteAntwort = null;
                fenster.Close();
                return DataLoaderFactory.Instance.GetDataLoader().GetDeviceCtl().GetReservoir()
                    .GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()).Select(p => p.Description).ToList();
            }, System.Threading.CancellationToken.None);

            Assert.Equal(new[] { "Theke" }, geraete);
        }

        [Fact]
        public async Task ColourScheme_TheTreeAndTheRibbon_TakeTheColoursOfTheirAreas()
        {
            string datei = TestModuleFile.Create("r2schema");

            List<Color?> farben = await Sitzung.Dispatch(async () =>
            {
                (HauptfensterViewModel vm, Hauptfenster fenster) = await Oeffnen(datei);
                Farbschema probe = Farbschemata.Vorlage(Farbschemata.StandardName).Kopie("Probe");
                (probe[SchemaBereich.Baum].Hintergrund, probe[SchemaBereich.Baum].Text) = ("#1F3A5F", "#FFD700");
                (probe[SchemaBereich.Ribbon].Hintergrund, probe[SchemaBereich.Ribbon].Text) = ("#7A1F1F", "#FFFFFF");
                Farbschemata.Anwenden(probe);
                await Task.Delay(100);
                TreeView baumAnsicht = fenster.GetVisualDescendants().OfType<TreeView>().Single(t => t.Name == "trvConfig");
                TextBlock zeile = baumAnsicht.GetVisualDescendants().OfType<TextBlock>().First(t => t.Text == vm.Baum[0].Text);
                Button reboot = Knopf(fenster, "btnReboot");
                Grid leiste = reboot.GetVisualAncestors().OfType<Grid>().First(g => g.Classes.Contains("ribbon"));
                List<Color?> gesehen = new[] { baumAnsicht.Background, zeile.Foreground, leiste.Background, reboot.GetVisualDescendants().OfType<TextBlock>().First().Foreground }
                    .Select(b => (b as ISolidColorBrush)?.Color).ToList();
                Farbschemata.Anwenden(Farbschemata.Vorlage(Farbschemata.StandardName));
                fenster.Close();
                return gesehen;
            }, System.Threading.CancellationToken.None);

            Assert.Equal(new Color?[] { Color.Parse("#1F3A5F"), Color.Parse("#FFD700"), Color.Parse("#7A1F1F"), Colors.White }, farben);
        }

        [Fact]
        public async Task QualityFilter_AKeyWithoutArticle_OffersTheErrorFilter_ThatShowsTheFlaggedNodesUnderTheirFolders()
        {
            string datei = TestModuleFile.Create("r2qualitaet");
            DataLoader loader = TestModuleFile.Open(datei);
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            ObsaTra.Model.Data.Key taste = loader.GetKeyCtl().CreateNewKey(1, loader.GetCanNodeCtl().GetMainModule(modul), KeyTypeEnum.MODULE);
            taste.Description = "ohne Artikel";
            // The key points at an article that the file does not hold.
            taste.SetDrinkArticle(new ObsaTra.Model.Data.DrinkArticle { Id = 999999 });
            Assert.True(loader.GetKeyCtl().Insert(taste));
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);

            (List<ShowTreeNodeState> angeboten, List<string> gefiltert, bool tasteFehler) = await Sitzung.Dispatch(async () =>
            {
                (HauptfensterViewModel vm, Hauptfenster fenster) = await Oeffnen(datei);
                List<ShowTreeNodeState> zustaende = vm.QualitaetsEintraege.Select(q => q.Zustand).ToList();
                await Klicken(fenster, Knopf(fenster, ShowTreeNodeState.ERROR.EnumTranslate()));
                IEnumerable<string> Pfade(MenueKnoten k, string vorne) =>
                    new[] { vorne + k.FormConnectorEnum }.Concat(k.SichtbareKinder.SelectMany(c => Pfade(c, vorne + k.FormConnectorEnum + "/")));
                List<string> pfade = vm.Baum.SelectMany(k => Pfade(k, "")).ToList();
                bool fehler = vm.Baum.Single(k => k.FormConnectorEnum == FormConnectorEnum.BASIC_DATA).SichtbareKinder
                    .Single(k => k.FormConnectorEnum == FormConnectorEnum.PRODUCT_KEY_LIST).HasError();
                fenster.Close();
                return (zustaende, pfade, fehler);
            }, System.Threading.CancellationToken.None);

            Assert.Contains(ShowTreeNodeState.ERROR, angeboten);
            Assert.True(tasteFehler);
            // The key's finding shows below its folder.
            Assert.Contains("BASIC_DATA/PRODUCT_KEY_LIST", gefiltert);
            Assert.DoesNotContain(gefiltert, p => p.EndsWith("DEVICES"));
        }
    }
}
