/*
 * Provides the view model for an Avalonia master-data screen that edits a CodeCap key: a key with
 * a dedicated drink article, price, time limits, restrictions, beverage group and module
 * assignments. LoadData picks or creates the working copy and takes snapshots of it. DisplayData
 * copies the working copy into the bound properties, and UpdateData writes them back before change
 * detection, validation and saving. A cached key list is reloaded after every save or delete and
 * serves both DBKey lookups and the check whether a drink article is already in use. When several
 * tiles are selected, the screen switches to multiselect mode, where only the module checkboxes
 * count and are written to every selected key.
 */
namespace ObsaTra.Desktop.Masken.Stammdaten;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Desktop.Menue;
using System.Linq;

/// <summary>
/// Stammdaten CodeCapKey für die Desktop-Version (Avalonia).
/// </summary>
public partial class UcCodeCapKeyViewModel : MaskeViewModel
{
    /// <summary>
    /// Fetched once from the data loader; loading, inserting, updating, deleting and module
    /// assignment all go through this controller.
    /// </summary>
    private readonly CodeCapKeyCtl codeCapKeyCtl;

    /// <summary>
    /// The working copy the form edits; null when no key is shown, which makes most methods below
    /// return early.
    /// </summary>
    private CodeCapKey? cloneCodeKeyCap;
    /// <summary>
    /// Baseline for DataChanged: in new mode a clone of the freshly created key, in edit mode the
    /// entry found in tmpCodeCapKeys, while the form edits a clone of it.
    /// </summary>
    private CodeCapKey? SmartProductCompare;
    /// <summary>
    /// Snapshot taken at the end of LoadData; every field-tracking lambda in the constructor
    /// compares the working copy against it.
    /// </summary>
    private CodeCapKey? trackerStart;
    /// <summary>
    /// Key list used for DBKey lookups and the in-use check; it is reloaded after every save and
    /// delete so lookups see current data.
    /// </summary>
    private List<CodeCapKey> tmpCodeCapKeys;

    /// <summary>
    /// False while controls are being filled by code, so that ModulGeaendert does not count module
    /// rows built during that time as user changes.
    /// </summary>
    private bool initDone;
    /// <summary>
    /// Set by module checkbox changes; module rows are only written to keys on save, so this flag
    /// is what makes DataChanged report them.
    /// </summary>
    private bool dataIsChanged;
    /// <summary>
    /// Set when SetModuleAssignment refused an assignment; NachSpeichernAsync shows one message
    /// listing the names in verweigerteArtikel and then resets both.
    /// </summary>
    private bool letzterEintragVerweigert;
    private readonly List<string> verweigerteArtikel = new();

    // ----- Beschriftungen -----
    public string LblDrinkArticle => Ausgabetexte.DrinkArticle;
    public string LblDedicatedDescription => Ausgabetexte.DedicatedArticle;
    public string LblKeyDescription => Ausgabetexte.KeyTypeEnum_CODECAP;
    public string LblPrice => Ausgabetexte.Price;
    public string LblAutomode => Ausgabetexte.CreditAutomode;
    public string LblRestrictions => Ausgabetexte.Restrictions;
    public string LblStaffAllowed => Ausgabetexte.StaffAllowed;
    public string LblBreakfastAllowed => Ausgabetexte.BreakfastAllowed;
    public string LblTimeLimitationActive => Ausgabetexte.Timelimit;
    public string LblTimeEnabled => Ausgabetexte.FreeFrom;
    public string LblTimeDisabled => Ausgabetexte.LockedAfter;
    public string LblBeverageGroup => Ausgabetexte.BeverageGroup;
    public string LblModule => Ausgabetexte.Select + " " + Ausgabetexte.Modul;
    public string GrpPouringTransponders => Ausgabetexte.PouringTransponders;
    public string HdrIdent => Ausgabetexte.Ident;

    // ----- Bindung: Restriktionen / Getränkegruppe -----
    /// <summary>Vorauswahlliste der erlaubten Restriktionen. </summary>
    public ObservableCollection<SelectorItem> RestrictionItems { get; } = new();

    /// <summary>Getränkegruppen für die Combobox. </summary>
    public ObservableCollection<DrinkArticleGroup> BeverageGroups { get; } = new();

    /// <summary>Liste mit den zugeordneten Transpondern. </summary>
    public ObservableCollection<string> Transponder { get; } = new();

    /// <summary>Modul-Zuordnung (Anzeige und Bearbeitung von den Modulen mit Häkchen). </summary>
    public ObservableCollection<ModulHaken> Module { get; } = new();

