/*
 * Avalonia user control whose constructor only loads its XAML layout.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Stammdaten.Tasten;

public partial class UcKeyFilterCanNodeView : UserControl
{
    public UcKeyFilterCanNodeView()
    {
        // Must run first so the named XAML controls exist before use.
        InitializeComponent();
    }
}
