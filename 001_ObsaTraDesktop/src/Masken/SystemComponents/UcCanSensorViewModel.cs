/*
 * Edit form for one CAN sensor, run either as a tile in the main menu or as a popup that creates a
 * sensor for a given type family. All editing happens on a working sensor (cloneCanSensor).
 * LoadData fills it from the reservoir or from InitDataManager, and also takes a second snapshot
 * (trackerStart) that the tracked-field lambdas in InitForm compare against to mark changed
 * fields. UpdateFormData pushes the working sensor into the bound properties, and UpdateData pulls
 * the properties back before saving, validating or checking for changes. The iniData flag is
 * raised while the code itself sets dropdowns and text fields, so the generated On…Changed
 * handlers react only to user input.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Domain;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcCanSensorViewModel : MaskeViewModel
{
    public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

    public override (int Breite, int Hoehe) PopupGroesse => (914, 769);
    /// <summary>
    /// Read from the global basic settings on every access, so a changed setting takes effect the
    /// next time the binding reads it.
    /// </summary>
    public int EdtTextMaxLength { get => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength; }

    public string LblSensorMainType => Ausgabetexte.Application;
    public string LblSensorType => Ausgabetexte.Typ;
    public string LblShare => Ausgabetexte.Share;
    public string LblCircuitBoard => Ausgabetexte.CanMember;
    public string LblNumber => Ausgabetexte.Number;
    public string LblText => Ausgabetexte.Description;
    public string LblInfo => Ausgabetexte.Info;
    public string LblDisplayIds => Ausgabetexte.EmptyMessageDisplays;
    public string LblRepeatIntervalMinutes => Ausgabetexte.Repeat;
    public string LblOffsetUnits => Ausgabetexte.OffsetDegrees;
    public string LblHysteresis => Ausgabetexte.Hysteresis;
    public string LblLimitWarnHigher => Ausgabetexte.LimitWarnDegreesHigher;
    public string LblLimitErrorHigher => Ausgabetexte.LimitErrorDegreesHigher;
    public string LblLimitWarnLower => Ausgabetexte.LimitWarnDegreesLower;
    public string LblLimitErrorLower => Ausgabetexte.LimitErrorDegreesLower;
    /// <summary>
    /// Two output texts joined by one space, for example "Delay" plus the warn-limit text.
    /// </summary>
    public string LblLimitWarnDelayMinutes => $"{Ausgabetexte.Delay} {Ausgabetexte.LimitWarnDegrees}";
    public string LblLimitErrorDelayMinutes => $"{Ausgabetexte.Delay} {Ausgabetexte.LimitErrorDegrees}";
    public string LblMinutes => Ausgabetexte.Minutes;

    public string ChkbxAdditionalText => Ausgabetexte.AdditionalParams;
    public string LblFormat => Ausgabetexte.Format;
    public string LblUnit => Ausgabetexte.Unit;
    public string LblShareModuleNr => Ausgabetexte.Modul;
    public string LblShareBus => Ausgabetexte.CanMember + " (Bus)";
    public string LblShareNumber => Ausgabetexte.Number;
    public string LblValveWarn => Ausgabetexte.ValveTypeEnum_SIGNALING_OUTPUT + " " + Ausgabetexte.Warning;
    public string LblValveError => Ausgabetexte.ValveTypeEnum_SIGNALING_OUTPUT + " " + Ausgabetexte.Error;
    public string LblDisabled => Ausgabetexte.SensorDisplayMessageDisabled;
    /// <summary>
    /// Computed from EdtUnit rather than stored; OnEdtUnitChanged raises the change notification
    /// for it by name, so the limit labels follow the unit field.
    /// </summary>
    public string LblLimitUnit => EdtUnit;

    /// <summary>
    /// Turned off by ApplyShareState while the sensor subscribes to another module's sensor, so a
    /// subscriber cannot be edited.
    /// </summary>
    [ObservableProperty]
    private bool _editable = true;

    /// <summary>
    /// Set back to true in InitFormData, then turned off again by ApplyShareState for subscribers
    /// and by ApplyPressureControllerLock when a pressure controller fixes the address.
    /// </summary>
    [ObservableProperty]
    private bool _canNodeEnabled = true;

    /// <summary>
    /// Only ApplyPressureControllerLock turns this off; InitFormData enables it again before that
    /// lock is applied.
    /// </summary>
    [ObservableProperty]
    private bool _drpShareEnabled = true;

    // Listen
    public ObservableCollection<SelectorItem> SensorMainTypeItems { get; } = new();
    /// <summary>
    /// Rebuilt by FillSensorSubType whenever the main type family is known; a selection here only
    /// has an effect in new-entry mode.
    /// </summary>
    public ObservableCollection<SelectorItem> SensorSubTypeItems { get; } = new();
    public ObservableCollection<SelectorItem> SensorTypeItems { get; } = new();
    /// <summary>
    /// Boards of the sensor's module; in pressure-controller mode only boards that have a pressure
    /// controller slot.
    /// </summary>
    public ObservableCollection<CircuitBoard> CircuitBoards { get; } = new();
    /// <summary>
    /// Numbers still offered on the selected board, rebuilt by FillDrpNumber each time the board
    /// changes.
    /// </summary>
    public ObservableCollection<SelectorItem> NumberItems { get; } = new();
    public ObservableCollection<SelectorItem> FormatItems { get; } = new();
    public ObservableCollection<SelectorItem> ShareItems { get; } = new();
    /// <summary>
    /// The first entry is the no-signal-output placeholder, so "no valve" can be picked like any
    /// other entry.
    /// </summary>
    public ObservableCollection<Valve> ValveWarnItems { get; } = new();
    public ObservableCollection<Valve> ValveErrorItems { get; } = new();
    /// <summary>
    /// Entry 0 is the main module with Id 0, followed by one entry for each display of the module
    /// that has a CAN node.
    /// </summary>
    public ObservableCollection<DisplayEintrag> DisplayIds { get; } = new();

    // Felder
    [ObservableProperty]
    private SelectorItem? _drpSensorMainType = default!;

    [ObservableProperty]
    private SelectorItem? _drpSensorSubType = default!;

    [ObservableProperty]
    private SelectorItem? _drpSensorType = default!;

    [ObservableProperty]
    private CircuitBoard? _drpCircuitBoard = default!;

    [ObservableProperty]
    private SelectorItem? _drpNumber = default!;

    [ObservableProperty]
    private string _edtText = default!;

    [ObservableProperty]
    private string _edtInfo = default!;

    [ObservableProperty]
    private string _edtUnit = default!;

    [ObservableProperty]
    private string? _edtOffsetUnits = default!;

    [ObservableProperty]
    private SelectorItem? _drpFormat = default!;

    [ObservableProperty]
    private string? _edtHysteresis = default!;

    [ObservableProperty]
    private string? _edtLimitWarnHigher = default!;

    [ObservableProperty]
    private string? _edtLimitErrorHigher = default!;

    [ObservableProperty]
    private string? _edtLimitWarnLower = default!;

    [ObservableProperty]
    private string? _edtLimitErrorLower = default!;

    /// <summary>
    /// Despite the name, this field holds minutes: UpdateFormData writes SecondsToMinutes of the
    /// stored delay and UpdateData converts it back with MinutenZuSekunden. The error delay below
    /// works the same way.
    /// </summary>
    [ObservableProperty]
    private string? _edtLimitWarnDelaySeconds = default!;

    [ObservableProperty]
    private string? _edtLimitErrorDelaySeconds = default!;

    /// <summary>
    /// Minutes on screen; the sensor stores RepeatIntervalSeconds, and both directions convert.
    /// </summary>
    [ObservableProperty]
    private string? _edtRepeatIntervalMinutes = default!;

    /// <summary>
    /// The raw calibration values are parsed as integers and the physical ones (Phys) as doubles;
    /// the fields are shown only while ChkbxAdditional is set.
    /// </summary>
    [ObservableProperty]
    private string? _edtCalPoint1Raw = default!;

    [ObservableProperty]
    private string? _edtCalPoint2Raw = default!;

    [ObservableProperty]
    private string? _edtCalPoint3Raw = default!;

    [ObservableProperty]
    private string? _edtCalPoint4Raw = default!;

    [ObservableProperty]
    private string? _edtCalPoint1Phys = default!;

    [ObservableProperty]
    private string? _edtCalPoint2Phys = default!;

    [ObservableProperty]
    private string? _edtCalPoint3Phys = default!;

    [ObservableProperty]
    private string? _edtCalPoint4Phys = default!;

    [ObservableProperty]
    private bool _chkbxDisabled = default!;

    /// <summary>
    /// The checkbox itself is shown only at development login level. Checking it reveals the
    /// calibration points and changes which limit fields SetLimitVisible shows.
    /// </summary>
    [ObservableProperty]
    private bool _chkbxAdditional = default!;

    [ObservableProperty]
    private Valve? _drpValveWarn = default!;

    [ObservableProperty]
    private Valve? _drpValveError = default!;

    /// <summary>
    /// Id is the integer value of ShareMode; SUBSCRIBE makes UpdateCanAddress take the address from
    /// the three share text fields instead of from board and number.
    /// </summary>
    [ObservableProperty]
    private SelectorItem? _drpShare = default!;

    [ObservableProperty]
    private string? _edtShareModuleNr = default!;

    [ObservableProperty]
    private string? _edtShareBusId = default!;

    [ObservableProperty]
    private string? _edtShareNumber = default!;

    /// <summary>
    /// Filled by SetShareInfo: the source sensor for subscribers, a fixed text for publishers,
    /// empty otherwise.
    /// </summary>
    [ObservableProperty]
    private string? _lblShareInfo = default!;

    [ObservableProperty]
    private string? _lblModulNumbers = default!;

    [ObservableProperty]
    private string? _lblHysteresisMe = default!;

    [ObservableProperty]
    private string? _lblOffsetMe = default!;

    [ObservableProperty]
    private bool _tlpGlobalVisible;

    [ObservableProperty]
    private bool _pnlModulNumbersVisible;

    [ObservableProperty]
    private bool _btnCalcHysteresisVisible;

    [ObservableProperty]
    private bool _mainSubTypeEnabled;

    [ObservableProperty]
    private bool _valveOutputsVisible;

    [ObservableProperty]
    private bool _disabledVisible;

    [ObservableProperty]
    private bool _chkbxAdditionalVisible;

    [ObservableProperty]
    private bool _shareVisible;

    [ObservableProperty]
    private bool _drpShareVisible;

    [ObservableProperty]
    private bool _subscribeFieldsVisible;

    [ObservableProperty]
    private bool _calPointVisible;

    /// <summary>
    /// Grid column for the higher limits; SetLimitVisible swaps columns 0 and 5 between higher and
    /// lower limits depending on whether the sensor is a pressure sensor.
    /// </summary>
    [ObservableProperty]
    private int _warnHigherSpalte;

    [ObservableProperty]
    private int _errorHigherSpalte;

    [ObservableProperty]
    private int _warnLowerSpalte = 5;

    [ObservableProperty]
    private int _errorLowerSpalte = 5;

    [ObservableProperty]
    private bool _warnHigherVisible = true;

    [ObservableProperty]
    private bool _errorHigherVisible = true;

    [ObservableProperty]
    private bool _warnLowerVisible;

    [ObservableProperty]
    private bool _errorLowerVisible;

    /// <summary>
    /// Both controllers are fetched from the data loader in each constructor before InitForm runs.
    /// </summary>
    private readonly CanSensorCtl canSensorCtl;
    private readonly CircuitBoardCtl circuitBoardCtl;
    /// <summary>
    /// The working sensor every edit goes into; null when no entry is loaded, after a new entry was
    /// saved, or after a delete. Most methods return early on null.
    /// </summary>
    private CanSensor? cloneCanSensor;
    /// <summary>
    /// Baseline for the tracked-field comparisons; it is reset whenever a new working sensor is
    /// loaded or created.
    /// </summary>
    private CanSensor? trackerStart;
    /// <summary>
    /// True while the code fills dropdowns and fields itself; the change handlers return early
    /// while it is set.
    /// </summary>
    private bool iniData;
    /// <summary>
    /// Recreated in every InitFormData call and used by the subtype and sensor-type handlers to
    /// apply default values to the working sensor.
    /// </summary>
    private InitializerSensor initializerSensor = null!;

    /// <summary>Anlagenmodus: SensorMainType-Dropdown auf diese Familie begrenzen.</summary>
    private readonly SensorMainType? restrictedSensorMainType;

    /// <summary>Anlagenmodus: nur am CAN-Mitglied vorhandene Slots und freie Standortnummern anbieten.</summary>
    private readonly bool onlyPressureControllerSlots;
    /// <summary>
    /// Set only by the popup constructor; LoadData calls it for the first load of a new popup entry
    /// to create the sensor and to store the subtype and pressure controller for DisplayData.
    /// </summary>
    private readonly Func<CanSensor>? popupStart;
    /// <summary>
    /// Read once in DisplayData and then set to null, so the popup subtype is applied only on the
    /// first display.
    /// </summary>
    private SensorSubType? _popupSubType;
    private PressureController? _popupPressureController;

    /// <summary>
    /// Used for the menu tile. The entry to show comes from the form connector, and the mode is
    /// left to the base class.
    /// </summary>
    public UcCanSensorViewModel()
    {
        canSensorCtl = GetDataLoader().GetCanSensorCtl();
        circuitBoardCtl = GetDataLoader().GetCircuitBoardCtl();
        InitForm();
    }

    /// <summary>
    /// Popup constructor for creating a sensor of one family. Pressure-controller slot filtering is
    /// turned on only when that family is PRESSURE.
    /// </summary>
    public UcCanSensorViewModel(SensorTypeEnum sensorTypeEnum, SensorSubType sensorSubType,
        PressureController? pressureController)
    {
        canSensorCtl = GetDataLoader().GetCanSensorCtl();
        circuitBoardCtl = GetDataLoader().GetCircuitBoardCtl();
        restrictedSensorMainType = MuxCanSensor.GetMainType(sensorTypeEnum);
        onlyPressureControllerSlots = restrictedSensorMainType == SensorMainType.PRESSURE;
        InitForm();
        // Set after InitForm, so the dropdown fills in InitForm do not yet see new-entry mode.
        NeuAnlageModus = true;
        // The popup node is keyed by a sensor with Number int.MinValue on the active module, since
        // the real sensor does not exist yet.
        PopupKnoten = new(FormConnectorEnum.CAN_NODE_SENSOR, new CanSensor(GetActModuleNr(), int.MinValue).DBKey);
        // Deferred so that the next free sensor is computed when the data is loaded, not when the
        // view model is built.
        popupStart = () =>
        {
            CanSensor nextSensor = InitDataManager.Instance.InitNextCanSensor(GetActModuleNr(), sensorTypeEnum);

            _popupSubType = sensorSubType;
            _popupPressureController = pressureController;
            return nextSensor;
        };
    }

    /// <summary>
    /// Edit an existing sensor in a popup; the node carries the sensor's key, and LoadData clones
    /// the stored entry.
    /// </summary>
    public UcCanSensorViewModel(CanSensor canSensor)
        : this()
    {
        NeuAnlageModus = false;
        PopupKnoten = new MenueKnoten(FormConnectorEnum.CAN_NODE_SENSOR, canSensor.DBKey, canSensorCtl);
    }

    /// <summary>
    /// Fills the lists that do not depend on the current sensor, then registers each label/control
    /// pair with a predicate. A predicate marks the field as changed when the working sensor
    /// differs from trackerStart, so both must be set when the predicates are evaluated.
    /// </summary>
    private void InitForm()
    {
        ChkbxAdditionalVisible = ObsaTraConfig.Instance.GetLoginLevel() == TaltanorUserLevel.DEVELOPMENT;
        FillSensorMainType();
        FillDrpFormat();
        FillDrpShare();

        FeldVerfolgen("lblText", "edtText", () => cloneCanSensor.Text != trackerStart.Text);
        // CAN nodes are compared by their technical string so that node objects with equal content
        // count as equal.
        FeldVerfolgen("lblCircuitBoard", "drpCircuitBoard", () => cloneCanSensor.CanNode.ToTechStringOrEmpty() != trackerStart.CanNode.ToTechStringOrEmpty());
        FeldVerfolgen("lblDisplayIds", "trvDisplayIds", () => cloneCanSensor.DisplayIds != trackerStart.DisplayIds);
        FeldVerfolgen("lblHysteresis", "edtHysteresis",
            () => !(cloneCanSensor.Hysteresis == trackerStart.Hysteresis));
        FeldVerfolgen("lblOffsetUnits", "edtOffsetUnits",
            () => !(cloneCanSensor.OffsetUnits == trackerStart.OffsetUnits));
        FeldVerfolgen("lblLimitWarnHigher", "edtLimitWarnHigher",
            () => !(cloneCanSensor.LimitWarnHigher == trackerStart.LimitWarnHigher));
        FeldVerfolgen("lblLimitErrorHigher", "edtLimitErrorHigher",
            () => !(cloneCanSensor.LimitErrorHigher == trackerStart.LimitErrorHigher));
        FeldVerfolgen("lblRepeatIntervalMinutes", "edtRepeatIntervalMinutes",
            () => !(cloneCanSensor.RepeatIntervalSeconds == trackerStart.RepeatIntervalSeconds));
        FeldVerfolgen("lblNumber", "drpNumber", () => !(cloneCanSensor.Number == trackerStart.Number));
        FeldVerfolgen("lblSensorType", "drpSensorType", () => !(cloneCanSensor.SensorTypeEnum == trackerStart.SensorTypeEnum));
        FeldVerfolgen("lblInfo", "edtInfo", () => cloneCanSensor.Info != trackerStart.Info);
        FeldVerfolgen("lblCalPoint1Raw", "edtCalPoint1Raw",
            () => !(cloneCanSensor.CalPoint1Raw == trackerStart.CalPoint1Raw));
        FeldVerfolgen("lblCalPoint2Raw", "edtCalPoint2Raw",
            () => !(cloneCanSensor.CalPoint2Raw == trackerStart.CalPoint2Raw));
        FeldVerfolgen("lblCalPoint3Raw", "edtCalPoint3Raw",
            () => !(cloneCanSensor.CalPoint3Raw == trackerStart.CalPoint3Raw));
        FeldVerfolgen("lblCalPoint4Raw", "edtCalPoint4Raw",
            () => !(cloneCanSensor.CalPoint4Raw == trackerStart.CalPoint4Raw));
        FeldVerfolgen("lblCalPoint1Phys", "edtCalPoint1Phys",
            () => !(cloneCanSensor.CalPoint1Phys == trackerStart.CalPoint1Phys));
        FeldVerfolgen("lblCalPoint2Phys", "edtCalPoint2Phys",
            () => !(cloneCanSensor.CalPoint2Phys == trackerStart.CalPoint2Phys));
        FeldVerfolgen("lblCalPoint3Phys", "edtCalPoint3Phys",
            () => !(cloneCanSensor.CalPoint3Phys == trackerStart.CalPoint3Phys));
        FeldVerfolgen("lblCalPoint4Phys", "edtCalPoint4Phys",
            () => !(cloneCanSensor.CalPoint4Phys == trackerStart.CalPoint4Phys));
        FeldVerfolgen("lblLimitWarnLower", "edtLimitWarnLower",
            () => !(cloneCanSensor.LimitWarnLower == trackerStart.LimitWarnLower));
        FeldVerfolgen("lblLimitErrorLower", "edtLimitErrorLower",
            () => !(cloneCanSensor.LimitErrorLower == trackerStart.LimitErrorLower));
        FeldVerfolgen("lblLimitWarnDelayMinutes", "edtLimitWarnDelaySeconds",
            () => !(cloneCanSensor.LimitWarnDelaySeconds == trackerStart.LimitWarnDelaySeconds));
        FeldVerfolgen("lblLimitErrorDelayMinutes", "edtLimitErrorDelaySeconds",
            () => !(cloneCanSensor.LimitErrorDelaySeconds == trackerStart.LimitErrorDelaySeconds));
        FeldVerfolgen("lblFormat", "drpFormat", () => !(cloneCanSensor.Format == trackerStart.Format));
        FeldVerfolgen("lblUnit", "edtUnit", () => cloneCanSensor.Unit != trackerStart.Unit);
        FeldVerfolgen("lblShare", "drpShare", () => !(cloneCanSensor.ShareMode == trackerStart.ShareMode));
        FeldVerfolgen("lblShareModuleNr", "edtShareModuleNr",
            () => !(cloneCanSensor.SourceModuleNr == trackerStart.SourceModuleNr));
        // Compared through GetShareBusId, which maps every non-subscriber to -1, so switching
        // between two non-subscribing share modes does not mark the bus field.
        FeldVerfolgen("lblShareBus", "edtShareBusId",
            () => !(GetShareBusId(cloneCanSensor) == GetShareBusId(trackerStart)));
        FeldVerfolgen("lblShareNumber", "edtShareNumber",
            () => !(GetShareNumber(cloneCanSensor) == GetShareNumber(trackerStart)));
        FeldVerfolgen("lblDisabled", "chkbxDisabled", () => !(cloneCanSensor.Disabled == trackerStart.Disabled));
    }

    /// <summary>
    /// Starts a new entry from the menu: it enters new-edit mode, loads a freshly initialised
    /// sensor as the working sensor, fills the form, and then preselects the family's default
    /// subtype and lays out the limit fields.
    /// </summary>
    protected override Task AddNewEntryAsync()
    {
        SetNewEditMode(true);
        // The new entry keeps the current sensor's type. Without a current sensor it falls back to
        // a KTY 81 temperature sensor.
        SetEditable(LoadData(InitDataManager.Instance.InitNextCanSensor(GetActModuleNr(),
            cloneCanSensor?.SensorTypeEnum ?? SensorTypeEnum.TEMPERATURE_KTY_81)));
        InitFormData();
        SetVisible();
        SelectDefaultSensorSubType();
        SetLimitVisible(cloneCanSensor!);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Outside popups it refreshes the footer buttons and shows Duplicate only in new-edit mode,
    /// and only when a CAN domain controller exists and domains are used for the active module.
    /// </summary>
    public override void SetNewEditMode(bool state)
    {
        base.SetNewEditMode(state);
        if (!PopupMode)
        {
            SetButtonFooter(cloneCanSensor != null, state);
            DuplikatSichtbar = (state && GetDataLoader().GetCanDomainNameCtl() != null &&
                                GetDataLoader().GetDomainManager().UseDomain(GetActModuleNr()));
        }
    }

    /// <summary>
    /// Returns false when nothing is loaded. Otherwise it copies the form into the working sensor,
    /// validates it and stores it.
    /// </summary>
    public override bool SaveData()
    {
        if (cloneCanSensor == null)
        {
            return false;
        }

        bool result = false;
        UpdateData();
        if (DataValid())
        {
            result = DoSaveData(cloneCanSensor);
            // In new-entry mode DoSaveData has already set cloneCanSensor to null, so this block
            // runs only after a successful update of an existing sensor; ResetData then reloads it
            // and resets the change baseline.
            if (result && !PopupMode && cloneCanSensor != null)
            {
                FormConnector.Update(cloneCanSensor);
                FormConnector.GetParent()?.Update(cloneCanSensor);
                if (!NeuAnlageModus)
                {
                    ResetData();
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Inserts in new-entry mode and updates by DBKey otherwise. In a popup it closes the popup
    /// with the stored reservoir entry, whether or not the store call succeeded.
    /// </summary>
    private bool DoSaveData(CanSensor canSensor)
    {
        bool returnValue = NeuAnlageModus
            ? canSensorCtl.Insert(canSensor)
            : canSensorCtl.Update(canSensor, canSensor.DBKey);
        if (PopupMode)
        {
            PopupBeenden(canSensorCtl.GetReservoir()
                .GetSmartProduct(canSensor.DBKey, true));
            return returnValue;
        }

        if (NeuAnlageModus)
        {
            if (!returnValue)
            {
                return false;
            }

            // After an insert the stored entry is fetched from the reservoir and opened as a new
            // tile, while this form drops its working sensor and leaves new-edit mode.
            SmartProduct? newSensor = canSensorCtl.GetReservoir().GetSmartProduct(canSensor.DBKey, true);
            cloneCanSensor = null;

            SetNewEditMode(false);
            Menue?.NeueKachel(newSensor);
        }
        else
        {
            FormConnector.Update(canSensor);
        }

        return returnValue;
    }

    /// <summary>
    /// Discards all edits: it leaves new-edit mode, reloads from the reservoir (or hides the form
    /// when no key is set) and rebuilds every control from the reloaded sensor.
    /// </summary>
    public override void ResetData()
    {
        SetNewEditMode(false);
        SetEditable(LoadData());
        InitFormData();
        SetVisible();
        if (cloneCanSensor != null)
        {
            SetLimitVisible(cloneCanSensor);
        }
    }

    /// <summary>
    /// Popup path for a new sensor: it applies the stored subtype once, copies the pressure
    /// controller's description and its pressure sensor's CAN node into the working sensor, and
    /// preselects a slot in pressure-controller mode. Selecting the subtype goes through
    /// OnDrpSensorSubTypeChanged and applies the subtype defaults.
    /// </summary>
    protected override void DisplayData()
    {
        InitFormData();
        SetVisible();

        if (popupStart != null && _popupSubType is { } subType)
        {
            _popupSubType = null;
            SelectDefaultSensorSubType(subType);
            if (!string.IsNullOrEmpty(_popupPressureController?.Description))
            {
                cloneCanSensor!.Text = _popupPressureController!.Description!;
                if (_popupPressureController.PressureSensor != null)
                {
                    cloneCanSensor.SetCanNode(_popupPressureController.PressureSensor.CanNode);
                }

                // Refills the form so that the copied text and node appear in the fields and
                // dropdowns.
                InitFormData();
            }
            if (onlyPressureControllerSlots)
            {
                PreselectPressureControllerSlot();
            }
            SetVisible();
        }
        else if (!PopupMode) {
            SelectDefaultSensorSubType();
        }

        SetLimitVisible(cloneCanSensor!);
    }

    /// <summary>Ersten Slot und erste freie Nummer vorwählen, soweit noch nicht gewählt (Anlagenmodus).</summary>
    private void PreselectPressureControllerSlot()
    {
        if (DrpCircuitBoard == null && CircuitBoards.Count > 0)
        {
            cloneCanSensor!.SetCanNode(CircuitBoards[0].CanNode);
            cloneCanSensor.Number = int.MinValue;
            InitFormData();
        }

        if (DrpNumber == null && NumberItems.Count > 0)
        {
            DrpNumber = NumberItems[0];
        }
    }

    /// <summary>
    /// Copies every control back into the working sensor. Each parse gets the current sensor value
    /// as its fallback argument, and the share address is handled first by UpdateCanAddress.
    /// </summary>
    protected override void UpdateData()
    {
        if (cloneCanSensor == null)
        {
            return;
        }

        UpdateCanAddress(FormUtils.GetDrpValue(DrpNumber, int.MinValue));
        // An empty type dropdown yields the sentinel (SensorTypeEnum)(-1) from GetDrpSensorType.
        cloneCanSensor.SensorTypeEnum = GetDrpSensorType();
        cloneCanSensor.Text = Text(EdtText, cloneCanSensor.Text);
        cloneCanSensor.SetDisplayIdSet(GetTrvDisplays());
        cloneCanSensor.RepeatIntervalSeconds =
            FormUtils.MinutenZuSekunden(EdtRepeatIntervalMinutes, cloneCanSensor.RepeatIntervalSeconds);
        cloneCanSensor.Format = DrpFormat?.Id ?? cloneCanSensor.Format;
        cloneCanSensor.Unit = Text(EdtUnit, cloneCanSensor.Unit);
        cloneCanSensor.Info = Text(EdtInfo, cloneCanSensor.Info);
        cloneCanSensor.CalPoint1Raw = FormUtils.ToInteger(EdtCalPoint1Raw, cloneCanSensor.CalPoint1Raw);
        cloneCanSensor.CalPoint1Phys = FormUtils.ToDouble(EdtCalPoint1Phys, cloneCanSensor.CalPoint1Phys);
        cloneCanSensor.CalPoint2Raw = FormUtils.ToInteger(EdtCalPoint2Raw, cloneCanSensor.CalPoint2Raw);
        cloneCanSensor.CalPoint2Phys = FormUtils.ToDouble(EdtCalPoint2Phys, cloneCanSensor.CalPoint2Phys);
        cloneCanSensor.CalPoint3Raw = FormUtils.ToInteger(EdtCalPoint3Raw, cloneCanSensor.CalPoint3Raw);
        cloneCanSensor.CalPoint3Phys = FormUtils.ToDouble(EdtCalPoint3Phys, cloneCanSensor.CalPoint3Phys);
        cloneCanSensor.CalPoint4Raw = FormUtils.ToInteger(EdtCalPoint4Raw, cloneCanSensor.CalPoint4Raw);
        cloneCanSensor.CalPoint4Phys = FormUtils.ToDouble(EdtCalPoint4Phys, cloneCanSensor.CalPoint4Phys);
        cloneCanSensor.OffsetUnits = FormUtils.ToDouble(EdtOffsetUnits, cloneCanSensor.OffsetUnits);
        // Factor has no control on this form and is set to 1 on every update.
        cloneCanSensor.Factor = 1;
        cloneCanSensor.Hysteresis = FormUtils.ToDouble(EdtHysteresis, cloneCanSensor.Hysteresis);
        cloneCanSensor.LimitWarnHigher = FormUtils.ToDouble(EdtLimitWarnHigher, cloneCanSensor.LimitWarnHigher);
        cloneCanSensor.LimitErrorHigher = FormUtils.ToDouble(EdtLimitErrorHigher, cloneCanSensor.LimitErrorHigher);
        cloneCanSensor.LimitWarnDelaySeconds =
            FormUtils.MinutenZuSekunden(EdtLimitWarnDelaySeconds, cloneCanSensor.LimitWarnDelaySeconds);
        cloneCanSensor.LimitErrorDelaySeconds =
            FormUtils.MinutenZuSekunden(EdtLimitErrorDelaySeconds, cloneCanSensor.LimitErrorDelaySeconds);
        cloneCanSensor.LimitWarnLower = FormUtils.ToDouble(EdtLimitWarnLower, cloneCanSensor.LimitWarnLower);
        cloneCanSensor.LimitErrorLower = FormUtils.ToDouble(EdtLimitErrorLower, cloneCanSensor.LimitErrorLower);
        // On data versions below 65 the valve dropdowns are hidden, and the getters return the
        // sensor's own valves unchanged.
        cloneCanSensor.SetWarnSignValve(GetSelectedValveWarn());
        cloneCanSensor.SetErrorSignValve(GetSelectedValveError());
        cloneCanSensor.Disabled = ChkbxDisabled;
    }

    /// <summary>
    /// Writes the address part of the working sensor. When the share dropdown is empty, the
    /// sensor's current share mode is kept.
    /// </summary>
    private void UpdateCanAddress(int number)
    {
        ShareMode selectedShare = (ShareMode)FormUtils.GetDrpValue(DrpShare, (int)cloneCanSensor!.ShareMode);
        // A subscriber's address is the source module, bus and number from the share text fields,
        // each -1 when it cannot be parsed; board and number dropdowns are ignored.
        if (selectedShare == ShareMode.SUBSCRIBE)
        {
            cloneCanSensor.SubscribeTo(
                Util.ToInt16OrDefault(EdtShareModuleNr, -1),
                Util.ToIntOrDefault(EdtShareBusId, -1),
                Util.ToIntOrDefault(EdtShareNumber, -1));
            return;
        }

        cloneCanSensor.SetShareMode(selectedShare);
        CanNode? canNode = DrpCircuitBoard?.CanNode;
        // Without a board the number becomes int.MinValue while the existing CAN node stays on the
        // sensor.
        if (canNode == null)
        {
            cloneCanSensor.Number = int.MinValue;
        }
        else
        {
            cloneCanSensor.SetCanNode(canNode);
            cloneCanSensor.Number = number;
        }
    }


    /// <summary>
    /// Runs UpdateData first so that unsaved edits are compared. A new entry always counts as
    /// changed; an existing one is compared with the stored reservoir entry through Equals.
    /// </summary>
    public override bool DataChanged()
    {
        if (cloneCanSensor == null)
        {
            return false;
        }

        UpdateData();

        if (NeuAnlageModus)
        {
            return true;
        }

        return (!cloneCanSensor.Equals(canSensorCtl
            .GetReservoir()
            .GetSmartProduct(cloneCanSensor.DBKey, false)));
    }

    /// <summary>
    /// The popup factory runs only for a new popup entry that has no working sensor yet; every
    /// other load passes null and takes the sensor from the reservoir or InitDataManager.
    /// </summary>
    protected override SmartProduct LoadData()
    {
        CanSensor? preset = popupStart != null && NeuAnlageModus && cloneCanSensor == null ? popupStart() : null;
        return LoadData(preset);
    }

    /// <summary>
    /// Chooses the working sensor: a given preset, a fresh temperature sensor in new-entry mode, or
    /// a clone of the stored entry for the connector's key. An empty key hides the form and returns
    /// null.
    /// </summary>
    private SmartProduct? LoadData(CanSensor? canSensor)
    {
        if (canSensor != null)
        {
            cloneCanSensor = canSensor;
        }
        else if (NeuAnlageModus)
        {
            cloneCanSensor =
                InitDataManager.Instance.InitNextCanSensor(GetActModuleNr(), SensorMainType.TEMPERATURE);
        }
        else
        {
            if (FormConnector.DBKeyIsEmpty())
            {
                TlpGlobalVisible = false;
                SetButtonFooter(false, false);
                cloneCanSensor = null;
                return null;
            }

            cloneCanSensor = CanSensor.Clone(
                canSensorCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
        }

        if (cloneCanSensor == null)
        {
            LogWriter.Instance.Log(MessageType.ERROR,
                "Keinen Sensor gefunden für " + FormConnector);
            return null;
        }

        // Everything after this needs a loaded sensor: header, highlighting, change baseline,
        // valve lists (filtered by the sensor's module) and share fields.
        SetHeaderInfos(cloneCanSensor);

        HighlightInvalidControls(TaltanorMessageContainer);
        // The baseline is a separate clone, so later edits to the working sensor show up as
        // differences in the tracked fields.
        trackerStart = CanSensor.Clone(cloneCanSensor);

        BtnCalcHysteresisVisible = MuxCanSensor.IsPressure(cloneCanSensor);

        FillDrpValveError();
        FillDrpValveWarn();

        SetShare(cloneCanSensor);

        return cloneCanSensor;
    }

    /// <summary>
    /// Gives 0 for null and -1 for any non-subscriber, so only subscribers contribute a real bus
    /// id; for example a publisher on bus 3 yields -1.
    /// </summary>
    private static int GetShareBusId(SmartCanAddress? item)
    {
        if (item == null)
        {
            return 0;
        }

        return item.IsSubscriber ? item.BusId : -1;
    }

    /// <summary>
    /// Same mapping as GetShareBusId, but for the subscribed number.
    /// </summary>
    private static int GetShareNumber(SmartCanAddress? item)
    {
        if (item == null)
        {
            return 0;
        }

        return item.IsSubscriber ? item.Number : -1;
    }

    /// <summary>
    /// Saves and restores the previous iniData value instead of clearing it, so a call from
    /// UpdateFormData keeps that caller's guard in force; while it runs the share handlers do not
    /// write back into the sensor.
    /// </summary>
    private void SetShare(SmartCanAddress item)
    {
        bool iniBefore = iniData;
        iniData = true;
        try
        {
            EdtShareModuleNr = item.SourceModuleNr.ToString();
            EdtShareBusId = GetShareBusId(item).ToString();
            EdtShareNumber = GetShareNumber(item).ToString();
            DrpShare = ShareItems.FirstOrDefault(x => x.Id == (int)item.ShareMode);
        }
        finally
        {
            iniData = iniBefore;
        }
    }

    /// <summary>Adresse durch Druckregler vorgegeben: CAN-Mitglied und Share sperren.</summary>
    private void ApplyPressureControllerLock()
    {
        if (cloneCanSensor == null || NeuAnlageModus ||
            !canSensorCtl.IsAddressFixedByPressureController(cloneCanSensor))
        {
            return;
        }

        CanNodeEnabled = false;
        DrpShareEnabled = false;
    }

    /// <summary>
    /// Rebuilds all sensor-dependent lists and selections under iniData so that no handler fires
    /// halfway. In new-entry mode the current subtype selection is read before its list is refilled
    /// and then selected again.
    /// </summary>
    private void InitFormData()
    {
        if (cloneCanSensor == null)
        {
            return;
        }

        iniData = true;
        try
        {
            initializerSensor = new InitializerSensor();
            MainSubTypeEnabled = NeuAnlageModus;
            var sensorMainType = MuxCanSensor.GetMainType(cloneCanSensor.SensorTypeEnum);
            var sensorSubType = NeuAnlageModus ? GetDrpSensorSubType() : null;

            // The board is looked up from the sensor's CAN node before the lists are filled,
            // because the number list depends on it.
            CircuitBoard? circuitBoard = circuitBoardCtl.GetCircuitBoard(cloneCanSensor.CanNode, true);

            FillDrpType(cloneCanSensor);
            FillCircuitBoard();
            FillDrpNumber(circuitBoard);
            FillTrvDisplays();
            FillSensorSubType(sensorMainType);

            // Selected by Equals against the refilled list, so a board filtered out in
            // pressure-controller mode leaves the dropdown empty.
            DrpCircuitBoard = circuitBoard == null ? null : CircuitBoards.FirstOrDefault(x => x.Equals(circuitBoard));
            DrpSensorMainType = SensorMainTypeItems.FirstOrDefault(x => x.Id == (int)sensorMainType);
            DrpSensorSubType = sensorSubType == null ? null : SensorSubTypeItems.FirstOrDefault(x => x.Id == (int)sensorSubType);
            DrpNumber = NumberItems.FirstOrDefault(x => x.Id == cloneCanSensor.Number);
            DrpSensorType = SensorTypeItems.FirstOrDefault(x => x.Id == (int)cloneCanSensor.SensorTypeEnum);
            DrpFormat = FormatItems.FirstOrDefault(x => x.Id == cloneCanSensor.Format);

            TlpGlobalVisible = true;
            if (!PopupMode)
            {
                SetButtonFooter(cloneCanSensor != null, NeuAnlageModus);
            }

            // Validation at this point is done only for existing sensors, so a fresh entry is not
            // checked before the user has entered anything.
            if (!NeuAnlageModus)
            {
                DataValid();
            }

            SetCalPointVisible(ChkbxAdditional);
            SetDrpValveWarn(cloneCanSensor.WarnSignValve);
            SetDrpValveError(cloneCanSensor.ErrorSignValve);
        }
        finally
        {
            iniData = false;
        }

        // Order matters: the fields are filled first, then both enable flags are set to true
        // before ApplyShareState and ApplyPressureControllerLock can turn them off again.
        UpdateFormData(cloneCanSensor);
        CanNodeEnabled = true;
        DrpShareEnabled = true;
        ApplyShareState(cloneCanSensor);
        ApplyPressureControllerLock();
    }

    /// <summary>
    /// The inverse of UpdateData: it writes the sensor into the text fields, with delay and repeat
    /// values shown as minutes, and the unit labels from the sensor type's template.
    /// </summary>
    private void UpdateFormData(CanSensor canSensor)
    {
        bool iniBefore = iniData;
        iniData = true;

        try
        {
            EdtUnit = canSensor.Unit;
            EdtText = canSensor.Text;
            EdtInfo = canSensor.Info;
            EdtRepeatIntervalMinutes =
                UnitConversion.SecondsToMinutes(canSensor.RepeatIntervalSeconds).ToString();
            EdtLimitErrorHigher = FormUtils.ToString(canSensor.LimitErrorHigher);
            EdtLimitWarnHigher = FormUtils.ToString(canSensor.LimitWarnHigher);
            EdtLimitErrorDelaySeconds =
                UnitConversion.SecondsToMinutes(canSensor.LimitErrorDelaySeconds).ToString();
            EdtLimitWarnDelaySeconds =
                UnitConversion.SecondsToMinutes(canSensor.LimitWarnDelaySeconds).ToString();
            EdtLimitErrorLower = FormUtils.ToString(canSensor.LimitErrorLower);
            EdtLimitWarnLower = FormUtils.ToString(canSensor.LimitWarnLower);
            EdtOffsetUnits = FormUtils.ToString(canSensor.OffsetUnits);
            EdtHysteresis = FormUtils.ToString(canSensor.Hysteresis);
            EdtCalPoint1Raw = FormUtils.ToString(canSensor.CalPoint1Raw);
            EdtCalPoint1Phys = FormUtils.ToString(canSensor.CalPoint1Phys);
            EdtCalPoint2Raw = FormUtils.ToString(canSensor.CalPoint2Raw);
            EdtCalPoint2Phys = FormUtils.ToString(canSensor.CalPoint2Phys);
            EdtCalPoint3Raw = FormUtils.ToString(canSensor.CalPoint3Raw);
            EdtCalPoint3Phys = FormUtils.ToString(canSensor.CalPoint3Phys);
            EdtCalPoint4Raw = FormUtils.ToString(canSensor.CalPoint4Raw);
            EdtCalPoint4Phys = FormUtils.ToString(canSensor.CalPoint4Phys);
            LblHysteresisMe = GetMeasurementUnit();
            LblOffsetMe = GetMeasurementUnit();
            SetShare(canSensor);

            DrpFormat = FormatItems.FirstOrDefault(x => x.Id == canSensor.Format);
            ChkbxDisabled = canSensor.Disabled;
        }
        finally
        {
            iniData = iniBefore;
        }
    }

    /// <summary>
    /// The selectable families come from MuxCanSensor, restricted in popup mode to the family given
    /// to the constructor; in the other constructors the restriction is null.
    /// </summary>
    private void FillSensorMainType()
    {
        SensorMainTypeItems.Clear();
        foreach (SensorMainType sensorMainType in MuxCanSensor.GetSelectableMainTypes(restrictedSensorMainType))
        {
            SensorMainTypeItems.Add(new SelectorItem(
                sensorMainType.ToString(),
                (int)sensorMainType, sensorMainType.EnumTranslate()));
        }
    }

    private void FillSensorSubType(SensorMainType sensorMainType)
    {
        SensorSubTypeItems.Clear();
        foreach (SensorSubType sensorSubType in MuxCanSensor.GetAvailableSensorSubTypes(sensorMainType))
        {
            SensorSubTypeItems.Add(new SelectorItem(
                sensorSubType.ToString(),
                (int)sensorSubType, sensorSubType.EnumTranslate()));
        }
    }

    /// <summary>
    /// The id is the number of decimal places: 0 for none, then 1 to 3 as in the samples "999.9",
    /// "99.99" and "99.999".
    /// </summary>
    private void FillDrpFormat()
    {
        FormatItems.Clear();
        FormatItems.Add(new SelectorItem(V2Texte.MK_KeineNachkommastelle, 0));
        FormatItems.Add(new SelectorItem("999.9", 1));
        FormatItems.Add(new SelectorItem("99.99", 2));
        FormatItems.Add(new SelectorItem("99.999", 3));
    }

    /// <summary>
    /// Lists the sensor boards of the working sensor's module; in pressure-controller mode only
    /// boards that have a pressure controller slot.
    /// </summary>
    private void FillCircuitBoard()
    {
        CircuitBoards.Clear();
        IEnumerable<CircuitBoard> boards = circuitBoardCtl.GetSensorsCircuitBoards(cloneCanSensor!.ModuleNr);
        if (onlyPressureControllerSlots)
        {
            boards = boards.Where(x => MuxCircuitBoard.HasPressureControllerSlot(x.CircuitBoardEnum));
        }

        foreach (var item in boards)

        {
            CircuitBoards.Add(item);
        }
    }

    /// <summary>
    /// Left empty when no board or no sensor is given. Otherwise it lists the numbers the board
    /// still offers for this sensor, in pressure-controller mode only those that can carry a
    /// pressure controller.
    /// </summary>
    private void FillDrpNumber(CircuitBoard? circuitBoard)
    {
        NumberItems.Clear();
        if (circuitBoard != null && cloneCanSensor != null)
        {
            List<int> nums = circuitBoard.GetCanSensorAvailable(cloneCanSensor);
            if (onlyPressureControllerSlots)
            {
                nums = nums
                    .Where(n => MuxCircuitBoard.CanCarryPressureController(circuitBoard.CircuitBoardEnum, n))
                    .ToList();
            }

            foreach (var item in new Selector(nums).GetSelectors())
            {
                NumberItems.Add(item);
            }
        }
    }

    /// <summary>
    /// When the previous number is no longer offered, a new entry falls back to the first free
    /// number, while an existing sensor keeps the number dropdown empty.
    /// </summary>
    private void SetNumber(int number)
    {
        DrpNumber = NumberItems.FirstOrDefault(x => x.Id == number);
        if (NeuAnlageModus && DrpNumber == null && NumberItems.Count > 0)
        {
            DrpNumber = NumberItems[0];
        }
    }

    // nur bei NeuAnlageModus wird die Vorhersage angewendet
    private void ForecastDescription()
    {
        // Only a node of type SIGNAL_MODULE supplies a description, which overwrites the text
        // field.
        if (NeuAnlageModus && cloneCanSensor!.CanNode != null &&
            cloneCanSensor.CanNode.Type == CanNodeTypeEnum.SIGNAL_MODULE)
        {
            EdtText = cloneCanSensor.CanNode.Description;
        }
    }

    /// <summary>
    /// The type list follows the family of the sensor's current type, and each name comes from the
    /// sensor template controller.
    /// </summary>
    private void FillDrpType(CanSensor canSensor)
    {
        SensorTypeItems.Clear();
        var availableSensorTypes =
            MuxCanSensor.GetAvailableSensorTypes(MuxCanSensor.GetMainType(canSensor.SensorTypeEnum));
        foreach (var item in availableSensorTypes)
        {
            SensorTypeItems.Add(new SelectorItem(
                GetDataLoader().GetCanSensorTemplateCtl().GetSensorTypeName(item), (int)item));
        }
    }

    /// <summary>
    /// Returns -1 as a sentinel for "no type"; OnDrpSensorTypeChanged ignores it.
    /// </summary>
    private SensorTypeEnum GetDrpSensorType()
    {
        if (DrpSensorType == null)
        {
            return (SensorTypeEnum)(-1);
        }

        return (SensorTypeEnum)DrpSensorType.Id;
    }

    /// <summary>
    /// Falls back to PRESSURE when no family is selected.
    /// </summary>
    private SensorMainType GetDrpSensorMainType()
    {
        if (DrpSensorMainType == null)
        {
            return SensorMainType.PRESSURE;
        }

        return (SensorMainType)DrpSensorMainType.Id;
    }

    private SensorSubType? GetDrpSensorSubType()
    {
        return DrpSensorSubType == null ? null : (SensorSubType)DrpSensorSubType.Id;
    }

    /// <summary>
    /// Does nothing without a known connector or a loaded sensor. If the controller refuses the
    /// delete, a blocked message is shown instead of the confirmation.
    /// </summary>
    protected override async Task DeleteDataAsync()
    {
        if (FormConnector == null ||
            FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneCanSensor == null)
        {
            return;
        }

        if (!canSensorCtl.CanDelete(cloneCanSensor))
        {
            await FormUtils.ShowDeleteBlockedAsync(
                Ausgabetexte.Sensor, cloneCanSensor.DisplayMember,
                Ausgabetexte.DeleteBlockedUsedByPressureController);
            return;
        }

        // After confirmation and a successful delete the working sensor is dropped; if the menu
        // cannot remove the tile, the form hides itself and disables the footer.
        if (await FormUtils.AskDeleteAsync(Ausgabetexte.Sensor, canSensorCtl, cloneCanSensor!) &&
            canSensorCtl.Delete(cloneCanSensor, null))
        {
            cloneCanSensor = null;
            if (Menue == null || !Menue.EntferneKachel(FormConnector))
            {
                TlpGlobalVisible = false;
                SetButtonFooter(false, false);
            }

            DatenGespeichertMelden();
        }
    }

    /// <summary>
    /// The unit of the template for the sensor's type, or "?" when there is no sensor or no
    /// template.
    /// </summary>
    private string GetMeasurementUnit()
    {
        if (cloneCanSensor != null)
        {
            var dataLoader = GetDataLoader();
            var template = dataLoader.GetCanSensorTemplateCtl().GetTemplate(cloneCanSensor.SensorTypeEnum);
            if (template != null)
            {
                return template.Unit;
            }
        }

        return "?";
    }

    /// <summary>
    /// The module-number panel is always shown, with the domain state of the sensor. Valve outputs
    /// need data major version 65 or higher, and the disabled checkbox needs 66 or higher.
    /// </summary>
    private void SetVisible()
    {
        if (cloneCanSensor == null)
        {
            return;
        }

        PnlModulNumbersVisible = true;
        LblModulNumbers = GetDataLoader().GetDomainManager().GetDomainStateDescription(cloneCanSensor);

        BtnCalcHysteresisVisible = MuxCanSensor.IsPressure(cloneCanSensor);
        ValveOutputsVisible = DataLoaderFactory.Instance.GetMajorVersion() >= 65;
        DisabledVisible = DataLoaderFactory.Instance.GetMajorVersion() >= 66;
        SetShareVisible(cloneCanSensor);
    }

    /// <summary>
    /// The share area appears only when sharing is supported; the dropdown also needs a login level
    /// allowed to edit sharing, and the subscribe fields additionally need a subscribing sensor.
    /// </summary>
    private void SetShareVisible(SmartCanAddress item)
    {
        bool shareSupported = SmartCanAddress.IsShareSupported();
        bool showDropdown = shareSupported && MuxTaltanorUser.MayEditShareManually(ObsaTraConfig.Instance.GetLoginLevel());
        ShareVisible = shareSupported;
        DrpShareVisible = showDropdown;
        SubscribeFieldsVisible = showDropdown && item.IsSubscriber;
    }

    /// <summary>
    /// A subscriber takes its data from the source, so both editing and the CAN member choice are
    /// turned off.
    /// </summary>
    private void ApplyShareState(SmartCanAddress item)
    {
        Editable = !item.IsSubscriber;
        CanNodeEnabled = !item.IsSubscriber;
        SetShareInfo(item);
    }

    /// <summary>
    /// For a subscriber it names the source sensor (text, bus, number, module); if no source is
    /// found, it names this sensor's address and the expected source module.
    /// </summary>
    private void SetShareInfo(SmartCanAddress item)
    {
        if (item.IsSubscriber)
        {
            var source = canSensorCtl.GetShareSource(cloneCanSensor!);
            LblShareInfo = source == null
                ? string.Format(Ausgabetexte.ShareSourceNotFound,
                    Ausgabetexte.Sensor + " " + cloneCanSensor!.GetAddress(), item.SourceModuleNr)
                : string.Format(Ausgabetexte.ShareSubscribeInfo,
                    source.Text, source.BusId, source.Number, source.ModuleNr);
            return;
        }

        LblShareInfo = item.IsPublisher ? Ausgabetexte.SharePublishInfo : "";
    }

    /// <summary>
    /// With no sensor loaded there is nothing to check, so the form counts as valid.
    /// </summary>
    protected override bool DataValid()
    {
        return cloneCanSensor == null || DataValid(cloneCanSensor, false, false);
    }

    /// <summary>
    /// Rebuilds the display checklist from the sensor's display set. The main module entry is
    /// always added first, so the first and last markers below always have at least one entry.
    /// </summary>
    private void FillTrvDisplays()
    {
        DisplayIds.Clear();
        DisplayIdSet displayIdSet = cloneCanSensor!.GetDisplayIdSet();
        DisplayIds.Add(new DisplayEintrag(Ausgabetexte.Mainmodule, 0, displayIdSet.IncludesMainModule));
        foreach (var item in GetDataLoader().GetCanDisplayCtl().GetReservoir()
                     .GetSmartProducts(cloneCanSensor.ModuleNr))
        {
            if (item.CanNode != null)
            {
                DisplayIds.Add(new DisplayEintrag(Ausgabetexte.Display + " " + item.DisplayMember,
                    item.CanNode.Id, displayIdSet.Contains(item.CanNode.Id)));
            }
        }

        DisplayIds[0].IstErster = true;
        DisplayIds[^1].IstLetzter = true;
    }

    /// <summary>
    /// Builds the display set from the Ids of the checked entries, with 0 standing for the main
    /// module.
    /// </summary>
    private DisplayIdSet GetTrvDisplays()
    {
        return DisplayIdSet.Of(DisplayIds
            .Where(x => x.Haken)
            .Select(x => x.Id)
            .ToList());
    }

    /// <summary>Standard-Untertyp der Familie des Sensors vorwählen (nur im Anlagenmodus).</summary>
    private void SelectDefaultSensorSubType()
    {
        if (cloneCanSensor != null)
        {
            SelectDefaultSensorSubType(MuxCanSensor.GetDefaultSensorSubType(
                MuxCanSensor.GetMainType(cloneCanSensor.SensorTypeEnum)));
        }
    }

    /// <summary>
    /// Existing sensors keep an empty subtype, since InitFormData selects a subtype only in
    /// new-entry mode.
    /// </summary>
    private void SelectDefaultSensorSubType(SensorSubType sensorSubType)
    {
        if (!NeuAnlageModus)
        {
            return;
        }

        DrpSensorSubType = SensorSubTypeItems.FirstOrDefault(x => x.Id == (int)sensorSubType);
    }

    /// <summary>
    /// Places and shows the limit pairs. For a pressure sensor the lower limits move to column 0
    /// and stay visible unless the sensor counts as a left-over without ChkbxAdditional, while the
    /// higher limits in column 5 need ChkbxAdditional. Other sensors get the mirror layout.
    /// </summary>
    private void SetLimitVisible(CanSensor canSensor)
    {
        if (canSensor == null)
        {
            return;
        }

        bool isNotPressure = !MuxCanSensor.IsPressure(canSensor);
        bool leftOverVisible = !MuxCanSensor.IsLeftOvers(canSensor) || ChkbxAdditional;
        bool chkbxVisible = ChkbxAdditional;
        WarnHigherSpalte = ErrorHigherSpalte = isNotPressure ? 0 : 5;
        WarnLowerSpalte = ErrorLowerSpalte = isNotPressure ? 5 : 0;
        WarnHigherVisible = ErrorHigherVisible = isNotPressure ? leftOverVisible : chkbxVisible;
        WarnLowerVisible = ErrorLowerVisible = isNotPressure ? chkbxVisible : leftOverVisible;
    }

    /// <summary>
    /// Suggests a hysteresis of one tenth of the lower warn limit for pressure sensors; for example
    /// a lower warn limit of 2.5 gives 0.25. Zero or negative results leave the field unchanged.
    /// </summary>
    public void BtnCalcHysteresis()
    {
        if (cloneCanSensor != null && MuxCanSensor.IsPressure(cloneCanSensor))
        {
            // The typed value is used when it parses; otherwise the sensor's stored lower warn
            // limit is passed as the fallback.
            double calc = FormUtils.ToDouble(EdtLimitWarnLower, cloneCanSensor.LimitWarnLower) * 0.1;
            if (calc > 0)
            {
                EdtHysteresis = FormUtils.ToString(calc);
            }
        }
    }

    private void SetCalPointVisible(bool visible)
    {
        CalPointVisible = visible;
    }

    private void FillDrpValveWarn()
    {
        FillValves(ValveWarnItems);
    }

    private void FillDrpValveError()
    {
        FillValves(ValveErrorItems);
    }

    /// <summary>
    /// Puts the no-signal-output placeholder first, then every signaling valve of the working
    /// sensor's module.
    /// </summary>
    private void FillValves(ObservableCollection<Valve> ziel)
    {
        ziel.Clear();
        ziel.Add(SysPlaceholder.NoSignalOutput);
        foreach (Valve valve in GetDataLoader().GetValveCtl().GetReservoir()
                     .GetSmartProducts(cloneCanSensor!.ModuleNr)
                     .Where(MuxValve.IsSignaling))
        {
            ziel.Add(valve);
        }
    }

    /// <summary>
    /// Matches by the integer of the first key part because the list items and the given valve can
    /// be different instances. The result is then written back to the sensor through the
    /// version-dependent getter.
    /// </summary>
    private void SetDrpValveWarn(Valve? valve)
    {
        int id = (valve ?? SysPlaceholder.NoSignalOutput).DBKey.Key1.KeyInt32;
        DrpValveWarn = ValveWarnItems.FirstOrDefault(v => v.DBKey.Key1.KeyInt32 == id);
        cloneCanSensor!.SetWarnSignValve(GetSelectedValveWarn());
    }

    private void SetDrpValveError(Valve? valve)
    {
        int id = (valve ?? SysPlaceholder.NoSignalOutput).DBKey.Key1.KeyInt32;
        DrpValveError = ValveErrorItems.FirstOrDefault(v => v.DBKey.Key1.KeyInt32 == id);
        cloneCanSensor!.SetErrorSignValve(GetSelectedValveError());
    }

    /// <summary>
    /// Below data major version 65 the dropdown is hidden, so the sensor's own warn valve is
    /// returned unchanged. An empty dropdown gives the placeholder.
    /// </summary>
    private Valve GetSelectedValveWarn()
    {
        if (DataLoaderFactory.Instance.GetMajorVersion() >= 65)
        {
            return DrpValveWarn ?? SysPlaceholder.NoSignalOutput;
        }

        return cloneCanSensor!.WarnSignValve;
    }

    private Valve GetSelectedValveError()
    {
        if (DataLoaderFactory.Instance.GetMajorVersion() >= 65)
        {
            return DrpValveError ?? SysPlaceholder.NoSignalOutput;
        }

        return cloneCanSensor!.ErrorSignValve;
    }

    /// <summary>
    /// The new valve is stored on the sensor, then the list is refilled so that it contains the new
    /// valve before it is selected.
    /// </summary>
    public async Task CmdAddValveWarnAsync()
    {
        Valve? newValve = await AskNewSignalingValveAsync(Ausgabetexte.Warning);
        if (newValve != null)
        {
            cloneCanSensor!.SetWarnSignValve(newValve);
            FillDrpValveWarn();
            SetDrpValveWarn(newValve);
        }
    }

    public async Task CmdAddValveErrorAsync()
    {
        Valve? newValve = await AskNewSignalingValveAsync(Ausgabetexte.Error);
        if (newValve != null)
        {
            cloneCanSensor!.SetErrorSignValve(newValve);
            FillDrpValveError();
            SetDrpValveError(newValve);
        }
    }

    /// <summary>
    /// Creates a new signaling valve on the sensor's module, suggests the trimmed sensor text plus
    /// the suffix as its name, and opens the valve form as a popup. After a save it returns the
    /// reservoir's entry for the result.
    /// </summary>
    private async Task<Valve?> AskNewSignalingValveAsync(string nameSuffix)
    {
        if (cloneCanSensor == null)
        {
            return null;
        }

        string? vorgeschlagenerName = string.IsNullOrWhiteSpace(EdtText)
            ? null
            : EdtText.Trim() + " " + nameSuffix;
        Valve neueSignalventil = InitDataManager.Instance.InitNextValve(
            cloneCanSensor.ModuleNr, ValveTypeEnum.SIGNALING_OUTPUT, vorgeschlagenerName);

        var ucValve = new UcValvesViewModel(neueSignalventil, true);
        bool saved = await TaltanorPopupFenster.ZeigeAsync(ucValve, Ausgabetexte.Valve);
        if (saved && ucValve.PopupErgebnis != null)
        {
            return GetDataLoader().GetValveCtl().GetReservoir()
                .GetSmartProduct(ucValve.PopupErgebnis.DBKey, true);
        }

        return null;
    }

    /// <summary>
    /// One item for every ShareMode value, in enum order, with the id being the enum's integer.
    /// </summary>
    private void FillDrpShare()
    {
        ShareItems.Clear();
        foreach (ShareMode mode in (ShareMode[])Enum.GetValues(typeof(ShareMode)))
        {
            ShareItems.Add(new SelectorItem(MuxShare.GetDisplayText(mode), (int)mode));
        }
    }

    /// <summary>
    /// Lets the user create a new CAN member from the board types that take sensors, limited in
    /// pressure-controller mode to types with a controller slot. The cast assumes the board
    /// controller's factory is a CircuitBoardFactory.
    /// </summary>
    public async Task BtnAddCircuitBoardAsync()
    {
        if (cloneCanSensor == null)
        {
            return;
        }

        List<CircuitBoardEnum> boardOptions =
            (circuitBoardCtl.GetFactory() as
                CircuitBoardFactory)!.GetCircuitBoardAvailableSensors();
        if (onlyPressureControllerSlots)
        {
            boardOptions = boardOptions.Where(MuxCircuitBoard.HasPressureControllerSlot).ToList();
        }

        UcCanNodeViewModel? popup = await UcCanNodeViewModel.PopupAsync(boardOptions);
        if (popup != null &&
            await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.CanNode))
        {
            if (popup.PopupErgebnis is CanNode newCanNode)
            {
                cloneCanSensor.SetCanNode(newCanNode);
            }

            // The list is refilled and the board of the sensor's node selected again; since
            // iniData is not set, this selection runs OnDrpCircuitBoardChanged and rebuilds the
            // numbers.
            FillCircuitBoard();

            CircuitBoard? cb = circuitBoardCtl.GetCircuitBoard(cloneCanSensor.CanNode, true);
            DrpCircuitBoard = cb == null ? null : CircuitBoards.FirstOrDefault(x => x.Equals(cb));
        }
    }

    /// <summary>
    /// The local cloneCanSensor pattern variable hides the field, so the field is reached through
    /// this. Messages are shown when there are errors, but a created sensor is still opened as a
    /// new tile.
    /// </summary>
    protected override async Task DuplicateAsync()
    {
        var auswahl = new UcDomainCanNodeEntitysViewModel(FormConnectorEnum.CAN_NODE_SENSOR);
        if (!await TaltanorPopupFenster.ZeigeAsync(auswahl, Ausgabetexte.Sensor)
            || auswahl.PopupErgebnis is not CanSensor cloneCanSensor)
        {
            return;
        }

        TaltanorMessageContainer message = new("Duplizieren von CanSensor");
        var neu = await CreateSubscriberOrDuplicateAsync(cloneCanSensor, message);
        if (message.HasError())
        {
            await Dialog.ZeigeAsync(message.GetMessageStringAllType(), Ausgabetexte.Error, DialogKnoepfe.Ok);
        }

        if (neu != null)
        {
            var smartProduct = canSensorCtl.GetReservoir().GetSmartProduct(neu.DBKey, true);
            this.cloneCanSensor = null;
            SetNewEditMode(false);
            FormConnector.SetSmartProductPreset(smartProduct);
            Menue?.NeueKachel(smartProduct);
        }
    }

    /// <summary>
    /// Without share support it makes a plain duplicate in the active module. With sharing it looks
    /// up the template's source, warns when none exists, asks the user, and creates a subscriber to
    /// that source.
    /// </summary>
    private async Task<CanSensor?> CreateSubscriberOrDuplicateAsync(CanSensor template, TaltanorMessageContainer message)
    {
        short targetModuleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
        if (!SmartCanAddress.IsShareSupported())
        {
            return DuplicateManager.Instance.CreateDuplicate(template, targetModuleNr, message);
        }

        CanSensor? source = canSensorCtl.GetShareSource(template);
        if (source == null)
        {
            message.Add(MessageType.WARNING, Ausgabetexte.MissingThing_i.Replace("{0}",
                Ausgabetexte.Sensor + " " + template.GetSourceDescription()));
            return null;
        }

        if (!await FormUtils.AskSubscribeCanSensorAsync(source))
        {
            return null;
        }

        return DuplicateManager.Instance.CreateSubscriber(source, targetModuleNr, message);
    }

    partial void OnDrpSensorMainTypeChanged(SelectorItem? value)
    {
        // Familie gewechselt: neuen Sensor der Familie anlegen und Standard-Untertyp vorwählen
        if (iniData || cloneCanSensor == null || !NeuAnlageModus || value == null)
        {
            return;
        }

        cloneCanSensor = InitDataManager.Instance.InitNextCanSensor(GetActModuleNr(), GetDrpSensorMainType());
        // The new sensor also gets a new baseline, so the switch itself does not mark every field
        // as changed.
        trackerStart = CanSensor.Clone(cloneCanSensor);
        InitFormData();
        SelectDefaultSensorSubType();
        SetLimitVisible(cloneCanSensor);
        BtnCalcHysteresisVisible = MuxCanSensor.IsPressure(cloneCanSensor);
    }

    /// <summary>
    /// Applies the subtype defaults to the sensor. The type list is rebuilt under iniData so that
    /// selecting the type does not run OnDrpSensorTypeChanged and apply type defaults on top.
    /// </summary>
    partial void OnDrpSensorSubTypeChanged(SelectorItem? value)
    {
        if (iniData || cloneCanSensor == null || !NeuAnlageModus || value == null)
        {
            return;
        }

        initializerSensor.InitBySubType(cloneCanSensor, (SensorSubType)value.Id);
        iniData = true;
        try
        {
            FillDrpType(cloneCanSensor);
            DrpSensorType = SensorTypeItems.FirstOrDefault(x => x.Id == (int)cloneCanSensor.SensorTypeEnum);
        }
        finally
        {
            iniData = false;
        }

        UpdateFormData(cloneCanSensor);
        SetLimitVisible(cloneCanSensor);
        BtnCalcHysteresisVisible = MuxCanSensor.IsPressure(cloneCanSensor);
    }

    /// <summary>
    /// Ignores the -1 sentinel. A new sensor gets the type's initial values plus the defaults of
    /// the selected subtype; an existing one gets template values only when a template exists for
    /// the type.
    /// </summary>
    partial void OnDrpSensorTypeChanged(SelectorItem? value)
    {
        if (iniData || cloneCanSensor == null || value == null)
        {
            return;
        }

        var sensorTypeEnum = (SensorTypeEnum)value.Id;
        if (sensorTypeEnum == (SensorTypeEnum)(-1))
        {
            return;
        }

        cloneCanSensor.SensorTypeEnum = sensorTypeEnum;
        if (NeuAnlageModus)
        {
            initializerSensor.InitBySensorType(cloneCanSensor);
            SensorSubType? subType = GetDrpSensorSubType();
            if (subType != null)
            {
                // Vorbelegung zum gewählten Subtyp anwenden
                initializerSensor.ApplySubTypeDefaults(cloneCanSensor, subType.Value);
            }
        }
        else
        {
            // Bestehenden Sensor nur vorbelegen, wenn es eine CanSensorTemplate zum SensorTyp gibt
            var template = GetDataLoader().GetCanSensorTemplateCtl().GetTemplate(sensorTypeEnum);
            if (template == null)
            {
                return;
            }

            initializerSensor.ApplyTemplate(cloneCanSensor, true);
        }

        UpdateFormData(cloneCanSensor);
        SetLimitVisible(cloneCanSensor);
        BtnCalcHysteresisVisible = MuxCanSensor.IsPressure(cloneCanSensor);
    }

    /// <summary>
    /// Only changes made by the user are handled. When both the chosen board and the sensor have a
    /// node, the number is reset if the board's node differs from the stored entry's node.
    /// </summary>
    partial void OnDrpCircuitBoardChanged(CircuitBoard? value)
    {
        if (cloneCanSensor == null || iniData || value == null)
        {
            return;
        }

        if (value.CanNode != null && cloneCanSensor.CanNode != null)
        {
            var originEntity = canSensorCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, false);

            if (originEntity != null && !value.CanNode.DBKey.Equals(originEntity.CanNode?.DBKey))
            {
                cloneCanSensor.Number = int.MinValue;
            }

            cloneCanSensor.SetCanNode(value.CanNode);
            // The number list is refilled under iniData so that clearing and refilling it does not
            // write partial addresses; SetNumber then restores or chooses the number.
            iniData = true;
            try
            {
                FillDrpNumber(value);
            }
            finally
            {
                iniData = false;
            }

            SetNumber(cloneCanSensor.Number);
        }

        // Runs even when one of the nodes is null, so the share mode and number are always written
        // back.
        UpdateCanAddress(FormUtils.GetDrpValue(DrpNumber, int.MinValue));
        ForecastDescription();
    }

    /// <summary>
    /// After a user selection it writes the address and refreshes the domain state text, which
    /// depends on the address.
    /// </summary>
    partial void OnDrpNumberChanged(SelectorItem? value)
    {
        if (!iniData && value != null && cloneCanSensor != null)
        {
            UpdateCanAddress(value.Id);
            LblModulNumbers =
                GetDataLoader().GetDomainManager().GetDomainStateDescription(cloneCanSensor);
        }
    }

    partial void OnEdtUnitChanged(string value)
    {
        OnPropertyChanged("LblLimitUnit");
    }

    /// <summary>
    /// Only typed values trigger the hysteresis suggestion, not values filled in by UpdateFormData.
    /// </summary>
    partial void OnEdtLimitWarnLowerChanged(string? value)
    {
        if (!iniData)
        {
            BtnCalcHysteresis();
        }
    }

    /// <summary>
    /// Uses the null-forgiving operator; SetLimitVisible itself returns early on null.
    /// </summary>
    partial void OnChkbxAdditionalChanged(bool value)
    {
        SetCalPointVisible(value);
        SetLimitVisible(cloneCanSensor!);
    }

    /// <summary>
    /// Switching to a subscribing mode clears the board, the number and the sensor's CAN node,
    /// because a subscriber's address comes from the share fields; the locks are then applied
    /// again.
    /// </summary>
    partial void OnDrpShareChanged(SelectorItem? value)
    {
        if (value == null || cloneCanSensor == null || iniData)
        {
            return;
        }

        cloneCanSensor.SetShareMode((ShareMode)value.Id);
        SetShareVisible(cloneCanSensor);
        CanNodeEnabled = !cloneCanSensor.IsSubscriber;
        if (cloneCanSensor.IsSubscriber)
        {
            DrpCircuitBoard = null;
            DrpNumber = null;
            cloneCanSensor.ClearCanNode();
        }

        ApplyShareState(cloneCanSensor);
        ApplyPressureControllerLock();
    }

    /// <summary>
    /// Written straight into the sensor with -1 for unparsable input, so the share info and the
    /// subscriber address follow the typing.
    /// </summary>
    partial void OnEdtShareModuleNrChanged(string? value)
    {
        if (cloneCanSensor != null && !iniData)
        {
            cloneCanSensor.SetSourceModuleNr(Util.ToInt16OrDefault(value, -1));
        }
    }

    partial void OnEdtShareBusIdChanged(string? value)
    {
        if (cloneCanSensor != null && !iniData)
        {
            cloneCanSensor.SetSubscribedBusId(Util.ToIntOrDefault(value, -1));
        }
    }

    /// <summary>
    /// Only a subscriber takes its number from here; for other modes the number comes from the
    /// number dropdown.
    /// </summary>
    partial void OnEdtShareNumberChanged(string? value)
    {
        if (cloneCanSensor != null && !iniData && cloneCanSensor.IsSubscriber)
        {
            cloneCanSensor.Number = Util.ToIntOrDefault(value, -1);
        }
    }
}
