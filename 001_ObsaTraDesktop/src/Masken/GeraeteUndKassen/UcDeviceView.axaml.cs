/*
 * Code-behind for an Avalonia view that loads its XAML layout on construction.
 */
using Avalonia.Controls;
using Avalonia.Input;
using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

public partial class UcDeviceView : MaskeView
{
    public UcDeviceView()
    {
        InitializeComponent();
    }
}
