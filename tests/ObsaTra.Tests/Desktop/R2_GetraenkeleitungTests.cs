using Avalonia.Headless;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.SystemComponents;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// A mix line built in the beverage-lines mask as a user builds it: its mix article is named
    /// after the line, not after the layout as it stood before it had its valve.
    /// </summary>
    public class R2_GetraenkeleitungTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(R2_GetraenkeleitungTests).Assembly);


        [Fact]
        public Task MixMainTapLine_WithItsCounterAndValve_SavesAMixArticleNamedAfterTheLine() => Sitzung.Dispatch(async () =>
        {
            TestModuleFile.Open(TestModuleFile.Create("r2mixleitung"));
            await D4_SystemComponentJobsTests.KnotenAsync(CircuitBoardTypeEnum.VENTILBOARD, CircuitBoardTypeEnum.ZÄHLER_SENSOREN);
            Assert.NotNull(await D4_SystemComponentJobsTests.NeuAsync<UcFlowCounterViewModel>(FormConnectorEnum.FLOW_COUNTER, m => m.EdtName = "Zaehler"));

            // The counter is chosen before the valve: the valve popup saves the line's valve only
            // once the line has the counter its type needs.
            UcBeverageLinesViewModel maske = D4_SystemComponentJobsTests.Maske<UcBeverageLinesViewModel>(FormConnectorEnum.BEVERAGE_LINES, out _);
            await maske.NeuCommand.ExecuteAsync(null);
            // The radio group of the view unchecks the type the new line was preset to.
            maske.RdbtnTap = true;
            maske.RdbtnMainIndegient = false;
            maske.CmbxFlowCounter = maske.FlowCounterItems.OfType<FlowCounter>().Single();
            TaltanorPopupFenster.Automatik = async (_, popup) =>
            {
                ((UcValvesViewModel)popup).EdtName = "Cola Sirup";
                Assert.True(await popup.SpeichernAsync());
            };
            try
            {
                await maske.BtnAddValveAsync();
            }
            finally
            {
                TaltanorPopupFenster.Automatik = null;
            }
            Assert.True(await maske.SpeichernAsync());

            TapLayout layout = Assert.Single(DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()));
            Assert.Equal((TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT, "Zaehler", "Cola Sirup"), (layout.Type, layout.FlowCounter?.Name, layout.MixArticle?.Name));
            return true;
        }, System.Threading.CancellationToken.None);
            [Fact]
        public Task TapLine_WithItsEmptyIndicatorChosenBeforeTheValve_KeepsIt() => Sitzung.Dispatch(async () =>
        {
            TestModuleFile.Open(TestModuleFile.Create("r2leitungleer"));
            await D4_SystemComponentJobsTests.KnotenAsync(CircuitBoardTypeEnum.VENTILBOARD, CircuitBoardTypeEnum.ZÄHLER_SENSOREN);
            foreach (string name in new[] { "Leer 1", "Leer 2", "Leer 3" })
                Assert.NotNull(await D4_SystemComponentJobsTests.NeuAsync<UcEmptyIndicatorViewModel>(FormConnectorEnum.EMPTY_INDICATOR, m => m.EdtName = name));

            // The line's empty indicator is chosen before its valve; the valve popup hides that field.
            UcBeverageLinesViewModel maske = D4_SystemComponentJobsTests.Maske<UcBeverageLinesViewModel>(FormConnectorEnum.BEVERAGE_LINES, out _);
            await maske.NeuCommand.ExecuteAsync(null);
            maske.RdbtnTap = true;
            maske.CmbxEmptyIndicator = maske.EmptyIndicatorItems.OfType<EmptyIndicator>().Single(x => x.Name == "Leer 3");
            TaltanorPopupFenster.Automatik = async (_, popup) => Assert.True(await popup.SpeichernAsync());
            try
            {
                await maske.BtnAddValveAsync();
            }
            finally
            {
                TaltanorPopupFenster.Automatik = null;
            }
            Assert.True(await maske.SpeichernAsync());

            TapLayout layout = Assert.Single(DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()));
            Assert.Equal("Leer 3", layout.EmptyIndicator?.Name);
            return true;
        }, System.Threading.CancellationToken.None);
    }
}
