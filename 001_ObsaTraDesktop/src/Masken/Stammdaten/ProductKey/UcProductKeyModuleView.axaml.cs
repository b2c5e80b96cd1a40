/*
 * Avalonia user control whose constructor just builds its XAML-defined layout.
 */
namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class UcProductKeyModuleView: Avalonia.Controls.UserControl
{
   public UcProductKeyModuleView()
   {
      // Must run first so controls declared in XAML exist.
      this.InitializeComponent();
   }
}
