/*
 * Code-behind for the scales view, a MaskeView; its constructor only loads the markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcScalesView : MaskeView
{
    public UcScalesView()
    {
        InitializeComponent();
    }

}
