/*
 * Edits one container scale pool record and its drink article, beverage group, billable key,
 * tolerance and pool-timing settings, and shows the scales and product keys linked to it. LoadData
 * creates or clones the record into cloneContainerScalePool, loads the range values and takes
 * baseline snapshots. DisplayData then pushes that state into the bound properties and refills the
 * dropdowns and grids. UpdateData writes the inputs back into the clone, and DataChanged, SaveData
 * and the field trackers built in the constructor all work from that clone. The _anzeigen flag is
 * set while DisplayData runs, so dropdown change handlers ignore selections the code makes itself.
 */
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using SkiaSharp;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.Masken.SystemComponents;
using ObsaTra.Desktop.Masken.Stammdaten.ProductKey;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Range = ObsaTra.Model.Range;


namespace ObsaTra.Desktop.Masken.Stammdaten.Scales
{
	public partial class UcScaleOpenCargoViewModel : MaskeViewModel
	{
		/// <summary>
		/// The footer offers save, cancel and delete buttons.
		/// </summary>
		public override FussArt Fuss { get => FussArt.SpeichernAbbrechenLoeschen; }

		public bool PoolsettingsVisible => induvidualGroupVisible;
        /// <summary>
        /// Computed once per instance, when the view model is built, by comparing the database
        /// version with "49.0.0"; a result of zero or more means that version or later.
        /// </summary>
        readonly bool induvidualGroupVisible = DBUtilities.CompareVersion(DataLoaderFactory.Instance.GetVersion(true), "49.0.0") >= 0;

        /// <summary>
        /// Re-evaluated on every read, unlike the field above; it also decides whether UpdateData
        /// writes the chosen beverage group into the record.
        /// </summary>
        public bool BeverageGroupVisible => DataLoaderFactory.Instance.GetMajorVersion() >= 50;
        
		/// <summary>
		/// Per-pool values are shown only when the version allows them and global settings are off;
		/// OnChkbxUseGlobalSettingsChanged raises the change notification for this.
		/// </summary>
		public bool EinzelWerteVisible => induvidualGroupVisible && !ChkbxUseGlobalSettings;

        /// <summary>
        /// Shows No while the individual values are visible and Yes otherwise, so the label reads
        /// as the inverse of EinzelWerteVisible.
        /// </summary>
        public string LblYeyNo => EinzelWerteVisible ? Ausgabetexte.No : Ausgabetexte.Yes;
        public string LblDescription => Ausgabetexte.Description;
        public string LblEinstellungen => Ausgabetexte.Settings;
		public string LblOverToleranceMl => Ausgabetexte.OverTolerance;
		public string LblOverToleranceRangePercent => Ausgabetexte.OverToleranceRange;
		public string LblOverToleranceMaxMl => Ausgabetexte.OverToleranceMax;
        /// <summary>
        /// Each info label renders the allowed range of its RangeValue together with the given
        /// unit.
        /// </summary>
        public string LblOverToleranceMlInfo => OverToleranceMl.GetNumericRangeText(Ausgabetexte.ml);
        public string LblOverToleranceRangePercentInfo => OverToleranceRangePercent.GetNumericRangeText(Ausgabetexte.PercentMe);
        public string LblOverToleranceMaxMlInfo => OverToleranceMaxMl.GetNumericRangeText(Ausgabetexte.ml);
        public string LblPreDrawAllowed => Ausgabetexte.PreDrawAllowed;
        public string LblStaffAllowed => Ausgabetexte.StaffAllowed;
		public string LblBreakfastAllowed => Ausgabetexte.BreakfastAllowed;
		public string LblBillableKey => Ausgabetexte.BillableKey;
		public string GrbxPoolsettings => Ausgabetexte.GrbxPoolsettings;
		public string LblUseGlobalSettings => Ausgabetexte.UseGlobalSettings;
		public string LblMinusCreditDeleteMinutes => Ausgabetexte.DebitExpiryTime;
		public string LblPoolSettleMinutes => Ausgabetexte.PoolSettleMinutes;
		public string LblPoolDebitConversionMinutes => Ausgabetexte.PoolDebitConversionMinutes;
		public string LblMinusCreditDeleteMinutesInfo => MinusCreditDeleteMinutes.GetNumericRangeText(Ausgabetexte.Minutes);
		public string LblPoolSettleMinutesInfo => PoolSettleMinutes.GetNumericRangeText(Ausgabetexte.Minutes);
        public string LblPoolDebitConversionMinutesInfo => PoolDebitConversionMinutes.GetNumericRangeText(Ausgabetexte.Minutes);
        public string LblBeverageGroup => Ausgabetexte.BeverageGroup;
		public string LblProdukte => V2Texte.MK_Produkte;
		public string LblScales => Ausgabetexte.Scales;
		public string LblShowData => Ausgabetexte.ProductKeys;
		public string HdrIdentifier => Ausgabetexte.Identifier;
		public string HdrCanNode => Ausgabetexte.CanNode;
		public string HdrEdit => Ausgabetexte.Edit;
		public string HdrModul => Ausgabetexte.Modul;
		public string HdrKeySequence => Ausgabetexte.KeySequence;
		public string HdrName => Ausgabetexte.Name;
		public string HdrTyp => Ausgabetexte.Typ;
		public string HdrAmount => Ausgabetexte.Amount;

