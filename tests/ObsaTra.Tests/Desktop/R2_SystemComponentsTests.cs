using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.VisualTree;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Desktop.Masken.SystemComponents;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// System-component masks on records made through the masks they need first: a stop valve with
    /// its counter and tap pool, the drop-downs that show their entries, and the number check of the
    /// auto-cleaning programs.
    /// </summary>
    public class R2_SystemComponentsTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(R2_SystemComponentsTests).Assembly);


        /// <summary>
        /// A valve board and a counter board (CAN node mask), a counter (counter mask), a tap pool
        /// (tap pool mask) and an empty indicator (its mask), as a stop valve takes them.
        /// </summary>
        private static async Task TeileAsync()
        {
            await D4_SystemComponentJobsTests.KnotenAsync(CircuitBoardTypeEnum.VENTILBOARD, CircuitBoardTypeEnum.ZÄHLER_SENSOREN);
            Assert.NotNull(await D4_SystemComponentJobsTests.NeuAsync<UcFlowCounterViewModel>(FormConnectorEnum.FLOW_COUNTER, m => m.EdtName = "Zaehler"));
            Assert.NotNull(await D4_SystemComponentJobsTests.NeuAsync<UcTapPoolViewModel>(FormConnectorEnum.TAPPOOL, m => m.EdtDescription = "Fass"));
            Assert.NotNull(await D4_SystemComponentJobsTests.NeuAsync<UcEmptyIndicatorViewModel>(FormConnectorEnum.EMPTY_INDICATOR, m => m.EdtName = "Leer"));
        }

        // In the session, as in the program: the tap pool mask shows the placeholder of an article without image.
        [Fact]
        public Task StopValve_WithTheCounterTapPoolAndEmptyIndicatorChosen_IsSavedWithThem() => Sitzung.Dispatch(async () =>
        {
            string datei = TestModuleFile.Create("r2zapfhahn");
            TestModuleFile.Open(datei);
            await TeileAsync();

            // The counter, tap pool and empty indicator are chosen in the valve mask's drop-downs.
            Assert.NotNull(await D4_SystemComponentJobsTests.NeuAsync<UcValvesViewModel>(FormConnectorEnum.VALVES_AND_TAPS, m =>
            {
                m.DrpVentiltyp = m.ValveTypeItems.First(x => x.Id == (int)ValveTypeEnum.STOP);
                m.DrpValveCanNode = m.CanNodes.First();
                m.EdtName = "Zapfhahn";
                m.DrpFlowCounter = m.FlowCounterItems.Single(x => x.Tag is FlowCounter);
                m.DrpTapPool = m.TapPoolItems.Single(x => x.Tag is TapPool);
                m.DrpEmptyIndicatorCanNode = m.EmptyIndicatorItems.Single(x => x.Tag is EmptyIndicator);
            }));

            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            DataLoader loader = TestModuleFile.Open(datei);
            Valve ventil = Assert.Single(loader.GetValveCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()));
            TapLayout layout = loader.GetTapLayoutCtl().GetTapLayout(ventil);
            Assert.Equal(("Zaehler", "Fass", "Leer"), (layout.FlowCounter?.Name, layout.TapPool?.DrinkArticle?.Name, layout.EmptyIndicator?.Name));
            return true;
        }, System.Threading.CancellationToken.None);

        [Fact]
        public Task DropDowns_OfBoardsAndCounters_ShowTheEntry() => Sitzung.Dispatch(async () =>
        {
            TestModuleFile.Open(TestModuleFile.Create("r2auswahl"));
            await TeileAsync();
            UcValvesViewModel ventil = D4_SystemComponentJobsTests.Maske<UcValvesViewModel>(FormConnectorEnum.VALVES_AND_TAPS, out _);
            await ventil.NeuCommand.ExecuteAsync(null);
            ventil.DrpValveCanNode = ventil.CanNodes.First();
            // The line mask's counter list holds texts beside the counters.
            UcBeverageLinesViewModel leitung = D4_SystemComponentJobsTests.Maske<UcBeverageLinesViewModel>(FormConnectorEnum.BEVERAGE_LINES, out _);
            await leitung.NeuCommand.ExecuteAsync(null);
            leitung.RdbtnTap = true;
            leitung.CmbxFlowCounter = leitung.FlowCounterItems.OfType<FlowCounter>().Single();

            var faelle = new (MaskeView View, string Name, string Eintrag)[]
            {
                (new UcValvesView { DataContext = ventil }, "drpValveCanNode", ventil.DrpValveCanNode.DisplayMember),
                (new UcBeverageLinesView { DataContext = leitung }, "cmbxFlowCounter", ((FlowCounter)leitung.CmbxFlowCounter).DisplayMember),
            };
            foreach (var (view, name, eintrag) in faelle)
            {
                Window fenster = new Window { Content = view };
                fenster.Show();
                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => { }, Avalonia.Threading.DispatcherPriority.Background);
                List<string> texte = view.FindControl<ComboBox>(name)!.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
                Assert.Contains(eintrag, texte);
                Assert.DoesNotContain(texte, t => t != null && t.StartsWith("ObsaTra."));
                fenster.Close();
            }
            return true;
        }, System.Threading.CancellationToken.None);

        [Fact]
        public async Task AutoCleaningProgram_UnderANumberInUse_IsRefusedWithItsMessage_AnotherNumberSaves()
        {
            string datei = TestModuleFile.Create("r2reinigung");
            TestModuleFile.Open(datei);
            Assert.NotNull(await D4_SystemComponentJobsTests.NeuAsync<UcAutoCleaningProgramViewModel>(FormConnectorEnum.AUTOCLEANING_PROGRAM, m => m.EdtName = "Eins"));

            UcAutoCleaningProgramViewModel maske = D4_SystemComponentJobsTests.Maske<UcAutoCleaningProgramViewModel>(FormConnectorEnum.AUTOCLEANING_PROGRAM, out _);
            string kopf = null;
            maske.KopfInfo += (meldungen, _) => kopf = meldungen?.GetMessageStringAllType();
            await maske.NeuCommand.ExecuteAsync(null);
            maske.EdtName = "Zwei";
            maske.EdtId = "1";
            Assert.False(await maske.SpeichernAsync());
            Assert.Contains(Ausgabetexte.ProgramNumber + " 1 " + Ausgabetexte.IsAlreadyUsed, kopf);

            maske.EdtId = "2";
            Assert.True(await maske.SpeichernAsync());
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            DataLoader loader = TestModuleFile.Open(datei);
            Assert.Equal(new[] { (1, "Eins"), (2, "Zwei") },
                loader.GetAutoCleaningProgramCtl().GetReservoir().GetSmartProducts().Select(p => (p.Id, p.Name)).OrderBy(p => p.Item1));
        }
    }
}
