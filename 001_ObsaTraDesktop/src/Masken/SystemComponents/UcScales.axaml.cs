/*
 * Edits one scale record. LoadData puts a working copy in cloneScale: a clone of the stored
 * record, or a new scale. DisplayData copies that copy into the bound properties and fills the
 * drop-down lists. UpdateData copies user input back before validation, change detection and
 * saving. When the scale's mode uses a key, a key object (cloneKey, compared against oldKey) and a
 * grid of additional articles are loaded, shown, updated and saved along with the scale. Popup
 * forms for doors, container pools, CAN nodes and articles write their result into cloneScale or
 * cloneKey and refill the matching list or button text.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Desktop.Masken.Stammdaten.Scales;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Components;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;
using System;
using ObsaTra.DataManager;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcScalesViewModel : MaskeViewModel
    {
        /// <summary>
        /// Controllers are fetched once from the data loader in the constructor. They supply the
        /// drop-down lists and perform the insert, update, delete and key-saving calls used below.
        /// </summary>
        private readonly ScaleCtl scaleCtl;
        private readonly ScaleDoorCtl scaleDoorCtl;
        private readonly CircuitBoardCtl circuitBoardCtl;
        private readonly ContainerScalePoolCtl containerScalePoolCtl;
        private readonly DrinkArticleCtl drinkArticleCtl;
        private readonly AdditionalValidArticleCtl additionalValidArticleCtl;
        /// <summary>
        /// This is the working copy the form edits. It is null when no record is loaded, after a
        /// new entry is saved and after a delete, and most methods return early in that case.
        /// </summary>
        private Scale? cloneScale;
        /// <summary>
        /// This is a snapshot of cloneScale taken near the end of LoadData. The field trackers
        /// registered in the constructor compare cloneScale against it to flag each changed field.
        /// </summary>
        private Scale? trackerStart;
        /// <summary>
        /// This is the key edited along with the scale. oldKey is a clone of it taken at load time,
        /// so DataChanged_Key can compare against it and AenderungsGrund can build the key delta.
        /// </summary>
        private Key? cloneKey;
        private Key? oldKey;
        /// <summary>
        /// This flag is set when a grid row is added or removed. DataChanged_Key ORs it with the
        /// key comparison. LoadData_Key resets it.
        /// </summary>
        private bool additionalArticleChanged;
        /// <summary>
        /// This flag is true only while DisplayData runs, and DisplayData's finally block resets
        /// it. OnDrpModeChanged and OnDrpCanMemberChanged check it to ignore the selection changes
        /// caused by refilling the lists.
        /// </summary>
        private bool _anzeigen;

        #region Deklarationen

        [ObservableProperty]
        private string _edtName = string.Empty;
        /// <summary>
        /// The value is read from the shared basic settings on every access, not captured at
        /// construction.
        /// </summary>
        public int EdtNameMaxLength => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;
        [ObservableProperty]
        private string _edtInfo = string.Empty;
        [ObservableProperty]
        private SelectorItem? _drpMode;
        [ObservableProperty]
        private CircuitBoard? _drpCanMember;
        [ObservableProperty]
        private SelectorItem? _drpCircuitBoardNo;
        [ObservableProperty]
        private ContainerScalePool? _drpContainerScalePool;
        [ObservableProperty]
        private ScaleDoor? _drpScaleDoor;
        [ObservableProperty]
        private bool _chkbxActive;
        [ObservableProperty]
        private string _nmRelevanceThresholdDigits = string.Empty;
        [ObservableProperty]
        private string _nmRelevanceTimeoutSeconds = string.Empty;
        [ObservableProperty]
        private string _nmValidityThresholdDigits = string.Empty;
        [ObservableProperty]
        private string _nmDriftThresholdDigits = string.Empty;
        [ObservableProperty]
        private string _nmDriftLimitMl = string.Empty;
        [ObservableProperty]
        private string _nmCapacity = string.Empty;
        [ObservableProperty]
        private string _edtUnit = string.Empty;
        [ObservableProperty]
        private SelectorItem? _drpFormat;
        [ObservableProperty]
        private string _nmScalingFactor = string.Empty;

        [ObservableProperty]
        private string _nmDigitsPerContentUnit = string.Empty;

        [ObservableProperty]
        private string _edtAdjustedTara = string.Empty;

        [ObservableProperty]
        private string _lblDigitsPerContentUnit = string.Empty;

        [ObservableProperty]
        private string _lblRelevanceThresholdDigitsInfo = string.Empty;

        [ObservableProperty]
        private string _cmdSelectDrinkArticleText = string.Empty;

        [ObservableProperty]
        private string _edtPrice = string.Empty;

        [ObservableProperty]
        private string _edtDescription = string.Empty;

        [ObservableProperty]
        private SelectorItem? _drpRestrictions;

        [ObservableProperty]
        private bool _chkTimeLimitationActive;

        [ObservableProperty]
        private string _edtTimeEnabled = string.Empty;

        [ObservableProperty]
        private string _edtTimeDisabled = string.Empty;

        [ObservableProperty]
        private bool _chkBreakfastAllowed;

        [ObservableProperty]
        private bool _chkStaffAllowed;

        [ObservableProperty]
        private bool _artikelGesetzt;

        [ObservableProperty]
        private bool _tlpGlobalVisible;

        [ObservableProperty]
        private bool _openCargoVisible;

        [ObservableProperty]
        private bool _keyVisible;

        [ObservableProperty]
        private bool _infoVisible;

        [ObservableProperty]
        private bool _cloudVisible;

        /// <summary>
        /// This is the selected tab index. SetModeVisible sets it back to 0 whenever the mode has
        /// no key.
        /// </summary>
        [ObservableProperty]
        private int _reiter;

        private readonly bool popupNeu;
        private readonly Scale? popupScale;

        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        public string TabScales => Ausgabetexte.Scales;
        public string TabGeneralCargo => Ausgabetexte.FormConnectorEnum_GENERAL_CARGO;
        /// <summary>
        /// These hints are rebuilt from the RangeValue fields on every read. For example, with Min
        /// 1 and Max 60 the text becomes the seconds label followed by " (1 - 60)". The relevance
        /// threshold hint is kept apart in a property because DisplayData appends a calculated
        /// value to it.
        /// </summary>
        public string LblRelevanceTimeoutSecondsInfo => "" + Ausgabetexte.Seconds + " (" + RelevanceTimeoutSeconds.Min + " - " + RelevanceTimeoutSeconds.Max + ")";
        public string LblValidityThresholdDigitsInfo => "" + Ausgabetexte.Digits + " (" + ValidityThresholdDigits.Min + " - " + ValidityThresholdDigits.Max + ")";
        public string LblDriftThresholdDigitsInfo => "" + Ausgabetexte.Digits + " (" + DriftThresholdDigits.Min + " - " + DriftThresholdDigits.Max + ")";
        public string LblDriftLimitMlInfo => "" + Ausgabetexte.ml + " (" + DriftLimitMl.Min + " - " + DriftLimitMl.Max + ")";
        public string LblCapacityInfo => "" + Ausgabetexte.Piece + " (" + Capacity.Min + " - " + Capacity.Max + ")";
        public string LblParams => Ausgabetexte.DeviceParams;
        public string LblCloud => Ausgabetexte.CloudDisplay;
        public string LblCapacity => Ausgabetexte.ScaleCapacity;
        public string LblActive => Ausgabetexte.Active;
        public string LblName => Ausgabetexte.Name;
        public string LblInfo => Ausgabetexte.Description;
        public string LblUnit => Ausgabetexte.Unit;
        public string LblFormat => Ausgabetexte.Format;
        public string LblScalingFactor => Ausgabetexte.ScalingFactor;
        public string LblMode => Ausgabetexte.OperatingMode;
        public string LblCanMember => Ausgabetexte.CanMember;
        public string LblRelevanceThresholdDigits => Ausgabetexte.RelevanceThresholdDigits;
        public string LblRelevanceTimeoutSeconds => Ausgabetexte.RelevanceTimeoutSeconds;
        public string LblValidityThresholdDigits => Ausgabetexte.ValidityThresholdDigits;
        public string LblDriftThresholdDigits => Ausgabetexte.DriftThresholdDigits;
        public string LblDriftLimitMl => Ausgabetexte.DriftLimitMl;
        public string LblAdjustedTara => Ausgabetexte.AdjustedTara;
        public string LblAdjust => Ausgabetexte.Adjustment;
        public string LblContainerScalePool => Ausgabetexte.ContainerScalePool;
        public string LblScaleDoor => Ausgabetexte.ScaleDoor;
        public string LblAdditionalArticle => Ausgabetexte.AdditionalValidArticles;
        public string LblSelectDrinkArticle => Ausgabetexte.Article;
        public string LblPrice => Ausgabetexte.Price;
        public string LblDescription => Ausgabetexte.AdditionalText;
        public string LblRestrictions => Ausgabetexte.Restrictions;
        public string LblTimeLimitationActive => Ausgabetexte.Timelimit;
        public string LblTimeEnabled => Ausgabetexte.FreeFrom + "(HH:MM)";
        public string LblTimeDisabled => Ausgabetexte.LockedAfter + "(HH:MM)";
        public string LblBreakfastAllowed => Ausgabetexte.BreakfastAllowed;
        public string LblStaffAllowed => Ausgabetexte.StaffAllowed;
        public string HdrDrinkArticle => Ausgabetexte.DrinkArticle;
        public string HdrPlu => Ausgabetexte.Plu;
        public string HdrDelete => Ausgabetexte.Delete;
        public string CmdAddAdditionalArticleText => Ausgabetexte.Add;

        /// <summary>
        /// Each RangeValue is built from the system parameter range looked up under the field's own
        /// name through nameof, so renaming a field changes the key looked up. LoadData sets Value
        /// from the clone. DisplayData turns each one into text by string concatenation, which uses
        /// ToString. UpdateData parses the text back through SetValue.
        /// </summary>
        private readonly RangeValue RelevanceThresholdDigits = new(SysParams.GetRange<Model.Range>(nameof(RelevanceThresholdDigits)));
        private readonly RangeValue RelevanceTimeoutSeconds = new(SysParams.GetRange<Model.Range>(nameof(RelevanceTimeoutSeconds)));
        private readonly RangeValue ValidityThresholdDigits = new(SysParams.GetRange<Model.Range>(nameof(ValidityThresholdDigits)));
        private readonly RangeValue DriftThresholdDigits = new(SysParams.GetRange<Model.Range>(nameof(DriftThresholdDigits)));
        private readonly RangeValue DriftLimitMl = new(SysParams.GetRange<Model.Range>(nameof(DriftLimitMl)));
        private readonly RangeValue DigitsPerContentUnit = new(SysParams.GetRange<Model.Range>(nameof(DigitsPerContentUnit)));
        private readonly RangeValue Capacity = new(SysParams.GetRange<Model.Range>(nameof(Capacity)));
        /// <summary>
        /// These are the item sources for the drop-downs and the grid. The Fill methods clear and
        /// refill them in place rather than replacing them, so bindings keep the same instances.
        /// </summary>
        public ObservableCollection<SelectorItem> ModeItems { get; } = [];
        public ObservableCollection<CircuitBoard> CanMembers { get; } = [];
        public ObservableCollection<SelectorItem> NumberItems { get; } = [];
        public ObservableCollection<ContainerScalePool> ContainerScalePools { get; } = [];
        public ObservableCollection<ScaleDoor> ScaleDoors { get; } = [];
        public ObservableCollection<SelectorItem> FormatItems { get; } = [];
        public ObservableCollection<SelectorItem> RestrictionItems { get; } = [];
        public ObservableCollection<GridAdditionalValidArticle> AdditionalArticles { get; } = [];

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor fetches the controllers, fills the fixed format list and registers one
        /// tracker per field. Each tracker pairs a label name and a control name with a predicate.
        /// The predicates dereference cloneScale and trackerStart with !, so they rely on LoadData
        /// having set both.
        /// </summary>
        public UcScalesViewModel()
        {
            circuitBoardCtl = GetDataLoader().GetCircuitBoardCtl();
            scaleCtl = GetDataLoader().GetScaleCtl();
            scaleDoorCtl = GetDataLoader().GetScaleDoorCtl();
            containerScalePoolCtl = GetDataLoader().GetContainerScalePoolCtl();
            drinkArticleCtl = GetDataLoader().GetDrinkArticleCtl();
            additionalValidArticleCtl = GetDataLoader().GetAdditionalValidArticleCtl();
            FillDrpFormat();
            FeldVerfolgen("lblName", "edtName", () => { return cloneScale!.Name != trackerStart!.Name; });
            FeldVerfolgen("lblInfo", "edtInfo", () => { return cloneScale!.Info != trackerStart!.Info; });
            FeldVerfolgen("lblUnit", "edtUnit", () => { return cloneScale!.Unit != trackerStart!.Unit; });
            FeldVerfolgen("lblFormat", "drpFormat", () => { return cloneScale!.Format != trackerStart!.Format; });
            FeldVerfolgen("lblScalingFactor", "nmScalingFactor", () => { return cloneScale!.ScalingFactor != trackerStart!.ScalingFactor; });
            FeldVerfolgen("lblMode", "drpMode", () => { return cloneScale!.Mode != trackerStart!.Mode; });
            // Door, CAN member and container pool are compared through Util.ToTechStringOrEmpty on
            // both sides rather than with != on the objects themselves.
            FeldVerfolgen("lblScaleDoor", "drpScaleDoor", () => { return Util.ToTechStringOrEmpty(cloneScale!.ScaleDoor) != Util.ToTechStringOrEmpty(trackerStart!.ScaleDoor); });
            // The board's tech string is concatenated with the scale number, so a change of either
            // the board or the number changes the combined string and flags the field.
            FeldVerfolgen("lblCanMember", "drpCanMember", () => { return Util.ToTechStringOrEmpty(cloneScale!.CanNode) + cloneScale?.Number != Util.ToTechStringOrEmpty(trackerStart!.CanNode) + trackerStart?.Number; });
            FeldVerfolgen("lblContainerScalePool", "drpContainerScalePool", () => { return Util.ToTechStringOrEmpty(cloneScale!.ContainerScalePool) != Util.ToTechStringOrEmpty(trackerStart!.ContainerScalePool); });
            FeldVerfolgen("lblActive", "chkbxActive", () => { return cloneScale!.Active != trackerStart!.Active; });
            FeldVerfolgen("lblRelevanceThresholdDigits", "nmRelevanceThresholdDigits", () => { return cloneScale!.RelevanceThresholdDigits != trackerStart!.RelevanceThresholdDigits; });
            FeldVerfolgen("lblRelevanceTimeoutSeconds", "nmRelevanceTimeoutSeconds", () => { return cloneScale!.RelevanceTimeoutSeconds != trackerStart!.RelevanceTimeoutSeconds; });
            FeldVerfolgen("lblDriftLimitMl", "nmDriftLimitMl", () => { return cloneScale!.DriftLimitMl != trackerStart!.DriftLimitMl; });
            FeldVerfolgen("lblDriftThresholdDigits", "nmDriftThresholdDigits", () => { return cloneScale!.DriftThresholdDigits != trackerStart!.DriftThresholdDigits; });
            FeldVerfolgen("lblCapacity", "nmCapacity", () => { return cloneScale!.Capacity != trackerStart!.Capacity; });
            FeldVerfolgen("lblValidityThresholdDigits", "nmValidityThresholdDigits", () => { return cloneScale!.ValidityThresholdDigits != trackerStart!.ValidityThresholdDigits; });
        }

        /// <summary>
        /// This popup constructor edits an existing scale. It runs the default constructor first,
        /// leaves new-entry mode and builds the menu node from the scale's DBKey with a
        /// ScaleValidator.
        /// </summary>
        public UcScalesViewModel(Scale scale) : this()
        {
            popupScale = scale;
            NeuAnlageModus = false;
            PopupKnoten = new MenueKnoten(FormConnectorEnum.SCALES, scale.DBKey, new ScaleValidator());
        }

        /// <summary>
        /// This popup constructor creates a new scale. The node gets no DBKey, and NeuAnlageModus
        /// is true, so LoadData takes a fresh scale from InitDataManager.
        /// </summary>
        public UcScalesViewModel(bool neu) : this()
        {
            popupNeu = neu;
            NeuAnlageModus = true;
            PopupKnoten = new MenueKnoten(FormConnectorEnum.SCALES, null, new ScaleValidator());
        }

        #endregion

        /// <summary>
        /// This generated hook adjusts the visible sections for every non-null mode. When the user
        /// switches to a mode that uses a key, it loads and shows the key, but only outside
        /// DisplayData and only when no key is loaded yet. The cloneKey == null check keeps an
        /// already edited key from being reloaded when the mode is switched back and forth.
        /// </summary>
        partial void OnDrpModeChanged(SelectorItem? value)
        {
            if (value != null)
            {
                SetModeVisible((ScaleModeEnum)value.Id);
                if (!_anzeigen && cloneScale != null && MuxScale.UsesKey((ScaleModeEnum)value.Id) && cloneKey == null)
                {
                    LoadData_Key(cloneScale);
                    DisplayData_Key();
                }
            }
        }

        /// <summary>
        /// While DisplayData refills the lists, this hook does nothing. Otherwise the chosen
        /// board's node is written into the clone at once and the number list is rebuilt for that
        /// board, because the offered numbers come from the board.
        /// </summary>
        partial void OnDrpCanMemberChanged(CircuitBoard? value)
        {
            if (value == null || cloneScale == null || _anzeigen) return;
            cloneScale.SetCanNode(value.CanNode);
            FillNo(value);
        }

        /// <summary>
        /// DisplayData runs last because it returns early while cloneScale is null, and cloneScale
        /// is set by LoadData.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            SetNewEditMode(true);
            SetEditable(LoadData());
            DisplayData();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Besides the base behaviour, this passes whether a clone is loaded, together with the new
        /// state, to SetButtonFooter.
        /// </summary>
        public override void SetNewEditMode(bool state)
        {
            base.SetNewEditMode(state);
            SetButtonFooter(cloneScale != null, state);
        }

        /// <summary>
        /// Input is synced into the clone and validated, then the record is inserted or updated. An
        /// insert failure returns false at once. The result is true when an existing record was
        /// updated, or when a new record was inserted outside popup mode. In popup mode the window
        /// is closed with a fresh read of the record, and the method returns before the key save
        /// and the tile handling.
        /// </summary>
        public override bool SaveData()
        {
            if (cloneScale == null) return false;

            bool bearbeitet = false;
            UpdateData();
            if (DataValid())
            {
                if (NeuAnlageModus) // Neuanlage
                {
                    if (!scaleCtl.Insert(cloneScale!))
                    {
                        return false;
                    }
                }
                else // Bearbeitet
                {
                    // When Update returns false, the steps below for popup, key and reload still
                    // run; only the result stays false.
                    if (scaleCtl.Update(cloneScale!, cloneScale!.DBKey))
                    {
                        bearbeitet = true;
                    }
                }

                if (PopupMode)
                {
                    PopupBeenden(scaleCtl.GetReservoir().GetSmartProduct(cloneScale!.DBKey, true));
                    return bearbeitet;
                }
                if (MuxScale.UsesKey(cloneScale.Mode))
                {
                    SaveData_Key();
                }
                var neu = scaleCtl.GetReservoir().GetSmartProduct(cloneScale.DBKey, true);
                // The saved record becomes the preset, which FillCanNodes reads for the next new
                // scale to preselect a board.
                FormConnector!.SetSmartProductPreset(neu);
                if (NeuAnlageModus) // Neuanlage
                {
                    // The clone is cleared before leaving new-entry mode, so SetNewEditMode passes
                    // false as the loaded flag to the footer. The new tile is then added for the
                    // saved record.
                    cloneScale = null;
                    SetNewEditMode(false);
                    Menue?.NeueKachel(neu);
                    return true;
                }
                // Anzeigemodus
                FormConnector.Update(neu);
                ResetData();
            }
            return bearbeitet;
        }

        /// <summary>
        /// This discards edits by leaving new-entry mode and reloading from the store. SaveData
        /// also calls it after an existing record is stored.
        /// </summary>
        public override void ResetData()
        {
            SetNewEditMode(false);
            SetEditable(LoadData());
            DisplayData();
        }

        protected override void UpdateData()
        {
            if (cloneScale == null) return;
            cloneScale.Name = Text(EdtName, cloneScale.Name);
            cloneScale.Info = Text(EdtInfo, cloneScale.Info);
            cloneScale.Unit = Text(EdtUnit, cloneScale.Unit);
            cloneScale.Format = DrpFormat?.Id ?? cloneScale.Format;
            cloneScale.ScalingFactor = FormUtils.ToDouble(NmScalingFactor, cloneScale.ScalingFactor);
            cloneScale.SetCanNode(DrpCanMember != null ? DrpCanMember.CanNode : new CanNode(cloneScale.ModuleNr));
            cloneScale.Number = FormUtils.GetDrpValue(DrpCircuitBoardNo, int.MinValue);
            cloneScale.Mode = (ScaleModeEnum)FormUtils.GetDrpValue(DrpMode, int.MinValue);
            cloneScale.SetScaleDoor(DrpScaleDoor);
            cloneScale.SetContainerScalePool(DrpContainerScalePool);
            cloneScale.RelevanceTimeoutSeconds = RelevanceTimeoutSeconds.SetValue(NmRelevanceTimeoutSeconds);
            cloneScale.RelevanceThresholdDigits = RelevanceThresholdDigits.SetValue(NmRelevanceThresholdDigits);
            cloneScale.ValidityThresholdDigits = ValidityThresholdDigits.SetValue(NmValidityThresholdDigits);
            cloneScale.DriftThresholdDigits = DriftThresholdDigits.SetValue(NmDriftThresholdDigits);
            cloneScale.DriftLimitMl = DriftLimitMl.SetValue(NmDriftLimitMl);
            cloneScale.DigitsPerContentUnit = DigitsPerContentUnit.SetValue(NmDigitsPerContentUnit);
            cloneScale.Capacity = Capacity.SetValue(NmCapacity);
            // Active is stored as 1 or 0. DisplayData treats any nonzero value as checked.
            cloneScale.Active = (ChkbxActive == true) ? 1 : 0;
            if (MuxScale.UsesKey(cloneScale.Mode))
            {
                UpdateData_Key();
            }
        }

        /// <summary>
        /// This returns false when there is nothing to compare: no connector, no clone, or an
        /// existing-record form whose connector has no key. Otherwise it syncs input into the clone
        /// and compares the clone with a fresh read of the stored record. In new-entry mode
        /// GetOldScale returns null, so the comparison is against null. For key modes the key
        /// comparison is ORed in.
        /// </summary>
        public override bool DataChanged()
        {
            if (FormConnector == null || (FormConnector.DBKey == null && !NeuAnlageModus) || cloneScale == null) return false;
            UpdateData();
            bool ergebnis = !cloneScale.Equals(GetOldScale());
            if (MuxScale.UsesKey(cloneScale.Mode))
            {
                ergebnis |= DataChanged_Key();
            }
            return ergebnis;
        }

        /// <summary>
        /// This reads the stored record under the connector's key, with false as the second
        /// argument, whereas SaveData uses true. In new-entry mode it returns null without reading.
        /// </summary>
        private Scale? GetOldScale()
        {
            var ergebnis = NeuAnlageModus ? null : scaleCtl.GetReservoir().GetSmartProduct(FormConnector!.DBKey, false);
            return ergebnis;
        }

        /// <summary>
        /// This builds the working copy: a fresh scale for the current module in new-entry mode,
        /// otherwise a clone of the stored record. If the connector has no key, the form hides its
        /// content and the delete button, clears the clone and returns null. The range fields are
        /// loaded before DisplayData formats them, and trackerStart is taken afterwards, so
        /// tracking starts from the loaded state. The key is loaded in new-entry mode whatever the
        /// mode, so a mode chosen later finds a key already present.
        /// </summary>
        protected override SmartProduct? LoadData()
        {
            if (NeuAnlageModus)
            {
                cloneScale = InitDataManager.Instance.InitScale(GetActModuleNr());
            }
            else
            {
                if (FormConnector!.DBKeyIsEmpty())
                {
                    TlpGlobalVisible = false;
                    LoeschenSichtbar = false;
                    cloneScale = null;
                    return null;
                }

                cloneScale = Scale.Clone(GetOldScale());
            }
            if (cloneScale == null) return null;
            RelevanceThresholdDigits.Value = cloneScale.RelevanceThresholdDigits;
            RelevanceTimeoutSeconds.Value = cloneScale.RelevanceTimeoutSeconds;
            ValidityThresholdDigits.Value = cloneScale.ValidityThresholdDigits;
            DriftThresholdDigits.Value = cloneScale.DriftThresholdDigits;
            DriftLimitMl.Value = cloneScale.DriftLimitMl;
            DigitsPerContentUnit.Value = cloneScale.DigitsPerContentUnit;
            Capacity.Value = cloneScale.Capacity;
            SetHeaderInfos(cloneScale);
            HighlightInvalidControls(TaltanorMessageContainer!);
            trackerStart = Scale.Clone(cloneScale);
            if (NeuAnlageModus || MuxScale.UsesKey(cloneScale.Mode))
            {
                LoadData_Key(cloneScale);
            }
            return cloneScale;
        }




        /// <summary>
        /// This pushes the clone into the controls under the _anzeigen flag, which the finally
        /// block clears even if filling throws. FillNo reads DrpCanMember right after FillCanNodes
        /// has set it, so the board list must be filled first. Validation messages are shown only
        /// for existing records outside popups. The relevance threshold hint is rebuilt here
        /// because it appends a value calculated from the clone.
        /// </summary>
        protected override void DisplayData()
        {
            if (cloneScale == null) return;
            _anzeigen = true;
            try
            {
                FillCanNodes();
                FillNo(DrpCanMember);
                FillBetriebsart();
                FillScaleDoors();
                FillContainerScalePool();
                EdtName = cloneScale.Name;
                EdtInfo = cloneScale.Info;
                EdtUnit = cloneScale.Unit;
                DrpFormat = FormatItems.FirstOrDefault(x => x.Id == cloneScale.Format);
                NmScalingFactor = FormUtils.ToString(cloneScale.ScalingFactor);
                ChkbxActive = (cloneScale.Active != 0);
                NmRelevanceTimeoutSeconds = "" + RelevanceTimeoutSeconds;
                NmRelevanceThresholdDigits = "" + RelevanceThresholdDigits;
                NmValidityThresholdDigits = "" + ValidityThresholdDigits;
                NmDriftThresholdDigits = "" + DriftThresholdDigits;
                NmDriftLimitMl = "" + DriftLimitMl;
                NmDigitsPerContentUnit = "" + DigitsPerContentUnit;
                NmCapacity = "" + Capacity;
                EdtAdjustedTara = cloneScale.GetAdjustedTara();
                SetModeVisible(cloneScale.Mode);
                SetVisible();
                if (!NeuAnlageModus && !PopupMode)
                {
                    var smc = new TaltanorMessageContainer(nameof(Scale));
                    FormConnector!.Validate(cloneScale, smc);
                    SetHeaderInfo(smc, cloneScale);
                    HighlightInvalidControls(smc);
                }
                LblRelevanceThresholdDigitsInfo = "" + Ausgabetexte.Digits + " (" + RelevanceThresholdDigits.Min + " - " + RelevanceThresholdDigits.Max + ")" + GetCalcRelevanzschwelle();
                DisplayData_Key();
            }
            finally
            {
                _anzeigen = false;
            }
        }

        /// <summary>
        /// This appends the controller's calculated value to the hint. Any result not greater than
        /// -1, NaN included because the test is written as !(calc &gt; -1), yields an empty suffix.
        /// For example, 12.5 gives a space, the label text, a space and 12.5, while -1 gives "".
        /// </summary>
        private string? GetCalcRelevanzschwelle()
        {
            float calc = scaleCtl.GetRelevanzschwelle(cloneScale!);
            if (!(calc > -1)) return "";
            return " " + V2Texte.MK_RechnerischeRelevanzschwelle + " " + calc;
        }

        /// <summary>
        /// This shows the form and sets the footer for the current mode. The info and cloud
        /// sections depend on the data loader's major version: info from 65, cloud from 66. So at
        /// version 65 only the info section is visible.
        /// </summary>
        private void SetVisible()
        {
            TlpGlobalVisible = true;
            SetButtonFooter(true, NeuAnlageModus);
            InfoVisible = GetDataLoader().GetMajorVersion() >= 65;
            CloudVisible = GetDataLoader().GetMajorVersion() >= 66;
        }

        /// <summary>
        /// MuxScale decides from the mode both whether the pool section is visible and which
        /// wording the per-content label uses, so the two always change together.
        /// </summary>
        private void SetModeVisible(ScaleModeEnum mode)
        {
            OpenCargoVisible = MuxScale.UsesContainerScalePool(mode);
            KeyVisible = MuxScale.UsesKey(mode);
            if (!KeyVisible)
            {
                Reiter = 0;
            }
            LblDigitsPerContentUnit = MuxScale.UsesContainerScalePool(mode) ? Ausgabetexte.DigitsPerContentL : Ausgabetexte.DigitsPerContentUnit;
        }

        /// <summary>
        /// The selection is cleared before the list is rebuilt from the module's pools. The clone's
        /// pool is then reselected through Equals, and a pool missing from the list leaves the
        /// selection null.
        /// </summary>
        private void FillContainerScalePool()
        {
            DrpContainerScalePool = null;
            ContainerScalePools.Clear();
            foreach (var x in containerScalePoolCtl.GetReservoir().GetSmartProducts(cloneScale!.ModuleNr))
            {
                ContainerScalePools.Add(x);
            }

            DrpContainerScalePool = (cloneScale!.ContainerScalePool == null) ? null : ContainerScalePools.FirstOrDefault(x => x.Equals(cloneScale.ContainerScalePool));
        }

        /// <summary>
        /// This follows the same clear, reload and reselect-by-Equals steps as
        /// FillContainerScalePool, using the module's doors.
        /// </summary>
        private void FillScaleDoors()
        {
            DrpScaleDoor = null;
            ScaleDoors.Clear();
            foreach (var x in scaleDoorCtl.GetReservoir().GetSmartProducts(cloneScale!.ModuleNr))
            {
                ScaleDoors.Add(x);
            }

            DrpScaleDoor = (cloneScale!.ScaleDoor == null) ? null : ScaleDoors.FirstOrDefault(x => x.Equals(cloneScale.ScaleDoor));
        }

        /// <summary>
        /// This is a fixed list whose Ids 0 to 3 are the Format values that DisplayData matches and
        /// UpdateData writes back. Each label after the first starts with a sample pattern that has
        /// that many decimal places.
        /// </summary>
        private void FillDrpFormat()
        {
            FormatItems.Clear();
            FormatItems.Add(new SelectorItem(V2Texte.MK_KeineNachkommastelle, 0));
            FormatItems.Add(new SelectorItem("999.9, " + V2Texte.MK_EineNachkommastelle, 1));
            FormatItems.Add(new SelectorItem("99.99, " + V2Texte.MK_ZweiNachkommastellen, 2));
            FormatItems.Add(new SelectorItem("99.999, " + V2Texte.MK_DreiNachkommastellen, 3));
        }

        /// <summary>
        /// In new-entry mode every mode is offered. For an existing scale the list holds only its
        /// current mode, so this drop-down cannot change the mode of a saved scale.
        /// </summary>
        private void FillBetriebsart()
        {
            DrpMode = null;
            ModeItems.Clear();
            foreach (var si in new Selector(typeof(ScaleModeEnum)).GetSelectors())
            {
                if (NeuAnlageModus || si.Id == (int)cloneScale!.Mode)
                {
                    ModeItems.Add(si);
                }
            }
            DrpMode = ModeItems.FirstOrDefault(x => x.Id == (int)cloneScale!.Mode);
        }

        /// <summary>
        /// This lists the module's scale boards and picks the one to select. For a new scale
        /// without a node, the preset decides: the preset scale's own board, or else the first
        /// scale board of the preset's module, or else none. Otherwise the board for the clone's
        /// node is used. Outside DisplayData, for example after CmdNewCanNodeAsync, setting
        /// DrpCanMember fires OnDrpCanMemberChanged, which writes the node into the clone and
        /// refills the numbers.
        /// </summary>
        private void FillCanNodes()
        {
            DrpCanMember = null;
            CanMembers.Clear();
            foreach (var x in circuitBoardCtl.GetScaleCircuitBoards(cloneScale!.ModuleNr))
            {
                CanMembers.Add(x);
            }

            CircuitBoard? ziel;
            if (NeuAnlageModus && cloneScale!.CanNode == null)
            {
                var pre = FormConnector!.GetSmartProductPreset();
                if (pre is Scale preScale)
                {
                    ziel = circuitBoardCtl.GetCircuitBoard(preScale.CanNode);
                }
                else if (pre != null)
                {
                    ziel = circuitBoardCtl.GetFirstScaleCircuitBoard(pre.ModuleNr);
                }
                else
                {
                    ziel = null;
                }
            }
            else
            {
                ziel = circuitBoardCtl.GetCircuitBoard(cloneScale!.CanNode);
            }

            DrpCanMember = (ziel == null) ? null : CanMembers.FirstOrDefault(x => x.Equals(ziel));
        }

        /// <summary>
        /// This lists the numbers the board reports as available for this scale. It keeps the
        /// clone's number if that number is offered, otherwise it takes the first entry. Without a
        /// board the list stays empty and the selection null, so UpdateData then writes
        /// int.MinValue as the number.
        /// </summary>
        private void FillNo(CircuitBoard? circuitBoard)
        {
            DrpCircuitBoardNo = null;
            NumberItems.Clear();
            if (circuitBoard == null) return;
            foreach (var si in new Selector(circuitBoard.GetScaleNumbersAvailable(cloneScale)).GetSelectors())
            {
                NumberItems.Add(si);
            }
            DrpCircuitBoardNo = NumberItems.FirstOrDefault(x => x.Id == cloneScale!.Number) ?? NumberItems.FirstOrDefault();
        }

        /// <summary>
        /// A missing clone counts as valid. For key modes the key check runs only when the scale
        /// check passed, because &amp;&amp; short-circuits.
        /// </summary>
        protected override bool DataValid()
        {
            if (cloneScale == null) return true;
            bool ergebnis = DataValid(cloneScale, false);
            if (MuxScale.UsesKey(cloneScale.Mode))
            {
                ergebnis = ergebnis && DataValid_Key();
            }
            return ergebnis;
        }

        /// <summary>
        /// After confirmation and a successful delete, the clone is cleared and the tile removed.
        /// If there is no menu, or the tile was not removed, the form is hidden and the footer is
        /// reset instead. The saved message is reported only after a successful delete.
        /// </summary>
        protected override async Task DeleteDataAsync()
        {
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneScale == null) return;
            if (await FormUtils.AskDeleteAsync(Ausgabetexte.Device, scaleCtl, cloneScale))
            {
                if (scaleCtl.Delete(cloneScale))
                {
                    cloneScale = null;
                    if (Menue == null || !Menue.EntferneKachel(FormConnector))
                    {
                        TlpGlobalVisible = false;
                        SetButtonFooter(false, false);
                    }
                    DatenGespeichertMelden();
                }
            }
        }

        /// <summary>
        /// CmdNewDoorAsync passes null, while BtnEdtScaleDoorAsync passes the clone's current door.
        /// </summary>
        public Task CmdNewDoorAsync() => TuerAsync(null);

        public Task BtnEdtScaleDoorAsync() => TuerAsync(cloneScale?.ScaleDoor);

        /// <summary>
        /// Input is synced into the clone first, so the door popup receives the current values. On
        /// confirm, a returned door is set on the clone before FillScaleDoors reloads the list and
        /// reselects that door. On cancel nothing changes.
        /// </summary>
        private async Task TuerAsync(ScaleDoor? tuer)
        {
            if (cloneScale == null) return;
            UpdateData();
            var uc = new UcScaleDoorViewModel(cloneScale, tuer);
            if (await TaltanorPopupFenster.ZeigeAsync(uc, Ausgabetexte.ScaleDoor))
            {
                if (uc.PopupErgebnis is ScaleDoor neu)
                {
                    cloneScale.SetScaleDoor(neu);
                }
                FillScaleDoors();
            }
        }



        /// <summary>
        /// The key is saved only when the key validation passes. The key, the loaded original and
        /// the grid rows go to the controller in one call.
        /// </summary>
        private bool SaveData_Key()
        {
            UpdateData_Key();
            return DataValid_Key() && scaleCtl.SaveGeneralCargoKey(cloneKey!, oldKey, AdditionalArticles);
        }

        /// <summary>
        /// This pushes the clone into the connector, runs the general-cargo validator and hands its
        /// result to SetHeaderInfo. It then reads the clone's message container: the data is valid
        /// when the container is null or has no error.
        /// </summary>
        private bool DataValid_Key()
        {
            if (cloneScale == null) return true;
            FormConnector!.Update(cloneScale);
            SetHeaderInfo(new ScaleValidatorGeneralCargo().Validate(cloneScale), cloneScale);
            return cloneScale.TaltanorMessageContainer == null || !cloneScale.TaltanorMessageContainer.HasError();
        }

        /// <summary>
        /// This syncs the key fields and compares them with oldKey. Grid changes come only from
        /// additionalArticleChanged.
        /// </summary>
        private bool DataChanged_Key()
        {
            if (cloneKey == null || cloneScale == null) return false;
            UpdateData_Key();
            return !cloneKey.Equals(oldKey) || additionalArticleChanged;
        }

        /// <summary>
        /// This links the key to the current clone and copies the key controls. Price goes through
        /// CurrencyStringToCent, with the key's current price as second argument. A null or empty
        /// description is stored as "". The restriction keeps its current value when nothing is
        /// selected.
        /// </summary>
        private void UpdateData_Key()
        {
            if (cloneKey == null) return;
            cloneKey.SetScale(cloneScale!);
            cloneKey.Price_Obsolte = Util.CurrencyStringToCent(EdtPrice, cloneKey.GetPrice());
            cloneKey.Description = string.IsNullOrEmpty(EdtDescription) ? "" : EdtDescription;
            cloneKey.TimeEnabled = Text(EdtTimeEnabled, cloneKey.TimeEnabled);
            cloneKey.TimeDisabled = Text(EdtTimeDisabled, cloneKey.TimeDisabled);
            cloneKey.BreakfastAllowed = ChkBreakfastAllowed;
            cloneKey.StaffAllowed = ChkStaffAllowed;
            cloneKey.TimeLimitationActive = ChkTimeLimitationActive;
            cloneKey.Restrictions = (TastenfreigabeEnum)FormUtils.GetDrpValue(DrpRestrictions, (int)cloneKey.Restrictions);
        }

        /// <summary>
        /// This gets the scale's key from the controller, creating one if needed. It snapshots the
        /// key as oldKey for later comparison and fills the grid with AdditionalValidArticle.Clone
        /// of each stored entry.
        /// </summary>
        private void LoadData_Key(Scale scale)
        {
            additionalArticleChanged = false;
            cloneKey = scaleCtl.GetOrCreateGeneralCargoKey(scale);
            oldKey = Key.Clone(cloneKey);
            AdditionalArticles.Clear();
            foreach (var item in additionalValidArticleCtl.GetAdditionalValidArticles(cloneKey))
            {
                AdditionalArticles.Add(new GridAdditionalValidArticle(AdditionalValidArticle.Clone(item)));
            }
        }

        /// <summary>
        /// This shows the key's fields and article, then rebuilds the restriction list every time
        /// before selecting the key's restriction by Id.
        /// </summary>
        private void DisplayData_Key()
        {
            if (cloneScale == null || cloneKey == null) return;
            EdtPrice = Util.CentToCurrencyString(cloneKey.GetPrice(), true);
            EdtDescription = cloneKey.Description;
            EdtTimeEnabled = cloneKey.TimeEnabled;
            EdtTimeDisabled = cloneKey.TimeDisabled;
            ChkBreakfastAllowed = cloneKey.BreakfastAllowed;
            ChkStaffAllowed = cloneKey.StaffAllowed;
            ChkTimeLimitationActive = cloneKey.TimeLimitationActive;
            ShowSelectedArticle();
            RestrictionItems.Clear();
            foreach (var si in new Selector(typeof(TastenfreigabeEnum)).GetSelectors())
            {
                RestrictionItems.Add(si);
            }
            DrpRestrictions = RestrictionItems.FirstOrDefault(x => x.Id == (int)cloneKey.Restrictions);
        }

        /// <summary>
        /// The button text shows the article's display member or the not-set text, and
        /// ArtikelGesetzt follows the same null check.
        /// </summary>
        private void ShowSelectedArticle()
        {
            CmdSelectDrinkArticleText = (cloneKey!.DrinkArticle == null) ? Ausgabetexte.NotSet : cloneKey.DrinkArticle.DisplayMember;
            ArtikelGesetzt = (cloneKey.DrinkArticle != null);
        }

        /// <summary>
        /// This offers every drink article. When the selection returns null, the key keeps its
        /// article.
        /// </summary>
        public async Task CmdSelectDrinkArticleAsync()
        {
            if (cloneKey == null) return;
            var neu = await FrmSelectArticle.AuswaehlenAsync(Ausgabetexte.DrinkArticle, drinkArticleCtl.GetReservoir().GetSmartProducts(), null, SelectArtikelFormParmFactory.Default());
            if (neu != null)
            {
                cloneKey.SetDrinkArticle(neu);
                ShowSelectedArticle();
            }
        }

        /// <summary>
        /// Without an article, this behaves like selecting one. With an article, it opens the
        /// article editor; on confirm it updates the key's article in place from a fresh read and
        /// refreshes the button text.
        /// </summary>
        public async Task BtnEditArtikelAsync()
        {
            if (cloneKey?.DrinkArticle == null)
            {
                await CmdSelectDrinkArticleAsync();
            }
            else
            {
                var uc = new UcArticleViewModel(cloneKey.DrinkArticle);
                if (await TaltanorPopupFenster.ZeigeAsync(uc, Ausgabetexte.Display))
                {
                    cloneKey.DrinkArticle.Update(GetDataLoader().GetDrinkArticleCtl().GetReservoir().GetSmartProduct(cloneKey.DrinkArticle.DBKey, true)!);
                    ShowSelectedArticle();
                }
            }
        }

        public void BtnRemoveArtikel()
        {
            if (cloneKey != null)
            {
                cloneKey.SetDrinkArticle(null);
                ShowSelectedArticle();
            }
        }

        /// <summary>
        /// The articles already in the grid are passed as the third argument to the selection form.
        /// The new row is created for the scale's module and linked to the key. It reaches the
        /// store only when SaveData_Key hands the grid to the controller.
        /// </summary>
        public async Task CmdAddAdditionalArticleAsync()
        {
            if (cloneKey == null || cloneScale == null) return;
            var aktuelleArtikel = AdditionalArticles.Select(x => x.GetAdditionalArticle().DrinkArticle).ToList();
            var neu = await FrmSelectArticle.AuswaehlenAsync(Ausgabetexte.DrinkArticle, drinkArticleCtl.GetReservoir().GetSmartProducts(), aktuelleArtikel, SelectArtikelFormParmFactory.Default());
            if (neu != null)
            {
                var zusatz = new AdditionalValidArticle(cloneScale.ModuleNr);
                zusatz.SetKey(cloneKey);
                zusatz.SetDrinkArticle(neu);
                AdditionalArticles.Add(new GridAdditionalValidArticle(AdditionalValidArticle.Clone(zusatz)));
                additionalArticleChanged = true;
            }
        }

        /// <summary>
        /// Only a row that is actually removed sets the flag; null, or a row not in the grid,
        /// changes nothing.
        /// </summary>
        public void DeleteAdditionalArticle(GridAdditionalValidArticle? zeile)
        {
            if (zeile != null && AdditionalArticles.Remove(zeile))
            {
                additionalArticleChanged = true;
            }
        }

        /// <summary>
        /// An out-of-range index becomes null and is ignored; for example, index 3 in a two-row
        /// grid.
        /// </summary>
        public void DeleteAdditionalArticleAt(int index)
        {
            DeleteAdditionalArticle(index >= 0 && index < AdditionalArticles.Count ? AdditionalArticles[index] : null);
        }

        /// <summary>
        /// Reading this property syncs input into the clone first. It joins three parts, separated
        /// by " | ": the scale delta against a fresh read, the key delta against oldKey (empty when
        /// no key is loaded) and the grid flag.
        /// </summary>
        public string AenderungsGrund
        {
            get
            {
                if (cloneScale == null) return "";
                UpdateData();
                string ergebnis = DBUtilities.DeltaString(GetOldScale()!, cloneScale, true);
                var neuerSchlüssel = (cloneKey == null) ? "" : DBUtilities.DeltaString(oldKey!, cloneKey, true);
                return "Waage: " + ergebnis + " | Taste: " + neuerSchlüssel + " | Artikel geändert: " + additionalArticleChanged;
            }
        }

        /// <summary>
        /// Only the two listed board types are offered, and nothing is shown when PopupAsync
        /// returns null. On confirm, a returned node is set on the clone before FillCanNodes
        /// reselects the matching board.
        /// </summary>
        public async Task CmdNewCanNodeAsync()
        {
            if (cloneScale == null) return;
            var auswahl = new List<CircuitBoardEnum> { CircuitBoardEnum.SCALE_MODULE_6610, CircuitBoardEnum.SCALE_MODULE_6612, };
            var popup = await UcCanNodeViewModel.PopupAsync(auswahl);
            if (popup != null && await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.Scales))
            {
                if (popup.PopupErgebnis is CanNode neu)
                {
                    cloneScale.SetCanNode(neu);
                }
                FillCanNodes();
            }
        }

        /// <summary>
        /// This opens the pool popup built with true. BtnEdtContainerScalePoolAsync opens it for
        /// the clone's current pool instead, and does nothing when none is set.
        /// </summary>
        public Task CmdNewContainerScalePoolAsync()
        {
            return PoolAsync(new UcScaleOpenCargoViewModel(true));
        }

        public async Task BtnEdtContainerScalePoolAsync()
        {
            if (cloneScale?.ContainerScalePool != null)
            {
                await PoolAsync(new UcScaleOpenCargoViewModel(cloneScale.ContainerScalePool));
            }
        }

        /// <summary>
        /// On confirm, a returned pool is set on the clone and the list is reloaded so that pool is
        /// selected. On cancel nothing changes. Unlike TuerAsync, input is not synced into the
        /// clone first.
        /// </summary>
        private async Task PoolAsync(UcScaleOpenCargoViewModel uc)
        {
            if (cloneScale == null) return;
            if (await TaltanorPopupFenster.ZeigeAsync(uc, Ausgabetexte.Scales))
            {
                if (uc.PopupErgebnis is ContainerScalePool neu)
                {
                    cloneScale.SetContainerScalePool(neu);
                }
                FillContainerScalePool();
            }
        }
    }
}
