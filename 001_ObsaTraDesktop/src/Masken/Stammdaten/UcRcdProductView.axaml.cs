/*
 * Code-behind for a product master-data view with two editable grids, keys and follow credits,
 * that passes button clicks and grid key presses to the view model taken from the DataContext. The
 * constructor loads the XAML and sets key grid columns by a data-loader major version. It also
 * hooks attach to and detach from the visual tree to restore and store the height of the second
 * row of a split grid under id 40. Click handlers take the row from the clicked control's
 * DataContext, while key handlers act on the view model's current row.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Tools;
using System;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcRcdProductView : MaskeView
    {
        /// <summary>
        /// Indices into the key grid's Columns collection; the drink assignment index is also
        /// compared with DisplayIndex in the F4 handler.
        /// </summary>
        private const int COLUMN_DRINK_KEY_ASSIGNMENT = 1;
        private const int COLUMN_FOLLOW_CREDIT = 2;
        private const int COLUMN_QUANTITY_FOLLOW_CREDIT = 3;

        public UcRcdProductView()
        {
            AvaloniaXamlLoader.Load(this);

            var tastenDataGrid = this.FindControl<DataGrid>("dtgrdKeys");

            if (tastenDataGrid != null)
            {
                // Whether the major version is 65 or higher sets both the follow-credit column's
                // visibility and the quantity column's read-only flag.
                bool folgekredit = DataLoaderFactory.Instance.GetMajorVersion() >= 65;
                tastenDataGrid.Columns[COLUMN_FOLLOW_CREDIT].IsVisible = folgekredit;
                tastenDataGrid.Columns[COLUMN_QUANTITY_FOLLOW_CREDIT].IsReadOnly = folgekredit;
            }

            AttachedToVisualTree += (_, _) =>
            {
                // The detach handler uses the same id, so the restored height is the one stored
                // there.
                int formOpenerId = 40;

                // The height is restored only when a saved position exists for this id; otherwise
                // the XAML height stays.
                if (this.FindControl<Grid>("splitContainer1") is Grid splitContainer1 &&
                    ObsaTraConfig.Instance.FormPossitions.Exists(x => x.Id == formOpenerId))
                {
                    FormPossition formPossition = FensterPosition.Holen(formOpenerId, 300, 300, 0, 0);

                    // Stored heights below 100 are raised to 100, so a saved 40 gives a 100-pixel
                    // row.
                    splitContainer1.RowDefinitions[1].Height = new GridLength(Math.Max(100, formPossition.Height));
                }
            };

            DetachedFromVisualTree += (_, _) =>
            {
                // A zero ActualHeight means the row was never laid out, and then nothing is
                // stored.
                if (this.FindControl<Grid>("splitContainer1") is Grid splitContainer1 &&
                    splitContainer1.RowDefinitions[1].ActualHeight > 0)
                {
                    int formOpenerId = 40;
                    // The fractional height is truncated and passed as both the width and height
                    // arguments.
                    int height = (int)splitContainer1.RowDefinitions[1].ActualHeight;

                    FensterPosition.Holen(formOpenerId, height, height, 0, 0);
                    FensterPosition.Speichern(formOpenerId, height, height, 0, 0);
                }
            };
        }

        /// <summary>
        /// Null when the DataContext is not this view model type, which is why every handler checks
        /// it before use.
        /// </summary>
        private UcRcdProductViewModel? Vm
        {
            get
            {
                return DataContext as UcRcdProductViewModel;
            }
        }

        private async void NeueTaste_Click(object? sender, RoutedEventArgs e)
        {
            if (this.Vm is not null)
            {
                // ConfigureAwait(true) resumes on the UI thread after the view model call.
                await this.Vm.AddNewRctProductKeyAsync().ConfigureAwait(true);
            }
        }

        private async void Artikel_Click(object? sender, RoutedEventArgs e)
        {
            if (this.Vm is not null)
            {
                // If the clicked control's DataContext is not an RcdZeile, null is passed on.
                await this.Vm.SetDrinkArticleAsync((sender as Control)?.DataContext as RcdZeile).ConfigureAwait(true);
            }
        }

        private async void TasteLoeschen_Click(object? sender, RoutedEventArgs e)
        {
            if (this.Vm is not null)
            {
                await this.Vm.DeleteRctProductAsync((sender as Control)?.DataContext as RcdZeile).ConfigureAwait(true);
            }
        }

        private async void NeuerFolgekredit_Click(object? sender, RoutedEventArgs e)
        {
            if (this.Vm is not null)
            {
                await this.Vm.BtnAddFollowCreditsAsync().ConfigureAwait(true);
            }
        }

        private void FolgekreditLoeschen_Click(object? sender, RoutedEventArgs e)
        {
            this.Vm?.DeleteFollowCredit((sender as Control)?.DataContext as FolgekreditZeile);
        }

        /// <summary>
        /// Keys not handled here are left unhandled, so the grid keeps its default behaviour.
        /// </summary>
        private async void Tasten_KeyDown(object? sender, KeyEventArgs e)
        {
            if (this.Vm is null || sender is not DataGrid tastenDataGrid)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Insert:
                    e.Handled = true;
                    await this.Vm.AddNewRctProductKeyAsync().ConfigureAwait(true);
                    break;

                case Key.Down:
                    // Down on the last row adds a new key instead of moving; with three rows this
                    // fires at index 2. An empty list with nothing selected also matches, since -1
                    // equals 0 - 1.
                    if (tastenDataGrid.SelectedIndex == this.Vm.Tasten.Count - 1)
                    {
                        e.Handled = true;
                        await this.Vm.AddNewRctProductKeyAsync().ConfigureAwait(true);
                    }
                    break;

                case Key.Delete:
                    if (this.Vm.AktuelleTaste is not null)
                    {
                        e.Handled = true;
                        await this.Vm.DeleteRctProductAsync(this.Vm.AktuelleTaste).ConfigureAwait(true);
                    }
                    break;

                case Key.F4:
                    // DisplayIndex is the on-screen position, so this matches the drink assignment
                    // column only while the columns keep their order.
                    if (tastenDataGrid.CurrentColumn?.DisplayIndex == COLUMN_DRINK_KEY_ASSIGNMENT)
                    {
                        e.Handled = true;
                        await this.Vm.SetDrinkArticleAsync(this.Vm.AktuelleTaste).ConfigureAwait(true);
                    }
                    break;
                default:
                    break;
            }
        }

        private async void Folgekredite_KeyDown(object? sender, KeyEventArgs e)
        {
            // The variable is named tastenDataGrid, but it holds the follow-credit grid that
            // raised the event.
            if (this.Vm is null || sender is not DataGrid tastenDataGrid)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Insert:
                    e.Handled = true;
                    // Adding and deleting follow credits are synchronous, unlike the key grid's
                    // calls.
                    this.Vm.AddNewFollowCredit();
                    break;

                case Key.Down:
                    if (tastenDataGrid.SelectedIndex == this.Vm.Folgekredite.Count - 1)
                    {
                        e.Handled = true;
                        this.Vm.AddNewFollowCredit();
                    }
                    break;

                case Key.Delete:
                    if (this.Vm.AktuellerFolgekredit is not null)
                    {
                        e.Handled = true;
                        this.Vm.DeleteFollowCredit(this.Vm.AktuellerFolgekredit);
                    }
                    break;

                case Key.F4:
                    // F4 opens the follow-credit selection only from the first displayed column.
                    if (tastenDataGrid.CurrentColumn?.DisplayIndex == 0)
                    {
                        e.Handled = true;
                        await this.Vm.SetFollowCreditAsync(this.Vm.AktuellerFolgekredit);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
