/*
 * Avalonia user control with no logic of its own; its constructor builds the layout from its
 * markup file.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class UcProductKeyVncCashView : UserControl
{
    /// <summary>
    /// Without InitializeComponent, the control would render with no content.
    /// </summary>
    public UcProductKeyVncCashView() => InitializeComponent();
}
