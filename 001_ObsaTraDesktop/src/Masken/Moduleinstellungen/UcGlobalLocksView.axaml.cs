/*
 * Avalonia view built entirely from its XAML markup at construction.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

public partial class UcGlobalLocksView : MaskeView
{
    public UcGlobalLocksView()
    {
        // Populates this instance from the markup; without it the view shows nothing.
        AvaloniaXamlLoader.Load(this);
    }
}