    [ObservableProperty] private bool _tlpDataVisible = true;
    [ObservableProperty] private string _btnDrinkArticleText = "";

    [ObservableProperty] private string _edtDedicatedDescription;
    [ObservableProperty] private string _edtKeyDescription;
    /// <summary>
    /// Holds the formatted currency string; UpdateData and DataValid parse it back to cents.
    /// </summary>
    [ObservableProperty] private string _edtPrice;
    [ObservableProperty] private bool _chkAutomode;
    /// <summary>
    /// The selected item's Id is the integer value of a TastenfreigabeEnum member.
    /// </summary>
    [ObservableProperty] private SelectorItem? _drpRestrictions;
    [ObservableProperty] private bool _chkStaffAllowed;
    [ObservableProperty] private bool _chkBreakfastAllowed;
    /// <summary>
    /// Changing this raises a change for ZeitFelderEnabled through the partial handler at the end
    /// of the class.
    /// </summary>
    [ObservableProperty] private bool _chkTimeLimitationActive;
    [ObservableProperty] private string _edtTimeEnabled;
    [ObservableProperty] private string _edtTimeDisabled;
    [ObservableProperty] private DrinkArticleGroup? _drpBeverageGroup;

    /// <summary>
    /// Module rows and the info text are shown only for saved keys, and the info text only at login
    /// level EXPERT_PLUS.
    /// </summary>
    [ObservableProperty] private bool _modulVisible;
    [ObservableProperty] private string _lblModuleInfo = "";
    [ObservableProperty] private bool _lblModuleInfoVisible;

    [ObservableProperty] private bool _stammdatenAktiv = true;   // im Mehrfachmodus nicht editierbar

    /// <summary>Fußleiste mit Speichern, Abbrechen und Löschen. </summary>
    public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

    /// <summary>Getränkegruppe wird nur in Version 5.0 und größer unterstützt. </summary>
    public bool BeverageGroupVisible => DataLoaderFactory.Instance.GetMajorVersion() >= 50;

    /// <summary>Zeitfelder sind nur bei aktiver Zeitbegrenzung bearbeitbar. </summary>
    public bool ZeitFelderEnabled => ChkTimeLimitationActive;

    /// <summary>
    /// Loads the key list once and registers one tracker per label/control pair. The lambdas
    /// dereference both the working copy and trackerStart with '!', so they only give results once
    /// LoadData has set both.
    /// </summary>
    public UcCodeCapKeyViewModel()
    {
        codeCapKeyCtl = GetDataLoader().GetCodeCapKeyCtl();
        tmpCodeCapKeys = codeCapKeyCtl.CrtFirstOfCodeCapKeys();

        // ---- Änderungs-Tracking ----
        FeldVerfolgen("lblKeyDescription", "edtKeyDescription", () => cloneCodeKeyCap!.Key.Description != trackerStart!.Key.Description);
        // Like DisplayData and UpdateData, this assumes every key has a dedicated drink article.
        FeldVerfolgen("lblDedicatedDescription", "edtDedicatedDescription", () => cloneCodeKeyCap!.DrinkArticleDedicated!.Name != trackerStart!.DrinkArticleDedicated!.Name);
        FeldVerfolgen("lblAutomode", "chkAutomode", () => cloneCodeKeyCap!.Key.CreditAutomode != trackerStart!.Key.CreditAutomode);
        // Comparing tech strings lets a missing drink article on either side count as an empty
        // value instead of failing.
        FeldVerfolgen("lblDrinkArticle", "btnDrinkArticle", () => Util.ToTechStringOrEmpty(cloneCodeKeyCap!.GetDrinkArticleKey()) != Util.ToTechStringOrEmpty(trackerStart!.GetDrinkArticleKey()));
        FeldVerfolgen("lblRestrictions", "drpRestrictions", () => cloneCodeKeyCap!.Key.Restrictions != trackerStart!.Key.Restrictions);
        FeldVerfolgen("lblStaffAllowed", "chkStaffAllowed", () => cloneCodeKeyCap!.Key.StaffAllowed != trackerStart!.Key.StaffAllowed);
        FeldVerfolgen("lblBreakfastAllowed", "chkBreakfastAllowed", () => cloneCodeKeyCap!.Key.BreakfastAllowed != trackerStart!.Key.BreakfastAllowed);
        FeldVerfolgen("lblTimeLimitationActive", "chkTimeLimitationActive", () => cloneCodeKeyCap!.Key.TimeLimitationActive != trackerStart!.Key.TimeLimitationActive);
        FeldVerfolgen("lblTimeEnabled", "edtTimeEnabled", () => cloneCodeKeyCap!.Key.TimeEnabled != trackerStart!.Key.TimeEnabled);
        FeldVerfolgen("lblTimeDisabled", "edtTimeDisabled", () => cloneCodeKeyCap!.Key.TimeDisabled != trackerStart!.Key.TimeDisabled);
        FeldVerfolgen("lblPrice", "edtPrice", () => cloneCodeKeyCap!.Key.GetPrice() != trackerStart!.Key.GetPrice());
        // Compared by Id; GetBeverageGroup gives the placeholder group when there is no dedicated
        // article, so both sides always yield a group.
        FeldVerfolgen("lblBeverageGroup", "drpBeverageGroup", () => GetBeverageGroup(cloneCodeKeyCap!).Id != GetBeverageGroup(trackerStart!).Id);
    }

