using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.DataManager;
#nullable disable
namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class UcProductKeyTapView : UserControl
{
}
