/*
 * Code-behind for a settings view that passes the apply button's click to its view model's
 * asynchronous apply method.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

public partial class UcBasicSettingsView : MaskeView
{
    public UcBasicSettingsView()
    {
        InitializeComponent();
    }

    private async void BtnApplyToModuls_Click(object? sender, RoutedEventArgs e)
    {
        // With no DataContext, or one of another type, the click does nothing.
        if (DataContext is UcBasicSettingsViewModel viewModel)
        {
            await viewModel.BtnApplyToModulsAsync();
        }
    }
}
