/*
 * Avalonia user control whose constructor only loads its layout from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class UcListFollowView : UserControl
{
    public UcListFollowView()
    {
        this.InitializeComponent();
    }
}
