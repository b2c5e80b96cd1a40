/*
 * Code-behind that loads the view's XAML and passes user actions to the view model held in
 * DataContext: the Delete key or a button removes a BereichZeile, and another button runs an
 * asynchronous apply.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

public partial class UcTableSettingsView : MaskeView
{
    public UcTableSettingsView()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Null whenever DataContext is another type, so every handler then does nothing.
    /// </summary>
    private UcTableSettingsViewModel? Vm => DataContext as UcTableSettingsViewModel;

    private void Bereiche_KeyDown(object? sender, KeyEventArgs e)
    {
        // Entf löscht die markierte Zeile – aber nicht wenn gerade in einer TextBox geeditet wird
        if (e.Key != Key.Delete) return;
        if (sender is not DataGrid grid) return;
        if (grid.SelectedItem is not BereichZeile z) return;
        if (e.Source is TextBox) return;
        Vm?.BereichLoeschen(z);
        // Marks the Delete key as consumed so it does not route further.
        e.Handled = true;
    }

    private void Loeschen_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Vm?.BereichLoeschen(Vm.GewaehlterBereich);
    }

    private async void BtnApplyToModuls_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (Vm != null) await Vm.BtnApplyToModulsAsync();
    }
}