    /// <summary>
    /// Passes whether a key is loaded so the footer buttons match the current state.
    /// </summary>
    public override void SetNewEditMode(bool newEntryMode)
    {
        base.SetNewEditMode(newEntryMode);
        SetButtonFooter(cloneCodeKeyCap != null, newEntryMode);
    }

    /// <summary>
    /// Has three outcomes: a new key for the active module in new mode; null with the form hidden
    /// when no DBKey is selected; otherwise the list entry as baseline and a clone of it as working
    /// copy. AddNewEntryAsync passes the result to SetEditable.
    /// </summary>
    protected override SmartProduct? LoadData()
    {
        initDone = false;
        dataIsChanged = false;
        if (NeuAnlageModus)
        {
            cloneCodeKeyCap = codeCapKeyCtl.CreateCodeCapKey(GetActModuleNr());
            // Runs before the clone on the next line, so the proposed group is part of the
            // baseline and is not reported as a user change.
            GetDataLoader().GetDrinkArticleCtl().ForecastDrinkArticleGroup(cloneCodeKeyCap.DrinkArticleDedicated!);     // Vorschlag der Getränkegruppe
            SmartProductCompare = CodeCapKey.Clone(cloneCodeKeyCap);    // um nachher SmartProductCompare zu haben
        }
        else
        {
            // No key is selected, so the data area is hidden and nothing can be edited.
            if (FormConnector!.DBKeyIsEmpty())
            {
                SetVisible(false);
                cloneCodeKeyCap = null;
                return null;
            }
            else
            {
                var selected = codeCapKeyCtl.GetCodeCapKey(tmpCodeCapKeys, FormConnector.DBKey!);
                SmartProductCompare = selected;
                cloneCodeKeyCap = CodeCapKey.Clone(selected);
            }
        }

        // Returns without snapshots when no key could be obtained.
        if (cloneCodeKeyCap == null) return null;

        // Taken after the forecast and the lookup, so every tracked field starts out unchanged.
        trackerStart = CodeCapKey.Clone(cloneCodeKeyCap);
        // Module assignment is offered only for keys that already exist.
        ModulVisible = !NeuAnlageModus;
        initDone = true;
        return cloneCodeKeyCap;
    }

