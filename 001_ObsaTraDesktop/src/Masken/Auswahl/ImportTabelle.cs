/*
 * Builds the Avalonia pieces for an import step: row objects holding cell texts with a parallel
 * list of error texts, a DataGrid whose template columns bind to those rows by index, image
 * buttons and dialog windows. Zeilen turns a DataTable into ImportZeile rows, and Spalten then
 * adds one column per name whose bindings read Werte[i] and Fehler[i] of each row, so every row
 * must have at least as many entries as there are names. ZeigenAsync shows a finished window and
 * returns only once it has closed.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Desktop.Menue;

namespace ObsaTra.Desktop.Masken.Auswahl;

/// <summary>
/// Bausteine für den Import-Schritt: die Werte-/Fehler-Tabelle,
/// Knöpfe und Fenster im taltanorKnopf-Stil.
/// </summary>
internal static class ImportTabelle
{
    /// <summary>Werte als Zeilen (Fehler werden beim Prüfen aufgehängt).</summary>
    internal static List<ImportZeile> Zeilen(DataTable? dt)
    {
        // A missing table gives an empty list, so the grid simply shows no rows.
        if (dt == null) return new List<ImportZeile>();
        return dt.Rows.Cast<DataRow>().Select(r =>
        {
            var zeile = new ImportZeile();
            foreach (var zelle in r.ItemArray)
            {
                // Null and DBNull both become null, which shows an empty cell; other values go
                // through ToString, so an int 42 becomes "42". A null error is added for each
                // cell, so Werte and Fehler stay the same length and index i means the same column
                // in both.
                zeile.Werte.Add(zelle == null || zelle is System.DBNull ? null : zelle.ToString());
                zeile.Fehler.Add(null);
            }
            return zeile;
        }).ToList();
    }

    /// <summary>DataGrid-Spalten je Name: fehlerhafte Zellen rot umrandet, Fehler im Tooltip;
    /// bearbeitbare Tabellen bekommen eine TextBox zum Editieren.</summary>
    internal static void Spalten(DataGrid grid, IList<string> namen, bool bearbeitbar,
                                 IDictionary<string, double>? breiten = null)
    {
        // Clearing first lets the grid be rebuilt for a new set of names without keeping old
        // columns.
        grid.Columns.Clear();
        for (int c = 0; c < namen.Count; c++)
        {
            // The for variable c is shared by all iterations, so each template copies it into idx;
            // otherwise every column would bind the index the loop ended with.
            int idx = c;
            // Spaltenbreite je Name (breiten) — sonst Auto.
            var spalte = new DataGridTemplateColumn
            {
                Header = namen[c],
                Width = breiten != null && breiten.TryGetValue(namen[c], out double breite)
                    ? new DataGridLength(breite) : DataGridLength.Auto,
                CellTemplate = new FuncDataTemplate<ImportZeile>((_, _) =>
                {
                    var rand = new Border { BorderThickness = new Thickness(1), Padding = new Thickness(3, 0) };
                    // The border turns red only when the cell's error text is non-empty, and the
                    // same text serves as its tooltip.
                    rand.Bind(Border.BorderBrushProperty, new Binding($"Fehler[{idx}]") { Converter = FehlerFarbe.Instanz });
                    rand.Bind(ToolTip.TipProperty, new Binding($"Fehler[{idx}]"));
                    var anzeige = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
                    anzeige.Bind(TextBlock.TextProperty, new Binding($"Werte[{idx}]"));
                    rand.Child = anzeige;
                    return rand;
                }),
            };
            if (bearbeitbar)
            {
                // The editor binds TwoWay, so typed text is written back into Werte[idx]; without
                // bearbeitbar the column has no editor.
                spalte.CellEditingTemplate = new FuncDataTemplate<ImportZeile>((_, _) =>
                {
                    var box = new TextBox { MinHeight = 0, Padding = new Thickness(2, 0) };
                    box.Bind(TextBox.TextProperty, new Binding($"Werte[{idx}]") { Mode = BindingMode.TwoWay });
                    return box;
                });
            }
            grid.Columns.Add(spalte);
        }
    }

    /// <summary>
    /// Read-only and sorting are set on the grid itself; whether columns have editors depends on
    /// the flag passed to Spalten.
    /// </summary>
    internal static DataGrid Neu(bool bearbeitbar) => new()
    {
        IsReadOnly = !bearbeitbar,
        CanUserSortColumns = false,
        HeadersVisibility = DataGridHeadersVisibility.All,
        GridLinesVisibility = DataGridGridLinesVisibility.All,
        Background = new SolidColorBrush(Color.FromRgb(171, 171, 171)),
        RowBackground = Brushes.White,
        FontSize = Farbschemata.HauptGroesse,
        RowHeight = 22,
        HorizontalGridLinesBrush = new SolidColorBrush(Color.FromRgb(160, 160, 160)),
        VerticalGridLinesBrush = new SolidColorBrush(Color.FromRgb(160, 160, 160)),
    };

    /// <summary>
    /// The image sits in the Auto column and the right-aligned text fills the rest; breite is only
    /// a minimum width, and the NaN default for hoehe leaves the height to layout.
    /// </summary>
    internal static Button Knopf(string text, string bild, double breite = 0, double hoehe = double.NaN, int bildGroesse = 32)
    {
        var inhalt = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        inhalt.Children.Add(new Avalonia.Controls.Image
        {
            Width = bildGroesse,
            Height = bildGroesse,
            Source = TaltanorBilder.Hole(bild),
        });
        var beschriftung = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        Grid.SetColumn(beschriftung, 1);
        inhalt.Children.Add(beschriftung);
        return new Button
        {
            MinWidth = breite,
            Height = hoehe,
            Padding = new Thickness(3, 0),
            Content = inhalt,
            Classes = { "taltanorKnopf" },
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
        };
    }

    internal static Window Fenster(string titel, double breite, double hoehe, bool groesseAenderbar = true) => new()
    {
        Title = titel,
        Width = breite,
        Height = hoehe,
        CanResize = groesseAenderbar,
        WindowStartupLocation = WindowStartupLocation.CenterOwner,
        FontSize = Farbschemata.HauptGroesse,
        ShowInTaskbar = false,
        Background = new SolidColorBrush(Color.FromRgb(240, 240, 240)),
    };

    /// <summary>Fehlerhafte Zellen rot, sonst durchsichtig.</summary>
    private sealed class FehlerFarbe : Avalonia.Data.Converters.IValueConverter
    {
        internal static readonly FehlerFarbe Instanz = new();

        public object Convert(object? value, System.Type targetType, object? parameter,
                              System.Globalization.CultureInfo culture)
            => value is string s && s.Length > 0 ? Brushes.Red : Brushes.Transparent;
        /// <summary>
        /// The error bindings only read Fehler, so conversion back is never supported.
        /// </summary>
        public object ConvertBack(object? value, System.Type targetType, object? parameter,
                                  System.Globalization.CultureInfo culture)
            => throw new System.NotSupportedException();
    }

    internal static async Task ZeigenAsync(Window fenster)
    {
        // A visible owner gets a modal dialog; with no owner or a hidden one, the window opens on
        // its own instead.
        var besitzer = DialogBesitzer.Fenster();
        if (besitzer != null && besitzer.IsVisible)
        {
            await fenster.ShowDialog(besitzer);
            return;
        }
        var tcs = new TaskCompletionSource();
        // The handler is attached before Show so a close is not missed, and TrySetResult tolerates
        // being called more than once.
        fenster.Closed += (_, _) => tcs.TrySetResult();
        fenster.Show();
        await tcs.Task;
    }
}
