/*
 * Code-behind for an Avalonia user control whose layout comes from its .axaml markup.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class UcProductKeyContainerView : UserControl
{
    /// <summary>
    /// InitializeComponent builds the controls declared in the markup; without it the view stays
    /// empty.
    /// </summary>
    public UcProductKeyContainerView() { InitializeComponent(); }
}