		/// <summary>
		/// Hides the whole form when no record is loaded; LoadData clears it for an empty key, and
		/// DeleteDataAsync clears it when the tile cannot be removed.
		/// </summary>
		[ObservableProperty]
		bool _tlpGlobalVisible = true;

        public ObservableCollection<DrinkArticle> ScalePoolArticles { get; } = new();

        public ObservableCollection<SelectorItem> BillableKeyItems { get; } = new();

        public ObservableCollection<DrinkArticleGroup> BeverageGroups { get; } = new();

        [ObservableProperty]
		private string _edtDescription;

		/// <summary>
		/// The default of 999 applies only until the constructor replaces it with the configured
		/// maximum description length.
		/// </summary>
		[ObservableProperty]
        private int _edtDescriptionMaxLength = 999;
        
		[ObservableProperty]
		private DrinkArticle _drpScalePoolArticles;

		/// <summary>
		/// Numeric inputs are held as text and only converted, through RangeValue.SetValue, when
		/// UpdateData runs.
		/// </summary>
		[ObservableProperty]
		private string? _nmOverToleranceMl;

		[ObservableProperty]
		private string? _nmOverToleranceRangePercent;

		[ObservableProperty]
		private string? _nmOverToleranceMaxMl;

		[ObservableProperty]
		private bool _chkPreDrawAllowed;

		[ObservableProperty]
		private bool _chkbxStaffAllowed;

		[ObservableProperty]
		private bool _chkBreakfastAllowed;

		[ObservableProperty]
		private SelectorItem _drpBillableKey;

		[ObservableProperty]
		private bool _chkbxUseGlobalSettings;

		/// <summary>
		/// When unchecked, UpdateData stores int.MinValue as the minus-credit minutes, whatever
		/// number is entered.
		/// </summary>
		[ObservableProperty]
		private bool _chkMinusCreditDeleteMinutes;

		[ObservableProperty]
		private string _nmMinusCreditDeleteMinutes;

		[ObservableProperty]
		private string _nmPoolSettleMinutes;

		[ObservableProperty]
		private string _nmPoolDebitConversionMinutes;

		[ObservableProperty]
		private DrinkArticleGroup _drpBeverageGroup;

        public ObservableCollection<Scale> Scales { get; } = new();

        #region Produkte
        [ObservableProperty]
        private string _edtCountProducte;
        public ObservableCollection<GridDedicatedArticle> DedicatedArticles { get; } = new();
		#endregion

		private readonly ScaleCtl scaleCtl;
        private readonly KeyCtl keyCtl;
        private readonly DrinkArticleGroupsCtl drinkArticleGroupsCtl;
        private readonly DrinkArticleCtl drinkArticleCtl;
        private readonly ContainerScalePoolCtl containerScalePoolCtl;
        private readonly DedicatedArticleCtl dedicatedArticleCtl;
        /// <summary>
        /// A placeholder group offered only in new-entry mode; if it is still selected at save
        /// time, Insert is told to create a drink article.
        /// </summary>
        private readonly DrinkArticleGroup newBeverageGroup;

