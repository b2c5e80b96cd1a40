/*
 * Grows fixed-size containers so that the text in their TextBlocks fits. Registrieren hooks the
 * Loaded event of every TextBlock and finds its root: a "maske" UserControl, a "fussleiste" Border
 * or a qualifying window. Planen defers one Anpassen run per root until that root has been laid
 * out. Anpassen measures each TextBlock and enlarges the nearest ancestor with an explicit Width
 * or Height, or an absolute grid column. The first change to any control or column stores its
 * original size in weak tables, and NachSchemawechsel uses them to restore those sizes and
 * schedule new runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using Avalonia.VisualTree;
using Avalonia.Threading;

namespace ObsaTra.Desktop.Masken.Schema;

public static class Aufweiten
{
    /// <summary>
    /// Per-root flag that is true while a run is pending, so that many TextBlocks loading in the
    /// same root queue only one run.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Control, System.Runtime.CompilerServices.StrongBox<bool>> Geplant = new();
    /// <summary>
    /// Weak references so that closed masks can still be collected; NachSchemawechsel walks this
    /// list together with UrMass.
    /// </summary>
    private static readonly List<WeakReference<Control>> Geändert = new();
    /// <summary>
    /// Width and Height of a control before its first enlargement; Merken stores them once.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Control, Tuple<double, double>> UrMass = new();
    /// <summary>
    /// Original width of each grid column before its first widening; Breiter fills this table and
    /// GeändertSpalten together.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ColumnDefinition, System.Runtime.CompilerServices.StrongBox<GridLength>> UrSpalte = new();
    private static readonly List<WeakReference<ColumnDefinition>> GeändertSpalten = new();

    private static bool _registriert;

    /// <summary>Laeuft die Aufweitung beim Oeffnen einer Maske oder eines Bereichs?</summary>
    public static bool Aktiv => AktivFuer(SchemaBereich.Haupt);

    /// <summary>Laeuft die Aufweitung fuer diesen Bereich?</summary>
    public static bool AktivFuer(SchemaBereich b) => true;
    public static event Action<Control>? Angepasst;

    /// <summary>
    /// Meldet die Aufweitung an: jeder geladene Textblock plant die Anpassung
    /// seiner Maske, seiner Fussleiste oder seines Fensters ein.
    /// </summary>
    public static void Registrieren()
    {
        // Ensures the class handler is attached only once.
        if (_registriert) return;
        _registriert = true;
        TextBlock.LoadedEvent.AddClassHandler<TextBlock>((tb, _) =>
        {
            var w = WurzelVon(tb);
            if (w is { } x && AktivFuer(x.bereich))
            {
                Planen(x.wurzel, x.bereich);
            }
        }, Avalonia.Interactivity.RoutingStrategies.Direct | Avalonia.Interactivity.RoutingStrategies.Bubble, handledEventsToo: false);
    }

    /// <summary>
    /// Order of precedence: enclosing mask, then footer border, then any window except the main
    /// window, the popup window and the window with the excluded title. Returns null otherwise, and
    /// that text block is not adjusted.
    /// </summary>
    private static (Control wurzel, SchemaBereich bereich)? WurzelVon(Control c)
    {
        var uc = c.FindAncestorOfType<UserControl>(includeSelf: true);
        if (uc is not null && uc.Classes.Contains("maske")) return (uc, SchemaBereich.Haupt);
        var b = c.GetVisualAncestors().OfType<Border>().FirstOrDefault(b => b.Classes.Contains("fussleiste"));
        if (b is not null) return (b, SchemaBereich.Fuss);
        if (TopLevel.GetTopLevel(c) is Window w && w is not Views.Hauptfenster && w is not TaltanorPopupFenster
            && w.Title != Ausgabetexte.MN_mniOptionenKeyLayout)
            return (w, SchemaBereich.Haupt);
        return null;
    }

    private static void Planen(Control wurzel, SchemaBereich bereich)
    {
        // GetValue creates the flag on first use, with the value false.
        var flag = Geplant.GetValue(wurzel, _ => new());
        if (flag.Value) return;
        flag.Value = true;
        var versuche = 0;
        void Lauf()
        {
            // The root is not laid out yet, so retry every 100 ms. After 20 retries (versuche
            // reaches 20), the run goes ahead anyway.
            if (wurzel.Bounds.Width <= 0 || !wurzel.IsEffectivelyVisible)
            {
                if (versuche++ < 20)
                {
                    DispatcherTimer.RunOnce(Lauf, TimeSpan.FromMilliseconds(100));
                    return;
                }
            }
            // Cleared before Anpassen so that later loads can schedule a new run.
            flag.Value = false;
            Anpassen(wurzel, bereich);
        }
        // Loaded priority lets the first attempt run after pending layout work.
        Dispatcher.UIThread.Post(Lauf, DispatcherPriority.Loaded);
    }

    /// <summary>Nach einem Schemawechsel die urspruenglichen Masse zurueck und neu anpassen.</summary>
    public static void NachSchemawechsel()
    {
        // ToList copies the list before it is iterated. Entries whose control has been collected
        // are skipped.
        foreach (var wr in Geändert.ToList())
        {
            if (wr.TryGetTarget(out var c) && UrMass.TryGetValue(c, out var ur))
            {
                c.Width = ur.Item1;
                c.Height = ur.Item2;
                // Removing the entry lets Merken record the restored size again on the next
                // enlargement.
                UrMass.Remove(c);
            }
        }
        foreach (var wr in GeändertSpalten.ToList())
        {
            if (wr.TryGetTarget(out var c) && UrSpalte.TryGetValue(c, out var ur))
            {
                c.Width = ur.Value;
                UrSpalte.Remove(c);
            }
        }
        Geändert.Clear();
        GeändertSpalten.Clear();
        // Sizes are already restored at this point; without a desktop lifetime there are just no
        // windows to rescan.
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lt) return;
        foreach (var w in lt.Windows)
        {
            if (Aktiv)
            {
                foreach (var v in w.GetVisualDescendants().OfType<UserControl>()
                         .Where(u => u.Classes.Contains("maske")))
                {
                    Planen(v, SchemaBereich.Haupt);
                }
            }
            if (AktivFuer(SchemaBereich.Fuss))
            {
                foreach (var n in w.GetVisualDescendants().OfType<Border>()
                         .Where(b => b.Classes.Contains("fussleiste")))
                {
                    Planen(n, SchemaBereich.Fuss);
                }
            }
        }
    }

    /// <summary>
    /// Weitet Behaelter auf, deren Text nicht hineinpasst. Beliebig oft aufrufbar.
    /// </summary>
    public static int Anpassen(Control wurzel, SchemaBereich bereich = SchemaBereich.Haupt)
    {
        if (!AktivFuer(bereich))
        {
            return 0;
        }
        var gesamt = 0;
        // Enlarging one container can shift others, so passes repeat after UpdateLayout until one
        // changes nothing, with at most three passes.
        for (int lauf = 0; lauf < 3; lauf++)
        {
            var geändert = 0;
            foreach (var tb in wurzel.GetVisualDescendants().OfType<TextBlock>().ToList())
            {
                // Hidden, empty or unmeasured blocks, trimmed text and blocks inside a DataGrid
                // are left alone.
                if (!tb.IsEffectivelyVisible || string.IsNullOrWhiteSpace(tb.Text)) continue;
                if (tb.Bounds.Width <= 0 || tb.TextTrimming != TextTrimming.None) continue;
                if (tb.FindAncestorOfType<Avalonia.Controls.DataGrid>() is not null) continue;
                using var layout = new TextLayout(tb.Text!, new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight), tb.FontSize, null);
                var breite = tb.Bounds.Width - tb.Padding.Left - tb.Padding.Right;
                var höhe = tb.Bounds.Height - tb.Padding.Top - tb.Padding.Bottom;
                // Overflow must exceed 0.6 px. The delta is the overflow rounded up plus 1: a text
                // width of 120.3 in 100 px gives ceil(21.3) = 22.
                if (tb.TextWrapping == TextWrapping.NoWrap && layout.Width > breite + 0.6 && Breiter(tb, wurzel, Math.Ceiling(layout.Width - breite + 1)))
                {
                    geändert++;
                }
                else if (RagtHeraus(tb, wurzel, out var bh) is { } rag && rag > 0.6)
                {
                    Merken(bh!);
                    bh!.Width += Math.Ceiling(rag + 1);
                    geändert++;
                }
                // The height check runs independently of the width branches, so one block can
                // count up to two changes per pass.
                var nötig = Math.Ceiling(layout.Height);
                if (Hoeher(tb, wurzel, nötig, höhe)) geändert++;
            }
            gesamt += geändert;
            if (geändert == 0) break;
            wurzel.UpdateLayout();
        }
        if (gesamt > 0 && StartArgumente.TestLauf)
        {
            Console.WriteLine($"Aufweiten {wurzel.GetType().Name}: {gesamt} Anpassungen");
        }
        // Subscribers are only notified when something changed.
        if (gesamt > 0) Angepasst?.Invoke(wurzel);
        return gesamt;
    }

    /// <summary>
    /// Wie weit der Text ueber seinen naechsten Behaelter mit fester Breite
    /// hinausragt (Ausrichtung und Rand eingerechnet); dabei der begrenzende Behaelter.
    /// </summary>
    public static double? RagtHeraus(TextBlock tb, Control wurzel, out Control? behaelter)
    {
        behaelter = null;
        if (string.IsNullOrEmpty(tb.Text)) return null;
        using var layout = new TextLayout(tb.Text, new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight), tb.FontSize, null);
        var breite = tb.Bounds.Width - tb.Padding.Left - tb.Padding.Right;
        // Text width is capped at the width the block offers.
        var text = Math.Min(layout.Width, breite);
        // X of the text's end inside the block. Left alignment gives the text width. Centre
        // alignment with breite 100 and text 60 gives (100 + 60) / 2 = 80. Right alignment gives
        // 100. Left padding is added in each case.
        var links = tb.Padding.Left + (tb.TextAlignment switch
        {
            TextAlignment.Center => (breite + text) / 2,
            TextAlignment.Right or TextAlignment.End => breite,
            _ => text
        });
        for (var eltern = tb.GetVisualParent() as Control; eltern is not null && eltern != wurzel;
             eltern = eltern.GetVisualParent() as Control)
        {
            // Scrolling and grid containers end the search with no result.
            if (eltern is ScrollViewer or Avalonia.Controls.DataGrid or DataGridCell) return null;
            if (!double.IsNaN(eltern.Width))
            {
                var ende = tb.TranslatePoint(new Point(links, 0), eltern);
                if (ende is null) return null;
                var bb = eltern.Bounds.Width;
                // Compares against the inner edge, inside the right padding and border.
                if (eltern is TemplatedControl tc) bb -= tc.Padding.Right + tc.BorderThickness.Right;
                behaelter = eltern;
                // A positive value is the overflow in pixels; a negative value means there is room
                // to spare.
                return ende.Value.X - bb;
            }
        }
        return null;
    }

    private static bool Breiter(Control tb, Control wurzel, double delta)
    {
        // Walks from the block itself upward. The root takes part only when it is a Window, and
        // the walk stops after it.
        for (Control? e = tb; e is not null && (e != wurzel || wurzel is Window);
             e = e == wurzel ? null : e.GetVisualParent() as Control)
        {
            if (!double.IsNaN(e.Width))
            {
                Merken(e);
                e.Width += delta;
                return true;
            }
            // Index of the last column the element spans.
            var spalte = Grid.GetColumn(e) + Grid.GetColumnSpan(e) - 1;
            // Widened only when every spanned column is absolute; the extra width goes to the last
            // spanned column.
            if (e.GetVisualParent() is Grid g && spalte < g.ColumnDefinitions.Count && Enumerable.Range(Grid.GetColumn(e), Grid.GetColumnSpan(e)).All(i => g.ColumnDefinitions[i].Width.IsAbsolute))
            {
                var cd = g.ColumnDefinitions[spalte];
                if (cd.Width.IsAbsolute)
                {
                    if (!UrSpalte.TryGetValue(cd, out _)) { UrSpalte.Add(cd, new(cd.Width)); GeändertSpalten.Add(new(cd)); }
                    cd.Width = new(cd.Width.Value + delta);
                    return true;
                }
            }
        }
        return false;
    }

    private static bool Hoeher(Control tb, Control wurzel, double noetig, double verfuegbar)
    {
        // Up to 0.5 px of missing height is tolerated.
        if (verfuegbar + 0.5 >= noetig)
        {
            return false;
        }
        for (Control? e = tb; e is not null && (e != wurzel || wurzel is Window);
             e = e == wurzel ? null : e.GetVisualParent() as Control)
        {
            if (!double.IsNaN(e.Height))
            {
                Merken(e);
                // Example: 14 px available and 17.2 px needed adds ceil(3.2) = 4.
                e.Height += Math.Ceiling(noetig - verfuegbar);
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Only the first call per control records a size, so the original survives repeated
    /// enlargements.
    /// </summary>
    private static void Merken(Control e)
    {
        if (!UrMass.TryGetValue(e, out _))
        {
            UrMass.Add(e, Tuple.Create(e.Width, e.Height));
            Geändert.Add(new(e));
        }
    }
}
