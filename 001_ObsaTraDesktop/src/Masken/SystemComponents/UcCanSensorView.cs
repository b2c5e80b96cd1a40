/*
 * Code-behind for an Avalonia view that forwards button and popup clicks to its view model, doing
 * nothing when the DataContext is not a UcCanSensorViewModel.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcCanSensorView : MaskeView
{
    public UcCanSensorView()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Yields null if the DataContext is unset or of another type, so every handler checks it
    /// first.
    /// </summary>
    private UcCanSensorViewModel Vm => this.DataContext as UcCanSensorViewModel;


    private void BtnCalcHysteresis_Click(object sender, RoutedEventArgs e)
    {
        this.Vm?.BtnCalcHysteresis();
    }

    /// <summary>
    /// The async void signature fits the click-event delegate, so the await runs without blocking
    /// the UI thread.
    /// </summary>
    private async void CmdAddValveWarn_Click(object sender, RoutedEventArgs e)
    {
        if (this.Vm != null) await this.Vm.CmdAddValveWarnAsync();
    }

    private async void CmdAddValveError_Click(object sender, RoutedEventArgs e)
    {
        if (this.Vm != null) await this.Vm.CmdAddValveErrorAsync();
    }

    private async void Popup_Click(object sender, RoutedEventArgs e)
    {
        if (this.Vm != null) await this.Vm.BtnAddCircuitBoardAsync();
    }
}
