/*
 * Loads the view's XAML markup and hands the apply-to-modules button click to the view model's
 * asynchronous method.
 */
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using ObsaTra.Desktop;
using ObsaTra.Desktop.Masken.Moduleinstellungen;
using Avalonia.Controls;


namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

public partial class UcBonPrintView : MaskeView
{
    public UcBonPrintView()
    {
        AvaloniaXamlLoader.Load(this);
    }
    private async void BtnApplyToModuls_Click(object sender, RoutedEventArgs e)
    {
        // If the DataContext is null or of another type, the click does nothing.
        if (DataContext is UcBonPrintViewModel viewModel)
        {
            await viewModel.BtnApplyToModulsAsync();
        }
    }
}
