/*
 * Loads the view's XAML and forwards two button clicks to async commands on a
 * UcTiltingStationViewModel data context.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcTiltingStationView : MaskeView
    {
        public UcTiltingStationView()
        {
            // Builds the controls declared in the markup into this instance.
            AvaloniaXamlLoader.Load(this);
        }

        private async void CmdAddValve_Click(object sender, RoutedEventArgs e)
        {
            // With a null or differently typed DataContext, the click does nothing.
            if (DataContext is UcTiltingStationViewModel vm)
            {
                await vm.CmdAddValveAsync();
            }
        }

        private async void CmdAddDescentValve_Click(object sender, RoutedEventArgs e)
        {
            // Same guard as the valve handler.
            if (DataContext is UcTiltingStationViewModel vm)
            {
                await vm.CmdAddDescentValveAsync();
            }
        }
    }
}
