/*
 * Code-behind that builds this MaskeView-derived view by loading its XAML markup when constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

public partial class UcPouringDeviceView : MaskeView {
  #region Konstruktoren

  public UcPouringDeviceView() {
    AvaloniaXamlLoader.Load(this);
  }

  #endregion

}
