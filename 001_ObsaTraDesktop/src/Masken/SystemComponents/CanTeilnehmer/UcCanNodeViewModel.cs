/*
 * Backs the editing mask for a single CAN node circuit board, exposing its state as bindable
 * properties, selector lists and label texts. The fields marked [ObservableProperty] become
 * change-notifying properties through the CommunityToolkit source generator. Both constructors run
 * Init, which fetches the board, node and display controllers and registers field trackers. Each
 * tracker compares the working board cloneCircuitBoard with the trackerStart snapshot built by
 * TrackerStand. PopupAsync builds a popup instance limited to given board types and first asks for
 * a domain template. ResetData clears the change flags, reloads and redisplays the data, then
 * revalidates.
 */
#nullable disable

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using Desktop.Menue;
    using Desktop.Masken.Auswahl;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;
    using ObsaTra.Model;
    using Model.Components;
    using Model.DataCtl;
    using Model.DataFactory;
    using Model.Data;
    using DataManager;

    public partial class UcCanNodeViewModel : MaskeViewModel
    {
        public const string IsSett = "⬤";
        public const string IsSettByDomain = "◼";
        public const string IsBlocked = "=";
        public const string IsTruncated = "…";

        /// <summary>
        /// The generator turns each underscored field into a public property without the
        /// underscore, so this binds as Bearbeitbar; the initializer is the value before any data
        /// is loaded.
        /// </summary>
        [ObservableProperty]
        private bool _bearbeitbar = true;

        [ObservableProperty]
        private bool _tlpGlobalVisible;

        [ObservableProperty]
        private bool _circuitBoardTypeVisible = true;

        [ObservableProperty]
        private SelectorItem _drpCircuitBoardType;

        [ObservableProperty]
        private bool _drpCircuitBoardTypeEnabled;

        [ObservableProperty]
        private SelectorItem _drpCircuitBoard;

        [ObservableProperty]
        private bool _drpCircuitBoardEnabled;

        [ObservableProperty]
        private SelectorItem _drpAddress;

        [ObservableProperty]
        private bool _drpAddressEnabled = true;

        [ObservableProperty]
        private string _edtDescription;

        /// <summary>
        /// The 999 default holds only until Init replaces it with MaxDescriptionTxtLength from the
        /// basic settings.
        /// </summary>
        [ObservableProperty]
        private int _edtDescriptionMaxLength = 999;

        [ObservableProperty]
        private bool _chkIsTerminated;

        [ObservableProperty]
        private bool _chkIsTerminatedEnabled = true;

        [ObservableProperty]
        private string _chkIsTerminatedText;

        [ObservableProperty]
        private bool _chkAutoCleaning;

        [ObservableProperty]
        private bool _autoCleaningVisible = true;

        [ObservableProperty]
        private bool _autoCleaningEnabled = true;

        [ObservableProperty]
        private LockDisplayLock _drpDisplaysAndMainLocks;

        [ObservableProperty]
        private bool _locksVisible;

        [ObservableProperty]
        private string _lblDisplaysAndMainLocks;


        [ObservableProperty]
        private bool _chkNodeActive;

        [ObservableProperty]
        private SelectorItem _drpTapPool;

        [ObservableProperty]
        private bool _tapPoolVisible;

        public ObservableCollection<SelectorItem> CircuitBoardTypeItems { get; } = new();

        public ObservableCollection<SelectorItem> CircuitBoardItems { get; } = new();

        public ObservableCollection<SelectorItem> AddressItems { get; } = new();

        public ObservableCollection<LockDisplayLock> LockItems { get; } = new();

        public ObservableCollection<SelectorItem> TapPoolItems { get; } = new();


        ////////// Allgemeine Parameter

        public BereichsGrenzen Grenzen { get; } = new BereichsGrenzen();

        [ObservableProperty]
        private bool _maxCleanerVisible;

        [ObservableProperty]
        private bool _btnEdtMaxCleanerEnabled;

        [ObservableProperty]
        private bool _fillContainerEnabled;

        [ObservableProperty]
        private decimal? _edtFillContainerLiters;
        
        [ObservableProperty]
        private decimal _fillContainerMin;

        /// <summary>
        /// Upper bound for the fill container entry; FillContainerMin starts at 0.
        /// </summary>
        [ObservableProperty]
        private decimal _fillContainerMax = 999999;

        /// <summary>
        /// Cleared in ResetData, so it only reports edits made since the last reload.
        /// </summary>
        private bool fillContainerChanged;

        [ObservableProperty]
        private bool _baseLoadVisible;

        [ObservableProperty]
        private decimal? _edtBaseLoadNumber;

        [ObservableProperty]
        private decimal? _edtMaxAllowedActive;

        [ObservableProperty]
        private decimal? _edtWaitFirstSwitchingSeconds;

        [ObservableProperty]
        private decimal? _edtWaitFurtherSwitchingSeconds;

        [ObservableProperty]
        private decimal? _edtEmergencySetPressurePercent;

        [ObservableProperty]
        private decimal? _edtDrainTimeSeconds;

        [ObservableProperty]
        private bool _chkPressureSensorThresholdViaPoti;


        [ObservableProperty]
        private bool _chkViaPotiEnabled;

        [ObservableProperty]
        private bool _btnPressureThresholdEnabled;

        [ObservableProperty]
        private string _btnPressureThresholdText;


        /// <summary>
        /// Also cleared in ResetData together with fillContainerChanged.
        /// </summary>
        private bool tuningChanged;


        [ObservableProperty]
        private bool _fwLineVisible;

        [ObservableProperty]
        private bool _fwPanelEnabled = true;

        [ObservableProperty]
        private bool _fwFelderEnabled = true;

        [ObservableProperty]
        private bool _kegTypeVisible;

        [ObservableProperty]
        private int _kegTypeIndex;

        [ObservableProperty]
        private bool _kegTypeEnabled;

        /// <summary>
        /// The list order fixes the positions: index 0 is the no-switcher text, 1 the gas switcher,
        /// 2 the tank switcher.
        /// </summary>
        public List<string> KegTypeItems { get; } = new List<string>
        {
            Ausgabetexte.NoKegSwitcher, Ausgabetexte.GasSwitcher, Ausgabetexte.TankSwitcher
        };


        ////////// Bahnlinien-Umschalter Parameter
        
        [ObservableProperty]
        private bool _chkBarrelLineEnabled = true;

        [ObservableProperty]
        private bool _chkBarrelLine;

        [ObservableProperty]
        private bool _barrelLineFieldsVisible;

        [ObservableProperty]
        private bool _barrelLineFieldsEnabled = true;

        [ObservableProperty]
        private string _edtBarrelLineDescription;

        [ObservableProperty]
        private decimal? _edtBarrelLineCount;


        [ObservableProperty]
        private bool _kegButtonsVisible;

        // CO2-Umschalter Parameter

        [ObservableProperty]
        private bool _chkEdtUmschaltdruck;

        [ObservableProperty]
        private bool _chkEdtUmschaltdruckEnabled;

        [ObservableProperty]
        private bool _btnEdtUmschaltdruckEnabled;

        [ObservableProperty]
        private string _btnEdtUmschaltdruckText;



        private bool fwLineChanged;
        /// <summary>
        /// Cleared in ResetData alongside the other change flags.
        /// </summary>
        private bool pressureSensorSwitchingThresholdChanged;

        ////////// Feste Werte als Vergleichswert zur Änderungsverfolgung
        private bool _fwSperre;

        /// <summary>
        /// Baseline for the barrel line trackers in Init; a null here compares equal to an empty
        /// description.
        /// </summary>
        private string fwStartText;
        private int fwStartCount;
        private CanSensor pressureSensor;
        private int pressureSensorSwitchingThresholdDigits;

        /// <summary>
        /// Snapshot from TrackerStand that the field trackers registered in Init compare against.
        /// </summary>
        private UcCanNodeViewModel.Start trackerStart;

        [ObservableProperty]
        private bool _displaySettingsVisible;

        [ObservableProperty]
        private SelectorItem _drpKeyMode;

        [ObservableProperty]
        private string _edtZeile1;

        [ObservableProperty]
        private string _edtZeile2;

        [ObservableProperty]
        private string _edtZeile3;

        /// <summary>
        /// Replaced in Init by MaxDspTxtLength; ZeileKurzMaxLength likewise by
        /// MaxDspTxtLengthShort.
        /// </summary>
        [ObservableProperty]
        private int _zeile1MaxLength = 999;

        [ObservableProperty]
        private int _zeileKurzMaxLength = 999;

        public ObservableCollection<SelectorItem> KeyModeItems { get; } = new();

        [ObservableProperty]
        private string _edtProductCode;

        [ObservableProperty]
        private bool _productCodeWarnung;

        [ObservableProperty]
        private string _edtRevisionNumber;

        [ObservableProperty]
        private string _edtSerialNumber;


        [ObservableProperty]
        private bool _btnAdditionalParamsVisible;

        [ObservableProperty]
        private bool _btnAdditionalParamsEnabled;

        [ObservableProperty]
        private string _btnAdditionalParamsText;

        [ObservableProperty]
        private string _btnAdditionalParamsTooltip;

        /// <summary>
        /// Source rows for ParameterText; only rows with Sichtbar set appear there.
        /// </summary>
        public ObservableCollection<ParameterZeile> ParameterZeilen { get; } = new();


        [ObservableProperty]
        private bool _switcherVisible;

        [ObservableProperty]
        private string _pbxSw1;

        [ObservableProperty]
        private string _pbxSw2;

        [ObservableProperty]
        private string _lblSw1Dip1;

        [ObservableProperty]
        private string _lblSw1Dip1Info;

        [ObservableProperty]
        private string _lblSw1Dip2;

        [ObservableProperty]
        private string _lblSw1Dip2Info;

        [ObservableProperty]
        private string _lblSw2Dip1;

        [ObservableProperty]
        private string _lblSw2Dip1Info;

        [ObservableProperty]
        private string _lblSw2Dip2;

        [ObservableProperty]
        private string _lblSw2Dip2Info;

        /// <summary>Ausgabetext "Zugeordnete Modulnummern: #,#,#,#,#" mit 0 - 5 Inhalten. "Deadlocks (t): #,#,#,#" bei Display</summary>
        [ObservableProperty]
        private string _lblModulNumbers;

        [ObservableProperty]
        private bool _lblModulNumbersVisible = false;

        /// <summary>Sichtbarkeit des ganzen Panels: "[Lbl] [Tb] [Button] = "</summary>
        [ObservableProperty]
        private bool _pnlModulNrVisible = false;

        /// <summary>Text der Änderungsoption für Modulnummern</summary>
        [ObservableProperty]
        private string _btnModulNrText = "??";

        /// <summary>Mit der Maske verknüpfte Besonderheiten</summary>
        [ObservableProperty]
        private string _btnModulNrTooltip;

        private int lastBusId = -1;

        /// <summary>
        /// Stays null unless the PopupAsync overload that takes a fixed bus id succeeds.
        /// </summary>
        private int? festeBusId;

        private bool? _vorGespeichert;
        private bool _viaPotiSperre;

        ////////// SYSTEM
        private List<CircuitBoardEnum> validTypes;
        private CircuitBoardFactory circuitBoardFactory;
        private CircuitBoardCtl circuitBoardCtl;
        private CanNodeCtl canNodeCtl;
        private CanDisplayCtl canDisplayCtl;
        private CircuitBoard cloneCircuitBoard;
        private CircuitBoard oldCircuitBoard;
        /// <summary>
        /// Set only by FrageDomaeneAsync when the user picks a domain board; reset to null at the
        /// start of each query.
        /// </summary>
        private CircuitBoard _domaenenVorlage;
        private bool orgProductCodeValid;
        private int tapPoolId;
        private bool ignoreDomMessages = false;
        private bool crtDuplicat = false;
        private bool circuitBoardChanged = false;
        private bool DisplayMode;
        private bool DuplicateMode;
        private bool _anzeigen;

        /// <summary>
        /// The mask shows a footer with save, cancel and delete.
        /// </summary>
        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        public string LblCircuitBoardType => Ausgabetexte.Typ;

        public string LblCircuitBoard => Ausgabetexte.CircuitBoard;

        public string LblAddress => Ausgabetexte.Address;

        public string LblDescription => Ausgabetexte.Description;

        public string LblIsTerminated => Ausgabetexte.TerminationSet;

        public string LblAutoCleaning => Ausgabetexte.AutomatisierteReinigung;

        public string LblNodeActive => Ausgabetexte.StatusAktiv;

        public string LblTapPool => Ausgabetexte.TapPool;

        public string LblProductCode => Ausgabetexte.Produktcode;

        public string LblRevisionNumber => Ausgabetexte.Firmwareversion;

        public string LblSerialNumber => Ausgabetexte.Seriennummer;

        public string GrpDeviceParams => Ausgabetexte.DeviceParams;

        public string LblKeyMode => Ausgabetexte.Tastendarstellung;

        /// <summary>
        /// The label combines the localized word with the line number, e.g. "&lt;Zeile&gt; 1".
        /// </summary>
        public string LblZeile1 => Ausgabetexte.Zeile + " 1";

        public string LblZeile2 => Ausgabetexte.Zeile + " 2";

        public string LblZeile3 => Ausgabetexte.Zeile + " 3";

        public string LblFillContainerLiters => Ausgabetexte.FillContainerLiters;

        public string LblFillContainerLitersMe => Ausgabetexte.Liter;

        public string BtnEdtMaxCleanerText => Ausgabetexte.Edit + " " + Ausgabetexte.MaxCleaner;

        public string GrbBaseLoadSwitcher => Ausgabetexte.CompressorManagement;

        public string LblBaseLoadNumber => Ausgabetexte.BaseLoadNumber;

        public string LblMaxAllowedActive => Ausgabetexte.MaxAllowedActive;

        public string ChkViaPotiText => Ausgabetexte.SwitchOnPressure + ":" + Ausgabetexte.ViaPoti;

        public string LblWaitFirstSwitching => Ausgabetexte.WaitFirstSwitching;

        public string LblWaitFurtherSwitching => Ausgabetexte.WaitFurtherSwitching;

        public string LblEmergencySetPressure => Ausgabetexte.EmergencySetPressure;

        public string LblDrainTime => Ausgabetexte.DrainTime;

        public string LblSeconds => Ausgabetexte.Seconds;

        public string LblPercentMe => Ausgabetexte.PercentMe;

        public string LblKegSwitcherTypeChoice => Ausgabetexte.KegSwitcherTypeChoice;

        public string LblBarrelShowDisplay => Ausgabetexte.DisplayBarrelLine;

        public string LblBarrelLineCount => Ausgabetexte.BarrelLineCount;

        public string LblBarrelLineDescription => Ausgabetexte.BarrelLineDescription;

        public string ChkEdtUmschaltdruckText => Ausgabetexte.PressureSensorThreshold + ":" + Ausgabetexte.ViaPoti;

        public string BtnEdtKegSwitchText => Ausgabetexte.Edit + " " + Ausgabetexte.KegSwitch;

        public string ParameterText =>
            string.Join(" | ", ParameterZeilen.Where(z => z.Sichtbar).Select(z =>
                $"{z.Label} {z.Wert}: " + string.Join("", z.Kaestchen.Select(k =>
                    (k.Spalte != z.Kaestchen.IndexOf(k) + 1 ? $"@{k.Spalte}" : "") +
                    (k.Rot ? "!" : "") +
                    k.Text + (k.Tooltip != null ? "{" + k.Tooltip + "}" : "")))));


        private const int KnzSpalten = 17;

        /// <summary>
        /// Used for normal mask mode: no type filter, no popup node and no fixed bus id.
        /// </summary>
        public UcCanNodeViewModel()
        {
            Init();
        }

        /// <summary>
        /// Init must run first because it sets up the controllers. The popup node key comes from a
        /// new CanNode with id int.MinValue in the current module, and the mask starts in new-entry
        /// edit mode.
        /// </summary>
        private UcCanNodeViewModel(List<CircuitBoardEnum> myValidTypes)
        {
            Init();
            validTypes = myValidTypes;
            PopupMode = true;
            PopupKnoten = new MenueKnoten(FormConnectorEnum.CAN_NODE_NO_DISPLAY, new CanNode(GetActModuleNr(), int.MinValue).DBKey);
            SetNewEditMode(true);
        }

        /// <summary>
        /// Returns null when the domain template question is cancelled, so callers must check for
        /// null before showing the popup.
        /// </summary>
        public static async Task<UcCanNodeViewModel> PopupAsync(List<CircuitBoardEnum> validTypes)
        {
            UcCanNodeViewModel result = new(validTypes);
            return await result.FrageDomaeneAsync() ? result : null;
        }

        public static async Task<UcCanNodeViewModel> PopupAsync(CircuitBoardEnum validType, int fixBusId)
        {
            // The fixed bus id is stored only after the domain question succeeded; a cancelled
            // dialog yields null and nothing is set.
            UcCanNodeViewModel result = await PopupAsync(new List<CircuitBoardEnum> { validType });
            if (result != null)
            {
                result.festeBusId = fixBusId;
            }
            return result;
        }

        /// <summary>
        /// The factory comes through an "as" cast, so it is null if the controller returns a
        /// different factory type. The key mode entries carry values 0 to 3 in the order added.
        /// </summary>
        private void Init()
        {
            circuitBoardFactory = GetDataLoader().GetCircuitBoardCtl().GetFactory() as CircuitBoardFactory;
            circuitBoardCtl = GetDataLoader().GetCircuitBoardCtl();
            canNodeCtl = GetDataLoader().GetCanNodeCtl();
            canDisplayCtl = GetDataLoader().GetCanDisplayCtl();
            EdtDescriptionMaxLength = DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;
            Zeile1MaxLength = DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDspTxtLength;
            ZeileKurzMaxLength = DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDspTxtLengthShort;

            KeyModeItems.Add(new SelectorItem(Ausgabetexte.TastendarstellungEinspaltig, 0));
            KeyModeItems.Add(new SelectorItem(Ausgabetexte.TastendarstellungZweispaltig, 1));
            KeyModeItems.Add(new SelectorItem(Ausgabetexte.TastendarstellungEinspaltigGross, 2));
            KeyModeItems.Add(new SelectorItem(Ausgabetexte.TastendarstellungZweispaltigGross, 3));

            // Each FeldVerfolgen call ties a label and control name to a change predicate. These
            // lambdas dereference cloneCircuitBoard.CanNode and trackerStart, so both must be
            // assigned before any predicate runs.
            FeldVerfolgen("lblAutoCleaning", "chkAutoCleaning", () =>
                cloneCircuitBoard.CanNode.AutoCleaning != trackerStart.AutoCleaning);
            FeldVerfolgen("lblIsTerminated", "chkIsTerminated", () =>
                circuitBoardCtl.IsTerminated(cloneCircuitBoard) != trackerStart.Terminated);
            FeldVerfolgen("lblAddress", "drpAddress", () =>
                cloneCircuitBoard.CanNode.BusId != trackerStart.BusId);
            FeldVerfolgen("lblDisplaysAndMainLocks", "drpDisplaysAndMainLocks", () =>
                    cloneCircuitBoard.CanNode.LockDisplayLock.ToTechStringOrEmpty() != trackerStart.Lock
            );
            FeldVerfolgen("lblDescription", "edtDescription", () =>
                cloneCircuitBoard.CanNode.Description != trackerStart.Description);
            FeldVerfolgen("lblCircuitBoard", "drpCircuitBoard", () =>
                (int)cloneCircuitBoard.CircuitBoardEnum != trackerStart.Board);

            FeldVerfolgen("lblNodeActive", "chkNodeActive", () =>
                cloneCircuitBoard.CanNode.NodeInactive != trackerStart.NodeInactive);

            // Without a CanDisplay the text counts as "" and the key mode as -1, the same defaults
            // TrackerStand uses, so boards without a display never show as changed.
            FeldVerfolgen("lblZeile1", "edtZeile1", () =>
                (cloneCircuitBoard.CanDisplay?.GetText(0) ?? "") != trackerStart.Z1);
            FeldVerfolgen("lblZeile2", "edtZeile2", () =>
                (cloneCircuitBoard.CanDisplay?.GetText(1) ?? "") != trackerStart.Z2);
            FeldVerfolgen("lblZeile3", "edtZeile3", () =>
                (cloneCircuitBoard.CanDisplay?.GetText(2) ?? "") != trackerStart.Z3);
            FeldVerfolgen("lblKeyMode", "drpKeyMode", () =>
                (cloneCircuitBoard.CanDisplay?.KeyMode ?? -1) != trackerStart.KeyMode);

            // The barrel line fields only count as changed while FwLineVisible is true. A null
            // description equals an empty one, and the count is cast to int, so 3.7 compares as 3
            // and null as 0.
            FeldVerfolgen("lblBarrelLineDescription", "edtBarrelLineDescription", () =>
                FwLineVisible && (EdtBarrelLineDescription ?? "") != (fwStartText ?? ""));
            FeldVerfolgen("lblBarrelLineCount", "edtBarrelLineCount", () =>
                FwLineVisible && (int)EdtBarrelLineCount.GetValueOrDefault() != fwStartCount);
        }

        /// <summary>Zu vergleichende Werte aus dem Übergabeobjekt holen</summary>
        private Start TrackerStand(CircuitBoard cb) =>
            new Start(
                cb.CanNode.AutoCleaning,
                circuitBoardCtl.IsTerminated(cb),
                cb.CanNode.BusId,
                cb.CanNode.LockDisplayLock.ToTechStringOrEmpty(), 
                cb.CanNode.Description,
                (int)cb.CircuitBoardEnum,
                cb.CanNode.NodeInactive,
                cb.CanDisplay?.GetText(0) ?? "", 
                cb.CanDisplay?.GetText(1) ?? "", 
                cb.CanDisplay?.GetText(2) ?? "",
                cb.CanDisplay?.KeyMode ?? -1);


        /// <summary>
        /// A null or empty list means no restriction on board types.
        /// </summary>
        private bool HasValidTypes()
        {
            return validTypes != null && validTypes.Count > 0;
        }

        /// <summary>
        /// Keeps the order of CircuitBoardParam and drops types not in validTypes. Example: boards
        /// {A, B, C} with validTypes {B, D} give {B}. Without valid types the unfiltered sequence
        /// is returned as is.
        /// </summary>
        private IEnumerable<CircuitBoardEnum> GetSelectableCircuitBoards(CircuitBoardTypeEnum circuitBoardType)
        {
            IEnumerable<CircuitBoardEnum> circuitBoards = CircuitBoardParam.GetCircuitBoards(circuitBoardType);

            if (!HasValidTypes())
            {
                return circuitBoards;
            }

            IEnumerable<CircuitBoardEnum> result = circuitBoards.Where(validTypes.Contains).ToList();
            return result;
        }

        protected override Task AddNewEntryAsync()
        {
            // While multiselect is active, adding a new entry does nothing.
            return IsMultiselectActive()
                    ? Task.CompletedTask
                    : NeuanlageAsync();
        }
        /// <summary>
        /// A node opened as a popup already has its board type fixed, so focus starts on
        /// the description field.
        /// </summary>
        private string FokusNachModus => PopupMode
                    ? "edtDescription"
                    : "drpCircuitBoardType";

        /// <summary>
        /// Outside popup mode no first focus is set, while a new entry always focuses by mode.
        /// </summary>
        public override string ErsterFokus => PopupMode ? FokusNachModus : null;

        public override string NeuFokus => FokusNachModus;

        /// <summary>
        /// Returns true to go on and false only when the dialog is left with a result other than
        /// Ok. If the module uses no domain, or no domain board matches validTypes, it returns true
        /// without a template.
        /// </summary>
        private async Task<bool> FrageDomaeneAsync()
        {
            // Prüfung, ob Kopieren als Vorlage aus der Domäne erfolgen soll        
            _domaenenVorlage = null;
            if (!GetDataLoader().GetDomainManager().UseDomain(GetActModuleNr()))
            {
                return true;
            }

            List<CircuitBoard> domainCircuitBoards =
             GetDataLoader().GetDomainManager().GetProvidetDomainCircuitBoards(GetActModuleNr());

            // Falls Liste nach Typen gefiltert wird
            if (HasValidTypes())
            {
                // The domain list is filtered the same way as GetSelectableCircuitBoards, so only
                // allowed types are offered.
                domainCircuitBoards = domainCircuitBoards.Where(x => validTypes.Contains(x.CircuitBoardEnum)).ToList();
            }

            if (domainCircuitBoards.Count == 0)
            {
                return true;
            }

            (DialogErgebnis dialogRes, CircuitBoard circuitBoard2) = await FrmAskNewDomainElement.CircuitBoardAsync(domainCircuitBoards);
            // Ok with a chosen board installs a template; Ok without a board still returns true,
            // just without a template.
            if (dialogRes == DialogErgebnis.Ok && circuitBoard2 != null)
            {
                // Vorlage wird gesetzt
                CircuitBoard tempCb = circuitBoard2.Clone();
                tempCb.CanNode.Id = int.MinValue;
                tempCb.CanNode.ModuleNr = GetActModuleNr();
                tempCb.ModuleNr = GetActModuleNr();
                tempCb.CanNode.DoNotTouch = true;
                _domaenenVorlage = tempCb;
                return true;
            }

            return dialogRes == DialogErgebnis.Ok;
        }

        public override void ResetData()
        {
            // The flags are cleared before loading so the reload itself does not count as a user
            // edit.
            fillContainerChanged = false;
            tuningChanged = false;
            pressureSensorSwitchingThresholdChanged = false;
            SetNewEditMode(false);
            // LoadData's result decides whether the mask is editable. Display, buttons and
            // validation follow in this order because each step reads the state the previous one
            // set.
            SetEditable(LoadData());
            DisplayData();
            SetBottons();
            DataValid();
            ApplyMultiselectState();
        }
    }
}
