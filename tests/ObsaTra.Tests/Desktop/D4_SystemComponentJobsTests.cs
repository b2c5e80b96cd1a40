using System.Data.SQLite;
using Avalonia.Headless;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.SystemComponents;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The jobs of the system-component masks with records, each mask made by MaskenFabrik and
    /// started on the tile of its menu as the main window starts it: new, change, save, reopen the
    /// file and read back, delete; and the checks the masks make before they save.
    /// </summary>
    public class D4_SystemComponentJobsTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D4_SystemComponentJobsTests).Assembly);

        /// <summary>
        /// The tile menu of the tree node, as the main window builds it; the first tile is active.
        /// </summary>
        private static ButtonMenue Menue(FormConnectorEnum fce)
        {
            MenueBaum baum = new MenueBaum(DataLoaderFactory.Instance.GetActiveModuleNr());
            baum.CrtFormConnectorTree(TaltanorUserLevel.DEVELOPMENT);
            ButtonMenue menue = new ButtonMenue(baum.FindKnoten(fce), ShowTreeNodeState.ALL);
            menue.AuswaehlenAsync(menue.Sichtbare.FirstOrDefault() ?? menue.AlleKacheln.First(), true).Wait();
            return menue;
        }

        /// <summary>
        /// The mask of the node, started on the active tile of its menu; a tile chosen later (such as
        /// the tile of a new entry) restarts it, as in the main window.
        /// </summary>
        internal static T Maske<T>(FormConnectorEnum fce, out ButtonMenue menue) where T : MaskeViewModel
        {
            menue = Menue(fce);
            T maske = (T)MaskenFabrik.Erzeuge(fce);
            maske.Starten(menue.AktiveKachel.Knoten);
            menue.AuswahlGeaendert += kachel => maske.Starten(kachel.Knoten);
            return maske;
        }

        /// <summary>
        /// Starts a new entry in the mask of the node, lets the caller fill it and saves it; gives the
        /// key of the new tile, or null where the mask refused to save.
        /// </summary>
        internal static async Task<DBKey> NeuAsync<T>(FormConnectorEnum fce, Action<T> fuellen = null) where T : MaskeViewModel
        {
            T maske = Maske<T>(fce, out ButtonMenue menue);
            int kacheln = menue.AlleKacheln.Count(k => k.DbKey != null);
            await maske.NeuCommand.ExecuteAsync(null);
            Assert.True(maske.NeuAnlageModus);
            fuellen?.Invoke(maske);
            if (!await maske.SpeichernAsync())
            {
                Assert.Equal(kacheln, menue.AlleKacheln.Count(k => k.DbKey != null));
                return null;
            }
            Assert.Equal(kacheln + 1, menue.AlleKacheln.Count(k => k.DbKey != null));
            return menue.AktiveKachel.DbKey;
        }

        /// <summary>
        /// A CAN node of each board type, through the CAN node mask (first board, first address).
        /// </summary>
        internal static async Task KnotenAsync(params CircuitBoardTypeEnum[] typen)
        {
            foreach (CircuitBoardTypeEnum typ in typen)
            {
                Assert.NotNull(await NeuAsync<UcCanNodeViewModel>(FormConnectorEnum.CAN_NODE_NO_DISPLAY, m =>
                {
                    m.DrpCircuitBoardType = m.CircuitBoardTypeItems.First(x => x.Id == (int)typ);
                    m.DrpCircuitBoard = m.CircuitBoardItems.First();
                    m.DrpAddress = m.AddressItems.First();
                }));
            }
        }

        private static void Valve(UcValvesViewModel m, ValveTypeEnum typ)
        {
            m.DrpVentiltyp = m.ValveTypeItems.First(x => x.Id == (int)typ);
            m.DrpValveCanNode ??= m.CanNodes.First();
        }

        private static void Wiedereroeffnen(string datei)
        {
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            Assert.NotNull(TestModuleFile.Open(datei));
        }

        [Fact]
        public async Task TileMasks_NewEntry_ChangedAndReopened_ReadsBack_AndDeleteRemovesIt()
        {
            string datei = TestModuleFile.Create("d4kachelmasken");
            TestModuleFile.Open(datei);
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            try
            {
                await KnotenAsync(CircuitBoardTypeEnum.VENTILBOARD, CircuitBoardTypeEnum.ZÄHLER_SENSOREN, CircuitBoardTypeEnum.KOMBIBOARD_16,
                    CircuitBoardTypeEnum.WIEGETECHNIK, CircuitBoardTypeEnum.REINIGUNG, CircuitBoardTypeEnum.KOMPRESSORMANAGEMENT);
                Assert.NotNull(await NeuAsync<UcValvesViewModel>(FormConnectorEnum.VALVES_AND_TAPS, m => Valve(m, ValveTypeEnum.VENTING)));
                // A temperature sensor, and a pressure sensor where its board can switch a gas valve (Kombi 1280, input 3).
                Assert.NotNull(await NeuAsync<UcCanSensorViewModel>(FormConnectorEnum.CAN_NODE_SENSOR, m =>
                    m.DrpSensorMainType = m.SensorMainTypeItems.First(x => x.Id == (int)SensorMainType.TEMPERATURE)));
                Assert.NotNull(await NeuAsync<UcCanSensorViewModel>(FormConnectorEnum.CAN_NODE_SENSOR, m =>
                {
                    m.DrpSensorMainType = m.SensorMainTypeItems.First(x => x.Id == (int)SensorMainType.PRESSURE);
                    m.DrpCircuitBoard = m.CircuitBoards.First(x => x.CircuitBoardEnum == CircuitBoardEnum.MULTI_KOMBI_1280);
                    m.DrpNumber = m.NumberItems.First(x => x.Id == 3);
                }));

                // Mask, its field with the name, and what a new entry needs besides the defaults.
                var masken = new List<(FormConnectorEnum Fce, string Feld, Func<Task<DBKey>> Neu)>
                {
                    (FormConnectorEnum.VALVES_AND_TAPS, "EdtName", () => NeuAsync<UcValvesViewModel>(FormConnectorEnum.VALVES_AND_TAPS, m => Valve(m, ValveTypeEnum.ACTUATOR))),
                    // A new counter takes the values of the last counter made (the max cleaner's, 700 impulses per litre), outside its type's tolerance.
                    (FormConnectorEnum.FLOW_COUNTER, "EdtName", () => NeuAsync<UcFlowCounterViewModel>(FormConnectorEnum.FLOW_COUNTER, m => m.NmImpulsesPerLiter = "250")),
                    (FormConnectorEnum.CAN_NODE_SENSOR, "EdtText", () => NeuAsync<UcCanSensorViewModel>(FormConnectorEnum.CAN_NODE_SENSOR)),
                    (FormConnectorEnum.CAN_NODE_FAILURE_SENSOR, "EdtText", () => NeuAsync<UcCanFailureInputViewModel>(FormConnectorEnum.CAN_NODE_FAILURE_SENSOR, m => m.EdtText = "Stoerung")),
                    (FormConnectorEnum.EMPTY_INDICATOR, "EdtName", () => NeuAsync<UcEmptyIndicatorViewModel>(FormConnectorEnum.EMPTY_INDICATOR)),
                    (FormConnectorEnum.TILTING_STATION, "EdtDescription", () => NeuAsync<UcTiltingStationViewModel>(FormConnectorEnum.TILTING_STATION)),
                    (FormConnectorEnum.TAP_START_VENTING, "EdtDescription", () => NeuAsync<UcTapStartVentingViewModel>(FormConnectorEnum.TAP_START_VENTING, m =>
                    {
                        m.EdtDescription = "Entlueften";
                        m.CmbxEmptyIndicator ??= m.EmptyIndicators.First();
                        m.CmbxVentingValve ??= m.VentingValves.First();
                    })),
                    (FormConnectorEnum.PRESSURE_CONTROLLER, "EdtDescription", () => NeuAsync<UcPressureControllerViewModel>(FormConnectorEnum.PRESSURE_CONTROLLER, m =>
                    {
                        m.EdtDescription = "Druck";
                        m.CmbxPressureSensor = m.PressureSensorItems.Single();
                        m.CmbxTemperatureSensor = m.TemperatureSensorItems.First();
                        m.CmbxEmptyIndicatorTap = m.EmptyIndicatorTapItems.First();
                    })),
                    (FormConnectorEnum.SCALE_DOORS, "EdtDescription", () => NeuAsync<UcScaleDoorViewModel>(FormConnectorEnum.SCALE_DOORS, m =>
                    {
                        m.EdtDescription = "Tuer";
                        m.DrpDisplaysAndMainLocks = m.DisplaysAndMainLocks.First();
                    })),
                    (FormConnectorEnum.SCALE_DOOR_SENSORS, null, () => NeuAsync<UcScaleDoorSensorViewModel>(FormConnectorEnum.SCALE_DOOR_SENSORS)),
                    (FormConnectorEnum.AUTOCLEANING_CONFIG, null, () => NeuAsync<UcAutoCleanerConfigViewModel>(FormConnectorEnum.AUTOCLEANING_CONFIG)),
                };
                var schluessel = new Dictionary<FormConnectorEnum, DBKey>();
                foreach (var (fce, feld, neu) in masken)
                {
                    DBKey key = await neu();
                    Assert.True(key != null, fce + " not saved");
                    schluessel[fce] = key;
                    if (feld == null)
                        continue;
                    // Change the name on the new entry's tile and save again.
                    MaskeViewModel maske = Maske<MaskeViewModel>(fce, out ButtonMenue menue);
                    ButtonKachel kachel = menue.AlleKacheln.First(k => key.Equals(k.DbKey));
                    await menue.AuswaehlenAsync(kachel, true);
                    maske.Starten(kachel.Knoten);
                    maske.GetType().GetProperty(feld).SetValue(maske, "Neu" + (int)fce);
                    Assert.True(await maske.SpeichernAsync(), fce + " change not saved");
                }

                // Read back, then delete: the entries that use others first.
                Wiedereroeffnen(datei);
                foreach (var (fce, feld, _) in masken.AsEnumerable().Reverse())
                {
                    MaskeViewModel maske = Maske<MaskeViewModel>(fce, out ButtonMenue menue);
                    ButtonKachel kachel = menue.AlleKacheln.FirstOrDefault(k => schluessel[fce].Equals(k.DbKey));
                    Assert.True(kachel != null, fce + " not in the reopened file");
                    await menue.AuswaehlenAsync(kachel, true);
                    maske.Starten(kachel.Knoten);
                    if (feld != null)
                        Assert.Equal("Neu" + (int)fce, maske.GetType().GetProperty(feld).GetValue(maske));
                    await maske.LoeschenCommand.ExecuteAsync(null);
                    Assert.False(menue.AlleKacheln.Any(k => schluessel[fce].Equals(k.DbKey)), fce + " not deleted");
                }

                Wiedereroeffnen(datei);
                foreach (var (fce, _, _) in masken)
                    Assert.False(Menue(fce).AlleKacheln.Any(k => schluessel[fce].Equals(k.DbKey)), fce + " still in the file");
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }
        }

        /// <summary>
        /// Starts a new entry in the mask of the node and fills it; the file refuses the first save
        /// (the insert into the table is ignored), the second is taken. The entry stays in the mask
        /// between them and gets its tile only once.
        /// </summary>
        private static async Task AbgelehntAsync<T>(FormConnectorEnum fce, string tabelle, Action<T> fuellen = null) where T : MaskeViewModel
        {
            T maske = Maske<T>(fce, out ButtonMenue menue);
            int kacheln = menue.AlleKacheln.Count(k => k.DbKey != null);
            await maske.NeuCommand.ExecuteAsync(null);
            fuellen?.Invoke(maske);
            SQLiteConnection verbindung = DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_MODULE, DataLoaderFactory.Instance.GetActiveModuleNr()).SQLiteConnection;
            using (SQLiteCommand befehl = new SQLiteCommand("CREATE TEMP TRIGGER abgelehnt BEFORE INSERT ON " + tabelle + " BEGIN SELECT RAISE(IGNORE); END", verbindung))
                befehl.ExecuteNonQuery();
            try
            {
                Assert.False(await maske.SpeichernAsync(), fce + " refused insert counted as saved");
            }
            finally
            {
                using SQLiteCommand befehl = new SQLiteCommand("DROP TRIGGER temp.abgelehnt", verbindung);
                befehl.ExecuteNonQuery();
            }
            Assert.True(maske.NeuAnlageModus, fce + " left the new entry");
            Assert.Equal(kacheln, menue.AlleKacheln.Count(k => k.DbKey != null));
            Assert.True(await maske.SpeichernAsync(), fce + " not saved once the file takes it");
            Assert.Equal(kacheln + 1, menue.AlleKacheln.Count(k => k.DbKey != null));
        }

        [Fact]
        public async Task NewEntries_TheFileRefuses_StayInTheMask_AndSaveOnceItTakesThem()
        {
            TestModuleFile.Open(TestModuleFile.Create("d4abgelehnt"));
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            try
            {
                await KnotenAsync(CircuitBoardTypeEnum.VENTILBOARD, CircuitBoardTypeEnum.ZÄHLER_SENSOREN, CircuitBoardTypeEnum.KOMBIBOARD_16,
                    CircuitBoardTypeEnum.WIEGETECHNIK, CircuitBoardTypeEnum.REINIGUNG, CircuitBoardTypeEnum.KOMPRESSORMANAGEMENT);
                Assert.NotNull(await NeuAsync<UcValvesViewModel>(FormConnectorEnum.VALVES_AND_TAPS, m => Valve(m, ValveTypeEnum.VENTING)));
                Assert.NotNull(await NeuAsync<UcValvesViewModel>(FormConnectorEnum.VALVES_AND_TAPS, m => Valve(m, ValveTypeEnum.ACTUATOR)));
                Assert.NotNull(await NeuAsync<UcCanSensorViewModel>(FormConnectorEnum.CAN_NODE_SENSOR, m =>
                    m.DrpSensorMainType = m.SensorMainTypeItems.First(x => x.Id == (int)SensorMainType.TEMPERATURE)));

                await AbgelehntAsync<UcFlowCounterViewModel>(FormConnectorEnum.FLOW_COUNTER, "FlowCounters", m => m.NmImpulsesPerLiter = "250");
                await AbgelehntAsync<UcCanSensorViewModel>(FormConnectorEnum.CAN_NODE_SENSOR, "CanSensors", m =>
                {
                    m.DrpSensorMainType = m.SensorMainTypeItems.First(x => x.Id == (int)SensorMainType.PRESSURE);
                    m.DrpCircuitBoard = m.CircuitBoards.First(x => x.CircuitBoardEnum == CircuitBoardEnum.MULTI_KOMBI_1280);
                    m.DrpNumber = m.NumberItems.First(x => x.Id == 3);
                });
                await AbgelehntAsync<UcCanFailureInputViewModel>(FormConnectorEnum.CAN_NODE_FAILURE_SENSOR, "CanFailureInputs", m => m.EdtText = "Stoerung");
                await AbgelehntAsync<UcEmptyIndicatorViewModel>(FormConnectorEnum.EMPTY_INDICATOR, "EmptyIndicators");
                await AbgelehntAsync<UcTiltingStationViewModel>(FormConnectorEnum.TILTING_STATION, "TiltingStation");
                await AbgelehntAsync<UcTapStartVentingViewModel>(FormConnectorEnum.TAP_START_VENTING, "TapStartVenting", m =>
                {
                    m.EdtDescription = "Entlueften";
                    m.CmbxEmptyIndicator ??= m.EmptyIndicators.First();
                    m.CmbxVentingValve ??= m.VentingValves.First();
                });
                await AbgelehntAsync<UcPressureControllerViewModel>(FormConnectorEnum.PRESSURE_CONTROLLER, "PressureControllers", m =>
                {
                    m.EdtDescription = "Druck";
                    m.CmbxPressureSensor = m.PressureSensorItems.Single();
                    m.CmbxTemperatureSensor = m.TemperatureSensorItems.First();
                    m.CmbxEmptyIndicatorTap = m.EmptyIndicatorTapItems.First();
                });
                await AbgelehntAsync<UcScaleDoorViewModel>(FormConnectorEnum.SCALE_DOORS, "ScaleDoors", m =>
                {
                    m.EdtDescription = "Tuer";
                    m.DrpDisplaysAndMainLocks = m.DisplaysAndMainLocks.First();
                });
                await AbgelehntAsync<UcScaleDoorSensorViewModel>(FormConnectorEnum.SCALE_DOOR_SENSORS, "ScaleDoorSensors");
                await AbgelehntAsync<UcAutoCleanerConfigViewModel>(FormConnectorEnum.AUTOCLEANING_CONFIG, "AutoCleanerConfig");
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }
        }

        [Fact]
        public async Task FlowCounter_SavedNewAndChanged_ItsTileHoldsTheStoredMeter()
        {
            TestModuleFile.Open(TestModuleFile.Create("d4zaehlerkachel"));
            await KnotenAsync(CircuitBoardTypeEnum.ZÄHLER_SENSOREN);
            var zaehler = DataLoaderFactory.Instance.GetDataLoader().GetFlowCounterCtl().GetReservoir();
            UcFlowCounterViewModel maske = Maske<UcFlowCounterViewModel>(FormConnectorEnum.FLOW_COUNTER, out ButtonMenue menue);
            await maske.NeuCommand.ExecuteAsync(null);
            maske.NmImpulsesPerLiter = "250";
            Assert.True(await maske.SpeichernAsync());
            Assert.Same(zaehler.GetSmartProduct(menue.AktiveKachel.DbKey, true), menue.AktiveKachel.Produkt);
            maske.EdtName = "Geaendert";
            Assert.True(await maske.SpeichernAsync());
            Assert.Same(zaehler.GetSmartProduct(menue.AktiveKachel.DbKey, true), menue.AktiveKachel.Produkt);
        }

        [Fact]
        public async Task FlowCounter_WhoseNodeIsNoBoard_ShowsABoardOfItsOwnList()
        {
            string datei = TestModuleFile.Create("d4zaehlerohneknoten");
            TestModuleFile.Open(datei);
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            try
            {
                // A Holzfass board first on the bus, then the cleaner board with its meter, whose node the file then lacks.
                Assert.NotNull(await NeuAsync<UcCanNodeViewModel>(FormConnectorEnum.CAN_NODE_NO_DISPLAY, m =>
                {
                    m.DrpCircuitBoardType = m.CircuitBoardTypeItems.First(x => x.Id == (int)CircuitBoardTypeEnum.KOMBIBOARD_8);
                    m.DrpCircuitBoard = m.CircuitBoardItems.First(x => x.Id == (int)CircuitBoardEnum.HOLZFASS);
                    m.DrpAddress = m.AddressItems.First();
                }));
                await KnotenAsync(CircuitBoardTypeEnum.REINIGUNG);
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }
            SQLiteConnection verbindung = DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_MODULE, DataLoaderFactory.Instance.GetActiveModuleNr()).SQLiteConnection;
            using (SQLiteCommand befehl = new SQLiteCommand("UPDATE FlowCounters SET canNodeId = NULL", verbindung))
                Assert.Equal(1, befehl.ExecuteNonQuery());
            Wiedereroeffnen(datei);

            UcFlowCounterViewModel maske = Maske<UcFlowCounterViewModel>(FormConnectorEnum.FLOW_COUNTER, out _);
            Assert.NotNull(maske.DrpCircuitBoard);
            Assert.Contains(maske.DrpCircuitBoard, maske.CircuitBoards);
        }

        [Fact]
        public Task TapStartVenting_AfterANewEmptyIndicatorIsMade_OffersNoneOfAnotherEntry() => Sitzung.Dispatch(async () =>
        {
            TestModuleFile.Open(TestModuleFile.Create("d4entlueftungleer"));
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            try
            {
                await KnotenAsync(CircuitBoardTypeEnum.VENTILBOARD, CircuitBoardTypeEnum.ZÄHLER_SENSOREN);
                Assert.NotNull(await NeuAsync<UcValvesViewModel>(FormConnectorEnum.VALVES_AND_TAPS, m => Valve(m, ValveTypeEnum.VENTING)));
                Assert.NotNull(await NeuAsync<UcEmptyIndicatorViewModel>(FormConnectorEnum.EMPTY_INDICATOR, m => m.EdtName = "Belegt"));
                Assert.NotNull(await NeuAsync<UcTapStartVentingViewModel>(FormConnectorEnum.TAP_START_VENTING, m =>
                {
                    m.EdtDescription = "Erste";
                    m.CmbxEmptyIndicator = m.EmptyIndicators.Single();
                    m.CmbxVentingValve ??= m.VentingValves.First();
                }));

                // A second entry makes its own empty indicator in the popup of the indicator mask.
                UcTapStartVentingViewModel maske = Maske<UcTapStartVentingViewModel>(FormConnectorEnum.TAP_START_VENTING, out _);
                await maske.NeuCommand.ExecuteAsync(null);
                maske.EdtDescription = "Zweite";
                TaltanorPopupFenster.Automatik = async (_, popup) => Assert.True(await popup.SpeichernAsync());
                try
                {
                    await maske.BtnAddEmptyIndicatorAsync();
                }
                finally
                {
                    TaltanorPopupFenster.Automatik = null;
                }
                Assert.DoesNotContain(maske.EmptyIndicators, x => x.Name == "Belegt");
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }
            return true;
        }, System.Threading.CancellationToken.None);

        [Fact]
        public async Task TapStartVenting_SavedAfterItsEntryIsDeleted_SavesNothing()
        {
            TestModuleFile.Open(TestModuleFile.Create("d4entlueftungweg"));
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            try
            {
                await KnotenAsync(CircuitBoardTypeEnum.VENTILBOARD, CircuitBoardTypeEnum.ZÄHLER_SENSOREN);
                Assert.NotNull(await NeuAsync<UcValvesViewModel>(FormConnectorEnum.VALVES_AND_TAPS, m => Valve(m, ValveTypeEnum.VENTING)));
                Assert.NotNull(await NeuAsync<UcEmptyIndicatorViewModel>(FormConnectorEnum.EMPTY_INDICATOR));
                Assert.NotNull(await NeuAsync<UcTapStartVentingViewModel>(FormConnectorEnum.TAP_START_VENTING, m =>
                {
                    m.EdtDescription = "Entlueften";
                    m.CmbxEmptyIndicator ??= m.EmptyIndicators.First();
                    m.CmbxVentingValve ??= m.VentingValves.First();
                }));

                UcTapStartVentingViewModel maske = Maske<UcTapStartVentingViewModel>(FormConnectorEnum.TAP_START_VENTING, out ButtonMenue menue);
                await maske.LoeschenCommand.ExecuteAsync(null);
                Assert.DoesNotContain(menue.AlleKacheln, k => k.DbKey != null);
                Assert.False(await maske.SpeichernAsync());
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }
        }

        [Fact]
        public async Task Sensor_NewOfEachMainType_KeepsTheChosenTypeAndFormatInTheFile()
        {
            string datei = TestModuleFile.Create("d4sensortyp");
            DataLoader loader = TestModuleFile.Open(datei);
            await KnotenAsync(CircuitBoardTypeEnum.ZÄHLER_SENSOREN);
            UcCanSensorViewModel erste = Maske<UcCanSensorViewModel>(FormConnectorEnum.CAN_NODE_SENSOR, out _);
            await erste.NeuCommand.ExecuteAsync(null);
            List<SensorMainType> haupttypen = erste.SensorMainTypeItems.Select(x => (SensorMainType)x.Id).ToList();
            Assert.True(haupttypen.Count > 1);

            foreach (SensorMainType haupttyp in haupttypen)
            {
                Assert.NotNull(await NeuAsync<UcCanSensorViewModel>(FormConnectorEnum.CAN_NODE_SENSOR, m =>
                {
                    // Each choice refills the next list; the type and format lists must take the new choice.
                    m.DrpSensorMainType = m.SensorMainTypeItems.First(x => x.Id == (int)haupttyp);
                    Assert.Contains(m.DrpSensorType, m.SensorTypeItems);
                    Assert.Equal((int)haupttyp, (int)MuxCanSensor.GetMainType((SensorTypeEnum)m.DrpSensorType.Id));
                    m.DrpFormat = m.FormatItems.Last();
                    m.EdtText = haupttyp.ToString();
                }));
            }

            Wiedereroeffnen(datei);
            loader = DataLoaderFactory.Instance.GetDataLoader();
            List<CanSensor> sensoren = loader.GetCanSensorCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr());
            foreach (SensorMainType haupttyp in haupttypen)
            {
                CanSensor sensor = sensoren.Single(x => x.Text == haupttyp.ToString());
                Assert.Equal(haupttyp, MuxCanSensor.GetMainType(sensor.SensorTypeEnum));
                Assert.Equal(3, sensor.Format);
            }
        }

        [Fact]
        public async Task NewEntries_WithoutTheParts_TheyNeed_AreNotSaved()
        {
            // A fresh file has no CAN node with inputs or outputs, no valve and no empty indicator.
            TestModuleFile.Open(TestModuleFile.Create("d4ohneteile"));
            // No board: the counter keeps only a placeholder node (this threw in the counter check).
            Assert.Null(await NeuAsync<UcFlowCounterViewModel>(FormConnectorEnum.FLOW_COUNTER));
            Assert.Null(await NeuAsync<UcCanSensorViewModel>(FormConnectorEnum.CAN_NODE_SENSOR));
            Assert.Null(await NeuAsync<UcTiltingStationViewModel>(FormConnectorEnum.TILTING_STATION, m => m.EdtDescription = "Kipp"));
            Assert.Null(await NeuAsync<UcTapStartVentingViewModel>(FormConnectorEnum.TAP_START_VENTING, m => m.EdtDescription = "Entlueften"));
            Assert.Null(await NeuAsync<UcPressureControllerViewModel>(FormConnectorEnum.PRESSURE_CONTROLLER, m => m.EdtDescription = "Druck"));
            Assert.Null(await NeuAsync<UcBeverageLinesViewModel>(FormConnectorEnum.BEVERAGE_LINES));
            Assert.Null(await NeuAsync<UcScalesViewModel>(FormConnectorEnum.SCALES));
        }

        [Fact]
        public async Task DomainTiles_EachEntityType_ListsTheModulesEntries()
        {
            TestModuleFile.Open(TestModuleFile.Create("d4domaene"));
            await KnotenAsync(CircuitBoardTypeEnum.VENTILBOARD, CircuitBoardTypeEnum.KOMPRESSORMANAGEMENT);
            var maske = (UcDomainCanNodeEntitysViewModel)MaskenFabrik.Erzeuge(FormConnectorEnum.CAN_DOMAIN_ENTITYS);
            MenueBaum baum = new MenueBaum(DataLoaderFactory.Instance.GetActiveModuleNr());
            baum.CrtFormConnectorTree(TaltanorUserLevel.DEVELOPMENT);
            maske.Starten(baum.FindKnoten(FormConnectorEnum.CAN_DOMAIN_ENTITYS));

            // The type list offers the temperature sensors too, which this file version no longer has.
            var anzahl = new Dictionary<FormConnectorEnum, int>();
            foreach (SelectorItem typ in maske.SelectTypeItems.ToList())
            {
                maske.DrpSelectType = typ;
                anzahl[(FormConnectorEnum)typ.Id] = Assert.Single(maske.Spalten).Kacheln.Count;
            }
            Assert.Equal(2, anzahl[FormConnectorEnum.CAN_NODE_NO_DISPLAY]);
            Assert.Equal(0, anzahl[FormConnectorEnum.CAN_NODE_TEMP_SENSOR]);
            // The compressor board brings its failure inputs.
            Assert.NotEqual(0, anzahl[FormConnectorEnum.CAN_NODE_FAILURE_SENSOR]);
        }

        [Fact]
        public async Task CanNode_KegSwitchAndMaxCleaner_ChangesReachTheFile()
        {
            string datei = TestModuleFile.Create("d4fwmc");
            DataLoader loader = TestModuleFile.Open(datei);
            await KnotenAsync(CircuitBoardTypeEnum.UMSCHALTER, CircuitBoardTypeEnum.REINIGUNG);
            List<CanNode> knoten = loader.GetCanNodeCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr());
            KegSwitcher fw = knoten.Select(k => loader.GetKegSwitcherCtl().GetKegSwitch(k)).Single(x => x != null);
            MaxCleaner mc = knoten.Select(k => loader.GetMaxCleanerCtl().GetMaxCleaner(k)).Single(x => x != null);

            // Both masks open as popups of the CAN node mask (TaltanorPopupFenster starts them so).
            var fwMaske = new UcKegSwitchViewModel(fw);
            fwMaske.StartenAlsPopup(fwMaske.PopupKnoten);
            fwMaske.NmMaxVentAttempts = "3";
            Assert.True(fwMaske.SaveDataAndNotify());
            var mcMaske = new UcMaxCleanerViewModel(mc);
            mcMaske.StartenAlsPopup(mcMaske.PopupKnoten);
            mcMaske.NmWaterSafetyTimeMinutes = "7";
            mcMaske.DrpLyeCleaningFunction = mcMaske.LyeItems.Last();
            Assert.True(mcMaske.SaveDataAndNotify());

            Wiedereroeffnen(datei);
            loader = DataLoaderFactory.Instance.GetDataLoader();
            knoten = loader.GetCanNodeCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr());
            Assert.Equal(3, knoten.Select(k => loader.GetKegSwitcherCtl().GetKegSwitch(k)).Single(x => x != null).MaxVentAttempts);
            mc = knoten.Select(k => loader.GetMaxCleanerCtl().GetMaxCleaner(k)).Single(x => x != null);
            Assert.Equal(7, mc.WaterSafetyTimeMinutes);
            Assert.Equal(mcMaske.LyeItems.Last().Id, mc.LyeCleaningFunction);
        }

        [Fact]
        public async Task AutoCleaningProgram_WithATapLine_IsSavedIntoTheModuleFile()
        {
            string datei = TestModuleFile.Create("d4reinigung");
            TestModuleFile.Open(datei);
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            try
            {
                await KnotenAsync(CircuitBoardTypeEnum.VENTILBOARD);
                Assert.NotNull(await NeuAsync<UcValvesViewModel>(FormConnectorEnum.VALVES_AND_TAPS, m => Valve(m, ValveTypeEnum.CALL)));
                DBKey key = await NeuAsync<UcAutoCleaningProgramViewModel>(FormConnectorEnum.AUTOCLEANING_PROGRAM, m => m.EdtName = "Programm");
                Assert.NotNull(key);

                // The tap's line is added to the program with the values of the line dialog.
                var maske = Maske<UcAutoCleaningProgramViewModel>(FormConnectorEnum.AUTOCLEANING_PROGRAM, out ButtonMenue menue);
                maske.Starten(menue.AlleKacheln.First(k => key.Equals(k.DbKey)).Knoten);
                FrmSelectSmartProduct.FesteAuswahlListe = new[] { 0 };
                FrmAutoCleaningTapline.FesteEingabe = "alle;0=2,5;4=3";
                try
                {
                    await maske.BtnNewBeverageLineAsync();
                }
                finally
                {
                    FrmSelectSmartProduct.FesteAuswahlListe = null;
                    FrmAutoCleaningTapline.FesteEingabe = null;
                }
                maske.DrpFlushMedium = maske.FlushMediumItems.Last();
                int spuelmittel = maske.DrpFlushMedium.Id;
                Assert.True(await maske.SpeichernAsync());

                Wiedereroeffnen(datei);
                maske = Maske<UcAutoCleaningProgramViewModel>(FormConnectorEnum.AUTOCLEANING_PROGRAM, out menue);
                maske.Starten(menue.AlleKacheln.First(k => key.Equals(k.DbKey)).Knoten);
                Assert.Equal("Programm", maske.EdtName);
                Assert.Equal(spuelmittel, maske.DrpFlushMedium.Id);
                AutoCleaningProgramTaplines leitung = Assert.Single(maske.Taplines).Item;
                Assert.Equal(25, leitung.WaterPreFlushMultiplicator10);
                Assert.Equal(3, leitung.LyePushingMaxRepeat);
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }
        }

        [Fact]
        public Task SensorAndFailureInput_DuplicatedFromAnotherModuleOfTheDomain_ReachTheFile() => Sitzung.Dispatch(async () =>
        {
            // Two modules in one CAN domain; module 2 has a compressor board with its sensor and failure inputs.
            string datei = TestModuleFile.Create("d4duplikat", 2);
            TestModuleFile.Open(datei, 2);
            await KnotenAsync(CircuitBoardTypeEnum.KOMPRESSORMANAGEMENT);
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            DataLoader loader = TestModuleFile.Open(datei, 1);
            Assert.Equal(1, DataLoaderFactory.Instance.GetActiveModuleNr());
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            // The entry of module 2 is taken in the domain tiles' popup, as a double click takes it.
            TaltanorPopupFenster.Automatik = (_, popup) =>
            {
                ((UcDomainCanNodeEntitysViewModel)popup).Uebernehmen("02", 0);
                return Task.CompletedTask;
            };
            try
            {
                foreach (FormConnectorEnum fce in new[] { FormConnectorEnum.CAN_NODE_SENSOR, FormConnectorEnum.CAN_NODE_FAILURE_SENSOR })
                {
                    MaskeViewModel maske = Maske<MaskeViewModel>(fce, out ButtonMenue menue);
                    await maske.NeuCommand.ExecuteAsync(null);
                    Assert.True(maske.DuplikatSichtbar);
                    await maske.DuplikatCommand.ExecuteAsync(null);
                    Assert.Single(menue.AlleKacheln, k => k.DbKey != null);
                }
            }
            finally
            {
                TaltanorPopupFenster.Automatik = null;
                Dialog.FesteAntwort = null;
            }

            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            loader = TestModuleFile.Open(datei, 1);
            Assert.Single(loader.GetCanSensorCtl().GetReservoir().GetSmartProducts((short)1));
            Assert.Single(loader.GetCanFailureInputCtl().GetReservoir().GetSmartProducts((short)1));
            return true;
        }, System.Threading.CancellationToken.None);

        [Fact]
        public Task Sensor_SubscriberTakenLocal_TakesABoardTwice() => Sitzung.Dispatch(async () =>
        {
            // Module 1 has boards with inputs; module 2 shares its compressor board's sensor, which
            // module 1 takes as a subscriber.
            string datei = TestModuleFile.Create("d4abonnent", 2);
            TestModuleFile.Open(datei, 1);
            await KnotenAsync(CircuitBoardTypeEnum.ZÄHLER_SENSOREN, CircuitBoardTypeEnum.KOMBIBOARD_16);
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            TestModuleFile.Open(datei, 2);
            // The domain offers module 1's boards; a new board is made instead.
            FrmAskNewDomainElement.FesteAuswahl = -2;
            try
            {
                await KnotenAsync(CircuitBoardTypeEnum.KOMPRESSORMANAGEMENT);
            }
            finally
            {
                FrmAskNewDomainElement.FesteAuswahl = null;
            }
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            TestModuleFile.Open(datei, 1);
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            TaltanorPopupFenster.Automatik = (_, popup) =>
            {
                ((UcDomainCanNodeEntitysViewModel)popup).Uebernehmen("02", 0);
                return Task.CompletedTask;
            };
            try
            {
                UcCanSensorViewModel maske = Maske<UcCanSensorViewModel>(FormConnectorEnum.CAN_NODE_SENSOR, out ButtonMenue menue);
                await maske.NeuCommand.ExecuteAsync(null);
                await maske.DuplikatCommand.ExecuteAsync(null);
                ButtonKachel kachel = Assert.Single(menue.AlleKacheln, k => k.DbKey != null);
                await menue.AuswaehlenAsync(kachel, true);
                Assert.Null(maske.DrpCircuitBoard);

                // Taken local, it gets a board of its own; the user chooses one, then another.
                maske.DrpShare = maske.ShareItems.First(x => x.Id == (int)ShareMode.LOCAL);
                maske.DrpCircuitBoard = maske.CircuitBoards.First();
                maske.DrpCircuitBoard = maske.CircuitBoards.Last();
                Assert.Same(maske.CircuitBoards.Last(), maske.DrpCircuitBoard);
            }
            finally
            {
                TaltanorPopupFenster.Automatik = null;
                Dialog.FesteAntwort = null;
            }
            return true;
        }, System.Threading.CancellationToken.None);

        [Fact]
        public Task BeverageLine_NewWithItsValve_AndRowEdits_ReachTheFile() => Sitzung.Dispatch(async () =>
        {
            string datei = TestModuleFile.Create("d4leitung");
            TestModuleFile.Open(datei);
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            try
            {
                await KnotenAsync(CircuitBoardTypeEnum.VENTILBOARD);
                var maske = Maske<UcBeverageLinesViewModel>(FormConnectorEnum.BEVERAGE_LINES, out _);
                Assert.Empty(maske.Zeilen);
                await maske.NeuCommand.ExecuteAsync(null);
                maske.RdbtnTap = true;
                // The line's valve is made in the valve mask's popup, saved there as the user saves it.
                TaltanorPopupFenster.Automatik = async (_, popup) => Assert.True(await popup.SpeichernAsync());
                try
                {
                    await maske.BtnAddValveAsync();
                }
                finally
                {
                    TaltanorPopupFenster.Automatik = null;
                }
                maske.TxtLineLength = "2,5";
                Assert.True(await maske.SpeichernAsync());
                Assert.Single(maske.Zeilen);

                // Row edits: the name (renames all parts of the line) and the diameter.
                try
                {
                    Dialog.FesteEingabe = "Linie A";
                    await maske.ZelleDoppelklickAsync(0, UcBeverageLinesViewModel.ciName);
                    Dialog.FesteEingabe = "8";
                    await maske.ZelleDoppelklickAsync(0, UcBeverageLinesViewModel.ciLineDiameter);
                }
                finally
                {
                    Dialog.FesteEingabe = null;
                }

                Wiedereroeffnen(datei);
                maske = Maske<UcBeverageLinesViewModel>(FormConnectorEnum.BEVERAGE_LINES, out _);
                LeitungsZeile zeile = Assert.Single(maske.Zeilen);
                Assert.Equal("Linie A", zeile.Text[UcBeverageLinesViewModel.ciName]);
                Assert.Equal("Linie A", zeile.Leitung.Valve.Name);
                Assert.Equal("2.5", zeile.Text[UcBeverageLinesViewModel.ciLineLength]);
                Assert.Equal("8", zeile.Text[UcBeverageLinesViewModel.ciLineDiameter]);

                await maske.ZelleDoppelklickAsync(0, UcBeverageLinesViewModel.ciDeleteBeverageLine);
                Assert.Empty(maske.Zeilen);
                Assert.Empty(DataLoaderFactory.Instance.GetDataLoader().GetValveCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()));
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }
            return true;
        }, System.Threading.CancellationToken.None);
    }
}
