/*
 * Avalonia view whose constructor builds its layout from the associated XAML markup.
 */
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcAccountingPeriodsView : MaskeView
    {
        public UcAccountingPeriodsView()
        {
            // Populates this instance with the controls declared in its XAML.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
