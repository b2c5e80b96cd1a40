/*
 * Avalonia view deriving from MaskeView whose constructor only loads its markup-defined controls.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcMailAccountsView : MaskeView
{
    public UcMailAccountsView()
    {
        InitializeComponent();
    }
}
