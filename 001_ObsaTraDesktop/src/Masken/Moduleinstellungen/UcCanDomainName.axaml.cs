/*
 * Code-behind for the CAN domain name control; constructing it runs the base constructor, then
 * loads its Avalonia markup.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcCanDomainName : TchSttngUserControl
    {
        public UcCanDomainName()
            : base()
        {
            InitializeComponent();
        }
    }
}