    /// <summary>
    /// Copies the working copy into the bound properties with initDone cleared. It then shows the
    /// data area, fills the group list, the transponders, the validation header for existing keys,
    /// the module rows and the expert info. The footer and multiselect state are set last.
    /// </summary>
    protected override void DisplayData()
    {
        if (cloneCodeKeyCap == null) return;

        initDone = false;
        ChkAutomode = cloneCodeKeyCap.Key.AutomodeOn;
        EdtPrice = Util.CentToCurrencyString(cloneCodeKeyCap.Key.GetPrice(), true);
        EdtKeyDescription = cloneCodeKeyCap.Key.Description;
        EdtDedicatedDescription = cloneCodeKeyCap.DrinkArticleDedicated!.Name;
        EdtTimeEnabled = cloneCodeKeyCap.Key.TimeEnabled;
        EdtTimeDisabled = cloneCodeKeyCap.Key.TimeDisabled;
        ChkBreakfastAllowed = cloneCodeKeyCap.Key.BreakfastAllowed;
        ChkStaffAllowed = cloneCodeKeyCap.Key.StaffAllowed;
        ChkTimeLimitationActive = cloneCodeKeyCap.Key.TimeLimitationActive;
        SetDrinkArticle(cloneCodeKeyCap.GetDrinkArticleKey());
        // Filled after the key's values are known, so the selection can be matched to the key's
        // restriction.
        FillRestrictions();

        SetVisible(true);
        FillDrpdrinkBeverageGroup();
        Transponder.Clear();
        // Transponder ids are listed as strings; a null transponder list is not expected here.
        foreach (var trp in cloneCodeKeyCap.PouringTransponders!)
            Transponder.Add(trp.Id.ToString());

        // Only existing keys are validated on display, so the header shows their messages as soon
        // as they are opened.
        if (NeuAnlageModus == false)
        {
            var messages = new TaltanorMessageContainer("CodeCap");
            FormConnector!.Validate(cloneCodeKeyCap, messages);
            SetHeaderInfo(messages, cloneCodeKeyCap);
        }

        FillAvailableModuls();
        LblModuleInfoVisible = ObsaTraConfig.Instance.GetLoginLevel() == TaltanorUserLevel.EXPERT_PLUS && !NeuAnlageModus;
        // Builds the expert info text: the Modul label followed by the joined module list, for
        // example "1, 3" when GetModules yields 1 and 3, then one block of ids per module.
        var pool = Ausgabetexte.Modul + " " + string.Join(", ", codeCapKeyCtl.GetModules(cloneCodeKeyCap));
        foreach (var modul in codeCapKeyCtl.GetModules(cloneCodeKeyCap))
        {
            // Looks up the key for the same dedicated article in each module to list its article,
            // dedicated-article and key ids.
            var key = codeCapKeyCtl.GetCodeCapKey(modul, cloneCodeKeyCap.DrinkArticleDedicated!);
            pool += Environment.NewLine + "-------------------------------------" + Environment.NewLine + " Module:" + modul +
                    Environment.NewLine + "DrinkArticle Key ID " + key.GetDrinkArticleKey().Id +
                    Environment.NewLine + "DrinkArticle Dedicated ID " + key.DrinkArticleDedicated!.Id +
                    Environment.NewLine + "Key ID " + key.Key.Id;
        }
        LblModuleInfo = pool;
        // initDone is restored before SetEditable, and ApplyMultiselectMode runs last so its
        // footer setting overrides the one made just before.
        initDone = true;
        SetEditable(true);
        SetButtonFooter(cloneCodeKeyCap != null, NeuAnlageModus);
        ApplyMultiselectMode();
    }

    /// <summary>CodeCapKey unterstützt die Mehrfachauswahl. </summary>
    protected override bool MehrfachauswahlErlaubt => true;

    private bool MultiselectActive() => IsMultiselectActive();

    /// <summary>Schaltet die Maske in den bzw. aus dem Mehrfachmodus und setzt dafür Felder an/aus. </summary>
    private void ApplyMultiselectMode()
    {
        // In multiselect mode the data fields are locked through StammdatenAktiv, and the footer
        // offers save, cancel and delete but not new. The header count replaces "{0}", so four
        // selected tiles show "4".
        var multi = MultiselectActive();
        StammdatenAktiv = !multi;

        if (multi)
        {
            SpeichernSichtbar = true;
            AbbrechenSichtbar = true;
            NeuSichtbar = false;
            LoeschenSichtbar = true;
            SetKopfZusatz(Ausgabetexte.XKeysSelected.Replace("{0}", this.Menue!.GetSelected().Count.ToString()));
        }
        else
        {
            // Back in single mode the regular footer is restored and the header addition is
            // removed.
            SetButtonFooter(cloneCodeKeyCap != null, NeuAnlageModus);
            SetKopfZusatz(null);
        }
    }

    /// <summary>
    /// In multiselect mode it returns the selected tiles' products that are CodeCapKeys, dropping
    /// other product types. Otherwise it returns the working copy alone, or an empty list when
    /// there is none.
    /// </summary>
    private List<CodeCapKey> GetSelectedCodeCapKeys()
    {
        if (MultiselectActive())
            return this.Menue!.GetSelected().Select(k => k.Produkt).OfType<CodeCapKey>().ToList();
        return cloneCodeKeyCap == null ? new List<CodeCapKey>() : new List<CodeCapKey> { cloneCodeKeyCap };
    }

    /// <summary>Speichert bei Mehrfachauswahl die Modul-Auswahl in alle gewählten CodeCapKeys. </summary>
    private bool SaveDataMultiselect()
    {
        // Applies the current module rows to every selected key and collects the dedicated article
        // names of keys with a refused assignment. It returns true regardless, so the save flow
        // continues and NachSpeichernAsync reports the refusals.
        verweigerteArtikel.Clear();
        foreach (var key in GetSelectedCodeCapKeys())
        {
            if (!ApplySelections(key))
                verweigerteArtikel.Add(key.DrinkArticleDedicated!.Name);
        }
        letzterEintragVerweigert = verweigerteArtikel.Count > 0;

        // Reloads the list and rebuilds the rows with initDone cleared, so the rebuild does not
        // set dataIsChanged, which is then cleared.
        tmpCodeCapKeys = codeCapKeyCtl.CrtFirstOfCodeCapKeys();
        initDone = false;
        FillAvailableModuls();
        initDone = true;
        dataIsChanged = false;
        return true;
    }

