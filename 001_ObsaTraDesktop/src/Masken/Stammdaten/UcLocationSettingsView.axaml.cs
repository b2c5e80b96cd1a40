/*
 * Avalonia view deriving from MaskeView whose constructor only loads its markup.
 */
using Avalonia.Controls;
using ObsaTra.Desktop.Masken;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcLocationSettingsView : MaskeView
{
  public UcLocationSettingsView()
  {
    // Controls declared in the markup are usable only after this call returns.
    this.InitializeComponent();
  }
}
