/*
 * UcScannerView, a MaskeView, gets its content from its paired XAML.
 */
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

public partial class UcScannerView : MaskeView
{
    public UcScannerView()
    {
        // Populates this instance from the markup when it is constructed.
        AvaloniaXamlLoader.Load(this);
    }
}
