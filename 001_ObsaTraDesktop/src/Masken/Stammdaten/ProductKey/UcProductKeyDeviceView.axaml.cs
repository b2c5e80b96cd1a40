/*
 * Avalonia user control code-behind; the constructor only loads the layout defined in XAML.
 */
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public partial class UcProductKeyDeviceView : UserControl
    {
        public UcProductKeyDeviceView()
        {
            InitializeComponent();
        }
    }
}
