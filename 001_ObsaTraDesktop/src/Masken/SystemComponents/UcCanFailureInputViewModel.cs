/*
 * Backs an editing mask for one CAN failure input. LoadData either initializes a new entry or
 * clones a stored one, and keeps a second clone as a baseline for the tracked-field checks. It
 * then fills the selection lists, and DisplayData pushes the entry's values into bindable
 * properties. User edits flow back in two ways: partial change handlers apply share, board and
 * severity changes at once, and UpdateData copies every other field before saving, comparing or
 * validating. SaveData inserts or updates through the controller and then reloads; delete,
 * duplicate/subscribe and valve creation each run through popups. Several fields are shown or used
 * only from certain major data versions on.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model.Components;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Domain;
using ObsaTra.Model.InitData;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcCanFailureInputViewModel : MaskeViewModel
    {
        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        /// <summary>
        /// Upper bound for the description text, read from the basic settings each time the binding
        /// asks.
        /// </summary>
        public int EdtTextMaxLength => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;

        public string LbLCanMember => Ausgabetexte.CanMember;
        public string LblDescription => Ausgabetexte.Description;
        public string LblDisplayIds => Ausgabetexte.EmptyMessageDisplays;
        public string LblRepeatInterval => Ausgabetexte.Repeat;
        public string LblSeverity => Ausgabetexte.Severity;
        public string LblLockWhenActive => Ausgabetexte.LockWhenActive;
        public string LblMinutes => Ausgabetexte.Minutes;
        public string LblNumber => Ausgabetexte.Number;
        public string LblDelay => Ausgabetexte.Delay;
        public string LblShare => Ausgabetexte.Share;
        public string LblShareModuleNr => Ausgabetexte.Modul;
        /// <summary>
        /// The bus label reuses the CAN member text with a fixed " (Bus)" suffix rather than a text
        /// entry of its own.
        /// </summary>
        public string LblShareBus => Ausgabetexte.CanMember + " (Bus)";
        public string LblShareNumber => Ausgabetexte.Number;
        public string LblValve => Ausgabetexte.ValveTypeEnum_SIGNALING_OUTPUT;

        /// <summary>
        /// DisplayData and OnDrpShareChanged set this to false for subscribers, whose CAN node is
        /// cleared when they become one.
        /// </summary>
        [ObservableProperty]
        private bool _canNodeEnabled = true;

        public ObservableCollection<CircuitBoard> CircuitBoards { get; } = new();

        public ObservableCollection<SelectorItem> NumberItems { get; } = new();
        public ObservableCollection<SelectorItem> ShareItems { get; } = new();
        public ObservableCollection<SelectorItem> SeverityItems { get; } = new();
        public ObservableCollection<SelectorItem> LockWhenActiveItems { get; } = new();
        public ObservableCollection<Valve> ValveItems { get; } = new();
        /// <summary>
        /// Checkbox list built by FillTrvDisplays; GetTrvDisplays reads back the ids of the checked
        /// entries.
        /// </summary>
        public ObservableCollection<DisplayEintrag>? DisplayIds { get; } = new();

        /// <summary>
        /// Changing this outside DisplayData triggers OnDrpCircuitBoardChanged, which rewrites the
        /// entry's CAN node and refills NumberItems.
        /// </summary>
        [ObservableProperty]
        private CircuitBoard _drpCircuitBoard;

        [ObservableProperty]
        private SelectorItem _drpNumber;

        [ObservableProperty]
        private SelectorItem _drpShare;

        [ObservableProperty]
        private string _edtShareModuleNr;

        [ObservableProperty]
        private string _edtShareBusId;

        [ObservableProperty]
        private string _edtShareNumber;

        [ObservableProperty]
        private SelectorItem _drpSeverity;

        [ObservableProperty]
        private string _edtText;

        /// <summary>
        /// Although named in seconds, this and the repeat interval hold minute text: DisplayData
        /// converts seconds to minutes, and UpdateData converts back through
        /// FormUtils.MinutenZuSekunden.
        /// </summary>
        [ObservableProperty]
        private string _nmDelaySeconds;

        [ObservableProperty]
        private string _nmRepeatIntervalSeconds;

        [ObservableProperty]
        private SelectorItem _drpLockWhenActive;

        [ObservableProperty]
        private bool _chkbxDisabled;

        [ObservableProperty]
        private Valve _drpValve;

        [ObservableProperty]
        private string _lblModulNumbers;

        [ObservableProperty]
        private bool _tlpGlobalVisible;

        [ObservableProperty]
        private bool _pnlModulNumbersVisible;

        [ObservableProperty]
        private bool _delayVisible;

        [ObservableProperty]
        private bool _valveVisible;

        [ObservableProperty]
        private bool _disabledVisible;

        [ObservableProperty]
        private bool _shareVisible;

        [ObservableProperty]
        private bool _subscribeFieldsVisible;

        public string LblDisabled => Ausgabetexte.Disabled;

        /// <summary>
        /// The entry being edited. It is null while nothing is loaded, after a delete and after a
        /// new entry is saved, so most methods check it first.
        /// </summary>
        private CanFailureInputs? cloneCanFailureInput;

        private readonly CanFailureInputCtl canFailureInputCtl;
        private readonly CircuitBoardCtl circuitBoardCtl;
        /// <summary>
        /// Baseline taken right after loading; the checks registered in the constructor compare the
        /// edited entry against it.
        /// </summary>
        private CanFailureInputs? trackerStart;
        /// <summary>
        /// True only while DisplayData writes bound properties, so the partial change handlers skip
        /// writes that do not come from the user.
        /// </summary>
        private bool _anzeigen;

        public UcCanFailureInputViewModel()
        {
            canFailureInputCtl = GetDataLoader().GetCanFailureInputCtl();
            circuitBoardCtl = GetDataLoader().GetCircuitBoardCtl();

            // Each registration pairs a label and a control name with a check that reports whether
            // that field differs from the loaded baseline; the checks dereference both objects
            // without null tests, so they assume a loaded entry.
            FeldVerfolgen("lbLCanMember", "drpCircuitBoard",
                () => cloneCanFailureInput!.CanNode.ToTechStringOrEmpty() !=
                      trackerStart!.CanNode.ToTechStringOrEmpty());
            FeldVerfolgen("lblNumber", "drpNumber",
                () => cloneCanFailureInput!.Number != trackerStart!.Number);
            FeldVerfolgen("lblSeverity", "drpSeverity",
                () => cloneCanFailureInput!.Severity != trackerStart!.Severity);
            FeldVerfolgen("lblDescription", "edtText",
                () => cloneCanFailureInput!.Text != trackerStart!.Text);
            FeldVerfolgen("lblDelay", "nmDelaySeconds",
                () => cloneCanFailureInput!.DelaySeconds != trackerStart!.DelaySeconds);
            FeldVerfolgen("lblRepeatInterval", "nmRepeatIntervalSeconds",
                () => cloneCanFailureInput!.RepeatIntervalSeconds != trackerStart!.RepeatIntervalSeconds);
            FeldVerfolgen("lblLockWhenActive", "drpLockWhenActive",
                () => cloneCanFailureInput!.LockWhenActive != trackerStart!.LockWhenActive);
            FeldVerfolgen("lblDisplayIds", "trvAnzeigedisplays",
                () => cloneCanFailureInput!.DisplayIds != trackerStart!.DisplayIds);
            FeldVerfolgen("lblShare", "drpShare",
                () => cloneCanFailureInput!.ShareMode != trackerStart!.ShareMode);
            FeldVerfolgen("lblShareModuleNr", "edtShareModuleNr",
                () => cloneCanFailureInput!.SourceModuleNr != trackerStart!.SourceModuleNr);
            // Share bus and number are compared through the helpers, so for two non-subscribers
            // both sides are -1 and their stored values do not count.
            FeldVerfolgen("lblShareBus", "edtShareBusId",
                () => GetShareBusId(cloneCanFailureInput!) != GetShareBusId(trackerStart!));
            FeldVerfolgen("lblShareNumber", "edtShareNumber",
                () => GetShareNumber(cloneCanFailureInput!) != GetShareNumber(trackerStart!));
            FeldVerfolgen("lblDisabled", "chkbxDisabled",
                () => cloneCanFailureInput!.Disabled != trackerStart!.Disabled);
        }

        protected override Task AddNewEntryAsync()
        {
            // New mode must be set before LoadData, because LoadData uses NeuAnlageModus to choose
            // between initializing a fresh entry and cloning a stored one.
            SetNewEditMode(true);
            SetEditable(LoadData());
            return Task.CompletedTask;
        }

        public override void SetNewEditMode(bool state)
        {
            base.SetNewEditMode(state);
            // The footer's first flag reflects whether an entry is loaded.
            SetButtonFooter(cloneCanFailureInput != null, state);
            // Duplicate is offered only in new mode, and only when a CAN domain name controller
            // exists and the domain manager uses domains for the active module.
            DuplikatSichtbar = state && GetDataLoader().GetCanDomainNameCtl() != null && GetDataLoader().GetDomainManager().UseDomain(GetActModuleNr());
        }

        private void SetVisible()
        {
            if (cloneCanFailureInput == null) return;
            // Visibility depends on the data's major version: module numbers above 51, delay from
            // 63, valve and share from 65, and the disabled flag from 66.
            PnlModulNumbersVisible = DataLoaderFactory.Instance.GetMajorVersion() > 51;
            if (PnlModulNumbersVisible)
            {
                // The domain state description is fetched only when the panel will be shown.
                LblModulNumbers = GetDataLoader().GetDomainManager().GetDomainStateDescription(cloneCanFailureInput);
            }
            DelayVisible = DataLoaderFactory.Instance.GetMajorVersion() >= 63;
            ValveVisible = DataLoaderFactory.Instance.GetMajorVersion() >= 65;
            DisabledVisible = DataLoaderFactory.Instance.GetMajorVersion() >= 66;
            SetShareVisible(cloneCanFailureInput);
        }

        private void SetShareVisible(SmartCanAddress item)
        {
            ShareVisible = DataLoaderFactory.Instance.GetMajorVersion() >= 65;
            // The subscribe fields need both share support and an entry that is currently a
            // subscriber.
            SubscribeFieldsVisible = ShareVisible && item.IsSubscriber;
        }

        public override bool SaveData()
        {
            if (cloneCanFailureInput == null) return false;

            var result = false;
            // Bound values are copied into the entry first, so DataValid checks what the user
            // sees.
            UpdateData();

            if (DataValid())
            {
                result = DoSaveData(cloneCanFailureInput);
                if (!result) return false;
                // A successful save reloads the mask from stored data and leaves new mode. An
                // invalid entry returns false without touching storage.
                ResetData();
            }
            return result;
        }

        private bool DoSaveData(CanFailureInputs canFailureInput)
        {
            // NeuAnlageModus picks insert or update by the entry's DBKey; a failed call returns
            // false and leaves the mask as it is.
            var result = NeuAnlageModus
                ? canFailureInputCtl.Insert(canFailureInput)
                : canFailureInputCtl.Update(canFailureInput, canFailureInput.DBKey);
            if (!result) return false;
            if (NeuAnlageModus)
            {
                // After an insert the entry is read back from the reservoir by its key, the edit
                // copy is dropped and the menu gets a tile for the stored object.
                var neu = canFailureInputCtl.GetReservoir().GetSmartProduct(canFailureInput.DBKey, true);
                cloneCanFailureInput = null;
                SetNewEditMode(false);
                Menue?.NeueKachel(neu);
            }
            else
            {
                // For an update, the form connector is given the saved entry.
                FormConnector.Update(canFailureInput);
            }
            return result;
        }

        public override void ResetData()
        {
            // Leaving new mode first makes LoadData clone the stored entry instead of initializing
            // a new one.
            SetNewEditMode(false);
            SetEditable(LoadData());
        }

        protected override void UpdateData()
        {
            if (cloneCanFailureInput == null) return;

            // Each converter receives the entry's current value as its second argument, as the
            // value to fall back on for that field.
            cloneCanFailureInput.Text = Text(EdtText, cloneCanFailureInput.Text);
            cloneCanFailureInput.RepeatIntervalSeconds =
                FormUtils.MinutenZuSekunden(NmRepeatIntervalSeconds, cloneCanFailureInput.RepeatIntervalSeconds);
            cloneCanFailureInput.DelaySeconds =
                FormUtils.MinutenZuSekunden(NmDelaySeconds, cloneCanFailureInput.DelaySeconds);
            // The display set is rebuilt from the checked entries of DisplayIds; see
            // GetTrvDisplays.
            cloneCanFailureInput.SetDisplayIdSet(GetTrvDisplays());
            cloneCanFailureInput.Severity =
                (ServertyEnum)FormUtils.GetDrpValue(DrpSeverity, (int)cloneCanFailureInput.Severity);
            cloneCanFailureInput.LockWhenActive = (LockWhenActiveEnum)FormUtils.GetDrpValue(DrpLockWhenActive,
                (int)cloneCanFailureInput.LockWhenActive);
            // Below major version 65, GetSelectedValve returns the entry's own valve, so this line
            // leaves it unchanged there.
            cloneCanFailureInput.SetSignalingValve(GetSelectedValve());
            // The checkbox counts only from major version 66; older data keeps its stored flag.
            cloneCanFailureInput.Disabled = DataLoaderFactory.Instance.GetMajorVersion() >= 66 ? ChkbxDisabled : cloneCanFailureInput.Disabled;
            // Unlike the other dropdowns, the number's fallback is int.MinValue and not the stored
            // Number. The value is used only for non-subscribers.
            UpdateCanAddress(FormUtils.GetDrpValue(DrpNumber, int.MinValue));
        }

        private void UpdateCanAddress(int number)
        {
            var shareMode = (ShareMode)FormUtils.GetDrpValue(DrpShare, (int)cloneCanFailureInput!.ShareMode);
            // A subscriber's address comes from the three share text fields, with -1 given to the
            // conversions as their default. Any other share mode takes its node from the selected
            // board and its number from the dropdown.
            if (shareMode == ShareMode.SUBSCRIBE)
            {
                cloneCanFailureInput.SubscribeTo(EdtShareModuleNr.ToInt16OrDefault(-1),
                    EdtShareBusId.ToIntOrDefault(-1), EdtShareNumber.ToIntOrDefault(-1));
            }
            else
            {
                cloneCanFailureInput.SetShareMode(shareMode);
                // With no board selected, null is passed as the node.
                cloneCanFailureInput.SetCanNode(DrpCircuitBoard?.CanNode);
                cloneCanFailureInput.Number = number;
            }
        }

        public override bool DataChanged()
        {
            if (cloneCanFailureInput == null) return false;
            UpdateData();
            // A new entry always counts as changed; an existing one is compared with the stored
            // reservoir object by Equals.
            if (NeuAnlageModus) return true;
            return !cloneCanFailureInput.Equals(canFailureInputCtl.GetReservoir()
                .GetSmartProduct(cloneCanFailureInput.DBKey));
        }

        protected override SmartProduct? LoadData()
        {
            if (NeuAnlageModus)
            {
                // New entries start from InitDataManager's defaults for the active module.
                cloneCanFailureInput = InitDataManager.Instance.InitCanFailureInput(GetActModuleNr());
            }
            else
            {
                // With no key to load, the mask hides its content and disables the footer without
                // logging.
                if (FormConnector.DBKeyIsEmpty())
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                    cloneCanFailureInput = null;
                    return null;
                }
                cloneCanFailureInput =
                    CanFailureInputs.Clone(canFailureInputCtl.GetReservoir()
                        .GetSmartProduct(FormConnector.DBKey, true));
            }

            // Reached when initialization or the reservoir lookup gave nothing; a warning naming
            // the form connector is logged.
            if (cloneCanFailureInput == null)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Keinen Meldungseingang gefunden für " + FormConnector);
                return null;
            }

            SetButtonFooter(true, NeuAnlageModus);
            SetHeaderInfos(cloneCanFailureInput);
            HighlightInvalidControls(TaltanorMessageContainer);
            // The baseline is taken before the fill and display steps, which can write back into
            // the entry, for example SetDrpValve.
            trackerStart = CanFailureInputs.Clone(cloneCanFailureInput);
            // The share, board and valve lists are filled before DisplayData, because DisplayData
            // looks up its selections in them.
            FillDrpShare();
            FillCircuitBoard();
            FillDrpValve();
            DisplayData();
            SetVisible();
            return cloneCanFailureInput;
        }

        protected override void DisplayData()
        {
            if (cloneCanFailureInput == null) return;

            _anzeigen = true;
            try
            {
                // The board is looked up by the entry's CAN node and then matched by Equals
                // against CircuitBoards, so the selection is one of the list's own instances. With
                // no match it stays null, and FillNumber empties the numbers.
                var cb = circuitBoardCtl.GetCircuitBoard(cloneCanFailureInput.CanNode, true);
                DrpCircuitBoard = cb == null ? null : CircuitBoards.FirstOrDefault(x => x.Equals(cb));
                FillNumber(DrpCircuitBoard);
                // The severity and lock lists are refilled on every display, and each selects the
                // item whose Id equals the entry's value.
                FillDrpSeverity();
                FillDrpLockWhenActive();

                EdtText = cloneCanFailureInput.Text;
                NmRepeatIntervalSeconds =
                    UnitConversion.SecondsToMinutes(cloneCanFailureInput.RepeatIntervalSeconds).ToString();
                NmDelaySeconds = UnitConversion.SecondsToMinutes(cloneCanFailureInput.DelaySeconds).ToString();
                FillTrvDisplays();
                SetDrpValve(cloneCanFailureInput.SignalingValve);
                SetShare(cloneCanFailureInput);
                ChkbxDisabled = cloneCanFailureInput.Disabled;
                // Subscribers cannot pick a CAN node.
                CanNodeEnabled = !cloneCanFailureInput.IsSubscriber;

                TlpGlobalVisible = true;
                SetButtonFooter(true, NeuAnlageModus);

                // Existing entries are validated when displayed; new entries are not checked until
                // saved.
                if (!NeuAnlageModus) DataValid();
            }
            finally
            {
                // The flag is cleared even if a step throws; otherwise every later user change
                // would be ignored.
                _anzeigen = false;
            }
        }

        /// <summary>
        /// Bus-ID: bei einem Subscriber der abonnierte Bus, sonst -1.
        /// </summary>
        private static int GetShareBusId(SmartCanAddress item) =>
            item.IsSubscriber ? item.BusId : -1;

        /// <summary>
        /// Nummer: bei einem Subscriber der abonnierte Eingang, sonst -1.
        /// </summary>
        private static int GetShareNumber(SmartCanAddress item) =>
            item.IsSubscriber ? item.Number : -1;

        private void SetShare(SmartCanAddress item)
        {
            // If no share item has the entry's mode as its Id, DrpShare becomes null. A
            // non-subscriber with BusId 3 still shows -1 in the bus field, because the value goes
            // through GetShareBusId.
            DrpShare = ShareItems.FirstOrDefault(x => x.Id == (int)item.ShareMode);
            EdtShareModuleNr = item.SourceModuleNr.ToString();
            EdtShareBusId = GetShareBusId(item).ToString();
            EdtShareNumber = GetShareNumber(item).ToString();
        }

        private void FillDrpShare()
        {
            ShareItems.Clear();
            // One item is added per ShareMode value, with the enum's integer as its Id, so
            // SetShare and UpdateCanAddress can cast between the two.
            foreach (var item in Enum.GetValues(typeof(ShareMode)).Cast<ShareMode>())
            {
                ShareItems.Add(new SelectorItem(MuxShare.GetDisplayText(item), (int)item));
            }
        }

        private void FillDrpLockWhenActive()
        {
            LockWhenActiveItems.Clear();
            foreach (var item in new Selector(typeof(LockWhenActiveEnum)).GetSelectors())
            {
                LockWhenActiveItems.Add(item);
            }
            // The Selector supplies the items and their Ids; the item matching the entry's lock
            // mode is selected, or null if none matches.
            DrpLockWhenActive = LockWhenActiveItems.FirstOrDefault(x => x.Id == (int)cloneCanFailureInput!.LockWhenActive);
        }

        private void FillDrpSeverity()
        {
            SeverityItems.Clear();
            // Only these four severities are offered. Each text is a key such as
            // ServertyEnum_ERROR, and an entry with any other severity gets no selection.
            foreach (var item in new[]
                     {
                         ServertyEnum.ERROR, ServertyEnum.WARNING, ServertyEnum.INFO, ServertyEnum.EMPTY_INDICATION
                     })
            {
                SeverityItems.Add(new SelectorItem($"ServertyEnum_{item}", (int)item));
            }
            DrpSeverity = SeverityItems.FirstOrDefault(x => x.Id == (int)cloneCanFailureInput!.Severity);
        }

        private void FillCircuitBoard()
        {
            CircuitBoards.Clear();
            // Boards come from the controller for the entry's module, not for the active module.
            foreach (var board in circuitBoardCtl.GetFailureInputCircuitBoards(cloneCanFailureInput!.ModuleNr))
            {
                CircuitBoards.Add(board);
            }
        }

        private void FillNumber(CircuitBoard? circuitBoard)
        {
            NumberItems.Clear();
            if (circuitBoard != null && cloneCanFailureInput != null)
            {
                // The numbers offered depend on both the board and the entry. With no board or no
                // entry, the list stays empty and DrpNumber is left as it was.
                foreach (var item in new Selector(circuitBoard.GetCanFailureInputsAvailable(cloneCanFailureInput))
                             .GetSelectors())
                {
                    NumberItems.Add(item);
                }
                DrpNumber = NumberItems.FirstOrDefault(x => x.Id == cloneCanFailureInput.Number);
            }
        }

        protected override async Task DeleteDataAsync()
        {
            // Nothing happens without a known form connector and a loaded entry.
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneCanFailureInput == null) return;

            // The delete runs only after the user confirms; the prompt names the item as a sensor.
            if (await FormUtils.AskDeleteAsync(Ausgabetexte.Sensor, canFailureInputCtl, cloneCanFailureInput)
                && canFailureInputCtl.Delete(cloneCanFailureInput))
            {
                cloneCanFailureInput = null;
                // If there is no menu, or it does not remove the tile, the mask hides its content
                // itself; with Menue null the expression is null != true, which holds.
                if (Menue?.EntferneKachel(FormConnector) != true)
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                }
                DatenGespeichertMelden();
            }
        }

        protected override bool DataValid()
        {
            // With nothing loaded, the mask counts as valid.
            return cloneCanFailureInput == null || DataValid(cloneCanFailureInput);
        }

        private void FillTrvDisplays()
        {
            DisplayIds!.Clear();
            var canDisplayIdSet = cloneCanFailureInput!.GetDisplayIdSet();
            // Two pseudo entries come first: All with id -1 and the main module with id 0. After
            // them comes one entry for each display of the entry's module that has a CAN node,
            // keyed by that node's Id.
            DisplayIds.Add(new DisplayEintrag(Ausgabetexte.All, -1, canDisplayIdSet.IsAll));
            DisplayIds.Add(new DisplayEintrag(Ausgabetexte.Mainmodule, 0,
                canDisplayIdSet.IncludesMainModule));
            foreach (var display in GetDataLoader().GetCanDisplayCtl().GetReservoir()
                         .GetSmartProducts(cloneCanFailureInput.ModuleNr))
            {
                if (display.CanNode != null)
                {
                    DisplayIds.Add(new DisplayEintrag(Ausgabetexte.Display + " " + display.DisplayMember,
                        display.CanNode.Id, canDisplayIdSet.Contains(display.CanNode.Id)));
                }
            }
        }

        /// <summary>
        /// With All and a display of node id 12 checked, for example, this yields
        /// DisplayIdSet.Of([-1, 12]).
        /// </summary>
        private DisplayIdSet GetTrvDisplays() => DisplayIdSet.Of(DisplayIds!.Where(x => x.Haken).Select(x => x.Id).ToList());

        public async Task CmdAddValveAsync()
        {
            if (cloneCanFailureInput == null) return;
            // The new valve is prepared as a signaling output for the entry's module, and the
            // current description text is passed along.
            var ventil = InitDataManager.Instance.InitNextValve(cloneCanFailureInput.ModuleNr,
                ValveTypeEnum.SIGNALING_OUTPUT, EdtText);
            var ucValve = new UcValvesViewModel(ventil, true);
            if (await TaltanorPopupFenster.ZeigeAsync(ucValve, Ausgabetexte.Valve))
            {
                if (ucValve.PopupErgebnis != null)
                {
                    // The valve is read back from the reservoir by the popup result's key. The
                    // list is then refilled so it contains the valve, and the valve is selected.
                    var valve = GetDataLoader().GetValveCtl().GetReservoir()
                        .GetSmartProduct(ucValve.PopupErgebnis.DBKey, true);
                    cloneCanFailureInput.SetSignalingValve(valve);
                    FillDrpValve();
                    SetDrpValve(valve);
                }
            }
        }

        private void FillDrpValve()
        {
            ValveItems.Clear();
            // The placeholder for no signal output is always the first choice.
            ValveItems.Add(SysPlaceholder.NoSignalOutput);
            foreach (var valve in GetDataLoader().GetValveCtl().GetReservoir()
                         .GetSmartProducts(cloneCanFailureInput!.ModuleNr).Where(MuxValve.IsSignaling))
            {
                ValveItems.Add(valve);
            }
        }

        private void SetDrpValve(Valve? valve)
        {
            // A null valve selects the placeholder. Matching uses the first key's integer value,
            // and the resulting selection is written straight back to the entry.
            var id = (valve ?? SysPlaceholder.NoSignalOutput).DBKey.Key1.KeyInt32;
            DrpValve = ValveItems.FirstOrDefault(v => v.DBKey.Key1.KeyInt32 == id);
            cloneCanFailureInput!.SetSignalingValve(GetSelectedValve());
        }

        private Valve GetSelectedValve()
        {
            // From major version 65 the dropdown decides, with the placeholder when nothing is
            // selected; older data keeps the entry's own valve.
            return DataLoaderFactory.Instance.GetMajorVersion() >= 65
                ? DrpValve ?? SysPlaceholder.NoSignalOutput
                : cloneCanFailureInput!.SignalingValve;
        }

        protected override async Task DuplicateAsync()
        {
            // The user picks an existing failure input in a domain selection popup; a cancel or
            // any other result type ends the method here.
            var auswahl = new UcDomainCanNodeEntitysViewModel(FormConnectorEnum.CAN_NODE_FAILURE_SENSOR);
            if (!await TaltanorPopupFenster.ZeigeAsync(auswahl, Ausgabetexte.CanFailureInput)
                || auswahl.PopupErgebnis is not CanFailureInputs r) return;
            var msg = new TaltanorMessageContainer("Duplizieren von CanFailureInputs");
            var neu = await CreateSubscriberOrDuplicateAsync(r, msg);
            // Errors collected during creation are shown, yet a created entry is still opened
            // afterwards.
            if (msg.HasError())
            {
                await Dialog.ZeigeAsync(msg.GetMessageStringAllType(), Ausgabetexte.Error);
            }
            if (neu != null)
            {
                // The new entry is read back by key and new mode ends. The form connector is
                // preset to the entry before the menu opens a tile for it.
                var neu2 = canFailureInputCtl.GetReservoir().GetSmartProduct(neu.DBKey, true);
                cloneCanFailureInput = null;
                SetNewEditMode(false);
                FormConnector.SetSmartProductPreset(neu2);
                Menue?.NeueKachel(neu2);
            }
        }

        /// <summary>
        /// Wird Share unterstützt, wird — nach Rückfrage — ein Subscriber der Quelle angelegt,
        /// sonst ein Duplikat.
        /// </summary>
        private async Task<CanFailureInputs?> CreateSubscriberOrDuplicateAsync(CanFailureInputs template,
            TaltanorMessageContainer taltanorMessageContainer)
        {
            var targetModule = DataLoaderFactory.Instance.GetActiveModuleNr();
            if (!SmartCanAddress.IsShareSupported())
            {
                return DuplicateManager.Instance.CreateDuplicate(template, targetModule, taltanorMessageContainer);
            }

            // With share support, the copy becomes a subscriber of the template's share source,
            // which must exist. A missing source adds an error and returns null.
            var source = canFailureInputCtl.GetShareSource(template);
            if (source == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR,
                    Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CanFailureInput + " " + template.GetSourceDescription()));
                return null;
            }

            // A declined prompt returns null without any message.
            if (!await FormUtils.AskSubscribeFailureInputAsync(source))
            {
                return null;
            }

            return DuplicateManager.Instance.CreateSubscriber(source, targetModule, taltanorMessageContainer);
        }

        partial void OnDrpCircuitBoardChanged(CircuitBoard value)
        {
            // The handler skips DisplayData's own writes and null values, so clearing the board in
            // OnDrpShareChanged does not reach SetCanNode.
            if (cloneCanFailureInput == null || value == null || _anzeigen) return;
            cloneCanFailureInput.SetCanNode(value.CanNode);
            FillNumber(value);
            // The full redisplay refreshes every field for the new node. It runs with _anzeigen
            // set, so it does not call back into this handler.
            DisplayData();
        }

        partial void OnDrpShareChanged(SelectorItem value)
        {
            if (value == null || cloneCanFailureInput == null || _anzeigen) return;
            // The share mode is applied at once rather than at save, so visibility and the node
            // selector follow it immediately.
            cloneCanFailureInput.SetShareMode((ShareMode)value.Id);
            SetShareVisible(cloneCanFailureInput);
            CanNodeEnabled = !cloneCanFailureInput.IsSubscriber;
            if (cloneCanFailureInput.IsSubscriber)
            {
                // Becoming a subscriber clears the board, the number and the entry's CAN node.
                DrpCircuitBoard = null;
                DrpNumber = null;
                cloneCanFailureInput.ClearCanNode();
            }
        }

        partial void OnEdtShareModuleNrChanged(string value)
        {
            if (cloneCanFailureInput != null && !_anzeigen)
            {
                // Share module and bus text are written to the entry as typed, with -1 as the
                // default given to the conversion.
                cloneCanFailureInput.SetSourceModuleNr(value.ToInt16OrDefault(-1));
            }
        }

        partial void OnEdtShareBusIdChanged(string value)
        {
            if (cloneCanFailureInput != null && !_anzeigen)
            {
                cloneCanFailureInput.SetSubscribedBusId(value.ToIntOrDefault(-1));
            }
        }

        partial void OnEdtShareNumberChanged(string value)
        {
            // The share number sets Number only for subscribers; other entries take Number from
            // the dropdown in UpdateData.
            if (cloneCanFailureInput != null && !_anzeigen && cloneCanFailureInput.IsSubscriber)
            {
                cloneCanFailureInput.Number = value.ToIntOrDefault(-1);
            }
        }

        partial void OnDrpSeverityChanged(SelectorItem value)
        {
            // Only in new mode does a severity choice reset the repeat interval to the initial
            // value for that severity and show it in minutes. Existing entries keep their
            // interval.
            if (NeuAnlageModus && value != null && cloneCanFailureInput != null && !_anzeigen)
            {
                cloneCanFailureInput.Severity = (ServertyEnum)value.Id;
                new InitCanFailureInput().InitRepeatIntervalSeconds(cloneCanFailureInput);
                NmRepeatIntervalSeconds =
                    UnitConversion.SecondsToMinutes(cloneCanFailureInput.RepeatIntervalSeconds).ToString();
            }
        }
    }
}
