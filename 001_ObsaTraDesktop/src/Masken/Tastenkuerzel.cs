using System.Collections.Generic;
using Avalonia.Input;

namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Tastenkürzel — die einzige Quelle der Belegungen: <see cref="Passt"/> für die
/// Tastenabfrage und <see cref="Tabelle"/> für die Anzeige in den Beschriftungen
/// (<see cref="StrgTextConverter"/>).
///
/// <list type="bullet">
/// <item>Strg-Buchstaben für die Aktionen der Masken und Assistenten.</item>
/// <item>F1 = Wiki; F5 = Aktualisieren; F6 = Baum fokussieren; Esc = Abbrechen.</item>
/// <item>Antworten in Rückfragen: Buchstaben ohne Modifier (auch mit Alt).</item>
/// </list>
/// </summary>
public static class Tastenkuerzel
{
    /// <summary>Die Belegungstabelle.</summary>
    public static readonly IReadOnlyDictionary<TastenAktion, KeyGesture[]> Tabelle =
        new Dictionary<TastenAktion, KeyGesture[]>
        {
            [TastenAktion.Neu] = [Strg(Key.N)],
            [TastenAktion.Speichern] = [Strg(Key.S)],
            [TastenAktion.Loeschen] = [Strg(Key.L), Strg(Key.D)],
            [TastenAktion.Abbrechen] = [Ohne(Key.Escape)],
            [TastenAktion.BaumFokus] = [Ohne(Key.F6)],
            [TastenAktion.Wiki] = [Ohne(Key.F1)],
            [TastenAktion.Aktualisieren] = [Ohne(Key.F5)],
            [TastenAktion.Uebernehmen] = [Ohne(Key.Enter)],
            [TastenAktion.LeitungVentil] = [Strg(Key.V)],
            [TastenAktion.LeitungDurchflusszaehler] = [Strg(Key.D), Strg(Key.F)],
            [TastenAktion.LeitungZapfpool] = [Strg(Key.Z), Strg(Key.T)],
            [TastenAktion.LeitungLeermelder] = [Strg(Key.L), Strg(Key.E)],
            [TastenAktion.TasteSpeichernUndNeu] = [Strg(Key.N)],
            [TastenAktion.TasteBeenden] = [Strg(Key.E), Ohne(Key.Escape)],
            [TastenAktion.AssistentWeiter] = [Strg(Key.S), Strg(Key.N), Ohne(Key.Enter)],
            [TastenAktion.AssistentZurueck] = [Strg(Key.P)],
            [TastenAktion.AntwortJa] = [Ohne(Key.J), Ohne(Key.Y)],
            [TastenAktion.AntwortNein] = [Ohne(Key.N)],
            [TastenAktion.AntwortAbbrechen] = [Ohne(Key.A), Ohne(Key.C), Ohne(Key.Escape)],
        };

    /// <summary>
    /// Ctrl only; Ctrl+Shift or Ctrl+Alt do not match these gestures.
    /// </summary>
    private static KeyGesture Strg(Key k) => new(k, KeyModifiers.Control);
    private static KeyGesture Ohne(Key k) => new(k, KeyModifiers.None);

    /// <summary>Passt der Tastendruck auf die Aktion? Bei den Antworten zählt
    /// ein Buchstabe mit <see cref="KeyModifiers.Alt"/> wie ohne Modifier.</summary>
    public static bool Passt(KeyEventArgs e, TastenAktion aktion)
    {
        var mod = e.KeyModifiers;
        // C# gives "and" precedence over "or", so the Alt check binds only to AntwortAbbrechen;
        // for AntwortJa and AntwortNein the modifier is reset even when it is not Alt.
        if (aktion is TastenAktion.AntwortJa or TastenAktion.AntwortNein or TastenAktion.AntwortAbbrechen
            && mod == KeyModifiers.Alt)
        {
            mod = KeyModifiers.None; // Alt-Buchstabe wie Buchstabe
        }
        // Throws KeyNotFoundException if the action has no table entry.
        foreach (var g in Tabelle[aktion])
        {
            if (g.Key == e.Key && g.KeyModifiers == mod) { return true; }
        }
        return false;
    }

    /// <summary>Welche der genannten Aktionen passt? Der erste Treffer gewinnt.</summary>
    public static TastenAktion? Finde(KeyEventArgs e, params TastenAktion[] kandidaten)
    {
        // Order matters where keys overlap, e.g. Ctrl+N is both Neu and TasteSpeichernUndNeu; the
        // candidate listed first wins.
        foreach (var c in kandidaten)
        {
            if (Passt(e, c)) { return c; }
        }
        return null;
    }

    /// <summary>Die Strg-Anzeige für die Beschriftung: beginnt sie mit einem der
    /// Strg-Buchstaben der Aktion, wird dieser mit Bindestrich abgesetzt
    /// (<c>S-peichern</c>), sonst die Taste angehängt (<c>Text (Strg+X)</c>).</summary>
    public static string? StrgText(string? text, TastenAktion aktion)
    {
        if (string.IsNullOrEmpty(text)) { return text; }
        // Only Ctrl+letter gestures count; F-keys, Enter and Escape give no caption hint.
        var buchstaben = Tabelle[aktion]
            .Where(g => g.KeyModifiers == KeyModifiers.Control && g.Key >= Key.A && g.Key <= Key.Z)
            .Select(g => g.Key.ToString())
            .ToList();
        // Actions without a Ctrl letter, such as Abbrechen, keep their caption unchanged.
        if (buchstaben.Count == 0) { return text; }
        if (buchstaben.Any(b => string.Equals(b, text[..1], StringComparison.OrdinalIgnoreCase)))
        {
            // Example: Loeschen has L and D, so "Löschen" gives "L-öschen".
            return text[0] + "-" + text[1..];
        }
        // Otherwise the first Ctrl letter is appended, e.g. "Entfernen (Strg+L)" with the
        // localized key name.
        return text + " (" + V2Texte.HF_StrgTaste + "+" + buchstaben[0] + ")";
    }
}
