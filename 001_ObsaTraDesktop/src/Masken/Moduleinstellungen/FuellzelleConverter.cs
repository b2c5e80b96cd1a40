using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

/// <summary>
/// Füllfarbe einer Zelle: grau ohne Wert, weiß bei transparentem Hintergrund ohne
/// Deckung, sonst bleibt die Farbe unverändert. <see cref="Instanz"/> ist die gemeinsam
/// genutzte Instanz.
/// </summary>
public class FuellzelleConverter : IMultiValueConverter
{
    public static readonly FuellzelleConverter Instanz = new();
    private static readonly IBrush Grau = new SolidColorBrush(Color.FromRgb(0xAB, 0xAB, 0xAB));

    public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // A null first value means no value, which is shown as grey.
        if (values.Count > 0 && values[0] is null) return Grau;
        // Missing or non-solid brushes count as not transparent, so the existing colour is kept.
        bool transparent = values.Count > 1
            && values[1] is ISolidColorBrush br
            && br.Color.A == 0;
        bool deckung = values.Count > 2
            && values[2] is bool d && d;
        // UnsetValue keeps the fill defined elsewhere. White is used only for a fully transparent
        // background without coverage.
        if (!transparent || deckung) return AvaloniaProperty.UnsetValue;
        return Brushes.White;
    }
}
