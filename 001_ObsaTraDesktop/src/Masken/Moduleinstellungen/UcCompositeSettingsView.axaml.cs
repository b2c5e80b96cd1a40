/*
 * Loads the view's Avalonia XAML layout and hands the apply-to-modules button click to its view
 * model's async method.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcCompositeSettingsView : MaskeView
    {
        public UcCompositeSettingsView()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private async void BtnApplyToModuls_Click(object? sender, RoutedEventArgs e)
        {
            // The click does nothing while DataContext is null or holds another type.
            if (DataContext is UcCompositeSettingsViewModel viewModel)
            {
                await viewModel.BtnApplyToModulsAsync();
            }
        }

    }
}
