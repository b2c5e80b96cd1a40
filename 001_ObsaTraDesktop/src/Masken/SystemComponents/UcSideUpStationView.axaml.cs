/*
 * Avalonia view, derived from MaskeView, that builds its controls from the paired XAML markup when
 * constructed.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using ObsaTra.Desktop.Masken.SystemComponents;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcSideUpStationView : MaskeView
{
    public UcSideUpStationView()
    {
        // Named controls from the markup exist only after this call.
        InitializeComponent();
    }

    private async void Neu_Click(object? sender, RoutedEventArgs e)
    {

    }
}
