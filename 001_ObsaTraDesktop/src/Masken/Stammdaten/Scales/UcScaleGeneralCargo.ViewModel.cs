/*
 * Lets the user edit the general cargo key of a scale: its drink article, price or price group,
 * restrictions, time limits, allowed flags and a grid of additional valid articles. LoadData takes
 * two clones of the stored scale, gets or creates its general cargo key and clones that key as a
 * baseline, then fills the grid. DisplayData pushes the key into the bound properties, and
 * UpdateData copies them back into the working key. DataChanged and the tracked fields compare the
 * working copies against the baselines. SaveData validates, updates the scale and only then saves
 * the key with the grid, then reloads everything.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.SystemComponents;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Validater;

namespace ObsaTra.Desktop.Masken.Stammdaten.Scales;

public partial class UcScaleGeneralCargoViewModel : MaskeViewModel
{
    private readonly ScaleCtl scaleCtl;
    private readonly DrinkArticleCtl drinkArticleCtl;
    private readonly AdditionalValidArticleCtl additionalValidArticleCtl;
    
    /// <summary>
    /// The clone fields are the working copies that the UI edits, and the old fields are snapshots
    /// taken at load time for change detection.
    /// </summary>
    private Key cloneKey;
    private Key oldKey;
    private Scale cloneScale;
    private Scale oldScale;

    /// <summary>
    /// Grid rows are not compared field by field, so any add or delete in the grid sets this flag.
    /// It is cleared only on the next load.
    /// </summary>
    private bool additionalArticleChanged;

    public UcScaleGeneralCargoViewModel()
    {
        scaleCtl = GetDataLoader().GetScaleCtl();
        drinkArticleCtl = GetDataLoader().GetDrinkArticleCtl();
        additionalValidArticleCtl = GetDataLoader().GetAdditionalValidArticleCtl();
        FeldVerfolgen("lblDescription", "edtDescription", () => cloneKey.Description != oldKey.Description);
        FeldVerfolgen("lblRestrictions", "drpRestrictions", () => cloneKey.Restrictions != oldKey.Restrictions);
        FeldVerfolgen("lblTimeLimitationActive", "chkTimeLimitationActive", () => cloneKey.TimeLimitationActive != oldKey.TimeLimitationActive);
        FeldVerfolgen("lblTimeEnabled", "edtTimeEnabled", () => cloneKey.TimeEnabled != oldKey.TimeEnabled);
        FeldVerfolgen("lblTimeDisabled", "edtTimeDisabled", () => cloneKey.TimeDisabled != oldKey.TimeDisabled);
        FeldVerfolgen("lblBreakfastAllowed", "chkBreakfastAllowed", () => cloneKey.BreakfastAllowed != oldKey.BreakfastAllowed);
        FeldVerfolgen("lblStaffAllowed", "chkStaffAllowed", () => cloneKey.StaffAllowed != oldKey.StaffAllowed);
        FeldVerfolgen("lblAdditionalArticle", "dgvAdditionalArticle", () => additionalArticleChanged);
        // From major version 65 on, the price is chosen as a price group. Below that, the key's
        // own price in cents is compared.
        FeldVerfolgen("lblPrice", "edtPrice", () => AbV65 ? cloneKey.PriceGroup != oldKey.PriceGroup : cloneKey.GetPrice() != oldKey.GetPrice());
        FeldVerfolgen("lblSelectDrinkArticle", "cmdSelectDrinkArticle", () => Util.ToTechStringOrEmpty(cloneKey.DrinkArticle) != Util.ToTechStringOrEmpty(oldKey.DrinkArticle));

        // The restriction dropdown is filled once from the selectors of the restriction enum.
        foreach (var restriction in new Selector(typeof(TastenfreigabeEnum)).GetSelectors())
        {
            RestrictionItems.Add(restriction);
        }
    }

    public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

    public bool AbV65 => DataLoaderFactory.Instance.GetMajorVersion() >= 65;
    public bool BisV64 => !AbV65;

    public string LblWaage => Ausgabetexte.FormConnectorEnum_SCALES;
    public string LblSelectDrinkArticle => Ausgabetexte.Article;
    public string LblPrice => Ausgabetexte.Price;
    public string LblDescription => Ausgabetexte.AdditionalText;
    public string GrbTasteneinstellungen => Ausgabetexte.Keysettings;
    public string LblRestrictions => Ausgabetexte.Restrictions;
    public string LblTimeLimitationActive => Ausgabetexte.Timelimit;
    public string LblTimeEnabled => $"{Ausgabetexte.FreeFrom}(HH:MM)";
    public string LblTimeDisabled => $"{Ausgabetexte.LockedAfter}(HH:MM)";
    public string LblBreakfastAllowed => Ausgabetexte.BreakfastAllowed;
    public string LblStaffAllowed => Ausgabetexte.StaffAllowed;
    public string LblAdditionalArticle => Ausgabetexte.AdditionalValidArticles;

    public string HdrDrinkArticle => Ausgabetexte.DrinkArticle;
    public string HdrPlu => Ausgabetexte.Plu;
    public string HdrDelete => Ausgabetexte.Delete;

    [ObservableProperty] private bool _tlpGlobalVisible;
    [ObservableProperty] private bool _pnlNoDataVisible;
    [ObservableProperty] private string _lblNoData;
    [ObservableProperty] private string _lblScaleDescription;
    [ObservableProperty] private string _cmdSelectDrinkArticleText;
    [ObservableProperty] private bool _artikelGesetzt;
    [ObservableProperty] private string _edtPrice;
    [ObservableProperty] private int _drpPriceGroupIndex;
    [ObservableProperty] private string _lblPriceValue;
    [ObservableProperty] private string _edtDescription;
    [ObservableProperty] private SelectorItem _drpRestrictions;
    [ObservableProperty] private bool _chkTimeLimitationActive;
    [ObservableProperty] private string _edtTimeEnabled;
    [ObservableProperty] private string _edtTimeDisabled;
    [ObservableProperty] private bool _chkBreakfastAllowed;
    [ObservableProperty] private bool _chkStaffAllowed;

    public ObservableCollection<SelectorItem> RestrictionItems { get; } = new();
    public ObservableCollection<GridAdditionalValidArticle> AdditionalArticles { get; } = new();
    /// <summary>
    /// Holds the strings "1" to "4". The dropdown index is zero-based, so index 0 stands for price
    /// group 1.
    /// </summary>
    public List<string> PriceGroupItems { get; } = Enumerable.Range(1, 4).Select(i => i.ToString()).ToList();

    partial void OnDrpPriceGroupIndexChanged(int value)
    {
        // This handler can fire before a key is loaded, and with -1 when nothing is selected, so
        // both cases are ignored. For example, index 2 sets PriceGroup to 3 and the shown price is
        // refreshed.
        if (cloneKey != null && value >= 0)
        {
            cloneKey.PriceGroup = value + 1;
            LblPriceValue = Util.CentToCurrencyString(cloneKey.GetPrice(), true);
        }
    }

    public override void SetNewEditMode(bool newEntryMode)
    {
        // The argument is ignored, so the mask always stays in edit mode and never enters
        // new-entry mode.
        base.SetNewEditMode(false);
    }

    public override void ResetData()
    {
        SetNewEditMode(false);
        SetEditable(LoadData());
        DisplayData();
        DataValid();
    }

    protected override async Task AddNewEntryAsync()
    {
        var popup = new UcScalesViewModel(true);
        // Only a confirmed popup that returns a general cargo scale opens a new tile. A cancel or
        // any other scale mode just reloads this mask.
        if (await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.Scales))
        {
            if (popup.PopupErgebnis is Scale resultScale && resultScale.Mode == ScaleModeEnum.GENERAL_CARGO)
            {
                cloneScale = null;
                Menue?.NeueKachel(resultScale);
                return;
            }
        }
        ResetData();
    }

    protected override SmartProduct LoadData()
    {
        additionalArticleChanged = false;
        // Without a database key there is nothing to edit. The form is hidden, the footer buttons
        // are turned off and an info text is shown instead.
        if (FormConnector.DBKeyIsEmpty())
        {
            TlpGlobalVisible = false;
            cloneScale = null;
            SetButtonFooter(false, false);
            PnlNoDataVisible = true;
            LblNoData = Ausgabetexte.ScaleGeneralCargoInfo;
            return null!;
        }
        PnlNoDataVisible = false;
        // Two separate clones of the same stored scale are taken. One receives the edits, and the
        // other stays as the baseline for DataChanged.
        cloneScale = Scale.Clone(scaleCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
        oldScale = Scale.Clone(scaleCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
        
        if (cloneScale == null)
        {
            TlpGlobalVisible = false;
            return null!;
        }

        // A key is returned even if the scale has none yet, so the edit fields always have a
        // target.
        cloneKey = scaleCtl.GetOrCreateGeneralCargoKey(cloneScale);
        oldKey = Key.Clone(cloneKey);
        AdditionalArticles.Clear();
        foreach (var aa in additionalValidArticleCtl.GetAdditionalValidArticles(cloneKey))
        {
            // Each grid row wraps a clone, so removing a row does not touch the object returned by
            // the control class.
            AdditionalArticles.Add(new GridAdditionalValidArticle(AdditionalValidArticle.Clone(aa)!));
        }
        return null!;
    }

    protected override void DisplayData()
    {
        // This returns silently when there is no data, which leaves the no-data panel set up by
        // LoadData in place.
        if (cloneScale == null || cloneKey == null) return;
        TlpGlobalVisible = true;
        SetButtonFooter(true, false);
        LoeschenSichtbar = false;
        LblScaleDescription = cloneScale.Name;
        
        if (AbV65)
        {
            // PriceGroup 1 to 4 maps back to dropdown index 0 to 3.
            DrpPriceGroupIndex = cloneKey.PriceGroup - 1;
            LblPriceValue = Util.CentToCurrencyString(cloneKey.GetPrice(), true);
        }
        else
        {
            EdtPrice = Util.CentToCurrencyString(cloneKey.GetPrice(), true);
        }

        EdtDescription = cloneKey.Description;
        EdtTimeEnabled = cloneKey.TimeEnabled;
        EdtTimeDisabled = cloneKey.TimeDisabled;
        ChkBreakfastAllowed = cloneKey.BreakfastAllowed;
        ChkStaffAllowed = cloneKey.StaffAllowed;
        ChkTimeLimitationActive = cloneKey.TimeLimitationActive;
        
        ShowSelectedArticle();
        
        // The restriction is matched by the enum's integer value. If no selector matches, the
        // dropdown is left empty.
        DrpRestrictions = RestrictionItems.FirstOrDefault(x => x.Id == (int)cloneKey.Restrictions);
    }

    private void ShowSelectedArticle()
    {
        CmdSelectDrinkArticleText = cloneKey.DrinkArticle != null ? cloneKey.DrinkArticle.DisplayMember : Ausgabetexte.NotSet;
        ArtikelGesetzt = cloneKey.DrinkArticle != null;
        // The price shown from version 65 on depends on the selected article, so it is recomputed
        // whenever the article changes.
        if (AbV65)
        {
            LblPriceValue = Util.CentToCurrencyString(cloneKey.GetPrice(), true);
        }
    }

    public async Task CmdSelectDrinkArticleAsync()
    {
        if (cloneKey == null) return;
        // Passing null as the preselection means no articles are marked as already chosen.
        var selected = await FrmSelectArticle.AuswaehlenAsync(Ausgabetexte.DrinkArticle, drinkArticleCtl.GetReservoir().GetSmartProducts(), null, SelectArtikelFormParmFactory.Default());
        if (selected is DrinkArticle da)
        {
            cloneKey.SetDrinkArticle(da);
            ShowSelectedArticle();
            DataChangedPruefen();
        }
    }

    public async Task BtnEditArtikelAsync()
    {
        if (cloneKey?.DrinkArticle == null)
        {
            await CmdSelectDrinkArticleAsync();
        }
        else
        {
            var popup = new UcArticleViewModel(cloneKey.DrinkArticle);
            if (await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.Display))
            {
                // After the article popup is confirmed, the key's article is refreshed from the
                // reservoir so that edits made in the popup show up here.
                cloneKey.DrinkArticle.Update(GetDataLoader().GetDrinkArticleCtl().GetReservoir().GetSmartProduct(cloneKey.DrinkArticle.DBKey, true)!);
                ShowSelectedArticle();
            }
        }
    }

    public void BtnRemoveArtikel()
    {
        if (cloneKey != null)
        {
            cloneKey.SetDrinkArticle(null!);
            ShowSelectedArticle();
            DataChangedPruefen();
        }
    }

    public async Task CmdAddAdditionalArticleAsync()
    {
        if (cloneKey == null || cloneScale == null) return;
        // The drink articles already in the grid are passed to the selection dialog as already
        // chosen.
        var alreadySelected = AdditionalArticles.Select(x => x.GetAdditionalArticle().DrinkArticle).ToList();
        var selected = await FrmSelectArticle.AuswaehlenAsync(Ausgabetexte.DrinkArticle, drinkArticleCtl.GetReservoir().GetSmartProducts(), alreadySelected, SelectArtikelFormParmFactory.Default());
        if (selected is DrinkArticle da)
        {
            // The new entry is built with the scale's module number and linked to the working key
            // before it is added as a cloned grid row.
            var aa = new AdditionalValidArticle(cloneScale.ModuleNr);
            aa.SetKey(cloneKey);
            aa.SetDrinkArticle(da);
            AdditionalArticles.Add(new GridAdditionalValidArticle(AdditionalValidArticle.Clone(aa)!));
            additionalArticleChanged = true;
            DataChangedPruefen();
        }
    }

    public void DeleteAdditionalArticle(GridAdditionalValidArticle? zeile)
    {
        // The changed flag is set only if the row really was in the grid, so a null or unknown row
        // changes nothing.
        if (zeile != null && AdditionalArticles.Remove(zeile))
        {
            additionalArticleChanged = true;
            DataChangedPruefen();
        }
    }

    public void DeleteAdditionalArticleAt(int index)
    {
        // An out-of-range index becomes null, which DeleteAdditionalArticle ignores.
        DeleteAdditionalArticle(index >= 0 && index < AdditionalArticles.Count ? AdditionalArticles[index] : null);
    }

    protected override void UpdateData()
    {
        if (cloneKey == null) return;
        
        if (AbV65)
        {
            // An index of -1 (no selection) keeps the current price group.
            if (DrpPriceGroupIndex >= 0)
            {
                cloneKey.PriceGroup = DrpPriceGroupIndex + 1;
            }
        }
        else
        {
            // The current price is passed as the fallback for the entered text.
            cloneKey.Price_Obsolte = Util.CurrencyStringToCent(EdtPrice, cloneKey.GetPrice());
        }

        // A null description is stored as an empty string, so null and empty do not count as a
        // change against a loaded empty value.
        cloneKey.Description = string.IsNullOrEmpty(EdtDescription) ? "" : EdtDescription;
        cloneKey.TimeEnabled = Text(EdtTimeEnabled, cloneKey.TimeEnabled);
        cloneKey.TimeDisabled = Text(EdtTimeDisabled, cloneKey.TimeDisabled);
        cloneKey.BreakfastAllowed = ChkBreakfastAllowed;
        cloneKey.StaffAllowed = ChkStaffAllowed;
        cloneKey.TimeLimitationActive = ChkTimeLimitationActive;
        // If no restriction is selected, the key keeps its current restriction.
        cloneKey.Restrictions = (TastenfreigabeEnum)(DrpRestrictions?.Id ?? (int)cloneKey.Restrictions);
    }

    public override bool DataChanged()
    {
        if (cloneKey == null || cloneScale == null) return false;
        // The UI values are written into the working key first, because the equality checks
        // compare the models and not the bound properties.
        UpdateData();
        return !cloneScale.Equals(oldScale) || !cloneKey.Equals(oldKey) || additionalArticleChanged;
    }

    protected override bool DataValid()
    {
        if (cloneScale == null) return true;
        FormConnector.Update(cloneScale);
        var container = new ScaleValidatorGeneralCargo().Validate(cloneScale);
        SetHeaderInfo(container, cloneScale);
        HighlightInvalidControls(container);
        // Validity is read from the scale's message container after validation. A missing
        // container counts as valid.
        return cloneScale.TaltanorMessageContainer == null || !cloneScale.TaltanorMessageContainer.HasError();
    }

    public override bool SaveData()
    {
        // The key is updated before validation so that the check sees the current UI values.
        UpdateData();
        var saved = false;
        if (DataValid())
        {
            if (scaleCtl.Update(cloneScale, cloneScale.DBKey))
            {
                // The key and the additional articles are saved only if the scale update
                // succeeded. The result of this save is what the method returns.
                saved = scaleCtl.SaveGeneralCargoKey(cloneKey, oldKey, AdditionalArticles);
            }
            // After a valid attempt the data is reloaded, which rebuilds both the working copies
            // and the baselines from the stored state.
            ResetData();
        }
        return saved;
    }
}
