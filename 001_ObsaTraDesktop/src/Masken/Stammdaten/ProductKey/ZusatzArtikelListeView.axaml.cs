/*
 * Avalonia user control code-behind with no behaviour beyond loading its markup.
 */
using Avalonia.Interactivity;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public partial class ZusatzArtikelListeView : UserControl
    {
        public ZusatzArtikelListeView()
        {
            // Loads the AXAML-declared controls; run this before touching any of them.
            InitializeComponent();
        }
    }
} // namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
