/*
 * Avalonia user control whose constructor loads its layout from XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class UcProductKeyTapPoolView : UserControl
{
    public UcProductKeyTapPoolView()
    {
        // Must run before any named child controls are used.
        InitializeComponent();
    }
}
