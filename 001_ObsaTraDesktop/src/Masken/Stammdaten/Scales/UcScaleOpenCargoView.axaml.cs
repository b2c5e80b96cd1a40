/*
 * Forwards edit clicks for a scale row or a dedicated-article row to the view model, passing the
 * clicked control's data context as the item.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ObsaTra.Desktop.Masken.Stammdaten.Scales;
public partial class UcScaleOpenCargoView : MaskeView
{
    public UcScaleOpenCargoView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null when DataContext is another type, so both handlers then do nothing.
    /// </summary>
    private UcScaleOpenCargoViewModel Vm => DataContext as UcScaleOpenCargoViewModel;

    private async void WaageBearbeiten_Click(object sender, RoutedEventArgs e)
    {
        if (Vm != null)
        {
            // If the clicked control's data context is not a Scale, null is passed on.
            await Vm.WaageBearbeitenAsync((sender as Control)?.DataContext as Model.Data.Scale);
        }
    }

    private async void TasteBearbeiten_Click(object sender, RoutedEventArgs e)
    {
        if (Vm != null)
        {
            await Vm.TasteBearbeitenAsync((sender as Control)?.DataContext as Model.Data.GridDedicatedArticle);
        }
    }
}
