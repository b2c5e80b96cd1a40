using Avalonia.Controls;
using ObsaTra.Desktop.ViewModel.Stammdaten;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcKeyCodesView : MaskeView
{
    public UcKeyCodesView()
    {
        InitializeComponent();
    }
}
