using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcCompositeSettings : TchSttngUserControl
    {
        public UcCompositeSettings()
            : base()
        {
            // The XAML must be loaded before the base class or bindings use named controls.
            InitializeComponent();
        }
    }
}
