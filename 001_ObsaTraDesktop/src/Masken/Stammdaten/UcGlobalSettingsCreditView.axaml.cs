/*
 * Avalonia view deriving from MaskeView; its constructor only loads the matching XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ObsaTra.Desktop.Masken.Stammdaten;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcGlobalSettingsCreditView: MaskeView
{
    public UcGlobalSettingsCreditView()
    {
        // Builds the XAML-defined controls; without this call the view stays empty.
        AvaloniaXamlLoader.Load(this);
    }
}
