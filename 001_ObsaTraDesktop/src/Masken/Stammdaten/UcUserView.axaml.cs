/*
 * Code-behind for a view whose DataGrid key handler turns Delete into removing the selected access
 * code through the view model.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcUserView : MaskeView
{
    public UcUserView()
    {
        InitializeComponent();
    }

    private void Codes_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.Delete)
            return;
        if (sender is not DataGrid dg)
            return;
        if (DataContext is not UcUserViewModel vm)
            return;
        if (dg.SelectedItem is not CodeEintrag ce)
            return;
        // Delete pressed inside a TextBox, such as while editing a cell, is left to the text box
        // so it doesn't remove the row.
        if (e.Source is TextBox)
            return;
        vm.CodeLoeschen(vm.AccessCodes.IndexOf(ce));
        e.Handled = true;
    }
}
