/*
 * Loads its XAML markup on construction and passes apply-button clicks on to its view model.
 */
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

public partial class UcKeyBehaviorView : MaskeView
{
    public UcKeyBehaviorView()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private async void BtnApplyToModuls_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // A click does nothing unless the data context is that view model.
        if (DataContext is UcKeyBehaviorViewModel vm) await vm.BtnApplyToModulsAsync();
    }
}
