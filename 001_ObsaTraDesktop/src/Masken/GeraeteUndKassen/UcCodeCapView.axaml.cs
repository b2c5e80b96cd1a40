/*
 * Avalonia view whose controls are defined in its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

public partial class UcCodeCapView : MaskeView
{
    public UcCodeCapView()
    {
        // Builds the markup-declared controls into this instance; without it the view stays empty.
        AvaloniaXamlLoader.Load(this);
    }
}
