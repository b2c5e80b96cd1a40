/*
 * Shows a modal Avalonia dialog for picking one or several SmartProduct entries from a filterable
 * grid with up to three text columns. When the static fixed selections are set, it skips the
 * dialog and answers at once. Every dialog path runs through ZeigeAsync, which builds the filter
 * box, grid and buttons in code. It then waits for the window to close and returns the result
 * kind, the highlighted product and, in multi-select mode, the checked products. Rows are Zeile
 * presenters built by ZeileFuer, either from caller-supplied column selectors or from text chosen
 * by the product's runtime type. FesteAuswahl and FesteAuswahlListe are static, so they affect
 * every later call until they are reset.
 */
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Masken.Schema;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    /// <summary>
    /// Auswahl eines SmartProducts; eigene Presenter-Liste,
    /// keine Display-Member-Bindung. Liefert das gewaehlte Produkt oder null.
    /// </summary>
    public static class FrmSelectSmartProduct
    {
        /// <summary>
        /// Fuer Robotertrainings: ist FesteAuswahl gesetzt, wird kein Dialog gezeigt;
        /// gueltiger Index = dieses Produkt, -2 = Neu, sonst Abbrechen. Batch-Modus.
        /// </summary>
        public static int? FesteAuswahl { get; set; }

        /// <summary>
        /// Mehrfachauswahl fuer Robotertrainings, Batch-Modus: Indizes, die ohne
        /// Dialog geliefert werden (in Reihenfolge). Null = Dialog (Checkboxen).
        /// </summary>
        public static int[] FesteAuswahlListe { get; set; }

        /// <summary>
        /// Anzeigezeile (Presenter); Menge (optional) traegt die Checkbox-Auswahl
        /// geteilt ueber alle sichtbaren Zeilen.
        /// </summary>
        private sealed class Zeile
        {
            public SmartProduct Produkt { get; init; }
            public string S0 { get; init; }
            public string S1 { get; init; }
            public string S2 { get; init; }
            /// <summary>
            /// One set instance is shared by all rows of a dialog, so a checked product stays
            /// checked when filtering rebuilds the rows. It is null in single-select mode.
            /// </summary>
            public HashSet<SmartProduct> Menge { get; init; }
            /// <summary>
            /// Stores no flag of its own and reads and writes membership in the shared set instead.
            /// With a null Menge it always reads false, and setting it has no effect.
            /// </summary>
            public bool Gewaehlt
            {
                get => Menge != null && Menge.Contains(Produkt);
                set
                {
                    if (value)
                    {
                        Menge?.Add(Produkt);
                    }
                    else
                    {
                        Menge?.Remove(Produkt);
                    }
                }
            }
        }

        /// <summary>
        /// Frei konfigurierbare Grid-Spalte (Zellwert ueber das Produkt).
        /// </summary>
        public sealed record GridColumn(string Header, int Width,
            Func<SmartProduct, object> ValueSelector);

        private static Zeile ZeileFuer(SmartProduct item, List<GridColumn> columns,
            HashSet<SmartProduct> menge)
        {
            // Returns null for an index past the supplied columns, so with two columns S2 stays
            // null. It is called only on the path where columns is non-null.
            string W(int i) => i >= columns.Count
                ? null
                : columns[i].ValueSelector(item)?.ToString();

            // Caller-supplied columns take precedence over the type-specific texts below.
            if (columns != null)
            {
                return new Zeile { Produkt = item, S0 = W(0), S1 = W(1), S2 = W(2), Menge = menge };
            }
            // Picks the texts by runtime type. Because the first matching pattern wins, a type
            // that derives from one of these gets that case's layout.
            return item switch
            {
                EmptyIndicator z => new Zeile
                {
                    Produkt = item,
                    Menge = menge,
                    S0 = z.GetTopInfo(),
                    S1 = z.GetMiddleInfo() + " Module: " + item.ModuleNr,
                    S2 = z.GetButtonInfo()
                },
                Valve v => new Zeile
                {
                    Produkt = item,
                    Menge = menge,
                    S0 = v.ModuleNr.ToString(),
                    S1 = v.GetTopInfo(),
                    S2 = v.GetButtonInfo()
                },
                TapLayout tl => new Zeile
                {
                    Produkt = item,
                    Menge = menge,
                    S0 = Util.EnumTranslate(tl.Type),
                    S1 = tl.DisplayMemberValve,
                    S2 = tl.DisplayMixValveGroupId
                },
                _ => new Zeile
                {
                    Produkt = item,
                    Menge = menge,
                    S0 = item.GetTopInfo(),
                    S1 = item.GetMiddleInfo(),
                    S2 = item.GetButtonInfo()
                },
            };
        }

        /// <summary>
        /// Single selection without a New button. Cancelling, closing the window, or confirming
        /// with no row selected all yield null.
        /// </summary>
        public static async Task<SmartProduct> AuswaehlenAsync(List<SmartProduct> smartProducts,
            string text, List<GridColumn> columns = null)
        {
            return (await AuswaehlenMitNeuAsync(smartProducts, text, false, columns)).Item2;
        }

        /// <summary>
        /// Mehrfachauswahl fuer Robotertrainings: Checkboxen je Zeile, liefert
        /// Ok + die angehakten Produkte (Reihenfolge = Listenreihenfolge);
        /// Batch-Modus (FesteAuswahlListe) ueberspringt den Dialog.
        /// </summary>
        public static async Task<List<SmartProduct>> AuswaehlenMehrereAsync(List<SmartProduct> smartProducts,
            string text, List<GridColumn> columns = null)
        {
            // In batch mode, indices out of range are dropped silently and duplicates are kept.
            // For example, {1, 5, 1} with three products yields the product at index 1 twice.
            if (FesteAuswahlListe != null)
            {
                return FesteAuswahlListe
                    .Where(i => i >= 0 && i < smartProducts.Count)
                    .Select(i => smartProducts[i])
                    .ToList();
            }
            // Checked products are returned only for Ok. Any other outcome gives an empty list,
            // not null.
            var (ergebnis, _, menge) = await ZeigeAsync(smartProducts, text, false, columns, null,
                mehrfach: true);
            return ergebnis == AuswahlErgebnis.Ok
                ? menge
                : new List<SmartProduct>();
        }

        /// <summary>
        /// Auswahl mit optionalem Neu-Knopf; spaltenSichtbar blendet einzelne
        /// Grid-Spalten aus.
        /// </summary>
        public static async Task<(AuswahlErgebnis, SmartProduct)> AuswaehlenMitNeuAsync(List<SmartProduct> smartProducts,
            string text, bool neuKnopf, List<GridColumn> columns = null, bool[] spaltenSichtbar = null)
        {
            // Runs with mehrfach false, so the third tuple element is null and is discarded here.
            var (ergebnis, produkt, _) = await ZeigeAsync(smartProducts, text, neuKnopf,
                columns, spaltenSichtbar, false);
            return (ergebnis, produkt);
        }

        private static async Task<(AuswahlErgebnis, SmartProduct, List<SmartProduct> Menge)> ZeigeAsync(
            List<SmartProduct> smartProducts, string text, bool neuKnopf, List<GridColumn> columns,
            bool[] spaltenSichtbar, bool mehrfach)
        {
            // When FesteAuswahl is set, no window is created at all. -2 gives Neu, an index inside
            // the list gives that product, and anything else, such as -1 or Count, gives
            // Abbrechen.
            if (FesteAuswahl is int fest)
            {
                if (fest == -2)
                {
                    return (AuswahlErgebnis.Neu, null, null);
                }
                return fest >= 0 && fest < smartProducts.Count
                    ? (AuswahlErgebnis.Ok, smartProducts[fest], null)
                    : (AuswahlErgebnis.Abbrechen, null, null);
            }
            // Starts as Abbrechen, so closing the window through the Cancel button, Escape or the
            // title bar reports Abbrechen.
            var ergebnisArt = AuswahlErgebnis.Abbrechen;
            var owner = DialogBesitzer.Fenster();
            SmartProduct ergebnis = null;
            var zeilen = new ObservableCollection<Zeile>();
            // Created once per dialog, so it outlives the row rebuilds done by Filtere.
            var menge = mehrfach ? new HashSet<SmartProduct>() : null;
            var filter = new TextBox { MinWidth = 200 };
            // The grid is editable only in multi-select mode so the checkbox column can be
            // toggled. The text columns stay read-only each on their own.
            var grid = new DataGrid
            {
                ItemsSource = zeilen,
                IsReadOnly = !mehrfach,
                SelectionMode = DataGridSelectionMode.Single,
                AutoGenerateColumns = false,
                Height = 360,
                GridLinesVisibility = DataGridGridLinesVisibility.All,
                HeadersVisibility = columns != null
                    ? DataGridHeadersVisibility.Column
                    : DataGridHeadersVisibility.None
            };
            // Without columns, three auto-width columns bound to S0 to S2 are added. With columns,
            // at most three are added, and fewer if fewer are supplied.
            for (var i = 0; i < 3; i++)
            {
                if (columns != null && i >= columns.Count)
                {
                    break;
                }
                // A spaltenSichtbar array shorter than the column count leaves the remaining
                // columns visible.
                grid.Columns.Add(new DataGridTextColumn
                {
                    Header = columns?[i].Header,
                    Binding = new Binding("S" + i),
                    Width = columns != null ? new DataGridLength(columns[i].Width) : DataGridLength.Auto,
                    IsVisible = spaltenSichtbar == null || i >= spaltenSichtbar.Length || spaltenSichtbar[i],
                    IsReadOnly = true
                });
            }
            if (mehrfach)
            {
                // Inserted at index 0 after the text columns are added, so the checkbox column
                // appears first.
                grid.Columns.Insert(0, new DataGridCheckBoxColumn
                {
                    Binding = new Binding(nameof(Zeile.Gewaehlt)),
                    Width = new DataGridLength(24),
                    CanUserResize = false
                });
            }
            // Rebuilds the visible rows. Matching ignores case and tests the product's three info
            // texts joined together, not the custom column values. An empty filter keeps every
            // product, and the first row is preselected if there is one.
            void Filtere()
            {
                zeilen.Clear();
                var such = (filter.Text ?? "").ToLower();
                foreach (var p in smartProducts.Where(p => (p.GetTopInfo() + p.GetMiddleInfo()
                    + p.GetButtonInfo()).ToLower().Contains(such)))
                {
                    zeilen.Add(ZeileFuer(p, columns, menge));
                }
                grid.SelectedIndex = zeilen.Count > 0 ? 0 : -1;
            }
            // The initial call fills the grid before the window is shown. Later edits to the
            // filter refilter on each text change.
            filter.TextChanged += (a, b) => Filtere();
            Filtere();
            var fenster = new Window
            {
                Title = text,
                Width = 520,
                SizeToContent = SizeToContent.Height,
                CanResize = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                FontSize = Farbschemata.HauptGroesse
            };
            // IsDefault and IsCancel let Enter trigger selection and Escape trigger cancellation.
            var btnSel = new Button { Content = Ausgabetexte.Select, MinWidth = 90, IsDefault = true };
            var btnAb = new Button { Content = Ausgabetexte.Cancel, MinWidth = 90, IsCancel = true };
            var btnNeu = new Button { Content = Ausgabetexte.New, MinWidth = 90, IsVisible = neuKnopf };
            void Ok()
            {
                // With no row selected, the result is still Ok, but the product is null.
                ergebnis = (grid.SelectedItem as Zeile)?.Produkt;
                ergebnisArt = AuswahlErgebnis.Ok;
                fenster.Close();
            }
            btnSel.Click += (a, b) => { Ok(); };
            btnAb.Click += (a, b) => fenster.Close();
            btnNeu.Click += (a, b) =>
            {
                ergebnisArt = AuswahlErgebnis.Neu;
                fenster.Close();
            };
            // Double-tap confirms only in single-select mode, because in multi-select mode clicks
            // are meant to toggle checkboxes.
            grid.DoubleTapped += (a, b) =>
            {
                if (!mehrfach)
                {
                    Ok();
                }
            };
            fenster.Content = new DockPanel
            {
                Margin = new Thickness(8),
                Children =
                {
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 6,
                        [DockPanel.DockProperty] = Dock.Top,
                        Margin = new Thickness(0, 0, 0, 6),
                        Children =
                        {
                            new Avalonia.Controls.Image
                            {
                                Width = 16,
                                Height = 16,
                                Source = TaltanorBilder.Hole("Search_16px")
                            },
                            filter
                        }
                    },
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        [DockPanel.DockProperty] = Dock.Bottom,
                        Margin = new Thickness(0, 8, 0, 0),
                        Children = { btnNeu, btnSel, btnAb }
                    },
                    grid
                }
            };
            // Without an owner window the dialog is never shown. The method then returns Abbrechen
            // with a null product, plus an empty list in multi-select mode.
            if (owner != null)
            {
                await fenster.ShowDialog(owner);
            }
            // The checked products come back in the order of the input list, not the order they
            // were checked, and only products from smartProducts are included.
            return (ergebnisArt, ergebnis, mehrfach
                ? smartProducts.Where(menge.Contains).ToList()
                : null);
        }
    }

    /// <summary>
    /// Zeile der Import-Vorschau.
    /// </summary>
    public class ImportZeile : ObservableObject
    {
        /// <summary>
        /// Both collections are get-only and created with the row, so bindings see changes through
        /// collection notifications rather than through property replacement.
        /// </summary>
        public ObservableCollection<string> Werte { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> Fehler { get; } = new ObservableCollection<string>();
    }
}
