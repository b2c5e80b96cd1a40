/*
 * Backs an Avalonia editing mask for one tap pool, usable either as a full mask or as a popup
 * without the device tables. LoadData fetches or creates the pool and keeps two copies:
 * cloneTapPool, which the form edits, and oldTapPool, the baseline for change tracking and
 * DataChanged. DisplayData pushes the clone into the bound properties and fills every dropdown and
 * table, and UpdateData copies the form back into the clone before validation, comparison and
 * saving. Two flags, _anzeigen and loadDataActive, stop the change handlers for the article and
 * mode dropdowns from acting on the values that display itself sets. Several fields and properties
 * are shown or hidden according to the database version.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcTapPoolViewModel : MaskeViewModel
    {
        /// <summary>
        /// Controllers taken once from the data loader in the public constructor; the fill, save
        /// and delete methods all go through them.
        /// </summary>
        private readonly TapPoolCtl tapPoolCtl;
        private readonly TapLayoutCtl tapLayoutCtl;
        private readonly DrinkArticleCtl drinkArticleCtl;
        private readonly DedicatedArticleCtl dedicatedArticleCtl;
        private readonly LockCtl lockCtl;
        private readonly CanDisplayCtl canDisplayCtl;
        private readonly KeyCtl keyCtl;

        /// <summary>
        /// Only set by the popup constructor; when present, a newly created forecast pool is
        /// attached to this line in LoadData.
        /// </summary>
        private readonly BeverageLine? beverageLine;
        /// <summary>
        /// Evaluated once per instance: true when CompareVersion of the database version against
        /// 48.0.0 is not positive. It gates the legacy pool-group dropdown, its change tracking in
        /// UpdateData and the extra article passed to UpdateWithDrinkArticle in SaveData.
        /// </summary>
        private readonly bool tapBeverageGroupVisible = DBUtilities.CompareVersion(DataLoaderFactory.Instance.GetVersion(true), "48.0.0") <= 0;
        /// <summary>
        /// True when CompareVersion against 49.0.0 is not negative; together with a loaded pool and
        /// an unchecked global-settings box it decides EinzelWerteVisible.
        /// </summary>
        private readonly bool individualGroupVisible = DBUtilities.CompareVersion(DataLoaderFactory.Instance.GetVersion(true), "49.0.0") >= 0;
        /// <summary>
        /// initHolzfass is passed to CreateForecastTapPool for new pools; ohneTabellen hides the
        /// device tables and is only set in popups.
        /// </summary>
        private readonly bool initHolzfass;
        private readonly bool ohneTabellen;
        /// <summary>
        /// Raised while DisplayData runs so that OnDrpTapPoolArticlesChanged ignores selections
        /// made during display; FillDrpTapPoolArticles lowers it around its own final selection.
        /// </summary>
        private bool _anzeigen;

        /// <summary>
        /// One RangeValue per numeric field, each built from the SysParams range with the matching
        /// key; it parses and holds the field value, which SetValue returns, and supplies the range
        /// text shown in the unit labels.
        /// </summary>
        private readonly RangeValue MinusCreditDeleteMinutes = new(SysParams.GetRange<ObsaTra.Model.Range>("MinusCreditDeleteMinutes_TapPool"));
        private readonly RangeValue PoolDebitConversionMinutes = new(SysParams.GetRange<ObsaTra.Model.Range>("PoolDebitConversionMinutes_TapPool"));
        private readonly RangeValue PoolSettleMinutes = new(SysParams.GetRange<ObsaTra.Model.Range>("PoolSettleMinutes_TapPool"));
        private readonly RangeValue SinglePortionDelayMs = new(SysParams.GetRange<ObsaTra.Model.Range>("SinglePortionDelayMs_TapPool"));
        private readonly RangeValue MinAmountMl = new(SysParams.GetRange<ObsaTra.Model.Range>("MinAmountMl_TapPool"));
        private readonly RangeValue DrawPauseSeconds = new(SysParams.GetRange<ObsaTra.Model.Range>("DrawPauseSeconds_TapPool"));
        private readonly RangeValue DrawBreakSeconds = new(SysParams.GetRange<ObsaTra.Model.Range>("DrawBreakSeconds_TapPool"));
        private readonly RangeValue OutputPercentage = new(SysParams.GetRange<ObsaTra.Model.Range>("OutputPercentage_TapPool"));
        private readonly RangeValue OverToleranceMl = new(SysParams.GetRange<ObsaTra.Model.Range>("OverToleranceMl_TapPool"));
        private readonly RangeValue OverToleranceMaxMl = new(SysParams.GetRange<ObsaTra.Model.Range>("OverToleranceMaxMl_TapPool"));
        private readonly RangeValue OverToleranceRangePercent = new(SysParams.GetRange<ObsaTra.Model.Range>("OverToleranceRangePercent_TapPool"));

        /// <summary>
        /// The copy bound to the form; null when no pool is loaded, after a delete, or after a new
        /// pool is saved in the full mask.
        /// </summary>
        private TapPool? cloneTapPool;
        /// <summary>
        /// Deep copy of cloneTapPool taken in LoadData; FeldVerfolgen predicates and DataChanged
        /// compare against it.
        /// </summary>
        private TapPool? oldTapPool;
        /// <summary>
        /// Last single-portion delay remembered by OnDrpModeChanged so a mode switch can derive a
        /// new delay from it.
        /// </summary>
        private int oldSinglePortionDelayMs;
        /// <summary>
        /// Highest legacy group id seen by FillZapfpoolGruppe; it is never reset, so it only grows
        /// within one instance. UpdateData uses actMaxGroupId + 1 to form a new group.
        /// </summary>
        private int actMaxGroupId;
        /// <summary>
        /// True from the start of LoadData until near the end of DisplayData; OnDrpModeChanged
        /// returns early while it is set.
        /// </summary>
        private bool loadDataActive;

        // ============================================================
        // ObservableProperties
        // ============================================================

        [ObservableProperty]
        private bool _tlpGlobalVisible = true;

        [ObservableProperty]
        private string? _edtDescription;

        /// <summary>
        /// Placeholder length that the constructor replaces with MaxDescriptionTxtLength from the
        /// basic settings.
        /// </summary>
        [ObservableProperty]
        private int _edtDescriptionMaxLength = 999;

        [ObservableProperty]
        private DrinkArticle? _drpTapPoolArticles;

        [ObservableProperty]
        private SelectorItem? _drpZapfpoolGruppe;

        [ObservableProperty]
        private DrinkArticleGroup? _drpBeverageGroup;

        [ObservableProperty]
        private LockDisplayLock? _drpDisplaysAndMainLocks;

        [ObservableProperty]
        private SelectorItem? _drpBillableKey;

        [ObservableProperty]
        private SelectorItem? _drpMode;

        [ObservableProperty]
        private string? _nmSinglePortionDelayMs;

        [ObservableProperty]
        private string? _nmMinAmountMl;

        [ObservableProperty]
        private bool _chkbxPreDrawAllowed;

        [ObservableProperty]
        private bool _chkbxStaffAllowed;

        [ObservableProperty]
        private bool _chkbxBreakfastAllowed;

        [ObservableProperty]
        private bool _chkbxEnableImmediately;

        [ObservableProperty]
        private bool _chkbxSecurityStop;

        [ObservableProperty]
        private string? _nmDrawPauseSeconds;

        [ObservableProperty]
        private string? _nmDrawBreakSeconds;

        [ObservableProperty]
        private bool _chkbxUseGlobalSettings;

        [ObservableProperty]
        private bool _chkMinusCreditDeleteMinutes;

        [ObservableProperty]
        private string? _nmMinusCreditDeleteMinutes;

        [ObservableProperty]
        private string? _nmPoolSettleMinutes;

        [ObservableProperty]
        private string? _nmPoolDebitConversionMinutes;

        [ObservableProperty]
        private string? _lblMinusCreditDeleteMinutesInfo;

        [ObservableProperty]
        private string? _lblPoolDebitConversionMinutesInfo;

        [ObservableProperty]
        private string? _lblMinutes01;

        [ObservableProperty]
        private string? _nmOverToleranceMl;

        [ObservableProperty]
        private string? _nmOverToleranceRangePercent;

        [ObservableProperty]
        private string? _nmOverToleranceMaxMl;

        [ObservableProperty]
        private string? _nmOutputPercentage;

        [ObservableProperty]
        private Bitmap? _artikelBild;

        [ObservableProperty]
        private bool _neuNichtMoeglich;

        [ObservableProperty]
        private string? _lblNewEntryNotPossible;

        /// <summary>
        /// 0 shows all three device tables at normal size; 1, 2 and 3 enlarge the flow counter,
        /// valve or product key table and hide the other two.
        /// </summary>
        [ObservableProperty]
        private int _zoom;

        /// <summary>
        /// Footer with save, cancel and delete, and popup size and title for when the mask is shown
        /// as a popup.
        /// </summary>
        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        public override string PopupKopfText => Util.EnumTranslate(FormConnectorEnum.TAPPOOL);

        public override (int Breite, int Hoehe) PopupGroesse => (850, 335);

        public ObservableCollection<DrinkArticle> TapPoolArticles { get; } = [];

        public ObservableCollection<SelectorItem> ZapfpoolGruppeItems { get; } = [];

        public ObservableCollection<DrinkArticleGroup> BeverageGroups { get; } = [];

        public ObservableCollection<LockDisplayLock> DisplaysAndMainLocks { get; } = [];

        public ObservableCollection<SelectorItem> BillableKeyItems { get; } = [];

        public ObservableCollection<SelectorItem> ModeItems { get; } = [];

        /// <summary>
        /// The following visibility flags are computed, so they do not notify by themselves;
        /// SetNewEditMode, DisplayData and the change handlers raise OnPropertyChanged for the ones
        /// that can change.
        /// </summary>
        public bool ZapfpoolGruppeVisible => tapBeverageGroupVisible;

        public bool IndividualGroupVisible => individualGroupVisible;

        public bool BeverageGroupVisible => DataLoaderFactory.Instance.GetMajorVersion() >= 50;

        /// <summary>
        /// The group edit button needs an existing pool, because CmdEdtBeverageGroupAsync opens the
        /// group of the saved article.
        /// </summary>
        public bool CmdEdtBeverageGroupVisible => BeverageGroupVisible && !NeuAnlageModus;

        public bool SecurityStopVisible => DBUtilities.CompareVersion(DataLoaderFactory.Instance.GetVersion(true), "46.0.10") >= 0;

        public bool EnableImmediatelyVisible => GetDataLoader().GetMajorVersion() >= 66;

        /// <summary>
        /// Individual pool values are shown only on databases of version 49.0.0 or later, with a
        /// loaded pool and global settings switched off; LblYesNo shows the opposite answer.
        /// </summary>
        public bool EinzelWerteVisible => individualGroupVisible && cloneTapPool != null && !ChkbxUseGlobalSettings;

        public string LblYesNo => EinzelWerteVisible ? Ausgabetexte.No : Ausgabetexte.Yes;

        /// <summary>
        /// Device tables are hidden in popups and while creating, when the new pool has no devices
        /// assigned yet.
        /// </summary>
        public bool TabellenVisible => !ohneTabellen && !NeuAnlageModus;

        public ObservableCollection<TapPoolGeraetZeile> FlowCounters { get; } = [];

        public ObservableCollection<TapPoolGeraetZeile> Valves { get; } = [];

        public ObservableCollection<TapPoolTasteZeile> ProductKeys { get; } = [];

        /// <summary>
        /// Zoom 0 shows every table; otherwise only the table whose number matches. Example: Zoom 2
        /// shows only the valves, at 280 by 754 instead of 100 by 601.
        /// </summary>
        public bool FlowCounterVisible => TabellenVisible && (Zoom == 0 || Zoom == 1);

        public bool ValvesVisible => TabellenVisible && (Zoom == 0 || Zoom == 2);

        public bool ProductKeysVisible => TabellenVisible && (Zoom == 0 || Zoom == 3);

        public bool TabellenBeschriftungVisible => Zoom == 0;

        public bool LblGridZoomInfoVisible => TabellenVisible && Zoom != 0;

        /// <summary>
        /// Caption for the enlarged table; empty at Zoom 0, when LblGridZoomInfoVisible is false
        /// anyway.
        /// </summary>
        public string LblGridZoomInfo =>
            Zoom switch
            {
                1 => Ausgabetexte.FlowCounter,
                2 => Ausgabetexte.Valve,
                3 => Ausgabetexte.ProductKeys,
                _ => ""
            };

        public double FlowCounterHoehe => Zoom == 1 ? 280 : 80;

        public double ValvesHoehe => Zoom == 2 ? 280 : 100;

        public double ProductKeysHoehe => Zoom == 3 ? 280 : 100;

        public double FlowCounterBreite => Zoom == 1 ? 754 : 601;

        public double ValvesBreite => Zoom == 2 ? 754 : 601;

        public double ProductKeysBreite => Zoom == 3 ? 754 : 601;

        public string LblDescription => Ausgabetexte.Description;

        public string LblZapfpoolGruppe => V2Texte.MK_Zapfpoolgruppe;

        public string LblBeverageGroup => Ausgabetexte.BeverageGroup;

        public string LblDisplaysAndMainLocks => Ausgabetexte.Assignment;

        public string LblBillableKey => Ausgabetexte.BillableKey;

        public string LblMode => Ausgabetexte.TapPoolModus;

        public string LblSinglePortionDelayMs => Ausgabetexte.PortionDelay;

        public string LblSinglePortionDelayMsMe => SinglePortionDelayMs.GetNumericRangeText(Ausgabetexte.msek);

        public string LblMinAmountMl => Ausgabetexte.MinAmountMl;

        public string LblMinAmountMlMe => MinAmountMl.GetNumericRangeText(Ausgabetexte.ml);

        public string LblPreDrawAllowed => Ausgabetexte.PreDrawAllowed;

        public string LblStaffAllowed => Ausgabetexte.StaffAllowed;

        public string LblBreakfastAllowed => Ausgabetexte.BreakfastAllowed;

        public string LblEnableImmediately => Ausgabetexte.EnableImmediately;

        public string LblSecurityStop => Ausgabetexte.SecurityStop;

        public string LblDrawPauseSeconds => Ausgabetexte.DrawPause;

        public string LblDrawPauseSecondsMe => DrawPauseSeconds.GetNumericRangeText(Ausgabetexte.Seconds);

        public string LblDrawBreakSeconds => Ausgabetexte.DrawBreakSeconds;

        public string LblDrawBreakSecondsMe => DrawBreakSeconds.GetNumericRangeText(Ausgabetexte.Seconds);

        public string LblPoolsettings => Ausgabetexte.GrbxPoolsettings;

        public string LblUseGlobalSettings => Ausgabetexte.UseGlobalSettings;

        public string LblMinusCreditDeleteMinutes => Ausgabetexte.DebitExpiryTime;

        public string LblPoolSettleMinutes => Ausgabetexte.PoolSettleMinutes;

        public string LblPoolDebitConversionMinutes => Ausgabetexte.PoolDebitConversionMinutes;

        public string LblOverToleranceMl => Ausgabetexte.OverTolerance;

        public string LblOverToleranceMe => OverToleranceMl.GetNumericRangeText(Ausgabetexte.ml);

        public string LblOverToleranceRangePercent => Ausgabetexte.OverToleranceRange;

        public string LblOverToleranceRangeMe => OverToleranceRangePercent.GetNumericRangeText(Ausgabetexte.PercentMe);

        public string LblOverToleranceMaxMl => Ausgabetexte.OverToleranceMax;

        public string LblOverToleranceMaxMe => OverToleranceMaxMl.GetNumericRangeText(Ausgabetexte.ml);

        public string LblOutputPercentage => Ausgabetexte.OutputQuantity;

        public string LblOutputPercentageMe => OutputPercentage.GetNumericRangeText(Ausgabetexte.PercentMe);

        public string BtnSetImage => Ausgabetexte.SetImage;

        public string LblFlowCounter => Ausgabetexte.FlowCounter;

        public string LblValves => Ausgabetexte.Valve;

        public string LblProductKeys => Ausgabetexte.ProductKeys;

        public string HdrName => Ausgabetexte.Name;

        public string HdrTyp => Ausgabetexte.Typ;

        public string HdrCanAddress => Ausgabetexte.CanAddress;

        public string HdrKeyCodes => Ausgabetexte.KeyCodes;

        public string HdrAmount => Ausgabetexte.Amount;

        public string HdrPieces => Ausgabetexte.Pieces;

        public string HdrMin => Ausgabetexte.Min;

        public string HdrMax => Ausgabetexte.Max;

        /// <summary>
        /// Gets the controllers, sets the description length and registers a change predicate for
        /// each edited field; each predicate dereferences both pools, so they are evaluated only
        /// once LoadData has set them.
        /// </summary>
        public UcTapPoolViewModel() : base()
        {
            tapPoolCtl = GetDataLoader().GetTapPoolCtl();
            tapLayoutCtl = GetDataLoader().GetTapLayoutCtl();
            drinkArticleCtl = GetDataLoader().GetDrinkArticleCtl();
            lockCtl = GetDataLoader().GetLockCtl();
            canDisplayCtl = GetDataLoader().GetCanDisplayCtl();
            keyCtl = GetDataLoader().GetKeyCtl();
            dedicatedArticleCtl = GetDataLoader().GetDedicatedArticleCtl();
            EdtDescriptionMaxLength = DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;

            // Werteänderung markieren
            FeldVerfolgen("lblDrawPauseSeconds", "nmDrawPauseSeconds", () => cloneTapPool.DrawPauseSeconds != oldTapPool.DrawPauseSeconds);
            FeldVerfolgen("lblDrawBreakSeconds", "nmDrawBreakSeconds", () => cloneTapPool.DrawBreakSeconds != oldTapPool.DrawBreakSeconds);
            FeldVerfolgen("lblMinAmountMl", "nmMinAmountMl", () => cloneTapPool.MinAmountMl != oldTapPool.MinAmountMl);
            FeldVerfolgen("lblPreDrawAllowed", "chkbxPreDrawAllowed", () => cloneTapPool.PreDrawAllowed != oldTapPool.PreDrawAllowed);
            FeldVerfolgen("lblOverToleranceMl", "nmOverToleranceMl", () => cloneTapPool.OverToleranceMl != oldTapPool.OverToleranceMl);
            FeldVerfolgen("lblOverToleranceMaxMl", "nmOverToleranceMaxMl", () => cloneTapPool.OverToleranceMaxMl != oldTapPool.OverToleranceMaxMl);
            FeldVerfolgen("lblOverToleranceRangePercent", "nmOverToleranceRangePercent", () => cloneTapPool.OverToleranceRangePercent != oldTapPool.OverToleranceRangePercent);
            FeldVerfolgen("lblMode", "drpMode", () => cloneTapPool.Mode != oldTapPool.Mode);
            FeldVerfolgen("lblDisplaysAndMainLocks", "drpDisplaysAndMainLocks", () => Util.ToTechStringOrEmpty(cloneTapPool.LockDisplayLock) != Util.ToTechStringOrEmpty(oldTapPool.LockDisplayLock));
            FeldVerfolgen("lblZapfpoolGruppe", "drpZapfpoolGruppe", () => (cloneTapPool.DrinkArticle?.GroupId_obsolete ?? -2) != (oldTapPool.DrinkArticle?.GroupId_obsolete ?? -1));
            FeldVerfolgen("lblSinglePortionDelayMs", "nmSinglePortionDelayMs", () => cloneTapPool.SinglePortionDelayMs != oldTapPool.SinglePortionDelayMs);
            FeldVerfolgen("lblBillableKey", "drpBillableKey", () => Util.ToTechStringOrEmpty(cloneTapPool.BillableKey) != Util.ToTechStringOrEmpty(oldTapPool.BillableKey));
            FeldVerfolgen("lblDescription", "edtDescription", () => Util.ToTechStringOrEmpty(cloneTapPool.DrinkArticle) != Util.ToTechStringOrEmpty(oldTapPool.DrinkArticle));
            FeldVerfolgen("lblSecurityStop", "chkbxSecurityStop", () => cloneTapPool.SecurityStop != oldTapPool.SecurityStop);
            FeldVerfolgen("lblEnableImmediately", "chkbxEnableImmediately", () => cloneTapPool.EnableImmediately != oldTapPool.EnableImmediately);
            FeldVerfolgen("lblBreakfastAllowed", "chkbxBreakfastAllowed", () => cloneTapPool.BreakfastAllowed != oldTapPool.BreakfastAllowed);
            FeldVerfolgen("lblStaffAllowed", "chkbxStaffAllowed", () => cloneTapPool.StaffAllowed != oldTapPool.StaffAllowed);
            FeldVerfolgen("lblUseGlobalSettings", "chkbxUseGlobalSettings", () => cloneTapPool.UseGlobalSettings != oldTapPool.UseGlobalSettings);
            FeldVerfolgen("lblPoolDebitConversionMinutes", "nmPoolDebitConversionMinutes", () => cloneTapPool.PoolDebitConversionMinutes != oldTapPool.PoolDebitConversionMinutes);
            FeldVerfolgen("lblPoolSettleMinutes", "nmPoolSettleMinutes", () => cloneTapPool.PoolSettleMinutes != oldTapPool.PoolSettleMinutes);
            FeldVerfolgen("lblMinusCreditDeleteMinutes", "nmMinusCreditDeleteMinutes", () => cloneTapPool.MinusCreditDeleteMinutes != oldTapPool.MinusCreditDeleteMinutes);
            FeldVerfolgen("lblOutputPercentage", "nmOutputPercentage", () => cloneTapPool.OutputPercentage != oldTapPool.OutputPercentage);
            // GetBeverageGroup maps a pool without an article to the NoDrinkArticleGroup
            // placeholder, so this comparison works while the article is missing.
            FeldVerfolgen("lblBeverageGroup", "drpBeverageGroup", () => GetBeverageGroup(cloneTapPool).Id != GetBeverageGroup(oldTapPool).Id);
        }

        /// <summary>
        /// Popup variant: turns off the device tables and stores the barrel flag and the line
        /// before SetNewEditMode runs, because LoadData reads both.
        /// </summary>
        private UcTapPoolViewModel(bool holzfass, BeverageLine? leitung, bool neu) : this()
        {
            PopupMode = true;
            ohneTabellen = true;
            initHolzfass = holzfass;
            beverageLine = leitung;

            // Without a line the node gets the key of an empty TapPool with id int.MinValue for
            // the active module; with a line it uses the key of the line's pool and adds a
            // TapPoolValidator.
            if (leitung == null)
                PopupKnoten = new ObsaTra.Desktop.Menue.MenueKnoten(FormConnectorEnum.TAPPOOL, new TapPool(DataLoaderFactory.Instance.GetActiveModuleNr(), int.MinValue).DBKey);
            else
                PopupKnoten = new ObsaTra.Desktop.Menue.MenueKnoten(FormConnectorEnum.TAPPOOL, leitung.TapPool.DBKey, new TapPoolValidator(), null);

            SetNewEditMode(neu);
        }

        /// <summary>
        /// Returns null without building a view model when the pool limit is already reached, after
        /// MaxErreichtAsync has shown the error.
        /// </summary>
        public static async Task<UcTapPoolViewModel?> NeuPopupAsync(bool holzfass = false)
        {
            if (await MaxErreichtAsync()) return null;
            return new UcTapPoolViewModel(holzfass, null, true);
        }

        /// <summary>
        /// Opening an existing pool from a line skips the limit check; only new pools are counted
        /// against it.
        /// </summary>
        public static async Task<UcTapPoolViewModel?> LeitungPopupAsync(BeverageLine leitung, bool neu)
        {
            if (neu && await MaxErreichtAsync()) return null;
            return new UcTapPoolViewModel(false, leitung, neu);
        }

        /// <summary>
        /// Counts the pools of the active module and shows an error dialog when the count reaches
        /// the limit. Example: with a limit of 10 and 10 pools, the dialog appears and true is
        /// returned.
        /// </summary>
        private static async Task<bool> MaxErreichtAsync()
        {
            var moduleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            if (DataLoaderFactory.Instance.GetDataLoader().GetTapPoolCtl().GetReservoir().GetSmartProducts(moduleNr).Count >= DataLoaderFactory.Instance.TaltanorBasicSettings.MaxTapPoolCount)
            {
                await Dialog.ZeigeAsync(MaxText(), Ausgabetexte.Error, DialogKnoepfe.Ok);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills placeholder {0} with the configured maximum and {1} with the translated tap pool
        /// name.
        /// </summary>
        private static string MaxText() => Ausgabetexte.MaxReached
            .Replace("{0}", DataLoaderFactory.Instance.TaltanorBasicSettings.MaxTapPoolCount.ToString())
            .Replace("{1}", Ausgabetexte.TapPool);

        /// <summary>
        /// After the base switch the footer, the table visibility and the group button state are
        /// refreshed; OnZoomChanged is called because the table flags depend on TabellenVisible.
        /// </summary>
        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);
            SetButtonFooter(cloneTapPool != null, newEntryMode);
            OnPropertyChanged(nameof(TabellenVisible));
            OnPropertyChanged(nameof(CmdEdtBeverageGroupVisible));
            OnZoomChanged(Zoom);
        }

        /// <summary>
        /// Switches to new mode, loads or creates the pool, enables editing according to whether a
        /// pool came back, and then displays it.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            SetNewEditMode(true);
            SetEditable(LoadData());
            DisplayData();
            return Task.CompletedTask;
        }

        /// <summary>
        /// When the module already has the maximum number of pools, new mode is turned off and
        /// false is returned; outside popups the limit text is shown and the new button is hidden
        /// as well.
        /// </summary>
        private bool IsEntryPossible(short moduleNr)
        {
            if (tapPoolCtl.GetReservoir().GetSmartProducts(moduleNr).Count >= DataLoaderFactory.Instance.TaltanorBasicSettings.MaxTapPoolCount)
            {
                if (!PopupMode)
                {
                    LblNewEntryNotPossible = MaxText();
                    NeuNichtMoeglich = true;
                    NeuSichtbar = false;
                }
                NeuAnlageModus = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the pool to edit, or null when none could be loaded, and sets both working
        /// copies and all range values.
        /// </summary>
        protected override SmartProduct? LoadData()
        {
            loadDataActive = true;
            // When the limit is reached IsEntryPossible turns off new mode, and control falls
            // through to load the existing entry.
            if (NeuAnlageModus && IsEntryPossible(GetActModuleNr()))
            {
                if (beverageLine != null)
                {
                    // A pool created for a line starts without a preset and is attached to that
                    // line immediately.
                    cloneTapPool = tapPoolCtl.CreateForecastTapPool(GetActModuleNr(), initHolzfass, null);
                    beverageLine.TapPool = cloneTapPool;
                }
                else
                {
                    cloneTapPool = tapPoolCtl.CreateForecastTapPool(GetActModuleNr(), initHolzfass, FormConnector.GetSmartProductPreset() as TapPool);
                }
            }
            else
            {
                // An empty key means nothing is selected: the panel is hidden, the footer is
                // cleared and null is returned.
                if (FormConnector.DBKeyIsEmpty())
                {
                    TlpGlobalVisible = false;
                    cloneTapPool = null;
                    SetButtonFooter(false, NeuAnlageModus);
                    return null;
                }
                // Edits always work on a clone, so the reservoir copy stays unchanged until
                // SaveData succeeds.
                var orgTapPool = tapPoolCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
                cloneTapPool = TapPool.Clone(orgTapPool);
            }

            if (cloneTapPool == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR, $"Keinen Zapfpool gefunden für {FormConnector}");
                return null;
            }

            // Baseline for change detection; it is taken after a new pool is created, so an
            // unchanged new pool reports no change.
            oldTapPool = TapPool.Clone(cloneTapPool);

            GlobalSettings globalSettings = GetDataLoader().GetGlobalSettingsCtl().GetGetGlobalSettings(false);
            // The stored debit-expiry minutes are converted to an input value with the global
            // setting as a second input before being shown.
            MinusCreditDeleteMinutes.SetValue(MuxMinusCreditDelete.GetTapPoolInputMinutes(cloneTapPool.MinusCreditDeleteMinutes, globalSettings.MinusCreditDeleteMinutes));
            PoolDebitConversionMinutes.SetValue(cloneTapPool.PoolDebitConversionMinutes);
            PoolSettleMinutes.SetValue(cloneTapPool.PoolSettleMinutes);
            SinglePortionDelayMs.SetValue(cloneTapPool.SinglePortionDelayMs);
            MinAmountMl.SetValue(cloneTapPool.MinAmountMl);
            DrawPauseSeconds.SetValue(cloneTapPool.DrawPauseSeconds);
            DrawBreakSeconds.SetValue(cloneTapPool.DrawBreakSeconds);
            OutputPercentage.SetValue(cloneTapPool.OutputPercentage);
            OverToleranceMl.SetValue(cloneTapPool.OverToleranceMl);
            OverToleranceMaxMl.SetValue(cloneTapPool.OverToleranceMaxMl);
            OverToleranceRangePercent.SetValue(cloneTapPool.OverToleranceRangePercent);

            return cloneTapPool;
        }

        /// <summary>
        /// Writes the clone into the bound properties and fills all lists. With no pool only the
        /// visibility of the individual values is refreshed.
        /// </summary>
        protected override void DisplayData()
        {
            if (cloneTapPool == null)
            {
                OnPropertyChanged(nameof(EinzelWerteVisible));
                return;
            }

            // Raised so the dropdown assignments below do not count as user selections.
            _anzeigen = true;
            TlpGlobalVisible = true;

            NmOverToleranceMl = OverToleranceMl.ToString();
            NmOverToleranceRangePercent = OverToleranceRangePercent.ToString();
            NmOverToleranceMaxMl = OverToleranceMaxMl.ToString();
            NmOutputPercentage = OutputPercentage.ToString();
            NmDrawPauseSeconds = DrawPauseSeconds.ToString();
            NmDrawBreakSeconds = DrawBreakSeconds.ToString();
            NmMinAmountMl = MinAmountMl.ToString();

            ChkbxUseGlobalSettings = cloneTapPool.UseGlobalSettings;

            NmMinusCreditDeleteMinutes = MinusCreditDeleteMinutes.ToString();
            NmPoolSettleMinutes = PoolSettleMinutes.ToString();
            NmPoolDebitConversionMinutes = PoolDebitConversionMinutes.ToString();

            ChkMinusCreditDeleteMinutes = MuxMinusCreditDelete.IsPoolActive(cloneTapPool.MinusCreditDeleteMinutes);

            ChkbxBreakfastAllowed = cloneTapPool.BreakfastAllowed;
            ChkbxStaffAllowed = cloneTapPool.StaffAllowed;
            ChkbxPreDrawAllowed = cloneTapPool.PreDrawAllowed;
            // The checkbox shows the inverse of SecurityStop; UpdateData inverts it back, so an
            // untouched box leaves the value unchanged.
            ChkbxSecurityStop = !cloneTapPool.SecurityStop;
            ChkbxEnableImmediately = cloneTapPool.EnableImmediately;

            NmSinglePortionDelayMs = SinglePortionDelayMs.ToString();

            // FillDrpTapPoolArticles below can overwrite this text through
            // OnDrpTapPoolArticlesChanged, because it lowers _anzeigen around its selection.
            EdtDescription = cloneTapPool.DrinkArticle != null ? cloneTapPool.DrinkArticle.Name : Ausgabetexte.MissingDrinkarticle;

            // The legacy pool-group dropdown is filled only on databases where it is visible.
            if (tapBeverageGroupVisible)
                FillZapfpoolGruppe();

            FillDrpBeverageGroup();
            FillDrpTapPoolArticles();
            FillBillableKey();
            DrpDisplaysAndMainLocks = DropDownUtils.FillDrpDisplaysAndMainLocks(cloneTapPool.ModuleNr, DisplaysAndMainLocks, cloneTapPool.LockDisplayLock, lockCtl, canDisplayCtl, false, false);
            FillDrpTapPoolMode();
            FillGridFlowCounter();
            FillGridValve();
            FillGridKeys();

            SetButtonFooter(true, NeuAnlageModus);
            // Keeps the new button hidden when the pool limit was hit, because SetButtonFooter may
            // have shown it again.
            if (NeuNichtMoeglich) NeuSichtbar = false;

            OnPropertyChanged(nameof(EinzelWerteVisible));
            OnPropertyChanged(nameof(LblYesNo));

            // For existing pools, validation messages are collected for the header and the limit
            // label is refreshed; a new pool is not validated while it is being displayed.
            if (!NeuAnlageModus)
            {
                var smc = new TaltanorMessageContainer("Tap Pool");
                FormConnector.Validate(cloneTapPool, smc);
                SetHeaderInfo(smc, cloneTapPool);
                IsEntryPossible(cloneTapPool.ModuleNr);
            }

            // The delay remembered for mode switches starts at the loaded value, and mode changes
            // are accepted again from here on.
            oldSinglePortionDelayMs = cloneTapPool.SinglePortionDelayMs;
            loadDataActive = false;
            ArtikelBild = LadeBild(cloneTapPool.DrinkArticle);

            UpdateInfoTexte();

            _anzeigen = false;
        }

        private Bitmap? LadeBild(DrinkArticle? artikel) => ArtikelBilder.Laden(drinkArticleCtl, artikel);

        /// <summary>
        /// Pools without an article map to the NoDrinkArticleGroup placeholder instead of null.
        /// </summary>
        private static DrinkArticleGroup GetBeverageGroup(TapPool? pool) => pool?.DrinkArticle == null ? SysPlaceholder.NoDrinkArticleGroup : pool.DrinkArticle.DrinkArticleGroup;

        /// <summary>
        /// Lists the articles that tapPoolCtl offers for this pool and selects the pool's own
        /// article. In new mode a nameless TAP_POOL placeholder with Plu int.MinValue is added and
        /// selected.
        /// </summary>
        private void FillDrpTapPoolArticles()
        {
            // Selection is cleared before the list, so it never points into a list being rebuilt;
            // the change handler ignores null.
            DrpTapPoolArticles = null!;
            TapPoolArticles.Clear();
            foreach (var drinkArticle in tapPoolCtl.GetAvailableArticlesForTapPool(cloneTapPool))
            {
                TapPoolArticles.Add(drinkArticle);
            }

            DrinkArticle? toSelect;
            if (NeuAnlageModus)
            {
                var drinkArticleKennzeichnungZapfpool = new DrinkArticle { Plu = int.MinValue, Name = string.Empty };
                drinkArticleKennzeichnungZapfpool.SetType(DrinkArticleTypeEnum.TAP_POOL);
                TapPoolArticles.Add(drinkArticleKennzeichnungZapfpool);
                toSelect = drinkArticleKennzeichnungZapfpool;
            }
            else
            {
                toSelect = TapPoolArticles.FirstOrDefault(x => x.Equals(cloneTapPool?.DrinkArticle));
            }

            // _anzeigen is lowered on purpose so the selection reaches
            // OnDrpTapPoolArticlesChanged, which then puts a clone of the selected article into
            // the pool and sets the description. In new mode that is the placeholder with an empty
            // name.
            _anzeigen = false;
            DrpTapPoolArticles = toSelect!;
            _anzeigen = true;
        }

        /// <summary>
        /// Lists the POOL beverage groups and selects the group of the pool's article, adding a
        /// temporary entry when no real group matches.
        /// </summary>
        private void FillDrpBeverageGroup()
        {
            DrpBeverageGroup = null!;
            BeverageGroups.Clear();

            if (GetDataLoader().GetDrinkArticleGroupsCtl() != null)
            {
                foreach (var rs in GetDataLoader().GetDrinkArticleGroupsCtl()
                    .GetReservoir().GetSmartProducts(DrinkArticleGroupTypeEnum.POOL, false))
                {
                    BeverageGroups.Add(rs);
                }
            }

            // Auswahl auf aktuelle BeverageGroup setzen
            DrinkArticleGroup gruppe = GetBeverageGroup(cloneTapPool);
            // Equals is used, so the instance in the list is selected; a missing article yields
            // the placeholder group, which leads to the fallback below.
            DrpBeverageGroup = BeverageGroups.FirstOrDefault(x => x.Equals(gruppe))!;

            // Fallback: temporäre Gruppe wenn nicht gefunden
            if (DrpBeverageGroup == null || DrpBeverageGroup == SysPlaceholder.NoDrinkArticleGroup)
            {
                // The temporary entry has Id -1; UpdateData assigns only groups with Id > 0, so
                // choosing it leaves the article on NoDrinkArticleGroup.
                var tempBeverageGroup = new DrinkArticleGroup(-1)
                {
                    Type = DrinkArticleGroupTypeEnum.POOL,
                    Name = Ausgabetexte.CreateTapBeverageGroup,
                    Number = -1,
                    Deleteable = true
                };
                BeverageGroups.Add(tempBeverageGroup);
                DrpBeverageGroup = tempBeverageGroup;
            }
        }

        /// <summary>
        /// Offers the keys of the dedicated articles for this module and article, after a
        /// not-assigned entry with id int.MinValue; entries without a key are skipped.
        /// </summary>
        private void FillBillableKey()
        {
            DrpBillableKey = null!;
            BillableKeyItems.Clear();
            BillableKeyItems.Add(new SelectorItem(Ausgabetexte.NotAssigned, int.MinValue));

            foreach (var dedArt in dedicatedArticleCtl.GetDedicatedArticles(cloneTapPool.ModuleNr, cloneTapPool.DrinkArticle, dedicatedArticleCtl.GetReservoir()))
            {
                if (dedArt?.Key != null)
                    BillableKeyItems.Add(new SelectorItem(dedArt.Key.GetKeyExtendesDescription(), dedArt.Key.Id));
            }

            // A pool without a billable key uses the int.MinValue sentinel and therefore selects
            // the not-assigned entry.
            int id = cloneTapPool.BillableKey?.Id ?? int.MinValue;
            DrpBillableKey = BillableKeyItems.FirstOrDefault(x => x.Id == id)!;
        }

        /// <summary>
        /// Offers only the modes that MuxTapPoolMode allows for the major database version and
        /// selects the current mode; if it is not offered the selection stays null, and UpdateData
        /// then keeps the old mode.
        /// </summary>
        private void FillDrpTapPoolMode()
        {
            DrpMode = null!;
            ModeItems.Clear();

            foreach (TapPoolModeEnum modeType in MuxTapPoolMode.GetAvailableModes(DataLoaderFactory.Instance.GetMajorVersion()))
            {
                ModeItems.Add(new SelectorItem(Util.EnumTranslate(modeType), (int)modeType));
            }

            DrpMode = ModeItems.FirstOrDefault(x => x.Id == (int)cloneTapPool.Mode)!;
        }

        /// <summary>
        /// Builds the legacy pool-group list from all TAP_POOL articles: entry 0 means not
        /// assigned, grouped articles are merged per group id, and ungrouped articles appear as
        /// candidates for a new group.
        /// </summary>
        private void FillZapfpoolGruppe()
        {
            DrpZapfpoolGruppe = null!;
            ZapfpoolGruppeItems.Clear();
            // Id 0 is reserved for not assigned; it is also the group id that ungrouped articles
            // carry.
            List<SelectorItem> items = [new SelectorItem(Ausgabetexte.NotAssigned, 0)];

            var ugl = drinkArticleCtl.GetReservoir().GetSmartProducts().Where(x => x.Type == DrinkArticleTypeEnum.TAP_POOL).ToList();
            // alle Gruppen
            foreach (DrinkArticle rs in ugl.Where(x => x.GroupId_obsolete != 0 && x.GroupId_obsolete != int.MinValue))
            {
                // Articles that share a group id become one entry whose text lists every name.
                // Example: group 4 with articles A and B shows "A, B".
                SelectorItem? sl = items.FirstOrDefault(x => x.Id == rs.GroupId_obsolete);
                if (sl == null)
                    items.Add(new SelectorItem(rs.Name, rs.GroupId_obsolete) { Tag = null });
                else
                    sl.Text += ", " + rs.Name;

                // Tracks the highest group id so UpdateData can form a new group as actMaxGroupId
                // + 1.
                if (rs.GroupId_obsolete > actMaxGroupId) actMaxGroupId = rs.GroupId_obsolete;
            }
            // nur Gruppe - die Artikel ist nicht in der Gruppe - Ausnahme bei Anlegen Tap Pool
            // Gruppe des Zapfartikels kommt von der Maske und ist deswegen -n
            foreach (DrinkArticle rs in ugl.Where(x => (x.GroupId_obsolete == 0 || x.GroupId_obsolete == int.MinValue) &&
                cloneTapPool.DrinkArticle != null && x.Id != cloneTapPool.DrinkArticle.Id))
            {
                // Ungrouped articles get the negated article id so they cannot collide with
                // positive group ids, and the article in Tag marks them as "form a new group with
                // this one". The pool's own article is left out, and none are added when the pool
                // has no article.
                items.Add(new SelectorItem(rs.Name, -1 * rs.Id) { Tag = rs });
            }
            foreach (SelectorItem rsl in items)
            {
                ZapfpoolGruppeItems.Add(rsl);
            }
            // Pools without an article have no group to select; the not-assigned fallback below
            // covers them.
            if (cloneTapPool.DrinkArticle != null)
            { // für Kellnerschloß ohne Drink Artikel
                DrpZapfpoolGruppe = ZapfpoolGruppeItems.FirstOrDefault(x => x.Id == cloneTapPool.DrinkArticle.GroupId_obsolete)!;
            }
            if (DrpZapfpoolGruppe == null)
            { // ohne Zuordnung für neu
                // A pool whose group id is int.MinValue, or one not in the list, ends up on not
                // assigned.
                DrpZapfpoolGruppe = ZapfpoolGruppeItems.First(x => x.Id == 0);
            }
        }

        /// <summary>
        /// Lists the flow counters of the pool with their CAN address written as bus id and number,
        /// for example 2.15; null entries are skipped.
        /// </summary>
        private void FillGridFlowCounter()
        {
            FlowCounters.Clear();
            foreach (FlowCounter flowCounter in tapLayoutCtl.GetFlowCounters(cloneTapPool).Where(f => f != null))
            {
                FlowCounters.Add(new TapPoolGeraetZeile(
                    flowCounter.Name,
                    flowCounter.DisplayMemberType,
                    $"{flowCounter.BusId}.{flowCounter.Number}"));
            }
        }

        private void FillGridValve()
        {
            Valves.Clear();
            foreach (Valve valve in tapLayoutCtl.GetValves(cloneTapPool).Where(v => v != null))
            {
                Valves.Add(new TapPoolGeraetZeile(
                    valve.Name,
                    Util.EnumTranslate(valve.Type),
                    $"{valve.BusId}.{valve.Number}"));
            }
        }

        /// <summary>
        /// For each key, the min and max amounts are computed from its amount and the pool's
        /// tolerance values. These values come from cloneTapPool, so unsaved edits in the tolerance
        /// fields are not reflected until UpdateData has run.
        /// </summary>
        private void FillGridKeys()
        {
            ProductKeys.Clear();
            foreach (Key key in keyCtl.GetKeys(cloneTapPool, dedicatedArticleCtl.GetReservoir()))
            {
                // Element 0 fills the Min column and element 1 the Max column.
                var minMaxAmount = tapPoolCtl.GetMinMaxAmount(key.Amount,
                    cloneTapPool.OverToleranceMl,
                    cloneTapPool.OverToleranceMaxMl,
                    cloneTapPool.OverToleranceRangePercent);

                ProductKeys.Add(new TapPoolTasteZeile(
                    key.GetKeyExtendesDescription(),
                    Util.EnumTranslate(key.Type),
                    key.Amount.ToString(),
                    key.Pieces.ToString(),
                    minMaxAmount[0].ToString(),
                    minMaxAmount[1].ToString()));
            }
        }

        /// <summary>
        /// Selecting the enlarged table again returns to the overview. Example: Zoom 2 and table 2
        /// gives 0; Zoom 2 and table 1 gives 1.
        /// </summary>
        public void ZoomUmschalten(int tabelle)
        {
            Zoom = Zoom == tabelle ? 0 : tabelle;
        }

        /// <summary>
        /// Parses the three minute fields into their RangeValues and picks the unit text from the
        /// parsed values.
        /// </summary>
        private void UpdateInfoTexte()
        {
            // Null fields are skipped so the range values keep what LoadData set before display.
            if (NmPoolDebitConversionMinutes != null)
                PoolDebitConversionMinutes.SetValue(NmPoolDebitConversionMinutes);
            if (NmPoolSettleMinutes != null)
                PoolSettleMinutes.SetValue(NmPoolSettleMinutes);
            if (NmMinusCreditDeleteMinutes != null)
                MinusCreditDeleteMinutes.SetValue(NmMinusCreditDeleteMinutes);

            LblPoolDebitConversionMinutesInfo = GetLblText(PoolDebitConversionMinutes, Ausgabetexte.Immediately);
            LblMinutes01 = GetLblText(PoolSettleMinutes, Ausgabetexte.Immediately);
            // With expiry switched off the label reads "no delete", whatever the minutes field
            // holds.
            LblMinusCreditDeleteMinutesInfo = ChkMinusCreditDeleteMinutes ? GetLblText(MinusCreditDeleteMinutes, Ausgabetexte.Immediately) : Ausgabetexte.NoDelete;
        }

        /// <summary>
        /// Zero reads as the given text, such as "immediately"; any other value shows the minutes
        /// unit.
        /// </summary>
        private static string GetLblText(RangeValue wert, string stringIfZero)
        {
            return wert.Value == 0 ? stringIfZero : Ausgabetexte.Minutes;
        }

        /// <summary>
        /// Copies every form value into cloneTapPool; DataChanged, SaveData and
        /// BtnNewDrinkarticleIdAsync all call it before working with the clone.
        /// </summary>
        protected override void UpdateData()
        {
            if (cloneTapPool == null) return;

            // Each SetValue parses the text into its RangeValue and returns the value stored in
            // the pool.
            cloneTapPool.OverToleranceMl = OverToleranceMl.SetValue(NmOverToleranceMl);
            cloneTapPool.OverToleranceRangePercent = OverToleranceRangePercent.SetValue(NmOverToleranceRangePercent);
            cloneTapPool.OverToleranceMaxMl = OverToleranceMaxMl.SetValue(NmOverToleranceMaxMl);
            cloneTapPool.OutputPercentage = OutputPercentage.SetValue(NmOutputPercentage);
            cloneTapPool.DrawPauseSeconds = DrawPauseSeconds.SetValue(NmDrawPauseSeconds);
            cloneTapPool.DrawBreakSeconds = DrawBreakSeconds.SetValue(NmDrawBreakSeconds);
            cloneTapPool.MinAmountMl = MinAmountMl.SetValue(NmMinAmountMl);
            cloneTapPool.PreDrawAllowed = ChkbxPreDrawAllowed;
            cloneTapPool.SinglePortionDelayMs = SinglePortionDelayMs.SetValue(NmSinglePortionDelayMs);
            if (cloneTapPool.DrinkArticle != null)
            {
                cloneTapPool.DrinkArticle.Name = Text(EdtDescription, cloneTapPool.DrinkArticle.Name);
                // A beverage group is assigned only when the field is visible and a real group
                // with Id > 0 is selected; otherwise the placeholder is stored.
                cloneTapPool.DrinkArticle.DrinkArticleGroup = BeverageGroupVisible && DrpBeverageGroup is { Id: > 0 } ? DrpBeverageGroup : SysPlaceholder.NoDrinkArticleGroup;
            }

            cloneTapPool.UseGlobalSettings = ChkbxUseGlobalSettings;
            cloneTapPool.MinusCreditDeleteMinutes = MinusCreditDeleteMinutes.SetValue(NmMinusCreditDeleteMinutes);
            cloneTapPool.PoolSettleMinutes = PoolSettleMinutes.SetValue(NmPoolSettleMinutes);
            cloneTapPool.PoolDebitConversionMinutes = PoolDebitConversionMinutes.SetValue(NmPoolDebitConversionMinutes);

            cloneTapPool.BreakfastAllowed = ChkbxBreakfastAllowed;
            cloneTapPool.StaffAllowed = ChkbxStaffAllowed;

            // Runs after the minutes were stored above, so an unchecked expiry box always
            // overrides them with int.MinValue.
            if (!ChkMinusCreditDeleteMinutes)
            {
                cloneTapPool.MinusCreditDeleteMinutes = int.MinValue;
            }

            // Selecting an ordinary group entry stores its id, and 0 clears the group. Selecting
            // an ungrouped article entry (Tag set) gives a new id one higher than any seen.
            // Example: groups 3 and 5 exist, so the article gets 6.
            if (tapBeverageGroupVisible && cloneTapPool.DrinkArticle != null && DrpZapfpoolGruppe != null)
            {
                cloneTapPool.DrinkArticle.GroupId_obsolete = DrpZapfpoolGruppe.Tag == null ? DrpZapfpoolGruppe.Id : actMaxGroupId + 1;
            }

            if (DrpMode != null)
            {
                cloneTapPool.Mode = (TapPoolModeEnum)DrpMode.Id;
            }

            // With nothing selected, the lock assignment is reset to an unknown lock type with
            // number 0 in the pool's module.
            if (DrpDisplaysAndMainLocks != null)
            {
                cloneTapPool.SetLockDisplayLock(DrpDisplaysAndMainLocks);
            }
            else
            {
                cloneTapPool.SetLockDisplayLock(cloneTapPool.ModuleNr, LockTypeEnum.LOCK_TYPE_UNKNOWN, 0);
            }

            // The selected id is looked up among the keys of the pool's module; the int.MinValue
            // sentinel stands for not assigned.
            int billable = DrpBillableKey?.Id ?? int.MinValue;
            cloneTapPool.SetBillableKey(keyCtl.GetReservoir().GetSmartProducts(cloneTapPool.ModuleNr).Find(x => x.Id == billable));

            // Inverts the checkbox back; see DisplayData.
            cloneTapPool.SecurityStop = !ChkbxSecurityStop;
            cloneTapPool.EnableImmediately = ChkbxEnableImmediately;
        }

        /// <summary>
        /// Not side-effect free: UpdateData writes the form into cloneTapPool before the deep
        /// comparison with the baseline.
        /// </summary>
        public override bool DataChanged()
        {
            if (cloneTapPool == null) return false;

            UpdateData();
            return !cloneTapPool.EqualsDeep(oldTapPool);
        }

        /// <summary>
        /// With no pool loaded there is nothing to reject, so the form counts as valid.
        /// </summary>
        protected override bool DataValid() => cloneTapPool == null || DataValid(cloneTapPool, false, true);

        /// <summary>
        /// Validates and stores the pool, then re-reads it from the reservoir so the rest of the
        /// mask works with the stored version.
        /// </summary>
        public override bool SaveData()
        {
            UpdateData();
            if (cloneTapPool == null || !DataValid()) return false;

            bool ok;
            if (NeuAnlageModus)
                ok = tapPoolCtl.Insert(cloneTapPool, cloneTapPool.DrinkArticle);
            else
            {
                // On legacy databases, an ungrouped article picked in the group dropdown is passed
                // along so the update can include it in the new group.
                DrinkArticle? aa = tapBeverageGroupVisible ? DrpZapfpoolGruppe?.Tag as DrinkArticle : null;
                ok = tapPoolCtl.UpdateWithDrinkArticle(cloneTapPool, aa);
            }

            if (!ok) return false;

            // The reservoir copy is read back so popup callers, the new tile and the preset get
            // the stored pool instead of the edited clone.
            var rs = tapPoolCtl.GetReservoir().GetSmartProduct(cloneTapPool.DBKey, true);

            // Popups close with the stored pool as their result and skip the tile and mask
            // updates.
            if (PopupMode)
            {
                PopupBeenden(rs);
                return true;
            }

            // After creating, the mask returns to edit mode with no pool loaded, adds a tile for
            // the new pool and keeps it as the preset for the next new entry.
            if (NeuAnlageModus)
            {
                cloneTapPool = null;
                SetNewEditMode(false);
                Menue?.NeueKachel(rs);
                FormConnector.SetSmartProductPreset(rs);
            }
            else
            {
                FormConnector.Update(rs);
                ResetData();
            }
            return true;
        }

        /// <summary>
        /// Needs a known connector and a loaded pool; deletion runs only after the user confirms
        /// and the controller reports success.
        /// </summary>
        protected override async Task DeleteDataAsync()
        {
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneTapPool == null) return;

            if (await FormUtils.AskDeleteAsync(Ausgabetexte.TapPool, tapPoolCtl, cloneTapPool) && tapPoolCtl.Delete(cloneTapPool, null))
            {
                cloneTapPool = null;
                // If no tile could be removed, the mask still shows the deleted pool, so the panel
                // and footer are cleared here.
                if (Menue == null || !Menue.EntferneKachel(FormConnector))
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, NeuAnlageModus);
                }
                DatenGespeichertMelden();
            }
        }

        /// <summary>
        /// Lets the user pick a display-module CAN node and assigns a lock built from it; the
        /// dropdown is refilled even when the popup is cancelled.
        /// </summary>
        public async Task CmdAddKellnerschlossAsync()
        {
            if (cloneTapPool == null) return;

            var behaelter = await UcCanNodeViewModel.PopupAsync([CircuitBoardEnum.DISPLAY_MODULE]);
            if (behaelter != null && await TaltanorPopupFenster.ZeigeAsync(behaelter, Ausgabetexte.Display))
            {
                cloneTapPool.SetLockDisplayLock(GetDataLoader().GetLockDisplayLockCtl().CreateLockDisplayLock(behaelter.PopupErgebnis as CanNode));
            }
            // Refilled from the pool, so a newly created lock appears and is selected.
            DrpDisplaysAndMainLocks = DropDownUtils.FillDrpDisplaysAndMainLocks(cloneTapPool.ModuleNr, DisplaysAndMainLocks, cloneTapPool.LockDisplayLock, lockCtl, canDisplayCtl, false, false);
        }

        /// <summary>
        /// Opens the group editor for the article's current group, keyed by module 0 and group id,
        /// and then reloads the group list so renames or new groups show.
        /// </summary>
        public async Task CmdEdtBeverageGroupAsync()
        {
            if (cloneTapPool?.DrinkArticle == null) return;
            await TaltanorPopupFenster.ZeigeAsync(new UcDrinkArticleGroupViewModel(FormConnectorEnum.DRINK_ARTICLE_BEVERAGE_GROUP, new DBKey(0, cloneTapPool.DrinkArticle.DrinkArticleGroup.Id)), Ausgabetexte.BeverageGroup);
            FillDrpBeverageGroup();
        }

        /// <summary>
        /// Gives the pool a fresh drink article: a new TAP_POOL article, or a copy of the current
        /// one, inserted and saved right away.
        /// </summary>
        public async Task BtnNewDrinkarticleIdAsync()
        {
            if (cloneTapPool == null) return;

            DrinkArticle? actDrinkArticle = cloneTapPool.DrinkArticle;
            if (await Dialog.ZeigeAsync(V2Texte.MK_ZapfpoolNeueArtikelId, Ausgabetexte.Question, DialogKnoepfe.JaNein) != DialogErgebnis.Ja)
                return;

            // Unsaved edits would be lost or mixed into the new article, so the user is asked to
            // save first; DataChanged also copies the form into the clone.
            if (DataChanged())
            {
                await FormUtils.ShowInfoAsync(V2Texte.MK_ZapfpoolErstSpeichern);
                return;
            }

            if (!DataValid()) return;

            DrinkArticle newDrinkArticle;
            if (actDrinkArticle == null)
            {
                newDrinkArticle = new DrinkArticle { Name = "Tap Pool" };
                newDrinkArticle.SetType(DrinkArticleTypeEnum.TAP_POOL);
            }
            else
            {
                // The copy's name gets the active module number appended. Example: "Pils" in
                // module 3 becomes "Pils (3)".
                newDrinkArticle = DrinkArticle.Clone(actDrinkArticle);
                newDrinkArticle.Name = actDrinkArticle.Name + " (" + DataLoaderFactory.Instance.GetActiveModuleNr() + ")";
            }

            // int.MinValue as id before Insert, so the copy is not taken for the article it was
            // cloned from.
            newDrinkArticle.Id = int.MinValue;
            drinkArticleCtl.Insert(newDrinkArticle);
            cloneTapPool.SetDrinkArticle(newDrinkArticle);
            EdtDescription = newDrinkArticle.Name;
            SaveDataAndNotify();
        }

        /// <summary>
        /// Saves first so the gallery works on the stored article, then saves again after a
        /// possible image change.
        /// </summary>
        public async Task BtnSetImageAsync()
        {
            if (!DataValid()) return;
            SaveDataAndNotify();

            if (cloneTapPool?.DrinkArticle != null)
            {
                var bilderViewModel = new UcArticleImagesViewModel(cloneTapPool.DrinkArticle);
                await TaltanorPopupFenster.ZeigeAsync(bilderViewModel, Ausgabetexte.ImageUsed, FormConnectorEnum.ARTICLE_IMAGE_GALERY);

                if (bilderViewModel.BildGeaendert)
                {
                    if (cloneTapPool?.DrinkArticle != null)
                    {
                        // Only the image id is taken from the re-read article, so other values in
                        // the clone's article stay as they are.
                        DrinkArticle? refreshedArticle = GetDataLoader().GetDrinkArticleCtl().GetReservoir().GetSmartProduct(cloneTapPool.DrinkArticle.DBKey, true);
                        if (refreshedArticle != null)
                            cloneTapPool.DrinkArticle.ImageId = refreshedArticle.ImageId;
                        ArtikelBild = LadeBild(cloneTapPool.DrinkArticle);
                    }
                }
            }
            SaveDataAndNotify();
        }

        // ============================================================
        // Partielle Methoden fuer ObservableProperty-Aenderungen
        // ============================================================

        partial void OnDrpTapPoolArticlesChanged(DrinkArticle? value)
        {
            // Ignored while DisplayData runs, for a cleared selection, or when no pool is loaded.
            if (_anzeigen || value == null || cloneTapPool == null) return;
            EdtDescription = value.Name;
            // The pool gets a clone of the selected article, so later name or group edits do not
            // touch the list entry.
            cloneTapPool.SetDrinkArticle(DrinkArticle.Clone(value));
            ArtikelBild = LadeBild(cloneTapPool.DrinkArticle);
        }

        /// <summary>
        /// On mode changes from major version 49 on, the single-portion delay is adjusted through
        /// MuxTapPoolMode; changes made while loading are ignored.
        /// </summary>
        partial void OnDrpModeChanged(SelectorItem? value)
        {
            if (loadDataActive || value == null || cloneTapPool == null) return;

            if (DataLoaderFactory.Instance.GetMajorVersion() < 49) return;

            cloneTapPool.Mode = (TapPoolModeEnum)value.Id;

            // Switching to single quantity remembers the delay currently entered and shows the
            // value MuxTapPoolMode derives for this mode from it.
            if (cloneTapPool.Mode == TapPoolModeEnum.SINGLE_QUANTITY)
            {
                oldSinglePortionDelayMs = SinglePortionDelayMs.SetValue(NmSinglePortionDelayMs);
                NmSinglePortionDelayMs = SinglePortionDelayMs.SetValue(MuxTapPoolMode.GetSinglePortionDelayMs(cloneTapPool.Mode, oldSinglePortionDelayMs)).ToString();
            }
            else
            {
                // For other modes the entered delay is kept unless it is 0; then a value derived
                // from the remembered delay replaces it and becomes the new remembered value.
                SinglePortionDelayMs.SetValue(NmSinglePortionDelayMs);

                if (SinglePortionDelayMs.Value == 0)
                {
                    oldSinglePortionDelayMs = MuxTapPoolMode.GetSinglePortionDelayMs(cloneTapPool.Mode, oldSinglePortionDelayMs);
                    NmSinglePortionDelayMs = SinglePortionDelayMs.SetValue(oldSinglePortionDelayMs).ToString();
                }

            }
        }

        /// <summary>
        /// EinzelWerteVisible and LblYesNo are computed from this box, so both are re-announced.
        /// </summary>
        partial void OnChkbxUseGlobalSettingsChanged(bool value)
        {
            OnPropertyChanged(nameof(EinzelWerteVisible));
            OnPropertyChanged(nameof(LblYesNo));
        }

        /// <summary>
        /// Any change to the expiry box or to one of the minute fields reparses the minutes and
        /// refreshes the info labels.
        /// </summary>
        partial void OnChkMinusCreditDeleteMinutesChanged(bool value)
        {
            UpdateInfoTexte();
        }

        partial void OnNmMinusCreditDeleteMinutesChanged(string? value)
        {
            UpdateInfoTexte();
        }

        partial void OnNmPoolSettleMinutesChanged(string? value)
        {
            UpdateInfoTexte();
        }

        partial void OnNmPoolDebitConversionMinutesChanged(string? value)
        {
            UpdateInfoTexte();
        }

        /// <summary>
        /// All size and visibility properties of the tables are computed from Zoom, so each is
        /// re-announced; SetNewEditMode calls this too, because they also depend on
        /// TabellenVisible.
        /// </summary>
        partial void OnZoomChanged(int value)
        {
            string[] felder =
            [
                nameof(FlowCounterVisible), nameof(ValvesVisible), nameof(ProductKeysVisible),
                nameof(TabellenBeschriftungVisible), nameof(LblGridZoomInfoVisible), nameof(LblGridZoomInfo),
                nameof(FlowCounterHoehe), nameof(ValvesHoehe), nameof(ProductKeysHoehe),
                nameof(FlowCounterBreite), nameof(ValvesBreite), nameof(ProductKeysBreite)
            ];
            foreach (var feld in felder) OnPropertyChanged(feld);
        }
    }
}
