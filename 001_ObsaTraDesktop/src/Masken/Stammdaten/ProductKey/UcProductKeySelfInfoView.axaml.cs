/*
 * Avalonia user control whose content is defined by its XAML markup.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class UcProductKeySelfInfoView : UserControl {
    public UcProductKeySelfInfoView() {
        // Builds the XAML-defined content.
        InitializeComponent();
    }
}