    /// <summary>
    /// Hides or shows the data area; module rows and the expert info also need a saved key, and the
    /// info text needs EXPERT_PLUS as well.
    /// </summary>
    private void SetVisible(bool visible)
    {
        TlpDataVisible = visible;
        SetButtonFooter(cloneCodeKeyCap != null, NeuAnlageModus);
        ModulVisible = visible && !NeuAnlageModus;
        LblModuleInfoVisible = visible && ObsaTraConfig.Instance.GetLoginLevel() == TaltanorUserLevel.EXPERT_PLUS && !NeuAnlageModus;
    }

    /// <summary>
    /// Builds one tri-state row per module number from how many selected keys carry it: none gives
    /// false, all give true, anything between gives null (mixed). Example: with three keys selected
    /// and module 2 assigned to one of them, row 2 is null. A single key only ever yields true or
    /// false, and an empty selection yields false for every row.
    /// </summary>
    private void FillAvailableModuls()
    {
        Module.Clear();
        var moduleLists = GetSelectedCodeCapKeys().Select(k => codeCapKeyCtl.GetModules(k)).ToList();
        foreach (var nr in codeCapKeyCtl.GetModuleNumbers())
        {
            var responsible = moduleLists.Count(m => m.Contains(nr));
            bool? isChecked = responsible == 0 ? false : (responsible == moduleLists.Count ? true : null);
            Module.Add(new ModulHaken(nr, isChecked, this));
        }
    }

    /// <summary>
    /// Marks module edits as changes only after initialisation, then rechecks the change state.
    /// </summary>
    internal void ModulGeaendert()
    {
        if (initDone)
        {
            dataIsChanged = true;
            DataChangedPruefen();
        }
    }

    /// <summary>Setzt die Modul-Zuordnung eines Keys: nur wo die Checkbox nicht „gemischt“ steht. </summary>
    private bool ApplySelections(CodeCapKey key)
    {
        // Mixed (null) rows are skipped, so each key keeps its own assignment for those modules.
        // The call is placed before '&&', so every row is still applied after a refusal.
        bool allowed = true;
        foreach (var modul in Module.Where(m => m.IsChecked != null))
            allowed = codeCapKeyCtl.SetModuleAssignment(key, modul.Nr, modul.IsChecked!.Value) && allowed;
        return allowed;
    }

    // ---------- Hilfsfunktionen ----------
    private void FillDrpdrinkBeverageGroup()
    {
        // Clears the selection before refilling the list with the POOL groups, then reselects the
        // key's group by Equals. If the group controller is missing or the group is not in the
        // list, the selection stays null and UpdateData leaves the group unchanged.
        DrpBeverageGroup = null;
        BeverageGroups.Clear();
        if (GetDataLoader().GetDrinkArticleGroupsCtl() != null)
        {
            foreach (var group in GetDataLoader().GetDrinkArticleGroupsCtl().GetReservoir()
                .GetSmartProducts(DrinkArticleGroupTypeEnum.POOL, true))
                BeverageGroups.Add(group);
        }
        var soll = GetBeverageGroup(cloneCodeKeyCap!);
        DrpBeverageGroup = BeverageGroups.FirstOrDefault(x => x.Equals(soll));
    }

    /// <summary>
    /// Null-safe: a null key or a key without a dedicated article yields the placeholder group.
    /// </summary>
    private static DrinkArticleGroup GetBeverageGroup(CodeCapKey key)
    {
        if (key?.DrinkArticleDedicated == null)
            return SysPlaceholder.NoDrinkArticleGroup;
        return key.DrinkArticleDedicated.DrinkArticleGroup;
    }

    /// <summary>
    /// Lists every TastenfreigabeEnum member and selects the one whose Id equals the key's
    /// restriction value; with no match the selection stays null.
    /// </summary>
    private void FillRestrictions()
    {
        DrpRestrictions = null;
        RestrictionItems.Clear();
        foreach (var item in new Selector(typeof(TastenfreigabeEnum)).GetSelectors())
            RestrictionItems.Add(item);
        DrpRestrictions = RestrictionItems.FirstOrDefault(x => x.Id == (int)cloneCodeKeyCap!.Key.Restrictions);
    }

