/*
 * Avalonia user control whose constructor just loads the layout defined in its paired XAML file.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class UcProductKeyFallbackView : UserControl
{
    public UcProductKeyFallbackView()
    {
        InitializeComponent();
    }
}
