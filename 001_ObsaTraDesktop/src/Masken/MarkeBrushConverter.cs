/*
 * Maps a mark value to a background brush for one-way Avalonia bindings.
 */
using System;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace ObsaTra.Desktop.Masken;

public class MarkeBrushConverter : IValueConverter
{
    public static readonly MarkeBrushConverter Instanz = new();

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        IBrush background;
        switch (value)
        {
            // Only a boxed int or bool matches; a long 1 or the string "1" falls to the default.
            case 1:
            case true:
                background = Brushes.Yellow;
                break;
            case 2:
                background = Brushes.LightPink;
                break;
            default:
                // Other values, null included, take the parameter as a colour name, else
                // Transparent.
                background = parameter is string colorName
                    ? Brush.Parse(colorName)
                    : Brushes.Transparent;
                break;
        }

        return background;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Bindings using this converter must stay one-way.
        throw new NotSupportedException();
    }
}
