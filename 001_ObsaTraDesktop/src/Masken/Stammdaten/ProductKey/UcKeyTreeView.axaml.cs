/*
 * Code-behind for a user control whose key handler empties the view model's TbFilterKeys when the
 * pressed key matches TastenAktion.Abbrechen.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class UcKeyTreeView : UserControl
{
    public UcKeyTreeView()
    {
        InitializeComponent();
    }

    private void Suche_KeyDown(object? sender, KeyEventArgs e)
    {
        if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen))
        {
            // If the DataContext is not a UcKeyTreeViewModel, the key press does nothing.
            if (DataContext is UcKeyTreeViewModel model)
            {
                model.TbFilterKeys = string.Empty;
            }
        }
    }
}
