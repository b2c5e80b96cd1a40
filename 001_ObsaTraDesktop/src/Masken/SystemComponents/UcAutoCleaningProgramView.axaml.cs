/*
 * Loads the view's XAML and passes user gestures to the view model found in its DataContext. Row
 * actions first find the tapped row's position in the view model's Taplines list.
 */
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using Avalonia.Controls;
using System;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcAutoCleaningProgramView : MaskeView
{
    public UcAutoCleaningProgramView()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Read again from DataContext on each access, so every handler does nothing while no matching
    /// view model is set.
    /// </summary>
    private UcAutoCleaningProgramViewModel? Vm => DataContext as UcAutoCleaningProgramViewModel;

    /// <summary>
    /// ID per Doppelklick freigeben.
    /// </summary>
    private void EdtId_DoubleTapped(object sender, Avalonia.Input.TappedEventArgs e) => Vm?.EdtIdFreigeben();

    /// <summary>
    /// Leitung hinzufügen.
    /// </summary>
    private async void BtnNewBeverageLine_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (Vm != null)
            await Vm.BtnNewBeverageLineAsync();
    }

    /// <summary>Zeilenindex ermitteln für Bearbeiten/Löschen Buttons</summary>
    private int ZeileVon(object? sender)
    {
        var zeile = (sender as Avalonia.Controls.Control)?.DataContext as TaplineZeile;
        // -1 when the sender has no TaplineZeile context or no view model; IndexOf also yields -1
        // for a row missing from Taplines.
        if (zeile == null || Vm == null) return -1;
        return Vm.Taplines.IndexOf(zeile);
    }

    private async void Leitung_DoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        var i = ZeileVon(sender);
        // Vm! is only reached when i >= 0, which ZeileVon gives only with a view model present.
        if (i >= 0) await Vm!.TaplineBearbeitenAsync(i);
    }

    private async void Loeschen_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var i = ZeileVon(sender);
        if (i >= 0) await Vm!.TaplineLoeschenAsync(i);
    }
}
