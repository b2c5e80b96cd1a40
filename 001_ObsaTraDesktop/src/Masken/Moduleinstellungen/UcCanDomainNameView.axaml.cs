/*
 * Code-behind for an Avalonia mask view that only loads its AXAML-defined layout.
 */
namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcCanDomainNameView : MaskeView
    {
        public UcCanDomainNameView()
        {
            // Builds the controls declared in the paired AXAML markup.
            InitializeComponent();
        }
    }
}
