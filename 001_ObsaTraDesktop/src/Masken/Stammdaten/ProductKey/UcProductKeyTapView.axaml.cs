/*
 * Avalonia user control whose constructor loads its layout from the paired XAML markup.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class UcProductKeyTapView : UserControl
{
    public UcProductKeyTapView()
    {
        InitializeComponent();
    }
}
