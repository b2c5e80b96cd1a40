/*
 * Avalonia view class derived from MaskeView whose constructor only loads its XAML-declared
 * controls.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

public partial class UcLockGroupView : MaskeView
{
    public UcLockGroupView()
    {
        // Must run first, so the markup's controls exist before any other code uses them.
        InitializeComponent();
    }
}
