/*
 * Code-behind for an Avalonia user control; its constructor only loads the markup-defined layout.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public partial class UcProductKeyNavigationView : UserControl
    {
        public UcProductKeyNavigationView()
        {
            InitializeComponent();
        }
    }
}
