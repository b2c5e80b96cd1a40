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
        /// The mask of the node, started on the first tile of its menu as the main window starts it;
        /// a tile chosen later (such as that of a new entry) restarts it.
        /// </summary>
        private static T Maske<T>(FormConnectorEnum fce) where T : MaskeViewModel
        {
            MenueBaum baum = new MenueBaum(DataLoaderFactory.Instance.GetActiveModuleNr());
            baum.CrtFormConnectorTree(TaltanorUserLevel.DEVELOPMENT);
            ButtonMenue menue = new ButtonMenue(baum.FindKnoten(fce), ShowTreeNodeState.ALL);
            menue.AuswaehlenAsync(menue.Sichtbare.FirstOrDefault() ?? menue.AlleKacheln.First(), true).Wait();
            T maske = (T)MaskenFabrik.Erzeuge(fce);
            maske.Starten(menue.AktiveKachel.Knoten);
            menue.AuswahlGeaendert += kachel => maske.Starten(kachel.Knoten);
            return maske;
        }

        /// <summary>A new entry in the mask of the node, filled by the caller; true where it was saved.</summary>
        private static async Task<bool> NeuAsync<T>(FormConnectorEnum fce, Action<T> fuellen) where T : MaskeViewModel
        {
            T maske = Maske<T>(fce);
            await maske.NeuCommand.ExecuteAsync(null);
            fuellen(maske);
            return await maske.SpeichernAsync();
        }

        /// <summary>
        /// A valve board and a counter board (CAN node mask), a counter (counter mask), a tap pool
        /// (tap pool mask) and an empty indicator (its mask), as a stop valve takes them.
        /// </summary>
        private static async Task TeileAsync()
        {
            foreach (CircuitBoardTypeEnum typ in new[] { CircuitBoardTypeEnum.VENTILBOARD, CircuitBoardTypeEnum.ZÄHLER_SENSOREN })
            {
                Assert.True(await NeuAsync<UcCanNodeViewModel>(FormConnectorEnum.CAN_NODE_NO_DISPLAY, m =>
                {
                    m.DrpCircuitBoardType = m.CircuitBoardTypeItems.First(x => x.Id == (int)typ);
                    m.DrpCircuitBoard = m.CircuitBoardItems.First();
                    m.DrpAddress = m.AddressItems.First();
                }));
            }
            Assert.True(await NeuAsync<UcFlowCounterViewModel>(FormConnectorEnum.FLOW_COUNTER, m => m.EdtName = "Zaehler"));
            Assert.True(await NeuAsync<UcTapPoolViewModel>(FormConnectorEnum.TAPPOOL, m => m.EdtDescription = "Fass"));
            Assert.True(await NeuAsync<UcEmptyIndicatorViewModel>(FormConnectorEnum.EMPTY_INDICATOR, m => m.EdtName = "Leer"));
        }

        [Fact]
        public async Task StopValve_WithTheCounterTapPoolAndEmptyIndicatorChosen_IsSavedWithThem()
        {
            string datei = TestModuleFile.Create("r2zapfhahn");
            TestModuleFile.Open(datei);
            await TeileAsync();

            // The counter, tap pool and empty indicator are chosen in the valve mask's drop-downs.
            Assert.True(await NeuAsync<UcValvesViewModel>(FormConnectorEnum.VALVES_AND_TAPS, m =>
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
        }

        [Fact]
        public Task DropDowns_OfBoardsAndCounters_ShowTheEntry() => Sitzung.Dispatch(async () =>
        {
            TestModuleFile.Open(TestModuleFile.Create("r2auswahl"));
            await TeileAsync();
            UcValvesViewModel ventil = Maske<UcValvesViewModel>(FormConnectorEnum.VALVES_AND_TAPS);
            await ventil.NeuCommand.ExecuteAsync(null);
            ventil.DrpValveCanNode = ventil.CanNodes.First();
            // The line mask's counter list holds texts beside the counters.
            UcBeverageLinesViewModel leitung = Maske<UcBeverageLinesViewModel>(FormConnectorEnum.BEVERAGE_LINES);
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
            Assert.True(await NeuAsync<UcAutoCleaningProgramViewModel>(FormConnectorEnum.AUTOCLEANING_PROGRAM, m => m.EdtName = "Eins"));

            UcAutoCleaningProgramViewModel maske = Maske<UcAutoCleaningProgramViewModel>(FormConnectorEnum.AUTOCLEANING_PROGRAM);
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
