/*
 * A view model edits one drink article group, either as a tile in the menu or as a popup, in one
 * of two kinds chosen by the form connector: beverage group (pool) or product group. LoadData
 * clones the stored group so that edits touch only the copy. It keeps a second clone as the start
 * point for field tracking and a fresh reservoir object for DataChanged, then builds the assigned
 * and available article lists. UpdateData writes the edit fields back into the clone before
 * SaveData inserts or updates it through the group controller. Assigning or releasing articles
 * goes straight to the controller and then reloads both lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcDrinkArticleGroupViewModel : MaskeViewModel
{
    private readonly DrinkArticleGroupsCtl drinkArticleGroupsCtl;
    private readonly DrinkArticleCtl drinkArticlesCtl;
    /// <summary>
    /// Working copy that the edit fields read from and write into; null means no group is shown,
    /// and most methods return early in that case.
    /// </summary>
    private DrinkArticleGroup? cloneDrinkArticleGroup = null;
    /// <summary>
    /// Reservoir object fetched at load time, which DataChanged compares the updated working copy
    /// against.
    /// </summary>
    private DrinkArticleGroup? SmartProductCompare = null;
    /// <summary>
    /// Second clone of the working copy taken in LoadData; the field trackers compare Number and
    /// Name against it.
    /// </summary>
    private DrinkArticleGroup? trackerStart = null;
    /// <summary>
    /// Holds an "already used" message from SaveData so NachSpeichernAsync can show it after the
    /// save attempt; SaveData clears it first.
    /// </summary>
    private string? nummerVergeben = null;

    public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;
    public override string? PopupKopfText => PopupKnoten?.FormConnectorEnum.EnumTranslate();

    public override (int, int) PopupGroesse => (779, 679);
    /// <summary>
    /// The lists shrink from 590 to 478 in popup mode.
    /// </summary>
    public double ListenHoehe => PopupMode ? 478 : 590;
    public bool NumberVisible => DataLoaderFactory.Instance.GetMajorVersion() > 49;

    public string LblNumber => Ausgabetexte.Number;
    public string LblName => Ausgabetexte.Name;
    public string HdrDrinkArticle => Ausgabetexte.DrinkArticle;
    public string LstArticlesAssignedInfo => (FormConnector?.FormConnectorEnum == FormConnectorEnum.DRINK_ARTICLE_GROUP_PRODUCT ? Ausgabetexte.ThingsUsingProductGroups : Ausgabetexte.ThingsUsingBeverageGroup);
    public string LstArticlesAvailableInfo => Ausgabetexte.NotAssigned;

    [ObservableProperty]
    private bool _tlpGlobalVisible = true;

    [ObservableProperty]
    private bool _edtNumberEnabled = true;

    [ObservableProperty]
    private string _edtNumber;
    partial void OnEdtNumberChanged(string? value)
    {
        if (value is not null)
        {
            // Reassigning EdtNumber runs this handler again with only digits, so it stops there;
            // for example "12a3" becomes "123".
            if (value.Any(c => !char.IsDigit(c)))
                EdtNumber = new string((from c in value where char.IsDigit(c) select c).ToArray());
        }
    }

    [ObservableProperty]
    private string _edtName;

    /// <summary>
    /// Unfiltered source lists; the observable collections below show only the entries that match
    /// the filter text.
    /// </summary>
    List<DrinkArticle> articleAvailable = [];
    List<DrinkArticle> articleAssigned = [];

    public string SuchbildAssigned => string.IsNullOrEmpty(EdtFilterAssigned)? "Search_16px": "Search_Cancel_16px";
    public string SuchbildAvailable => string.IsNullOrEmpty(EdtFilterAvailable)? "Search_16px": "Search_Cancel_16px";

    [ObservableProperty]
    private string _edtFilterAssigned = "";
    /// <summary>
    /// The icon and the assigned list are refreshed on every change of the filter text.
    /// </summary>
    partial void OnEdtFilterAssignedChanged(string value)
    {
        OnPropertyChanged(nameof(SuchbildAssigned));
        FillLstvwArticleAssigned();
    }

    [ObservableProperty]
    private string _edtFilterAvailable = "";
    partial void OnEdtFilterAvailableChanged(string value)
    {
        OnPropertyChanged(nameof(SuchbildAvailable));
        FillLstvwArticleAvailable();
    }

    public ObservableCollection<DrinkArticle> ArticlesAssigned { get; } = [];
    public ObservableCollection<DrinkArticle> ArticlesAvailable { get; } = [];

    public UcDrinkArticleGroupViewModel() : base()
    {
        drinkArticleGroupsCtl = GetDataLoader().GetDrinkArticleGroupsCtl();
        drinkArticlesCtl = GetDataLoader().GetDrinkArticleCtl();

        // These lambdas read the working copy and the start clone, both of which LoadData sets.
        FeldVerfolgen("lblNumber", "edtNumber", () => cloneDrinkArticleGroup.Number != trackerStart.Number);
        FeldVerfolgen("lblName", "edtName", () => cloneDrinkArticleGroup.Name != trackerStart.Name);
    }

    public UcDrinkArticleGroupViewModel(FormConnectorEnum fce, DBKey? dbKey) : this()
    {
        // A null key means a new group is being created, so the number is editable only then.
        PopupMode = true;
        PopupKnoten = new MenueKnoten(fce, dbKey);
        EdtNumberEnabled = (dbKey == null);
        SetNewEditMode(dbKey == null);
    }

    public override void SetNewEditMode(bool newEntryMode)
    {
        base.SetNewEditMode(newEntryMode);
        SetButtonFooter(cloneDrinkArticleGroup != null, newEntryMode);
    }

    protected override Task AddNewEntryAsync()
    {
        // New mode is set before LoadData, so NeuAnlageModus makes LoadData create a fresh group
        // instead of using the stored one.
        SetNewEditMode(newEntryMode: true);
        SetEditable(LoadData());
        DisplayData();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Any other connector kind yields the cast value -1, for which LoadDataListView builds an
    /// empty available list.
    /// </summary>
    private DrinkArticleGroupTypeEnum GetGroupType()
    => FormConnector?.FormConnectorEnum switch
    {
        FormConnectorEnum.DRINK_ARTICLE_BEVERAGE_GROUP => DrinkArticleGroupTypeEnum.POOL,
        FormConnectorEnum.DRINK_ARTICLE_GROUP_PRODUCT => DrinkArticleGroupTypeEnum.PRODUCT,
        _ => (DrinkArticleGroupTypeEnum)(-1)
    };

    protected override SmartProduct? LoadData()
    {
        // The connector kind picks the caption of the assigned list, so the caption is refreshed
        // on each load.
        OnPropertyChanged(nameof(LstArticlesAssignedInfo));
        cloneDrinkArticleGroup = DrinkArticleGroup.Clone(drinkArticleGroupsCtl.GetReservoir().GetSmartProduct(FormConnector!.DBKey, true));
        if (NeuAnlageModus)
        {
            // In new mode the clone is replaced by a group the controller creates with this form's
            // type and the name "New".
            cloneDrinkArticleGroup = drinkArticleGroupsCtl.CrtNextGroup(GetGroupType(), "New", null);
        }
        else
        if (FormConnector.DBKeyIsEmpty())
        {
            cloneDrinkArticleGroup = null;
            TlpGlobalVisible = false;
            SetButtonFooter(false, false);
            return null;
        }
        trackerStart = cloneDrinkArticleGroup == null ? null : DrinkArticleGroup.Clone(cloneDrinkArticleGroup);
        // The lists are loaded before SetVisible because the delete button depends on the assigned
        // list.
        LoadDataListView();
        SetVisible();
        SmartProductCompare = drinkArticleGroupsCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
        return cloneDrinkArticleGroup;
    }

    private void SetVisible()
    {
        TlpGlobalVisible = true;
        if (cloneDrinkArticleGroup != null)
        {
            SetButtonFooter(exists: true, NeuAnlageModus);
            // Delete is offered only for an existing, deletable group with no assigned articles.
            LoeschenSichtbar = !NeuAnlageModus && cloneDrinkArticleGroup.Deleteable && (articleAssigned == null || articleAssigned.Count == 0);
        }
        else
        {
            SetButtonFooter(false, false);
        }
    }

    private void LoadDataListView()
    {
        // Available articles are those without a group of this kind; pool reads them from the
        // reservoir, product from GetDrinkArticles.
        articleAvailable = GetGroupType() switch
        {
            DrinkArticleGroupTypeEnum.POOL => [.. drinkArticlesCtl.GetReservoir().GetSmartProducts().Where(x => !x.HasBeverageGroup())],
            DrinkArticleGroupTypeEnum.PRODUCT => [.. drinkArticlesCtl.GetDrinkArticles().Where(x => !x.HasProductGroup_obsolete())],
            _ => [],
        };
        FillLstvwArticleAvailable();
        FillArticleAssigned();
    }

    private void FillArticleAssigned()
    {
        // Starts empty so that an unloaded group or another connector kind leaves nothing
        // assigned.
        articleAssigned = [];
        if (cloneDrinkArticleGroup != null)
        {
            if (FormConnector.FormConnectorEnum == FormConnectorEnum.DRINK_ARTICLE_BEVERAGE_GROUP)
            {
                articleAssigned = GetDataLoader().GetDrinkArticleCtl().GetDrinkArticlesByBeverageGroup(cloneDrinkArticleGroup.Id);
            }
            if (FormConnector.FormConnectorEnum == FormConnectorEnum.DRINK_ARTICLE_GROUP_PRODUCT)
            {
                articleAssigned = [.. GetDataLoader().GetDrinkArticleCtl().GetReservoir().GetSmartProducts().Where(x => x.ProductGroupId__obsolete == cloneDrinkArticleGroup.Id)];
            }
        }
        if (articleAssigned.Count != 0)
        {
            // Any assigned article hides the delete button, the same rule SetVisible applies.
            LoeschenSichtbar = false;
        }
        FillLstvwArticleAssigned();
    }

    private void FillLstvwArticleAssigned() => Fuellen(ArticlesAssigned, articleAssigned, EdtFilterAssigned);

    private void FillLstvwArticleAvailable() => Fuellen(ArticlesAvailable, articleAvailable, EdtFilterAvailable);

    private static void Fuellen(ObservableCollection<DrinkArticle> ziel, List<DrinkArticle> liste, string? text)
    {
        ziel.Clear();
        // Case-insensitive substring match on DisplayMember; a null or empty filter keeps every
        // entry, and "col" matches "Cola Light".
        foreach (var item in liste.FindAll(x => x.DisplayMember.ToLower().Contains((text ?? "").ToLower())))
        {
            ziel.Add(item);
        }
    }

    public void Zuordnen(IEnumerable<DrinkArticle> artikel)
    {
        if (cloneDrinkArticleGroup == null) return;
        // ToList copies the selection first, because the index methods pass a lazy view of a bound
        // collection that LoadDataListView refills afterwards.
        foreach (var item in artikel.ToList())
        {
            drinkArticleGroupsCtl.AssignArticle(item, cloneDrinkArticleGroup!);
        }
        LoadDataListView();
    }
    public void Loesen(IEnumerable<DrinkArticle> artikel)
    {
        foreach (var item in artikel.ToList())
        {
            // Release goes by group type, not by the loaded group.
            drinkArticleGroupsCtl.UnassignArticle(item, GetGroupType());
        }

        LoadDataListView();
    }
    /// <summary>
    /// Each index method passes only the entry at position i; an index beyond the list gives an
    /// empty sequence, so the lists are just reloaded.
    /// </summary>
    public void ZuordnenIndex(int i) => Zuordnen(ArticlesAvailable.Skip(i).Take(1));
    public void LoesenIndex(int i) => Loesen(ArticlesAssigned.Skip(i).Take(1));

    protected override void DisplayData()
    {
        if (cloneDrinkArticleGroup == null) return;

        EdtName = cloneDrinkArticleGroup.Name;
        EdtNumber = cloneDrinkArticleGroup.Number.ToString();
        // Validation messages for the header are built only for existing groups.
        if (!NeuAnlageModus)
        {
            TaltanorMessageContainer smc = new("Drinkarticle Group");
            FormConnector!.Validate(cloneDrinkArticleGroup, smc);
            SetHeaderInfo(smc, cloneDrinkArticleGroup);
        }
    }

    protected override void UpdateData()
    {
        if (cloneDrinkArticleGroup == null) return;

        cloneDrinkArticleGroup.Name = Text(EdtName, cloneDrinkArticleGroup.Name);
        // An empty or unparsable number is stored as -1: "" gives -1 and "42" gives 42, and digits
        // too large for an int also fail TryParse and give -1.
        cloneDrinkArticleGroup.Number = string.IsNullOrEmpty(EdtNumber) || !int.TryParse(EdtNumber, out int result) ? -1 : result;
    }

    public override bool DataChanged()
    {
        if (FormConnector == null || (FormConnector.DBKey == null && !NeuAnlageModus) || cloneDrinkArticleGroup == null)
            return false;

        UpdateData();
        return !cloneDrinkArticleGroup.Equals(SmartProductCompare);
    }

    protected override bool DataValid()
    => cloneDrinkArticleGroup == null
        ? true
        : DataValid(cloneDrinkArticleGroup, keepPriorMessages: false, PopupMode);

    public override bool SaveData()
    {
        nummerVergeben = null;
        // The edit fields must reach the clone before validation and saving.
        UpdateData();
        if (!DataValid()) return false;

        bool result = false;

        if (NeuAnlageModus)
        {
            // A new group needs a number that is unused within its type; on a clash the message is
            // kept and the save stops before the insert.
            if (!drinkArticleGroupsCtl.IsNumberAvailable(cloneDrinkArticleGroup.Type, cloneDrinkArticleGroup.Number))
            {
                nummerVergeben = $"{cloneDrinkArticleGroup.Number} {Ausgabetexte.AlreadyUsed}";
                return false;
            }
            result = drinkArticleGroupsCtl.Insert(cloneDrinkArticleGroup);
            if (!result) return false;
        }
        else
        {
            if (drinkArticleGroupsCtl.Update(cloneDrinkArticleGroup, cloneDrinkArticleGroup.DBKey))
            {
                result = true;
            }
        }

        // The saved group is read back from the reservoir so the opener, the connector and the
        // menu get the stored state.
        DrinkArticleGroup? reNewSPOrig = drinkArticleGroupsCtl.GetReservoir().GetSmartProduct(cloneDrinkArticleGroup.DBKey, true);

        // In popup mode the reloaded group is handed back to the opener and the menu updates below
        // are skipped.
        if (PopupMode)
        {
            PopupBeenden(reNewSPOrig);
            return result;
        }

        FormConnector!.SetSmartProductPreset(reNewSPOrig);

        // After an insert in tile mode the clone is cleared and the mode switches to edit, then a
        // new tile opens for the saved group.
        if (NeuAnlageModus)
        {
            cloneDrinkArticleGroup = null;
            SetNewEditMode(false);
            Menue?.NeueKachel(reNewSPOrig);
            return result;
        }

        // An existing group updates the connector and then resets the form data.
        FormConnector.Update(reNewSPOrig);
        ResetData();
        return result;
    }

    protected override async Task NachSpeichernAsync()
    {
        if (nummerVergeben != null)
        {
            var s = nummerVergeben;
            // Cleared before the await so the message is shown only once.
            nummerVergeben = null;
            await FormUtils.ShowErrorAsync(s);
        }
    }

    protected override async Task DeleteDataAsync()
    {
        if (FormConnector == null) return;
        // Deletion needs a known connector kind and a loaded, deletable group.
        if (FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN) return;

        if (cloneDrinkArticleGroup == null) return;
        if (!cloneDrinkArticleGroup.Deleteable) return;

        // Thanks to &&, the controller deletes only after the user confirms.
        if (await FormUtils.AskDeleteAsync($"{Ausgabetexte.DrinkArticle} {Ausgabetexte.Group}", drinkArticleGroupsCtl, cloneDrinkArticleGroup)
            && drinkArticleGroupsCtl.Delete(cloneDrinkArticleGroup, null))
        {
            cloneDrinkArticleGroup = null;

            // If no menu exists or it cannot remove the tile, the panel and footer are hidden
            // instead.
            if (!(Menue?.EntferneKachel(FormConnector) ?? false))
            {
                TlpGlobalVisible = false;
                SetButtonFooter(false, false);
            }

            DatenGespeichertMelden();
        }
    }
}
