/*
 * Drives the valve edit form. It loads a valve and its tap layout into working clones, fills the
 * drop-downs and input texts from them, and writes the inputs back into the clones in UpdateData
 * before change checks, validation and saving through ValveCtl. LoadData must run before
 * DisplayData, because it sets cloneValve, cloneTapLayout and the tracker snapshots that the
 * field-tracking predicates from InitForm compare against; SmartProductCompare holds the stored
 * valve as the baseline for DataChanged. The loadingData flag is raised while controls are filled
 * in code, so the generated OnXChanged handlers skip their side effects. The constructors choose
 * plain editing, a popup for a new valve, or a beverage-line mode in which a new valve is handed
 * back to the line instead of being saved.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Stammdaten.ProductKey;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Domain;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AV=Avalonia;
using AC=Avalonia.Controls;
using System;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcValvesViewModel : MaskeViewModel
    {
        #region Felder
        /// <summary>
        /// Data controllers fetched from the data loader in InitForm. Every lookup and save in this
        /// view model goes through them, so InitForm has to run first; each parameterised
        /// constructor ensures this by chaining to the parameterless one. beverageLinesCtl is the
        /// only one created directly rather than taken from the loader.
        /// </summary>
        private ValveCtl valveCtl;
        private CanNodeCtl canNodeCtl;
        private CircuitBoardCtl circuitBoardCtl;
        private TapLayoutCtl tapLayoutCtl;
        private ScaleDoorCtl scaleDoorCtl;
        private AuxValveCtl auxValveCtl;
        private TapPoolCtl tapPoolCtl;
        private BeverageLinesCtl beverageLinesCtl;
        /// <summary>
        /// Working copy that the form edits. UpdateData writes the inputs into it. When it is null
        /// no valve is shown, and most handlers and commands return early.
        /// </summary>
        private Valve cloneValve;
        /// <summary>
        /// Stored valve used as the baseline. DataChanged compares the working copy against it, and
        /// VorSpeichernAsync and DoSaveData pass it on as the previous state. It is null in
        /// new-entry mode and after a failed load.
        /// </summary>
        private Valve SmartProductCompare;
        /// <summary>
        /// Working clone of the valve's tap layout, taken from GetTapLayout in LoadData. After a
        /// save that is not aborted, it is replaced by the layout returned from the controller.
        /// </summary>
        private TapLayout cloneTapLayout;
        /// <summary>
        /// Empty indicator taken from the tap layout at load time and used to preselect the
        /// empty-indicator drop-down. UpdateData clears it when the selected entry does not resolve
        /// to a CAN node of the valve's module.
        /// </summary>
        private EmptyIndicator cloneEmptyIndicator;
        /// <summary>
        /// Snapshots of the working valve and layout taken at the end of LoadData. The
        /// FeldVerfolgen predicates compare the working copies against these to decide whether a
        /// field counts as changed.
        /// </summary>
        private Valve trackerValve;
        private TapLayout trackerTapLayout;
        /// <summary>
        /// Type passed to InitNextValve when LoadData creates a fresh valve. It is set by
        /// InitUcValves and updated to the saved type after a first save.
        /// </summary>
        private ValveTypeEnum defValveTypeEnum;
        /// <summary>
        /// Set by the checkbox callbacks of the auxiliary-valve and switching lists. DataChanged
        /// returns true at once while it is set. It is cleared in DisplayData and after saving a
        /// switching valve.
        /// </summary>
        private Boolean auxValvesChanged;
        /// <summary>
        /// Whether the valve can have switching valves assigned, as set by SetSwitchingVisible.
        /// Together with ChkUseSwitching it decides which switching controls are shown, and it is
        /// passed into the save state.
        /// </summary>
        private Boolean switchingSupported;
        /// <summary>
        /// Raised while controls are filled in code. The type-change, automatic-reverse, switching
        /// and duplicate-number handlers check it and skip their side effects, so filling the form
        /// is not treated as a user edit. DisplayData and CheckSwitchings save and restore the
        /// previous value, so nested calls keep it raised.
        /// </summary>
        private Boolean loadingData;

        /// <summary>
        /// Set only by the beverage-line constructor. When present, the tap layout comes from the
        /// line instead of the controller, and a new valve is handed to the line instead of being
        /// saved.
        /// </summary>
        private readonly BeverageLine BeverageLine;
        private readonly Boolean beverageMode;
        /// <summary>
        /// CAN node of the last number list built. For an unsaved valve, a switch to a different
        /// node makes FillDrpValveCanNodeNumber preselect the first free number again.
        /// </summary>
        private CanNode lastSelectedCanNode;
        /// <summary>
        /// Valve given to the constructor with setInitNewValve true. LoadData uses it in new-entry
        /// mode instead of creating a fresh valve.
        /// </summary>
        private readonly Valve initNewValve;
        /// <summary>
        /// One-shot group id from the popup constructor. It is written to EdtValveGroup at the end
        /// of the next DisplayData and then cleared, so later reloads leave the group alone.
        /// </summary>
        private int? popupMixValveGroupId;
        /// <summary>
        /// Answer to the mix-ratio propagation question asked in VorSpeichernAsync. DoSaveData
        /// reads it and clears it, so one answer applies to exactly one save.
        /// </summary>
        private Boolean mixRatioPropagationConfirmed;

        /// <summary>
        /// Each RangeValue wraps the SysParams range looked up under the field's own name via
        /// nameof. SetValue turns the text input into the stored number, while GetNumericRangeText
        /// and Max feed the info labels.
        /// </summary>
        private readonly RangeValue RefreshIntervalSeconds = new RangeValue(SysParams.GetRange<ObsaTra.Model.Range>(nameof(RefreshIntervalSeconds)));
        private readonly RangeValue PumpMinPowerPercent = new RangeValue(SysParams.GetRange<ObsaTra.Model.Range>(nameof(PumpMinPowerPercent)));
        private readonly RangeValue DefaultPowerPercent = new RangeValue(SysParams.GetRange<ObsaTra.Model.Range>(nameof(DefaultPowerPercent)));
        private readonly RangeValue OpenTimeMs = new RangeValue(SysParams.GetRange<ObsaTra.Model.Range>(nameof(OpenTimeMs)));
        private readonly RangeValue TimeoutSeconds = new RangeValue(SysParams.GetRange<ObsaTra.Model.Range>(nameof(TimeoutSeconds)));
        private readonly RangeValue LeverToKeyNum = new RangeValue(SysParams.GetRange<ObsaTra.Model.Range>(nameof(LeverToKeyNum)));
        private readonly RangeValue AutomaticReverse = new RangeValue(SysParams.GetRange<ObsaTra.Model.Range>(nameof(AutomaticReverse)));

        /// <summary>
        /// Created lazily the first time DataValid runs and reused afterwards.
        /// </summary>
        private CanNodeValidator canNodeValidator;
        private readonly ValveValidator valveValidator = new ValveValidator();
        #endregion Felder

        #region Eigenschaften
        /// <summary>
        /// CommunityToolkit generates a public property from each field, for example DrpVentiltyp
        /// from _drpVentiltyp, along with partial OnXChanged hooks; several of those hooks are
        /// implemented further down.
        /// </summary>
        [ObservableProperty] private SelectorItem _drpVentiltyp;
        [ObservableProperty] private string _edtName;
        [ObservableProperty] private decimal? _edtValveGroup;
        [ObservableProperty] private CircuitBoard _drpValveCanNode;
        [ObservableProperty] private SelectorItem _drpValveCanNodeNumber;
        [ObservableProperty] private SelectorItem _drpDrinkArticleType;
        [ObservableProperty] private SelectorItem _drpMixPartner;
        [ObservableProperty] private string _edtMixRatio;
        [ObservableProperty] private SelectorItem _drpFlowCounter;
        [ObservableProperty] private SelectorItem _drpTapPool;
        [ObservableProperty] private SelectorItem _drpEmptyIndicatorCanNode;
        [ObservableProperty] private bool _chkUseSwitching;
        [ObservableProperty] private HakenEintrag _chkBxSwitchingFokus;
        [ObservableProperty] private string _lbLScaleDoor;
        [ObservableProperty] private string _edtFlowTimePerLiterMs;
        [ObservableProperty] private string _nmDefaultPowerPercent;
        [ObservableProperty] private string _nmOpenTimeMs;
        [ObservableProperty] private string _nmRefreshIntervalSeconds;
        [ObservableProperty] private string _nmPumpMinPowerPercent;
        [ObservableProperty] private string _nmTimeoutSeconds;
        [ObservableProperty] private string _nmLeverToKeyNum;
        [ObservableProperty] private bool _chkAutomaticReverse;
        [ObservableProperty] private string _nmAutomaticReverse;
        [ObservableProperty] private string _lblUsedAsPartner;
        [ObservableProperty] private string _lblModulNumbers;
        [ObservableProperty] private string _lblDefaultPowerPercent;
        [ObservableProperty] private string _lblDefaultPowerPercentInfo;
        [ObservableProperty] private string _lblRefreshIntervalSecondsInfo;
        [ObservableProperty] private bool _tlpGlobalVisible;
        [ObservableProperty] private bool _pnlModulNumbersVisible;
        [ObservableProperty] private bool _drinkArticleTypeVisible;
        [ObservableProperty] private bool _lblSwitchingsVisible;
        [ObservableProperty] private bool _chkBxSwitchingVisible;
        [ObservableProperty] private bool _chkUseSwitchingVisible;
        [ObservableProperty] private bool _valveGroupVisible;
        [ObservableProperty] private bool _flowCounterVisible;
        [ObservableProperty] private bool _tapPoolVisible;
        [ObservableProperty] private bool _mixPartnerVisible;
        [ObservableProperty] private bool _emptyIndicatorVisible;
        [ObservableProperty] private bool _pumpParamsVisible;
        [ObservableProperty] private bool _valveParamsVisible;
        [ObservableProperty] private bool _addVentilzuordnungVisible;
        [ObservableProperty] private bool _typParameterVisible;
        [ObservableProperty] private bool _timeLiterVisible;
        [ObservableProperty] private bool _lbLScaleDoorVisible;
        [ObservableProperty] private bool _defaultPowerPercentVisible;
        [ObservableProperty] private bool _nmTimeoutSecondsEnabled;
        [ObservableProperty] private bool _leverToKeyNumVisible;
        [ObservableProperty] private bool _automaticReverseVisible;
        [ObservableProperty] private bool _chkAutomaticReverseEnabled;
        [ObservableProperty] private bool _typeAndCanNodeEnabled;
        [ObservableProperty] private bool _gridKeyVisible;
        #endregion Eigenschaften

        #region EingabeFelder
        /// <summary>
        /// The footer offers save, cancel and delete for this form.
        /// </summary>
        override public FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        /// <summary>
        /// Computed rather than generated, so OnChkAutomaticReverseChanged and
        /// OnAutomaticReverseVisibleChanged raise PropertyChanged for it by hand. Without that the
        /// binding would not update when either input changes.
        /// </summary>
        public bool NmAutomaticReverseVisible => AutomaticReverseVisible && ChkAutomaticReverse;

        /// <summary>
        /// Item sources of the drop-downs and lists. The Fill methods clear and refill them, and
        /// the matching selection property is then set by comparing item ids with the working
        /// copy's values.
        /// </summary>
        public ObservableCollection<SelectorItem> ValveTypeItems { get; } = new();
        public ObservableCollection<CircuitBoard> CanNodes { get; } = new();
        public ObservableCollection<SelectorItem> CanNodeNumbers { get; } = new();
        public ObservableCollection<SelectorItem> DrinkArticleTypeItems { get; } = new();
        public ObservableCollection<SelectorItem> MixPartnerItems { get; } = new();
        public ObservableCollection<SelectorItem> FlowCounterItems { get; } = new();
        public ObservableCollection<SelectorItem> TapPoolItems { get; } = new();
        public ObservableCollection<SelectorItem> EmptyIndicatorItems { get; } = new();
        public ObservableCollection<HakenEintrag> Switchings { get; } = new();
        public ObservableCollection<HakenEintrag> AuxValves { get; } = new();
        public ObservableCollection<GridKey> ProductKeys { get; } = new();

        /// <summary>
        /// Read from the basic settings on each access, so the limit follows the loaded settings.
        /// </summary>
        public int EdtNameMaxLength => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLengthShort;
        /// <summary>
        /// Bounds of the valve-group input, taken from the MixValveGroupId range in InitForm.
        /// SetNmValue clamps every value it writes into this range.
        /// </summary>
        public decimal EdtValveGroupMinimum { get; private set; }
        public decimal EdtValveGroupMaximum { get; private set; }

        public string LblPumpMinPowerPercentInfo => PumpMinPowerPercent.GetNumericRangeText(Ausgabetexte.PercentMe);

        public string EdtFlowTimePerLiterMsInfo
        {
            get
            {
                // The range is read on every access and shown with the seconds unit text, which
                // matches the input being typed in seconds and converted to milliseconds in
                // UpdateFlowTimePerLiterMs.
                DoubleRange range = SysParams.GetRange<DoubleRange>("Valve.FlowTimePerLiterMs");
                return FormUtils.GetNumericRangeText((decimal)range.Min, (decimal)range.Max, Ausgabetexte.Seconds);
            }
        }

        public string LblOpenTimeMsInfo => OpenTimeMs.GetNumericRangeText(Ausgabetexte.msek);
        public string LblTimeoutSecondsInfo => FormUtils.GetNumericRangeText("TimeoutSeconds", Ausgabetexte.Seconds);
        public string LblPumpMinPowerPercent => Ausgabetexte.MinPumpPerformance;
        public string LblDescription => Ausgabetexte.Description;
        public string LblValveType => Ausgabetexte.ValveType;
        public string LblTimeoutSeconds => Ausgabetexte.Timeout;
        public string LblLeverToKeyNum => Ausgabetexte.LeverToKeyNum;
        public string LblLeverToKeyNumInfo => "SideUpCup";
        public string LblAutomaticReverse => Ausgabetexte.AutomaticReverse;
        /// <summary>
        /// Unit text for the automatic-reverse value, which is entered in tenths of a second.
        /// </summary>
        public string LblAutomaticReverseMe => "1/10 " + Ausgabetexte.Seconds;
        public string LblFlowCounter => Ausgabetexte.FlowCounter;
        public string LblTapPool => Ausgabetexte.TapPool;
        public string LblEmptyIndicator => Ausgabetexte.EmptyIndicator;
        public string LblValveGroup => Ausgabetexte.ValveGroup;
        public string LbLCanMember => Ausgabetexte.CanMember;
        public string LblDrinkArticleType => Ausgabetexte.DrinkArticleType;
        public string LblAuxValvesAssignment => Ausgabetexte.AuxValvesAssignment;
        public string LblRefreshIntervalSeconds => Ausgabetexte.Refreshintervall;
        public string LblOpenTimeMs => Ausgabetexte.PowerOpen;
        public string LblFlowTimePerLiterMs => Ausgabetexte.TimeLiter;
        public string LblProductKeys => Ausgabetexte.ProductKeys;
        public string LblMixPartner => Ausgabetexte.MixPartner;
        public string LblMixRatio => Ausgabetexte.MixRatio;
        public string LblSwitchings => Ausgabetexte.Switchings;
        public string ChkUseSwitchingText => Ausgabetexte.Select;
        public string HdrDisplay => Ausgabetexte.Display;
        public string HdrSequence => Ausgabetexte.KeySequenceShort;
        public string HdrDescription => Ausgabetexte.Description;
        public string HdrTyp => Ausgabetexte.Typ;
        public string HdrAmount => Ausgabetexte.Amount;
        public string HdrMixRatio => Ausgabetexte.MixRatio;
        public string HdrEdit => Ausgabetexte.Edit;
        #endregion EingabeFelder

        #region Konstruktoren

        /// <summary>
        /// Sets up controllers, range bounds and field tracking. All other constructors chain here
        /// before doing their own initialisation.
        /// </summary>
        public UcValvesViewModel()
        {
            InitForm();
        }

        /// <summary>
        /// Legt einen neuen Valve mit dem gewünschten Typ und einer MixValveGroupId an.
        /// </summary>
        /// <param name="valveTypeEnum">Der Typ des anzulegenden Valve.</param>
        /// <param name="mixValveGroupId">Die Mischventil-Gruppen-Id.</param>
        public UcValvesViewModel(ValveTypeEnum valveTypeEnum, int mixValveGroupId) : this()
        {
            // Group ids below 1 become 1; for example 0 gives 1 and 3 stays 3. The valve itself is
            // created later by LoadData in new-entry mode, because no valve is passed.
            this.popupMixValveGroupId = mixValveGroupId < 1 ? 1 : mixValveGroupId;
            InitUcValves(valveTypeEnum, null, true);
        }

        /// <summary>
        /// Zeigt das Form mit dem als Parameter abgefüllten Valve. Sollte setInitNewValve auf true
        /// gesetzt werden wird dieser Valve der Masken als der neu anzulegende dargestellt.
        /// </summary>
        /// <param name="valve">Valve</param>
        /// <param name="setInitNewValve">Bei true wird valve als der anzulegende Valve genutzt.</param>
        public UcValvesViewModel(Valve valve, bool setInitNewValve) : this()
        {
            // With setInitNewValve the given valve becomes the new entry that LoadData shows;
            // without it the valve is opened for editing under its own key.
            if (setInitNewValve)
            {
                this.initNewValve = valve;
            }
            InitUcValves(valve.Type, valve, setInitNewValve);
        }

        public UcValvesViewModel(BeverageLine beverageLine, bool newEntryMode) : this()
        {
            this.BeverageLine = beverageLine;
            this.beverageMode = true;
            // A line without a valve starts with type UNKNOWN, which is then used if LoadData has
            // to create a valve.
            ValveTypeEnum valveTypeEnum = BeverageLine.Valve != null ? BeverageLine.Valve.Type : ValveTypeEnum.UNKNOWN;
            if (newEntryMode)
            {
                // In new-entry mode the line names its valve before the form loads, so the name
                // shows up in the form.
                beverageLine.NameNewValveAfterTapPoolArticle();
            }
            InitUcValves(valveTypeEnum, BeverageLine.Valve, newEntryMode);
        }

        /// <summary>
        /// Stores the default type, builds the popup menu node and sets the entry mode. Without a
        /// valve the node gets a key of the current module with id int.MinValue, the value used
        /// throughout as "no entry"; otherwise it gets the valve's own key.
        /// </summary>
        private void InitUcValves(ValveTypeEnum valveTypeEnum, Valve valve, Boolean newEntryMode)
        {
            this.defValveTypeEnum = valveTypeEnum;
            PopupKnoten = valve == null
                ? new MenueKnoten(FormConnectorEnum.VALVES_AND_TAPS, new DBKey(GetActModuleNr(), int.MinValue), new ValveValidator())
                : new MenueKnoten(FormConnectorEnum.VALVES_AND_TAPS, valve.DBKey, new ValveValidator());
            NeuAnlageModus = newEntryMode;
            // The product-key grid starts hidden; it is not set back to visible anywhere in this
            // view model.
            GridKeyVisible = false;
        }
        #endregion Konstruktoren

        #region Initialisierung
        /// <summary>
        /// Binds the data controllers, reads the valve-group bounds and registers a change test for
        /// each label and control pair. The predicates read cloneValve, trackerValve,
        /// cloneTapLayout and trackerTapLayout, which LoadData sets.
        /// </summary>
        private void InitForm()
        {
            this.circuitBoardCtl = GetDataLoader().GetCircuitBoardCtl();
            this.valveCtl = GetDataLoader().GetValveCtl();
            this.canNodeCtl = GetDataLoader().GetCanNodeCtl();
            this.tapLayoutCtl = GetDataLoader().GetTapLayoutCtl();
            this.scaleDoorCtl = GetDataLoader().GetScaleDoorCtl();
            this.auxValveCtl = GetDataLoader().GetAuxValveCtl();
            this.tapPoolCtl = GetDataLoader().GetTapPoolCtl();
            this.beverageLinesCtl = new BeverageLinesCtl();
            ObsaTra.Model.Range valveGroupRange = SysParams.GetRange<ObsaTra.Model.Range>("MixValveGroupId");
            EdtValveGroupMinimum = valveGroupRange.Min;
            EdtValveGroupMaximum = valveGroupRange.Max;

            // The controls fall into two groups: the assignment fields (type through empty
            // indicator) compare valve or layout values, and the parameter fields further down
            // compare valve values only.
            FeldVerfolgen("lblValveType", "drpVentiltyp", () => cloneValve.Type != trackerValve.Type);
            FeldVerfolgen("lblDescription", "edtName", () => cloneValve.Name != trackerValve.Name);
            FeldVerfolgen("lblValveGroup", "edtValveGroup", () => cloneTapLayout.MixValveGroupId != trackerTapLayout.MixValveGroupId);
            // The CAN member pair counts as changed when either the node, compared by its
            // technical string, or the valve number differs.
            FeldVerfolgen("lbLCanMember", "drpValveCanNode", () => Util.ToTechStringOrEmpty(cloneValve.CanNode) != Util.ToTechStringOrEmpty(trackerValve.CanNode)
                        || cloneValve.Number != trackerValve.Number);
            FeldVerfolgen("lblDrinkArticleType", "drpDrinkArticleType", () => cloneTapLayout.Type != trackerTapLayout.Type);
            FeldVerfolgen("lblMixPartner", "drpMixPartner", () => Util.ToTechStringOrEmpty(cloneValve.MixPartner) != Util.ToTechStringOrEmpty(trackerValve.MixPartner));
            FeldVerfolgen("lblMixRatio", "edtMixRatio", () => cloneValve.MixRatio != trackerValve.MixRatio);
            // References are compared by technical string, so two different instances of the same
            // counter, pool or indicator count as unchanged.
            FeldVerfolgen("lblFlowCounter", "drpFlowCounter", () => Util.ToTechStringOrEmpty(cloneTapLayout.FlowCounter) != Util.ToTechStringOrEmpty(trackerTapLayout.FlowCounter));
            FeldVerfolgen("lblTapPool", "drpTapPool", () => Util.ToTechStringOrEmpty(cloneTapLayout.TapPool) != Util.ToTechStringOrEmpty(trackerTapLayout.TapPool));
            FeldVerfolgen("lblEmptyIndicator", "drpEmptyIndicatorCanNode", () => Util.ToTechStringOrEmpty(cloneTapLayout.EmptyIndicator) != Util.ToTechStringOrEmpty(trackerTapLayout.EmptyIndicator));

            FeldVerfolgen("lblFlowTimePerLiterMs", "edtFlowTimePerLiterMs", () => cloneValve.FlowTimePerLiterMs != trackerValve.FlowTimePerLiterMs);
            FeldVerfolgen("lblDefaultPowerPercent", "nmDefaultPowerPercent", () => cloneValve.DefaultPowerPercent != trackerValve.DefaultPowerPercent);
            FeldVerfolgen("lblOpenTimeMs", "nmOpenTimeMs", () => cloneValve.OpenTimeMs != trackerValve.OpenTimeMs);
            FeldVerfolgen("lblRefreshIntervalSeconds", "nmRefreshIntervalSeconds", () => cloneValve.RefreshIntervalSeconds != trackerValve.RefreshIntervalSeconds);
            FeldVerfolgen("lblPumpMinPowerPercent", "nmPumpMinPowerPercent", () => cloneValve.PumpMinPowerPercent != trackerValve.PumpMinPowerPercent);
            FeldVerfolgen("lblTimeoutSeconds", "nmTimeoutSeconds", () => cloneValve.TimeoutSeconds != trackerValve.TimeoutSeconds);
            FeldVerfolgen("lblLeverToKeyNum", "nmLeverToKeyNum", () => cloneValve.LeverToKeyNum != trackerValve.LeverToKeyNum);
            // A missing automatic-reverse object counts as -1 on either side: absent versus absent
            // is equal, while absent versus a value of 5 is a change.
            FeldVerfolgen("lblAutomaticReverse", "nmAutomaticReverse", () => (cloneValve.AutomaticReverse?.Value ?? -1) != (trackerValve.AutomaticReverse?.Value ?? -1));
        }

        /// <summary>
        /// Refused while multiselect is active. The working copy is dropped, the form switches to
        /// new-entry mode and LoadData creates or takes the new valve. loadingData stays raised
        /// during loading and display, so the change handlers fired by filling do nothing; the
        /// finally block lowers it even when loading throws.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            if (IsMultiselectActive()) return Task.CompletedTask;
            cloneValve = null;
            SetNewEditMode(true);
            SetFooterButton();
            loadingData = true;
            try
            {
                SetEditable(LoadData());
                DisplayData();
            }
            finally
            {
                loadingData = false;
            }
            return Task.CompletedTask;
        }

        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);
            // Template recording is offered only outside popups, only when editing an existing
            // entry, and only when the login level permits templates.
            SetTemplateMode(VorlagenModus.Aufzeichnen,
                !PopupMode && !newEntryMode && MuxTaltanorUser.MayUseTemplates(ObsaTraConfig.Instance.GetLoginLevel()));
        }

        protected override Task VorlageKlickAsync()
        {
            // Only the working tap layout is serialised to JSON for the template editor; the valve
            // is not part of the template.
            ObsaTra.Desktop.Masken.Auswahl.UcTemplateEdit.Zeige(
                FormConnector.FormConnectorEnum,
                Newtonsoft.Json.JsonConvert.SerializeObject(this.cloneTapLayout),
                TemplateDataType.TAPLAYOUT);
            return Task.CompletedTask;
        }

        private void SetFooterButton()
        {
            // Popups keep their own footer. Otherwise the save and delete buttons depend on a
            // valve being loaded, and duplication is offered only in new-entry mode.
            if (PopupMode)
            {
                return;
            }
            SetButtonFooter(cloneValve != null, NeuAnlageModus);
            DuplikatSichtbar = NeuAnlageModus;
        }

        /// <summary>
        /// Runs before the save. It first resets the propagation answer and skips new entries or an
        /// empty form. After pulling the inputs, it asks whether the changed mix ratio should be
        /// carried over to the keys, but only when MuxValve reports a propagation candidate and the
        /// valve has at least one key. The new ratio replaces {0} in the question.
        /// </summary>
        protected override async Task VorSpeichernAsync()
        {
            mixRatioPropagationConfirmed = false;
            if (cloneValve == null || NeuAnlageModus)
            {
                return;
            }
            UpdateData();
            UpdateDataMixValue();
            if (cloneTapLayout != null && MuxValve.IsMixRatioPropagationCandidate(SmartProductCompare, cloneValve, cloneTapLayout.Type)
                && GetDataLoader().GetKeyCtl().GetKeys(cloneValve, true).Count > 0)
            {
                DialogErgebnis dialog = await Dialog.ZeigeAsync(Ausgabetexte.UpdateKeysAdditionRatio.Replace("{0}", cloneValve.MixRatio.ToString()),
                    Ausgabetexte.Question, DialogKnoepfe.JaNein);
                mixRatioPropagationConfirmed = dialog == DialogErgebnis.Ja;
            }
        }

        /// <summary>
        /// Returns false without a valve. Inputs, mix values and flow time are pulled into the
        /// working copy, then validated with beforeSave true. A new beverage-line entry is only
        /// handed to the line and the popup is closed with no persisting. Otherwise the data is
        /// saved, the connector and its parent are notified, and existing entries outside popups
        /// are reloaded from storage.
        /// </summary>
        public override Boolean SaveData()
        {
            if (cloneValve == null)
            {
                return false;
            }
            Boolean result = false;
            UpdateData();
            UpdateDataMixValue();
            UpdateFlowTimePerLiterMs(cloneValve);
            if (DataValid(true))
            {
                if (beverageMode && NeuAnlageModus)
                {
                    this.BeverageLine.Valve = cloneValve;
                    this.BeverageLine.TapLayout = cloneTapLayout;
                    PopupBeenden(null);
                    return true;
                }

                // A normal save passes hardcodeBaseUpdate false; only the duplicate resolution in
                // DuplikatAufloesenAsync passes true.
                result = DoSaveData(cloneValve, cloneTapLayout, false);

                if (cloneValve != null)
                {
                    FormConnector.Update(cloneValve);
                    FormConnector.GetParent()?.Update(cloneValve);
                }

                if (!NeuAnlageModus && !PopupMode)
                {
                    ResetData();
                }
            }
            return result;
        }

        /// <summary>
        /// Bundles the valve, layout, previous state, auxiliary and switching assignments, and the
        /// target module into one edit state, and saves it through ValveCtl. Mix sequence types are
        /// synchronised only outside popups. The remaining steps depend on the outcome and on the
        /// mode: aborted, popup, new entry or edit.
        /// </summary>
        private Boolean DoSaveData(Valve valve, TapLayout tapLayout, Boolean hardcodeBaseUpdate)
        {
            ValveEditState valveEditState = new ValveEditState(valve, tapLayout, this.NeuAnlageModus, hardcodeBaseUpdate)
            {
                PreviousValve = SmartProductCompare,
                AuxValveAssignments = GetAuxValveAssignments(),
                SwitchingSupported = switchingSupported,
                UseSwitching = ChkUseSwitching,
                SwitchingAssignments = GetSwitchingAssignments(),
                TargetModuleNr = GetActModuleNr(),
                SyncMixSequenceType = !PopupMode
            };
            TaltanorMessageContainer messageContainer = new TaltanorMessageContainer("Valves");
            // The answer is copied and the field cleared before saving, so the callback gives the
            // same answer to every question the save asks, and a later save starts with no answer.
            Boolean confirmed = this.mixRatioPropagationConfirmed;
            this.mixRatioPropagationConfirmed = false;
            ValveSaveResult result = this.valveCtl.SaveValveWithLayout(valveEditState, messageContainer, _ => confirmed);
            Boolean saved = result.Result;
            // Only a switching valve has its auxiliary assignments saved with it, so only then is
            // the pending-change flag cleared.
            if (MuxValve.IsSwitching(valve))
            {
                auxValvesChanged = false;
            }
            // On abort, the collected messages are shown without waiting for the dialog, and the
            // working layout is kept as it was.
            if (result.Aborted)
            {
                Dialog.ZeigeAsync(messageContainer.GetMessageStringAllType(), Ausgabetexte.Info, DialogKnoepfe.Ok);
                return saved;
            }
            // Takes over the layout as stored. Each duplicate the save created gets a tile without
            // taking focus.
            cloneTapLayout = result.TapLayout;
            foreach (Valve duplicate in result.CreatedDuplicates)
            {
                CreateNewTaltanorButton(duplicate, false);
            }
            // In a popup the stored valve is re-read and becomes the popup result, which
            // BtnAddSwitchingAsync reads as PopupErgebnis. In beverage mode the line's own valve
            // and layout objects are updated in place before the popup closes.
            if (PopupMode)
            {
                SmartProductCompare = this.valveCtl.GetReservoir().GetSmartProduct(valve.DBKey, true);
                if (beverageMode)
                {
                    BeverageLine.Valve.Update(valve);
                    BeverageLine.TapLayout.Update(cloneTapLayout);
                }
                PopupBeenden(SmartProductCompare);
                return saved;
            }
            // After the first save of a new entry, the stored valve becomes the baseline, the
            // default type follows the saved type, the working copy is cloned from storage, the
            // form switches to edit mode, and a tile with focus is added.
            if (NeuAnlageModus)
            {
                SmartProductCompare = this.valveCtl.GetReservoir().GetSmartProduct(valve.DBKey, true);
                defValveTypeEnum = valve.Type;
                cloneValve = Valve.Clone(SmartProductCompare);
                SetNewEditMode(false);
                SetFooterButton();
                CreateNewTaltanorButton(SmartProductCompare, true);
            }
            else
            {
                FormConnector.Update(valve);
            }
            return saved;
        }

        /// <summary>
        /// Does nothing without a menu or product. With setFocus a new tile is created through
        /// NeueKachel, otherwise the tile is only added.
        /// </summary>
        private void CreateNewTaltanorButton(SmartProduct smartProduct, Boolean setFocus)
        {
            if (Menue == null || smartProduct == null)
            {
                return;
            }
            if (setFocus)
            {
                Menue.NeueKachel(smartProduct);
                return;
            }
            Menue.KachelHinzufuegen(smartProduct);
        }

        /// <summary>
        /// Produces one assignment per listed row, checked or not, so the controller receives both
        /// additions and removals.
        /// </summary>
        private List<ValveAssignment> GetAuxValveAssignments()
            => AuxValves.Select(x => new ValveAssignment(x.Valve, x.Haken)).ToList();

        /// <summary>
        /// Rows without a valve are skipped; all other rows are passed with their checked state.
        /// </summary>
        private List<ValveAssignment> GetSwitchingAssignments()
            => Switchings
                .Where(x => x.Valve != null)
                .Select(x => new ValveAssignment(x.Valve, x.Haken))
                .ToList();

        /// <summary>
        /// Switches back to edit mode and reloads from storage with loadingData raised. DataValid
        /// then refreshes the header info and highlighted controls. The multiselect lock is
        /// reapplied after loading, once the flag is lowered.
        /// </summary>
        public override void ResetData()
        {
            SetNewEditMode(false);
            loadingData = true;
            try
            {
                SetEditable(LoadData());
                SetFooterButton();
                DisplayData();
                DataValid();
            }
            finally
            {
                loadingData = false;
            }
            ApplyMultiselectState();
        }

        /// <summary>
        /// Reports no change without a connector, without a key outside new-entry mode, or without
        /// a working copy. Pending checkbox changes count at once. Otherwise UpdateData pulls the
        /// inputs first, so the comparison sees what is typed. The valve is compared with the
        /// stored baseline, and valves that have a layout are also compared with the layout
        /// GetTapLayout returns now.
        /// </summary>
        public override Boolean DataChanged()
        {
            if (FormConnector == null) return false;
            if (FormConnector.DBKey == null && !NeuAnlageModus) return false;
            if (cloneValve == null) return false;
            if (auxValvesChanged) return true;
            UpdateData();
            if (!cloneValve.Equals(SmartProductCompare))
            {
                return true;
            }
            if (!MuxValve.HasNoTapLayout(cloneValve))
            {
                TapLayout tapLayout = GetTapLayout(cloneValve);
                if (!cloneTapLayout.Equals(tapLayout))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the form inputs into the working copy in a fixed order: CAN node, number, type,
        /// mix values, name, numeric parameters, automatic reverse, pump power, then the tap
        /// layout. Drop-downs with no selection fall back to int.MinValue for the number and to the
        /// current value for the type.
        /// </summary>
        protected override void UpdateData()
        {
            if (cloneValve == null)
            {
                return;
            }

            if (DrpValveCanNode != null)
            {
                cloneValve.SetCanNode(DrpValveCanNode.CanNode);
            }
            if (DrpEmptyIndicatorCanNode != null)
            {
                // The selected empty-indicator id is looked up as a CAN node key in the valve's
                // module; when no node is found, the remembered empty indicator is dropped.
                DBKey canNodeKey = new DBKey(cloneValve.ModuleNr, FormUtils.GetDrpValue(DrpEmptyIndicatorCanNode, int.MinValue));
                CanNode node = canNodeCtl.GetReservoir().GetSmartProduct(canNodeKey, false);
                {
                    if (node == null)
                    {
                        cloneEmptyIndicator = null;
                    }
                }
            }
            cloneValve.Number = FormUtils.GetDrpValue(DrpValveCanNodeNumber, int.MinValue);
            cloneValve.Type = (ValveTypeEnum)FormUtils.GetDrpValue(DrpVentiltyp, (int)cloneValve.Type);
            UpdateDataMixValue();
            cloneValve.Name = Text(EdtName, cloneValve.Name);
            cloneValve.DefaultPowerPercent = DefaultPowerPercent.SetValue(NmDefaultPowerPercent);
            cloneValve.OpenTimeMs = OpenTimeMs.SetValue(NmOpenTimeMs);
            cloneValve.RefreshIntervalSeconds = RefreshIntervalSeconds.SetValue(NmRefreshIntervalSeconds);
            cloneValve.TimeoutSeconds = TimeoutSeconds.SetValue(NmTimeoutSeconds);
            cloneValve.LeverToKeyNum = LeverToKeyNum.SetValue(NmLeverToKeyNum);
            // Written only when the object exists and the text parses to at least 0. For example,
            // "12" is stored, while the "-1" written on unchecking leaves the stored value
            // untouched.
            if (cloneValve.AutomaticReverse != null && Util.ToIntOrDefault(NmAutomaticReverse, -1) > -1)
            {
                cloneValve.AutomaticReverse.Value = AutomaticReverse.SetValue(NmAutomaticReverse);
            }
            SetLblRefreshText(cloneValve);

            // The pump minimum is read only while the pump parameters are shown, so hidden inputs
            // do not overwrite it.
            if (PumpParamsVisible)
            {
                cloneValve.PumpMinPowerPercent = this.PumpMinPowerPercent.SetValue(NmPumpMinPowerPercent);
            }
           
            // The layout is updated last, after the type and mix values, because UpdateTapLayout
            // reads the valve's type. The valve's group field then mirrors the layout's group.
            if (cloneTapLayout != null)
            {
                UpdateTapLayout();
                cloneValve._TapLayoutValveGroup = cloneTapLayout.MixValveGroupId;
            }
        }

        /// <summary>
        /// Mix values are taken only when the valve supports a drink article type and the partner
        /// input is shown. The placeholder entry (id int.MinValue) means no partner, and a ratio
        /// that does not parse keeps the previous one. In every other case the partner is cleared
        /// and the ratio set to double.MinValue, which SetForm later shows as "0".
        /// </summary>
        private void UpdateDataMixValue()
        {
            if (MuxValve.SupportsDrinkArticleType(cloneValve) && MixPartnerVisible)
            {
                cloneValve.SetMixPartner(DrpMixPartner == null || DrpMixPartner.Id == int.MinValue ? null : DrpMixPartner.Tag as Valve);
                if (Util.TryParseInput(EdtMixRatio, out double mixRatio))
                {
                    cloneValve.MixRatio = mixRatio;
                }
            }
            else
            {
                cloneValve.SetMixPartner(null);
                cloneValve.MixRatio = double.MinValue;
            }
        }

        /// <summary>
        /// Uebernimmt die Zeit (ms) für den ersten Liter aus dem Eingabefeld "Zeit f. 1 l (Sek.)" im Valve.
        /// </summary>
        private void UpdateFlowTimePerLiterMs(Valve valve)
        {
            if (valve == null)
            {
                return;
            }
            // The input is in seconds and is stored in milliseconds, rounded away from zero; for
            // example "1.2345" gives 1234.5 and then 1235. Text that does not parse is logged as
            // info and the stored value is kept. Runs on every text change and again in SaveData.
            if (Util.TryParseInput(EdtFlowTimePerLiterMs, out double flowTimePerLiterMs))
            {
                SetFlowTimePerLiterMs((int)Math.Round(flowTimePerLiterMs * 1000, MidpointRounding.AwayFromZero));
            }
            else
            {
                LogWriter.Instance.Log(MessageType.INFO, Ausgabetexte.NoNumber.Replace("{0}", EdtFlowTimePerLiterMs));
            }
        }

        private void SetFlowTimePerLiterMs(int flowTimePerLiterMs)
        {
            // MuxValve decides the final value from the valve type. New entries also have the four
            // per-power flow times zeroed.
            cloneValve.FlowTimePerLiterMs = MuxValve.ResolveFlowTimePerLiterMs(cloneValve.Type, flowTimePerLiterMs);
            if (NeuAnlageModus)
            {
                cloneValve.FlowTimePerLiterMsAt25_Obsolte = 0;
                cloneValve.FlowTimePerLiterMsAt50_Obsolte = 0;
                cloneValve.FlowTimePerLiterMsAt75__Obsolte = 0;
                cloneValve.FlowTimePerLiterMsAt100__Obsolte = 0;
            }
        }

        private void UpdateTapLayout()
        {
            // The ref alias writes straight into the cloneTapLayout field.
            ref TapLayout tapLayout = ref cloneTapLayout;
            // A hidden group is stored as int.MinValue; an empty input counts as group 1.
            tapLayout.MixValveGroupId = !ValveGroupVisible ? int.MinValue : (int)(EdtValveGroup ?? 1);
            tapLayout.SetValve(cloneValve);
            // The counter, tap pool and empty indicator chosen in their drop-downs; the entries for
            // time control, "none" and "not assigned" carry no object and leave the layout without one.
            if (FlowCounterVisible)
            {
                tapLayout.SetFlowCounter(DrpFlowCounter?.Tag as FlowCounter);
            }
            if (TapPoolVisible)
            {
                tapLayout.SetTapPool(DrpTapPool?.Tag as TapPool);
            }
            if (EmptyIndicatorVisible)
            {
                tapLayout.SetEmptyIndicator(DrpEmptyIndicatorCanNode?.Tag as EmptyIndicator);
            }
            // The article type comes from the drop-down, keeping the current type when nothing is
            // selected, if the valve supports article types; otherwise it is the default layout
            // type for the valve type.
            tapLayout.Type = MuxValve.SupportsDrinkArticleType(cloneValve)
                ? (TapLayoutTypeEnum)FormUtils.GetDrpValue(DrpDrinkArticleType, (int)tapLayout.Type)
                : MuxValve.GetDefaultTapLayoutType(cloneValve.Type);
        }

        /// <summary>
        /// In new-entry mode the valve is taken from the beverage line, then from initNewValve, and
        /// otherwise created by InitNextValve for the current module and default type; there is no
        /// baseline. In edit mode an empty key hides the form and returns null, and a filled key
        /// loads the stored valve. The layout clone and tracker snapshots are then taken, and the
        /// returned valve goes to SetEditable.
        /// </summary>
        protected override SmartProduct LoadData()
        {
            if (NeuAnlageModus)
            {
                TlpGlobalVisible = true;
                if (BeverageLine != null)
                {
                    cloneValve = BeverageLine.Valve;
                }
                else if (initNewValve != null)
                {
                    cloneValve = initNewValve;
                }
                else
                {
                    cloneValve = InitDataManager.Instance.InitNextValve(this.GetActModuleNr(), defValveTypeEnum, null);
                }
                SmartProductCompare = null;
            }
            else
            {
                if (FormConnector.DBKeyIsEmpty())
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                    DuplikatSichtbar = false;
                    cloneValve = null;
                    SmartProductCompare = null;
                    return null;
                }
                // Two separate clones of the stored valve, so edits to the working copy never
                // touch the baseline that DataChanged compares against.
                SmartProductCompare = Valve.Clone(valveCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
                cloneValve = Valve.Clone(valveCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
            }
            if (cloneValve == null)
            {
                // A key that matches no valve in the reservoir is logged and yields no form data.
                LogWriter.Instance.Log(MessageType.ERROR, $"Keinen {"Valve"} gefunden für {FormConnector}");
                return null;
            }
            SetHeaderInfos(cloneValve);
            HighlightInvalidControls(TaltanorMessageContainer);
            // The layout is cloned, so edits do not touch the object held by the controller or the
            // beverage line until a save.
            cloneTapLayout = TapLayout.Clone(GetTapLayout(cloneValve));
            cloneEmptyIndicator = cloneTapLayout.EmptyIndicator;
            trackerValve = Valve.Clone(cloneValve);
            trackerTapLayout = TapLayout.Clone(cloneTapLayout);
            return cloneValve;
        }

        /// <summary>
        /// Fills every control from the working copy and layout. The previous loadingData value is
        /// restored at the end, so a caller that raised it keeps it raised. Fill order matters:
        /// SetVisible runs first, SetForm sets the group before FillDrpMixPartner reads it, and
        /// FillVentilzuordnung and FillSwitching need the valve type already applied.
        /// </summary>
        protected override void DisplayData()
        {
            if (cloneValve == null)
            {
                return;
            }
            Boolean oldLoading = loadingData;
            loadingData = true;
            try
            {
                TlpGlobalVisible = true;
                SetVisible(cloneValve);
                // Only power-locked (scale) valves show their door. The door is found by the valve id within the
                // same module.
                if (cloneValve.Type == ValveTypeEnum.POWER_LOCKED)
                {
                    ScaleDoor door = scaleDoorCtl.GetReservoir().GetSmartProducts(cloneValve.ModuleNr)
                        .FirstOrDefault(x => x.Valve != null && x.Valve.Id == cloneValve.Id);
                    LbLScaleDoor = door != null ? door.Description : (Ausgabetexte.ScaleDoor + " " + Ausgabetexte.NotAssigned);
                }
                EdtName = cloneValve.Name;
                SetForm(cloneValve, cloneTapLayout);
                FillDrpFlowCounter();
                SetDrpFlowCounter(cloneTapLayout.FlowCounter);
                // Fill before CanNode selection: FillDrpValveCanNode triggers FillDrpValveCanNodeNumber via OnDrpValveCanNodeChanged.
                FillValveType();
                FillDrpValveCanNode();
                FillDrpValveCanNodeNumber(circuitBoardCtl.GetCircuitBoard(cloneValve.CanNode, true));
                FillDrpTapPool();
                SetDrpTapPool(cloneTapLayout.TapPool);
                FillDrpDrinkArticleType();
                // The partner info label and the article type selection both use the list of valid
                // layouts computed from the current valve and layout.
                SetPartnerInfo(cloneValve);
                SetDrinkArticleType(cloneTapLayout.Type);
                FillDrpMixPartner();
                FillVentilzuordnung();
                FillEmptyIndicator(cloneEmptyIndicator);
                LblDefaultPowerPercentInfo = FormUtils.GetNumericRangeText(MuxValve.GetDefaultPowerPercentMin(cloneValve),
                    DefaultPowerPercent.Max, Ausgabetexte.PercentMe);
                // The key grid is rebuilt on every display, so keys edited elsewhere show up after
                // a reload.
                FillKeyGrid(cloneValve);

                // The module-number panel is shown only when the loader's major version is above
                // 51; the text comes from the domain manager's state description for the valve.
                if (DataLoaderFactory.Instance.GetMajorVersion() > 51)
                {
                    PnlModulNumbersVisible = true;
                    LblModulNumbers = GetDataLoader().GetDomainManager().GetDomainStateDescription(cloneValve);
                }
                else
                {
                    PnlModulNumbersVisible = false;
                }
                LblDefaultPowerPercent = MuxValve.IsPump(cloneValve) ? Ausgabetexte.DefaultPumpPerformance : Ausgabetexte.PowerPercentHold;

                // Switchings are listed unchecked, then SelectSwitching checks the ones stored for
                // this valve. The change flag is cleared afterwards, since these callbacks run
                // while loading.
                FillSwitching();
                SelectSwitching(cloneValve);
                auxValvesChanged = false;
                // For valves with groups, the value comes from the valve's group field. New
                // main-ingredient mix layouts get a group proposal from the controller instead.
                if (MuxValve.SupportsValveGroup(cloneValve))
                {
                    SetNmValue(cloneValve._TapLayoutValveGroup);
                    if (NeuAnlageModus && cloneTapLayout.Type == TapLayoutTypeEnum.MIX_MAIN_INGEDIENT)
                    {
                        SetNmValue(valveCtl.GetDefaultMixValveGroup(cloneValve, cloneTapLayout.Type, cloneTapLayout, null));
                    }
                }
                // TranslateComponent sets the default-power label and info text and the refresh
                // label once more, after the values assigned above.
                TranslateComponent();

                // The popup's group id is applied once and last, so it overrides the proposals
                // above. Setting EdtValveGroup also refills the mix-partner list.
                if (popupMixValveGroupId != null)
                {
                    int mixValveGroupId = (int)popupMixValveGroupId;
                    popupMixValveGroupId = null;
                    EdtValveGroup = mixValveGroupId;
                }
            }
            finally
            {
                loadingData = oldLoading;
            }
        }

        /// <summary>
        /// Clamps into the group range read from SysParams. With a range of 1 to 10, 0 becomes 1
        /// and 12 becomes 10.
        /// </summary>
        private void SetNmValue(int wert)
        {
            EdtValveGroup = Math.Clamp(wert, EdtValveGroupMinimum, EdtValveGroupMaximum);
        }

        /// <summary>
        /// Lists the keys that use the valve. Each row gets the info text of the mix recipe built
        /// from that key's mix sequence.
        /// </summary>
        private void FillKeyGrid(Valve valve)
        {
            ProductKeys.Clear();
            List<Key> keys = GetDataLoader().GetKeyCtl().GetKeys(valve, true);
            foreach (GridKey gridKey in GetDataLoader().GetKeyCtl().CreateGridKeyList(keys))
            {
                List<MixSequence> mixSequence = GetDataLoader().GetMixSequenceCtl().GetMixSequence(gridKey.GetKey());
                gridKey.AdditionalInfo = new MixRecipe(mixSequence).GetInfo();
                ProductKeys.Add(gridKey);
            }
        }

        /// <summary>
        /// Turns the valve values into input texts. Flow time is shown in seconds: 2500 ms gives
        /// "2.5". A group of int.MinValue is shown as 1, and a ratio of double.MinValue as "0".
        /// When automatic reverse is already active, the checkbox is shown checked and disabled.
        /// </summary>
        private void SetForm(Valve valve, TapLayout tapLayout)
        {
            LblDefaultPowerPercentInfo = FormUtils.GetNumericRangeText(MuxValve.GetDefaultPowerPercentMin(valve), 
                DefaultPowerPercent.Max, Ausgabetexte.PercentMe);
            NmDefaultPowerPercent = valve.DefaultPowerPercent.ToString();
            NmPumpMinPowerPercent = valve.PumpMinPowerPercent.ToString();
            NmOpenTimeMs = valve.OpenTimeMs.ToString();
            NmRefreshIntervalSeconds = valve.RefreshIntervalSeconds.ToString();
            NmTimeoutSeconds = valve.TimeoutSeconds.ToString();
            NmLeverToKeyNum = valve.LeverToKeyNum.ToString();
            NmAutomaticReverse = valve.AutomaticReverse?.Value.ToString();
            EdtFlowTimePerLiterMs = (Convert.ToDecimal(valve.FlowTimePerLiterMs) / 1000).ToString();
            SetNmValue(tapLayout.MixValveGroupId != int.MinValue ? tapLayout.MixValveGroupId : 1);
            EdtMixRatio = valve.MixRatio == double.MinValue ? "0" : Convert.ToString(valve.MixRatio);
            ChkAutomaticReverse = valve.IsAutomaticReverseActive();
            ChkAutomaticReverseEnabled = !valve.IsAutomaticReverseActive();
        }

        /// <summary>
        /// Outside beverage mode the controller returns the valve's layout, creating one when
        /// needed; in beverage mode the line's own layout is used.
        /// </summary>
        private TapLayout GetTapLayout(Valve valve)
        {
            if (BeverageLine == null)
            {
                return this.tapLayoutCtl.GetOrCreateTapLayout(valve);
            }
            return BeverageLine.TapLayout;
        }

        /// <summary>
        /// Builds the auxiliary-valve list, and only for switching valves. Other valves of the same
        /// module are listed, skipping the valve itself and code caps. A row is checked when an
        /// auxiliary record has that valve as the controlling one and this valve as its auxiliary.
        /// Unchecked rows appear only if MuxValveSwitch accepts them as an assignment.
        /// </summary>
        private void FillVentilzuordnung()
        {
            AuxValves.Clear();
            if (!MuxValve.IsSwitching(cloneValve))
            {
                return;
            }
            foreach (Valve eintrag in this.valveCtl.GetReservoir().GetSmartProducts(cloneValve.ModuleNr))
            {
                if (eintrag.Id == cloneValve.Id || MuxValve.IsCodeCap(eintrag))
                {
                    continue;
                }
                Boolean haken = this.auxValveCtl.GetReservoir().GetSmartProducts(eintrag.ModuleNr).Any(x =>
                    x.ControllingValve != null && x.ControllingValve.Id == eintrag.Id && x.AuxiliaryValve != null && x.AuxiliaryValve.Id == cloneValve.Id);
                if (haken || MuxValveSwitch.IsAssignmentValid(eintrag))
                {
                    AuxValves.Add(new HakenEintrag(eintrag.DisplayMember, eintrag, haken, AuxValveHakenGeaendert));
                }
            }
        }

        private void AuxValveHakenGeaendert(HakenEintrag eintrag)
        {
            auxValvesChanged = true;
        }

        /// <summary>
        /// Lists the boards the controller offers for the valve. It preselects the valve's current
        /// board, or the first board when the valve has none. The matching instance from the list
        /// is preferred, so the selection refers to an item of the bound collection.
        /// </summary>
        private void FillDrpValveCanNode()
        {
            CanNodes.Clear();
            List<CircuitBoard> circuitBoards = circuitBoardCtl.GetDomainValveCircuitBoards(cloneValve);
            foreach (CircuitBoard b in circuitBoards)
            {
                CanNodes.Add(b);
            }
            CircuitBoard circuitBoard = circuitBoardCtl.GetCircuitBoard(cloneValve.CanNode, true);
            if (circuitBoard == null && circuitBoards.Count > 0)
            {
                circuitBoard = circuitBoards[0];
            }
            DrpValveCanNode = circuitBoard != null 
                ? (CanNodes.FirstOrDefault(x => x.Equals(circuitBoard)) ?? circuitBoard) 
                : null;
        }

        /// <summary>
        /// Lists the numbers still free on the board and preselects the valve's number. An unsaved
        /// valve (id int.MinValue) gets the first free number when its number is not in the list,
        /// or when the board differs from the one used last. For example, moving a new valve from
        /// node A to node B preselects B's first free number.
        /// </summary>
        private void FillDrpValveCanNodeNumber(CircuitBoard circuitBoard)
        {
            if (circuitBoard == null)
            {
                return;
            }
            Selector selector = new Selector(circuitBoard.GetValveCanNodeNumbersAvailable(cloneValve, null));
            CanNodeNumbers.Clear();
            foreach (SelectorItem eintrag in selector.GetSelectors())
            {
                CanNodeNumbers.Add(eintrag);
            }
            DrpValveCanNodeNumber = CanNodeNumbers.FirstOrDefault(x => x.Id == cloneValve.Number);
            if ((DrpValveCanNodeNumber == null && cloneValve.Id == int.MinValue)
                || (cloneValve.Id == int.MinValue && lastSelectedCanNode != null
                    && lastSelectedCanNode.Id != circuitBoard.CanNode.Id))
            {
                DrpValveCanNodeNumber = CanNodeNumbers.FirstOrDefault();
            }
            lastSelectedCanNode = circuitBoard.CanNode;
        }

        private void FillDrpFlowCounter()
        {
            this.FlowCounterItems.Clear();
            // Every type except stop (inlet) valves gets the time control entry with id int.MinValue. An
            // stop valve therefore cannot run without a flow counter here.
            if (cloneValve.Type != ValveTypeEnum.STOP)
            {
                FlowCounterItems.Add(new SelectorItem(Ausgabetexte.ZeitsteuerungAktiv, int.MinValue));
            }
            // The offered counters depend on the working layout, so the counter already assigned
            // to it can appear alongside free ones.
            IEnumerable<FlowCounter> flowCounter = beverageLinesCtl.GetAvailableFlowCounters(cloneTapLayout);
            foreach (FlowCounter fc in flowCounter)
            {
                FlowCounterItems.Add(new SelectorItem(fc.DisplayMember, fc.Id, fc));
            }
        }

        private void SetDrpFlowCounter(FlowCounter flowCounter)
        {
            // A missing counter selects the time control entry. For a stop valve nothing is
            // selected in that case.
            int id = flowCounter?.Id ?? int.MinValue;
            DrpFlowCounter = FlowCounterItems.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// A missing tap pool selects the "not assigned" placeholder with id int.MinValue.
        /// </summary>
        private void SetDrpTapPool(TapPool tapPool)
        {
            int id = tapPool?.Id ?? int.MinValue;
            DrpTapPool = TapPoolItems.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Lists the empty indicators of the current module after a "not assigned" placeholder,
        /// then selects the one with the given id, or the placeholder when none is given.
        /// </summary>
        private void FillEmptyIndicator(EmptyIndicator emptyIndicator)
        {
            EmptyIndicatorItems.Clear();
            EmptyIndicatorItems.Add(new SelectorItem(Ausgabetexte.NotAssigned, int.MinValue));
            foreach (EmptyIndicator indicator in GetDataLoader().GetEmptyIndicatorCtl().GetReservoir().GetSmartProducts(GetActModuleNr(), false))
            {
                EmptyIndicatorItems.Add(new SelectorItem(indicator.DisplayMember, indicator.Id, indicator));
            }
            int id = emptyIndicator?.Id ?? int.MinValue;
            DrpEmptyIndicatorCanNode = EmptyIndicatorItems.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// A saved valve may switch only to types valid for its existing state. A new valve in a
        /// beverage line gets the types valid there. Any other new valve can take every type. The
        /// current type is then preselected.
        /// </summary>
        private void FillValveType()
        {
            List<ValveTypeEnum> valveTypes;
            if (cloneValve.Id != int.MinValue)
            {
                valveTypes = this.valveCtl.GetValidValveTypesForExisting(cloneValve, cloneTapLayout);
            }
            else if (BeverageLine != null)
            {
                valveTypes = this.valveCtl.GetValidValveTypesForNewInBeverageLine(cloneValve, cloneTapLayout);
            }
            else
            {
                valveTypes = this.valveCtl.GetAllValveTypes();
            }

            ValveTypeItems.Clear();
            foreach (ValveTypeEnum itemValveTypeEnum in valveTypes)
            {
                ValveTypeItems.Add(new SelectorItem(Util.EnumTranslate(itemValveTypeEnum), (int)itemValveTypeEnum));
            }
            DrpVentiltyp = ValveTypeItems.FirstOrDefault(x => x.Id == (int)cloneValve.Type);
        }

        /// <summary>
        /// The first entry is the "not assigned" placeholder. The controller's available partners
        /// for the entered group (1 when empty) are narrowed to MIX valves other than this one, and
        /// the current partner is preselected.
        /// </summary>
        private void FillDrpMixPartner()
        {
            if (cloneValve == null)
            {
                return;
            }
            MixPartnerItems.Clear();
            MixPartnerItems.Add(new SelectorItem(Util.EnumTranslate(FlowCounterModeEnum.NOT_ASSIGNED), int.MinValue));
            List<Valve> mixpartners = valveCtl.GetMixpartnerAvaliable(cloneValve, (int)(EdtValveGroup ?? 1));
            foreach (Valve valve in mixpartners)
            {
                if (valve.Type == ValveTypeEnum.MIX && valve.Id != cloneValve.Id)
                {
                    MixPartnerItems.Add(new SelectorItem(valve.DisplayMember, valve.Id, valve));
                }
            }
            int id = cloneValve.MixPartner?.Id ?? int.MinValue;
            DrpMixPartner = MixPartnerItems.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Only the list is filled here; SetDrinkArticleType selects the entry, falling back to the
        /// INVALD entry when the current type is not offered.
        /// </summary>
        private void FillDrpDrinkArticleType()
        {
            DrinkArticleTypeItems.Clear();
            List<TapLayoutTypeEnum> validTapLayouts = valveCtl.GetValidTapLayouts(cloneValve, cloneTapLayout);
            foreach (TapLayoutTypeEnum tapLayout in validTapLayouts)
            {
                DrinkArticleTypeItems.Add(new SelectorItem(Util.EnumTranslate(tapLayout), (int)tapLayout));
            }
        }

        private void SetDrinkArticleType(TapLayoutTypeEnum tapLayoutTypeEnum)
        {
            DrpDrinkArticleType = DrinkArticleTypeItems.FirstOrDefault(x => x.Id == (int)tapLayoutTypeEnum)
                ?? DrinkArticleTypeItems.FirstOrDefault(x => x.Id == (int)TapLayoutTypeEnum.INVALD);
        }

        /// <summary>
        /// Lists the valves that use this valve as their mix partner, but only when a main-category
        /// layout type is valid for it. The trailing separator is trimmed, so "(A, B, " becomes
        /// "(A, B)". With several main categories the same text is built again.
        /// </summary>
        private void SetPartnerInfo(Valve valve)
        {
            LblUsedAsPartner = "";
            IEnumerable<TapLayoutTypeEnum> allValidTapLayouts = valveCtl.GetValidTapLayouts(cloneValve, cloneTapLayout);
            foreach (TapLayoutTypeEnum valveType in allValidTapLayouts)
            {
                if (MuxTaplayout.IsMainCategory(valveType))
                {
                    List<Valve> mixpartners = valveCtl.GetMixpartner(valve);
                    if (mixpartners.Count > 0)
                    {
                        string mixpartnerInfo = Ausgabetexte.UsedAsMixPartner + " (";
                        foreach (Valve mixpartner in mixpartners)
                        {
                            mixpartnerInfo += mixpartner.GetBusInfo() + ", ";
                        }
                        LblUsedAsPartner = mixpartnerInfo.TrimEnd(' ').TrimEnd(',') + ")";
                    }
                }
            }
        }

        /// <summary>
        /// Lists the tap pools of the valve's module after a placeholder, labelled with the drink
        /// article name or an error text when the pool has no article.
        /// </summary>
        private void FillDrpTapPool()
        {
            TapPoolItems.Clear();
            TapPoolItems.Add(new SelectorItem(Util.EnumTranslate(FlowCounterModeEnum.NOT_ASSIGNED), int.MinValue));
            foreach (TapPool tapPool in tapPoolCtl.GetReservoir().GetSmartProducts(cloneValve.ModuleNr))
            {
                string displayName = tapPool.DrinkArticle != null ? tapPool.DrinkArticle.Name : Ausgabetexte.Error_Data;
                TapPoolItems.Add(new SelectorItem(displayName, tapPool.Id, tapPool));
            }
        }

        /// <summary>
        /// Derives all visibility flags from the valve's type helpers. A new beverage-line entry
        /// hides the pump, valve, type and flow-time parameters. SetBeverageLineVisible runs after
        /// the individual flags, so for such an entry it hides the counter, pool, indicator,
        /// switching and key grid even if they were set visible above.
        /// </summary>
        private void SetVisible(Valve valve)
        {
            Boolean beverageLineNew = (BeverageLine != null) && NeuAnlageModus;
            DrinkArticleTypeVisible = MuxValve.SupportsDrinkArticleType(cloneValve);
            SetSwitchingVisible(MuxValveSwitch.IsAssignmentValid(valve));
            ValveGroupVisible = MuxValve.SupportsValveGroup(valve);
            FlowCounterVisible = MuxValve.SupportsFlowCounter(valve);
            TapPoolVisible = MuxValve.SupportTapPool(valve);
            SetMixPartnerVisible(MuxValve.SupporsMixPartner(valve, cloneTapLayout));
            EmptyIndicatorVisible = MuxValve.SupportsEmptyIndicator(valve);
            PumpParamsVisible = (MuxValve.IsPump(valve) || MuxValve.IsAuxPump(valve)) && !beverageLineNew;
            ValveParamsVisible = !MuxValve.IsPump(valve) && !MuxValve.IsAuxPump(valve) && !MuxValve.IsCodeCap(valve) && !beverageLineNew;
            AddVentilzuordnungVisible = MuxValve.IsSwitching(valve);
            TypParameterVisible = !MuxValve.IsCodeCap(valve) && !beverageLineNew;
            TimeLiterVisible = !MuxValve.IsPowerLocked(valve) && !MuxValve.IsActuator(valve) && !beverageLineNew;
            LbLScaleDoorVisible = MuxValve.IsPowerLocked(valve);
            DefaultPowerPercentVisible = !MuxValve.IsCodeCap(valve);
            SetBeverageLineVisible(false);
            // The timeout can be edited only at technician login level or above, and never for
            // code caps or a new beverage-line entry.
            NmTimeoutSecondsEnabled = !MuxValve.IsCodeCap(valve) && !beverageLineNew && ObsaTraConfig.Instance.GetLoginLevel() >= TaltanorUserLevel.TECHNICIAN;
            // Shown only from major version 63, never for actuators, and only when the jumper
            // setting is on (default true).
            LeverToKeyNumVisible = DataLoaderFactory.Instance.GetMajorVersion() >= 63 && !MuxValve.IsActuator(valve) 
                && ObsaTraConfig.Instance.GetConfigValueBool(ObsaTraConfigEnum.JumperLeverToKeyNumEnabled, true);
            AutomaticReverseVisible = MuxValve.SupportAutomaticReverse(DataLoaderFactory.Instance.GetMajorVersion(), valve);
            // The type and CAN node stay locked for an existing valve that is the gas valve of a
            // pressure controller; new entries are always editable.
            TypeAndCanNodeEnabled = NeuAnlageModus || !valveCtl.IsGasValveOfPressureController(valve);
        }

        /// <summary>
        /// Has an effect only for a new entry of a beverage line; otherwise the flags set by
        /// SetVisible stay.
        /// </summary>
        private void SetBeverageLineVisible(Boolean visible)
        {
            if (BeverageLine == null || !NeuAnlageModus)
            {
                return;
            }
            GridKeyVisible = visible;
            FlowCounterVisible = visible;
            TapPoolVisible = visible;
            EmptyIndicatorVisible = visible;
            SetSwitchingVisible(visible);
        }

        private void SetSwitchingVisible(Boolean visible)
        {
            switchingSupported = visible;
            LblSwitchingsVisible = visible;
            SetSwitchingListVisible();
        }

        /// <summary>
        /// The list shows when switching is supported and the checkbox is set; the checkbox shows
        /// only while the list is hidden. Unchecking every row posts ChkUseSwitching back to false,
        /// which brings the checkbox back.
        /// </summary>
        private void SetSwitchingListVisible()
        {
            Boolean visible = switchingSupported && ChkUseSwitching;
            ChkBxSwitchingVisible = visible;
            ChkUseSwitchingVisible = switchingSupported && !visible;
        }

        /// <summary>
        /// Mix partners are shown only when the valve supports them and the loader's major version
        /// is at least 48.
        /// </summary>
        private void SetMixPartnerVisible(Boolean mixPartnerAvailable) 
            => MixPartnerVisible = mixPartnerAvailable && !(DataLoaderFactory.Instance.GetMajorVersion() < 48);

        private void TranslateComponent()
        {
            LblDefaultPowerPercentInfo = DefaultPowerPercent.GetNumericRangeText(Ausgabetexte.PercentMe);
            SetLblRefreshText(cloneValve);
            LblDefaultPowerPercent = Ausgabetexte.PowerPercentHold;
        }

        /// <summary>
        /// A refresh interval of 0 shows the no-refresh text; any other value shows a range text
        /// built from the literal lower bound 11 and the range maximum.
        /// </summary>
        private void SetLblRefreshText(Valve valve)
        {
            LblRefreshIntervalSecondsInfo = valve != null && valve.RefreshIntervalSeconds == 0
                ? Ausgabetexte.NoRefreshInterval
                : "(0; " + 11 + " -" + RefreshIntervalSeconds.Max + ") " + Ausgabetexte.Seconds;
        }

        /// <summary>
        /// Needs a connector with a known form type and a loaded valve. In multiselect mode the
        /// batch delete runs instead. A valve the controller cannot delete shows the
        /// pressure-controller block text. After confirmation and a successful delete, the tile is
        /// removed; when the menu cannot remove it, the form is hidden.
        /// </summary>
        protected override async Task DeleteDataAsync()
        {
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneValve == null)
            {
                return;
            }
            if (IsMultiselectActive())
            {
                await DeleteMultiselectValvesAsync();
                return;
            }
            if (!valveCtl.CanDelete(cloneValve))
            {
                await FormUtils.ShowDeleteBlockedAsync(Ausgabetexte.Valve, cloneValve.DisplayMember,
                    Ausgabetexte.DeleteBlockedPressureController);
                return;
            }
            if (await FormUtils.AskDeleteAsync(Ausgabetexte.Valve, valveCtl, cloneValve) && valveCtl.Delete(cloneValve))
            {
                cloneValve = null;
                if (Menue == null || !Menue.EntferneKachel(FormConnector))
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                }
                DatenGespeichertMelden();
            }
        }

        override protected bool MehrfachauswahlErlaubt => true;

        /// <summary>
        /// One entry per selected tile. A valve the controller cannot delete carries the
        /// pressure-controller text as its block reason.
        /// </summary>
        private List<MultiselectDeleteEntry> GetMultiselectDeleteEntries()
            => GetMultiselectButtons<Valve>().Select(
                k => new MultiselectDeleteEntry(k, valveCtl, (Valve)k.Produkt,
                    valveCtl.CanDelete((Valve)k.Produkt) ? null : Ausgabetexte.DeleteBlockedPressureController
                )).ToList();

        /// <summary>
        /// A null result means the batch dialog was cancelled and nothing changes. Otherwise the
        /// form tries to select a tile starting from the previous key; when that fails, it is
        /// hidden and its header cleared.
        /// </summary>
        private async Task DeleteMultiselectValvesAsync()
        {
            List<MultiselectDeleteEntry> entries = GetMultiselectDeleteEntries();
            DBKey alterKey = FormConnector?.DBKey;
            int? deletedCount = (await DeleteMultiselectAsync(
                $"{Ausgabetexte.Valve} - {string.Format(Ausgabetexte.EntriesSelected, entries.Count)}",
                entries))?.Count;
            if (deletedCount == null)
            {
                return;
            }

            cloneValve = null;
            if (!SelectAfterMultiselectDelete(alterKey))
            {
                TlpGlobalVisible = false;
                SetButtonFooter(false, false);
                SetHeaderInfo(null, null);
                ApplyMultiselectState();
            }
        }

        /// <summary>
        /// The lock applies only while multiselect is active and at least one selected valve is
        /// deletable.
        /// </summary>
        protected override void ApplyMultiselectState()
            => ApplyMultiselectLock(IsMultiselectActive()
                && GetMultiselectDeleteEntries().Any(x => x.IsDeletable));

        protected override Boolean DataValid() => DataValid(false);

        /// <summary>
        /// Validiert den Valve. beforeSave wird an den ValveValidator weitergegeben.
        /// </summary>
        private Boolean DataValid(Boolean beforeSave)
        {
            if (cloneValve == null)
            {
                return true;
            }
            TaltanorMessageContainer ??= new TaltanorMessageContainer("Valves");
            TaltanorMessageContainer.Clear();
            if (canNodeValidator == null)
            {
                canNodeValidator = new CanNodeValidator();
            }
            canNodeValidator.ValidateSmartCanAddress(cloneValve, TaltanorMessageContainer);
            if (FormConnector?.TaltanorValidator != null)
            {
                valveValidator.ValidatesBeforeSave = beforeSave;
                if (MuxValve.HasNoTapLayout(cloneValve))
                {
                    valveValidator.Validate(cloneValve, TaltanorMessageContainer);
                }
                else
                {
                    valveValidator.Validate(cloneValve, cloneTapLayout, TaltanorMessageContainer);
                }
            }

            SetHeaderInfo(TaltanorMessageContainer, cloneValve);
            HighlightInvalidControls(TaltanorMessageContainer);
            if (TaltanorMessageContainer.HasError())
            {
                if (PopupMode)
                {
                    Dialog.ZeigeAsync(TaltanorMessageContainer.GetMessageErrorWarning(false, 5),
                        Ausgabetexte.InvalidThing.Replace("{0}", cloneValve.GetType().ToString()), DialogKnoepfe.Ok);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ignores selections made while loading, so only a user's choice runs TypeChanged.
        /// </summary>
        partial void OnDrpVentiltypChanged(SelectorItem value)
        {
            if (value == null || cloneValve == null || loadingData)
            {
                return;
            }
            TypeChanged();
        }

        /// <summary>
        /// Runs on every group change, including while loading, because the partners offered depend
        /// on the group.
        /// </summary>
        partial void OnEdtValveGroupChanged(decimal? value)
        {
            FillDrpMixPartner();
        }

        /// <summary>
        /// A number not free on the new board is reset to int.MinValue before the node is set.
        /// Rebuilding the number list then preselects a valid one.
        /// </summary>
        partial void OnDrpValveCanNodeChanged(CircuitBoard value)
        {
            if (value == null || cloneValve == null)
            {
                return;
            }
            if (!value.GetValveCanNodeNumbersAvailable(cloneValve, null).Contains(((SmartCanAddress)cloneValve).Number))
            {
                ((SmartCanAddress)cloneValve).Number = int.MinValue;
            }
            ((SmartCanAddress)cloneValve).SetCanNode(value.CanNode);
            FillDrpValveCanNodeNumber(value);
        }

        /// <summary>
        /// Writes the number at once, then compares against the stored valve. When a user change
        /// resolves a duplicate, the confirmation is started without awaiting, and the handler
        /// returns before the answer.
        /// </summary>
        partial void OnDrpValveCanNodeNumberChanged(SelectorItem value)
        {
            if (value == null || cloneValve == null)
            {
                return;
            }
            ((SmartCanAddress)cloneValve).Number = value.Id;
            Valve storedValve = (Valve)valveCtl.GetReservoir().GetSmartProduct(cloneValve.DBKey, false);
            if (!loadingData && valveCtl.IsNumberChangeDissolvingDuplicate(storedValve, cloneValve))
            {
                _ = DuplikatAufloesenAsync(value.Id);
            }
        }

        /// <summary>
        /// Reacts only while article types are shown. A type change may propose a new group, and it
        /// sets the partner visibility. For a new entry it may set a default flow time. Without
        /// article types, partners are hidden.
        /// </summary>
        partial void OnDrpDrinkArticleTypeChanged(SelectorItem value)
        {
            if (value == null || cloneValve == null)
            {
                return;
            }
            if (DrinkArticleTypeVisible)
            {
                TapLayoutTypeEnum oldType = cloneTapLayout != null ? cloneTapLayout.Type : TapLayoutTypeEnum.INVALD;
                TapLayoutTypeEnum newType = (TapLayoutTypeEnum)value.Id;
                if (cloneTapLayout != null && ValveGroupVisible && MuxTaplayout.NeedsValveGroupProposal(oldType, newType))
                {
                    SetNmValue(valveCtl.GetDefaultMixValveGroup(cloneValve, newType, cloneTapLayout, null));
                }
                Boolean mixPartnerSupported = MuxValve.SupporsMixPartner(cloneValve, newType);
                SetMixPartnerVisible(mixPartnerSupported);
                int? newFlowTime = MuxValve.GetNewEntryFlowTimePerLiterMs(cloneValve.Type, mixPartnerSupported);
                if (NeuAnlageModus && newFlowTime.HasValue)
                {
                    // Milliseconds are shown as seconds using decimal division. For example, 2500 ms shows "2.5".
                    EdtFlowTimePerLiterMs = (Convert.ToDecimal(newFlowTime.Value) / 1000).ToString();
                }
            }
            else
            {
                SetMixPartnerVisible(false);
            }
        }

        /// <summary>
        /// Every keystroke tries to write the flow time; text that does not parse leaves the stored
        /// value and is logged.
        /// </summary>
        partial void OnEdtFlowTimePerLiterMsChanged(string value)
        {
            UpdateFlowTimePerLiterMs(cloneValve);
        }

        /// <summary>
        /// Always refreshes the computed visibility, then stops when loading. Unchecking writes
        /// "-1", which UpdateData ignores. When the controller rejects activation, an info dialog
        /// is shown and the uncheck is posted to the UI thread, so it runs after the current
        /// change. Otherwise a missing CAN node object is created for the valve's node and number.
        /// </summary>
        partial void OnChkAutomaticReverseChanged(bool value)
        {
            OnPropertyChanged(nameof(NmAutomaticReverseVisible));
            if (cloneValve == null || loadingData)
            {
                return;
            }
            if (!value)
            {
                NmAutomaticReverse = (-1).ToString();
                return;
            }
            if (!valveCtl.UpdateAutomaticRevertPossible(cloneValve))
            {
                Dialog.ZeigeAsync(V2Texte.MK_ErstSpeichernNeuLaden, Ausgabetexte.Info, DialogKnoepfe.Ok);
                Avalonia.Threading.Dispatcher.UIThread.Post(() => ChkAutomaticReverse = false);
                return;
            }
            if (cloneValve.AutomaticReverse == null)
            {
                cloneValve.AutomaticReverse = GetDataLoader().GetCanNodeObjectCtl().GetCanNodeObject(((SmartCanAddress)cloneValve).CanNode,
                    ObjectIndexEnum.AUTOMATIC_REVERSE, ((SmartCanAddress)cloneValve).Number, true, "", "");
            }
        }

        partial void OnAutomaticReverseVisibleChanged(bool value)
        {
            OnPropertyChanged(nameof(NmAutomaticReverseVisible));
        }

        /// <summary>
        /// Runs with loadingData raised, so the refills below do not trigger the handlers. A new
        /// entry is replaced by a fresh valve of the chosen type in the same module, which drops
        /// values already entered. The article-type handler runs afterwards, once the flag is
        /// lowered, so its group and flow-time proposals apply.
        /// </summary>
        private void TypeChanged()
        {
            loadingData = true;
            try
            {
                cloneValve.Type = (ValveTypeEnum)FormUtils.GetDrpValue(DrpVentiltyp, (int)cloneValve.Type);
                if (NeuAnlageModus)
                {
                    cloneValve = InitDataManager.Instance.InitNextValve(cloneValve.ModuleNr, cloneValve.Type, null);
                }
                SetVisible(cloneValve);
                FillVentilzuordnung();
                FillDrpValveCanNode();
                FillDrpFlowCounter();
                SetDrpFlowCounter(cloneTapLayout.FlowCounter);
                FillDrpDrinkArticleType();
                SetPartnerInfo(cloneValve);
                SetDrinkArticleType(cloneTapLayout.Type);
                SetForm(cloneValve, cloneTapLayout);
            }
            finally
            {
                loadingData = false;
            }
            OnDrpDrinkArticleTypeChanged(DrpDrinkArticleType);
        }

        /// <summary>
        /// On yes, the number is written, the inputs pulled and the valve saved with
        /// hardcodeBaseUpdate true, then reloaded; DataChangedPruefen finally rechecks the change
        /// state.
        /// </summary>
        private async Task DuplikatAufloesenAsync(int number)
        {
            DialogErgebnis dialog = await Dialog.ZeigeAsync(V2Texte.MK_DuplikatAufheben, Ausgabetexte.Question, DialogKnoepfe.JaNein);
            if (dialog == DialogErgebnis.Ja)
            {
                cloneValve.Number = number;
                UpdateData();
                DoSaveData(cloneValve, cloneTapLayout, true);
                ResetData();
                DataChangedPruefen();
            }
        }

        #endregion Initialisierung

        #region Valve

        #region Switching

        /// <summary>
        /// Lists the switching valves of the current module, then those from the domain valves
        /// whose display name is not already listed; the latter are prefixed with their module
        /// number. All rows start unchecked.
        /// </summary>
        private void FillSwitching()
        {
            Switchings.Clear();
            List<Valve> switchingValves = new List<Valve>();
            foreach (Valve valve in valveCtl.GetReservoir().GetSmartProducts(GetActModuleNr()).Where(MuxValve.IsSwitching))
            {
                Switchings.Add(new HakenEintrag(valve.DisplayMember, valve, false, SwitchingHakenGeaendert));
                switchingValves.Add(valve);
            }
            foreach (Valve valve in GetDataLoader().GetDomainManager().GetDomainValves(GetActModuleNr(), true).Where(MuxValve.IsSwitching))
            {
                if (switchingValves.Any(x => x.DisplayMember == valve.DisplayMember))
                {
                    continue;
                }
                Switchings.Add(new HakenEintrag("(Module " + valve.ModuleNr + ") " + valve.DisplayMember, valve, false, SwitchingHakenGeaendert));
                switchingValves.Add(valve);
            }
        }

        /// <summary>
        /// Checks the valves stored as auxiliaries of the given valve; the use-switching checkbox
        /// is set when there is at least one.
        /// </summary>
        private void SelectSwitching(Valve controllingValve)
        {
            List<Valve> switchingValves = auxValveCtl.GetAuxiliaries(controllingValve);
            CheckSwitchings(switchingValves);
            ChkUseSwitching = switchingValves.Count > 0;
            SetSwitchingListVisible();
        }

        private List<Valve> GetCheckedSwitchings() 
            => Switchings.Where(x => x.Haken && x.Valve != null).Select(x => x.Valve).ToList();

        /// <summary>
        /// Rows are matched by module and id; for example a stored valve 4 of module 2 checks only
        /// the row holding valve 4 of module 2. loadingData stays raised, so the row callbacks do
        /// not mark a change.
        /// </summary>
        private void CheckSwitchings(List<Valve> switchingValves)
        {
            Boolean oldLoadingData = loadingData;
            loadingData = true;
            try
            {
                foreach (HakenEintrag eintrag in Switchings)
                {
                    eintrag.Haken = eintrag.Valve != null && switchingValves.Any(x => x.ModuleNr == eintrag.Valve.ModuleNr && x.Id == eintrag.Valve.Id);
                }
            }
            finally
            {
                loadingData = oldLoadingData;
            }
        }

        /// <summary>
        /// Ignored while loading. Otherwise it marks a change, and when no row is checked it posts
        /// the use-switching checkbox back to false on the UI thread.
        /// </summary>
        private void SwitchingHakenGeaendert(HakenEintrag eintrag)
        {
            if (loadingData)
            {
                return;
            }
            auxValvesChanged = true;
            if (!Switchings.Any(x => x.Haken))
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(() => ChkUseSwitching = false);
            }
        }

        partial void OnChkUseSwitchingChanged(Boolean value)
        {
            SetSwitchingListVisible();
            if (!loadingData)
            {
                auxValvesChanged = true;
            }
        }

        /// <summary>
        /// Opens a popup for a new valve of type UNKNOWN in group 1. On OK the saved valve gets a
        /// tile, and the checked rows plus the new valve are checked again after the list is
        /// rebuilt.
        /// </summary>
        public async Task BtnAddSwitchingAsync()
        {
            UcValvesViewModel ucValves = new UcValvesViewModel(ValveTypeEnum.UNKNOWN, 1);
            if (await TaltanorPopupFenster.ZeigeAsync(ucValves, Ausgabetexte.Valve))
            {
                Valve newSwitching = ucValves.PopupErgebnis as Valve;
                CreateNewTaltanorButton(newSwitching, false);
                List<Valve> checkedSwitchings = GetCheckedSwitchings();
                if (newSwitching != null)
                {
                    checkedSwitchings.Add(newSwitching);
                }
                FillSwitching();
                CheckSwitchings(checkedSwitchings);
            }
        }

        /// <summary>
        /// Edits the focused switching valve in a popup. The list is rebuilt afterwards whatever
        /// the popup returned, keeping the previously checked rows checked.
        /// </summary>
        public async Task BtnEditSwitchingAsync()
        {
            Valve selectedValve = ChkBxSwitchingFokus?.Valve;
            if (selectedValve == null)
            {
                return;
            }
            UcValvesViewModel ucValves = new UcValvesViewModel(selectedValve, false);
            await TaltanorPopupFenster.ZeigeAsync(ucValves, Ausgabetexte.Valve);
            List<Valve> checkedSwitchings = GetCheckedSwitchings();
            FillSwitching();
            CheckSwitchings(checkedSwitchings);
        }
        #endregion Switching
        #endregion

        #region Duplizieren

        /// <summary>
        /// Offers as duplication sources the domain valves without a tap layout for which the
        /// current module has no valve at the same bus id and number. The chosen one is duplicated
        /// into the current module.
        /// </summary>
        protected override async Task DuplicateAsync()
        {
            List<SmartProduct> existingValves = new List<SmartProduct>();
            foreach (Valve valve in GetDataLoader().GetDomainManager().GetDomainValves(GetActModuleNr(), true))
            {
                if (MuxValve.HasNoTapLayout(valve) && this.valveCtl.GetValveByBus(GetActModuleNr(), valve.BusId, valve.Number) == null)
                {
                    existingValves.Add(valve);
                }
            }
            List<FrmSelectSmartProduct.GridColumn> columns = new List<FrmSelectSmartProduct.GridColumn>()
            {
                new FrmSelectSmartProduct.GridColumn(Ausgabetexte.ModulNr, 60, p => p.ModuleNr),
                new FrmSelectSmartProduct.GridColumn(Ausgabetexte.Name, 220, p => p.GetTopInfo()),
                new FrmSelectSmartProduct.GridColumn(Ausgabetexte.Typ, 160, p => p.GetButtonInfo()),
            };
            Valve selectedValve = await FrmSelectSmartProduct.AuswaehlenAsync(existingValves, Ausgabetexte.Valve, columns) as Valve;
            if (selectedValve != null)
            {
                await CrtDuplicateAsync(selectedValve);
            }
        }

        /// <summary>
        /// Any error or info messages are shown first. On success the new valve becomes the
        /// baseline, the working copy is dropped, and a focused tile is created before saving is
        /// reported. Otherwise the form is reloaded.
        /// </summary>
        private async Task CrtDuplicateAsync(Valve valve)
        {
            TaltanorMessageContainer messages = new TaltanorMessageContainer("Duplizieren von Valve");
            Valve newValve = DuplicateManager.Instance.CreateDuplicate(valve, GetActModuleNr(), messages);
            if (messages.HasError() || messages.HasInfo())
            {
                await Dialog.ZeigeAsync(messages.GetMessageStringAllType(), Ausgabetexte.Info, DialogKnoepfe.Ok);
            }

            if (newValve != null)
            {
                this.SmartProductCompare = this.valveCtl.GetReservoir().GetSmartProduct(newValve.DBKey, true);
                cloneValve = null;
                SetNewEditMode(false);
                CreateNewTaltanorButton(SmartProductCompare, true);
                DatenGespeichertMelden();
            }
            else
            {
                ResetData();
            }
        }
        #endregion Duplizieren

        #region ProductKeys
        /// <summary>
        /// Opens the key editor and then rebuilds the grid, so changes to the key show up.
        /// </summary>
        public async Task ProduktTasteBearbeitenAsync(GridKey zeile)
        {
            Key key = zeile?.GetKey();
            if (key == null)
            {
                return;
            }
            await FrmProductKey.OeffnenAsync(key, true);
            if (cloneValve != null)
            {
                FillKeyGrid(cloneValve);
            }
        }

        /// <summary>
        /// A row index beyond the grid passes null, which ends in the early return without opening
        /// anything.
        /// </summary>
        public Task TestProduktTasteAsync(int zeile)
            => ProduktTasteBearbeitenAsync(zeile < ProductKeys.Count ? ProductKeys[zeile] : null);

        public String TestTastenZeilen() => ProductKeys.Count.ToString();

        #endregion

        /// <summary>
        /// Needs a loaded valve. The board types offered depend on the valve type, and the popup
        /// may not open at all. After OK a returned node is set on the valve, then the node list
        /// and the empty-indicator list are refilled, since a new node can add choices to both.
        /// </summary>
        public async Task CmdAddCanNodeAsync()
        {
            if (cloneValve == null)
            {
                return;
            }

            List<CircuitBoardEnum> valveCanNodeQuantity = ((CircuitBoardFactory)GetDataLoader().GetCircuitBoardCtl().GetFactory()).GetEnumsValvesQuantity(cloneValve.Type);
            UcCanNodeViewModel popup = await UcCanNodeViewModel.PopupAsync(valveCanNodeQuantity);
            Boolean OkWasPressed = popup != null && await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.CanNode);
            if (OkWasPressed)
            {
                CanNode canNode = popup.PopupErgebnis as CanNode;
                if (canNode != null)
                {
                    this.cloneValve.SetCanNode(canNode);
                }

                FillDrpValveCanNode();
                if (cloneTapLayout != null)
                {
                    this.FillEmptyIndicator(cloneTapLayout.EmptyIndicator);
                }
            }
        }
    }
}
