/*
 * A selectable key-type entry for binding that holds the type, its translated display text and a
 * width, with Gewaehlt as an observable selection flag.
 */
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Model;
#nullable disable
namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class TypWahl : ObservableObject
{
  [ObservableProperty]
  private bool _gewaehlt;

  public KeyTypeEnum Typ { get; }

  public string Text { get; }

  public double Breite { get; }

  public TypWahl(KeyTypeEnum typ, double breite)
  {
    this.Typ = typ;
    this.Text = Util.EnumTranslate(typ);
    this.Breite = breite;
  }
}
