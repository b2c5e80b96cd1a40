using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using ObsaTra.Desktop.Menue;

namespace ObsaTra.Desktop.Masken.SystemComponents;

/// <summary>
/// View für die Konfiguration  des ACCC.
/// </summary>
public partial class UcAutoCleanerConfigView : MaskeView
{
    /// <summary>
    /// Standardkonstruktor mit Aufruf von InitializeComponents.
    /// </summary>
    public UcAutoCleanerConfigView() => InitializeComponent();

    #region ########  Events  ########
    /// <summary>
    /// Button zum hinzufügen eines Durchflusszählers wurde geklickt. 
    /// </summary>
    /// <param name="sender">Button.</param>
    /// <param name="e">Klickevent-Parameter.</param>
    private async void BtnAddFlowCounter_Click(
        object? sender, 
        RoutedEventArgs e)
    {
        // If DataContext is still null or holds another type, the click is ignored and nothing is
        // added.
        if (DataContext is not UcAutoCleanerConfigViewModel vm) return;
        // Because the handler is async void, an exception from this call reaches the UI
        // synchronization context rather than any caller.
        await vm.BtnAddFlowCounterAsync();
    }
    #endregion Events
}
