using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ObsaTra.Desktop.Masken.Schema;

namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Passt die Größe des Platzes einer Maske an ihren Rollbereich an: der Platz erhält die
/// Ausmaße des Rollbereichs; ragt der sichtbare Inhalt der Maske darüber hinaus, wird der
/// Platz entsprechend vergrößert, sodass der Rollbereich einen Bildlauf anbietet.
/// </summary>
public static class MaskenRollbereich
{
    /// <summary>Rundungs- und Scrollbalken-Spielraum: erst darüber gilt die Maske als zu groß.</summary>
    public const double Toleranz = 2;

    /// <summary>
    /// Bindet Platz und Rollbereich aneinander: bei Änderung der Größe des Rollbereichs,
    /// des Inhalts des Platzes oder einer angepassten Maske darin wird die Größe neu
    /// angepasst. Mehrere Auslöser vor der Anpassung ergeben nur eine Anpassung.
    /// </summary>
    public static void Anbinden(ScrollViewer rollbereich, ContentControl platz)
    {
        // Shared by the three handlers below, so triggers that arrive before the posted adjustment
        // runs are merged into a single run.
        bool geplant = false;
        void Anpassen()
        {
            if (geplant) return;
            geplant = true;
            // Background priority lets layout finish first, so Bounds and Viewport hold current
            // values when measured.
            Dispatcher.UIThread.Post(() =>
            {
                // Reset before adjusting, so a trigger raised by the adjustment itself schedules
                // another pass.
                geplant = false;
                MaskenRollbereich.Anpassen(rollbereich, platz);
            }, DispatcherPriority.Background);
        }
        rollbereich.SizeChanged += (_, _) => Anpassen();
        platz.PropertyChanged += (_, e) =>
        {
            if (e.Property == ContentControl.ContentProperty) Anpassen();
        };
        // Angepasste Steuerelemente innerhalb des Platzes stoßen die Anpassung ebenfalls an.
        Aufweiten.Angepasst += w =>
        {
            // Reacts only to widened controls inside this place. The handler is static and stays
            // attached for as long as the place exists.
            if (w.GetVisualAncestors().Contains(platz)) Anpassen();
        };
    }

    public static void Anpassen(ScrollViewer rollbereich, ContentControl platz)
    {
        // Platz auf die Größe des Rollbereichs abzüglich seines Randes setzen.
        var groesse = rollbereich.Bounds.Size;
        // Before the first layout the bounds are zero; sizing the place then would shrink it to
        // nothing.
        if (groesse.Width <= 0 || groesse.Height <= 0) return;
        // Clamped at 0 so a margin wider than the scroll area cannot produce a negative width.
        // Example: 800×600 with margin 10 on every side gives 780×580.
        double w = System.Math.Max(0, groesse.Width  - platz.Margin.Left - platz.Margin.Right);
        double h = System.Math.Max(0, groesse.Height - platz.Margin.Top  - platz.Margin.Bottom);
        platz.Width = w;
        platz.Height = h;
        // Forces a layout pass so Ueberstand measures against the new size instead of the previous
        // one.
        platz.UpdateLayout();
        var (unten, rechts, ort) = Ueberstand(platz);
        if (unten > Toleranz || rechts > Toleranz)
        {
            // Maske größer als der Platz: Platz um den Überstand vergrößern.
            platz.Height = h + (unten > Toleranz ? System.Math.Ceiling(unten) + Toleranz : 0);
            platz.Width  = w + (rechts > Toleranz ? System.Math.Ceiling(rechts) + Toleranz : 0);
            platz.UpdateLayout();

            // Ohne Überstand nach rechts: Breite auf den sichtbaren Bildlaufbereich begrenzen.
            if (rechts <= Toleranz)
                if (rollbereich.Viewport.Width > 0)
                    platz.Width = System.Math.Max(0, rollbereich.Viewport.Width - platz.Margin.Left - platz.Margin.Right);
            // Diagnostic output is written only in test runs.
            if (StartArgumente.TestLauf)
                System.Console.WriteLine($"MaskenRollbereich: Maske größer als der Platz (unten {unten:0} px, rechts {rechts:0} px, {ort}) → Bildlauf");
        }
    }

    /// <summary>
    /// Wie weit der sichtbare Inhalt der Maske (Text, Eingabefelder, Schaltflächen, Bilder,
    /// Tabellen) unten und rechts über den Platz hinausragt, und wo er am weitesten
    /// hinausragt. Inhalt in eigenen Bildlaufbereichen oder Tabellen zählt nicht. 0, wenn
    /// alles im Platz endet.
    /// </summary>
    public static (double Unten, double Rechts, string Ort) Ueberstand(Control platz)
    {
        double unten = 0, rechts = 0;
        string ort = "";
        foreach (var control in platz.GetVisualDescendants().OfType<Control>())
        {
            // Only leaf-like visible elements count; layout panels can stretch beyond their
            // content and would report false overflow.
            if (control is not (TextBlock or TextBox or Button or ComboBox or CheckBox
                or Image or DataGrid or ListBox)) continue;
            if (!control.IsEffectivelyVisible || control.Bounds.Height <= 0 || control.Bounds.Width <= 0) continue;
            // Content that scrolls on its own already fits, so it must not enlarge the place.
            if (control.GetVisualAncestors()
                .TakeWhile(x => x != platz)
                .Any(x => x is ScrollViewer or DataGrid)) continue;
            var position = control.TranslatePoint(new Point(0, 0), platz);
            // TranslatePoint yields null when there is no common visual root; such controls are
            // skipped.
            if (position is not { } p) continue;
            double d = p.Y + control.Bounds.Height - platz.Bounds.Height;
            double r = p.X + control.Bounds.Width - platz.Bounds.Width;
            // The location is updated only when a control overflows by more than half a pixel
            // beyond the current maximum.
            if (d <= unten + 0.5 && r <= rechts + 0.5) continue;
            unten = System.Math.Max(unten, d);
            rechts = System.Math.Max(rechts, r);
            // Names the nearest named ancestor that is not a template part, falling back to the
            // type name, for the diagnostic message.
            ort = ((control.GetVisualAncestors().Prepend(control).OfType<Control>()
                    .FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.TemplatedParent == null)?.Name)
                  ?? control.GetType().Name)
                  + (control is TextBlock tb ? $" '{tb.Text?.Trim()}'" : "");
        }
        return (unten, rechts, ort);
    }
}