    /// <summary>
    /// Shows an empty button text when there is no drink article.
    /// </summary>
    private void SetDrinkArticle(DrinkArticle? artikel)
    {
        BtnDrinkArticleText = artikel != null ? artikel.DisplayMember : string.Empty;
    }

    /// <summary>
    /// Zeigt den Getränkeartikel im Popup an und übernimmt danach dessen aktuellen Stand.
    /// </summary>
    public async Task CmdEditArtikelAsync()
    {
        // Needs a key with a drink article; after the popup is confirmed, the article is reloaded
        // from the reservoir by its DBKey so the button and description show its current state.
        if (cloneCodeKeyCap?.GetDrinkArticleKey() == null) return;
        var vm = new UcArticleViewModel(cloneCodeKeyCap.GetDrinkArticleKey()!);
        var ok = await TaltanorPopupFenster.ZeigeAsync(vm, Ausgabetexte.Display);
        if (ok)
        {
            var selected = cloneCodeKeyCap.GetDrinkArticleKey()!;
            selected.Update(GetDataLoader().GetDrinkArticleCtl().GetReservoir().GetSmartProduct(selected.DBKey, true)!);
            SetDrinkArticle(selected);
            EdtDedicatedDescription = selected.Name;
        }
    }

    /// <summary>
    /// Refresh der aktuellen Anzeige.
    /// </summary>
    public void BtnRefresh()
    {
        // Resets the dedicated description to the drink article's name, or to null when there is
        // none.
        EdtDedicatedDescription = cloneCodeKeyCap?.GetDrinkArticleKey()?.Name;
    }

    /// <summary>
    /// Neues Getränk auswählen; bereits verwendete Getränke werden abgelehnt.
    /// </summary>
    public async Task<bool> SetNewDrinkArticleAsync()
    {
        // Returns false when there is no key, when selection is cancelled, or when the article is
        // rejected; true only after it has been set.
        if (cloneCodeKeyCap == null) return false;
        var selected = await Masken.Auswahl.FrmSelectArticle.AuswaehlenAsync(
            Ausgabetexte.DrinkArticle,
            GetDataLoader().GetDrinkArticleCtl().GetDrinkArticles(),
            null,
            Masken.Auswahl.SelectArtikelFormParmFactory.Default());
        if (selected == null) return false;

        // Rejects an article that IsDrinkArticleKeyInUse finds among the keys in tmpCodeCapKeys.
        if (codeCapKeyCtl.IsDrinkArticleKeyInUse(tmpCodeCapKeys, selected))
        {
            await Dialog.ZeigeAsync(selected.DisplayMember + " " + Ausgabetexte.IsAlreadyUsed, Ausgabetexte.Error, DialogKnoepfe.Ok);
            return false;
        }

        // Form values are written into the working copy first, so unsaved edits survive the
        // redisplay that follows.
        UpdateData();
        cloneCodeKeyCap.SetDrinkArticleKey(selected);
        DisplayData();
        // Set after DisplayData, which would otherwise show the dedicated article's name.
        EdtDedicatedDescription = selected.Name;
        DataChangedPruefen();
        return true;
    }

    /// <summary>Knopf zur Getränkeauswahl. </summary>
    public Task BtnDrinkArticleAsync() => SetNewDrinkArticleAsync();

    /// <summary>
    /// Not offered in multiselect mode. A new key is loaded and shown, and then a drink article is
    /// requested: on success the key description defaults to the article name, and on cancel or
    /// rejection the form is reset.
    /// </summary>
    protected override async Task AddNewEntryAsync()
    {
        if (MultiselectActive()) return;
        SetNewEditMode(true);
        SetEditable(LoadData());
        DisplayData();

        if (await SetNewDrinkArticleAsync())
        {
            EdtKeyDescription = cloneCodeKeyCap!.GetDrinkArticleKey()!.Name;
        }
        else
        {
            ResetData();
        }
    }

