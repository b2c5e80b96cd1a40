/*
 * Code-behind for a module-settings control; constructing it runs the base constructor, then loads
 * its Avalonia markup.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcBasicSettings : TchSttngUserControl
    {
        public UcBasicSettings()
            : base()
        {
            InitializeComponent();
        }
    }
}
