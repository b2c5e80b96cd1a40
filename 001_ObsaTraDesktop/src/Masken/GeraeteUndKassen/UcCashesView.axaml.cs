/*
 * Avalonia code-behind whose constructor builds the view from its paired XAML markup.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

public partial class UcCashesView : MaskeView
{
    public UcCashesView()
    {
        InitializeComponent();
    }
}
