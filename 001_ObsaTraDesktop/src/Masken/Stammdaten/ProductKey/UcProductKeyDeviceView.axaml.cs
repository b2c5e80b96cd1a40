using Avalonia.Controls;
using Avalonia.Data.Converters;
using static ObsaTra.Desktop.Ausgabeform;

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
