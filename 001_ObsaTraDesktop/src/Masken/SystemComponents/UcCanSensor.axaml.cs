/*
 * Code-behind for the CAN sensor user control; constructing it only loads the view from its
 * markup, with no further setup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using ObsaTra.Desktop.Verwaltungen;
using System.Data.Common;
using ObsaTra.Desktop.Views;
using ObsaTra.MeasurementEqu;
using static ObsaTra.Desktop.Views.Main;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcCanSensor : UserControl
{
    public UcCanSensor()
    {
        InitializeComponent();
    }
}
