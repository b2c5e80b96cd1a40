/*
 * Adjusts the column widths and row heights of DataGrids with the class "taltanor" to font size
 * and content. Registrieren hooks the Loaded event of all DataGrids once. Each load and each
 * loaded row calls Planen, which keeps at most one posted Anpassen pending per grid. Anpassen
 * scales heights by font size over 11 while Schema.Aufweiten is active, then widens visible
 * absolute-width columns to fit their header words and realized cell texts. Designer values are
 * kept in weak tables on first sight, so each run starts from them again.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Passt Spaltenbreiten und Zeilenhöhen von DataGrids mit der Klasse "taltanor" an Schriftgröße
/// und Inhalt an. Die im Designer vergebene Breite bleibt dabei die Untergrenze.
/// </summary>
public static class SpaltenBreite
{
    /// <summary>Bis zu dieser Designer-Breite wächst eine Spalte mit ihrem Inhalt.</summary>
    public const double MaxDesignerBreite = 160.0;

    /// <summary>Der rechte Rand einer Spalte.</summary>
    private const double Rand = 9.0;

    /// <summary>
    /// Designer width per column, stored the first time Anpassen sees the column, so repeated runs
    /// don't grow from their own widened value; an entry goes away with its column.
    /// </summary>
    private static readonly ConditionalWeakTable<DataGridColumn, StrongBox<double>> Designer = new ConditionalWeakTable<DataGridColumn, StrongBox<double>>();

    /// <summary>
    /// Per-grid flag marking that an adjustment is already posted; Planen sets it, and the posted
    /// callback clears it.
    /// </summary>
    private static readonly ConditionalWeakTable<DataGrid, StrongBox<bool>> Geplant = new ConditionalWeakTable<DataGrid, StrongBox<bool>>();

    /// <summary>Die Kopf- und Zeilenhöhe, wie der Designer sie verlangt hat.</summary>
    private static readonly ConditionalWeakTable<DataGrid, Tuple<double, double>> DesignerHoehen = new ConditionalWeakTable<DataGrid, Tuple<double, double>>();

    /// <summary>
    /// Guards Registrieren so the class handler is attached only once.
    /// </summary>
    private static bool _registriert;

    /// <summary>
    /// Hängt einmalig an das Geladen-Ereignis aller DataGrids an: Jedes geladene DataGrid
    /// meldet danach auch seine geladenen Zeilen und wird zur Anpassung eingeplant.
    /// </summary>
    public static void Registrieren()
    {
        if (_registriert)
        {
            return;
        }

        _registriert = true;
        Control.LoadedEvent.AddClassHandler<DataGrid>(delegate (DataGrid g, RoutedEventArgs _)
        {
            // Removing first keeps the handler attached only once when the same grid raises Loaded
            // again.
            g.LoadingRow -= ZeileGeladen;
            g.LoadingRow += ZeileGeladen;
            Planen(g);
        });
    }

    private static void ZeileGeladen(object sender, DataGridRowEventArgs e)
    {
        if (sender is DataGrid g)
        {
            Planen(g);
        }
    }

    /// <summary>
    /// Fasst viele Ereignisse zu einer Anpassung je DataGrid zusammen, die nach dem Laden
    /// auf dem UI-Thread ausgeführt wird.
    /// </summary>
    private static void Planen(DataGrid g)
    {
        // Only grids with the class "taltanor" are adjusted; all others are left as they are.
        if (!g.Classes.Contains("taltanor"))
        {
            return;
        }

        // Many row loads collapse into one adjustment: only the call that finds the flag false
        // posts a callback.
        StrongBox<bool> strongBox = Geplant.GetValue(g, (DataGrid _) => new StrongBox<bool>());
        if (!strongBox.Value)
        {
            strongBox.Value = true;
            Dispatcher.UIThread.Post(delegate
            {
                // The flag is cleared before Anpassen, so rows loaded during the adjustment
                // schedule a fresh run.
                strongBox.Value = false;
                Anpassen(g);
            }, DispatcherPriority.Loaded);
        }
    }

    /// <summary>
    /// Plant die Anpassung für alle DataGrids der aktuell geöffneten Fenster ein.
    /// </summary>
    public static void AlleAnpassen()
    {
        // Without a classic desktop lifetime there are no windows to walk, so nothing is
        // scheduled.
        if (!(Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop))
        {
            return;
        }

        foreach (DataGrid g in desktop.Windows.SelectMany((Window w) => w.GetVisualDescendants().OfType<DataGrid>()))
        {
            Planen(g);
        }
    }

    /// <summary>Breiten der sichtbaren Spalten an Köpfe, Inhalte und Schriftgröße anpassen.</summary>
    public static void Anpassen(DataGrid g)
    {
        // Stored only on the first call per grid. NaN in either value leaves that height
        // untouched.
        Tuple<double, double> orig = DesignerHoehen.GetValue(g, (DataGrid x) => new Tuple<double, double>(x.ColumnHeaderHeight, x.RowHeight));
        // Example: font size 14.3 gives factor 1.3. Below 11 the factor stays 1, so sizes never
        // shrink under the designer values.
        double faktor = (Schema.Aufweiten.Aktiv ? Math.Max(1.0, g.FontSize / 11.0) : 1.0);
        // A header height of 24 with factor 1.3 targets ceil(31.2) = 32. The 0.5 tolerance skips
        // reassigning a value that already matches.
        if (!double.IsNaN(orig.Item1) && Math.Abs(g.ColumnHeaderHeight - Math.Ceiling(orig.Item1 * faktor)) > 0.5)
        {
            g.ColumnHeaderHeight = Math.Ceiling(orig.Item1 * faktor);
        }

        if (!double.IsNaN(orig.Item2) && Math.Abs(g.RowHeight - Math.Ceiling(orig.Item2 * faktor)) > 0.5)
        {
            g.RowHeight = Math.Ceiling(orig.Item2 * faktor);
        }

        // Sichtbare Zeilen einsammeln.
        System.Collections.Generic.List<DataGridRow> zeilen = g.GetVisualDescendants().OfType<DataGridRow>().ToList();

        foreach (DataGridColumn spalte in g.Columns)
        {
            if (!spalte.IsVisible)
            {
                continue;
            }

            if (spalte.Width.IsAbsolute)
            {
                // soll stays the original designer width, even after earlier runs have widened the
                // column.
                double soll = Designer.GetValue(spalte, (DataGridColumn s) => new StrongBox<double>(s.Width.Value)).Value;
                double designerFaktor = (Schema.Aufweiten.Aktiv ? Math.Max(1.0, g.FontSize / 11.0) : 1.0);
                // Columns up to 160 wide grow with their content; wider ones are only scaled by
                // the font factor.
                if (soll <= MaxDesignerBreite)
                {
                    double nochSoll = 0.0;
                    string kopf = spalte.Header switch
                    {
                        string header => header,
                        TextBlock textBlock => textBlock.Text,
                        _ => null
                    };
                    if (kopf != null)
                    {
                        // Header words are measured one by one, so the column needs room only for
                        // the widest single word.
                        foreach (string wort in kopf.Split(new char[2] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            nochSoll = Math.Max(nochSoll, Breite(wort, g.FontFamily, g.FontSize));
                        }
                    }

                    foreach (DataGridRow zeile in zeilen)
                    {
                        if (!(spalte.GetCellContent(zeile) is Control control))
                        {
                            continue;
                        }

                        TextBlock[] textBloecke;
                        TextBlock textZelle = control as TextBlock;
                        // A cell that is itself a TextBlock counts alone. Otherwise its descendant
                        // TextBlocks are used, skipping those whose TemplatedParent is set.
                        textBloecke = ((textZelle != null) ? new TextBlock[1] { textZelle } : (from x in control.GetVisualDescendants().OfType<TextBlock>() where x.TemplatedParent == null select x).ToArray());
                        ComboBox kombiZelle = control as ComboBox;
                        ComboBox[] kombis = ((kombiZelle != null) ? new ComboBox[1] { kombiZelle } : control.GetVisualDescendants().OfType<ComboBox>().ToArray());
                        foreach (ComboBox kombi in kombis)
                        {
                            string text = (kombi.SelectionBoxItem ?? kombi.SelectedItem)?.ToString();
                            if (kombi.IsVisible && !string.IsNullOrEmpty(text))
                            {
                                // The constant 36 is added to text, padding and margin; e.g. text
                                // 80 wide with padding 4+4 and no margin needs 124.
                                nochSoll = Math.Max(nochSoll, Breite(text, kombi.FontFamily, kombi.FontSize) + kombi.Padding.Left + kombi.Padding.Right + 36.0 + kombi.Margin.Left + kombi.Margin.Right);
                            }
                        }

                        foreach (TextBlock block in textBloecke)
                        {
                            // Only non-wrapping text sets a minimum width; wrapping blocks are
                            // skipped.
                            if (block.IsVisible && !string.IsNullOrEmpty(block.Text) && block.TextWrapping == TextWrapping.NoWrap)
                            {
                                nochSoll = Math.Max(nochSoll, Breite(block.Text, block.FontFamily, block.FontSize) + block.Margin.Left + block.Margin.Right);
                            }
                        }
                    }

                    // The result never falls below the scaled designer width; e.g. soll 100,
                    // factor 1.2 and content 130.4 give max(120, ceil(139.4)) = 140.
                    double breite = Math.Max(Math.Ceiling(soll * designerFaktor), Math.Ceiling(nochSoll + 9.0));
                    if (StartArgumente.TestLauf && Environment.GetEnvironmentVariable("SPALTEN_DEBUG") == "1")
                    {
                        Console.WriteLine($"SpaltenBreite {g.Name}: '{spalte.Header}' ({spalte.Header?.GetType().Name}) soll {soll} nötig {nochSoll:0.0} → {breite}, Zeilen {zeilen.Count}");
                    }

                    if (Math.Abs(breite - spalte.Width.Value) > 0.5)
                    {
                        spalte.Width = new DataGridLength(breite);
                    }
                }
                else if (designerFaktor > 1.0 && Math.Abs(Math.Ceiling(soll * designerFaktor) - spalte.Width.Value) > 0.5)
                {
                    // Wide columns keep their designer width scaled by the factor, e.g. 200 at
                    // factor 1.2 becomes 240.
                    spalte.Width = new DataGridLength(Math.Ceiling(soll * designerFaktor));
                }
            }
        }
    }

    /// <summary>
    /// Width of a single unwrapped line in the given font, trailing spaces included; the layout is
    /// disposed after reading it.
    /// </summary>
    private static double Breite(string text, FontFamily schrift, double groesse)
    {
        using TextLayout textLayout = new TextLayout(text, new Typeface(schrift), groesse, null, TextAlignment.Left, TextWrapping.NoWrap, null, null, FlowDirection.LeftToRight, double.PositiveInfinity, double.PositiveInfinity);
        return textLayout.WidthIncludingTrailingWhitespace;
    }
}
