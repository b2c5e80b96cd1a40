/*
 * Code-behind for an Avalonia user control: the constructor only calls InitializeComponent, which
 * loads the control's XAML markup through AvaloniaXamlLoader.
 */
using Avalonia;
using Avalonia.Controls;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using Avalonia.Markup.Xaml;
using ObsaTra.Desktop.Masken.SystemComponents;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ObsaTra.Desktop.Masken;

namespace ObsaTra.Desktop.xaml.Components;

public partial class UcCanNodeTempSensor : UserControl
{
    public UcCanNodeTempSensor()
    {
        InitializeComponent();
    }
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
