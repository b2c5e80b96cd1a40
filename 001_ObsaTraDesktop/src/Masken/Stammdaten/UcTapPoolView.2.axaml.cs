using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcTapPoolView : MaskeView
{
}
