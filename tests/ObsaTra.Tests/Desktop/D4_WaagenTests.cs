using System.Data.SQLite;
using Avalonia.Headless;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Stammdaten.Scales;
using ObsaTra.Desktop.Masken.SystemComponents;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// Scales in a new module file, made as the user makes them: a CAN node with a scale board, a
    /// scale door and an open-cargo pool through their own masks, then the scale through the scale
    /// mask (open cargo) or through the general cargo mask's new entry (a popup of the scale mask).
    /// </summary>
    public class D4_WaagenTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D4_WaagenTests).Assembly);

        private static short Modul => DataLoaderFactory.Instance.GetActiveModuleNr();

        /// <summary>
        /// What a scale needs: a scale board (CAN node mask, first board and address), a door on the
        /// main lock (door mask) and an open-cargo pool (pool mask).
        /// </summary>
        private static async Task TeileAsync()
        {
            UcCanNodeViewModel knoten = D3_Masken.Oeffnen<UcCanNodeViewModel>(FormConnectorEnum.CAN_NODE_NO_DISPLAY);
            await knoten.NeuCommand.ExecuteAsync(null);
            knoten.DrpCircuitBoardType = knoten.CircuitBoardTypeItems.First(x => x.Id == (int)CircuitBoardTypeEnum.WIEGETECHNIK);
            knoten.DrpCircuitBoard = knoten.CircuitBoardItems.First();
            knoten.DrpAddress = knoten.AddressItems.First();
            Assert.True(await knoten.SpeichernAsync());

            UcScaleDoorViewModel tuer = D3_Masken.Oeffnen<UcScaleDoorViewModel>(FormConnectorEnum.SCALE_DOORS);
            await tuer.NeuCommand.ExecuteAsync(null);
            tuer.EdtDescription = "Tuer";
            tuer.DrpDisplaysAndMainLocks = tuer.DisplaysAndMainLocks.First();
            Assert.True(await tuer.SpeichernAsync());

            UcScaleOpenCargoViewModel pool = D3_Masken.Oeffnen<UcScaleOpenCargoViewModel>(FormConnectorEnum.OPEN_CARGO);
            await pool.NeuCommand.ExecuteAsync(null);
            pool.EdtDescription = "Offen";
            Assert.True(await pool.SpeichernAsync());
        }

        /// <summary>
        /// A new open-cargo scale in the scale mask, on the preselected scale board, with door and
        /// pool; the caller may undo a choice before it is saved.
        /// </summary>
        private static async Task<bool> NeueWaageAsync(string name, Action<UcScalesViewModel> aendern = null)
        {
            UcScalesViewModel waage = D3_Masken.Oeffnen<UcScalesViewModel>(FormConnectorEnum.SCALES);
            await waage.NeuCommand.ExecuteAsync(null);
            Assert.NotNull(waage.DrpCanMember);
            waage.DrpMode = waage.ModeItems.First(x => x.Id == (int)ScaleModeEnum.OPEN_CARGO);
            waage.DrpScaleDoor = waage.ScaleDoors.First();
            waage.DrpContainerScalePool = waage.ContainerScalePools.First();
            waage.EdtName = name;
            aendern?.Invoke(waage);
            return await waage.SpeichernAsync();
        }

        [Fact]
        public async Task Scale_OpenCargo_NewChangedAndReopened_ReadsBack_AndDeleteRemovesIt()
        {
            string datei = TestModuleFile.Create("d4waage");
            D3_Masken.Laden(datei);
            await TeileAsync();
            Assert.True(await NeueWaageAsync("Waage 1"));

            D3_Masken.NeuLaden(datei);
            UcScalesViewModel waage = D3_Masken.Oeffnen<UcScalesViewModel>(FormConnectorEnum.SCALES, p => (p as Scale)?.Name == "Waage 1");
            Assert.Equal(("Waage 1", (int)ScaleModeEnum.OPEN_CARGO, "Tuer", "Offen", 1),
                (waage.EdtName, waage.DrpMode.Id, waage.DrpScaleDoor.Description, waage.DrpContainerScalePool.Description, waage.DrpCircuitBoardNo.Id));
            Assert.False(waage.DataChanged());
            waage.EdtName = "Waage 2";
            waage.NmCapacity = "50";
            Assert.True(await waage.SpeichernAsync());

            DataLoader loader = D3_Masken.NeuLaden(datei);
            Scale gespeichert = Assert.Single(loader.GetScaleCtl().GetReservoir().GetSmartProducts(Modul));
            Assert.Equal(("Waage 2", 50), (gespeichert.Name, gespeichert.Capacity));
            waage = D3_Masken.Oeffnen<UcScalesViewModel>(FormConnectorEnum.SCALES, p => (p as Scale)?.Name == "Waage 2");
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            try
            {
                await waage.LoeschenCommand.ExecuteAsync(null);
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }
            Assert.Empty(D3_Masken.NeuLaden(datei).GetScaleCtl().GetReservoir().GetSmartProducts(Modul));
        }

        [Fact]
        public async Task Scale_WhoseBoardIsNotFound_ShownAfterAnother_KeepsNoSlotOfIt()
        {
            string datei = TestModuleFile.Create("d4waageohneknoten");
            D3_Masken.Laden(datei);
            await TeileAsync();
            Assert.True(await NeueWaageAsync("Waage 1"));
            Assert.True(await NeueWaageAsync("Waage 2"));
            // The file lacks the node of the second scale.
            SQLiteConnection verbindung = DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_MODULE, Modul).SQLiteConnection;
            using (SQLiteCommand befehl = new SQLiteCommand("UPDATE Scales SET canNodeId = NULL WHERE name = 'Waage 2'", verbindung))
                Assert.Equal(1, befehl.ExecuteNonQuery());
            D3_Masken.NeuLaden(datei);

            UcScalesViewModel waage = D4_SystemComponentJobsTests.Maske<UcScalesViewModel>(FormConnectorEnum.SCALES, out ButtonMenue menue);
            foreach (string name in new[] { "Waage 1", "Waage 2" })
            {
                Assert.True(await menue.AuswaehlenAsync(menue.AlleKacheln.First(k => (k.Produkt as Scale)?.Name == name), true));
                Assert.Equal(name, waage.EdtName);
            }
            Assert.Null(waage.DrpCanMember);
            Assert.Empty(waage.NumberItems);
            Assert.Null(waage.DrpCircuitBoardNo);
        }

        [Fact]
        public async Task Scale_WithoutModeDoorOrPool_OrATimeoutOutOfRange_IsNotSaved()
        {
            DataLoader loader = D3_Masken.Laden(TestModuleFile.Create("d4waagecheck"));
            await TeileAsync();

            Assert.False(await NeueWaageAsync("Ohne", w => { w.DrpMode = null; w.DrpScaleDoor = null; }));
            Assert.False(await NeueWaageAsync("Ohne Pool", w => w.DrpContainerScalePool = null));
            Assert.False(await NeueWaageAsync("Zeit", w => w.NmRelevanceTimeoutSeconds = "99999"));
            Assert.Empty(loader.GetScaleCtl().GetReservoir().GetSmartProducts(Modul));
        }

        [Fact]
        public async Task OpenCargo_PoolListsItsScale_ChangeReachesTheFile_DeleteLeavesTheScaleWithoutPool()
        {
            string datei = TestModuleFile.Create("d4waagepool");
            D3_Masken.Laden(datei);
            await TeileAsync();
            Assert.True(await NeueWaageAsync("Waage 1"));

            UcScaleOpenCargoViewModel pool = D3_Masken.Oeffnen<UcScaleOpenCargoViewModel>(FormConnectorEnum.OPEN_CARGO);
            Assert.Equal("Waage 1", Assert.Single(pool.Scales).Name);
            pool.EdtDescription = "Offen 2";
            Assert.True(await pool.SpeichernAsync());

            DataLoader loader = D3_Masken.NeuLaden(datei);
            pool = D3_Masken.Oeffnen<UcScaleOpenCargoViewModel>(FormConnectorEnum.OPEN_CARGO);
            Assert.Equal("Offen 2", pool.EdtDescription);
            Assert.Contains(loader.GetDrinkArticleCtl().GetDrinkArticles(DrinkArticleTypeEnum.SCALE_CONTAINER), a => a.Name == "Offen 2");
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            try
            {
                await pool.LoeschenCommand.ExecuteAsync(null);
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }

            loader = D3_Masken.NeuLaden(datei);
            Assert.Empty(loader.GetContainerScalePoolCtl().GetReservoir().GetSmartProducts(Modul));
            Assert.Null(Assert.Single(loader.GetScaleCtl().GetReservoir().GetSmartProducts(Modul)).ContainerScalePool);
        }

        [Fact]
        public Task GeneralCargo_NewScaleFromItsMask_KeyWithArticleReachesTheFile_AndReadsBackUnchanged() => Sitzung.Dispatch(async () =>
        {
            string datei = TestModuleFile.Create("d4stueck");
            DataLoader loader = D3_Masken.Laden(datei);
            DrinkArticle pils = new DrinkArticle { Plu = 4801, Name = "Pils", ShortName1 = "Pils" };
            pils.SetType(DrinkArticleTypeEnum.KNOWN);
            Assert.True(loader.GetDrinkArticleCtl().Insert(pils));

            UcScaleGeneralCargoViewModel stueck = D3_Masken.Oeffnen<UcScaleGeneralCargoViewModel>(FormConnectorEnum.GENERAL_CARGO);
            Assert.True(stueck.PnlNoDataVisible);
            // The new scale is made in the scale mask's popup, saved there as the user saves it.
            // Without scale board and door the popup refuses it (the insert threw without a door).
            List<bool> gespeichert = new List<bool>();
            TaltanorPopupFenster.Automatik = async (_, popup) =>
            {
                UcScalesViewModel waage = (UcScalesViewModel)popup;
                waage.DrpMode = waage.ModeItems.First(x => x.Id == (int)ScaleModeEnum.GENERAL_CARGO);
                waage.DrpScaleDoor = waage.ScaleDoors.FirstOrDefault();
                waage.EdtName = "Stueck";
                await waage.SpeichernAsync();
                gespeichert.Add(waage.PopupErgebnis != null);
            };
            try
            {
                await stueck.NeuCommand.ExecuteAsync(null);
                Assert.Empty(loader.GetScaleCtl().GetReservoir().GetSmartProducts(Modul));
                await TeileAsync();
                await stueck.NeuCommand.ExecuteAsync(null);
            }
            finally
            {
                TaltanorPopupFenster.Automatik = null;
            }
            Assert.Equal(new[] { false, true }, gespeichert);
            Assert.Equal("Stueck", stueck.LblScaleDescription);

            FrmSelectArticle.Automatik = f => { f.TestUnbenutzt(false); f.TestFilter("Pils"); f.TestZeile(0); f.TestAuswaehlen(); return Task.CompletedTask; };
            try
            {
                await stueck.CmdSelectDrinkArticleAsync();
            }
            finally
            {
                FrmSelectArticle.Automatik = null;
            }
            stueck.EdtDescription = "Stueckgut";
            stueck.DrpPriceGroupIndex = 2;
            Assert.True(await stueck.SpeichernAsync());

            loader = D3_Masken.NeuLaden(datei);
            Scale scale = Assert.Single(loader.GetScaleCtl().GetReservoir().GetSmartProducts(Modul));
            Key key = loader.GetKeyCtl().GetKey(scale);
            Assert.Equal((ScaleModeEnum.GENERAL_CARGO, "Pils", 3), (scale.Mode, key.DrinkArticle.Name, key.PriceGroup));
            stueck = D3_Masken.Oeffnen<UcScaleGeneralCargoViewModel>(FormConnectorEnum.GENERAL_CARGO, p => (p as Scale)?.Name == "Stueck");
            Assert.Equal(("4801 Pils", "Stueckgut", 2), (stueck.CmdSelectDrinkArticleText, stueck.EdtDescription, stueck.DrpPriceGroupIndex));
            // The key's whole-day window ends at 23:59:59; the mask shows 23:59 and keeps it.
            Assert.False(stueck.DataChanged());
            return true;
        }, System.Threading.CancellationToken.None);
    }
}
