/*
 * A view model for a mask that edits the keys of one device and, for each key, the list of
 * additional valid articles shown in the Kredite grid. LoadData takes the device, its keys and
 * their additional articles from the controllers and wraps them in grid objects, which are kept in
 * cloneDevice, cloneGridKeys and cloneGridDeviceAdditionalArticles. Edits and deletions change
 * only these lists; deleted rows are flagged IsDeleted and stay in the lists. DataChanged compares
 * the lists with the reservoirs, and SaveData hands them to keysCtl.SaveDeviceKeys and then
 * reloads. The selected key (AktuelleTaste) decides which additional articles are listed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

public partial class UcDeviceKeysViewModel : MaskeViewModel
{
    /// <summary>
    /// Controllers are fetched once in the constructor; their reservoirs are the reference for
    /// DataChanged and the source for LoadData.
    /// </summary>
    private readonly DeviceCtl devicesCtl;
    private readonly DrinkArticleCtl drinkArticlesCtl;
    private readonly AdditionalValidArticleCtl additionalValidArticlesCtl;
    private readonly KeyCtl keysCtl;
    private Device? cloneDevice;
    /// <summary>
    /// Holds every key row, deleted ones included. Null until a device has loaded, and the methods
    /// that use it with the ! operator rely on that load.
    /// </summary>
    private List<GridKey>? cloneGridKeys;
    private List<GridAdditionalValidArticle>? cloneGridDeviceAdditionalArticles;
    /// <summary>
    /// Set by DataValid to the first error found, then shown and cleared by NachSpeichernAsync.
    /// </summary>
    private string? fehlerMeldung;
    private string? fehlerTitel;

    [ObservableProperty] private TastenZeile? _aktuelleTaste;
    [ObservableProperty] private KreditZeile? _aktuellerKredit;
    [ObservableProperty] private bool _pnlDeviceKeyDataVisible = true;
    [ObservableProperty] private string? _grpbxSlaveText;
    [ObservableProperty] private bool _piecesSichtbar;
    [ObservableProperty] private bool _priceGroupSichtbar;
    /// <summary>
    /// Derived from KeylessSichtbar, so it has no change event of its own; OnKeylessSichtbarChanged
    /// raises one for it.
    /// </summary>
    public bool FreigabeSichtbar { get { return !KeylessSichtbar; } }
    public bool PriceEditSichtbar { get { return !PriceGroupSichtbar; } }
    [ObservableProperty] private bool _keylessSichtbar;
    [ObservableProperty] private bool _portioningSichtbar;

    public string HdrKeynumber => Ausgabetexte.Keynumber;
    public string HdrCount => Ausgabetexte.Count;
    public string HdrDrinkArticle => Ausgabetexte.DrinkArticle;
    public string HdrPlu => Ausgabetexte.Plu;
    public string HdrPriceGroup => Ausgabetexte.PriceGroup;
    public string HdrPrice => Ausgabetexte.Price;
    public string HdrCreditAutomode => Ausgabetexte.CreditAutomode;
    public string HdrKeyBehavior => Ausgabetexte.KeyBehavior;
    public string HdrPortioningTime => Ausgabetexte.PortioningTime;
    public string HdrTimelimit => Ausgabetexte.Timelimit;
    public string HdrFreeFrom => Ausgabetexte.FreeFrom;
    public string HdrLockedAfter => Ausgabetexte.LockedAfter;
    public string HdrBreakfast => Ausgabetexte.Breakfast;
    public string HdrStaff => Ausgabetexte.Staff;

    public string HdrDelete => Ausgabetexte.Delete;
    public string HdrEdit => Ausgabetexte.Edit;
    public string TextInsert => Ausgabetexte.Insert;

    public ObservableCollection<TastenZeile> Tasten { get; } = new ObservableCollection<TastenZeile>();
    public ObservableCollection<KreditZeile> Kredite { get; } = new ObservableCollection<KreditZeile>();

    public UcDeviceKeysViewModel()
    {
        devicesCtl = GetDataLoader().GetDeviceCtl();
        drinkArticlesCtl = GetDataLoader().GetDrinkArticleCtl();
        keysCtl = GetDataLoader().GetKeyCtl();
        additionalValidArticlesCtl = GetDataLoader().GetAdditionalValidArticleCtl();
    }

    /// <summary>
    /// Each change of the selected key, including a change made while FillKeysGrid rebuilds the
    /// rows, refills the additional-articles grid for the new key.
    /// </summary>
    partial void OnAktuelleTasteChanged(TastenZeile? value)
    {
        FillAdditionalArticlesGrid();
    }

    partial void OnPriceGroupSichtbarChanged(bool value)
    {
        OnPropertyChanged(nameof(PriceEditSichtbar));
    }

    partial void OnKeylessSichtbarChanged(bool value)
    {
        OnPropertyChanged(nameof(FreigabeSichtbar));
    }

    public override void ResetData()
    {
        SetEditable(LoadData());
    }

    protected override SmartProduct? LoadData()
    {
        // With no record selected, the panel is hidden and both grids are emptied, so no key from
        // an earlier device stays on screen.
        if (FormConnector.DBKeyIsEmpty())
        {
            PnlDeviceKeyDataVisible = false;
            cloneDevice = null;
            Tasten.Clear();
            Kredite.Clear();
            return null;
        }

        cloneDevice = Device.Clone(devicesCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey));

        if (cloneDevice == null) { return null; }

        PnlDeviceKeyDataVisible = true;
        SetHeaderInfos(cloneDevice);
        HighlightInvalidControls(TaltanorMessageContainer);

        // The key rows are rebuilt here, so GridKey objects from an earlier load never match
        // again; for that reason the first row is selected explicitly after FillKeysGrid.
        cloneGridKeys = keysCtl.GetKeys(cloneDevice).Select(k => new GridKey(Key.Clone(k))).ToList();
        cloneGridDeviceAdditionalArticles = GetCloneGridDeviceAdditionalArticles(cloneDevice);

        // The column flags are set before the grid is filled. Price groups are shown only when the
        // major version from the data loader factory is at least 65.
        PiecesSichtbar = MuxDevice.SupportsKeyPieces(cloneDevice.Protocol);
        PriceGroupSichtbar = DataLoaderFactory.Instance.GetMajorVersion() >= 65;
        KeylessSichtbar = MuxDevice.IsKeylessMode(cloneDevice.Mode);
        PortioningSichtbar = MuxDevice.SupportsKeyPortioningTime(cloneDevice.Protocol);

        FillKeysGrid();
        AktuelleTaste = Tasten.FirstOrDefault();
        // Called again because setting AktuelleTaste fires no change when the selection stays the
        // same, for example null to null on a device without keys; this keeps the group title and
        // Kredite current.
        FillAdditionalArticlesGrid();

        // Validation runs on the freshly loaded device so the header shows its warnings at once,
        // before any edit.
        var container = new TaltanorMessageContainer("Device Keys");
        FormConnector.Validate(cloneDevice, container);
        SetHeaderInfo(container, cloneDevice);

        return cloneDevice;
    }

    /// <summary>
    /// Collects, for each key of the device, every additional valid article of the device's module
    /// whose Key has that key's Id. An article whose Key is null matches no key and is left out.
    /// </summary>
    private List<GridAdditionalValidArticle> GetCloneGridDeviceAdditionalArticles(Device device)
    {
        var alleKredite = new List<GridAdditionalValidArticle>();
        foreach (var key in keysCtl.GetKeys(device))
        {
            foreach (var kredit in additionalValidArticlesCtl.GetReservoir().GetSmartProducts(device.ModuleNr))
            {
                if (kredit.Key is { Id: var kid } && kid == key.Id)
                {
                    alleKredite.Add(new GridAdditionalValidArticle(AdditionalValidArticle.Clone(kredit)));
                }
            }
        }
        return alleKredite;
    }

    /// <summary>
    /// Rebuilds Tasten from the non-deleted keys in SequenceNumber order. The previous selection is
    /// found again by GridKey reference; if that key is now deleted or gone, the selection becomes
    /// null.
    /// </summary>
    private void FillKeysGrid()
    {
        GridKey? alt = AktuelleTaste?.Taste;

        Tasten.Clear();

        foreach (GridKey k in cloneGridKeys!.Where(x => !x.IsDeleted).OrderBy(x => x.SequenceNumber))
        {
            Tasten.Add(new TastenZeile(k, this));
        }

        AktuelleTaste = alt == null ? null : Tasten.FirstOrDefault(t => t.Taste == alt);

        // Each rebuild re-checks every row, so the Fehler shown on a row reflects the whole
        // current key list, for example a sequence collision with another row.
        ZeilenPruefen();
    }

    /// <summary>
    /// Lists only non-deleted additional articles of the selected key. The group title gets the
    /// key's article name appended when the key has an article.
    /// </summary>
    private void FillAdditionalArticlesGrid()
    {
        Kredite.Clear();

        Key? key = AktuelleTaste?.Taste.GetKey();
        GrpbxSlaveText = key?.DrinkArticle != null ? $"{Ausgabetexte.AdditionalValidArticles} {key.DrinkArticle.DisplayMember}" : Ausgabetexte.AdditionalValidArticles;

        if (key == null) { return; }
        foreach (GridAdditionalValidArticle zeile in cloneGridDeviceAdditionalArticles!.Where(x => x.KeyId == key.Id && !x.IsDeleted))
        {
            Kredite.Add(new KreditZeile(zeile, this));
        }
    }

    /// <summary>
    /// Called by a row after an edit. All rows are re-checked, not just the edited one, because a
    /// changed key number can clear or cause a collision on another row.
    /// </summary>
    internal void TabelleGeaendert(TastenZeile zeile)
    {
        ZeilenPruefen();

        DataChangedPruefen();
    }

    private void ZeilenPruefen()
    {
        foreach (TastenZeile zeile in Tasten)
        {
            string fehler = IsDtgrdKeysRowValid(zeile.Taste);
            // An empty message is stored as null, so a row counts as faulty only when its Fehler
            // is non-null.
            zeile.Fehler = string.IsNullOrEmpty(fehler) ? null : fehler;
        }
    }

    protected override void UpdateData()
    {
    }

    public override bool DataChanged()
    {
        if (cloneDevice == null) { return false; }

        // A change counts on any device difference, any key flagged deleted or differing from the
        // reservoir, or any such additional article. The first hit returns true.
        if (!cloneDevice.EqualsDeep(devicesCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey))) { return true; }
        if (cloneGridKeys != null && cloneGridKeys.Any(g => g.IsDeleted || !g.GetKey().Equals(keysCtl.GetReservoir().GetSmartProduct(g.GetKey().DBKey, false)))) { return true; }
        if (cloneGridDeviceAdditionalArticles != null && cloneGridDeviceAdditionalArticles.Any(a => a.IsDeleted || !a.GetAdditionalArticle().Equals(additionalValidArticlesCtl.GetReservoir().GetSmartProduct(a.GetAdditionalArticle().DBKey)))) { return true; }

        return false;
    }

    /// <summary>
    /// Checks in a fixed order and stops at the first problem: device validation, then each
    /// non-deleted key, then each additional article. Only that one message and its title are kept
    /// for NachSpeichernAsync.
    /// </summary>
    protected override bool DataValid()
    {
        fehlerMeldung = null;

        if (cloneDevice == null) { return true; }

        var smessContainer = new TaltanorMessageContainer("Device Keys");
        FormConnector.Validate(cloneDevice, smessContainer);
        SetHeaderInfo(smessContainer, cloneDevice);

        if (smessContainer.HasError())
        {
            // At most five messages are taken into the text shown to the user.
            fehlerMeldung = smessContainer.GetMessageErrorWarning(false, 5);
            fehlerTitel = Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.Device);
            return false;
        }

        foreach (GridKey gridkey in cloneGridKeys!.Where(x => !x.IsDeleted))
        {
            string fehler = IsDtgrdKeysRowValid(gridkey);
            if (!string.IsNullOrEmpty(fehler))
            {
                fehlerMeldung = fehler;
                fehlerTitel = Ausgabetexte.Error;
                return false;
            }
        }

        foreach (GridAdditionalValidArticle gridKredit in cloneGridDeviceAdditionalArticles!)
        {
            string fehler = IsDtgrdAdditionalArticleRowValid(gridKredit);
            if (!string.IsNullOrEmpty(fehler))
            {
                fehlerMeldung = fehler;
                fehlerTitel = Ausgabetexte.Error;
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns "" when the row is fine or deleted, otherwise one message for the first failed rule,
    /// in this order: free-from/locked-after window, key number collision with non-deleted keys,
    /// key number above the device's maximum, missing article. Example: with a maximum of 12, key
    /// number 14 yields Error, 14, greater, 12 joined by spaces.
    /// </summary>
    private string IsDtgrdKeysRowValid(GridKey gridkey)
    {
        if (gridkey.IsDeleted) { return ""; }

        if (!gridkey.GetKey().HasOrderedTimeWindow())
        {
            return Ausgabetexte.ErrorMessageWithParam.Replace("{0}", Ausgabetexte.FreeFrom + " " + Ausgabetexte.LockedAfter);
        }

        if (keysCtl.HasSequenceCollision(gridkey.GetKey(), cloneGridKeys!.Where(x => !x.IsDeleted).Select(x => x.GetKey())))
        {
            return Ausgabetexte.ErrorMessageWithParam.Replace("{0}", Ausgabetexte.Keynumber);
        }

        // The maximum depends on the key's CanNode and the device, so keys on different nodes can
        // have different limits.
        int maxSequence = keysCtl.GetMaxSequence(gridkey.GetKey().CanNode, cloneDevice!);
        if (gridkey.SequenceNumber > maxSequence) { return Ausgabetexte.Error + " " + gridkey.SequenceNumber.ToString() + " " + Ausgabetexte.greater + " " + maxSequence.ToString(); }

        if (gridkey.DrinkArticle == null)
        {
            return Ausgabetexte.ErrorMessageWithParam.Replace("{0}", Ausgabetexte.DrinkArticle);
        }

        return "";
    }

    /// <summary>
    /// Returns "" for deleted rows. Otherwise the article must be set, must occur exactly once
    /// among the non-deleted additional articles of the same key (the count includes the row
    /// itself, so two equal rows both fail), and neither the article Id nor the KeyId may be
    /// int.MinValue.
    /// </summary>
    private string IsDtgrdAdditionalArticleRowValid(GridAdditionalValidArticle a)
    {
        if (a.IsDeleted) { return ""; }

        if (a.DrinkArticle == null) { return V2Texte.MK_InternerFehlerArtikelNull; }

        if (cloneGridDeviceAdditionalArticles!.Count(x => !x.IsDeleted && x.DrinkArticle != null && x.KeyId == a.KeyId && x.DrinkArticle.Id == a.DrinkArticle.Id) != 1)
        {
            return Ausgabetexte.ErrorMessageParamHasToBeUnique.Replace("{0}", Ausgabetexte.DrinkArticle + " " + a.DrinkArticle_Name);
        }

        if (a.DrinkArticle.Id == int.MinValue)
        {
            return Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.DrinkArticle);
        }

        if (a.KeyId == int.MinValue) { return V2Texte.MK_InternerFehlerKeyId; }

        return "";
    }

    public override bool SaveData()
    {
        UpdateData();
        // A failed validation leaves fehlerMeldung set and returns false without saving.
        if (!DataValid()) { return false; }

        bool result = keysCtl.SaveDeviceKeys(cloneDevice!, cloneGridKeys!, cloneGridDeviceAdditionalArticles);

        // After a successful save the stored device is pushed back to the form first, then ResetData
        // reloads clones so the next DataChanged compares against saved state.
        if (result)
        {
            FormConnector.Update(devicesCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey));
            ResetData();
        }

        return result;
    }

    protected override async Task NachSpeichernAsync()
    {
        if (fehlerMeldung != null)
        {
            var meldung = fehlerMeldung;
            fehlerMeldung = null;
            await Dialog.ZeigeAsync(meldung, fehlerTitel, DialogKnoepfe.Ok);
        }
    }

    /// <summary>
    /// Adds a key only when a device is loaded and the mask is editable. The article picker opens
    /// at once for the new row.
    /// </summary>
    public async Task TasteNeuAsync()
    {
        if (cloneDevice == null || !Editierbar) { return; }

        Key key = keysCtl.CreateDeviceKey(cloneDevice);

        var neu = new GridKey(key)
        {
            Id = cloneGridKeys!.Count * -1 - 1,
            DrinkArticle = null,
            SequenceNumber = cloneGridKeys.Select(x => x.SequenceNumber + 1).DefaultIfEmpty(1).Max(),
            IsNew = true
        };
        cloneGridKeys.Add(neu);

        FillKeysGrid();

        // FillKeysGrid keeps the old selection, so the new row is selected here by reference
        // before the article picker opens.
        AktuelleTaste = Tasten.FirstOrDefault(t => t.Taste == neu);
        await ArtikelWaehlenAsync(AktuelleTaste!);

        DataChangedPruefen();
    }

    public async Task ArtikelWaehlenAsync(TastenZeile zeile)
    {
        if (zeile == null || !Editierbar) { return; }

        DrinkArticle? neuerArtikel = await FrmSelectArticle.AuswaehlenAsync(Ausgabetexte.DrinkArticle, drinkArticlesCtl.GetDrinkArticles(), null, SelectArtikelFormParmFactory.Device());
        if (neuerArtikel != null)
        {
            // The picked article is stored through DrinkArticle.Clone and marked as known to the
            // controller. The additional-articles title then changes, because it shows the key's
            // article name.
            zeile.Taste.DrinkArticle = DrinkArticle.Clone(neuerArtikel);
            drinkArticlesCtl.MarkAsKnown(zeile.Taste.DrinkArticle);
            zeile.Aktualisieren();
            FillAdditionalArticlesGrid();
        }
        // Runs even when the picker is cancelled, so a new key left without an article shows its
        // error at once.
        TabelleGeaendert(zeile);
    }

    public void TasteLoeschen(TastenZeile zeile)
    {
        if (zeile == null || !Editierbar) { return; }

        // The key and all additional articles with its Id are only flagged, so DataChanged sees
        // them and the save gets them in its lists.
        zeile.Taste.IsDeleted = true;
        foreach (var kredit in cloneGridDeviceAdditionalArticles!.Where(x => x.KeyId == zeile.Taste.Id))
        {
            kredit.IsDeleted = true;
        }

        FillKeysGrid();
        // If the deleted key was the selected one, FillKeysGrid leaves the selection null and the
        // first remaining row is taken.
        AktuelleTaste ??= Tasten.FirstOrDefault();

        FillAdditionalArticlesGrid();

        DataChangedPruefen();
    }

    public async Task TasteBearbeitenAsync(TastenZeile zeile)
    {
        // The reload after the dialog would drop unsaved grid edits and new keys, so they are saved
        // or dropped first, as on leaving the mask; the row is then taken from the grid as it now
        // stands, so the dialog never gets a key that is not stored.
        if (zeile == null || await AbbruchWegenUngespeicherterDatenAsync()) { return; }
        // The row is looked up by Id in the grid built after the save or discard, not taken from
        // the old row object.
        Key? key = Tasten.FirstOrDefault(t => t.Taste.Id == zeile.Taste.Id)?.Taste.GetKey();
        if (key == null) { return; }

        await FrmProductKey.OeffnenAsync(key, true);
        // Reloads so changes made in the key dialog show in both grids.
        ResetData();
        DataChangedPruefen();
    }

    public void KreditNeu()
    {
        // A new additional article needs a selected key; it gets the key's module number, the key
        // and a placeholder article, which the user then replaces.
        Key? key = AktuelleTaste?.Taste.GetKey();
        if (key == null || !Editierbar) { return; }

        AdditionalValidArticle kredit = new AdditionalValidArticle(key.ModuleNr);
        kredit.SetKey(key);
        kredit.SetDrinkArticle(DrinkArticle.CreateNewArticlePlaceholder());
        cloneGridDeviceAdditionalArticles!.Add(new GridAdditionalValidArticle(kredit) { IsNew = true });

        FillAdditionalArticlesGrid();

        // The new row is the last one added to the list, and FillAdditionalArticlesGrid keeps list
        // order, so the last grid row is the new one.
        AktuellerKredit = Kredite.LastOrDefault();

        DataChangedPruefen();
    }

    public async Task KreditArtikelWaehlenAsync(KreditZeile zeile)
    {
        if (zeile == null || !Editierbar) { return; }

        // The selected key's own article is passed as an exception, so it cannot be picked as one
        // of its own additional articles.
        var except = new List<DrinkArticle>();
        Key? key = AktuelleTaste?.Taste.GetKey();
        if (key != null) { except.Add(key.DrinkArticle!); }

        DrinkArticle? newArticle = await FrmSelectArticle.AuswaehlenAsync(Ausgabetexte.DrinkArticle, drinkArticlesCtl.GetDrinkArticles(), except, SelectArtikelFormParmFactory.Device());

        if (newArticle != null)
        {
            var artikel = DrinkArticle.Clone(newArticle);
            drinkArticlesCtl.MarkAsKnown(artikel);
            // The row is updated in place; the grid is not rebuilt, so the selection stays.
            zeile.Kredit.SetNewDrinkArticle(artikel);
            zeile.Aktualisieren();
        }
        
        DataChangedPruefen();
    }

    public void KreditLoeschen(KreditZeile zeile)
    {
        if (zeile == null || !Editierbar) { return; }

        // Only the flag is set; the grid is rebuilt from the non-deleted rows, so the row
        // disappears while staying in the list for the save.
        zeile.Kredit.IsDeleted = true;
        FillAdditionalArticlesGrid();

        DataChangedPruefen();
    }

    public List<string> CupItems { get; } = MuxKey.GetCupCountSelection().Select(x => x.Value).ToList();
    /// <summary>
    /// The items "1" to "4" map to PriceGroupIndex 0 to 3.
    /// </summary>
    public List<string> PriceGroupItems { get; } = Enumerable.Range(1, 4).Select(i => i.ToString()).ToList();
    public List<string> FreigabeItems { get; } = new() { Ausgabetexte.Standard, Ausgabetexte.Always, Ausgabetexte.Debitlock };
    /// <summary>
    /// Matched to FreigabeItems by position: the item at index i stands for the value at index i.
    /// </summary>
    internal static readonly List<int> FreigabeIds = new() { 0, 1, 2 };
    /// <summary>
    /// Built from the static AutomodeIds, which exist before any instance, so the translated items
    /// keep the same order as the ids.
    /// </summary>
    public List<string> AutomodeItems { get; } = AutomodeIds.Select(i => Util.EnumTranslate((CreditAutomodeEnum)i)).ToList();
    internal static readonly List<int> AutomodeIds = new() { 0, 1, 2 };

    // Automatische Fill-Test-Methoden
    public Task TestTasteNeu() => TasteNeuAsync();
    public void TestTaste(int zeile) { AktuelleTaste = Tasten[zeile]; }
    public void TestTasteLoeschen(int zeile) { TasteLoeschen(Tasten[zeile]); }
    public Task TestBearbeiten(int zeile) => TasteBearbeitenAsync(Tasten[zeile]);
    public void TestNummer(int zeile, string nummer) { Tasten[zeile].SequenceNumber = nummer; }
    public void TestKreditNeu() => KreditNeu();
    public Task TestKreditArtikel(int zeile) => KreditArtikelWaehlenAsync(Kredite[zeile]);

    /// <summary>
    /// Renders both grids as one line of text. Columns hidden by the visibility flags are left out,
    /// and the price group is shown as PG1 to PG4 from the zero-based index. ElementAtOrDefault
    /// gives null for an index out of range, so such a value prints as empty text.
    /// </summary>
    public string TestZustand()
    {
        string tasten = $"Tasten [{string.Join(" | ", Tasten.Select(t => $"{t.SequenceNumber} {(PiecesSichtbar ? CupItems.ElementAtOrDefault(t.CmbxPieces) + " " : "")}{t.DrinkArticle_Name} {t.DrinkArticle_Plu}{(PriceGroupSichtbar ? " PG" + (t.PriceGroupIndex + 1) : "")} {t.Price} {(KeylessSichtbar ? AutomodeItems.ElementAtOrDefault(t.CreditAutomodeIndex) : FreigabeItems.ElementAtOrDefault(t.RestrictionIndex))} {t.TimeEnabled}-{t.TimeDisabled}{(t.Fehler != null ? $" FEHLER {t.Fehler}" : "")}"))}]";
        string kredite = $"{GrpbxSlaveText} [{string.Join(" | ", Kredite.Select(k => $"{k.DrinkArticle_Name} {k.DrinkArticle_Plu} {CupItems.ElementAtOrDefault(k.Pieces)}"))}]";
        return $"{tasten} {kredite}";
    }
}
