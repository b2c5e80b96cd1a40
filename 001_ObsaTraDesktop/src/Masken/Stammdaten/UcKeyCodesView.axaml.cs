/*
 * Code-behind for an Avalonia view whose constructor only loads its AXAML-defined layout.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcKeyCodesView : MaskeView
{
    public UcKeyCodesView()
    {
        InitializeComponent();
    }
}
