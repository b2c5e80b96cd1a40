/*
 * Code-behind for a view with two editable lists, key rows (TastenZeile) and credit rows
 * (KreditZeile), that passes button clicks and key presses on to the view model held in
 * DataContext. Row buttons take their row from the clicked control's DataContext. Menu actions act
 * on the view model's current row. In either list, Enter on the last current row appends a row and
 * Delete removes the current one.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Input;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

public partial class UcDeviceKeysView : MaskeView
{
    public UcDeviceKeysView()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Re-read from DataContext on every access, so it is null while DataContext is unset or of
    /// another type; handlers check it before calling.
    /// </summary>
    private UcDeviceKeysViewModel Vm => DataContext as UcDeviceKeysViewModel;


    private async void TasteNeu_Click(object sender, RoutedEventArgs e)
    {
        if (Vm != null) await Vm.TasteNeuAsync();
    }

    private async void TasteEinfuegen_Click(object sender, RoutedEventArgs e)
    {
        if (Vm != null) await Vm.TasteNeuAsync();
    }

    private void TasteLoeschenMenue_Click(object sender, RoutedEventArgs e)
    {
        Vm?.TasteLoeschen(Vm.AktuelleTaste);
    }

    private async void Artikel_Click(object sender, RoutedEventArgs e)
    {
        if (Vm == null) return;
        // The clicked control's DataContext is the row its template was bound to; any other value
        // ends the handler.
        var taste = (sender as Control)?.DataContext as TastenZeile;
        if (taste == null) return;
        // Zeile merken
        Vm.AktuelleTaste = taste;
        await Vm.ArtikelWaehlenAsync(taste);
    }
    private void TasteLoeschen_Click(object sender, RoutedEventArgs e)
    {
        Vm?.TasteLoeschen((sender as Control)?.DataContext as TastenZeile);

    }

    private async void TasteBearbeiten_Click(object sender, RoutedEventArgs e)
    {
        if (Vm == null)
            return;
        var taste = (sender as Control)?.DataContext as TastenZeile;
        await Vm.TasteBearbeitenAsync(taste);
    }

    private async void Tasten_KeyDown(object sender, KeyEventArgs e)
    {
        if (Vm == null) return;
        // Keys coming from a TextBox are ignored, so Enter and Delete while editing a cell don't
        // add or delete rows.
        if (e.Source is TextBox) return;

        // With 3 rows and the current row at index 2, IndexOf gives 2 == Count - 1 and a row is
        // added; at index 1 Enter is not handled here.
        if (e.Key == Key.Enter && Vm.AktuelleTaste != null && Vm.Tasten.IndexOf(Vm.AktuelleTaste) == Vm.Tasten.Count - 1)
        {
            // Handled is set before the await, because the event finishes routing once the handler
            // first yields.
            e.Handled = true;
            await Vm.TasteNeuAsync();
        }
        else if (e.Key == Key.Delete && Vm.AktuelleTaste != null)
        {
            e.Handled = true;
            Vm.TasteLoeschen(Vm.AktuelleTaste);
        }

    }


    private void KreditNeu_Click(object sender, RoutedEventArgs e)
    {
        Vm?.KreditNeu();
    }

    private void KreditLoeschenMenue_Click(object sender, RoutedEventArgs e)
    {
        Vm?.KreditLoeschen(Vm.AktuellerKredit);
    }

    private async void KreditArtikel_Click(object sender, RoutedEventArgs e)
    {
        if (Vm == null) return;
        var kredit = (sender as Control)?.DataContext as KreditZeile;
        await Vm.KreditArtikelWaehlenAsync(kredit);
    }

    private void KreditLoeschen_Click(object sender, RoutedEventArgs e)
    {
        Vm?.KreditLoeschen((sender as Control)?.DataContext as KreditZeile);
    }

    private void Kredite_KeyDown(object sender, KeyEventArgs e)
    {
        if (Vm == null) return;
        if (e.Source is TextBox) return;

        // Same rule as for key rows; KreditNeu is synchronous, so nothing is awaited.
        if (e.Key == Key.Enter && Vm.AktuellerKredit != null && Vm.Kredite.IndexOf(Vm.AktuellerKredit) == Vm.Kredite.Count - 1)
        {
            e.Handled = true;
            Vm.KreditNeu();
        }
        else if (e.Key == Key.Delete && Vm.AktuellerKredit != null)
        {
            e.Handled = true;
            Vm.KreditLoeschen(Vm.AktuellerKredit);
        }
    }
}