    /// <summary>
    /// Writes the bound properties back into the working copy; DataChanged, SaveData and
    /// SetNewDrinkArticleAsync call it before they read the key.
    /// </summary>
    protected override void UpdateData()
    {
        if (cloneCodeKeyCap == null) return;
        cloneCodeKeyCap.Key.SetAutomodeOn(ChkAutomode);
        // An unparsable price keeps the current price here; DataValid reports it separately by
        // parsing with -1 as the fallback.
        // The field shows GetPrice (from version 65 the article's price, the stored one unset); it is
        // written only once it differs, so a reopened key is not taken as changed.
        if (EdtPrice != Util.CentToCurrencyString(cloneCodeKeyCap.Key.GetPrice(), true))
            cloneCodeKeyCap.Key.Price_Obsolte = Util.CurrencyStringToCent(EdtPrice, cloneCodeKeyCap.Key.GetPrice());
        cloneCodeKeyCap.Key.Description = Text(EdtKeyDescription, cloneCodeKeyCap.Key.Description);
        cloneCodeKeyCap.DrinkArticleDedicated!.Name = Text(EdtDedicatedDescription, cloneCodeKeyCap.DrinkArticleDedicated!.Name);
        cloneCodeKeyCap.Key.TimeEnabled = Text(EdtTimeEnabled, cloneCodeKeyCap.Key.TimeEnabled);
        cloneCodeKeyCap.Key.TimeDisabled = Text(EdtTimeDisabled, cloneCodeKeyCap.Key.TimeDisabled);
        cloneCodeKeyCap.Key.BreakfastAllowed = ChkBreakfastAllowed;
        cloneCodeKeyCap.Key.StaffAllowed = ChkStaffAllowed;
        cloneCodeKeyCap.Key.TimeLimitationActive = ChkTimeLimitationActive;
        // When no restriction is selected, int.MinValue is cast to the enum.
        cloneCodeKeyCap.Key.Restrictions = (TastenfreigabeEnum)(DrpRestrictions?.Id ?? int.MinValue);

        // The beverage group is only written when the data version supports groups and a group is
        // selected.
        if (cloneCodeKeyCap.DrinkArticleDedicated != null && BeverageGroupVisible && DrpBeverageGroup != null)
            cloneCodeKeyCap.DrinkArticleDedicated.DrinkArticleGroup = DrpBeverageGroup;
    }

    /// <summary>
    /// Returns false without a connector, or without a key outside new mode. In multiselect mode
    /// only the module flag counts. Otherwise it calls UpdateData, which changes the working copy,
    /// before comparing it with the baseline.
    /// </summary>
    public override bool DataChanged()
    {
        if (FormConnector == null || (FormConnector.DBKey == null && !NeuAnlageModus)) return false;
        if (MultiselectActive()) return dataIsChanged;
        if (cloneCodeKeyCap == null) return false;
        UpdateData();
        return !cloneCodeKeyCap!.Equals(SmartProductCompare) || dataIsChanged;
    }

