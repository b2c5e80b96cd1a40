/*
 * Loads this view's XAML markup and forwards an apply-button click to the view model.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;


namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcDisplaySettingsView : MaskeView
    {
        public UcDisplaySettingsView()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private async void BtnApplyToModuls_Click(object? sender, RoutedEventArgs e)
        {
            // If DataContext is not this view model type, the click does nothing; async void lets
            // the event handler await the call.
            if (DataContext is UcDisplaySettingsViewModel vm) 
            {
                await vm.BtnApplyToModulsAsync();
            } 
        }
    }
}
