/*
 * Shows and edits the additional valid articles of a product key. Each row wraps a grid copy of
 * one article entry. The list reads the entries from the helper's key assembly and leaves out
 * those flagged for deletion. The add and delete commands change that underlying collection and
 * then call Laden, which rebuilds every row, so row objects held from before a reload no longer
 * appear in Zeilen. Picking an article works on the row directly and refreshes only that row.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.ViewModels;
using System.Collections.ObjectModel;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

/// <summary>
/// ZusatzArtikelZeile
/// </summary>
public partial class ZusatzArtikelZeile : ObservableObject
{
    #region public Properties
    public GridAdditionalValidArticle Zeile { get; init; }

    public string Name => Zeile.DrinkArticle_Name;
    public string Plu => Zeile.DrinkArticle_Plu;
    public int Anzahl
    {
        get { return Zeile.Pieces; }
        // The setter writes through to the wrapped grid row before raising the change
        // notification.
        set { Zeile.Pieces = value; OnPropertyChanged(nameof(Anzahl)); }
    }
    #endregion public Properties

    #region public Functions

    public void Neu()
    {
        // An empty property name tells bindings that all properties changed, so Name and Plu
        // re-read the grid row after its article is replaced.
        OnPropertyChanged(String.Empty);
    }

    #endregion public Functions
}

/// <summary>
/// ZusatzArtikelListeViewModel
/// </summary>
public partial class ZusatzArtikelListeViewModel : ViewModelBase
{
    #region private Properties

    private readonly ProductKeyHelper helper;

    #endregion private Properties

    #region public Properties

    public string BtnAddAdditionalArt => Ausgabetexte.AdditionalValidArticles;

    public string HdrArtikel => Ausgabetexte.DrinkArticle;
    public string HdrPlu => Ausgabetexte.Plu;
    public string HdrAnzahl => Ausgabetexte.Count;

    public ObservableCollection<ZusatzArtikelZeile> Zeilen { get; } = new();

    public List<string> AnzahlItems { get; } = MuxKey.GetCupCountSelection().Select(p => p.Value).ToList();

    #endregion public Properties

    #region Konstruktor

    /// <summary>
    /// ZusatzArtikelListeViewModel
    /// </summary>
    public ZusatzArtikelListeViewModel(ProductKeyHelper helper)
    {
        this.helper = helper;
        Laden();
    }

    #endregion Konstruktor

    #region public Functions

    public void Laden()
    {
        Zeilen.Clear();
        // Flagged entries stay in the underlying collection but get no row, and each row wraps a
        // new GridAdditionalValidArticle built from the entry.
        foreach (var z in helper.KeyComponentsAssembly.AdditionalValidArticles.Where(a => !a.DeleteMeFlag).ToList())
        {
            Zeilen.Add(new ZusatzArtikelZeile { Zeile = new GridAdditionalValidArticle(z) });
        }
    }
    #endregion public Functions

    #region Commands

    [RelayCommand]
    private void Hinzufuegen()
    {
        var key = helper.KeyComponentsAssembly.Key;
        // The new entry takes the key's module number and the key itself, plus a placeholder
        // article that is replaced later through ArtikelWaehlenAsync.
        AdditionalValidArticle n = new AdditionalValidArticle(key.ModuleNr);
        n.SetKey(key);
        n.SetDrinkArticle(DrinkArticle.CreateNewArticlePlaceholder());
        helper.KeyComponentsAssembly.AdditionalValidArticles.Add(n);

        Laden();
    }

    [RelayCommand]
    private async Task ArtikelWaehlenAsync(ZusatzArtikelZeile zeile)
    {
        DrinkArticleCtl ctl = DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl();

        // The key's own drink article is passed as not selectable, so it cannot also be chosen as
        // an additional article.
        List<DrinkArticle> notSelectable = new List<DrinkArticle>();
        if (helper.KeyComponentsAssembly.Key?.DrinkArticle != null)
        {
            notSelectable.Add(helper.KeyComponentsAssembly.Key.DrinkArticle);
        }

        DrinkArticle? item = await FrmSelectArticle.AuswaehlenAsync(Ausgabetexte.DrinkArticle, ctl.GetDrinkArticles(),
            notSelectable, SelectArtikelFormParmFactory.Device());
        if (item != null)
        {
            // The chosen article is cloned and registered with the article controller, and the
            // clone is set on the grid row instead of the item the dialog returned.
            DrinkArticle n = DrinkArticle.Clone(item);
            ctl.MarkAsKnown(n);
            zeile.Zeile.SetNewDrinkArticle(n);
            zeile.Neu();
        }
    }

    [RelayCommand]
    private void Loeschen(ZusatzArtikelZeile zeile)
    {
        // Deletion only sets the flag on the underlying entry, and the following Laden removes the
        // row from view.
        zeile.Zeile.GetAdditionalArticle().DeleteMeFlag = true;
        Laden();
    }

    #endregion Commands
}
