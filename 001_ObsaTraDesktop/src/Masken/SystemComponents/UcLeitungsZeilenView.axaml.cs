/*
 * Turns pointer and keyboard input on the line grid into view-model calls that carry the affected
 * row object and a column index. Treffer resolves that pair from the clicked visual and is shared
 * by the double-tap and right-click handlers. A right click stores the row in Vm.AktuelleZeile and
 * sets the grid's current column, which Enter and Space later read back. The context menu is
 * rebuilt on every opening from the view model's texts and enable flags. Each time the DataContext
 * changes, the view hands the view model a save-file picker; every handler does nothing while no
 * matching view model is set.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    /// <summary>
    /// Avalonia-Maske "Getränkeleitungen".
    /// Der Code-behind enthält nur Fenstermechanik: Treffererkennung im Raster,
    /// Kontextmenü, die Tastenkürzel, die Suche per anklickbarem Lupenbild und
    /// die Dateiauswahl für den Export. Die Geschäftslogik liegt im ViewModel.
    /// </summary>
    public partial class UcBeverageLinesView : MaskeView
    {
        // ReSharper disable InconsistentNaming
        private readonly DataGrid _grid;
        /// <summary>
        /// Holds the most recently built context menu; each qualifying right click replaces it.
        /// </summary>
        private ContextMenu? _menue;
        // ReSharper restore InconsistentNaming

        public UcBeverageLinesView()
        {
            InitializeComponent();
            // The null-forgiving lookup relies on the XAML name matching; a mismatch makes the
            // AddHandler calls below throw.
            _grid = this.FindControl<DataGrid>("dtgrdBeveragesLines")!;

            // Passing true for handledEventsToo lets these handlers run even after the grid's own
            // cell handling has marked the event handled.
            _grid.AddHandler(InputElement.DoubleTappedEvent, Grid_DoubleTapped,
                RoutingStrategies.Bubble, true);
            _grid.AddHandler(InputElement.PointerPressedEvent, Grid_PointerPressed,
                RoutingStrategies.Tunnel, true);
            // Registered without handledEventsToo, so Enter or Space that a child already handled
            // never reaches Grid_KeyDown.
            _grid.AddHandler(KeyDownEvent, Grid_KeyDown, RoutingStrategies.Tunnel);

            // Sortierung übernimmt das ViewModel
            _grid.Sorting += Grid_Sorting;

            // Direkteingabetasten
            AddHandler(KeyDownEvent, Maske_KeyDown, RoutingStrategies.Tunnel);

            // Dateiauswahl für den Export an das ViewModel weitergeben
            DataContextChanged += (_, _) =>
            {
                // The delegate is set only when the new DataContext is the expected view-model
                // type.
                if (Vm != null)
                    Vm.ExportDateiWaehlen = ExportDateiWaehlenAsync;
            };
        }

        /// <summary>
        /// Any other DataContext type yields null, which every handler checks before doing
        /// anything.
        /// </summary>
        private UcBeverageLinesViewModel? Vm => DataContext as UcBeverageLinesViewModel;

        // ------------------------------------------------------------------
        // Treffererkennung im Raster
        // ------------------------------------------------------------------

        /// <summary>Zeile und Spalte unter einer Mauserkennung.</summary>
        private (LeitungsZeile? Zeile, int Spalte) Treffer(object? source)
        {
            // Only visuals can be walked upward; other sources count as no hit.
            if (source is not Visual gefunden)
                return (null, -1);

            // Passing includeSelf as true lets a hit directly on the row element count as well.
            var zeile = gefunden.FindAncestorOfType<DataGridRow>(true);
            if (zeile?.DataContext is not LeitungsZeile datensatz)
                return (null, -1);

            for (var index = 0; index < _grid.Columns.Count; index++)
            {
                var inhalt = _grid.Columns[index].GetCellContent(zeile);
                // Columns that produce no content element for this row are skipped.
                if (inhalt == null) continue;

                // Die Klickstelle liegt in dieser Zelle, eventuell durch
                // Editorbilder oder Textblöcke verdeckt
                var liegt_in_zelle = gefunden == inhalt || inhalt.IsVisualAncestorOf(gefunden);
                if (!liegt_in_zelle)
                {
                    // Fallback for clicks on cell padding or borders outside the content element:
                    // the enclosing DataGridCell is tested instead.
                    var zelle = inhalt.FindAncestorOfType<DataGridCell>();
                    liegt_in_zelle = zelle != null && (zelle == gefunden || zelle.IsVisualAncestorOf(gefunden));
                }

                // The first matching column wins, e.g. a click on the text of the third column
                // returns index 2.
                if (liegt_in_zelle)
                    return (datensatz, index);
            }

            // Inside a row but in no cell, for example on the row header; callers treat -1 as no
            // usable hit.
            return (datensatz, -1);
        }

        private async void Grid_DoubleTapped(object? sender, TappedEventArgs e)
        {
            var (zeile, spalte) = Treffer(e.Source);
            // Only acts when both a data row and a real column were hit.
            if (Vm is { } vm && zeile != null && spalte >= 0)
            {
                await vm.DoppelklickAsync(zeile, spalte);
            }
        }

        private void Grid_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Only the right button is handled; left presses pass to the grid untouched.
            if (Vm == null || e.GetCurrentPoint(_grid).Properties.IsRightButtonPressed == false)
                return;

            var (zeile, spalte) = Treffer(e.Source);
            if (zeile == null || spalte < 0) return;

            // Row and column are set before the menu so that Enter or Space afterwards act on the
            // right-clicked cell.
            Vm.AktuelleZeile = zeile;
            _grid.CurrentColumn = _grid.Columns[spalte];

            // The view model decides whether a menu applies here; only then is the press marked
            // handled, otherwise the grid processes it normally.
            if (Vm.KontextmenueVorbereiten(zeile, spalte))
            {
                e.Handled = true;
                ZeigeMenue(zeile, spalte);
            }
        }

        /// <summary>
        /// Texts and enable flags are read once at build time, so changes after the menu opens are
        /// not reflected in it.
        /// </summary>
        private void ZeigeMenue(LeitungsZeile zeile, int spalte)
        {
            // Zeile und Spalte sind zu diesem Zeitpunkt bekannt -- daher stehen
            // die Texte und die Freigabe direkt im Menü

            var vm = Vm!;

            // The ziel string is the action key passed to MenuAsync.
            MenuItem Eintrag(string text, string bild, bool freigabe, string ziel)
            {
                var menuepunkt = new MenuItem { IsEnabled = freigabe };

                // The icon comes from the image name; without one, the header falls back to plain
                // text.
                var quelle = Menue.TaltanorBilder.Hole(bild);
                if (quelle != null)
                {
                    menuepunkt.Header = new StackPanel
                    {
                        Orientation = Avalonia.Layout.Orientation.Horizontal,
                        Spacing = 6,
                        Children =
                        {
                            new Image { Source = quelle, Width = 16, Height = 16 },
                            new TextBlock { Text = text, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center },
                        },
                    };
                }
                else
                {
                    menuepunkt.Header = text;
                }

                // The closure captures the right-clicked row and column, so the command targets
                // that cell even if the selection moves before the click.
                menuepunkt.Click += async (_, _) =>
                {
                    await vm.MenuAsync(ziel, zeile, spalte);
                };
                return menuepunkt;
            }

            // The entries use fixed icon names, except the last one, whose image name comes from
            // the view model.
            _menue = new ContextMenu
            {
                Items =
                {
                    Eintrag(vm.MenuNew, "Add_On_16px", vm.MenuNewEnabled, "Neu"),
                    Eintrag(vm.MenuSelect, "Search_16px", vm.MenuSelectEnabled, "Auswaehlen"),
                    Eintrag(vm.MenuEdit, "Edit_On_16px", vm.MenuEditEnabled, "Bearbeiten"),
                    Eintrag(vm.MenuRemove, "Remove_16px", vm.MenuRemoveEnabled, "Entfernen"),
                    new Separator(),
                    Eintrag(vm.MenuDelete, "Delete_On_16px", vm.MenuDeleteEnabled, "Loeschen"),
                    new Separator(),
                    Eintrag(vm.MenuConvert, vm.MenuConvertBild, vm.MenuConvertEnabled, "Umwandeln"),
                },
            };

            // The grid serves as the placement target.
            _menue.Open(_grid);
        }

        // ------------------------------------------------------------------
        // Tasten
        // ------------------------------------------------------------------

        private async void Grid_KeyDown(object? sender, KeyEventArgs e)
        {
            // Any modifier, such as Shift+Space or Ctrl+Enter, is ignored and left to the grid.
            if (Vm == null || e.KeyModifiers != KeyModifiers.None) return;

            var nur_enter = e.Key == Key.Enter || e.Key == Key.Return;
            var nur_leer = e.Key == Key.Space;
            if (!nur_enter && !nur_leer) return;

            // The column comes from the grid, but the row comes from Vm.AktuelleZeile, not from
            // the grid's selection.
            var spalte = _grid.CurrentColumn != null ? _grid.Columns.IndexOf(_grid.CurrentColumn) : -1;

            if (Vm.AktuelleZeile == null || spalte < 0) return;

            // Marked handled only when row and column are known; otherwise the grid keeps its
            // default Enter/Space behaviour.
            e.Handled = true;

            if (nur_enter)
            {
                await Vm.TasteEnterAsync(Vm.AktuelleZeile, spalte);
            }
            else
            {
                await Vm.TasteLeerAsync(Vm.AktuelleZeile, spalte);
            }
        }

        private void Grid_Sorting(object? sender, DataGridColumnEventArgs e)
        {
            // Das Raster sortiert nicht selbst, das ViewModel übernimmt es
            e.Handled = true;
            // IndexOf gives -1 for a column not in Columns; the index is passed on unchanged.
            Vm?.SpaltenkopfGeklickt(_grid.Columns.IndexOf(e.Column));
        }

        private async void Maske_KeyDown(object? sender, KeyEventArgs e)
        {
            // Keys typed into a TextBox are never treated as shortcuts.
            if (Vm == null || e.Source is TextBox) return;

            // Only the four listed actions are looked up; no match maps to null and leaves the
            // event unhandled.
            Func<Task>? aktion = Tastenkuerzel.Finde(e,
                TastenAktion.LeitungVentil, TastenAktion.LeitungDurchflusszaehler,
                TastenAktion.LeitungZapfpool, TastenAktion.LeitungLeermelder) switch
            {
                TastenAktion.LeitungVentil => Vm.BtnAddValveAsync,
                TastenAktion.LeitungDurchflusszaehler => Vm.BtnAddFlowCounterAsync,
                TastenAktion.LeitungZapfpool => Vm.BtnAddTapPoolAsync,
                TastenAktion.LeitungLeermelder => Vm.BtnAddEmptyIndicatorAsync,
                _ => null,
            };

            if (aktion != null)
            {
                // Marked handled before the await, so the key stops routing at once while the
                // action runs.
                e.Handled = true;
                await aktion();
            }
        }

        // ------------------------------------------------------------------
        // Suche per Lupenbild
        // ------------------------------------------------------------------

        private void SearchPictureBox_Click(object? sender, PointerPressedEventArgs e)
        {
            if (Vm == null) return;
            // The magnifier works as a toggle: with an empty search it focuses the box, otherwise
            // it clears the text.
            if (string.IsNullOrEmpty(Vm.SearchTextBox))
            {
                this.FindControl<TextBox>("searchTextBox")?.Focus();
            }
            else
            {
                Vm.SearchTextBox = "";
            }
        }

        // ------------------------------------------------------------------
        // Export
        // ------------------------------------------------------------------

        private async void BtnExport_Click(object? sender, RoutedEventArgs e)
        {
            if (Vm != null) await Vm.BtnExportAsync();
        }

        // ------------------------------------------------------------------
        // Schaltflächen-Handler leiten nur an das ViewModel weiter
        // ------------------------------------------------------------------

        private async void BtnAddValve_Click(object? sender, RoutedEventArgs e)
        {
            if (Vm != null) await Vm.BtnAddValveAsync();
        }

        private async void BtnAddTapPool_Click(object? sender, RoutedEventArgs e)
        {
            if (Vm != null) await Vm.BtnAddTapPoolAsync();
        }

        private async void BtnAddFlowCounter_Click(object? sender, RoutedEventArgs e)
        {
            if (Vm != null) await Vm.BtnAddFlowCounterAsync();
        }

        private async void BtnAddEmptyIndicator_Click(object? sender, RoutedEventArgs e)
        {
            if (Vm != null) await Vm.BtnAddEmptyIndicatorAsync();
        }

        /// <summary>Dateiauswahl für den Export; liefert den lokalen Pfad oder null.</summary>
        private async Task<string?> ExportDateiWaehlenAsync()
        {
            // With no TopLevel, for example when the view is not attached to a window, the result
            // is null, just as for a cancelled dialog.
            var top = TopLevel.GetTopLevel(this);
            if (top == null) return null;

            // Offers PDF, CSV and XLSX choices, with pdf as the default extension.
            var datei = await top.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Ausgabetexte.Save,
                DefaultExtension = "pdf",
                FileTypeChoices = new[]
                {
                    new FilePickerFileType("PDF") { Patterns = new[] { "*.pdf" } },
                    new FilePickerFileType(V2Texte.MK_Textdatei) { Patterns = new[] { "*.csv" } },
                    new FilePickerFileType("Excel") { Patterns = new[] { "*.xlsx" } },
                },
            });

            // Null when the dialog is cancelled or the chosen item has no local file-system path.
            return datei?.TryGetLocalPath();
        }
    }
}
