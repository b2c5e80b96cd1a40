/*
 * Avalonia user control whose only code builds its markup-defined view.
 */
using Avalonia.Controls;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;

namespace ObsaTra.Desktop.Views;

public partial class Begruessung : UserControl
{
    public Begruessung()
    {
        // Loads the layout from the paired XAML file.
        InitializeComponent();
    }
}
