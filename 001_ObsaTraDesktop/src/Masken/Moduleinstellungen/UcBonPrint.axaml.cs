/*
 * Code-behind for the bon-print settings control; constructing it runs the base constructor, then
 * loads its Avalonia markup.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcBonPrint : TchSttngUserControl
    {
        public UcBonPrint()
            : base()
        {
            InitializeComponent();
        }
    }
}
