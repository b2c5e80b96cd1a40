/*
 * Maps menu categories to colour pairs from a fixed table. A value converter turns a category into
 * a solid brush of its tree colour for bindings.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace ObsaTra.Desktop.Menue;

/// <summary>
/// Haupt- und Baumfarben je Menuekategorie. Eine Kachel hat eine kraeftige
/// Hauptfarbe und eine dunklere Baumfarbe.
/// </summary>
public static class KategorieFarben
{
    /// <summary>
    /// Each row belongs to one category index and holds the main colour first and the darker tree
    /// colour second.
    /// </summary>
    private static readonly Color[][] Vorlage =
    {
        new[] { Farbe(91, 135, 184), Farbe(63, 110, 154) },
        new[] { Farbe(62, 143, 139), Farbe(42, 111, 108) },
        new[] { Farbe(147, 103, 159), Farbe(116, 76, 130) },
        new[] { Farbe(169, 131, 90), Farbe(138, 102, 64) },
        new[] { Farbe(132, 132, 132), Farbe(89, 89, 88) },
    };

    private static Color Farbe(int r, int g, int b) => Color.FromRgb((byte)r, (byte)g, (byte)b);

    /// <summary>Haupt-, dann Baumfarbe einer Kategorie.</summary>
    public static Color[] Kachel(Model.MenuCategoryEnum kategorie)
    {
        int i = (int)kategorie;
        // Indices outside the table fall back to the last row, so 7 or -1 both get the grey pair.
        // The stored array itself is returned, so changing its elements changes later results.
        return i < 0 || i >= Vorlage.Length ? Vorlage[^1] : Vorlage[i];
    }

    public static Color Baum(Model.MenuCategoryEnum kategorie) => Kachel(kategorie)[1];

    public static Color FreieZuordnung() => Farbe(78, 85, 94);
}

/// <summary>Der Baumfarben-Pinsel einer Kategorie.</summary>
public class KategorieBrushConverter : IValueConverter
{
    public static readonly KategorieBrushConverter Instanz = new();

    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture)
    {
        // Values that are not a category give null; otherwise each call builds a new fully opaque
        // brush.
        if (value is not Model.MenuCategoryEnum kategorie)
        {
            return null;
        }
        return new Avalonia.Media.SolidColorBrush(KategorieFarben.Baum(kategorie), 1d);
    }

    public object? ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture)
        => throw new System.NotSupportedException();
}
