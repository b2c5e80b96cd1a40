/*
 * Avalonia user control whose constructor only loads its XAML-defined layout, with no further
 * logic.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop;
using ObsaTra.Desktop.ViewModels;

namespace ObsaTra.Desktop.Masken.Stammdaten.Tasten;

public partial class UcKeyFilterTypeView : UserControl
{
    public UcKeyFilterTypeView()
    {
        // Loads the XAML layout; named child controls exist only after this call.
        InitializeComponent();
    }
}
