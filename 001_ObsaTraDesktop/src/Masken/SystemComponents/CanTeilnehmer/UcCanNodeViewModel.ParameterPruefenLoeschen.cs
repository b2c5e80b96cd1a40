/*
 * Builds the parameter grid of a CAN node mask. It has one row per kind of slot: flow counters,
 * valves, retrieval signals, empty indicators, failure inputs, temperature sensors, sensors,
 * scales, door signals and device keys. Each cell shows whether its slot is used by the active
 * module or by another module, and whether it is blocked, invalid or disabled. The file also fills
 * the DIP switch display and handles change detection, validation, saving and deletion, including
 * deleting several selected boards at once. UpdateData copies the editor fields into
 * cloneCircuitBoard, which DataChanged then compares with oldCircuitBoard, and _vorGespeichert
 * hands the result of an early asynchronous save to SaveData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObsaTra.Model;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model.Data;
using ObsaTra.Model.Components;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;
using ObsaTra.Model.Domain;
using ObsaTra.DataManager;


namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer
{
    public partial class UcCanNodeViewModel : MaskeViewModel
    {
        /// <summary>
        /// Rebuilds ParameterZeilen from scratch. In new-creation mode every row gets its header
        /// and count but no cells. Otherwise slots 1 to the board's quantity are matched by number,
        /// and a missing slot yields an empty cell.
        /// </summary>
        private void FillParameterKnz(CircuitBoard cb)
        {
            // Rows are appended below, so without clearing first a second call would duplicate
            // every row.
            ParameterZeilen.Clear();

            var dataLoader = GetDataLoader();
            var domMan = dataLoader.GetDomainManager();
            var neuAnlageModus = NeuAnlageModus;

            var cn = cb.CanNode;

            var fcZeile = new ParameterZeile(Ausgabetexte.FlowCounter, Anzahl(cb.FlowCounterQuantity));
            if (!neuAnlageModus)
            {
                var fcs = domMan.GetDomainFlowCounters(cn);
                for (var nr = 1; nr <= cb.FlowCounterQuantity; nr++)
                {
                    fcZeile.Kaestchen.Add(PruefeGesperrt(Element(fcs.Find(x => x.Number == nr)), cb, new FlowCounter(cn, nr)));
                }
            }
            ParameterZeilen.Add(fcZeile);

            var vaZeile = new ParameterZeile(Ausgabetexte.Valves, Anzahl(cb.ValvesQuantity));
            // The list stays null in new-creation mode, which is safe because both loops that read
            // it, this one and the retrieval-signal loop, run only when not in that mode.
            var valves = neuAnlageModus ? null : domMan.GetDomainValves(cn);
            if (!neuAnlageModus)
            {
                for (var nr = 1; nr <= cb.ValvesQuantity; nr++)
                {
                    var va = valves.Find(x => x.Number == nr);
                    var kna = Element(va);
                    // Only call valves are checked for a blocked address; other types
                    // and empty slots are shown as they are.
                    if (va != null && va.Type == ValveTypeEnum.CALL)
                    {
                        kna = PruefeGesperrt(kna, cb, new Valve(cn, nr));
                    }
                    vaZeile.Kaestchen.Add(kna);
                }
            }
            ParameterZeilen.Add(vaZeile);

            var rrZeile = new ParameterZeile(Ausgabetexte.RetrievalSignals, Anzahl(cb.RetrievalSignalQuantity));
            if (!neuAnlageModus)
            {
                for (var nr = 1; nr <= cb.RetrievalSignalQuantity; nr++)
                {
                    // A retrieval signal reads the valve with the same number, so retrieval
                    // signals share their numbering with valves.
                    var va = valves.Find(x => x.Number == nr);
                    var dkna = MuxValve.GetRetrievalSignalDisplayState(va);
                    KnzKaestchen k;
                    switch (dkna)
                    {
                        case RetrievalSignalDisplayState.NO_VALVE:
                        case RetrievalSignalDisplayState.CALL:
                            k = PruefeGesperrt(Element(va), cb, new Valve(cn, nr));
                            break;
                        // A valve of another type shows "=" without a frame, the same look PruefeGesperrt gives
                        // a blocked address that is not in use.
                        case RetrievalSignalDisplayState.OTHER_TYPE:
                            k = Element(null);
                            k.Text = "=";
                            k.Rahmen = false;
                            break;
                        default:
                            // Any display state other than the three handled above stops the grid
                            // build with an exception.
                            throw new NotSupportedException();
                    }
                    rrZeile.Kaestchen.Add(k);
                }
            }
            ParameterZeilen.Add(rrZeile);

            var esZeile = new ParameterZeile(Ausgabetexte.EmptyIndicator, Anzahl(cb.EmptyIndicatorsQuantity));
            if (!neuAnlageModus)
            {
                // Subscriber entries are filtered out, so only the node's own empty indicators
                // fill the cells.
                var ei = domMan.GetDomainEmptyIndicators(cn, cn.BusId, false).Where(x => !x.IsSubscriber).ToList();
                for (var nr = 1; nr <= cb.EmptyIndicatorsQuantity; nr++)
                {
                    esZeile.Kaestchen.Add(PruefeGesperrt(Element(ei.Find(x => x.Number == nr)), cb, new EmptyIndicator(cn, nr)));
                }
            }
            ParameterZeilen.Add(esZeile);

            var iaZeile = new ParameterZeile(Ausgabetexte.CanFailureInput, Anzahl(cb.ReportInputsQuantity));
            if (!neuAnlageModus)
            {
                for (var nr = 1; nr <= cb.ReportInputsQuantity; nr++)
                {
                    // Failure inputs are looked up per module, bus and number through their
                    // controller rather than the domain manager, and disabled ones are greyed out
                    // below.
                    var f = dataLoader.GetCanFailureInputCtl().GetCanFailureInputByBus(cb.ModuleNr, cn.BusId, nr);
                    var k = Element(f);
                    if (f != null && f.Disabled)
                    {
                        k.Deaktiviert();
                    }

                    iaZeile.Kaestchen.Add(k);
                }
            }
            ParameterZeilen.Add(iaZeile);

            var isTempZeile = new ParameterZeile(Ausgabetexte.TemperatureSensors, Anzahl(cb.TempSensorsQuantity));
            // Without a temperature sensor controller the row is still added, but hidden and
            // without cells.
            var isTempSensorsVisible = dataLoader.GetCanTempSensorCtl() != null;
            isTempZeile.Sichtbar = isTempSensorsVisible;
            if (!neuAnlageModus && isTempSensorsVisible)
            {
                for (var nr = 1; nr <= cb.TempSensorsQuantity; nr++)
                {
                    isTempZeile.Kaestchen.Add(Element(dataLoader.GetCanTempSensorCtl().GetCanTempSensorByBus(cb.ModuleNr, cn.BusId, nr)));
                }
            }
            ParameterZeilen.Add(isTempZeile);

            var isSensorsVisible = dataLoader.GetCanSensorCtl() != null;
            // The column count comes from the slot list for the board type, which need not equal
            // SensorsQuantity.
            var sensors = MuxCircuitBoard.GetSensorSlots(cb.CircuitBoardEnum, cb.SensorsQuantity).Count;
            var isZeile = new ParameterZeile(Ausgabetexte.Sensors, Anzahl(sensors));
            isZeile.Sichtbar = isSensorsVisible;
            if (!neuAnlageModus & isSensorsVisible)
            {
                
                var cs = domMan.GetDomainCanSensors(cb.ModuleNr, cn.BusId).Where(x => !x.IsSubscriber).ToList();
                // Iterates the sorted union of the board's slots and the numbers of existing
                // sensors, so a sensor on a number outside the slot list still gets a cell. For
                // example, slots {1, 2, 4} and a sensor at 3 give cells 1, 2, 3 and 4. Numbers
                // below 1 or above KnzSpalten are skipped.
                foreach (var nr in MuxCircuitBoard.GetSensorSlots(cb.CircuitBoardEnum, cb.SensorsQuantity)
                    .Union(cs.Select(x => x.Number)).OrderBy(x => x).ToList())
                {
                    if (nr < 1 || nr > KnzSpalten)
                    {
                        continue;
                    }
                    var sensor = cs.FirstOrDefault(x => x.Number == nr);
                    var k = Element(sensor);
                    // The column is set explicitly so gaps in the slot numbers stay visible: slots
                    // {1, 3} put cells in columns 1 and 3, not 1 and 2.
                    k.Spalte = nr;
                    if (sensor != null)
                    {
                        // The allowed numbers depend on the board type, the sensor quantity and
                        // the sensor's main type. A sensor on any other number turns red and gets
                        // a hint that lists the allowed numbers, for example " (1, 2)", or no list
                        // when none are allowed.
                        var erlaubteNummern = MuxCircuitBoard.GetSensorNumbers(cb.CircuitBoardEnum, cb.SensorsQuantity, MuxCanSensor.GetMainType(sensor.SensorTypeEnum));
                        if (!erlaubteNummern.Contains(nr))
                        {
                            k.Rot = true;
                            k.Hinweis(Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.Number) + 
                                (erlaubteNummern.Count == 0 ? "" : $" ({string.Join(", ", erlaubteNummern)})"));
                        }
                        if (sensor.Disabled)
                        {
                            k.Deaktiviert();
                        }
                    }
                    isZeile.Kaestchen.Add(k);
                }
            }
            ParameterZeilen.Add(isZeile);

            var caZeile = new ParameterZeile(Ausgabetexte.Scales, Anzahl(cb.ScalesQuantity));
            if (!neuAnlageModus)
            {
                for (var nr = 1; nr <= cb.ScalesQuantity; nr++)
                {
                    caZeile.Kaestchen.Add(Element(dataLoader.GetScaleCtl().GetScaleByBus(cb.ModuleNr, cn.BusId, nr)));
                }
            }
            ParameterZeilen.Add(caZeile);

            var euZeile = new ParameterZeile(Ausgabetexte.DoorSignals, Anzahl(cb.ScaleDoorSensorsQuantity));
            if (!neuAnlageModus)
            {
                var es = domMan.GetDomainScaleDoorSensors(cn);
                for (var nr = 1; nr <= cb.ScaleDoorSensorsQuantity; nr++)
                {
                    euZeile.Kaestchen.Add(PruefeGesperrt(Element(es.Find(x => x.Number == nr)), cb, new ScaleDoorSensor(cn, nr)));
                }
            }
            ParameterZeilen.Add(euZeile);

            var dtZeile = new ParameterZeile(Ausgabetexte.DeviceKey, Anzahl(cb.KeyQuantity));
            if (!neuAnlageModus)
            {
              
                var keyCtl = dataLoader.GetKeyCtl();
                var keys = keyCtl.GetKeys(cb.ModuleNr, cn, MuxKey.GetValidKeyTypeEnums());

                // When there are more keys than columns, the last column becomes a "…"
                // placeholder. If KnzSpalten were 16 and KeyQuantity 20, cells 1 to 15 are filled
                // and the placeholder's tooltip reads "<DeviceKey> 16 - 20".
                bool hatMehr = cb.KeyQuantity > KnzSpalten;
                int anzahl = hatMehr ? KnzSpalten - 1 : cb.KeyQuantity;

                for (var nr = 1; nr <= anzahl; nr++)
                {
                    // Keys are matched by SequenceNumber, and the cell shows the module the key
                    // belongs to.
                    dtZeile.Kaestchen.Add(ElementByModule(keys.Find(x => x.SequenceNumber == nr)?.ModuleNr));
                }
                if (hatMehr)
                {
                    KnzKaestchen platzhalter = ElementByModule(null);
                    platzhalter.Text = "…";
                    platzhalter.Rahmen = false;
                    platzhalter.Tooltip = $"{Ausgabetexte.DeviceKey} {anzahl + 1} - {cb.KeyQuantity}";
                    dtZeile.Kaestchen.Add(platzhalter);
                }
            }
            ParameterZeilen.Add(dtZeile);

            // Gives every cell still in column 0 the column after the previous cell. Cells already
            // placed, such as sensors at 1 and 3, keep their column, and numbering continues after
            // them.
            foreach (var pz in ParameterZeilen)
            {
                int nachrueckSpalte = 1;
                foreach (var kk in pz.Kaestchen)
                {
                    if (kk.Spalte == 0)
                    {
                        kk.Spalte = nachrueckSpalte;
                    }
                    nachrueckSpalte = kk.Spalte + 1;
                }
            }

            FillParameterSw1Sw2(cb);
            // The keg buttons appear only for the 3141 barrel switcher and only when the data
            // loader's major version is 65 or higher.
            KegButtonsVisible = MuxCanNode.IsBarrelSwitcherKeg3141(cb.CircuitBoardEnum) && DataLoaderFactory.Instance.GetMajorVersion() >= 65;
            // ParameterText is announced after the rows and the DIP fields are rebuilt, so the
            // view reads the finished state.
            OnPropertyChanged(nameof(ParameterText));
        }
        /// <summary>
        /// A null address gives an empty cell; otherwise the cell depends on the address's
        /// ModuleNr.
        /// </summary>
        private KnzKaestchen Element(SmartCanAddress smartProduct)
        {
            short? nr = smartProduct?.ModuleNr;
            return ElementByModule(nr);
        }
        /// <summary>
        /// Without a module number the cell is left as constructed. A filled circle marks the
        /// active module, and a square with a "Module:n" tooltip marks any other module.
        /// </summary>
        private KnzKaestchen ElementByModule(short? moduleNr)
        {
            var k = new KnzKaestchen();
            if (moduleNr != null)
            {
                if ((int?)moduleNr == GetActModuleNr())
                {
                    k.Text = "⬤";
                }
                else
                {
                    k.Text = "◼";
                    k.Tooltip = $"Module:{moduleNr}";
                }
            }
            return k;
        }
        /// <summary>
        /// Applies only to blocked addresses. A cell whose text is a single space turns into "="
        /// without a frame, and any other cell is marked red. Unblocked cells come back unchanged.
        /// </summary>
        private static KnzKaestchen PruefeGesperrt(KnzKaestchen k, CircuitBoard circuitBoard, SmartCanAddress checkBlocked)
        {
            if (circuitBoard.IsAddressBlocked(checkBlocked))
            {
                if (k.Text == " ")
                {
                    k.Text = "=";
                    k.Rahmen = false;
                }
                else
                {
                    k.Rot = true;
                }
            }
            return k;
        }
        /// <summary>
        /// SwitcherVisible follows the board's DIP1/DIP2 support. The labels are set only for the
        /// three display cases; any other case leaves them as they were.
        /// </summary>
        private void FillParameterSw1Sw2(CircuitBoard cb)
        {
            SwitcherVisible = MuxCanNode.SupportsDip1Dip2(cb.CircuitBoardEnum);
            var s = cb.CanNode.CanNodeStateInfo;
            var count = 0;
            // The max cleaner and the 3141 barrel switcher share one fill routine and differ only
            // in the texts they pass.
            var amv = MuxCanNode.GetDipDisplayCase(cb);
            switch (amv)
            {
                case ObsaTra.Model.DipDisplayCase.MAX_CLEANER:
                   FillMaxCleanerDips(s,
                        Ausgabetexte.MaxCleaner_Sw1_Dip1_On, Ausgabetexte.MaxCleaner_Sw1_Dip1_Off,
                        Ausgabetexte.MaxCleaner_Sw1_Dip2_On, Ausgabetexte.MaxCleaner_Sw1_Dip2_Off,
                        Ausgabetexte.MaxCleaner_Sw2_Dip1_On, Ausgabetexte.MaxCleaner_Sw2_Dip1_Off,
                        Ausgabetexte.MaxCleaner_Sw2_Dip2_On, Ausgabetexte.MaxCleaner_Sw2_Dip2_Off);
                    break;
                case ObsaTra.Model.DipDisplayCase.BARREL_SWITCHER_3141:
                    FillMaxCleanerDips(s,
                        Ausgabetexte.Barrel_Switcher_3141_Sw1_Dip1_On, Ausgabetexte.Barrel_Switcher_3141_Sw1_Dip1_Off,
                        Ausgabetexte.Barrel_Switcher_3141_Sw1_Dip2_On, Ausgabetexte.Barrel_Switcher_3141_Sw1_Dip2_Off,
                        Ausgabetexte.Barrel_Switcher_3141_Sw2_Dip1_On, Ausgabetexte.Barrel_Switcher_3141_Sw2_Dip1_Off,
                        Ausgabetexte.Barrel_Switcher_3141_Sw2_Dip2_On, Ausgabetexte.Barrel_Switcher_3141_Sw2_Dip2_Off);
                    break;
                case ObsaTra.Model.DipDisplayCase.BASE_LOAD_SWITCHER:
                    // On the base load switcher, bits 43/44 set the compressor count. A count of
                    // 3, for example, gives the output list "1+2+3". Bits 45/46 set the switching
                    // time in minutes, and the second DIP labels stay blank.
                    PbxSw1 = Dip(s.Bit43, s.Bit44);
                    count = MuxBaseLoadSwitcher.GetCompressorCount(s.Bit43, s.Bit44);
                    LblSw1Dip1 = Ausgabetexte.CompressorCount;
                    LblSw1Dip1Info = string.Format(V2Texte.MK_KompressorAusgang, count, string.Join("+", Enumerable.Range(1, count)));
                    LblSw1Dip2 = LblSw1Dip2Info = string.Empty;
                    PbxSw2 = Dip(s.Bit45, s.Bit46);
                    LblSw2Dip1 = Ausgabetexte.BaseLoadSwitchingTime;
                    LblSw2Dip1Info = $"{MuxBaseLoadSwitcher.GetSwitchingTimeMinutes(s.Bit45, s.Bit46)} {Ausgabetexte.Minutes}";
                    LblSw2Dip2 = LblSw2Dip2Info = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Maps two switch bits to a state key, with the first argument as the first position. For
        /// example, true and false give "DIP_ON_OFF".
        /// </summary>
        private static string Dip(bool a, bool b) => a ? (b ? "DIP_ON_ON" : "DIP_ON_OFF") : (b ? "DIP_OFF_ON" : "DIP_OFF_OFF");


        /// <summary>
        /// Copies the editor fields into the clone. DataChanged calls it before comparing. Auto
        /// cleaning is stored only when the board type supports it, and a missing address becomes
        /// int.MinValue.
        /// </summary>
        protected override void UpdateData()
        {
            if (cloneCircuitBoard == null)
            {
                return;
            }
            // zuerst die Änderungen in die CanNodeClone speichern...
            var node = cloneCircuitBoard.CanNode;
            node.AutoCleaning = MuxCanNode.SupportsAutoCleaning(cloneCircuitBoard.CircuitBoardEnum) && ChkAutoCleaning;
            node.NodeInactive = !ChkNodeActive;
            node.BusId = DrpAddress?.Id ?? int.MinValue;
            node.Description = EdtDescription;
            circuitBoardCtl.SetTermination(cloneCircuitBoard, ChkIsTerminated);
            // The new-node state is initialised only in new-creation mode, after termination has
            // been set on the clone.
            if (NeuAnlageModus)
            {
                circuitBoardCtl.InitNewNodeState(cloneCircuitBoard, ChkIsTerminated);
            }
            if (node.IsDisplay())
            {
                var disp = cloneCircuitBoard.CanDisplay;
                if(disp != null)
                {
                    disp.KeyMode = DrpKeyMode?.Id ?? disp.KeyMode;
                    disp.SetText(EdtZeile1 ?? "", 0);
                    disp.SetText(EdtZeile2 ?? "", 1);
                    disp.SetText(EdtZeile3 ?? "", 2);
                }
            }
            else
            {
                // A node that is not a display has its display data cleared, so stale display
                // settings do not stay on the clone.
                cloneCircuitBoard.SetCanDisplay(null);
            }
        }

        public override bool DataChanged()
        {
            if(cloneCircuitBoard == null)
            {
                return false;
            }
            // A duplicate and the firmware line, fill container and tuning flags count as changes
            // before the DoNotTouch check, so they are reported even for untouchable nodes.
            if(crtDuplicat)
            {
                return true;
            }
            if(fwLineChanged || fillContainerChanged || tuningChanged)
            {
                return true;
            }
            // Returns before UpdateData, so the editor fields are never written into a DoNotTouch
            // clone.
            if (cloneCircuitBoard.CanNode.DoNotTouch)
            {
                return false;
            }
            UpdateData();
            if (!cloneCircuitBoard.Equals(oldCircuitBoard))
            {
                return true;
            }
            // The tap pool counts only while visible. No selection compares as int.MinValue
            // against the stored tapPoolId.
            if(this.TapPoolVisible && (this.DrpTapPool == null ? int.MinValue : this.DrpTapPool.Id) != this.tapPoolId)
            {
                return true;
            }
            return this.pressureSensorSwitchingThresholdChanged;
        }

        /// <summary>
        /// Validates the clone and shows the messages. With no clone there is nothing to check, so
        /// it counts as valid.
        /// </summary>
        protected override bool DataValid()
        {
            if (cloneCircuitBoard == null)
            {
                return true;
            }
            var mc = new TaltanorMessageContainer(nameof(UcCanNodeViewModel));
            new CircuitBoardValidator().Validate(cloneCircuitBoard, mc);
            // When the domain is in use and domain messages are ignored, domain validation runs
            // into a throwaway container, and each message it produces is removed from the real
            // container by matching text.
            if (GetDataLoader().GetDomainManager().UseDomain(GetActModuleNr()) && ignoreDomMessages)
            {
                var mcDummy = new TaltanorMessageContainer(nameof(UcCanNodeViewModel));
                new DomainValidator().ValidateCanNode(cloneCircuitBoard.CanNode, mcDummy);
                foreach(var m in mcDummy.Messages)
                {
                    mc.RemoveMessage(m.MessageText);
                }
            }
            // The barrel switcher check treats an empty description as "" and a missing line count
            // as 0.
            new CircuitBoardValidator().CheckBarrelSwitcher(mc, cloneCircuitBoard, EdtBarrelLineDescription ?? "", Convert.ToInt32((this.EdtBarrelLineCount ?? 0)));
            TaltanorMessageContainer = mc;
            SetHeaderInfo(mc, cloneCircuitBoard);
            HighlightInvalidControls(mc);
            // Errors decide the result; the messages are still stored and highlighted either way.
            return !mc.HasError();
        }

        /// <summary>
        /// Saves early and keeps the outcome, so the next SaveData returns it instead of saving a
        /// second time.
        /// </summary>
        protected override async Task VorSpeichernAsync()
        {
            bool erfolg = await SaveDataIntern();
            _vorGespeichert = erfolg;
        }

        /// <summary>
        /// The stored outcome is used once and then reset to null, so a later call saves again.
        /// Without a stored outcome the asynchronous save is waited on synchronously.
        /// </summary>
        public override bool SaveData()
        {
            if (_vorGespeichert is bool gesp)
            {
                _vorGespeichert = null;
                return gesp;
            }
            return SaveDataIntern().GetAwaiter().GetResult();
        }

        private async Task<bool> SaveDataIntern()
        {
            // Without a CAN node controller nothing is saved, and the save reports failure.
            if (canNodeCtl == null)
            {
                return false;
            }

            // The whole save (check, core record, special data, follow-ups and tiles) runs in
            // SaveAsync.
            return await SaveAsync();
        }

        protected override async Task DeleteDataAsync()
        {
            // Delete does nothing without a form connector, with an unknown connector, without a
            // clone, or in new-creation mode.
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneCircuitBoard == null || NeuAnlageModus)
            {
                return;
            }

            if (IsMultiselectActive())
            {
                await DeleteMultiselectCircuitBoardsAsync();
                return;
            }

            var ok = false;
            // The delete mode decides what happens. The two blocked modes only show an info and
            // return. The other two ask first, and because of && they delete the node alone or the
            // whole board only after the user confirms.
            switch (circuitBoardCtl.GetDeleteMode(cloneCircuitBoard))
            {
                case CircuitBoardDeleteMode.BLOCKED_MDB_SLAVE:
                    await FormUtils.ShowInfoAsync(Ausgabetexte.CanNodeDeleteMdbSlave);
                    return;
                case CircuitBoardDeleteMode.BLOCKED_USED_IN_MODULE:
                    await FormUtils.ShowInfoAsync(Ausgabetexte.CanNodeDeleteUsedInModule);
                    return;
                case CircuitBoardDeleteMode.LOCAL_CAN_NODE_ONLY:
                    ok = await FormUtils.AskDeleteAsync(Ausgabetexte.CanNode, canNodeCtl, cloneCircuitBoard.CanNode)
                        && canNodeCtl.Delete(cloneCircuitBoard.CanNode);
                    break;
                case CircuitBoardDeleteMode.CIRCUIT_BOARD:
                    ok = await FormUtils.AskDeleteAsync(Ausgabetexte.Device, circuitBoardCtl, cloneCircuitBoard)
                        && circuitBoardCtl.Delete(cloneCircuitBoard);
                    break;
            }
            // After a successful delete the board list is rebuilt, the clone is dropped so no
            // edits remain, its tiles are removed and the deletion is reported.
            if (ok)
            {
                circuitBoardCtl.RebuildCircuitBoards();
                cloneCircuitBoard = null;
                RemoveTaltanorButtons();
                DatenGespeichertMelden();
            }
        }

        protected override bool MehrfachauswahlErlaubt => true;

        /// <summary>
        /// Resolves each selected tile to its circuit board, whether the tile holds a board or a
        /// node, and skips tiles without a board. The two lists stay index-aligned, so boards[i]
        /// belongs to buttons[i].
        /// </summary>
        private List<MultiselectDeleteEntry> GetMultiselectDeleteEntries()
        {
            var boards = new List<CircuitBoard>();
            var buttons = new List<ButtonKachel>();
            foreach (var cake in this.GetMultiselectButtons<SmartProduct>())
            {
                var node = (cake.Produkt as CircuitBoard)?.CanNode ?? cake.Produkt as CanNode;
                var board = node != null ? circuitBoardCtl.GetCircuitBoard(node, true) : null;
                if (board != null)
                {
                    boards.Add(board);
                    buttons.Add(cake);
                }
            }
            var entries = new List<MultiselectDeleteEntry>();
            for (var i = 0; i < boards.Count; i++)
            {
                var board = boards[i];
                var button = buttons[i];
                switch (circuitBoardCtl.GetDeleteMode(board))
                {
                    case CircuitBoardDeleteMode.CIRCUIT_BOARD:
                        entries.Add(new MultiselectDeleteEntry(button, circuitBoardCtl, board, null));
                        break;
                    case CircuitBoardDeleteMode.LOCAL_CAN_NODE_ONLY:
                        entries.Add(new MultiselectDeleteEntry(button, canNodeCtl, board.CanNode, null));
                        break;
                    case CircuitBoardDeleteMode.BLOCKED_MDB_SLAVE:
                        // An MDB slave whose master is also selected gets no entry of its own.
                        // Otherwise it is listed with the reason it is blocked.
                        if (boards.Any(x => x.CanNode.DBKey.Equals(board.MDB_CanNode_Master.DBKey)))
                        {
                            continue;
                        }
                        entries.Add(new MultiselectDeleteEntry(button, circuitBoardCtl, board, Ausgabetexte.DeleteBlockedMdbSlave));
                        break;
                    case CircuitBoardDeleteMode.BLOCKED_USED_IN_MODULE:
                        // A node used in a module is listed against the CAN node controller with
                        // its blocking reason.
                        entries.Add(new MultiselectDeleteEntry(button, canNodeCtl, board.CanNode, Ausgabetexte.DeleteBlockedUsedInModule));
                        break;
                }
            }
            return entries;
        }

        private async Task DeleteMultiselectCircuitBoardsAsync()
        {
            // The mask title combines the CAN node text with the number of selected entries.
            string maskenname = $"{Ausgabetexte.CanNode} - {string.Format(Ausgabetexte.EntriesSelected, this.GetMultiselectButtons<SmartProduct>().Count)}";
            var alterKey = FormConnector?.DBKey;
            var deleted = await DeleteMultiselectAsync(maskenname, GetMultiselectDeleteEntries());
            // Null means the user cancelled. An empty result still runs the rest, clearing the
            // clone and the selection state.
            if (deleted == null)
            {
                return; // Abbruch
            }

            // The board list is rebuilt and orphaned tiles are removed only when something was
            // actually deleted.
            if (deleted.Count > 0)
            {
                circuitBoardCtl.RebuildCircuitBoards();
                RemoveOrphanTaltanorButtons();
            }
            cloneCircuitBoard = null;
            // If the previously shown record can't be selected again, the mask is emptied and the
            // selection state is reapplied.
            if (!SelectAfterMultiselectDelete(alterKey))
            {
                TlpGlobalVisible = false;
                SetButtonFooter(false, false);
                SetHeaderInfo(null, null);
                ApplyMultiselectState();
            }
        }

        protected override void ApplyMultiselectState()
        {
            // The lock applies only while multiselect is active and at least one selected entry
            // can be deleted.
            ApplyMultiselectLock(IsMultiselectActive() && GetMultiselectDeleteEntries().Any(x => x.IsDeletable));
        }

        /// <summary>
        /// Removes every tile whose DbKey no longer resolves to a product in the reservoir. The
        /// tile list is copied first, so tiles can be removed while looping.
        /// </summary>
        private void RemoveOrphanTaltanorButtons()
        {
            var menue = this.Menue?.AlleKacheln.ToList() ?? new List<ButtonKachel>();
            foreach (var kachel in menue)
            {
                if (kachel.DbKey != null && circuitBoardCtl.GetReservoir().GetSmartProduct(kachel.DbKey, false) == null)
                {
                    this.Menue.KachelEntfernen(kachel);
                }
            }
        }
    }
}
