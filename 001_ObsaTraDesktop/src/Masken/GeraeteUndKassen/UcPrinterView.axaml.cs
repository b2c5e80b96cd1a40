/*
 * Avalonia code-behind for a MaskeView subclass whose constructor only loads its XAML layout.
 */
using Avalonia;
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

public partial class UcPrinterView : MaskeView
{
    public UcPrinterView()
    {
        // Named controls from the XAML exist only after this call.
        this.InitializeComponent();
    }
}
