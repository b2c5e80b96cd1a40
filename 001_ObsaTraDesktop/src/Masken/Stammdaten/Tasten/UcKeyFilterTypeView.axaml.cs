using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.Model;
using ObsaTra.Desktop.ViewModels.KeyModel;
using ObsaTra.Desktop;
using ObsaTra.Model.KeyStuff;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.IO;

namespace ObsaTra.Desktop.Masken.Stammdaten.Tasten;

public partial class UcKeyFilterTypeView : UserControl
{
    public UcKeyFilterTypeView()
    {
        InitializeComponent();
    }
}
