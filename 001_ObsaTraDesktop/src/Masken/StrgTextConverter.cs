using Avalonia.Data.Converters;
using System.Globalization;
using System.Collections.Generic;

namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Hängt den zur Aktion gehörenden Tastenkürzel an die Beschriftung.
///
/// Drei Eingangswerte: [0] die Beschriftung, [1] ob Kürzel angezeigt werden sollen,
/// [2] ob die Strg-Taste gedrückt ist. Der Parameter nennt die <see cref="TastenAktion"/>;
/// ohne passende Aktion wird nur der erste Buchstabe abgesetzt.
/// </summary>
public class StrgTextConverter : IMultiValueConverter
{
    public static readonly StrgTextConverter Instanz = new();

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Missing or non-matching inputs count as absent, so a short value list yields the plain
        // text instead of throwing.
        string? text = values.Count > 0 ? values[0] as string : null;
        bool im = values.Count > 1 && values[1] is true;
        bool strg = values.Count > 2 && values[2] is true;
        // Hints appear only when both flags are exactly true; otherwise the caption is returned
        // unchanged, including null.
        if (!im || (!strg)) { return text; }
        if (parameter is not string name
            || !Enum.TryParse(name, out TastenAktion aktion))
        {
            // Keine Aktion gebunden: immerhin den ersten Buchstaben absetzen.
            return Tastatur.StrgText(text);
        }
        // Parameter parsing is case-sensitive; an unknown name falls back to the first-letter form
        // above.
        return Tastenkuerzel.StrgText(text, aktion);
    }
}
