/*
 * Code-behind for the article image view: it keeps the article ListBox's multiple selection and
 * the view model's AusgewaehlteArtikel collection in step in both directions, and passes button,
 * key and double-tap events on to the view model. The shared synchron flag stops each copy from
 * echoing back through the other side's change events.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ObsaTra.Model.Data;
using System.Linq;

namespace ObsaTra.Desktop.Masken.Stammdaten;

/// <summary>
/// Artikelbilder-Verwaltung.
/// </summary>
public partial class UcArticleImagesView : MaskeView
{
    /// <summary>
    /// True while one side is being copied into the other, so change events raised by that copying
    /// are ignored instead of triggering a copy back.
    /// </summary>
    private bool synchron;

    public UcArticleImagesView()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private UcArticleImagesViewModel Vm => DataContext as UcArticleImagesViewModel;

    protected override void OnDataContextChanged(System.EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (Vm != null)
        {
            // Any later change to the view model's collection, from whatever source, is mirrored
            // into the list.
            Vm.AusgewaehlteArtikel.CollectionChanged += (_, _) => AuswahlNachListe();
        }
    }

    /// <summary>Spiegelt die VM-Multiselect-Liste in die Listbox.</summary>
    private void AuswahlNachListe()
    {
        if (synchron || Vm == null || this.FindControl<ListBox>("lstvArticle") is not { } liste)
        {
            return;
        }

        synchron = true;
        // The list is rebuilt in the collection's order; if SelectedItems is null, nothing is
        // cleared or added.
        liste.SelectedItems?.Clear();
        foreach (var a in Vm.AusgewaehlteArtikel)
        {
            liste.SelectedItems?.Add(a);
        }
        synchron = false;
    }

    /// <summary>User aendert die Artikel-Auswahl in der Liste.</summary>
    private void Artikel_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (synchron || Vm == null || sender is not ListBox liste)
        {
            return;
        }

        synchron = true;
        // Each Clear and Add raises CollectionChanged, but AuswahlNachListe returns at once
        // because synchron is still true. Only DrinkArticle items are copied.
        Vm.AusgewaehlteArtikel.Clear();
        foreach (var a in liste.SelectedItems?.OfType<DrinkArticle>() ?? Enumerable.Empty<DrinkArticle>())
        {
            Vm.AusgewaehlteArtikel.Add(a);
        }
        synchron = false;

        // Called once per user change, after the flag is reset and the collection is complete.
        Vm.ArtikelAuswahlGeaendert();
    }

    private void Lupe_Click(object sender, RoutedEventArgs e)
    {
        if (Vm == null)
        {
            return;
        }

        // The magnifier button toggles: with an empty search it focuses the search box, otherwise
        // it clears the text.
        if (string.IsNullOrEmpty(Vm.SearchText))
        {
            this.FindControl<TextBox>("searchTextBox")?.Focus();
        }
        else
        {
            Vm.SearchText = "";
        }
    }

    private void Suche_KeyDown(object sender, KeyEventArgs e)
    {
        // The shortcut mapped to Abbrechen clears the search from the keyboard.
        if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen) && Vm != null)
        {
            Vm.SearchText = "";
        }
    }

    private void Bild_DoubleTapped(object sender, TappedEventArgs e)
    {
        Vm?.BildDoppelklick();
    }

    private void Zuordnen_Click(object sender, RoutedEventArgs e) => Vm?.BtnSetImageClick();

    private void Entfernen_Click(object sender, RoutedEventArgs e) => Vm?.BtnRemoveImageClick();

    private void Wechseln_Click(object sender, RoutedEventArgs e) => Vm?.BtnSwitchClick();

    /// <summary>
    /// Declared async void because they are event handlers; the view model is checked before each
    /// await.
    /// </summary>
    private async void Ersetzen_Click(object sender, RoutedEventArgs e)
    {
        if (Vm != null)
        {
            await Vm.BtnReplaceImageAsync();
        }
    }

    private async void Loeschen_Click(object sender, RoutedEventArgs e)
    {
        if (Vm != null)
        {
            await Vm.BtnDeleteImageAsync();
        }
    }

    private async void UngenutzteLoeschen_Click(object sender, RoutedEventArgs e)
    {
        if (Vm != null)
        {
            await Vm.BtnDeleteUnusedImagesAsync();
        }
    }

    private async void Einlesen_Click(object sender, RoutedEventArgs e)
    {
        if (Vm != null)
        {
            await Vm.BtnLoadNewImageAsync();
        }
    }

    private async void Taltanor_Click(object sender, RoutedEventArgs e)
    {
        if (Vm != null)
        {
            await Vm.BtnLoadImagesFromTaltanorAsync();
        }
    }
}
