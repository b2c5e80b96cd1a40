/*
 * Mask view whose controls are built from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

public partial class UcSelfserviceRemotePointView : MaskeView
{
    public UcSelfserviceRemotePointView()
    {
        // Controls defined in the markup exist only after this load.
        AvaloniaXamlLoader.Load(this);
    }
}