    /// <summary>
    /// Combines the connector's validation with a price check. CurrencyStringToCent gets -1 as
    /// fallback, so unparsable text and any result below zero add an error. The messages go to the
    /// header and mark the controls.
    /// </summary>
    protected override bool DataValid()
    {
        if (cloneCodeKeyCap == null) return true;

        var validator = new TaltanorMessageContainer("CodeCap");
        FormConnector!.Validate(cloneCodeKeyCap, validator);
        if (Util.CurrencyStringToCent(EdtPrice, -1) < 0)
            validator.Add(MessageType.ERROR, EdtPrice + " " + Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.Price));
        SetHeaderInfo(validator, cloneCodeKeyCap);
        HighlightInvalidControls(validator);
        return !validator.HasError();
    }

    // Nach erfolgreichem Speichern: Hinweis auf verweigerte Modul-Zuordnungen.
    protected override async Task NachSpeichernAsync()
    {
        // The flag is reset first so the message appears only once per save.
        if (letzterEintragVerweigert)
        {
            letzterEintragVerweigert = false;
            var text = V2Texte.MK_LetzterEintragCodeCap;
            if (verweigerteArtikel.Count > 0)
            {
                // Appends the refused names, one per line; for two names the text becomes the base
                // text, ":" and then both names on separate lines.
                text += ":" + Environment.NewLine + string.Join(Environment.NewLine, verweigerteArtikel);
                verweigerteArtikel.Clear();
            }
            await Dialog.ZeigeAsync(text, Ausgabetexte.Info, DialogKnoepfe.Ok);
        }
    }

    /// <summary>
    /// Multiselect saves only module rows. Otherwise the form is written back and validated, the
    /// key is inserted or updated, module rows are applied for existing keys, and the list is
    /// reloaded. New keys become a new tile; edited keys refresh the connector. The return value
    /// reflects only the insert or update, not refused module assignments.
    /// </summary>
    public override bool SaveData()
    {
        if (MultiselectActive()) return SaveDataMultiselect();
        if (cloneCodeKeyCap == null) return false;

        bool success = false;
        UpdateData();
        if (!DataValid()) return false;

        if (NeuAnlageModus)
        {
            success = codeCapKeyCtl.Insert(cloneCodeKeyCap);
        }
        else
        {
            success = codeCapKeyCtl.Update(cloneCodeKeyCap, cloneCodeKeyCap.DBKey!);
            letzterEintragVerweigert = !ApplySelections(cloneCodeKeyCap);
        }

        // Aktualisieren des Keys aus der temporären Liste.
        tmpCodeCapKeys = codeCapKeyCtl.CrtFirstOfCodeCapKeys();
        // Finds the stored version of the key in the reloaded list by the working copy's DBKey.
        var actCodeCapKey = codeCapKeyCtl.GetCodeCapKey(tmpCodeCapKeys, cloneCodeKeyCap.DBKey!);
        if (NeuAnlageModus)
        {
            cloneCodeKeyCap = null;
            SetNewEditMode(false);
            this.Menue?.NeueKachel(actCodeCapKey);
        }
        else
        {
            FormConnector!.Update(actCodeCapKey);
            ResetData();
        }
        return success;
    }

    /// <summary>
    /// Returns without a connector or when its enum value is 0. In multiselect mode it asks once
    /// for all keys, deletes each one and removes the tiles of successful deletions, then tries to
    /// select the next key from the DBKey captured before deleting. If nothing can be selected, the
    /// form is hidden.
    /// </summary>
    protected override async Task DeleteDataAsync()
    {
        if (FormConnector == null || FormConnector.FormConnectorEnum == 0) return;

        if (this.Menue != null && MultiselectActive())
        {
            var kacheln = this.Menue.GetSelected();
            if (await FormUtils.AskDeleteAsync(Ausgabetexte.CodeCapArticle, codeCapKeyCtl,
                kacheln.Select(k => k.Produkt).OfType<CodeCapKey>().Cast<SmartProduct>().ToList()))
            {
                foreach (var kachel in kacheln)
                {
                    if (kachel.Produkt is CodeCapKey key && codeCapKeyCtl.Delete(key))
                        this.Menue.KachelEntfernen(kachel);
                }
                var nextKey = FormConnector.DBKey;
                cloneCodeKeyCap = null;
                this.Menue.ClearMultiselect();
                tmpCodeCapKeys = codeCapKeyCtl.CrtFirstOfCodeCapKeys();
                if (!this.Menue.NaechsteWaehlen(FormConnector, nextKey))
                {
                    SetVisible(false);
                    ApplyMultiselectMode();
                }
                DatenGespeichertMelden();
            }
            return;
        }

        if (cloneCodeKeyCap == null) return;
        // Prefers the list entry over the working copy and falls back to the working copy when the
        // lookup yields null.
        var tmpCodeCapKey = codeCapKeyCtl.GetCodeCapKey(tmpCodeCapKeys, cloneCodeKeyCap.DBKey!) ?? cloneCodeKeyCap;
        if (await FormUtils.AskDeleteAsync(Ausgabetexte.CodeCapArticle, codeCapKeyCtl, new List<SmartProduct> { tmpCodeCapKey }) &&
            codeCapKeyCtl.Delete(tmpCodeCapKey))
        {
            cloneCodeKeyCap = null;
            tmpCodeCapKeys = codeCapKeyCtl.CrtFirstOfCodeCapKeys();
            // Hides the form when there is no menu or the tile could not be removed.
            if (this.Menue == null || !this.Menue.EntferneKachel(FormConnector))
                SetVisible(false);
            DatenGespeichertMelden();
        }
    }

    // ---------- Tests ----------

    /// <summary>Testhook: Häkchen der Module setzen. </summary>
    public void TestModul(short nr, bool an)
    {
        var zeile = Module.FirstOrDefault(x => x.Nr == nr);
        if (zeile != null) zeile.IsChecked = an;
    }

    /// <summary>
    /// Lists each row as number plus state, for example "1+,2-,3~" for rows 1 checked, 2 unchecked
    /// and 3 mixed.
    /// </summary>
    public string TestModule() => string.Join(",", Module.Select(m => $"{m.Nr}{(m.IsChecked == true ? "+" : (m.IsChecked == false ? "-" : "~"))}"));

    /// <summary>
    /// ZeitFelderEnabled is computed from this checkbox, so its binding must be told when the
    /// checkbox changes.
    /// </summary>
    partial void OnChkTimeLimitationActiveChanged(bool value)
    {
        OnPropertyChanged(nameof(ZeitFelderEnabled));
    }
}
