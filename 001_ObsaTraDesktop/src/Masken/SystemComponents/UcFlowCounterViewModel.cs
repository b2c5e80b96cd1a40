/*
 * Backs the edit form for one flow counter, either as a tile editor or as a popup opened for a
 * beverage line. LoadData puts a working copy in cloneFlowCounter, keeps the stored object in
 * SmartProductCompare for change detection, and keeps a snapshot in trackerStart for per-field
 * highlighting. DisplayData copies the working copy into the bound properties and fills the board,
 * number and template dropdowns. The change handlers write dropdown choices straight back into the
 * copy, while UpdateData pulls the text and checkbox fields just before validation or saving.
 * SaveData and DeleteDataAsync then write through FlowCounterCtl and refresh the menu tiles or the
 * form connector.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;
using Newtonsoft.Json;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcFlowCounterViewModel : MaskeViewModel
    {
        /// <summary>
        /// Working copy that every control edits; null means nothing is loaded, and most methods
        /// return early in that case.
        /// </summary>
        private FlowCounter cloneFlowCounter;

        private readonly FlowCounterCtl flowCounterCtl;
        private readonly FlowCounterTemplateCtl flowCounterTemplateCtl;
        private readonly CircuitBoardCtl circuitBoardCtl;

        /// <summary>
        /// Board node used by the previous FillDrpCircuitBoardNo call, so a board switch on a new
        /// counter can be detected.
        /// </summary>
        private CanNode lastSelectedCanNode;

        /// <summary>
        /// Created on the first DataValid call and reused after that.
        /// </summary>
        private CanNodeValidator canNodeValidator;

        /// <summary>
        /// Stored version used by DataChanged; it is null for new entries and after a failed or
        /// empty load.
        /// </summary>
        private FlowCounter SmartProductCompare;
        /// <summary>
        /// Snapshot taken in LoadData that the FeldVerfolgen lambdas compare against to mark
        /// changed fields.
        /// </summary>
        private FlowCounter trackerStart;


        /// <summary>
        /// Set only by the beverage-line constructor; LoadData and SaveData use it to read the
        /// counter from the line and hand it back.
        /// </summary>
        private readonly BeverageLine BeverageLine;
        private readonly bool beverageMode;

        public override FussArt Fuss
        {
            get { return FussArt.SpeichernAbbrechenLoeschen; }
        }

        public override (int, int) PopupGroesse => (678, 393);

        public bool PnlTapLayoutInfoVisible
        {
            get { return TapLayoutInfo.Count > 0; }
        }

        public int EdtNameMaxLength => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;
        public string LblName        => Ausgabetexte.Description;
        public string LblCircuitBoard => Ausgabetexte.CanNode;
        public string LblTyp          => Ausgabetexte.Typ;
        public string LblStatusAktiv  => Ausgabetexte.StatusAktiv;

        public ObservableCollection<CircuitBoard>           CircuitBoards      { get; } = new();
        public ObservableCollection<SelectorItem>           CircuitBoardNos    { get; } = new();
        public ObservableCollection<FlowCounterTemplate>    FlowCounterTemplates { get; } = new();
        public ObservableCollection<TapLayoutZeile>         TapLayoutInfo      { get; } = new();

        /// <summary>
        /// Each RangeValue holds the allowed limits from SysParams and the current value that
        /// DisplayData shows as text.
        /// </summary>
        private readonly RangeValue ImpulsesPerLiter = new RangeValue(SysParams.GetRange<Model.Range>("ImpulsesPerLiter"));
        private readonly RangeValue ThresholdLowImpPerSec = new RangeValue(SysParams.GetRange<Model.Range>("ThresholdLowImpPerSec"));
        private readonly RangeValue StopCorrectionImpulses = new RangeValue(SysParams.GetRange<Model.Range>("StopCorrectionImpulses"));

        public string LblImpulsesPerLiter      => ImpulsesPerLiter.Description;
        public string LblStopCorrectionImpulses => StopCorrectionImpulses.Description;
        public string LblThresholdLowImpPerSec  => ThresholdLowImpPerSec.Description;

        public string LblTresholdLowImpPerSecInfo => FormUtils.GetNumericRangeText(ThresholdLowImpPerSec.Min, ThresholdLowImpPerSec.Max, " Imp./sec");

        public string LblStopCorrectionImpulsesInfo => FormUtils.GetNumericRangeText(StopCorrectionImpulses.Min, StopCorrectionImpulses.Max, " " + Ausgabetexte.Impulses);

        [ObservableProperty]
        private bool _tlpTypParameterEnabled = true;

        [ObservableProperty]
        private bool _cmdNewCanTeilnehmerVisible = true;

        [ObservableProperty]
        private string _edtName;

        [ObservableProperty]
        private CircuitBoard? _drpCircuitBoard;

        [ObservableProperty]
        private SelectorItem? _drpCircuitBoardNo;

        [ObservableProperty]
        private FlowCounterTemplate? _drpTyp;

        [ObservableProperty]
        private string _nmImpulsesPerLiter;

        [ObservableProperty]
        private string _nmThresholdLowImpPerSec;

        [ObservableProperty]
        private string _nmStopCorrectionImpulses;

        [ObservableProperty]
        private bool _chkStatusAktiv;

        [ObservableProperty]
        private string _lblImpulsesPerLiterInfo;

        [ObservableProperty]
        private string _lblModulNumbers;

        [ObservableProperty]
        private bool _pnlModulNumbersVisible;

        [ObservableProperty]
        private bool _tlpGlobalVisible;

        public UcFlowCounterViewModel()
        {
            flowCounterCtl = GetDataLoader().GetFlowCounterCtl();
            flowCounterTemplateCtl = GetDataLoader().GetFlowCounterTemplateCtl();
            circuitBoardCtl = GetDataLoader().GetCircuitBoardCtl();

            // Starts from the global ImpulsesPerLiter range; OnDrpTypChanged narrows it to the
            // chosen template's limits.
            LblImpulsesPerLiterInfo = FormUtils.GetNumericRangeText(ImpulsesPerLiter.Min, ImpulsesPerLiter.Max, " Imp./l");

            // The name check reads the bound EdtName directly, while the other checks read
            // cloneFlowCounter, which only changes through UpdateData or the dropdown handlers.
            FeldVerfolgen("lblName", "edtName", () => EdtName != trackerStart?.Name);
            FeldVerfolgen("lblStatusAktiv", "chkStatusAktiv", () => (cloneFlowCounter?.State == 1) != (trackerStart?.State == 1));
            FeldVerfolgen("lblTyp", "drpTyp", () => Util.ToTechStringOrEmpty(cloneFlowCounter?.FlowCounterTemplate) != Util.ToTechStringOrEmpty(trackerStart?.FlowCounterTemplate));
            // Board and number are tracked as one field by joining the node's tech string with the
            // number.
            FeldVerfolgen("lblCircuitBoard", "drpCircuitBoard", () => Util.ToTechStringOrEmpty(cloneFlowCounter?.CanNode) + cloneFlowCounter?.Number != Util.ToTechStringOrEmpty(trackerStart?.CanNode) + trackerStart?.Number);
            FeldVerfolgen("lblImpulsesPerLiter", "nmImpulsesPerLiter", () => cloneFlowCounter?.ImpulsesPerLiter != trackerStart?.ImpulsesPerLiter);
            FeldVerfolgen("lblThresholdLowImpPerSec", "nmThresholdLowImpPerSec", () => cloneFlowCounter?.ThresholdLowImpPerSec != trackerStart?.ThresholdLowImpPerSec);
            FeldVerfolgen("lblStopCorrectionImpulses", "nmStopCorrectionImpulses", () => cloneFlowCounter?.StopCorrectionImpulses != trackerStart?.StopCorrectionImpulses);
        }

        public UcFlowCounterViewModel(BeverageLine beverageLine, bool newEntryMode) : this()
        {
            BeverageLine = beverageLine;
            beverageMode = true;
            NeuAnlageModus = newEntryMode;
            // A new entry gets a null key, because nothing is stored yet.
            PopupKnoten = new ObsaTra.Desktop.Menue.MenueKnoten(FormConnectorEnum.FLOW_COUNTER, newEntryMode ? null : BeverageLine.FlowCounter.DBKey);

            // A line that already has a valve but an unnamed counter gets the line's default
            // element name before the form loads.
            if ((beverageLine.Valve != null) && (string.IsNullOrEmpty(beverageLine.FlowCounter.Name)))
            {
                beverageLine.FlowCounter.Name = beverageLine.GetDefaultElementName();
            }
        }

        protected override Task AddNewEntryAsync()
        {
            // No new entry can be started while a multiselect is active.
            if (IsMultiselectActive())
            {
                return Task.CompletedTask;
            }

            // The new-entry mode is set before LoadData, whose branches depend on NeuAnlageModus.
            SetNewEditMode(true);
            SetEditable(LoadData());
            DisplayData();

            return Task.CompletedTask;
        }

        public override void SetNewEditMode(bool state)
        {
            base.SetNewEditMode(state);
            // Template recording is offered only when the form is not a popup, a new entry is
            // being made, and the login level allows templates; & is evaluated before &&.
            SetTemplateMode(VorlagenModus.Aufzeichnen, !PopupMode & state && MuxTaltanorUser.MayUseTemplates(ObsaTraConfig.Instance.GetLoginLevel()));
            SetButtonFooter(cloneFlowCounter != null, state);
        }

        public void BtnCrtTemplate()
        {
            var tls = cloneFlowCounter == null ? null : GetDataLoader().GetTapLayoutCtl().GetTapLayouts(cloneFlowCounter);
            // A template is created only when exactly one tap layout uses this counter; that
            // layout is passed on as JSON.
            if (tls != null && tls.Count == 1)
            {
                UcTemplateEdit.Zeige(FormConnector.FormConnectorEnum, JsonConvert.SerializeObject(tls[0]), TemplateDataType.TAPLAYOUT);
            }
        }

        public override bool SaveData()
        {
            if (cloneFlowCounter == null)
            {
                return false;
            }

            // Text and checkbox values reach the copy only here, so validation sees what was
            // typed.
            UpdateData();

            // Test auf Plausibilität							
            var result = false;
            if (DataValid())
            {
                // A new counter for a beverage line is not written to the database here; the copy
                // is handed to the line and the popup closes with it.
                if (beverageMode && NeuAnlageModus)
                {
                    BeverageLine.FlowCounter = cloneFlowCounter;
                    PopupBeenden(cloneFlowCounter);
                    return true;
                }

                // On a failed insert or update the method returns false and the form stays in its
                // current mode.
                result = NeuAnlageModus ? flowCounterCtl.Insert(cloneFlowCounter) : flowCounterCtl.Update(cloneFlowCounter, cloneFlowCounter.DBKey);
                if (!result)
                {
                    return false;
                }

                // The saved object is read back from the reservoir so later steps work with the
                // stored state and not with the working copy.
                FormConnector.SetSmartProductPreset(flowCounterCtl.GetReservoir().GetSmartProduct(cloneFlowCounter.DBKey, true));

                var newFlowCounter = flowCounterCtl.GetReservoir().GetSmartProduct(cloneFlowCounter.DBKey, true);

                if (beverageMode)
                {
                    BeverageLine.FlowCounter = newFlowCounter;
                }

                if (PopupMode)
                {
                    // Updating SmartProductCompare before the popup closes means DataChanged will
                    // no longer report the saved edits.
                    SmartProductCompare = newFlowCounter;
                    PopupBeenden(newFlowCounter);
                    return result;
                }
                else if (NeuAnlageModus)
                {
                    // After an insert the copy is dropped and new mode is left, so ResetData below
                    // reloads through the normal edit path.
                    cloneFlowCounter = null;
                    SetNewEditMode(false);
                    Menue?.NeueKachel(newFlowCounter);
                }
                else
                {
                    FormConnector.Update(newFlowCounter);
                }

                // Daten in den Ausgabebereich und in die Controls übertragen
                ResetData();
            }

            return result;
        }

        public override void ResetData()
        {
            // Reloading runs in fixed order: leave new mode, load, show, then validate so invalid
            // controls are marked.
            SetNewEditMode(false);
            SetEditable(LoadData());
            DisplayData();
            DataValid();
            this.ApplyMultiselectState();
        }

        public override bool DataChanged()
        {
            if (cloneFlowCounter == null)
            {
                return false;
            }

            // Pending control values are copied in first, so a typed change counts even before
            // saving.
            UpdateData();

            return !cloneFlowCounter.Equals(SmartProductCompare);
        }

        protected override void UpdateData()
        {
            if (cloneFlowCounter == null)
            {
                return;
            }
            // Without a chosen board, the counter gets a CanNode built from its module number.
            if (DrpCircuitBoard == null)
            {
                cloneFlowCounter.SetCanNode(new CanNode(cloneFlowCounter.ModuleNr));
            }

            cloneFlowCounter.Name = Text(EdtName, cloneFlowCounter.Name);
            cloneFlowCounter.ImpulsesPerLiter = ImpulsesPerLiter.SetValue(NmImpulsesPerLiter);
            cloneFlowCounter.ThresholdLowImpPerSec = ThresholdLowImpPerSec.SetValue(NmThresholdLowImpPerSec);
            cloneFlowCounter.StopCorrectionImpulses = StopCorrectionImpulses.SetValue(NmStopCorrectionImpulses);
            // Checked becomes State 1 and unchecked becomes 0.
            cloneFlowCounter.State = Convert.ToInt32(ChkStatusAktiv);
        }

        protected override SmartProduct LoadData()
        {
            if (NeuAnlageModus)
            {
                if (BeverageLine != null)
                {
                    // In new mode the beverage line's own counter object is edited directly and is
                    // not cloned.
                    cloneFlowCounter = BeverageLine.FlowCounter;
                }
                else
                {
                    cloneFlowCounter = InitDataManager.Instance.InitFlowCounter(GetActModuleNr(), null);
                    cloneFlowCounter.Name = "New";
                }

                SmartProductCompare = null;
            }
            else
            {
                // An edit form without a key shows nothing; DisplayData then hides the panel.
                if (FormConnector.DBKeyIsEmpty())
                {
                    cloneFlowCounter = null;
                    SmartProductCompare = null;
                    return null;
                }
                SmartProductCompare = flowCounterCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
                // The compare object is the reservoir instance itself, and the edited object is a
                // clone of a second fetch, so edits never touch the stored one.
                cloneFlowCounter = FlowCounter.Clone(flowCounterCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
            }

            if (cloneFlowCounter == null)
            {
                return null;
            }

            SetHeaderInfos(cloneFlowCounter);
            HighlightInvalidControls(TaltanorMessageContainer);

            // The tracking snapshot is taken after the header infos are set, from the freshly
            // loaded copy.
            trackerStart = FlowCounter.Clone(cloneFlowCounter);

            // The range holders are seeded here because DisplayData turns them into the text
            // fields.
            ImpulsesPerLiter.Value = cloneFlowCounter.ImpulsesPerLiter;
            ThresholdLowImpPerSec.Value = cloneFlowCounter.ThresholdLowImpPerSec;
            StopCorrectionImpulses.Value = cloneFlowCounter.StopCorrectionImpulses;

            return cloneFlowCounter;
        }

        protected override void DisplayData()
        {
            if (cloneFlowCounter == null)
            {
                TlpGlobalVisible = false;
                SetButtonFooter(false, false);
                return;
            }

            TlpGlobalVisible = true;

            // The footer's first flag is true only when a stored version exists.
            SetButtonFooter(SmartProductCompare != null, NeuAnlageModus);

            // Setting DrpCircuitBoard inside FillDrpCircuitBoard can already trigger the number
            // list; the explicit call below fills it even when the selected board object did not
            // change.
            FillDrpCircuitBoard();
            FillDrpCircuitBoardNo(circuitBoardCtl.GetCircuitBoard(cloneFlowCounter.CanNode, true));
            FillDrpFlowCounterTemplate();

            EdtName = cloneFlowCounter.Name;
            NmImpulsesPerLiter = ImpulsesPerLiter.ToString();
            NmThresholdLowImpPerSec = ThresholdLowImpPerSec.ToString();
            NmStopCorrectionImpulses = StopCorrectionImpulses.ToString();
            ChkStatusAktiv = Convert.ToBoolean(cloneFlowCounter.State);

            // New entries are not validated for the header, because they are not stored yet.
            if (!NeuAnlageModus)
            {
                var smc = new TaltanorMessageContainer("Flowcounter");
                FormConnector.Validate(cloneFlowCounter, smc);
                SetHeaderInfo(smc, cloneFlowCounter);
            }

            // A counter fixed by a Holzfass cannot get a new CAN node or have its type parameters
            // changed.
            CmdNewCanTeilnehmerVisible = flowCounterCtl.IsFixedByHolzfass(cloneFlowCounter) ? false : true;
            TlpTypParameterEnabled = flowCounterCtl.IsFixedByHolzfass(cloneFlowCounter) ? false : true;

            // The module number panel is shown only when the data loader reports a major version
            // above 51.
            if (DataLoaderFactory.Instance.GetMajorVersion() > 51)
            {
                PnlModulNumbersVisible = true;
                LblModulNumbers = GetDataLoader().GetDomainManager().GetDomainStateDescription(cloneFlowCounter);
            }
            else
            {
                PnlModulNumbersVisible = false;
            }

            FillTapLayoutInfo(cloneFlowCounter);
        }

        private void FillTapLayoutInfo(FlowCounter flowCounter)
        {
            // Only the first tap layout adds mode, pool, empty indicator and valve rows; each
            // further layout adds only its valve row.
            TapLayoutInfo.Clear();
            var lineIndex = 0;
            foreach (var tapLayout in GetDataLoader().GetTapLayoutCtl().GetTapLayouts(flowCounter))
            {
                if (lineIndex == 0)
                {
                    TapLayoutInfo.Add(new TapLayoutZeile(Ausgabetexte.FlowCounterMode, Util.EnumTranslate(tapLayout.Type)));

                    if (tapLayout.TapPool != null)
                    {
                        TapLayoutInfo.Add(new TapLayoutZeile(Ausgabetexte.TapPool, tapLayout.TapPool.DisplayMember));
                    }

                    if (tapLayout.EmptyIndicator != null)
                    {

                        // An empty indicator without a CanNode is shown by its bus id in
                        // parentheses, followed by its number.
                        TapLayoutInfo.Add(new TapLayoutZeile(Ausgabetexte.EmptyIndicator, (tapLayout.EmptyIndicator.CanNode != null ? tapLayout.EmptyIndicator.CanNode.DisplayMember : "(" + tapLayout.EmptyIndicator.BusId.ToString() + ")") + "    " + Ausgabetexte.Number + " " + tapLayout.EmptyIndicator.Number.ToString()));
                    }

                    if (tapLayout.Valve != null)
                    {
                        TapLayoutInfo.Add(new TapLayoutZeile(Ausgabetexte.Valve, tapLayout.Valve.DisplayMember + " ," + Util.EnumTranslate(tapLayout.Valve.Type)));
                    }
                }
                else
                {
                    if (tapLayout.Valve != null)
                    {
                        TapLayoutInfo.Add(new TapLayoutZeile(Ausgabetexte.Valve, tapLayout.Valve.DisplayMember + " ," + Util.EnumTranslate(tapLayout.Valve.Type)));
                    }
                }

                lineIndex++;
            }

            // PnlTapLayoutInfoVisible is computed from the list, so its change has to be raised by
            // hand after the refill.
            OnPropertyChanged(nameof(PnlTapLayoutInfoVisible));
        }

        private void FillDrpCircuitBoard()
        {
            CircuitBoards.Clear();
            // A counter fixed by a Holzfass is offered only Holzfass boards; any other counter is
            // offered only non-Holzfass boards.
            var cbs = circuitBoardCtl.GetFlowCounterCircuitBoards(cloneFlowCounter.ModuleNr);

            foreach (var cb in !flowCounterCtl.IsFixedByHolzfass(cloneFlowCounter) ? cbs.Where(x => !x.IsHolzfass()) : cbs.Where(x => x.IsHolzfass()))
            {
                CircuitBoards.Add(cb);
            }

            var cb2c = circuitBoardCtl.GetCircuitBoard(cloneFlowCounter.CanNode, true);
            // If the meter's node matches no board, the first board of the filtered dropdown
            // items is chosen.
            if (cb2c == null && CircuitBoards.Count != 0)
            {
                cb2c = CircuitBoards[0];
            }

            // This assignment raises OnDrpCircuitBoardChanged when the value differs, which moves
            // the counter to that board's node.
            DrpCircuitBoard = cb2c;
        }

        private void FillDrpCircuitBoardNo(CircuitBoard circuitBoard)
        {
            if (circuitBoard == null)
            {
                return;
            }
            // Only the numbers still free for this counter are offered.
            Selector selector = new Selector(circuitBoard.GetFlowCounterCanNodeNumbersAvailable(cloneFlowCounter, null));
            CircuitBoardNos.Clear();

            foreach (var si in selector.GetSelectors())
            {
                CircuitBoardNos.Add(si);
            }

            DrpCircuitBoardNo = selector.GetSelectorItem(cloneFlowCounter.Number);

            // For a new counter (Id int.MinValue), the first free number is chosen when its
            // current number is not offered or when the board differs from the last one used.
            // Example: a new counter on board A with number 3 moved to board B gets B's first free
            // number.
            if ((DrpCircuitBoardNo == null && cloneFlowCounter.Id == int.MinValue) || (cloneFlowCounter.Id == int.MinValue && lastSelectedCanNode != null && lastSelectedCanNode.Id != circuitBoard.CanNode.Id))
            {
                DrpCircuitBoardNo = CircuitBoardNos.FirstOrDefault();
            }

            lastSelectedCanNode = circuitBoard.CanNode;
        }

        private void FillDrpFlowCounterTemplate()
        {
            FlowCounterTemplates.Clear();
            foreach (var template in flowCounterTemplateCtl.GetReservoir().GetSmartProducts())
            {
                FlowCounterTemplates.Add(template);
            }

            // Setting the template raises OnDrpTypChanged; in new mode it only applies defaults
            // when the template Id differs from the one already on the counter.
            DrpTyp = cloneFlowCounter.FlowCounterTemplate;
        }

        protected override async Task DeleteDataAsync()
        {
            // With a multiselect active, all selected counters are handled and the current one is
            // ignored.
            if (this.IsMultiselectActive())
            {
                await DeleteMultiselectFlowCountersAsync();
                return;
            }
            if (cloneFlowCounter == null)
            {
                return;
            }
            // A counter that cannot be deleted gets the Holzfass block message instead of the
            // confirm dialog.
            if (!flowCounterCtl.CanDelete(cloneFlowCounter))
            {
                await FormUtils.ShowDeleteBlockedAsync(Ausgabetexte.FlowCounter, cloneFlowCounter.DisplayMember, Ausgabetexte.DeleteBlockedHolzfass);
                return;
            }
            //Nachfragen ob gelöscht werden soll
            if (!await FormUtils.AskDeleteAsync(Ausgabetexte.FlowCounter, flowCounterCtl, cloneFlowCounter))
            {
                return;
            }
            //Element Löschen
            if (flowCounterCtl.Delete(cloneFlowCounter, null))
            {
                cloneFlowCounter = null;
                // When there is no menu or its tile cannot be removed, the form hides its panel
                // and footer itself.
                if (Menue == null || !Menue.EntferneKachel(FormConnector))
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                }

                DatenGespeichertMelden();
            }
        }

        protected override bool MehrfachauswahlErlaubt => true;

        /// <summary>
        /// Each selected tile becomes an entry; counters that CanDeleteInMultiselect rejects carry
        /// the Holzfass reason, and the others carry null.
        /// </summary>
        private List<MultiselectDeleteEntry> GetMultiselectDeleteEntries() =>
            this.GetMultiselectButtons<FlowCounter>()
                .Select(k => new MultiselectDeleteEntry(k, flowCounterCtl, (FlowCounter)k.Produkt,
                    flowCounterCtl.CanDeleteInMultiselect((FlowCounter)k.Produkt) ? null : Ausgabetexte.DeleteBlockedHolzfass))
                .ToList();

        private async Task DeleteMultiselectFlowCountersAsync()
        {
            var entries = this.GetMultiselectDeleteEntries();
            // The current key is read before deleting, so SelectAfterMultiselectDelete can choose
            // what to show next.
            var alterKey = FormConnector?.DBKey;
            // A null result means the dialog was cancelled, and nothing is changed.
            if (await DeleteMultiselectAsync(Ausgabetexte.FlowCounter + " - " + string.Format(Ausgabetexte.EntriesSelected, entries.Count), entries) is null)
            {
                return;
            }
            cloneFlowCounter = null;
            if (!this.SelectAfterMultiselectDelete(alterKey))
            {
                TlpGlobalVisible = false;
                SetButtonFooter(false, false);
                SetHeaderInfo(null, null);
                this.ApplyMultiselectState();
            }
        }

        protected override void ApplyMultiselectState()
        {
            // The form is locked only while a multiselect is active and at least one selected
            // entry can be deleted.
            this.ApplyMultiselectLock(this.IsMultiselectActive() && this.GetMultiselectDeleteEntries().Any(x => x.IsDeletable));
        }

        protected override bool DataValid()
        {
            if (cloneFlowCounter == null)
            {
                // An empty form counts as valid, so saving or reloading with nothing loaded is not
                // blocked.
                return true;
            }

            TaltanorMessageContainer ??= new TaltanorMessageContainer("Flowcounter");
            // The container is cleared on each run, so messages from earlier checks do not pile
            // up.
            TaltanorMessageContainer.Clear();

            canNodeValidator ??= new CanNodeValidator();
            // The CAN address check adds its messages first, and then the general validation runs
            // on the same container.
            canNodeValidator.ValidateSmartCanAddress(cloneFlowCounter, TaltanorMessageContainer);

            return DataValid(cloneFlowCounter, true, false);
        }

        public async Task CmdNewCanTeilnehmerAsync()
        {
            if (cloneFlowCounter == null)
            {
                return;
            }

            // öffne eine neue Maske zum bearbeiten
            var cbCtl = GetDataLoader().GetCircuitBoardCtl().GetFactory() as CircuitBoardFactory;

            // Without a beverage line, -1 is passed as the tap layout type.
            TapLayoutTypeEnum tapLayoutType = BeverageLine?.TapLayoutType ?? (TapLayoutTypeEnum)(-1);
            UcCanNodeViewModel ucCanNodeVM = await UcCanNodeViewModel.PopupAsync(cbCtl.GetEnumsFlowCounterQuantity(tapLayoutType));
            if (ucCanNodeVM != null && await TaltanorPopupFenster.ZeigeAsync(ucCanNodeVM, Ausgabetexte.CanNode))
            {
                if (ucCanNodeVM.PopupErgebnis is CanNode canNode)
                {
                    // A node is assigned only when the popup was confirmed and returned a CanNode;
                    // the board list is refilled anyway so it matches the counter's node.
                    cloneFlowCounter.SetCanNode(canNode);
                }

                FillDrpCircuitBoard();
            }
        }

        partial void OnDrpCircuitBoardChanged(CircuitBoard? value)
        {
            if (value != null && cloneFlowCounter != null) {
                // Numbers belong to a bus, so moving to a board on another bus clears the number
                // to int.MinValue, which FillDrpCircuitBoardNo then cannot match.
                if (!cloneFlowCounter.BusId.Equals(value.CanNode.BusId))
                {
                    cloneFlowCounter.Number = int.MinValue;
                }
                cloneFlowCounter.SetCanNode(value.CanNode);
                FillDrpCircuitBoardNo(value);
            }
        }

        partial void OnDrpCircuitBoardNoChanged(SelectorItem? value)
        {
            // A null selection, as when the number list is cleared, leaves the counter's number
            // unchanged.
            if (cloneFlowCounter != null && value is not null)
            {
                cloneFlowCounter.Number = FormUtils.GetDrpValue(value, int.MinValue);
            }
        }

        partial void OnDrpTypChanged(FlowCounterTemplate? value)
        {
            if (value is null || cloneFlowCounter is null)
            {
                return;
            }

            // Template defaults overwrite the three numeric fields only for new entries and only
            // when the template really changes; existing counters keep their values.
            if (this.NeuAnlageModus && value.Id != cloneFlowCounter.FlowCounterTemplate?.Id) {
                new InitializerFlowCounter().ApplyTemplateDefaults(cloneFlowCounter, value);
                this.NmImpulsesPerLiter = cloneFlowCounter.ImpulsesPerLiter.ToString();
                this.NmThresholdLowImpPerSec = cloneFlowCounter.ThresholdLowImpPerSec.ToString();
                this.NmStopCorrectionImpulses = cloneFlowCounter.StopCorrectionImpulses.ToString();
            }

            cloneFlowCounter.FlowCounterTemplate = value;
            // The impulses-per-liter hint now shows the chosen template's own limits instead of
            // the global range.
            LblImpulsesPerLiterInfo = FormUtils.GetNumericRangeText(value.GetMinImpulsesPerLiter(), value.GetMaxImpulsesPerLiter(), " Imp./l");
        }

    }
}
