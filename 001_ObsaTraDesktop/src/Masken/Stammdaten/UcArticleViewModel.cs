/*
 * Edits one drink article in a form-style view model, either inside an article list, as a popup,
 * or as a new entry. LoadData takes three independent clones of the stored article: the working
 * copy that controls write into, a baseline for DataChanged, and a snapshot for per-field change
 * tracking. DisplayData copies the working copy into the bound properties, and UpdateData writes
 * them back. VorSpeichernAsync runs the confirmation dialogs and leaves a cancel flag and a PLU
 * takeover article for SaveData, which stores the article, saves a pending image first, and
 * updates the menu tiles. Several controls and group rules depend on the data loader's major
 * version, with thresholds at 50 and 65.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Stammdaten.ProductKey;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcArticleViewModel : MaskeViewModel
{
    private readonly DrinkArticleCtl drinkArticlesCtl;
    private readonly SmartImageCtl smartImageCtl;
    /// <summary>
    /// Working copy that the controls write into through UpdateData; null means no article is
    /// shown, and most methods return early in that case.
    /// </summary>
    private DrinkArticle cloneDrinkArticle;
    /// <summary>
    /// Baseline for DataChanged, cloned separately from the same stored article; it stays null for
    /// a new article.
    /// </summary>
    private DrinkArticle oldDrinkArticle;
    /// <summary>
    /// Snapshot taken at the end of LoadData; the field-tracking predicates compare the working
    /// copy against it.
    /// </summary>
    private DrinkArticle trackerStart;
    /// <summary>
    /// Types the opening list accepts; SaveData removes an edited article's tile when its saved
    /// type is no longer among them.
    /// </summary>
    private readonly List<DrinkArticleTypeEnum> validDrinkArticleTypeEnum = new List<DrinkArticleTypeEnum>();
    /// <summary>
    /// Set once a new image has been loaded, so DataChanged reports a change without comparing
    /// articles.
    /// </summary>
    private bool loadImage;
    private string actNewImageFileName;
    private Bitmap actNewImage;
    /// <summary>
    /// int.MinValue means the pending image has no stored id yet; SaveNewImage keeps the id
    /// returned by the first successful save.
    /// </summary>
    private int actNewImageId = int.MinValue;
    /// <summary>
    /// Set by VorSpeichernAsync when a dialog is declined; SaveData reads it once and clears it.
    /// </summary>
    private bool speichernAbgebrochen;
    /// <summary>
    /// Found in VorSpeichernAsync and reused by SaveData, so the lookup is not repeated after the
    /// name-collision dialog.
    /// </summary>
    private DrinkArticle pluTakeoverArticle;
    /// <summary>
    /// True while DisplayData fills the controls, so the PLU change handlers do not check the PLU
    /// against half-loaded values.
    /// </summary>
    private bool _anzeigen;
    
    public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

    public int EdtNameMaxLength => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDspTxtLength;
    public int EdtShortNameMaxLength => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDspTxtLengthShort;

    public bool StateVisible => !PopupMode;
    /// <summary>
    /// Version gates: 50 to 64 shows both group pickers, and 65 and above shows only the product
    /// group, since there the product group is the article's group.
    /// </summary>
    public bool ProductGroupVisible => DataLoaderFactory.Instance.GetMajorVersion() >= 50;
    public bool BeverageGroupVisible =>
        DataLoaderFactory.Instance.GetMajorVersion() >= 50 &&
        DataLoaderFactory.Instance.GetMajorVersion() < 65;

    public bool AbV65 => DataLoaderFactory.Instance.GetMajorVersion() >= 65;
    public string LblName => Ausgabetexte.Name;
    public string LblPlu => Ausgabetexte.Plu;
    public string LblPluRange => Ausgabetexte.PluRange;
    public string LblState => Ausgabetexte.ArticleWorkingState;
    public string LblProductGroup => Ausgabetexte.ProductGroup;
    public string LblBeverageGroup => Ausgabetexte.BeverageGroup;
    public string LblShortName1 => Ausgabetexte.ShortName1;
    public string LblShortName2 => Ausgabetexte.ShortName2;
    public string LblCashArticleName => Ausgabetexte.CashArticleName;
    public string LblDescription => Ausgabetexte.Description;
    public string LblPrice1InCent => Ausgabetexte.Price + " 1";
    public string LblPrice2InCent => Ausgabetexte.Price + " 2";
    public string LblPrice3InCent => Ausgabetexte.Price + " 3";
    public string LblPrice4InCent => Ausgabetexte.Price + " 4";
    public string BtnLoadNewImage => Ausgabetexte.LoadImage;
    public string PluWarnung => Ausgabetexte.Error_Plu_AlreadyExist;

    public string HdrDisplay => Ausgabetexte.Display;
    public string HdrModul => Ausgabetexte.Modul;
    public string HdrKeySequence => Ausgabetexte.KeySequence;
    public string HdrTyp => Ausgabetexte.Typ;
    public string HdrAmount => Ausgabetexte.Amount;
    public string HdrPieces => Ausgabetexte.Pieces;
    public string HdrEdit => Ausgabetexte.Edit;

    #region Visibility
    
    [ObservableProperty]
    private bool _tlpGlobalVisible = true;

    #endregion
    

    #region Listenbindung
    
    public System.Collections.ObjectModel.ObservableCollection<SelectorItem> TypeItems { get; } = new System.Collections.ObjectModel.ObservableCollection<SelectorItem>();
    
    public System.Collections.ObjectModel.ObservableCollection<DrinkArticleGroup> ProductGroups { get; } =
        new System.Collections.ObjectModel.ObservableCollection<DrinkArticleGroup>();
    
    public System.Collections.ObjectModel.ObservableCollection<DrinkArticleGroup> BeverageGroups { get; } =
        new System.Collections.ObjectModel.ObservableCollection<DrinkArticleGroup>();
    
    public System.Collections.ObjectModel.ObservableCollection<GridKey> ProductKeys { get; } =
        new System.Collections.ObjectModel.ObservableCollection<GridKey>();
    #endregion
    
    #region TextControls
    [ObservableProperty]
    private string _edtName;
    [ObservableProperty]
    private decimal? _nmPlu;
    /// <summary>
    /// Skipped while DisplayData fills the fields; DisplayData runs the same check once after all
    /// fields are set.
    /// </summary>
    partial void OnNmPluChanged(decimal? value)
    {
        if(!_anzeigen)
        {
            IsPluValid(PluWert(value));
            SetPluDesciption();
        }
    }
    [ObservableProperty]
    private bool _pbxWarningPluVisible;
    [ObservableProperty]
    private bool _chkbxPluRange;
    [ObservableProperty]
    private decimal? _nmPluRange;
    partial void OnNmPluRangeChanged(decimal? value)
    {
        if(!_anzeigen)
        {
            SetPluDesciption();
        }
    }

    [ObservableProperty]
    private string _lblPluRangeDescription = "";
    
    [ObservableProperty]
    private SelectorItem _drpType;

    [ObservableProperty]
    private DrinkArticleGroup _drpProductGroup;

    [ObservableProperty]
    private DrinkArticleGroup _drpBeverageGroup;

    [ObservableProperty]
    private string _edtShortName1;

    [ObservableProperty]
    private string _edtShortName2;
    
    [ObservableProperty]
    private string _edtCashArticleName;

    [ObservableProperty]
    private string _edtDescription;

    [ObservableProperty]
    private string _nmPrice1InCent;

    [ObservableProperty]
    private string _nmPrice2InCent;

    [ObservableProperty]
    private string _nmPrice3InCent;

    [ObservableProperty]
    private string _nmPrice4InCent;
    #endregion
    
    [ObservableProperty]
    private Bitmap _pbxPicture;
    [ObservableProperty]
    private string _lblImageInfo = "";
    #region Bildeinbindung

    [ObservableProperty]
    private bool _grpbxNewImageSizeVisible;
    [ObservableProperty]
    private int _bildGroesse = 200;
    /// <summary>
    /// Reloads the chosen file at the new size; SetImageSize returns at once when no file has been
    /// chosen.
    /// </summary>
    partial void OnBildGroesseChanged(int value)
    {
        SetImageSize(actNewImageFileName);
    }

    #endregion
    
    [ObservableProperty]
    private bool _pnlPictureVisible;

    [ObservableProperty]
    private bool _gridVisible;

    public UcArticleViewModel()
    {
        drinkArticlesCtl = GetDataLoader().GetDrinkArticleCtl();
        smartImageCtl = GetDataLoader().GetSmartImageCtl();
        
        // Each call pairs a label and a control name with a predicate that is true when the
        // working copy differs from trackerStart. The predicates read both fields when they run,
        // so they are only meaningful after LoadData has set them.
        FeldVerfolgen("lblName", "edtName", () => cloneDrinkArticle.Name !=  trackerStart.Name);
        FeldVerfolgen("lblDescription", "edtDescription", () => cloneDrinkArticle.Description != trackerStart.Description);
        FeldVerfolgen("lblShortName1", "edtShortName1", () => cloneDrinkArticle.ShortName1 != trackerStart.ShortName1);
        FeldVerfolgen("lblState", "drpType", () => cloneDrinkArticle.Type != trackerStart.Type);
        FeldVerfolgen("lblPlu", "nmPlu", () => cloneDrinkArticle.Plu != trackerStart.Plu);
        FeldVerfolgen("lblShortName2", "edtShortName2", () => cloneDrinkArticle.ShortName2 != trackerStart.ShortName2);
        FeldVerfolgen("chkbxPluRange", "nmPluRange", () => cloneDrinkArticle.PluRange != trackerStart.PluRange);
        FeldVerfolgen("lblCashArticleName", "edtCashArticleName", () => cloneDrinkArticle.CashArticleName != trackerStart.CashArticleName);
        // Flags a change only when the copy has a group whose Id differs from the snapshot's, with
        // -1 standing for no group. Example: snapshot without a group and copy with group 7 gives
        // 7 != -1, which counts as changed. A copy whose group was cleared to null is not flagged.
        FeldVerfolgen("lblProductGroup", "drpProductGroup",
            () => cloneDrinkArticle.DrinkArticleGroup != null &&
                  cloneDrinkArticle.DrinkArticleGroup.Id != (trackerStart.DrinkArticleGroup?.Id ?? -1));
        FeldVerfolgen("lblPrice1InCent", "nmPrice1InCent",
            () => cloneDrinkArticle.Price1InCent != trackerStart.Price1InCent);
        FeldVerfolgen("lblPrice2InCent", "nmPrice2InCent",
            () => cloneDrinkArticle.Price2InCent != trackerStart.Price2InCent);
        FeldVerfolgen("lblPrice3InCent", "nmPrice3InCent",
            () => cloneDrinkArticle.Price3InCent != trackerStart.Price3InCent);
        FeldVerfolgen("lblPrice4InCent", "nmPrice4InCent",
            () => cloneDrinkArticle.Price4InCent != trackerStart.Price4InCent);
    }
    
    /// <summary>
    /// Opens the given stored article as a popup and looks it up by its DBKey; new-entry mode is
    /// switched off.
    /// </summary>
    public UcArticleViewModel(DrinkArticle artikel) : this()
    {
        PopupMode = true;
        PopupKnoten = new MenueKnoten(FormConnectorEnum.DRINK_ARTICLE, artikel.DBKey);
        SetNewEditMode(false);
    }

    /// <summary>
    /// Creates a popup for a new article with an empty DBKey and new-entry mode on.
    /// </summary>
    public static UcArticleViewModel NeuPopup()
    {
        UcArticleViewModel maske = new UcArticleViewModel
        {
            PopupMode = true,
            PopupKnoten = new MenueKnoten(FormConnectorEnum.DRINK_ARTICLE, new DBKey())
        };
        maske.SetNewEditMode(true);
        return maske;
    }

    /// <summary>
    /// Writes the controls into the working copy before returning it, so the caller gets the edited
    /// values; the result is null when no article is loaded.
    /// </summary>
    public DrinkArticle GetDrinkArticle()
    {
        UpdateData();
        return cloneDrinkArticle;
    }

    public override void ResetData()
    {
        base.ResetData();
        
        SetVisible();
        SetButtonFooter();
    }

    protected override Task AddNewEntryAsync()
    {
        // SetNewEditMode must run before LoadData, because LoadData chooses between creating and
        // cloning by NeuAnlageModus.
        if (!NeuSichtbar)
            return Task.CompletedTask;
        SetNewEditMode(true);
        
        SetEditable(LoadData());

        DisplayData();
        
        SetVisible();
        SetButtonFooter();
        return Task.CompletedTask;
    }
    
    void SetButtonFooter()
    {
        // In popup mode the footer buttons are left as they are.
        if (PopupMode)
            return;
        
        SetButtonFooter(cloneDrinkArticle != null, NeuAnlageModus);

        // Article lists keep the visibility set by the base call. The plain article connector
        // forces New on and Delete off, and any other connector hides both.
        switch (FormConnector.FormConnectorEnum)
        {
            case FormConnectorEnum.ARTICLE_KNOWN:
            case FormConnectorEnum.ARTICLE_UNKNOWN:
            case FormConnectorEnum.ARTICLE_IGNORED:
                break;
            case FormConnectorEnum.DRINK_ARTICLE:
                NeuSichtbar = true;
                LoeschenSichtbar = false;
                break;
            default:
                NeuSichtbar = false;
                LoeschenSichtbar = false;
                break;
        }
    }
    
    private void SetVisible()
    {
        // The form stays visible in popup or new mode; in a list it shows only when a record key
        // is selected.
        TlpGlobalVisible = PopupMode || NeuAnlageModus || !FormConnector.DBKeyIsEmpty();
        PnlPictureVisible = !PopupMode &&
                            smartImageCtl != null &&
                            !NeuAnlageModus;
        GridVisible = !NeuAnlageModus;
        // StateVisible is computed from PopupMode and has no backing field, so its change is
        // raised by hand.
        OnPropertyChanged(nameof(StateVisible));
    }

    protected override SmartProduct LoadData()
    {
        GueltigeTypenSetzen();
        
        // A pending image from a previous article is dropped, and the next save starts with no
        // image id.
        ClearNewImage();
        actNewImageId = int.MinValue;
        GrpbxNewImageSizeVisible = false;

        if (NeuAnlageModus)
        {
            // A new article gets initial values here, and oldDrinkArticle stays null, so there is
            // no stored baseline to compare against.
            cloneDrinkArticle = new DrinkArticle();
            InitDataManager.Instance.InitSmartProduct(cloneDrinkArticle);
            oldDrinkArticle = null;
        }
        else
        {
            if (FormConnector.DBKeyIsEmpty())
            {
                cloneDrinkArticle = null;
                return null;
            }

            // Two separate clones of the same stored article, so edits to the working copy leave
            // the DataChanged baseline untouched.
            cloneDrinkArticle = DrinkArticle.Clone(drinkArticlesCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
            oldDrinkArticle = DrinkArticle.Clone(drinkArticlesCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
        }

        if (cloneDrinkArticle == null)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "Keinen Artikel gefunden für " + FormConnector);
            return null;
        }
        trackerStart = DrinkArticle.Clone(cloneDrinkArticle);
        return cloneDrinkArticle;
    }

    /// <summary>
    /// Fills the bound properties from the working copy; the order of steps matters because of the
    /// _anzeigen guard.
    /// </summary>
    protected override void DisplayData() 
    {
        if (cloneDrinkArticle == null)
            return;

        _anzeigen = true;
        EdtName = cloneDrinkArticle.Name;
        EdtDescription = cloneDrinkArticle.Description;
        EdtShortName1 = cloneDrinkArticle.ShortName1;
        EdtShortName2 = cloneDrinkArticle.ShortName2;
        EdtCashArticleName = cloneDrinkArticle.CashArticleName;
        // Stored negative PLU values are shown as 0. UpdateData's comparison with NmWert keeps
        // them unchanged as long as the field is not edited.
        NmPlu = NmWert(cloneDrinkArticle.Plu);
        NmPluRange = NmWert(cloneDrinkArticle.PluRange);
        NmPrice1InCent = Util.CentToCurrencyString(cloneDrinkArticle.Price1InCent, true);
        NmPrice2InCent = Util.CentToCurrencyString(cloneDrinkArticle.Price2InCent, true);
        NmPrice3InCent = Util.CentToCurrencyString(cloneDrinkArticle.Price3InCent, true);
        NmPrice4InCent = Util.CentToCurrencyString(cloneDrinkArticle.Price4InCent, true);
        FillDrpState();
        FillDrpProductGroup();
        FillDrpBeverageGroup();
        
        PbxPicture = ArtikelBilder.Laden(drinkArticlesCtl, cloneDrinkArticle);
        SetSizeInfo(PbxPicture);
        FillGrid();
        _anzeigen = false;
        // The guard is cleared first, then the warning and the range text are computed once from
        // the stored values.
        IsPluValid(cloneDrinkArticle.Plu);
        SetPluDesciption();
        if (PopupMode)
            SetVisible();
    }

    /// <summary>
    /// Maps any negative value to 0 for display, for example -1 or int.MinValue to 0.
    /// </summary>
    private static decimal NmWert(int wert)
    {
        return wert < 0 ? 0 : wert;
    }

    /// <summary>
    /// Artikeltypen der Liste, aus der die Maske geoeffnet wurde; ein Artikel, dessen Typ nach dem
    /// Speichern nicht mehr dazu passt, verlaesst die Liste. Ohne Artikelliste gilt jeder Typ.
    /// </summary>
    private void GueltigeTypenSetzen()
    {
        validDrinkArticleTypeEnum.Clear();
        validDrinkArticleTypeEnum.AddRange(GueltigeTypen(FormConnector?.FormConnectorEnum));
    }

    /// <summary>
    /// Artikeltypen einer Artikelliste, dieselben, die ihr Validator im Menuebaum prueft; ohne
    /// Artikelliste jeder Typ. Die Kacheln der Liste zeigen nur Artikel dieser Typen.
    /// </summary>
    internal static DrinkArticleTypeEnum[] GueltigeTypen(FormConnectorEnum? liste) => liste switch
    {
        FormConnectorEnum.ARTICLE_KNOWN => [DrinkArticleTypeEnum.KNOWN],
        FormConnectorEnum.ARTICLE_UNKNOWN => [DrinkArticleTypeEnum.UNKNOWN, DrinkArticleTypeEnum.NOT_ASSIGNED],
        FormConnectorEnum.ARTICLE_IGNORED => [DrinkArticleTypeEnum.IGNORED],
        _ => Enum.GetValues<DrinkArticleTypeEnum>()
    };

    /// <summary>
    /// Builds the type choices from MuxDrinkArticle.GetSelectableTypes for the current type.
    /// </summary>
    private void FillDrpState()
    {
        DrpType = null;
        TypeItems.Clear();
        List<DrinkArticleTypeEnum> types = MuxDrinkArticle.GetSelectableTypes(cloneDrinkArticle.Type);
        // When the current type is the only choice, a single entry is shown and its text explains
        // why. If the article is used only in the active module, it shows the translated type;
        // otherwise it shows the UsedInModul text with the module numbers, for example " (2,3)"
        // for modules 2 and 3.
        if (types.Count == 1 && types[0] == cloneDrinkArticle.Type)
        {
            List<int> modules = GetDataLoader().GetDrinkArticlesInUseCtl().GetUsedModule(cloneDrinkArticle);
            if (modules.Count == 1 && modules[0] == DataLoaderFactory.Instance.GetActiveModuleNr())
            {
                TypeItems.Add(new SelectorItem(Util.EnumTranslate(cloneDrinkArticle.Type), (int)cloneDrinkArticle.Type));
                
            }
            else
            {
                TypeItems.Add(new SelectorItem(Ausgabetexte.UsedInModul.Replace("{0}", " (" + string.Join(",", modules ) + ")"), (int)cloneDrinkArticle.Type));
            }
        }
        else
        {
            foreach (DrinkArticleTypeEnum typ in types)
            {
                TypeItems.Add(new SelectorItem(Util.EnumTranslate(typ), (int)typ));
            }
        }

        // If the current type is not among the items, the selection stays null, and UpdateData
        // then keeps the stored type.
        DrpType = TypeItems.FirstOrDefault(x => x.Id == (int)cloneDrinkArticle.Type);
    }

    /// <summary>
    /// Clears the selection before the list, so the binding does not keep a group from a previous
    /// article; without a group controller both stay empty.
    /// </summary>
    private void FillDrpProductGroup()
    {
        DrpProductGroup = null;
        ProductGroups.Clear();
        DrinkArticleGroupsCtl ctl = GetDataLoader().GetDrinkArticleGroupsCtl();
        if(ctl == null)
            return;
                                         
        foreach (DrinkArticleGroup gr in ctl.GetReservoir().GetSmartProducts(DrinkArticleGroupTypeEnum.PRODUCT, true))
        {
            ProductGroups.Add(gr);
        }

        // From version 65 the article's own group is the target, with "not assigned" used when it
        // has none. If the target is not in the product list, for example a beverage group, "not
        // assigned" is selected instead.
        if (DataLoaderFactory.Instance.GetMajorVersion() >= 65)
        {
            DrinkArticleGroup soll = cloneDrinkArticle.DrinkArticleGroup ?? ctl.NotAssigned(DrinkArticleGroupTypeEnum.PRODUCT);
            DrpProductGroup = ProductGroups.FirstOrDefault(x =>
                      x.Equals(soll)) ??
                  ProductGroups.FirstOrDefault(x => x.Equals(ctl.NotAssigned(DrinkArticleGroupTypeEnum.PRODUCT)));
        }
        else
        {
            // Below 65 the old product group id is used. The value -1 adds and selects a dedicated
            // "not assigned" entry built by NotAssignedMinusOne.
            if (cloneDrinkArticle.ProductGroupId__obsolete == -1)
            {
                DrinkArticleGroup drinkArticleGroup = ctl.NotAssignedMinusOne(DrinkArticleGroupTypeEnum.PRODUCT);
                ProductGroups.Add(drinkArticleGroup);
                DrpProductGroup = drinkArticleGroup;
            }
            else
            {
                // An id that is not found falls back to "not assigned"; if that is also missing
                // from the list, the selection stays null.
                DrinkArticleGroup soll = ctl.GetReservoir().GetSmartProduct(DrinkArticleGroupTypeEnum.PRODUCT,
                        cloneDrinkArticle.ProductGroupId__obsolete) ??
                    ctl.NotAssigned(DrinkArticleGroupTypeEnum.PRODUCT);

                DrpProductGroup = ProductGroups.FirstOrDefault(x =>
                    x.Equals(soll));          
            }
        }
    }

    private void FillDrpBeverageGroup()
    {
        DrpBeverageGroup = null;
        BeverageGroups.Clear();
        DrinkArticleGroupsCtl ctl = GetDataLoader().GetDrinkArticleGroupsCtl();
        if(ctl == null)
            return;
                                         
        foreach (DrinkArticleGroup gr in ctl.GetReservoir().GetSmartProducts(DrinkArticleGroupTypeEnum.POOL, true))
        {
            BeverageGroups.Add(gr);
        }
        // Selects the article's group when it is one of the pool groups, otherwise the pool's "not
        // assigned" entry.
        DrpBeverageGroup = BeverageGroups.FirstOrDefault(x =>
                  x.Equals(cloneDrinkArticle.DrinkArticleGroup)) ??
              BeverageGroups.FirstOrDefault(x => x.Equals(ctl.NotAssigned(DrinkArticleGroupTypeEnum.POOL)));
    }
    
    /// <summary>
    /// Rebuilds the key grid from every main module that CrtListMainModules returns for the current
    /// module number.
    /// </summary>
    private void FillGrid()
    {
        ProductKeys.Clear();
        List<CanNode> module = GetDataLoader().GetCanNodeCtl().CrtListMainModules(true, GetActModuleNr());
        foreach (CanNode node in module)
        {
            foreach (GridKey key in LoadKeysOfModule(node.ModuleNr))
            {
                ProductKeys.Add(key);
            }
        }
    }

    /// <summary>
    /// Collects the keys of one module that refer to this article from five sources, in this order:
    /// dedicated articles, container scale pools, tap pools, plain keys and additional valid
    /// articles. Entries without a key are skipped, and duplicates are not removed.
    /// </summary>
    private List<GridKey> LoadKeysOfModule(short moduleNr)
    {
        List<GridKey> ret = new List<GridKey>();

        DedicatedArticleCtl ctl = GetDataLoader().GetDedicatedArticleCtl();
        foreach (DedicatedArticle da in ctl.GetDedicatedArticles(moduleNr, cloneDrinkArticle, ctl.GetReservoir()))
        {
            if (da.Key != null)
            {
                // Only dedicated-article rows carry the IsFollowloan flag, taken from IsDedicated.
                ret.Add(new GridKey(da.Key) {IsFollowloan = da.IsDedicated});
            }

        }
        
        List<ContainerScalePool> pools = GetDataLoader().GetContainerScalePoolCtl().GetContainerScalePools(moduleNr, cloneDrinkArticle);
        foreach (ContainerScalePool pool in pools)
        {
            if (pool?.BillableKey != null)
            {
                ret.Add(new GridKey(pool.BillableKey));
            }
        }
        
        List<TapPool> taps = GetDataLoader().GetTapPoolCtl().GetTapPools(moduleNr, cloneDrinkArticle);
        foreach (TapPool tap in taps)
        {
            if (tap?.BillableKey != null)
            {
                ret.Add(new GridKey(tap.BillableKey));
            }
        }

        List<Key> keys = GetDataLoader().GetKeyCtl().GetKeys(moduleNr, cloneDrinkArticle);
        foreach (Key key in keys)
        {
            if (key != null)
            {
                ret.Add(new GridKey(key));
            }
        }

        List<AdditionalValidArticle> addArticles =
            GetDataLoader().GetAdditionalValidArticleCtl().GetAdditionalValidArticles(moduleNr, cloneDrinkArticle);
        foreach (AdditionalValidArticle aa in addArticles)
        {
            if (aa?.Key != null)
            {
                ret.Add(new GridKey(aa.Key));
            }
        }
        return ret;
    }

    public async Task TasteBearbeitenAsync(GridKey zeile)
    {
        Key key = zeile?.GetKey();
        if(key == null) 
            return;
        // The key form can change the key assignments, so the grid is reloaded after it closes.
        await FrmProductKey.OeffnenAsync(key, true);
        FillGrid();
    }

    /// <summary>
    /// Null becomes 0. The value is clamped to 0..Int32.MaxValue so Decimal.ToInt32 cannot
    /// overflow, and fractions are truncated. For example -5 gives 0, 30000000000 gives 2147483647,
    /// and 12.7 gives 12.
    /// </summary>
    private static int PluWert(decimal? wert)
    {
        if (wert != null)
            return Decimal.ToInt32(Math.Clamp(wert.Value, 0, Int32.MaxValue));

        return 0;
    }

    /// <summary>
    /// Returns true when the PLU may be used and shows the warning icon on a conflict. The icon is
    /// hidden first, so a valid or empty PLU clears an earlier warning.
    /// </summary>
    private bool IsPluValid(int plu)
    {
        PbxWarningPluVisible = false;
        // 0 and int.MinValue mean "no PLU" and never conflict.
        if (plu == 0 || plu == int.MinValue)
            return true;
        if (!NeuAnlageModus && cloneDrinkArticle == null)
            return false;

        PbxWarningPluVisible = drinkArticlesCtl.GetPluConflict(cloneDrinkArticle, plu, NeuAnlageModus) != null;
        return !PbxWarningPluVisible;
    }

    private void SetPluDesciption()
    {
        int range = PluWert(NmPluRange);
        // Without a range the description is empty. Otherwise {0} is the PLU and {1} is PLU plus
        // range, added as long so it cannot wrap. Example: PLU 100 and range 5 give 100 and 105.
        if (range == 0)
        {
            LblPluRangeDescription = "";
            return;
        }

        int plu = PluWert(NmPlu);
        LblPluRangeDescription =
            Ausgabetexte.PluRangeDescription.Replace("{0}", plu.ToString()).Replace("{1}", (plu + (long)range).ToString());
    }

    protected override void UpdateData()
    {
        if (cloneDrinkArticle == null)
            return;
        
        cloneDrinkArticle.Name = Text(EdtName, cloneDrinkArticle.Name);
        cloneDrinkArticle.ShortName1 = Text(EdtShortName1, cloneDrinkArticle.ShortName1);
        cloneDrinkArticle.ShortName2 = Text(EdtShortName2, cloneDrinkArticle.ShortName2);
        // Description and cash article name are written only when the stored value or the field is
        // non-empty, so an empty field leaves a stored null as null instead of turning it into "".
        if (!string.IsNullOrEmpty(cloneDrinkArticle.Description) || !string.IsNullOrEmpty(EdtDescription))
        {
            cloneDrinkArticle.Description = EdtDescription ?? "";
        }
        if (!string.IsNullOrEmpty(cloneDrinkArticle.CashArticleName) || !string.IsNullOrEmpty(EdtCashArticleName))
        {
            cloneDrinkArticle.CashArticleName = EdtCashArticleName ?? "";
        }
        // A stored value that the field shows as 0 (no PLU) stays as stored while the field is unchanged.
        cloneDrinkArticle.Plu = NmPlu == NmWert(cloneDrinkArticle.Plu) ? cloneDrinkArticle.Plu : PluWert(NmPlu);
        cloneDrinkArticle.PluRange = NmPluRange == NmWert(cloneDrinkArticle.PluRange) ? cloneDrinkArticle.PluRange : PluWert(NmPluRange);
        // With no type selected, the stored type is kept.
        cloneDrinkArticle.SetType(DrpType != null
            ? (DrinkArticleTypeEnum)DrpType.Id
            : cloneDrinkArticle.Type);

        if (DataLoaderFactory.Instance.GetMajorVersion() >=65)
        {
            // The product list holds no beverage group (a tap pool's, a code cap's, the forecast of a
            // new article) and shows "not assigned" for it: that group stays until a product group is chosen.
            if (cloneDrinkArticle.DrinkArticleGroup?.Type != DrinkArticleGroupTypeEnum.POOL
                || !Equals(DrpProductGroup, GetDataLoader().GetDrinkArticleGroupsCtl()?.NotAssigned(DrinkArticleGroupTypeEnum.PRODUCT)))
                cloneDrinkArticle.DrinkArticleGroup = DrpProductGroup;
        }
        else
        {
            // Below 65 each group is written only when its picker is shown and has a selection, so
            // hidden or empty pickers keep the stored values.
            if (ProductGroupVisible)
            {
                if (DrpProductGroup != null)
                {
                    cloneDrinkArticle.ProductGroupId__obsolete = DrpProductGroup.Id;
                }
            }
            if (BeverageGroupVisible)
            {
                if (DrpBeverageGroup != null)
                {
                    cloneDrinkArticle.DrinkArticleGroup = DrpBeverageGroup;
                }
            }
        }
        
        // Each price string is parsed with the current cent value as the fallback.
        cloneDrinkArticle.Price1InCent = Util.CurrencyStringToCent(NmPrice1InCent, cloneDrinkArticle.Price1InCent);
        cloneDrinkArticle.Price2InCent = Util.CurrencyStringToCent(NmPrice2InCent, cloneDrinkArticle.Price2InCent);
        cloneDrinkArticle.Price3InCent = Util.CurrencyStringToCent(NmPrice3InCent, cloneDrinkArticle.Price3InCent);
        cloneDrinkArticle.Price4InCent = Util.CurrencyStringToCent(NmPrice4InCent, cloneDrinkArticle.Price4InCent);
    }

    /// <summary>
    /// UpdateData runs here, so checking for changes also writes the controls into the working
    /// copy. A pending image counts as a change without comparing.
    /// </summary>
    public override bool DataChanged()
    {
        if (cloneDrinkArticle == null)
            return false;
        if (loadImage)
            return true;
        
        UpdateData();
        return !cloneDrinkArticle.Equals(oldDrinkArticle);
    }
    
    protected override bool DataValid()
    {
        // With no article loaded there is nothing to check, and the data counts as valid.
        if (cloneDrinkArticle == null)
            return true;
        
        TaltanorMessageContainer container = new TaltanorMessageContainer("Drinkarticle");
        FormConnector.Validate(cloneDrinkArticle, container);
        // The PLU conflict is added only when the validator found no error, and its severity
        // depends on the article type.
        if (!container.HasError() &&
            !IsPluValid(cloneDrinkArticle.Plu))
        {
            container.Add(MuxDrinkArticle.GetPluConflictSeverity(cloneDrinkArticle.Type), Ausgabetexte.Error_Plu_AlreadyExist);
        }
        SetHeaderInfo(container, cloneDrinkArticle);
        HighlightInvalidControls(container);
        
        // Valid means the container holds no error.
        return !container.HasError();
    }

    /// <summary>
    /// Runs the confirmation steps before SaveData; only a declined dialog sets the cancel flag.
    /// Invalid data and multiselect return without it, so SaveData reports or handles them itself.
    /// </summary>
    protected override async Task VorSpeichernAsync()
    {
        speichernAbgebrochen = false;
        pluTakeoverArticle = null;

        if (cloneDrinkArticle == null)
            return;
        // Declining the database size warning cancels the save.
        if (!await CheckFileSizeAsync())
        {
            speichernAbgebrochen = true;
            return;
        }
        if (GetSelectedDrinkArticles().Count > 1)
            return;
        UpdateData();
        if (!DataValid())
            return;
        
        pluTakeoverArticle = drinkArticlesCtl.GetPluTakeoverArticle(cloneDrinkArticle, NeuAnlageModus);
        // The takeover article is passed along, so the name check can take the article whose PLU
        // is being taken over into account. Any answer other than Yes cancels.
        bool message = drinkArticlesCtl.HasNameCollision(cloneDrinkArticle, pluTakeoverArticle);
        if (message)
        {
            if (await Dialog.ZeigeAsync(
                    Ausgabetexte.AskUniqueArticle, Ausgabetexte.Warning,
                    DialogKnoepfe.JaNein) != DialogErgebnis.Ja)
            {
                speichernAbgebrochen = true;
            }
        }
    }

    public override bool SaveData() 
    {
        // The cancel flag is used up here, so the next save attempt is not blocked.
        if (cloneDrinkArticle == null || speichernAbgebrochen)
        {
            speichernAbgebrochen = false;
            return false;
        }
        
        if (GetSelectedDrinkArticles().Count > 1)
            return SaveMultiselect();

        UpdateData();

        if (!DataValid())
            return false;

        // Looked up again when VorSpeichernAsync did not set it, for example after it returned
        // early.
        if (pluTakeoverArticle == null)
            pluTakeoverArticle = drinkArticlesCtl.GetPluTakeoverArticle(cloneDrinkArticle, NeuAnlageModus);
        
        // The image is saved first, so its new ImageId is already in the copy that
        // AlterWithPluTakeover stores.
        SaveNewImage();

        bool update = drinkArticlesCtl.AlterWithPluTakeover(cloneDrinkArticle, pluTakeoverArticle);
        ClearNewImage();

        // In popup mode the article is also written with Update, and a successful write counts as
        // an update.
        if (PopupMode && drinkArticlesCtl.Update(cloneDrinkArticle, cloneDrinkArticle.DBKey))
        {
            update = true;
        }

        pluTakeoverArticle = null;
        // Reads the stored article back; the tile updates below use this stored state.
        DrinkArticle neuIst = drinkArticlesCtl.GetReservoir().GetSmartProduct(cloneDrinkArticle.DBKey, true);
        
        if (PopupMode)
        {
            PopupBeenden(neuIst);
            return update;
        }

        // A new article leaves new-entry mode only after a successful save, and then gets a tile
        // of its own.
        if (NeuAnlageModus)
        {
            if (!update)
                return false;
            cloneDrinkArticle = null;
            SetNewEditMode(false);
            Menue?.NeueKachel(neuIst);
        }
        else
        {
            // When the saved type no longer fits the list, the tile is removed. If that is not
            // possible, the form is hidden.
            if (neuIst != null && !validDrinkArticleTypeEnum.Contains(neuIst.Type))
            {
                cloneDrinkArticle = null;
                if (Menue == null || !Menue.EntferneKachel(FormConnector))
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter();
                }
            }
            else
            {
                FormConnector.Update(neuIst);
                ResetData();
            }
        }
        
        Menue?.ClearMultiselect();
        return update;
    }

    /// <summary>
    /// Multiselect is offered only in the known and ignored article lists.
    /// </summary>
    protected override bool MehrfachauswahlErlaubt =>
        FormConnector?.FormConnectorEnum is FormConnectorEnum.ARTICLE_KNOWN or FormConnectorEnum.ARTICLE_IGNORED;

    private List<SmartProduct> GetSelectedDrinkArticles()
    {
        if (Menue != null)
        {
            return Menue.GetSelected().Where(k => k.Produkt is DrinkArticle).Select(k => k.Produkt).ToList();
        }
        return new List<SmartProduct>();
    }

    /// <summary>
    /// Applies the type and groups to all selected articles at once. The type comes from the combo
    /// or the working copy, and each group starts from the working copy and is replaced by the
    /// selection of a visible picker.
    /// </summary>
    private bool SaveMultiselect()
    {
        DrinkArticleTypeEnum typ = DrpType != null
            ? (DrinkArticleTypeEnum)DrpType.Id
            : cloneDrinkArticle.Type;
        
        int productGroupId = cloneDrinkArticle.ProductGroupId__obsolete;
        
        DrinkArticleGroup gruppe = cloneDrinkArticle.DrinkArticleGroup;
        if (BeverageGroupVisible)
        {
            DrinkArticleGroup gr = DrpBeverageGroup;
            if (gr != null)
            {
                gruppe = gr;
            }
        }

        if (ProductGroupVisible)
        {
            DrinkArticleGroup gr = DrpProductGroup;
            if (gr != null)
            {
                productGroupId = gr.Id;
            }
        }

        List<ButtonKachel> kacheln = Menue.GetSelected();
        List<DrinkArticle> selectedDrinks = kacheln.Where(k => k.Produkt is DrinkArticle)
            .Select(k => (DrinkArticle)k.Produkt).ToList();
        
        TaltanorMessageContainer container = new TaltanorMessageContainer("DrinkArticleMultiselect");
        List<DrinkArticle> updatedDrinks = drinkArticlesCtl.ApplyBulkTypeAndGroup(selectedDrinks, typ, gruppe, productGroupId, container);
        
        foreach (ButtonKachel kachel in kacheln)
        {
            if(kachel.Produkt is not DrinkArticle drink)
                continue;

            // Tiles of articles that ApplyBulkTypeAndGroup returned as updated are removed from
            // the menu.
            if (updatedDrinks.Any(x => x.DBKey.Equals(drink.DBKey)))
            {
                Menue.KachelEntfernen(kachel);
            }
        }
        if (container.HasError())
        {
            Dialog.ZeigeAsync(container.GetMessageErrorWarning(false, 5), Ausgabetexte.Warning, DialogKnoepfe.Ok);
        }
            
        // After the bulk change the form moves to the next tile, and the result is true even when
        // the container holds errors.
        ForecastNextTaltanorButton();
        return true;
    }

    /// <summary>
    /// The key is read before the working copy is cleared and is passed to NaechsteWaehlen to pick
    /// the next tile. If no tile is picked, the form is hidden.
    /// </summary>
    private void ForecastNextTaltanorButton()
    {
        DBKey key = FormConnector?.DBKey;
        cloneDrinkArticle = null;

        if (Menue == null || !Menue.NaechsteWaehlen(FormConnector, key))
        {
            TlpGlobalVisible = false;
            SetButtonFooter();
        }
    }

    /// <summary>
    /// Deletes only from a known connector, with Delete visible and an article loaded.
    /// </summary>
    protected override async Task DeleteDataAsync() 
    {
        if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN)
            return;
        if (!LoeschenSichtbar)
            return;

        if (cloneDrinkArticle == null)
            return;

        // With several tiles selected, one question covers all of them; each selected article is
        // then deleted and its tile removed.
        if (Menue != null && GetSelectedDrinkArticles().Count > 1)
        {
            if (await FormUtils.AskDeleteAsync(Ausgabetexte.Article, drinkArticlesCtl, GetSelectedDrinkArticles()))
            {
                List<ButtonKachel> selectedKacheln = Menue.GetSelected();  // Direkt auf Menue arbeiten
                foreach (ButtonKachel kachel in selectedKacheln)
                {
                    if (kachel.Produkt is DrinkArticle drink)
                    {
                        drinkArticlesCtl.Delete(drink);
                        Menue.KachelEntfernen(kachel);
                    }
                }
                ForecastNextTaltanorButton();
                DatenGespeichertMelden();
            }
            return;
        }
        
        // A single delete uses the stored article from the reservoir, not the edited copy.
        DrinkArticle artikel = drinkArticlesCtl.GetReservoir().GetSmartProduct(cloneDrinkArticle.DBKey, true);
        if (await FormUtils.AskDeleteAsync(Ausgabetexte.Article, drinkArticlesCtl, new List<SmartProduct>{artikel}))
        {
            drinkArticlesCtl.Delete(artikel);
            cloneDrinkArticle = null;

            if (Menue == null || !Menue.EntferneKachel(FormConnector))
            {
                TlpGlobalVisible = false;
                SetButtonFooter();
            }
            DatenGespeichertMelden();
        }
    }
    /// <summary>
    /// Creates a product group in a popup. If one was created, it is assigned to the article before
    /// the picker is rebuilt, so FillDrpProductGroup selects it. The list is rebuilt even when the
    /// popup returns no group.
    /// </summary>
    public async Task AddProductGroupAsync()
    {
        UcDrinkArticleGroupViewModel popup = new UcDrinkArticleGroupViewModel(FormConnectorEnum.DRINK_ARTICLE_GROUP_PRODUCT, null);
        await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.ProductGroup);
        if (popup.PopupErgebnis is DrinkArticleGroup group && cloneDrinkArticle != null)
        {
            // From version 65 the product group is the article's group, as FillDrpProductGroup and UpdateData take it.
            if (DataLoaderFactory.Instance.GetMajorVersion() >= 65)
                cloneDrinkArticle.DrinkArticleGroup = group;
            else
                cloneDrinkArticle.ProductGroupId__obsolete = group.Id;
        }
        FillDrpProductGroup();
    }
    /// <summary>
    /// Works like AddProductGroupAsync for beverage groups, which are always stored as the
    /// article's group.
    /// </summary>
    public async Task AddBeverageGroupAsync()
    {
        UcDrinkArticleGroupViewModel popup = new UcDrinkArticleGroupViewModel(FormConnectorEnum.DRINK_ARTICLE_BEVERAGE_GROUP, null);
        await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.BeverageGroup);
        if (popup.PopupErgebnis is DrinkArticleGroup group && cloneDrinkArticle != null)
        {
            cloneDrinkArticle.DrinkArticleGroup = group;
        }
        FillDrpBeverageGroup();
    }

    public async Task BtnLoadNewImageAsync()
    {
        // Only the first chosen file is used. The size box is shown so the image can be rescaled
        // before it is saved.
        var result = await ArtikelBilder.DateiWaehlenAsync(false);
        if (result != null)
        {
            actNewImageFileName = result[0];
            GrpbxNewImageSizeVisible = true;
            SetImageSize(actNewImageFileName);
            DataChangedPruefen();
        }
    }

    /// <summary>
    /// Loads the file at BildGroesse pixels, 200 by default. A successful load disposes the
    /// previous pending bitmap and marks the image as changed. If loading fails, the earlier
    /// pending image or the stored image stays on display.
    /// </summary>
    private void SetImageSize(string fileName)
    {
        if (smartImageCtl == null || string.IsNullOrEmpty(fileName))
            return;
        
        Bitmap newImage = ArtikelBilder.DateiLaden(fileName, BildGroesse);
        if (newImage != null)
        {
            actNewImage?.Dispose();
            actNewImage = newImage;
            loadImage = true;
        }
        PbxPicture = actNewImage ?? ArtikelBilder.Laden(drinkArticlesCtl, cloneDrinkArticle);
        SetSizeInfo(PbxPicture);
    }

    /// <summary>
    /// Stores the pending image as a product image. A returned int.MinValue means nothing was
    /// stored, and ImageId is left unchanged. The first returned id is kept, so a second save while
    /// the same article is loaded passes that id again.
    /// </summary>
    private void SaveNewImage()
    {
        if (smartImageCtl == null || actNewImage == null || cloneDrinkArticle == null)
            return;
        
        String base64Img = ArtikelBilder.ZuBase64(actNewImage);
        int savedId = smartImageCtl.SaveImage(base64Img, actNewImageId, ImageType.PRODUCT_IMAGE);
        if (savedId != int.MinValue)
        {
            actNewImageId = savedId;
            cloneDrinkArticle.ImageId = savedId;
        }
    }

    /// <summary>
    /// Drops the pending image, so DataChanged no longer reports a change because of it.
    /// </summary>
    private void ClearNewImage()
    {
        actNewImage = null;
        actNewImageFileName = null;
        loadImage = false;
    }

    /// <summary>
    /// Example label: "{Width=200, Height=150}  34 KB". The size is calculated from the bitmap's
    /// base64 form by CalcSqliteImageFileSize.
    /// </summary>
    private void SetSizeInfo(Bitmap bild)
    {
        if (smartImageCtl == null || bild == null)
        {
            LblImageInfo = "";
            return;
        }
        LblImageInfo = "{Width=" + bild.PixelSize.Width +
                       ", Height=" + bild.PixelSize.Height +
                       "}  " + GetFileSizeInfo(smartImageCtl.CalcSqliteImageFileSize(ArtikelBilder.ZuBase64(bild)));
    }
    
    /// <summary>
    /// Checked only when a new file was chosen. The total is CalcSqliteImageFileSize() plus the
    /// pending image. Below 9 MiB (9437184 bytes) the save goes on; above it, the user decides, and
    /// only Ok continues. Example: a 9.5 MB total shows "9.5 MB" against "9.0 MB".
    /// </summary>
    private async Task<bool> CheckFileSizeAsync()
    {
        if (smartImageCtl == null || string.IsNullOrEmpty(actNewImageFileName))
            return true;

        double sizeInByte = smartImageCtl.CalcSqliteImageFileSize();
        if (actNewImage != null)
        {
            sizeInByte += smartImageCtl.CalcSqliteImageFileSize(ArtikelBilder.ZuBase64(actNewImage));
        }

        double maxFileSizeInByte = 9d * 1024 * 1024;
        if (sizeInByte < maxFileSizeInByte)
            return true;
        
        double maxFileSizeInMb = maxFileSizeInByte / 1024 / 1024;
        double sizeInMb = sizeInByte / 1024 / 1024;
        return await Dialog.ZeigeAsync(
                   Ausgabetexte.FileSizeWarning
                       .Replace("{0}", V2Texte.MK_DerImages)
                       .Replace("{1}", $"{sizeInMb:0.0} MB")
                       .Replace("{2}", $"{maxFileSizeInMb:0.0} MB"),
                   Ausgabetexte.Info,
                   DialogKnoepfe.OkAbbrechen) ==
               DialogErgebnis.Ok;
    }

    /// <summary>
    /// 1048576 bytes or more are shown in MB with one decimal, smaller sizes in whole KB. For
    /// example 1572864 gives "1.5 MB", and 35000 gives "34 KB" because 35000/1024 is about 34.2.
    /// </summary>
    private static string GetFileSizeInfo(long bytes)
    {
        if (bytes >= 1024 *1024)
        {
            double mb = bytes / 1024d / 1024d;
            return $"{mb:0.0} MB";
        }
        double kb = bytes / 1024d;
        return $"{kb:0} KB";
    }
}
