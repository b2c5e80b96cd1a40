/*
 * Code-behind for an Avalonia view that passes three button clicks to its view model, and does
 * nothing when the DataContext holds another type.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcCodeCapKeyView : MaskeView
{
    public UcCodeCapKeyView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null when the DataContext is unset or of another type, so each click handler checks it
    /// before calling.
    /// </summary>
    private UcCodeCapKeyViewModel? Vm => DataContext as UcCodeCapKeyViewModel;

    private async void Artikel_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e) { if (Vm != null) await Vm.BtnDrinkArticleAsync(); }
    private async void ArtikelEdit_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e) { if (Vm != null) await Vm.CmdEditArtikelAsync(); }
    private void Uebernehmen_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e) { Vm?.BtnRefresh(); }
}
