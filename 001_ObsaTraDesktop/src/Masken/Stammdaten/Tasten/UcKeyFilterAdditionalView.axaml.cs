/*
 * Avalonia user control with no logic beyond loading its XAML layout.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Stammdaten.Tasten;

public partial class UcKeyFilterAdditionalView : UserControl
{
    public UcKeyFilterAdditionalView()
    {
        // Without this call the control shows none of its XAML content.
        InitializeComponent();
    }
}
