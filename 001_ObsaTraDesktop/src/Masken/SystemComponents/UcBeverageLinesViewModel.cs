/*
 * Backs the beverage-line screen. It loads tap layouts for the active module, or for all modules,
 * and wraps each one in a BeverageLine. It filters them by category checkboxes and search text,
 * sorts them and exposes them as LeitungsZeile rows. Grid actions (double click, Enter, Space,
 * context menu) go through GetCellObject, which decides whether a line's valve, flow counter,
 * empty indicator, tap pool or drink article group is selected, created, edited, removed or
 * deleted; each successful change is saved at once and the grid reloaded. A separate panel builds
 * NewBeverageLine, which SaveData validates and stores, and the _fuellen flag keeps programmatic
 * updates from triggering validation or rebuilding that panel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Domain;
using ObsaTra.Model.Export;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static ObsaTra.Desktop.Masken.Auswahl.FrmSelectSmartProduct;
using Data = ObsaTra.Model.Data;
using DataLoaderFactory = ObsaTra.DataManager.DataLoaderFactory;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcBeverageLinesViewModel : MaskeViewModel
    {
        /// <summary>
        /// Column indexes of the grid, used by the view and by every cell method here;
        /// SortSchluessel is indexed by these values, so their order has to match it entry for
        /// entry.
        /// </summary>
        public const int ciModuleNr = 0;
        public const int ciName = 1;
        public const int ciType = 2;
        public const int ciValveGroup = 3;
        public const int ciValve = 4;
        public const int ciFlowCounter = 5;
        public const int ciEmptyIndicator = 6;
        public const int ciTapPool = 7;
        public const int ciDrinkArticleGroup = 8;
        public const int ciLineLength = 9;
        public const int ciLineDiameter = 10;
        public const int ciVolume = 11;
        public const int ciDeleteBeverageLine = 12;
        public const int ciDuplicateBeverageLine = 13;
        /// <summary>
        /// Equals the fourteen column indexes 0 to 13 and the fourteen entries of SortSchluessel.
        /// </summary>
        private const int AnzahlSpalten = 14;

        /// <summary>
        /// Property names of BeverageLine used as sort keys; the default branch of SortData reads
        /// them by reflection, so each one must name an existing public property.
        /// </summary>
        private const string spModulNr = nameof(BeverageLine.ModulNrDescription);
        private const string spName = nameof(BeverageLine.Name);
        private const string spType = nameof(BeverageLine.TypeDescription);
        private const string spValveGroup = nameof(BeverageLine.ValveGroupDescription);
        private const string spValve = nameof(BeverageLine.ValveDescription);
        private const string spFlowCounter = nameof(BeverageLine.FlowCounterDescription);
        private const string spEmptyIndicator = nameof(BeverageLine.EmptyIndicatorDescription);
        private const string spTapPool = nameof(BeverageLine.TapPoolDescription);
        private const string spDrinkArticleGroup = nameof(BeverageLine.DrinkArticleGroup);
        private const string spLineLength = nameof(BeverageLine.LineLengthDescription);
        private const string spLineDiameter = nameof(BeverageLine.LineDiameterMm10Description);
        private const string spVolume = nameof(BeverageLine.VolumeLiterDescription);

        /// <summary>
        /// One sort key per column index, so SortSchluessel[ciVolume] is spVolume; the two trailing
        /// "cImg" entries belong to the delete and duplicate columns and make SortData keep the
        /// loaded order.
        /// </summary>
        private static readonly string[] SortSchluessel =
            [spModulNr, spName, spType, spValveGroup, spValve, spFlowCounter, spEmptyIndicator, spTapPool, spDrinkArticleGroup, spLineLength, spLineDiameter, spVolume, "cImg", "cImg"];

        private static readonly int[] validEditCi = [ciValve, ciFlowCounter, ciEmptyIndicator, ciTapPool, ciDrinkArticleGroup];
        /// <summary>
        /// Columns for which KontextmenueVorbereiten may return true; the name, module, volume,
        /// geometry, delete and duplicate columns never get a context menu.
        /// </summary>
        private static readonly HashSet<int> validColumnMenueIndexes = [ciValve, ciFlowCounter, ciEmptyIndicator, ciTapPool, ciDrinkArticleGroup, ciValveGroup, ciType];

        /// <summary>
        /// Taken from the data loader in the constructor; the non-"show all" branch of
        /// LoadBeverageLines and FillFlowCounters read from it.
        /// </summary>
        private readonly TapLayoutCtl tapLayoutCtl;
        private readonly BeverageLinesCtl beverageLinesCtl;

        /// <summary>
        /// Validators shared by all rows; ValidateCell uses the element validators for a single
        /// column, and the line validator feeds the header messages.
        /// </summary>
        private readonly BeverageLineValidator beverageLineValidator = new();
        private readonly ValveValidator valveValidator = new();
        private readonly FlowCounterValidator flowCounterValidator = new();
        private readonly EmptyIndicatorValidator emptyIndicatorValidator = new();
        private readonly TapPoolValidator tapPoolValidator = new();
        private readonly TapLayoutValidator tapLayoutValidator = new();


        /// <summary>
        /// All lines that passed the category filter; ZeilenAnzeigen derives the visible rows from
        /// it, and the count text is taken from it.
        /// </summary>
        private List<BeverageLine> BeverageLines = [];

        /// <summary>
        /// The rows bound to the grid, rebuilt completely by ZeilenAnzeigen in sort and search
        /// order.
        /// </summary>
        public ObservableCollection<LeitungsZeile> Zeilen { get; } = new ObservableCollection<LeitungsZeile>();
        /// <summary>
        /// Current sort key; the screen starts sorted by valve group, ascending.
        /// </summary>
        private string spActSort = spValveGroup;
        private bool sortAscending = true;
        /// <summary>
        /// True while rows or radio buttons are being filled programmatically;
        /// OnAktuelleZeileChanged and the radio button hooks return early while it is set.
        /// </summary>
        private bool _fuellen;

        /// <summary>
        /// The generated ChkShowAll and category properties call FilterGeaendert on change, which
        /// reloads the lines from the data source.
        /// </summary>
        [ObservableProperty] private bool _chkShowAll;
        [ObservableProperty] private bool _chkTapPool = true;
        [ObservableProperty] private bool _chkMainIngedient = true;
        [ObservableProperty] private bool _chkAddition = true;
        /// <summary>
        /// Filters rows case-insensitively against each row's SuchText without reloading data.
        /// </summary>
        [ObservableProperty] private string _searchTextBox = "";
        /// <summary>
        /// Selected row; a user change triggers revalidation of that line and refreshes the header
        /// messages.
        /// </summary>
        [ObservableProperty] private LeitungsZeile _aktuelleZeile;
        /// <summary>
        /// Hidden only when lines are loaded but the search text matches none of them.
        /// </summary>
        [ObservableProperty] private bool _gridVisible = true;
        /// <summary>
        /// Visibility of the new-entry panel, switched together with the footer buttons by
        /// SetNewEntryMode.
        /// </summary>
        [ObservableProperty] private bool _pnlNewBevarageLineVisible;
        /// <summary>
        /// Radio buttons for the type of a new line; at most one is set by SetRdbtnType, and
        /// GetSelectedTapLayout reads them back in a fixed order.
        /// </summary>
        [ObservableProperty] private bool _rdbtnMainIndegient;
        [ObservableProperty] private bool _rdbtnAdditionDosed;
        [ObservableProperty] private bool _rdbtnAdditionManual;
        [ObservableProperty] private bool _rdbtnTapPool;
        [ObservableProperty] private bool _rdbtnTap;

        /// <summary>
        /// Text shown next to the add-valve button, describing the valve attached to
        /// NewBeverageLine.
        /// </summary>
        [ObservableProperty] private string _lblAddValve = "";
        /// <summary>
        /// Grid row positions and visibility of the controls in the new-entry panel;
        /// SetNewBeveragesLine rearranges them per line type.
        /// </summary>
        [ObservableProperty] private int _rowValve;
        [ObservableProperty] private int _rowTapPool = 3;
        [ObservableProperty] private int _rowFlowCounter = 1;
        [ObservableProperty] private int _rowEmptyIndicator = 2;
        [ObservableProperty] private bool _valveVisible = true;
        [ObservableProperty] private bool _tapPoolVisible;
        [ObservableProperty] private bool _flowCounterVisible = true;
        [ObservableProperty] private bool _emptyIndicatorVisible = true;
        [ObservableProperty] private bool _drinkArticleGroupVisible;
        [ObservableProperty] private bool _lineGeometryVisible;
        /// <summary>
        /// The drink article group column needs data major version 65 or higher, and the line
        /// geometry columns need 66 or higher.
        /// </summary>
        public bool SpalteDrinkArticleGroupVisible => GetDataLoader().GetMajorVersion() >= 65;
        public bool SpalteGeometrieVisible => GetDataLoader().GetMajorVersion() >= 66;

        /// <summary>
        /// Combo selections are typed as object because the item lists mix plain text entries with
        /// data objects; the change hooks copy only real data objects into NewBeverageLine.
        /// </summary>
        [ObservableProperty] private object _cmbxFlowCounter;
        public ObservableCollection<object> FlowCounterItems { get; } = [];
        [ObservableProperty] private object _cmbxEmptyIndicator;
        public ObservableCollection<object> EmptyIndicatorItems { get; } = [];
        [ObservableProperty] private object _cmbxTapPool;
        public ObservableCollection<object> TapPoolItems { get; } = [];
        /// <summary>
        /// Drink article group of the new line; it is written into NewBeverageLine.MixArticle only
        /// when that article exists.
        /// </summary>
        [ObservableProperty] private Data.DrinkArticleGroup _cmbxDrinkArticleGroup;
        public ObservableCollection<Data.DrinkArticleGroup> DrinkArticleGroupItems { get; } = [];
        /// <summary>
        /// Raw text of the new line's length and diameter, parsed by ApplyNewLineGeometry only when
        /// saving.
        /// </summary>
        [ObservableProperty] private string _txtLineLength;
        [ObservableProperty] private string _txtLineDiameter;
        /// <summary>
        /// Enable flags for the context menu entries, all reset by KontextmenueVorbereiten before
        /// each use.
        /// </summary>
        [ObservableProperty] private bool _menuNewEnabled;
        [ObservableProperty] private bool _menuSelectEnabled;
        [ObservableProperty] private bool _menuEditEnabled;
        [ObservableProperty] private bool _menuRemoveEnabled;
        [ObservableProperty] private bool _menuDeleteEnabled;
        [ObservableProperty] private bool _menuConvertEnabled;
        /// <summary>
        /// Pfad vom Datei-Dialog (indirekter Export); null = interner Dialog.
        /// </summary>
        public string ExportZiel { get; set; }

        /// <summary>
        /// Für indirekten Export: Datei wählen, null = Abbruch.
        /// </summary>
        public Func<Task<string>> ExportDateiWaehlen { get; set; }

        /// <summary>
        /// The footer offers save, cancel and delete; SetNewEntryMode decides which of them are
        /// visible.
        /// </summary>
        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        /// <summary>
        /// Type of the last line saved in new-entry mode, used to preselect the radio button for
        /// the next new line.
        /// </summary>
        private TapLayoutTypeEnum lastTapLayoutTypeEnum = TapLayoutTypeEnum.MIX_MAIN_INGEDIENT;
        /// <summary>
        /// Line being built in the new-entry panel; it is replaced by a fresh instance for the
        /// active module each time AddNewEntryAsync runs.
        /// </summary>
        private BeverageLine NewBeverageLine;
        /// <summary>
        /// Column index of the last header click; a second click on the same index reverses the
        /// sort direction.
        /// </summary>
        private int previousIndex = 0;
        /// <summary>
        /// Last line saved in new-entry mode; AddValveAsync copies its MixValveGroupId into lines
        /// that get a new valve.
        /// </summary>
        private BeverageLine lastPreset;

        /// <summary>
        /// Localized captions for the radio buttons, checkboxes, labels and buttons of the screen.
        /// </summary>
        public string RdbtnMainIndegientText => Util.EnumTranslate(TapLayoutTypeEnum.MIX_MAIN_INGEDIENT);
        public string RdbtnAdditionDosedText => Util.EnumTranslate(TapLayoutTypeEnum.MIX_ADDITION_DOSED);
        public string RdbtnAdditionManualText => Util.EnumTranslate(TapLayoutTypeEnum.MIX_ADDITION_MANUAL);
        public string RdbtnTapText => Util.EnumTranslate(TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT);
        public string RdbtnTapPoolText => Ausgabetexte.TapPool;
        public string BtnAddValveText => Ausgabetexte.Valve;
        public string BtnAddEmptyIndicatorText => Ausgabetexte.EmptyIndicator;
        public string BtnAddFlowCounterText => Ausgabetexte.FlowCounter;
        public string BtnAddTapPoolText => Ausgabetexte.TapPool;
        public string ChkShowAllText => $"{Ausgabetexte.All} {Ausgabetexte.MN_mniModule}";
        public string ChkTapPoolText => Ausgabetexte.TapPool;
        public string ChkAdditionText => Ausgabetexte.MixSequenceAdd;
        public string ChkMainIngedientText => Ausgabetexte.TapLayoutTypeEnum_MIX_MAIN_INGEDIENT;
        public string LblDrinkArticleGroup => Ausgabetexte.DrinkArticleGroupEnum_POOL;
        public string LblLineLength => Ausgabetexte.LineLengthMm;
        public string LblLineDiameter => Ausgabetexte.LineDiameterMm10;
        public string BtnExportText => Ausgabetexte.Export;
      
        /// <summary>
        /// Localized column headers, in the same order as the column index constants.
        /// </summary>
        public string HdrModul => Ausgabetexte.Modul;
        public string HdrName => Ausgabetexte.BeverageLine;
        public string HdrTyp => Ausgabetexte.Typ;
        public string HdrValveGroup => Ausgabetexte.ValveGroup;
        public string HdrValve => Ausgabetexte.Valve;
        public string HdrFlowCounter => Ausgabetexte.FlowCounter;
        public string HdrEmptyIndicator => Ausgabetexte.EmptyIndicator;
        public string HdrTapPool => Ausgabetexte.TapPool;
        public string HdrDrinkArticleGroup => Ausgabetexte.DrinkArticleGroupEnum_POOL;
        public string HdrLineLength => Ausgabetexte.LineLengthMm;
        public string HdrLineDiameter => Ausgabetexte.LineDiameterMm10;
        public string HdrVolume => Ausgabetexte.VolumeLiter;
        public string HdrDelete => Ausgabetexte.Delete;
        public string HdrDuplicate => V2Texte.MK_SpalteDuplizieren;

        /// <summary>
        /// Captions of the context menu entries; the action keys passed to MenuAsync are fixed
        /// German strings, not these texts.
        /// </summary>
        public string MenuNew => Ausgabetexte.New;
        public string MenuSelect => Ausgabetexte.Select;
        public string MenuEdit => Ausgabetexte.Edit;
        public string MenuRemove => Ausgabetexte.Remove;
        public string MenuDelete => Ausgabetexte.Delete;
        public string MenuConvert => Ausgabetexte.ConvertToManualTap;

        /// <summary>
        /// Image name for the convert menu entry, taken from the manual tap type.
        /// </summary>
        public string MenuConvertBild => MuxBeverageLine.GetResourcesImageName(TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT);

        /// <summary>
        /// Ties the screen to the tap layout controller of the current data loader and prepares an
        /// empty new line for the active module.
        /// </summary>
        public UcBeverageLinesViewModel()
        {
            tapLayoutCtl = GetDataLoader().GetTapLayoutCtl();
            beverageLinesCtl = new BeverageLinesCtl();
            NewBeverageLine = new BeverageLine(GetActModuleNr());
        }

        /// <summary>
        /// Switches between the grid and the new-entry panel by toggling the base footer flags:
        /// save, duplicate and template appear only in new-entry mode, new appears only outside it,
        /// cancel is always shown and delete is always hidden.
        /// </summary>
        private void SetNewEntryMode(bool newEntryMode)
        {
            NeuAnlageModus = newEntryMode;
            PnlNewBevarageLineVisible = newEntryMode;
            SpeichernSichtbar = newEntryMode;
            NeuSichtbar = !newEntryMode;
            // Cancel stays visible in both modes, while delete is hidden in both.
            AbbrechenSichtbar = true;
            LoeschenSichtbar = false;
            DuplikatSichtbar = newEntryMode;
            SpezialSichtbar = newEntryMode;
        }

        /// <summary>
        /// The special footer button of this screen applies a tap layout template.
        /// </summary>
        public override string SpezialText => Ausgabetexte.Template;
        public override string SpezialBild => "ApplyTemplate_32px";

        /// <summary>
        /// Shows the template dialog and then reloads everything, because the template may have
        /// changed the stored tap layouts.
        /// </summary>
        protected override async Task SpezialKlickAsync()
        {
            await UcTemplatePlayTapLayout.ZeigeAsync();
            ResetData();
        }

        /// <summary>
        /// Base mode handling runs first, then the local footer and panel flags are set on top of
        /// it.
        /// </summary>
        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);
            SetNewEntryMode(newEntryMode);
        }

        /// <summary>
        /// Drops the current list and reloads; LoadData returns null, so SetEditable receives no
        /// single product.
        /// </summary>
        public override void ResetData()
        {
            BeverageLines = new List<BeverageLine>();
            SetEditable(LoadData());
        }

        /// <summary>
        /// Leaves new-entry mode and refills the grid with the first row selected.
        /// </summary>
        protected override SmartProduct LoadData()
        {
            SetNewEntryMode(false);
            FillGrid();
            return null;
        }

        /// <summary>
        /// Has no body; edits on this screen are stored directly by SaveAndRefreshBeverageLine or
        /// SaveData.
        /// </summary>
        protected override void UpdateData()
        {

        }

        /// <summary>
        /// Refreshes the count text as a side effect and reports unsaved data only while the
        /// new-entry panel is open.
        /// </summary>
        public override bool DataChanged()
        {
            AnzahlText = Ausgabetexte.Count + " " + BeverageLines.Count;

            return NeuAnlageModus;
        }

        /// <summary>
        /// Order matters: validation first, then the typed geometry is copied into the tap layout,
        /// the line is stored, and ResetData closes the panel and reloads. Returns false without
        /// saving when validation reports an error.
        /// </summary>
        public override bool SaveData()
        {
            if (DataValid())
            {
                // Geometry is parsed only here, so text typed into the panel has no effect until
                // Save.
                ApplyNewLineGeometry();
                SaveBeverageLine(NewBeverageLine);
                ResetData();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts the panel's length text (in meters) and diameter text (in millimeters) into the
        /// stored units; below data major version 66 the geometry is left untouched.
        /// </summary>
        private void ApplyNewLineGeometry()
        {
            if (GetDataLoader().GetMajorVersion() < 66 || NewBeverageLine == null)
                return;

            // Text that TryParseGeometryInput rejects is stored as int.MinValue instead of a
            // converted length.
            NewBeverageLine.TapLayout.LineLengthMm = Data.TapLayout.TryParseGeometryInput(TxtLineLength, out double lengthMeters)
                ? Data.TapLayout.LineLengthMetersToMm(lengthMeters)
                : int.MinValue;
            NewBeverageLine.TapLayout.LineDiameterMm10 = Data.TapLayout.TryParseGeometryInput(TxtLineDiameter, out double diameterMm)
                ? Data.TapLayout.LineDiameterMmToMm10(diameterMm)
                : int.MinValue;
        }

        /// <summary>
        /// Used after every single-cell change: stores the line, then rebuilds the grid while
        /// keeping the selected line.
        /// </summary>
        private void SaveAndRefreshBeverageLine(BeverageLine beverageLine)
        {
            SaveBeverageLine(beverageLine);
            RefreshGridData();
        }

        /// <summary>
        /// Reloads and redisplays while keeping the selection. The previous line is located again
        /// with Equals, and AktuelleZeile becomes null if the line is no longer shown.
        /// </summary>
        private void RefreshGridData()
        {
            // Captured before the reload because Zeilen is cleared and refilled with new row
            // objects.
            var aktuelle = AktuelleZeile?.Leitung;

            BeverageLines = new List<BeverageLine>();
            LoadBeverageLines();
            ZeilenAnzeigen();

            if (aktuelle != null)
            {
                AktuelleZeile = Zeilen.FirstOrDefault(z => z.Leitung.Equals(aktuelle));
            }
        }

        /// <summary>
        /// Stores the line through the controller, then revalidates it so the header shows its
        /// current messages.
        /// </summary>
        private void SaveBeverageLine(BeverageLine beverageLine)
        {
            beverageLinesCtl.SaveBeverageLine(beverageLine);

            // Only lines saved from the new-entry panel become the preset for the next new line's
            // type and valve group.
            if (NeuAnlageModus)
            {
                this.lastPreset = this.NewBeverageLine;
                lastTapLayoutTypeEnum = NewBeverageLine.TapLayout.Type;
            }

            // Runs after saving, so header messages describe the stored state.
            beverageLine.Validate(beverageLineValidator);
            SetHeaderInfo(beverageLine.TaltanorMessageContainer, beverageLine.TapLayout);
        }

        /// <summary>
        /// Outside new-entry mode there is nothing to check, because cell edits are validated
        /// separately; in new-entry mode old messages are cleared first, so only errors from this
        /// run block saving.
        /// </summary>
        protected override bool DataValid()
        {
            if (NewBeverageLine == null)
                return false;

            if (NeuAnlageModus)
            {
                NewBeverageLine.TaltanorMessageContainer.Clear();
                beverageLineValidator.Validate(NewBeverageLine, NewBeverageLine.TaltanorMessageContainer);
                SetHeaderInfo(NewBeverageLine.TaltanorMessageContainer, NewBeverageLine.TapLayout);
                return !NewBeverageLine.TaltanorMessageContainer.HasError();
            }

            // Returns true for the grid mode even though NewBeverageLine is not checked there.
            return true;
        }

        /// <summary>
        /// Full refill that selects the first row, unlike RefreshGridData, which keeps the previous
        /// selection.
        /// </summary>
        private void FillGrid()
        {
            BeverageLines = new List<BeverageLine>();
            LoadBeverageLines();
            ZeilenAnzeigen();
            AktuelleZeile = Zeilen.FirstOrDefault();
        }

        /// <summary>
        /// ChkShowAll switches the source from the tap layout reservoir of the active module to the
        /// domain tap layouts queried with the active module number and true; both sources pass
        /// through the category filter.
        /// </summary>
        private void LoadBeverageLines()
        {
            BeverageLines.Clear();
            foreach (Data.TapLayout tapLayout in ChkShowAll
                ? GetDataLoader().GetDomainManager().GetDomainTapLayouts(GetActModuleNr(), true)
                : tapLayoutCtl.GetReservoir().GetSmartProducts(GetActModuleNr()))
            {
                AddCheckedBeverageLines(tapLayout);
            }

            AnzahlText = Ausgabetexte.Count + " " + BeverageLines.Count;
        }

        /// <summary>
        /// Keeps a tap layout only if its category checkbox is ticked: tap pool, main category or
        /// addition category. A layout in none of these categories is never shown.
        /// </summary>
        private void AddCheckedBeverageLines(Data.TapLayout item)
        {
            if ((item.Type == TapLayoutTypeEnum.TAP_POOL && ChkTapPool)
                || (MuxTaplayout.IsMainCategory(item.Type) && ChkMainIngedient)
                || (MuxTaplayout.IsAdditionCategory(item.Type) && ChkAddition))
            {
                var beverageLine = new BeverageLine(item);
                // Only lines of the active module are validated here, so lines of other modules
                // shown under "show all" carry no fresh messages.
                if (item.ModuleNr == DataLoaderFactory.Instance.GetActiveModuleNr())
                {
                    beverageLine.Validate(beverageLineValidator);
                }

                BeverageLines.Add(beverageLine);
            }
        }

        /// <summary>
        /// Rebuilds the rows from BeverageLines: it sorts, filters by the upper-cased search text,
        /// and numbers only the rows that are shown, so Formatieren gets 0, 1, 2, … without gaps.
        /// </summary>
        private void ZeilenAnzeigen()
        {
            // Set in try/finally so the selection hook stays suppressed while Clear and Add change
            // the collection, and is cleared even if sorting or formatting throws.
            _fuellen = true;
            try
            {
                Zeilen.Clear();
                // A null search text counts as empty, which shows every row.
                var suche = (SearchTextBox ?? "").ToUpper();
                var index = 0;
                foreach (BeverageLine beverageLine in SortData(BeverageLines, spActSort, sortAscending))
                {
                    var zeile = new LeitungsZeile(beverageLine, this);
                    if (suche.Length <= 0 || zeile.SuchText.ToUpper().Contains(suche))
                    {
                        zeile.Formatieren(index++);
                        Zeilen.Add(zeile);
                    }
                }

                // Example: 12 loaded lines and a search matching none gives 12 == 0 false and 0 >
                // 0 false, so the grid is hidden; with no lines loaded at all it stays visible.
                GridVisible = BeverageLines.Count == 0 || Zeilen.Count > 0;
            }
            finally
            {
                _fuellen = false;
            }
        }

        /// <summary>
        /// Header click handler: picks the sort key for column ci, toggles the direction only when
        /// the same column is clicked again, redisplays, and tries to keep the selected line,
        /// falling back to the first row.
        /// </summary>
        public void SpaltenkopfGeklickt(int ci)
        {
            // Clicking a different column keeps the current direction instead of resetting it to
            // ascending.
            if (ci == previousIndex)
            {
                sortAscending = !sortAscending;
            }
            // ci must be 0 to 13, because SortSchluessel has exactly fourteen entries.
            spActSort = SortSchluessel[ci];
            previousIndex = ci;
            var aktuelle = AktuelleZeile?.Leitung;
            ZeilenAnzeigen();

            // The line object is kept across the refill and matched with Equals, because the row
            // objects themselves are recreated.
            AktuelleZeile = aktuelle != null
                ? Zeilen.FirstOrDefault(z => z.Leitung.Equals(aktuelle)) ?? Zeilen.FirstOrDefault()
                : Zeilen.FirstOrDefault();
        }

        #region Properties

        /// <summary>
        /// Returns a new sorted list and also stores column as the current sort key. Valve group
        /// and module sort by their ids, the three CAN-addressed columns by CanAddressSortKey, and
        /// the image columns keep input order. All other keys are sorted by reflection on the named
        /// property.
        /// </summary>
        public List<BeverageLine> SortData(List<BeverageLine> list, string column, bool ascending)
        {
            // Callers only ever pass spActSort, so this assignment does not change the key in the
            // current calls.
            spActSort = column;
            List<BeverageLine> data;
            switch (spActSort)
            {
                case spValveGroup:
                {
                    data = ascending
                        ? list.OrderBy(x => x.MixValveGroupId).ToList()
                        : list.OrderByDescending(x => x.MixValveGroupId).ToList();
                    break;
                }
                case spValve:
                {
                    data = ascending
                        ? list.OrderBy(x => CanAddressSortKey(x.Valve)).ToList()
                        : list.OrderByDescending(x => CanAddressSortKey(x.Valve)).ToList();
                    break;
                }
                case spEmptyIndicator:
                {
                    data = ascending
                        ? list.OrderBy(x => CanAddressSortKey(x.EmptyIndicator)).ToList()
                        : list.OrderByDescending(x => CanAddressSortKey(x.EmptyIndicator)).ToList();
                    break;
                }
                case spFlowCounter:
                {
                    data = ascending
                        ? list.OrderBy(x => CanAddressSortKey(x.FlowCounter)).ToList()
                        : list.OrderByDescending(x => CanAddressSortKey(x.FlowCounter)).ToList();
                    break;
                }
                case spModulNr:
                {
                    data = ascending
                        ? list.OrderBy(x => x.ModuleNr).ThenBy(x => x.MixValveGroupId).ToList()
                        : list.OrderByDescending(x => x.ModuleNr).ThenBy(x => x.MixValveGroupId).ToList();
                    break;
                }
                // The delete and duplicate columns have no sortable value, so the list keeps its
                // loaded order regardless of direction.
                case "cImg":
                {
                    data = list.ToList();
                    break;
                }
                // GetProperty returns null for a name BeverageLine does not have, and GetValue
                // then throws, so every sp constant must stay a real property name.
                default:
                {
                    data = ascending
                        ? list.OrderBy(x => x.GetType().GetProperty(column).GetValue(x)).ToList()
                        : list.OrderByDescending(x => x.GetType().GetProperty(column).GetValue(x)).ToList();
                    break;
                }
            }
            return data;
        }

        /// <summary>
        /// Builds one integer from a CAN address so that addresses sort by bus first, then number,
        /// then module. A missing address or CAN node gives 0 and sorts before all addressed
        /// elements when ascending.
        /// </summary>
        internal static int CanAddressSortKey(Data.SmartCanAddress address)
        {
            if (address != null && address.CanNode != null)
            {
                // Example: BusId 1, Number 23, ModuleNr 4 gives 1·10000 + 23·10 + 4 = 10234.
                return address.BusId * 10000 + address.Number * 10 + address.ModuleNr;
            }

            return 0;
        }

        /// <summary>
        /// Reloads with the new filter only once FormConnector is set, so setting the checkbox
        /// properties before the screen is attached does not load data.
        /// </summary>
        private void FilterGeaendert()
        {
            if (FormConnector != null)
            {
                SetEditable(LoadData());
            }
        }

        /// <summary>
        /// The four filter checkboxes share one reload path.
        /// </summary>
        partial void OnChkShowAllChanged(bool value) => FilterGeaendert();

        partial void OnChkTapPoolChanged(bool value) => FilterGeaendert();

        partial void OnChkMainIngedientChanged(bool value) => FilterGeaendert();

        partial void OnChkAdditionChanged(bool value) => FilterGeaendert();

        /// <summary>
        /// Search changes only rebuild the rows from the already loaded lines; SuchBild is raised
        /// by hand because it is a computed property with no generated notification.
        /// </summary>
        partial void OnSearchTextBoxChanged(string value)
        {
            OnPropertyChanged(nameof(SuchBild));
            if (FormConnector != null)
            {
                ZeilenAnzeigen();
                AktuelleZeile = Zeilen.FirstOrDefault();
            }
        }

        /// <summary>
        /// When the user picks a row, its messages are rebuilt from scratch and shown in the
        /// header; programmatic selection during a fill is skipped.
        /// </summary>
        partial void OnAktuelleZeileChanged(LeitungsZeile value)
        {
            if (value == null || _fuellen)
                return;

            value.Leitung.TaltanorMessageContainer.Clear();
            value.Leitung.Validate(beverageLineValidator);
            SetHeaderInfo(value.Leitung.TaltanorMessageContainer, value.Leitung.TapLayout);
        }

        /// <summary>
        /// Each radio button rebuilds the new-entry panel only when it becomes checked by the user;
        /// SetRdbtnType sets _fuellen so that its own assignments do not rebuild it.
        /// </summary>
        partial void OnRdbtnMainIndegientChanged(bool value)
        {
            if (value && !_fuellen)
                SetNewBeveragesLine(TapLayoutTypeEnum.MIX_MAIN_INGEDIENT);
        }

        partial void OnRdbtnAdditionDosedChanged(bool value)
        {
            if (value && !_fuellen)
                SetNewBeveragesLine(TapLayoutTypeEnum.MIX_ADDITION_DOSED);
        }

        partial void OnRdbtnAdditionManualChanged(bool value)
        {
            if (value && !_fuellen)
                SetNewBeveragesLine(TapLayoutTypeEnum.MIX_ADDITION_MANUAL);
        }

        partial void OnRdbtnTapPoolChanged(bool value)
        {
            if (value && !_fuellen)
                SetNewBeveragesLine(TapLayoutTypeEnum.TAP_POOL);
        }

        partial void OnRdbtnTapChanged(bool value)
        {
            if (value && !_fuellen)
                SetNewBeveragesLine(TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT);
        }

        /// <summary>
        /// Combo entries that are plain text, such as the time control or "not assigned" entries,
        /// do not match the type pattern and leave the new line unchanged.
        /// </summary>
        partial void OnCmbxFlowCounterChanged(object value)
        {
            if (value is Data.FlowCounter flowCounter)
                NewBeverageLine.FlowCounter = flowCounter;
        }

        partial void OnCmbxEmptyIndicatorChanged(object value)
        {
            if (value is Data.EmptyIndicator emptyIndicator)
                NewBeverageLine.EmptyIndicator = emptyIndicator;
        }

        partial void OnCmbxTapPoolChanged(object value)
        {
            if (value is Data.TapPool tapPool)
                NewBeverageLine.TapPool = tapPool;
        }

        /// <summary>
        /// Ignored while the new line has no mix article, since the group is stored on that
        /// article.
        /// </summary>
        partial void OnCmbxDrinkArticleGroupChanged(Data.DrinkArticleGroup value)
        {
            if (value != null && NewBeverageLine?.MixArticle != null)
                NewBeverageLine.MixArticle.DrinkArticleGroup = value;
        }

        /// <summary>
        /// Shows the cancel-search icon whenever there is search text.
        /// </summary>
        public string SuchBild => string.IsNullOrEmpty(SearchTextBox) ? "Search_16px" : "Search_Cancel_16px";

        #endregion Properties

        #region Zelle bearbeiten

        /// <summary>
        /// Decides which grid cells may be edited for a line. Lines of another module are read-only
        /// except the duplicate column, and for that column the check is the reverse of the others:
        /// read-only only when the line is neither multiuse nor in the active module.
        /// </summary>
        internal bool IsColumnReadOnly(int columnIndex, BeverageLine beverageLine)
        {
            if (columnIndex == ciDuplicateBeverageLine)
            {
                return !beverageLine.IsMultiuse() && beverageLine.TapLayout.ModuleNr != DataLoaderFactory.Instance.GetActiveModuleNr();
            }

            // For every column other than duplicate, a line from another module is fully
            // read-only.
            if (beverageLine.TapLayout.ModuleNr != DataLoaderFactory.Instance.GetActiveModuleNr())
                return true;

            // Module, name, type and volume are never editable in place. Valve group and tap pool
            // depend on the line's own validity checks, drink article group needs a mix article,
            // and every other column, including line length and diameter, is editable.
            return columnIndex switch
            {
                ciModuleNr or ciName or ciType or ciVolume => true,
                ciValveGroup => !beverageLine.ValveGroupValid(),
                ciTapPool => !beverageLine.TapPoolValid(),
                ciDrinkArticleGroup => beverageLine.MixArticle == null,
                _ => false,
            };
        }

        /// <summary>
        /// Returns a container holding only the messages of the validator for the given column. The
        /// full-line validation runs first without that container, and columns with no case here
        /// return an empty container.
        /// </summary>
        internal TaltanorMessageContainer ValidateCell(int columnIndex, BeverageLine beverageLine)
        {
            TaltanorMessageContainer container = new("UcBeverageLines");

            beverageLineValidator.Validate(beverageLine);
            // Valve group and valve are both checked with the valve validator; for manual tap
            // lines the flow counter column also checks the whole tap layout.
            switch (columnIndex)
            {
                case ciValveGroup:
                case ciValve:
                    valveValidator.Validate(beverageLine.Valve, container);
                    break;
                case ciFlowCounter:
                    flowCounterValidator.Validate(beverageLine.FlowCounter, container);
                    if (beverageLine.TapLayout.Type == TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT)
                    {
                        tapLayoutValidator.Validate(beverageLine.TapLayout, container);
                    }

                    break;
                case ciEmptyIndicator:
                    emptyIndicatorValidator.Validate(beverageLine.EmptyIndicator, container);
                    break;
                case ciTapPool:
                    tapPoolValidator.Validate(beverageLine.TapPool, container);
                    break;
            }

            return container;
        }

        /// <summary>
        /// Maps a column to the element shown in it, or null when the cell is empty or the column
        /// has no element. Callers use null to choose between selecting and editing. The drink
        /// article group column falls back to the tap pool's drink article when the line has no mix
        /// article.
        /// </summary>
        private static SmartProduct GetCellObject(BeverageLine line, int ci)
        {
            if (line == null)
                return null;

            // Name maps to the line itself, so name cells always count as filled and go to
            // editing.
            return ci switch
            {
                ciFlowCounter => line.FlowCounter,
                ciEmptyIndicator => line.EmptyIndicator,
                ciValveGroup or ciValve => line.Valve,
                ciName => line,
                ciTapPool => line.TapPool,
                ciDrinkArticleGroup => line.MixArticle ?? (SmartProduct)line.TapPool?.DrinkArticle,
                _ => null
            };
        }

        /// <summary>
        /// Double-click entry point for a cell: lines of other modules are ignored except in the
        /// duplicate column. Geometry cells always open an input dialog, empty cells open a
        /// selection list, and filled cells open the element's edit dialog.
        /// </summary>
        public async Task DoppelklickAsync(LeitungsZeile zeile, int ci)
        {
            var beverageLine = zeile?.Leitung;
            // && binds tighter than ||, so this returns for a null line, or for a foreign-module
            // line outside the duplicate column.
            if (beverageLine == null || beverageLine.TapLayout.ModuleNr != DataLoaderFactory.Instance.GetActiveModuleNr() && ci != ciDuplicateBeverageLine)
                return;

            // Geometry columns have no cell object and would otherwise fall into the selection
            // branch, which ignores them.
            if (ci == ciLineLength || ci == ciLineDiameter)
            {
                await EditCellAsync(beverageLine, ci);
            }
            else if (GetCellObject(beverageLine, ci) == null)
            {
                // The delete and duplicate columns also have no cell object, so their actions are
                // handled inside SelectCellAsync.
                await SelectCellAsync(beverageLine, ci);
            }
            else
            {
                await EditCellAsync(beverageLine, ci);
            }

            // Lets the base class re-check DataChanged after the dialogs, which also refreshes the
            // count text.
            DataChangedPruefen();
        }

        /// <summary>
        /// Enter always edits, and Space always selects, without the read-only or module check done
        /// for double clicks.
        /// </summary>
        public async Task TasteEnterAsync(LeitungsZeile zeile, int ci)
            => await EditCellAsync(zeile?.Leitung, ci);

        public async Task TasteLeerAsync(LeitungsZeile zeile, int ci)
            => await SelectCellAsync(zeile?.Leitung, ci);

        /// <summary>
        /// Sets the context menu flags for a cell and returns whether any menu should be shown at
        /// all. All flags start false, and read-only cells get no menu except the type column of an
        /// active-module line, which may offer conversion.
        /// </summary>
        public bool KontextmenueVorbereiten(LeitungsZeile zeile, int ci)
        {
            // Resetting all flags first means an early return leaves every entry disabled.
            MenuNewEnabled = MenuSelectEnabled = MenuEditEnabled = MenuRemoveEnabled = MenuDeleteEnabled = MenuConvertEnabled = false;
            if (zeile == null || !validColumnMenueIndexes.Contains(ci))
                return false;

            // The type column is always read-only, so this exception is what lets the convert
            // entry appear for it.
            var allowConvert = ci == ciType && zeile.Leitung.TapLayout.ModuleNr == DataLoaderFactory.Instance.GetActiveModuleNr();
            if (zeile.ReadOnly(ci) && !allowConvert)
                return false;

            // Filled and empty cells get different entries: New only when empty, and Edit, Remove
            // and Delete only when filled.
            var o = GetCellObject(zeile.Leitung, ci);
            // Conversion is offered only when MuxTaplayout allows it for the layout type, valve
            // type and the presence of a flow counter.
            if (ci == ciType)
            {
                var tapLayout = zeile.Leitung.TapLayout;
                MenuConvertEnabled = tapLayout != null
                    && MuxTaplayout.CanConvertPoolToManualTap(tapLayout.Type, tapLayout.Valve?.Type, tapLayout.FlowCounter != null);
            }
            else if (ci == ciValveGroup)
            {
                // The valve group cell only offers editing the existing valve.
                MenuEditEnabled = o != null;
            }
            else
            {
                // Select is available whether or not the cell is filled, so an element can be
                // swapped directly.
                MenuNewEnabled = o == null;
                MenuSelectEnabled = true;
                MenuEditEnabled = o != null;
                MenuRemoveEnabled = o != null;
                MenuDeleteEnabled = o != null;
            }

            return true;
        }

        /// <summary>
        /// Runs a context menu action; was must be one of the fixed keys handled below, and any
        /// other key does nothing. New and Edit re-check the cell's content, so a stale menu cannot
        /// create over an existing element or edit an empty one.
        /// </summary>
        public async Task MenuAsync(string was, LeitungsZeile zeile, int ci)
        {
            var beverageLine = zeile?.Leitung;
            if (beverageLine == null)
                return;

            // Remove clears the reference only and saves the line; Delete removes the element
            // itself through its controller in DeleteCellAsync.
            switch (was)
            {
                case "Neu":
                    if (GetCellObject(beverageLine, ci) != null)
                        break;
                    await EditCellAsync(beverageLine, ci);
                    break;
                case "Auswaehlen":
                    await SelectCellAsync(beverageLine, ci);
                    break;
                case "Bearbeiten":
                    if (GetCellObject(beverageLine, ci) == null)
                        break;
                    await EditCellAsync(beverageLine, ci);
                    break;
                // RemoveCell has no case for the valve group or drink article group, so for those
                // columns the line is only saved and reloaded.
                case "Entfernen":
                    RemoveCell(beverageLine, ci);
                    SaveAndRefreshBeverageLine(beverageLine);
                    break;
                case "Loeschen":
                    if (GetCellObject(beverageLine, ci) == null)
                        break;
                    await DeleteCellAsync(beverageLine, ci);
                    break;
                // Convert ignores ci; KontextmenueVorbereiten enables it only for the type column.
                case "Umwandeln":
                    await ConvertToManualTapAsync(beverageLine);
                    break;
            }
            // Runs for every key, including unknown ones.
            DataChangedPruefen();
        }

        /// <summary>
        /// Converts a tap pool line into a manual tap line in three stages: analyze, confirm,
        /// execute. A blocked plan only shows its reasons. Otherwise the user sees the affected
        /// product keys and amounts and must confirm with OK. After execution the grid is reloaded
        /// and the save is reported even when execution failed, then errors or warnings are shown.
        /// </summary>
        private async Task ConvertToManualTapAsync(BeverageLine beverageLine)
        {
            TapPoolToManualTapConverter converter = new();
            TapPoolConversionPlan plan = converter.Analyze(beverageLine.TapLayout);
            if (plan.IsBlocked)
            {
                await FormUtils.ShowWarningAsync(
                    Ausgabetexte.ConvertToManualTapNotPossible + Environment.NewLine + Environment.NewLine
                    + string.Join(Environment.NewLine, plan.BlockingReasons));
                return;
            }

            // One heading line for the line being converted, then one line per product key in
            // every affected module.
            StringBuilder summary = new();
            summary.AppendLine($"{Ausgabetexte.BeverageLine} {plan.MasterTapLayout.DisplayMember}: "
                + $"{Util.EnumTranslate(TapLayoutTypeEnum.TAP_POOL)} → {Util.EnumTranslate(TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT)}");
            foreach (TapPoolConversionModule module in plan.Modules)
            {
                foreach (TapPoolConversionKey key in module.Keys)
                {
                    summary.AppendLine(Ausgabetexte.ConvertKeyListLine
                        .Replace("{0}", TapPoolToManualTapConverter.GetKeyLabel(key.Key))
                        .Replace("{1}", key.AmountMl.ToString()));
                }
            }

            string info = $"{Ausgabetexte.Count} {Ausgabetexte.ProductKeys} {plan.GetKeyCount()}";
            // Modules are listed only when more than one is affected, for example "… 1, 3" for two
            // modules.
            if (plan.Modules.Count > 1)
            {
                info += $".  {Ausgabetexte.DataWillBeChangeOfModules.Replace("{0}", string.Join(", ", plan.GetModuleNumbers()))}";
            }

            // Any result other than OK, including closing the dialog, cancels without changes.
            if (await Dialog.ZeigeAsync(Ausgabetexte.ConvertToManualTapInfo + Environment.NewLine + info + Environment.NewLine + Environment.NewLine + summary, Ausgabetexte.ConvertToManualTap, DialogKnoepfe.OkAbbrechen) != DialogErgebnis.Ok)
            {
                return;
            }

            TaltanorMessageContainer msg = new("UcBeverageLines");
            bool ok = converter.Execute(plan, msg);
            // Reload happens before the result check because the conversion may have changed data
            // even when it reports failure.
            ResetData();
            DatenGespeichertMelden();
            if (!ok)
            {
                await FormUtils.ShowErrorAsync(msg.GetMessageStringAllType());
            }
            else if (msg.HasWarning())
            {
                await FormUtils.ShowWarningAsync(msg.GetMessageStringAllType());
            }
        }

        /// <summary>
        /// Shows a selection list for the clicked column and assigns the chosen element. "New" in a
        /// list is handed to AddBeverageElementAsync, which saves by itself. The delete and
        /// duplicate columns return early after their own handling. Only an OK result reaches the
        /// final save and refresh.
        /// </summary>
        private async Task SelectCellAsync(BeverageLine beverageLine, int cellIndex)
        {
            if (beverageLine == null)
                return;

            // Starts as cancel, so columns with no selection handling never save.
            var ergebnis = AuswahlErgebnis.Abbrechen;
            // Valves offered are those the controller reports as available for the line's module.
            if (cellIndex == ciValve)
            {
                var (auswahl, gewaehlt) = await FrmSelectSmartProduct.AuswaehlenMitNeuAsync(
                    beverageLinesCtl.GetAvailableValves(beverageLine.ModuleNr).Cast<SmartProduct>().ToList(),
                    Ausgabetexte.Valve, true);
                ergebnis = auswahl;
                if (auswahl == AuswahlErgebnis.Ok && gewaehlt != null)
                {
                    beverageLine.Valve = gewaehlt as Data.Valve;
                }
                else if (auswahl == AuswahlErgebnis.Neu)
                {
                    await AddBeverageElementAsync(beverageLine, cellIndex);
                }
            }

            if (cellIndex == ciFlowCounter)
            {
                // Flow counters are offered for the line's tap layout, plus the controller's time
                // control entry as a separate choice.
                var candidates = beverageLinesCtl.GetAvailableFlowCounters(beverageLine.TapLayout).Cast<SmartProduct>().ToList();
                candidates.Add(beverageLinesCtl.FcZeitsteuerung);
                var (auswahl, gewaehlt) = await FrmSelectSmartProduct.AuswaehlenMitNeuAsync(candidates, Ausgabetexte.FlowCounter, true, null, new[] { true, false, true });
                ergebnis = auswahl;
                if (auswahl == AuswahlErgebnis.Ok && gewaehlt != null)
                {
                    beverageLine.FlowCounter = gewaehlt as Data.FlowCounter;
                }
                else if (auswahl == AuswahlErgebnis.Neu)
                {
                    await AddBeverageElementAsync(beverageLine, cellIndex);
                }
            }

            if (cellIndex == ciEmptyIndicator)
            {
                // Empty indicators from the domain are reduced to one entry per bus address before
                // they are offered.
                var emptyIndicators = GetDataLoader().GetDomainManager().GetDomainEmptyIndicators(GetActModuleNr(), true, false)
                    .Distinct(new Data.SmartBusAddressEqualityComparer())
                    .Cast<SmartProduct>().ToList();
                var (auswahl, gewaehlt) = await FrmSelectSmartProduct.AuswaehlenMitNeuAsync(
                    emptyIndicators,
                    Ausgabetexte.EmptyIndicator, true);
                ergebnis = auswahl;
                if (auswahl == AuswahlErgebnis.Ok)
                {
                    if (gewaehlt is Data.EmptyIndicator selectedEmptyIndicator)
                    {
                        var createDuplicate = false;
                        // Picking an empty indicator that needs a new CAN node for this line's
                        // module asks whether to create a duplicate; the duplicate manager then
                        // returns either the existing indicator or a new one, and reports messages
                        // on the line.
                        if (DuplicateManager.Instance.EmptyIndicatorNeedsNewCanNode(selectedEmptyIndicator, beverageLine.ModuleNr))
                        {
                            createDuplicate = await Dialog.ZeigeAsync(Ausgabetexte.AskCreateDuplicateCanNode, Ausgabetexte.Create, DialogKnoepfe.JaNein) == DialogErgebnis.Ja;
                        }

                        beverageLine.EmptyIndicator = DuplicateManager.Instance.ResolveEmptyIndicatorForModule(selectedEmptyIndicator, beverageLine.ModuleNr, createDuplicate, beverageLine.TaltanorMessageContainer);
                    }
                }
                else if (auswahl == AuswahlErgebnis.Neu)
                {
                    await AddBeverageElementAsync(beverageLine, cellIndex);
                }
            }

            // Tap pool selection is offered only when the line's tap pool is valid for its type.
            if (cellIndex == ciTapPool && beverageLine.TapPoolValid())
            {
                var (auswahl, gewaehlt) = await FrmSelectSmartProduct.AuswaehlenMitNeuAsync(
                GetDataLoader().GetTapPoolCtl().GetSmartReservoir().GetSmartProducts<SmartProduct>(beverageLine.ModuleNr),
                Ausgabetexte.TapPool, true);
                ergebnis = auswahl;
                if (auswahl == AuswahlErgebnis.Ok && gewaehlt != null)
                {
                    beverageLine.TapPool = gewaehlt as Data.TapPool;
                }
                else if (auswahl == AuswahlErgebnis.Neu)
                {
                    await AddBeverageElementAsync(beverageLine, cellIndex);
                }
            }

            // The drink article group dialog returns its own result, which decides the save below.
            if (cellIndex == ciDrinkArticleGroup)
            {
                ergebnis = await SelectDrinkArticleGroupAsync(beverageLine);
            }

            // Delete column: asks through FormUtils, which also receives the controller and the
            // line, then deletes the whole line and reloads; a refusal changes nothing.
            if (cellIndex == ciDeleteBeverageLine)
            {
                if (await FormUtils.AskDeleteAsync(Ausgabetexte.BeverageLine, beverageLinesCtl, beverageLine))
                {
                    beverageLinesCtl.Delete(beverageLine);
                    ResetData();
                    DatenGespeichertMelden();
                }

                return;
            }

            // Duplicate column: only multiuse lines from other modules are copied into the active
            // module, after a yes/no question.
            if (cellIndex == ciDuplicateBeverageLine && beverageLine.IsMultiuse())
            {
                // A line already in the active module is not copied.
                if (beverageLine.ModuleNr == DataLoaderFactory.Instance.GetActiveModuleNr())
                    return;
                if (await Dialog.ZeigeAsync($"{V2Texte.MK_DuplizierenVon} {beverageLine.GetName()}", "Dupli", DialogKnoepfe.JaNein) == DialogErgebnis.Ja)
                    await CrtDuplicateAsync(beverageLine);
                return;
            }
          
            // An OK result from any column above, including the empty indicator path, saves and
            // reloads.
            if (ergebnis == AuswahlErgebnis.Ok)
            {
                SaveAndRefreshBeverageLine(beverageLine);
            }
        }

        /// <summary>
        /// Assigns a drink article group to the line's mix article, chosen from the list or created
        /// in a popup. It returns Ok only when a group was actually assigned; without a mix article
        /// or a drink article group controller it returns cancel right away.
        /// </summary>
        private async Task<AuswahlErgebnis> SelectDrinkArticleGroupAsync(BeverageLine beverageLine)
        {
            var ergebnis = AuswahlErgebnis.Abbrechen;
            // The group lives on the mix article, so lines without one cannot get a group.
            if (beverageLine.MixArticle != null && GetDataLoader().GetDrinkArticleGroupsCtl() != null)
            {
                var (auswahl, gewaehlt) = await FrmSelectSmartProduct.AuswaehlenMitNeuAsync(
                    GetDataLoader().GetDrinkArticleGroupsCtl().GetDrinkArticleGroups().OfType<SmartProduct>().ToList(),
                    Ausgabetexte.DrinkArticleGroupEnum_POOL, true);
                ergebnis = auswahl;
                if (auswahl == AuswahlErgebnis.Ok && gewaehlt != null)
                {
                    beverageLine.MixArticle.DrinkArticleGroup = gewaehlt as Data.DrinkArticleGroup;
                }
                else if (auswahl == AuswahlErgebnis.Neu)
                {
                    // The popup for a new group is opened without a preset element; the new group
                    // is read back from PopupErgebnis.
                    var popup = new UcDrinkArticleGroupViewModel(FormConnectorEnum.DRINK_ARTICLE_GROUP, null);
                    if (await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.DrinkArticleGroupEnum_POOL))
                    {
                        // A confirmed popup that did not produce a group still counts as cancel.
                        if (popup.PopupErgebnis is Data.DrinkArticleGroup created)
                        {
                            beverageLine.MixArticle.DrinkArticleGroup = created;
                            ergebnis = AuswahlErgebnis.Ok;
                        }
                        else
                        {
                            ergebnis = AuswahlErgebnis.Abbrechen;
                        }
                    }
                    else
                    {
                        ergebnis = AuswahlErgebnis.Abbrechen;
                    }
                }
            }

            return ergebnis;
        }

        /// <summary>
        /// Adds a new element to a line from a selection dialog's "New" choice. A valve is added
        /// only when none exists, with a hint to delete the old one first. For the other elements
        /// an existing one must first be removed with a Yes answer, which also saves the line, and
        /// only then is a new one created. Saving and refreshing at the end happens only when the
        /// add dialog was confirmed.
        /// </summary>
        private async Task AddBeverageElementAsync(BeverageLine beverageLine, int cellIndex)
        {
            if (beverageLine == null)
                return;
            var ok = false;
            // Parsed as ciValve || (ciValveGroup && ValveGroupValid()).
            if (cellIndex == ciValve || cellIndex == ciValveGroup && beverageLine.ValveGroupValid())
            {
                // An existing valve blocks adding and only shows a message; it is never replaced
                // here.
                if (beverageLine.Valve == null)
                {
                    ok = await AddValveAsync(beverageLine);
                }
                else
                {
                    await Dialog.ZeigeAsync(V2Texte.MK_VentilErstLoeschen, Ausgabetexte.Valve, DialogKnoepfe.Ok);
                }
            }

            // "No" or "Cancel" keeps the existing flow counter, and the add step below is then
            // skipped because the counter is still set.
            if (cellIndex == ciFlowCounter)
            {
                if (beverageLine.FlowCounter != null
                    && await Dialog.ZeigeAsync(V2Texte.MK_FlowCounterEntfernen, Ausgabetexte.Question, DialogKnoepfe.JaNeinAbbrechen) == DialogErgebnis.Ja)
                {
                    RemoveCell(beverageLine, cellIndex);
                    SaveBeverageLine(beverageLine);
                }

                // Reached with an empty slot either from the start or after the removal above.
                if (beverageLine.FlowCounter == null)
                {
                    ok = await AddFlowCounterAsync(beverageLine);
                }
            }

            if (cellIndex == ciEmptyIndicator)
            {
                if (beverageLine.EmptyIndicator != null
                    && await Dialog.ZeigeAsync(V2Texte.MK_LeermelderEntfernen, Ausgabetexte.Question, DialogKnoepfe.JaNeinAbbrechen) == DialogErgebnis.Ja)
                {
                    RemoveCell(beverageLine, cellIndex);
                    SaveBeverageLine(beverageLine);
                }

                if (beverageLine.EmptyIndicator == null)
                {
                    ok = await AddEmptyIndicatorAsync(beverageLine);
                }
            }

            if (cellIndex == ciTapPool && beverageLine.TapPoolValid())
            {
                if (beverageLine.TapPool != null
                    && await Dialog.ZeigeAsync(V2Texte.MK_TapPoolEntfernen, Ausgabetexte.Question, DialogKnoepfe.JaNeinAbbrechen) == DialogErgebnis.Ja)
                {
                    RemoveCell(beverageLine, cellIndex);
                    SaveBeverageLine(beverageLine);
                }

                if (beverageLine.TapPool == null)
                {
                    ok = await AddTapPoolAsync(beverageLine);
                }
            }

            // A removal without a later add is already saved by SaveBeverageLine, but the grid is
            // not reloaded in that case.
            if (ok)
            {
                SaveAndRefreshBeverageLine(beverageLine);
            }
        }

        /// <summary>
        /// Opens the editing dialog for a cell: missing elements are created through the Add
        /// methods, existing ones are edited in their popup in edit mode. Name and geometry use
        /// plain text input. A confirmed dialog leads to a single save and refresh at the end.
        /// </summary>
        private async Task EditCellAsync(BeverageLine beverageLine, int cellIndex)
        {
            if (beverageLine == null)
                return;

            var ok = false;
            // A null answer means the input dialog was cancelled; the new description is applied
            // to all elements of the line.
            if (cellIndex == ciName)
            {
                var desc = await Dialog.EingabeAsync(V2Texte.MK_BeschreibungAendern, V2Texte.MK_BeschreibungLeitungEingeben, beverageLine.GetName());
                if (desc != null)
                {
                    beverageLine.RenameAllElements(desc);
                    ok = true;
                }
            }

            // For valve and valve group, the popup's bool result decides whether to save.
            if (cellIndex == ciValve || cellIndex == ciValveGroup && beverageLine.ValveGroupValid())
            {
                // Edit-mode popups receive the whole line together with false, while the Add
                // methods pass true.
                ok = beverageLine.Valve == null
                    ? await AddValveAsync(beverageLine)
                    : await TaltanorPopupFenster.ZeigeAsync(new UcValvesViewModel(beverageLine, false), Ausgabetexte.Valve);
            }

            if (cellIndex == ciFlowCounter)
            {
                ok = beverageLine.FlowCounter == null
                    ? await AddFlowCounterAsync(beverageLine)
                    : await TaltanorPopupFenster.ZeigeAsync(new UcFlowCounterViewModel(beverageLine, false), Ausgabetexte.FlowCounter);
            }

            if (cellIndex == ciEmptyIndicator)
            {
                ok = beverageLine.EmptyIndicator == null
                    ? await AddEmptyIndicatorAsync(beverageLine)
                    : await TaltanorPopupFenster.ZeigeAsync(new UcEmptyIndicatorViewModel(beverageLine, false), Ausgabetexte.EmptyIndicator);
            }

            // Editing the tap pool requires a valid tap pool for the line; LeitungPopupAsync may
            // return null, which counts as not confirmed.
            if (cellIndex == ciTapPool && beverageLine.TapPoolValid())
            {
                if (beverageLine.TapPool == null)
                {
                    ok = await AddTapPoolAsync(beverageLine);
                }
                else
                {
                    // The popup is built asynchronously and may be missing, which the next line
                    // checks before showing it.
                    var popup = await UcTapPoolViewModel.LeitungPopupAsync(beverageLine, false);
                    ok = popup != null
                        && await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.TapPool);
                }
            }

            // Group editing is offered only when the line already shows a drink article group, and
            // it uses the same selection dialog as SelectCellAsync.
            if (cellIndex == ciDrinkArticleGroup && beverageLine.DrinkArticleGroup != null)
            {
                var ergebnis = await SelectDrinkArticleGroupAsync(beverageLine);
                ok = ergebnis == AuswahlErgebnis.Ok;
            }

            // Length is entered in meters and stored in millimeters.
            if (cellIndex == ciLineLength)
            {
                var istEingabe = await Dialog.EingabeAsync(
                    Ausgabetexte.LineLengthMm,
                    Ausgabetexte.LineLengthMm,
                    beverageLine.TapLayout.GetLineLengthText());
                if (istEingabe != null)
                {
                    // Any confirmed input counts as a change, even when it does not parse; the
                    // stored length then stays as it was but the line is still saved and reloaded.
                    ok = true;
                    if (Data.TapLayout.TryParseGeometryInput(istEingabe, out double valueMeters))
                    {
                        beverageLine.TapLayout.LineLengthMm = Data.TapLayout.LineLengthMetersToMm(valueMeters);
                    }
                }
            }

            // Diameter is entered in millimeters and stored in tenths of a millimeter; invalid
            // input re-opens the prompt with the rejected text until the user cancels or enters a
            // number of zero or more.
            if (cellIndex == ciLineDiameter)
            {
                string eingabe = beverageLine.TapLayout.GetLineDiameterText();
                // Exits only by cancel, by valid input, or when Dialog.FesteEingabe is set.
                while (true)
                {
                    eingabe = await Dialog.EingabeAsync(
                        Ausgabetexte.LineDiameterMm10,
                        Ausgabetexte.LineDiameterMm10,
                        eingabe);

                    if (eingabe == null)
                        break;

                    // !(valueMm < 0) accepts zero and rejects negative values.
                    if (Data.TapLayout.TryParseGeometryInput(eingabe, out double valueMm) && !(valueMm < 0))
                    {
                        beverageLine.TapLayout.LineDiameterMm10 = Data.TapLayout.LineDiameterMmToMm10(valueMm);
                        ok = true;
                        break;
                    }

                    // The rejected text is inserted into the message so the user sees what was
                    // refused.
                    await Dialog.ZeigeAsync(Ausgabetexte.InvalidThing.Replace("{0}", eingabe), "", DialogKnoepfe.Ok);
                    // With Dialog.FesteEingabe set, the loop stops after one error message instead
                    // of asking again.
                    if (Dialog.FesteEingabe != null)
                        break;
                }
            }

            // Single save point for every branch of this method.
            if (ok)
            {
                SaveAndRefreshBeverageLine(beverageLine);
            }
        }

        /// <summary>
        /// Clears only the line's reference to an element, without deleting the element; columns
        /// with no case here are left unchanged.
        /// </summary>
        private static void RemoveCell(BeverageLine beverageLine, int cellIndex)
        {
            if (beverageLine == null)
                return;
            switch (cellIndex)
            {
                case ciFlowCounter:
                    beverageLine.FlowCounter = null;
                    break;
                case ciEmptyIndicator:
                    beverageLine.EmptyIndicator = null;
                    break;
                case ciTapPool:
                    beverageLine.TapPool = null;
                    break;
                case ciValve:
                    beverageLine.Valve = null;
                    break;
            }
        }

        /// <summary>
        /// Deletes the element in the cell through its controller after confirmation and clears the
        /// line's reference. Empty indicators may be blocked with a reason. Valves are deleted
        /// through the beverage line controller, which also decides how the grid is refreshed.
        /// Finally the line is saved or the screen reloaded, depending on whether its tap layout
        /// still exists.
        /// </summary>
        private async Task DeleteCellAsync(BeverageLine beverageLine, int cellIndex)
        {
            if (beverageLine == null)
                return;
            // Each branch checks both the column and that the element is present, so at most one
            // branch acts.
            if (cellIndex == ciFlowCounter && beverageLine.FlowCounter != null)
            {
                if (await AskDeleteCellAsync(Ausgabetexte.FlowCounter + ": " + beverageLine.FlowCounter.DisplayMember))
                {
                    GetDataLoader().GetFlowCounterCtl().Delete(beverageLine.FlowCounter);
                    beverageLine.FlowCounter = null;
                }
            }

            if (cellIndex == ciEmptyIndicator && beverageLine.EmptyIndicator != null)
            {
                // A non-null reason means the empty indicator may not be deleted; the reason is
                // shown and nothing changes.
                var blockReason = GetDataLoader().GetEmptyIndicatorCtl().GetDeleteBlockedReason(beverageLine.EmptyIndicator);
                if (blockReason != null)
                {
                    await FormUtils.ShowDeleteBlockedAsync(
                        Ausgabetexte.EmptyIndicator,
                        beverageLine.EmptyIndicator.DisplayMember,
                        blockReason);
                    return;
                }

                if (await AskDeleteCellAsync(Ausgabetexte.EmptyIndicator + ": " + beverageLine.EmptyIndicator.DisplayMember))
                {
                    GetDataLoader().GetEmptyIndicatorCtl().Delete(beverageLine.EmptyIndicator);
                    beverageLine.EmptyIndicator = null;
                }
            }

            if (cellIndex == ciTapPool && beverageLine.TapPool != null)
            {
                if (await AskDeleteCellAsync(Ausgabetexte.TapPool + ": " + beverageLine.TapPool.DisplayMember))
                {
                    GetDataLoader().GetTapPoolCtl().Delete(beverageLine.TapPool);
                    beverageLine.TapPool = null;
                }
            }

            // Valve deletion has its own refresh: true keeps the line and saves it, false reloads
            // everything, for example when the line no longer exists.
            if (cellIndex == ciValve && beverageLine.Valve != null)
            {
                if (await AskDeleteCellAsync(Ausgabetexte.Valve + ": " + beverageLine.Valve.DisplayMember))
                {
                    if (beverageLinesCtl.DeleteValve(beverageLine))
                    {
                        SaveAndRefreshBeverageLine(beverageLine);
                    }
                    else
                    {
                        // Full reload instead of saving the line.
                        ResetData();
                    }

                    DatenGespeichertMelden();
                    return;
                }
            }

            // Looks the line's tap layout up by its db key. If it is gone the screen is reloaded
            // instead of saving the line; otherwise the line is saved with its cleared reference.
            if (GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProduct(beverageLine.GetDbKey()) == null)
            {
                ResetData();
            }
            else
            {
                SaveAndRefreshBeverageLine(beverageLine);
            }

            DatenGespeichertMelden();
        }

        /// <summary>
        /// Returns true only for a Yes answer to the confirmation that names the element.
        /// </summary>
        private static async Task<bool> AskDeleteCellAsync(string displayMember)
            => await Dialog.ZeigeAsync(Ausgabetexte.AskApplyToDelete.Replace("{0}", displayMember),
                Ausgabetexte.Delete, DialogKnoepfe.JaNein) == DialogErgebnis.Ja;

        #endregion Zelle bearbeiten

        #region Dialoge zum Hinzufügen

        /// <summary>
        /// Creates a valve for the line and opens its popup in add mode; on cancel the line's valve
        /// is set back to null. The default valve type depends on the line's type and on whether it
        /// has a flow counter.
        /// </summary>
        private async Task<bool> AddValveAsync(BeverageLine beverageLine)
        {
            // Must run after TapLayoutType is set, because the default valve type depends on it.
            var valveType = MuxBeverageLine.GetDefaultValveType(beverageLine.TapLayoutType, beverageLine.FlowCounter != null);

            beverageLine.Valve = InitDataManager.Instance.InitNextLineValve(beverageLine, valveType);
            // The valve group comes from the last line saved in new-entry mode, or 1 when none was
            // saved yet.
            beverageLine.MixValveGroupId = this.lastPreset?.MixValveGroupId ?? 1;
            var ok = await TaltanorPopupFenster.ZeigeAsync(new UcValvesViewModel(beverageLine, true), Ausgabetexte.Valve);
            // Cancel clears the valve, but the valve group set above stays.
            if (!ok)
            {
                beverageLine.Valve = null;
            }

            return ok;
        }

        /// <summary>
        /// Same pattern as AddValveAsync: prefill from InitDataManager, confirm in the popup, clear
        /// on cancel.
        /// </summary>
        private async Task<bool> AddEmptyIndicatorAsync(BeverageLine beverageLine)
        {
            beverageLine.EmptyIndicator = InitDataManager.Instance.InitLineEmptyIndicator(beverageLine);
            var ok = await TaltanorPopupFenster.ZeigeAsync(new UcEmptyIndicatorViewModel(beverageLine, true), Ausgabetexte.EmptyIndicator);
            if (!ok)
            {
                beverageLine.EmptyIndicator = null;
            }

            return ok;
        }

        /// <summary>
        /// Same pattern for the flow counter; the result tells the caller whether to save.
        /// </summary>
        private async Task<bool> AddFlowCounterAsync(BeverageLine beverageLine)
        {
            beverageLine.FlowCounter = InitDataManager.Instance.InitLineFlowCounter(beverageLine);
            var ok = await TaltanorPopupFenster.ZeigeAsync(new UcFlowCounterViewModel(beverageLine, true), Ausgabetexte.FlowCounter);
            if (!ok)
            {
                beverageLine.FlowCounter = null;
            }

            return ok;
        }

        /// <summary>
        /// Creates a new tap pool for the active module, not for the line's module, and opens the
        /// line popup for it in add mode; cancel or a missing popup clears it again.
        /// </summary>
        private async Task<bool> AddTapPoolAsync(BeverageLine beverageLine)
        {
            beverageLine.TapPool = new Data.TapPool(DataLoaderFactory.Instance.GetActiveModuleNr(), int.MinValue);
            var popup = await UcTapPoolViewModel.LeitungPopupAsync(beverageLine, true);
            // A null popup counts as cancel.
            var ok = popup != null && await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.TapPool);
            if (!ok)
            {
                beverageLine.TapPool = null;
            }

            return ok;
        }

        /// <summary>
        /// Starts a new line; if the panel is already open, AbbruchWegenUngespeicherterDatenAsync
        /// may stop this. The fresh line is preset with the type of the last saved new line.
        /// </summary>
        protected override async Task AddNewEntryAsync()
        {
            // Checked only when a new entry is already in progress.
            if (NeuAnlageModus && await AbbruchWegenUngespeicherterDatenAsync()) 
                return;

            // The old NewBeverageLine is dropped; combo selections and the valve label refer to
            // the new instance from here on.
            NewBeverageLine = new BeverageLine(GetActModuleNr());
            SetNewEditMode(true);
            LblAddValve = "";
            // The radio buttons are set quietly, then the panel is built once for that type.
            SetRdbtnType(lastTapLayoutTypeEnum);
            SetNewBeveragesLine(lastTapLayoutTypeEnum);
        }

        /// <summary>
        /// Checks the radio button for a type without triggering the change hooks; any type other
        /// than the four mix types checks the tap pool button.
        /// </summary>
        private void SetRdbtnType(TapLayoutTypeEnum tapLayoutTypeEnum)
        {
            // In try/finally so the hooks work again even if a setter throws.
            _fuellen = true;
            try
            {
                RdbtnMainIndegient = tapLayoutTypeEnum == TapLayoutTypeEnum.MIX_MAIN_INGEDIENT;
                RdbtnAdditionDosed = tapLayoutTypeEnum == TapLayoutTypeEnum.MIX_ADDITION_DOSED;
                RdbtnAdditionManual = tapLayoutTypeEnum == TapLayoutTypeEnum.MIX_ADDITION_MANUAL;
                RdbtnTap = tapLayoutTypeEnum == TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT;
                // Tap pool is the fallback, so exactly one button ends up checked.
                RdbtnTapPool = !RdbtnMainIndegient && !RdbtnAdditionDosed && !RdbtnAdditionManual && !RdbtnTap;
            }
            finally
            {
                _fuellen = false;
            }
        }

        /// <summary>
        /// Reads the checked radio button in a fixed order; with none checked it returns -1 cast to
        /// the enum, which SetNewBeveragesLine treats as unknown.
        /// </summary>
        private TapLayoutTypeEnum GetSelectedTapLayout()
        {
            if (RdbtnMainIndegient)
                return TapLayoutTypeEnum.MIX_MAIN_INGEDIENT;
            if (RdbtnAdditionDosed)
                return TapLayoutTypeEnum.MIX_ADDITION_DOSED;
            if (RdbtnAdditionManual)
                return TapLayoutTypeEnum.MIX_ADDITION_MANUAL;
            if (RdbtnTap)
                return TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT;
            if (RdbtnTapPool)
                return TapLayoutTypeEnum.TAP_POOL;

            // unchecked allows the cast of -1 to the enum type.
            return unchecked((TapLayoutTypeEnum)(-1));
        }

        /// <summary>
        /// Configures the new-entry panel for a line type: row order and visibility of the element
        /// controls, visibility of the drink article group and geometry inputs, their current
        /// texts, and all four combo lists. A null NewBeverageLine is created first for the active
        /// module.
        /// </summary>
        private void SetNewBeveragesLine(TapLayoutTypeEnum tapLayoutTypeEnum)
        {
            // Guards calls that arrive before AddNewEntryAsync has created a line.
            if (NewBeverageLine == null)
                NewBeverageLine = new BeverageLine(GetActModuleNr());

            switch (tapLayoutTypeEnum)
            {
                // Tap pool lines list the tap pool first and the valve last; all four controls are
                // shown.
                case TapLayoutTypeEnum.TAP_POOL:
                    RowTapPool = 0;
                    TapPoolVisible = true;
                    RowFlowCounter = 1;
                    FlowCounterVisible = true;
                    RowEmptyIndicator = 2;
                    EmptyIndicatorVisible = true;
                    RowValve = 3;
                    ValveVisible = true;
                    NewBeverageLine.TapLayoutType = tapLayoutTypeEnum;
                    break;
                // The four mix types share one layout with the valve first and the tap pool
                // hidden.
                case TapLayoutTypeEnum.MIX_MAIN_INGEDIENT:
                case TapLayoutTypeEnum.MIX_ADDITION_DOSED:
                case TapLayoutTypeEnum.MIX_ADDITION_MANUAL:
                case TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT:
                    RowValve = 0;
                    ValveVisible = true;
                    RowFlowCounter = 1;
                    FlowCounterVisible = true;
                    RowEmptyIndicator = 2;
                    EmptyIndicatorVisible = true;
                    RowTapPool = 3;
                    TapPoolVisible = false;
                    NewBeverageLine.TapLayoutType = tapLayoutTypeEnum;
                    break;
                // For an unknown type only the valve control stays visible, and the line's type is
                // set to -1.
                default:
                    RowValve = 0;
                    ValveVisible = true;
                    RowFlowCounter = 1;
                    FlowCounterVisible = false;
                    RowEmptyIndicator = 2;
                    EmptyIndicatorVisible = false;
                    RowTapPool = 3;
                    TapPoolVisible = false;
                    NewBeverageLine.TapLayoutType = unchecked((TapLayoutTypeEnum)(-1));
                    break;
            }

            // Whether a drink article group is needed depends on the tap layout and the data major
            // version.
            DrinkArticleGroupVisible = MuxTaplayout.NeedMixArticle(NewBeverageLine.TapLayout, GetDataLoader().GetMajorVersion());
            LineGeometryVisible = GetDataLoader().GetMajorVersion() >= 66;
            // Shows the geometry currently stored on the new line's tap layout;
            // ApplyNewLineGeometry parses these texts back when saving.
            TxtLineLength = NewBeverageLine.TapLayout.GetLineLengthText();
            TxtLineDiameter = NewBeverageLine.TapLayout.GetLineDiameterText();

            // Lists are refilled without a preselection, so each combo falls back to its first
            // entry.
            FillFlowCounters(NewBeverageLine.ModuleNr, tapLayoutTypeEnum, null);
            FillEmptyIndicator(NewBeverageLine.ModuleNr, null);
            FillTapPool(NewBeverageLine.ModuleNr, null);
            FillDrinkArticleGroup();
        }

        /// <summary>
        /// Fills the flow counter combo: the time control text comes first when the line allows it,
        /// then every flow counter of the module that suits the line type given its first tap
        /// layout. A selected counter is kept even if it would be filtered out.
        /// </summary>
        private void FillFlowCounters(short moduleNr, TapLayoutTypeEnum tapLayoutTypeEnum, Data.FlowCounter selectedFlowCounter)
        {
            FlowCounterItems.Clear();

            // This entry is plain text; choosing it leaves NewBeverageLine.FlowCounter unchanged.
            if (NewBeverageLine.FlowCounterTimeControlIsPossible())
            {
                FlowCounterItems.Add(Ausgabetexte.ZeitsteuerungAktiv);
            }

            // Each counter is checked against the first tap layout that uses it, so counters
            // already bound in a way that does not fit this type are left out.
            foreach (Data.FlowCounter flowCounter in GetDataLoader().GetFlowCounterCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                var tlItem = tapLayoutCtl.GetTapLayoutFirst(flowCounter);
                if (MuxBeverageLine.IsFlowCounterAvailable(tapLayoutTypeEnum, tlItem))
                {
                    FlowCounterItems.Add(flowCounter);
                }
            }

            // A counter that was just created is added if the filter excluded it, so it can still
            // be shown as selected.
            if (selectedFlowCounter != null)
            {
                var match = FlowCounterItems.FirstOrDefault(x => x is Data.FlowCounter fc && fc.Equals(selectedFlowCounter));
                if (match == null)
                {
                    FlowCounterItems.Add(selectedFlowCounter);
                    match = selectedFlowCounter;
                }

                CmbxFlowCounter = match;
            }
            else
            {
                // Without a preselection the first item wins, which is the time control text
                // whenever it is offered.
                CmbxFlowCounter = FlowCounterItems.FirstOrDefault();
            }
        }

        /// <summary>
        /// Fills the empty indicator combo with a "not assigned" text entry followed by the
        /// module's indicators, and selects the given one or the text entry.
        /// </summary>
        private void FillEmptyIndicator(short moduleNr, Data.EmptyIndicator selectedEmptyIndicator)
        {
            EmptyIndicatorItems.Clear();
            // First entry is text, so the default selection does not assign an indicator.
            EmptyIndicatorItems.Add(Ausgabetexte.NotAssigned);
            foreach (Data.EmptyIndicator emptyIndicator in GetDataLoader().GetEmptyIndicatorCtl().GetReservoir().GetSmartProducts(moduleNr, false))
            {
                EmptyIndicatorItems.Add(emptyIndicator);
            }

            // An indicator that is not in the list leaves the selection null.
            CmbxEmptyIndicator = selectedEmptyIndicator != null
                ? EmptyIndicatorItems.FirstOrDefault(x => x is Data.EmptyIndicator ei && ei.Equals(selectedEmptyIndicator))
                : EmptyIndicatorItems.FirstOrDefault();
        }

        /// <summary>
        /// Same scheme for tap pools: a leading text entry, then the module's tap pools, with the
        /// given one selected if found.
        /// </summary>
        private void FillTapPool(short moduleNr, Data.TapPool selectedTapPool)
        {
            TapPoolItems.Clear();
            TapPoolItems.Add(Ausgabetexte.SelectOrCreate); // anlegen nicht nötig, wird über Button ermöglicht

            foreach (Data.TapPool tp in GetDataLoader().GetTapPoolCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                TapPoolItems.Add(tp);
            }

            // An unlisted tap pool leaves the selection null.
            CmbxTapPool = selectedTapPool != null
                ? TapPoolItems.FirstOrDefault(x => x is Data.TapPool tp && tp.Equals(selectedTapPool))
                : TapPoolItems.FirstOrDefault();

        }

        /// <summary>
        /// Lists all drink article groups and preselects the POOL group with the given number when
        /// it is in the list; without a controller the list stays empty and the selection
        /// unchanged.
        /// </summary>
        private void FillDrinkArticleGroup()
        {
            DrinkArticleGroupItems.Clear();
            // GetDrinkArticleGroupsCtl may be null, which is checked before any use.
            if (GetDataLoader().GetDrinkArticleGroupsCtl() == null)
                return;
            foreach (Data.DrinkArticleGroup d in GetDataLoader().GetDrinkArticleGroupsCtl().GetReservoir().GetSmartProducts())
            {
                DrinkArticleGroupItems.Add(d);
            }

            // Equals on the looked-up group selects the matching list entry; if none matches the
            // selection becomes null.
            var vorgabe = GetDataLoader().GetDrinkArticleGroupsCtl().GetDrinkArticleGroup(DrinkArticleGroupTypeEnum.POOL, 100001); // Wird von Ventilen ignoriert
            CmbxDrinkArticleGroup = DrinkArticleGroupItems.FirstOrDefault(x => x.Equals(vorgabe));
        }

        /// <summary>
        /// The panel's add-valve button takes the type from the radio buttons first, because the
        /// default valve type and valve group depend on it; the label then shows the valve or is
        /// cleared on cancel.
        /// </summary>
        public async Task BtnAddValveAsync()
        {
            NewBeverageLine.TapLayoutType = GetSelectedTapLayout();
            await AddValveAsync(NewBeverageLine);
            // DisplayMember and DisplayMemberType are joined with ", ".
            LblAddValve = NewBeverageLine.Valve != null ? NewBeverageLine.Valve.DisplayMember + ", " + NewBeverageLine.Valve.DisplayMemberType : "";
        }

        /// <summary>
        /// After adding, the tap pool combo is refilled with the new pool selected, and the group
        /// list is rebuilt.
        /// </summary>
        public async Task BtnAddTapPoolAsync()
        {
            await AddTapPoolAsync(NewBeverageLine);
            // The new pool may belong to the active module rather than the line's module, in which
            // case it is not in the list and the selection becomes null.
            FillTapPool(NewBeverageLine.ModuleNr, NewBeverageLine.TapPool);
            FillDrinkArticleGroup();
        }

        /// <summary>
        /// Refill passes the new counter so it stays selected even when the type filter would hide
        /// it.
        /// </summary>
        public async Task BtnAddFlowCounterAsync()
        {
            await AddFlowCounterAsync(NewBeverageLine);
            FillFlowCounters(NewBeverageLine.ModuleNr, NewBeverageLine.TapLayoutType, NewBeverageLine.FlowCounter);
        }

        /// <summary>
        /// A cancelled popup leaves EmptyIndicator null, which selects the "not assigned" entry.
        /// </summary>
        public async Task BtnAddEmptyIndicatorAsync()
        {
            await AddEmptyIndicatorAsync(NewBeverageLine);
            FillEmptyIndicator(NewBeverageLine.ModuleNr, NewBeverageLine.EmptyIndicator);
        }

        /// <summary>
        /// Offers multiuse lines from other modules of the domain for copying into the active
        /// module, in a three-column list, and creates the duplicate for the chosen one.
        /// </summary>
        protected override async Task DuplicateAsync()
        {
            List<SmartProduct> domainBeverageLines = [];
            foreach (Data.TapLayout tl in GetDataLoader().GetDomainManager().GetDomainTapLayouts(GetActModuleNr(), true))
            {
                BeverageLine bl = new BeverageLine(tl);
                // Lines of the active module and non-multiuse lines are never offered.
                if (bl.IsMultiuse() && bl.TapLayout.ModuleNr != DataLoaderFactory.Instance.GetActiveModuleNr())
                {
                    // A line with a valve is offered only when MuxValve.HasNoTapLayout is false
                    // for that valve.
                    if (bl.Valve == null || !MuxValve.HasNoTapLayout(bl.Valve))
                    {
                        domainBeverageLines.Add(bl);
                    }
                }
            }

            // Column widths 60, 220 and 160 with module number, top info and button info.
            List<GridColumn> aspalten =
            [
                new(Ausgabetexte.ModulNr, 60, p => p.ModuleNr),
                new(Ausgabetexte.Name, 220, p => p.GetTopInfo()),
                new(Ausgabetexte.Typ, 160, p => p.GetButtonInfo()),
            ];
            // false is passed here, while the cell selection lists pass true.
            var (auswahl, duplicateBeverageLine) = await FrmSelectSmartProduct.AuswaehlenMitNeuAsync(domainBeverageLines, Ausgabetexte.BeverageLine, false, aspalten);
            if (auswahl == AuswahlErgebnis.Ok)
            {
                await CrtDuplicateAsync(duplicateBeverageLine as BeverageLine);
            }
        }

        /// <summary>
        /// Copies a line into the active module through DuplicateManager; a null line shows a
        /// missing-line message and reloads. Errors and infos from the copy are shown before the
        /// reload.
        /// </summary>
        private async Task CrtDuplicateAsync(BeverageLine beverageLine)
        {
            // Reached when the selected item is not a BeverageLine.
            if (beverageLine == null)
            {
                await Dialog.ZeigeAsync(Ausgabetexte.MissingThing.Replace("{0}", Ausgabetexte.BeverageLine), Ausgabetexte.Error);
                ResetData();
                return;
            }

            TaltanorMessageContainer msgC = new TaltanorMessageContainer("Beverage Line");
            // Messages collect in msgC and are shown together afterwards.
            DuplicateManager.Instance.CreateDuplicate(beverageLine, GetActModuleNr(), msgC);

            // Warnings alone are not shown.
            if (msgC.HasError() || msgC.HasInfo())
            {
                await Dialog.ZeigeAsync(msgC.GetMessageStringAllType(), Ausgabetexte.Info);
            }

            // Reload and save notice happen even when the copy reported errors.
            ResetData();
            DatenGespeichertMelden();
            return;
        }

        #endregion Dialoge zum Hinzufügen

        #region Export

        /// <summary>
        /// Export button: ExportZiel takes precedence over the ExportDateiWaehlen callback, and a
        /// missing or empty file name aborts silently. The result dialog shows the file name.
        /// </summary>
        public async Task BtnExportAsync()
        {
            // With neither a fixed target nor a callback, the name stays null and nothing is
            // exported.
            var fileName = ExportZiel ?? (ExportDateiWaehlen != null ? await ExportDateiWaehlen() : null);
            if (string.IsNullOrEmpty(fileName))
                return;

            bool ok = ExportBeverageLinesToFile(fileName);
            // Both result texts have the file name inserted at {0}.
            await Dialog.ZeigeAsync((ok ? Ausgabetexte.ExportDone : Ausgabetexte.ExportFailed).Replace("{0}", fileName), Ausgabetexte.Export, DialogKnoepfe.Ok);
        }

        /// <summary>
        /// Builds one table per domain with the same fonts and padding, then picks the format by
        /// file name ending: ".pdf", ".xlsx", or CSV for anything else. EndsWith here is
        /// case-sensitive, so "x.PDF" is written as CSV.
        /// </summary>
        private bool ExportBeverageLinesToFile(string fileName)
        {
            ExportCtl ctl = new();
            ctl.SetUseSecondRowColor(true);
            ExportFont headerFont = ExportFont.Serif(14);
            ExportFont tableFont = ExportFont.Serif(14);

            // Each domain returned by GetDomains(true) becomes a separate export block in the same
            // file.
            foreach (Data.CanDomainName domain in GetDataLoader().GetDomainManager().GetDomains(true))
            {
                BeverageExport export = new(GetDataLoader().GetDomainManager().GetDomainTapLayouts(domain).ToList());
                export.SetHeaderFont(headerFont);
                export.SetTableFont(tableFont);
                export.SetTablePadding(5);
                ctl.AddExport(export);
            }

            // Only an interactive PDF export, where ExportZiel is null, opens the default viewer;
            // a viewer failure is logged and does not change the result.
            if (fileName.EndsWith(".pdf"))
            {
                var ok = ctl.SavePdfFile(fileName);
                if (ExportZiel == null)
                {
                    try
                    {
                        Util.OpenPdfWithDefaultViewer(fileName);
                    }
                    catch (Exception exc)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, exc.ToString());
                    }
                }

                return ok;
            }

            // Returns the save result of the chosen format.
            return fileName.EndsWith(".xlsx")
                ? ctl.SaveXlsxFile(fileName)
                : ctl.SaveCsVFile(fileName);
        }

        #endregion Export

        /// <summary>
        /// Ausgabetabelle als Text für automatischen Export.
        /// </summary>
        public string TabelleText => string.Join(" ## ", Zeilen.Select(z => string.Join("|", z.Text)));

        #region Desktop-Grid

        /// <summary>
        /// Grid adapter by row and column index; the row index must lie within Zeilen, otherwise
        /// the indexer throws.
        /// </summary>
        public async Task ZelleDoppelklickAsync(int zeile, int spalte)
            => await DoppelklickAsync(Zeilen[zeile], spalte);

        /// <summary>
        /// Prepares the menu for the cell, writes the computed flags to the console, and runs the
        /// action only when a menu would be shown. The individual enable flags are not checked
        /// before MenuAsync.
        /// </summary>
        public async Task ZelleMenueAsync(int zeile, int spalte, string was)
        {
            var show = KontextmenueVorbereiten(Zeilen[zeile], spalte);
            // Console trace of which menu entries would be enabled for the clicked column.
            Console.WriteLine($"  Menü Spalte {spalte}: zeigen={show} Neu={MenuNewEnabled} Auswahl={MenuSelectEnabled} Bearbeiten={MenuEditEnabled} " +
                              $"Entfernen={MenuRemoveEnabled} Löschen={MenuDeleteEnabled} Umwandeln={MenuConvertEnabled}");
            // Passes was unchanged, so it must be one of the keys MenuAsync handles.
            if (show)
                await MenuAsync(was, Zeilen[zeile], spalte);
        }
        #endregion Desktop-Grid
    }
}
