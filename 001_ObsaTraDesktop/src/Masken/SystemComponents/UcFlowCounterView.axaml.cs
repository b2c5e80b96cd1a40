/*
 * Forwards two button clicks to the view model held in DataContext after loading the view's XAML
 * layout, and ignores a click when DataContext is not that view-model type.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcFlowCounterView : MaskeView
{
    public UcFlowCounterView()
    {
        // Builds the controls from the matching XAML markup, so the layout must load here before
        // the view is used.
        AvaloniaXamlLoader.Load(this);
    }

    private void BtnCrtTemplate_Click(object sender, RoutedEventArgs e)
    {
        (DataContext as UcFlowCounterViewModel)?.BtnCrtTemplate();
    }

    private async void CmdNewCanTeilnehmer_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is UcFlowCounterViewModel vm)
        {
            // Awaiting lets the UI thread keep running while the view model's asynchronous work
            // completes.
            await vm.CmdNewCanTeilnehmerAsync();
        }
    }
}