		/// <summary>
		/// The record being edited. It is null when no record is loaded, and most methods return
		/// early in that case.
		/// </summary>
		private ContainerScalePool cloneContainerScalePool;
        /// <summary>
        /// Baseline copy taken at the end of LoadData; the field trackers compare the clone against
        /// it.
        /// </summary>
        private ContainerScalePool trackerStart;
        /// <summary>
        /// Beverage group id at load time, or -1 before any load; the tracker and DataChanged both
        /// check it separately.
        /// </summary>
        private int orgBeverageGroup = -1;
        /// <summary>
        /// Product count and grid row count captured at load, so the trackers can tell when either
        /// one has changed.
        /// </summary>
        private string startProdukte;
        private int startShowData;

        #region RangeValue
        /// <summary>
        /// Each RangeValue is bound to one system parameter range. LoadData sets its Value from the
        /// record, DisplayData shows its ToString, and UpdateData parses the text back through
        /// SetValue.
        /// </summary>
        private readonly RangeValue OverToleranceMl = new(SysParams.GetRange<Range>("OverToleranceMl"));
        private readonly RangeValue OverToleranceMaxMl = new(SysParams.GetRange<Range>("OverToleranceMaxMl"));
        private readonly RangeValue OverToleranceRangePercent = new(SysParams.GetRange<Range>("OverToleranceRangePercent"));
        private readonly RangeValue MinusCreditDeleteMinutes = new(SysParams.GetRange<Range>("MinusCreditDeleteMinutes_ScaleOpenCargo"));
        private readonly RangeValue PoolDebitConversionMinutes = new(SysParams.GetRange<Range>("PoolDebitConversionMinutes_ScaleOpenCargo"));
        private readonly RangeValue PoolSettleMinutes = new(SysParams.GetRange<Range>("PoolSettleMinutes_ScaleOpenCargo"));
        #endregion

        /// <summary>
        /// True only while DisplayData is running.
        /// </summary>
        private bool _anzeigen;

        public UcScaleOpenCargoViewModel()
		{
			// Each controller is fetched once here and reused by every method below.
			scaleCtl = GetDataLoader().GetScaleCtl();
			keyCtl = GetDataLoader().GetKeyCtl();
			drinkArticleGroupsCtl = GetDataLoader().GetDrinkArticleGroupsCtl();
            drinkArticleCtl = GetDataLoader().GetDrinkArticleCtl();
            containerScalePoolCtl = GetDataLoader().GetContainerScalePoolCtl();
            dedicatedArticleCtl = GetDataLoader().GetDedicatedArticleCtl();

            EdtDescriptionMaxLength = DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;

            // The placeholder is marked as a POOL group and can be deleted; FillDrpBeverageGroup
            // puts it first in the list in new-entry mode.
            newBeverageGroup = new()
            {
                Name = Ausgabetexte.CreateTapBeverageGroup,
                Type = DrinkArticleGroupTypeEnum.POOL,
                Deleteable = true
            };
            #region Eingabeverfolgen
            // Each tracker pairs a label name, an input name and a change test. The tests read
            // cloneContainerScalePool and trackerStart, which LoadData sets.
            FeldVerfolgen("lblOverToleranceMl", "nmOverToleranceMl", delegate { return cloneContainerScalePool.OverToleranceMl != trackerStart.OverToleranceMl; });
            FeldVerfolgen("lblOverToleranceMaxMl", "nmOverToleranceMaxMl", delegate { return cloneContainerScalePool.OverToleranceMaxMl != trackerStart.OverToleranceMaxMl; });
            FeldVerfolgen("lblOverToleranceRangePercent", "nmOverToleranceRangePercent", delegate { return cloneContainerScalePool.OverToleranceRangePercent != trackerStart.OverToleranceRangePercent; });
            // Billable keys are compared through Util.ToTechStringOrEmpty, not by reference.
            FeldVerfolgen("lblBillableKey", "drpBillableKey", delegate { return Util.ToTechStringOrEmpty(cloneContainerScalePool.BillableKey) != Util.ToTechStringOrEmpty(trackerStart.BillableKey); });
            FeldVerfolgen("lblDescription", "edtDescription", delegate { return cloneContainerScalePool.Description != trackerStart.Description; });
            FeldVerfolgen("lblPreDrawAllowed", "chkPreDrawAllowed", delegate { return cloneContainerScalePool.PreDrawAllowed != trackerStart.PreDrawAllowed; });
            FeldVerfolgen("lblStaffAllowed", "chkbxStaffAllowed", delegate { return cloneContainerScalePool.StaffAllowed != trackerStart.StaffAllowed; });
            FeldVerfolgen("lblBreakfastAllowed", "chkBreakfastAllowed", delegate { return cloneContainerScalePool.BreakfastAllowed != trackerStart.BreakfastAllowed; });
            FeldVerfolgen("lblMinusCreditDeleteMinutes", "nmMinusCreditDeleteMinutes", delegate { return cloneContainerScalePool.MinusCreditDeleteMinutes != trackerStart.MinusCreditDeleteMinutes; });
            FeldVerfolgen("lblPoolSettleMinutes", "nmPoolSettleMinutes", delegate { return cloneContainerScalePool.PoolSettleMinutes != trackerStart.PoolSettleMinutes; });
            FeldVerfolgen("lblPoolDebitConversionMinutes", "nmPoolDebitConversionMinutes", delegate { return cloneContainerScalePool.PoolDebitConversionMinutes != trackerStart.PoolDebitConversionMinutes; });
            FeldVerfolgen("lblUseGlobalSettings", "chkbxUseGlobalSettings", delegate { return cloneContainerScalePool.UseGlobalSettings != trackerStart.UseGlobalSettings; });
            // The beverage group is compared by id against orgBeverageGroup, not against
            // trackerStart.
            FeldVerfolgen("lblBeverageGroup", "drpBeverageGroup", delegate { return cloneContainerScalePool.DrinkArticle.DrinkArticleGroup.Id != orgBeverageGroup; });
            // The product count is compared as a string with the count recorded at load.
            FeldVerfolgen("lblProdukte", "edtCountProducte", delegate { return GetCountProducte() != startProdukte; });
            FeldVerfolgen("lblShowData", "dgvShowData", delegate { return DedicatedArticles.Count != startShowData; });
            #endregion
        }

