/*
 * Avalonia view code-behind that loads its XAML controls and passes the apply-to-modules button
 * click on to its view model.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ObsaTra.Desktop.ViewModels;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

public partial class UcIlluminationView : MaskeView
{
    public UcIlluminationView()
    {
        InitializeComponent();
    }

    private async void BtnApplyToModuls_Click(object? sender, RoutedEventArgs e)
    {
        // Clicks do nothing unless the DataContext is a UcIlluminationViewModel.
        if (DataContext is UcIlluminationViewModel vm)
            await vm.BtnApplyToModulsAsync();
    }
}
