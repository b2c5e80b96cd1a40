/*
 * Loads the view's XAML markup and passes three button clicks to async methods on its view model.
 * Each handler acts only when DataContext is a UcTapStartVentingViewModel; otherwise the click
 * does nothing.
 */
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcTapStartVentingView : MaskeView
{
    #region UcTapStartVentingView

    public UcTapStartVentingView()
    {
        // Builds this control's content from its XAML markup.
        AvaloniaXamlLoader.Load(this);
    }
    #endregion UcTapStartVentingView

    #region Button_Handling

    /// <summary>
    /// The handler is async void to fit the event signature, so the caller cannot await the view
    /// model call.
    /// </summary>
    private async void BtnAddEmptyIndicator_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is UcTapStartVentingViewModel vm)
        {
            await vm.BtnAddEmptyIndicatorAsync();
        }
    }

    private async void BtnAddVentingValve_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is UcTapStartVentingViewModel vm)
        {
            await vm.BtnAddVentingValveAsync();
        }
    }

    private async void BtnAddWaterFlushingValve_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is UcTapStartVentingViewModel vm)
        {
            await vm.BtnAddWaterFlushingValveAsync();
        }
    }
    #endregion

}
