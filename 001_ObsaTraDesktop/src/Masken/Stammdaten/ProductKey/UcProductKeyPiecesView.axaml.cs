/*
 * Avalonia user control whose constructor builds its layout from the paired AXAML markup.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
   public partial class UcProductKeyPiecesView : UserControl
   {
      public UcProductKeyPiecesView()
      {
         // Must run first; named child controls exist only after this.
         InitializeComponent();
      }
   }
}