		public UcScaleOpenCargoViewModel(bool neu) : this()
		{
            // A new entry gets a popup key built from a fresh pool for the current module with the
            // id int.MinValue.
            PopupMode = true;
            PopupKnoten = new(FormConnectorEnum.OPEN_CARGO, new ContainerScalePool(GetActModuleNr(), int.MinValue).DBKey);
			SetNewEditMode(true);
		}

		public UcScaleOpenCargoViewModel(ContainerScalePool pool) : this()
		{
            PopupMode = true;
			PopupKnoten = new(FormConnectorEnum.OPEN_CARGO, pool.DBKey);
            SetNewEditMode(false);
        }

        /// <summary>
        /// The footer depends on whether a record is loaded as well as on the mode.
        /// </summary>
        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);
            SetButtonFooter(cloneContainerScalePool != null, newEntryMode);
		}

        /// <summary>
        /// The mode is switched first, so that LoadData takes its create branch; the loaded record
        /// then sets editability before it is displayed.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            SetNewEditMode(true);
			SetEditable(LoadData());
			DisplayData();
            return Task.CompletedTask;
        }

        protected override SmartProduct? LoadData()
		{
            if (NeuAnlageModus)
			{
                // A new record is created for the current module number.
                cloneContainerScalePool = containerScalePoolCtl.CreateNew(GetActModuleNr());
			}
			else
			{
				// With no key there is nothing to load, so the form is hidden, the buttons are
				// disabled and the clone is cleared.
				if(FormConnector.DBKeyIsEmpty())
				{
					TlpGlobalVisible = false;
					cloneContainerScalePool = null;
					SetButtonFooter(false, false);
					return null;
				}

                // The form edits the object returned by ContainerScalePool.Clone, and DataChanged
                // later compares it with the reservoir entry under the same key.
                cloneContainerScalePool = ContainerScalePool.Clone(containerScalePoolCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey));
            }

            if (cloneContainerScalePool == null)
            {
                return null;
            }

			// A fallback pool article is set before the grid fill and the group id read, because
			// both dereference DrinkArticle.
			if (cloneContainerScalePool.DrinkArticle == null)
			{
				cloneContainerScalePool.SetDrinkArticle(containerScalePoolCtl.CreateNewPoolArticle());
			}

			FillGridKeys();
            orgBeverageGroup = cloneContainerScalePool.DrinkArticle.DrinkArticleGroup.Id;

            PoolDebitConversionMinutes.Value = cloneContainerScalePool.PoolDebitConversionMinutes;
            OverToleranceMl.Value = cloneContainerScalePool.OverToleranceMl;
			OverToleranceMaxMl.Value = cloneContainerScalePool.OverToleranceMaxMl;
			OverToleranceRangePercent.Value = cloneContainerScalePool.OverToleranceRangePercent;
			// Stored minus-credit minutes go through MuxMinusCreditDelete before they are shown;
			// the other values are assigned directly.
			MinusCreditDeleteMinutes.Value = MuxMinusCreditDelete.GetContainerScalePoolInputMinutes(cloneContainerScalePool.MinusCreditDeleteMinutes);
			PoolSettleMinutes.Value = cloneContainerScalePool.PoolSettleMinutes;

			// The snapshots are taken last, so they include the fallback article and the filled
			// key grid.
			trackerStart = ContainerScalePool.Clone(cloneContainerScalePool);
			startProdukte = GetCountProducte();
			startShowData = DedicatedArticles.Count;
            return cloneContainerScalePool;
		}

		protected override void DisplayData()
		{
			if (cloneContainerScalePool == null)
            {
                return;
            }

            // This suppresses OnDrpScalePoolArticlesChanged while the dropdowns below are
            // refilled; it is reset at the end of the method.
            _anzeigen = true;
            TlpGlobalVisible = true;
			if (cloneContainerScalePool.DrinkArticle == null)
			{
				cloneContainerScalePool.SetDrinkArticle(containerScalePoolCtl.CreateNewPoolArticle());
			}

			NmOverToleranceRangePercent = OverToleranceRangePercent.ToString();
            NmOverToleranceMaxMl = OverToleranceMaxMl.ToString();
			NmOverToleranceMl = OverToleranceMl.ToString();
            NmMinusCreditDeleteMinutes = MinusCreditDeleteMinutes.ToString();
			NmPoolDebitConversionMinutes = PoolDebitConversionMinutes.ToString();
			NmPoolSettleMinutes = PoolSettleMinutes.ToString();

			// The checkbox state is derived from the stored minutes; UpdateData reverses this by
			// writing int.MinValue when the box is cleared.
			ChkMinusCreditDeleteMinutes = MuxMinusCreditDelete.IsPoolActive(cloneContainerScalePool.MinusCreditDeleteMinutes);
			ChkBreakfastAllowed = cloneContainerScalePool.BreakfastAllowed;
			ChkbxStaffAllowed = cloneContainerScalePool.StaffAllowed;
			ChkPreDrawAllowed = cloneContainerScalePool.PreDrawAllowed;
			ChkbxUseGlobalSettings = cloneContainerScalePool.UseGlobalSettings;
			EdtDescription = cloneContainerScalePool.Description;
			EdtCountProducte = GetCountProducte();

			// Each fill method clears its selection before rebuilding its list, so no stale item
			// stays selected.
			FillDrpAbrechnungseinheit();
            FillDrpScalepoolArticles();
            FillDrpBeverageGroup();
            FillGridScales();

            SetButtonFooter(true, NeuAnlageModus);
			// Only existing records are validated when shown; new ones are not validated here.
			if (!NeuAnlageModus)
			{
				DataValid();
			}
			_anzeigen = false;
		}

		/// <summary>
		/// Builds the POOL group list and selects the pool's current group.
		/// </summary>
		private void FillDrpBeverageGroup()
		{
			DrpBeverageGroup = null;
			BeverageGroups.Clear();

			if (drinkArticleGroupsCtl == null)
            {
                return;
            }
			
            if (NeuAnlageModus)
			{
                BeverageGroups.Add(newBeverageGroup);
            }

            // The second argument, false, is passed both to this reservoir query and to the lookup
            // below.
            foreach (DrinkArticleGroup beverage in drinkArticleGroupsCtl.GetReservoir().GetSmartProducts(DrinkArticleGroupTypeEnum.POOL, false))
			{
				BeverageGroups.Add(beverage);
			}

			// New entries always start on the placeholder group.
			if (NeuAnlageModus || cloneContainerScalePool.DrinkArticle == null)
			{
				DrpBeverageGroup = newBeverageGroup;
                return;
            }

            // The group is looked up by DBKey(0, id), and the matching list instance is selected
            // by Equals. The selection stays null if the lookup fails or the group is not in the
            // POOL list.
            DrinkArticleGroup actbeverage = drinkArticleGroupsCtl.GetReservoir().GetSmartProduct(new DBKey(0, cloneContainerScalePool.DrinkArticle.DrinkArticleGroup.Id), false);
			DrpBeverageGroup = actbeverage == null ? null : BeverageGroups.FirstOrDefault(x => x.Equals(actbeverage));
        }
        
        private void FillDrpScalepoolArticles()
		{
			DrpScalePoolArticles = null;
            ScalePoolArticles.Clear();

            // All scale-container articles are listed, and the pool's own article is selected by
            // Equals; the selection is null when none matches.
            foreach (DrinkArticle dcArt in GetDataLoader().GetDrinkArticleCtl().GetDrinkArticles(DrinkArticleTypeEnum.SCALE_CONTAINER))
            {
                ScalePoolArticles.Add(dcArt);
            }

            DrpScalePoolArticles = ScalePoolArticles.FirstOrDefault(x => x.Equals(cloneContainerScalePool.DrinkArticle));
        }

        private void FillDrpAbrechnungseinheit()
        {
            DrpBillableKey = null;
            BillableKeyItems.Clear();
            // The first entry means "not billed" and has the id int.MinValue. A pool without a
            // billable key maps to int.MinValue below, so it selects this entry.
            BillableKeyItems.Add(new(Ausgabetexte.NichtAbgerechnet, int.MinValue));

            foreach (Key key in keyCtl.GetKeys(cloneContainerScalePool))
            {
                BillableKeyItems.Add(new SelectorItem(key.GetKeyExtendesDescription(), key.Id, key));
            }

            DrpBillableKey = BillableKeyItems.FirstOrDefault(x => x.Id == (cloneContainerScalePool.BillableKey?.Id ?? int.MinValue));
        }

        /// <summary>
        /// Returns, as text, the number of dedicated articles for the pool's module and article.
        /// DisplayData, the tracker and the load baseline all use it.
        /// </summary>
        private string GetCountProducte()
		{
			return dedicatedArticleCtl.GetDedicatedArticles(cloneContainerScalePool.ModuleNr, cloneContainerScalePool.DrinkArticle, dedicatedArticleCtl.GetReservoir()).Count.ToString();
		}

		#region Grids

		private void FillGridScales()
		{
			Scales.Clear();

			foreach (Scale scale in scaleCtl.GetScales(cloneContainerScalePool))
			{
                Scales.Add(scale);
            }
		}

		/// <summary>
		/// After the scale popup closes, the scale list is reloaded to show any edits.
		/// </summary>
		public async Task WaageBearbeitenAsync(Scale? scale)
		{
			if (scale == null)
            {
                return;
            }

            await TaltanorPopupFenster.ZeigeAsync(new UcScalesViewModel(scale), Ausgabetexte.FormConnectorEnum_SCALES);
            FillGridScales();
		}

        private void FillGridKeys()
		{
			DedicatedArticles.Clear();

            // The rows come from the same query as GetCountProducte, so the grid and the count
            // stay consistent.
            foreach (GridDedicatedArticle gridDedicatedArticle in dedicatedArticleCtl.CreateGridDedicatedArticleList(dedicatedArticleCtl.GetDedicatedArticles(cloneContainerScalePool.ModuleNr, cloneContainerScalePool.DrinkArticle, dedicatedArticleCtl.GetReservoir())))
            {
                DedicatedArticles.Add(gridDedicatedArticle);
            }
		}

		/// <summary>
		/// Rows without a key are ignored; after the key editor closes, both grids are reloaded.
		/// </summary>
		public async Task TasteBearbeitenAsync(GridDedicatedArticle zeile)
		{
			if (zeile?.Key == null)
            {
                return;
            }

			await FrmProductKey.OeffnenAsync(zeile.Key, true);
			FillGridKeys();
			FillGridScales();
		}
	

		#endregion

		/// <summary>
		/// Copies all input state into the clone; DataChanged and SaveData both call this first.
		/// </summary>
		protected override void UpdateData()
		{
			if (cloneContainerScalePool == null)
				return;

			// The description text is written to the drink article's name, and Text receives the
			// current name as its second argument.
			cloneContainerScalePool.DrinkArticle.Name = Text(EdtDescription, cloneContainerScalePool.DrinkArticle.Name);
			cloneContainerScalePool.OverToleranceMaxMl = OverToleranceMaxMl.SetValue(NmOverToleranceMaxMl);
			cloneContainerScalePool.OverToleranceMl = OverToleranceMl.SetValue(NmOverToleranceMl);
			cloneContainerScalePool.OverToleranceRangePercent = OverToleranceRangePercent.SetValue(NmOverToleranceRangePercent);
			cloneContainerScalePool.PreDrawAllowed = ChkPreDrawAllowed;
			// This value may be overwritten below when the minus-credit checkbox is cleared.
			cloneContainerScalePool.MinusCreditDeleteMinutes = MinusCreditDeleteMinutes.SetValue(NmMinusCreditDeleteMinutes);
			cloneContainerScalePool.PoolSettleMinutes = PoolSettleMinutes.SetValue(NmPoolSettleMinutes);
			cloneContainerScalePool.PoolDebitConversionMinutes = PoolDebitConversionMinutes.SetValue(NmPoolDebitConversionMinutes);
			cloneContainerScalePool.UseGlobalSettings = ChkbxUseGlobalSettings;
            cloneContainerScalePool.StaffAllowed = ChkbxStaffAllowed;
			cloneContainerScalePool.BreakfastAllowed = ChkBreakfastAllowed;

			// The group is applied only from major version 50 on, and only when something is
			// selected.
			if (BeverageGroupVisible && DrpBeverageGroup != null)
			{
                cloneContainerScalePool.DrinkArticle.DrinkArticleGroup = DrpBeverageGroup;
            }

			if (!ChkMinusCreditDeleteMinutes)
			{
                cloneContainerScalePool.MinusCreditDeleteMinutes = int.MinValue;
            }
			// The "not billed" entry is created without a key argument, and the cast yields null
			// for any tag that is not a Key.
			cloneContainerScalePool.SetBillableKey(DrpBillableKey?.Tag as Key);
		}

		/// <summary>
		/// Writes the inputs first, then deep-compares the clone with the stored record; the group
		/// id is checked on its own afterwards.
		/// </summary>
		public override bool DataChanged()
		{
			if (cloneContainerScalePool == null)
				return false;

			UpdateData();
			if (!cloneContainerScalePool.EqualsDeep(containerScalePoolCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey)))
			{
				return true;
			}
			return orgBeverageGroup.Equals(cloneContainerScalePool.DrinkArticle.DrinkArticleGroup.Id) == false;
		}

		/// <summary>
		/// With no record loaded, there is nothing to validate, so the data counts as valid.
		/// </summary>
		protected override bool DataValid()
		{
			if (cloneContainerScalePool == null)
            {
                return true;
            }

			return DataValid(cloneContainerScalePool, false, PopupMode);
		}

		/// <summary>
		/// Nothing is written when validation fails. The stored record is re-read afterwards,
		/// whatever isOk is, and handed to the popup, the menu or the form connector.
		/// </summary>
		public override bool SaveData()
		{
			UpdateData();

			if (DataValid() == false) return false;

			bool isOk;

			if (NeuAnlageModus)
			{
                // The Equals test against the placeholder decides whether Insert also creates a
                // drink article.
                bool createDrinkArticle = cloneContainerScalePool.DrinkArticle.DrinkArticleGroup.Equals(newBeverageGroup);
                isOk = containerScalePoolCtl.Insert(cloneContainerScalePool, createDrinkArticle);
            }
			else
			{
				// The stored article is read before Update, so PersistDrinkArticleChange can
				// compare it with the new one after a successful update.
				DrinkArticle orgArticle = containerScalePoolCtl.GetContainerScalePool(cloneContainerScalePool.DBKey)?.DrinkArticle;

                isOk = containerScalePoolCtl.Update(cloneContainerScalePool, cloneContainerScalePool.DBKey);
				if(isOk)
				{
                    containerScalePoolCtl.PersistDrinkArticleChange(cloneContainerScalePool, orgArticle);
                    if (cloneContainerScalePool.DrinkArticle != null)
                    {
                        drinkArticleCtl.Update(cloneContainerScalePool.DrinkArticle, cloneContainerScalePool.DrinkArticle.DBKey);
                    }
                }
            }

            ContainerScalePool aktPool = containerScalePoolCtl.GetReservoir().GetSmartProduct(cloneContainerScalePool.DBKey);

            // In a popup, the reloaded pool is passed back and the popup closes.
            if (PopupMode)
            {
				PopupBeenden(aktPool);
                return isOk;
            }

            // Outside a popup, a saved new record clears the clone, leaves new-entry mode and
            // opens a tile for the pool.
            if (NeuAnlageModus)
			{
				cloneContainerScalePool = null;
                SetNewEditMode(false);
				Menue?.NeueKachel(aktPool);
                return isOk;
			}
			// For an edited record, the connector receives the reloaded pool and the form is
			// reset.
			FormConnector.Update(aktPool);
			ResetData();
			return isOk;
		}

        /// <summary>
        /// Nothing happens without a valid connector and a loaded record, or if the first delete
        /// question is declined.
        /// </summary>
        protected override async Task DeleteDataAsync()
        {
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneContainerScalePool == null)
            {
                return;
            }

            if (!await FormUtils.AskDeleteAsync(Ausgabetexte.Device, containerScalePoolCtl, cloneContainerScalePool))
            {
                return;
            }

            bool removeKeys = false;
            List<Key> keyList = keyCtl.GetKeys(cloneContainerScalePool);

            // When keys are linked, for example 3, the first dialog names that count and needs Yes
            // to go on. The second dialog decides: Yes deletes the keys too, No keeps them, and
            // Cancel stops.
            if (keyList.Count > 0)
            {
                string title = ObsaTra.Model.Util.EnumTranslate(KeyTypeEnum.CONTAINER) + " " + Ausgabetexte.Delete;
                if (await Dialog.ZeigeAsync(string.Format(V2Texte.MK_PoolNochTasten, keyList.Count) + " " + Environment.NewLine + V2Texte.MK_PoolWirklichLoeschen, title, DialogKnoepfe.JaNeinAbbrechen) != DialogErgebnis.Ja)
                {
                    return;
                }

                DialogErgebnis result = await Dialog.ZeigeAsync(V2Texte.MK_PoolTastenAuchLoeschen, title, DialogKnoepfe.JaNeinAbbrechen);

                if (result == DialogErgebnis.Abbrechen)
                {
                    return;
                }

                removeKeys = result == DialogErgebnis.Ja;
            }

            if (containerScalePoolCtl.Delete(cloneContainerScalePool, removeKeys))
            {
                cloneContainerScalePool = null;

                // If there is no menu or the tile cannot be removed, the form is hidden and its
                // buttons are disabled.
                if (Menue == null || !Menue.EntferneKachel(FormConnector))
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                }

                DatenGespeichertMelden();
            }
        }

        /// <summary>
        /// Reacts only to user selections. The description takes the article's name, and the pool
        /// gets a clone of the chosen article.
        /// </summary>
        partial void OnDrpScalePoolArticlesChanged(DrinkArticle value)
        {
            if (_anzeigen || value == null || cloneContainerScalePool == null)
            {
                return;
            }
            EdtDescription = value.Name;
            cloneContainerScalePool.SetDrinkArticle(DrinkArticle.Clone(value));
        }

        /// <summary>
        /// Both dependent properties are notified so the individual-value fields and the Yes/No
        /// label update together.
        /// </summary>
        partial void OnChkbxUseGlobalSettingsChanged(bool value)
        {
            OnPropertyChanged(nameof(EinzelWerteVisible));
			OnPropertyChanged(nameof(LblYeyNo));
        }
	}
}
