/*
 * Avalonia code-behind that passes the data grid's sort requests and committed cell edits to the
 * view model held in DataContext.
 */
using Avalonia.Controls;
using Avalonia;
using Avalonia.Markup.Xaml;
using ObsaTra.Desktop.Masken;
using System;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcArticleTableView : MaskeView
    {
        /// <summary>
        /// Null when DataContext is another type, so both handlers then do nothing.
        /// </summary>
        UcArticleTableViewModel Vm => DataContext as UcArticleTableViewModel;
        public UcArticleTableView()
        {
            InitializeComponent();
        }
        private void Sortieren(object sender, DataGridColumnEventArgs e)
        {
            // Marks the event handled so the grid does not sort on its own and sorting stays with
            // the view model.
            e.Handled = true;
            if (sender is DataGrid datagrid)
            {
                Vm?.Sortieren(datagrid.Columns.IndexOf(e.Column));
            }
        }

        private void Zelle_EditEnded(object sender, DataGridCellEditEndedEventArgs e)
        {
            // Cancelled edits are ignored.
            if (e.EditAction == DataGridEditAction.Commit)
            {
                Vm?.ZelleGeaendert();
            }
        }
    }
}
