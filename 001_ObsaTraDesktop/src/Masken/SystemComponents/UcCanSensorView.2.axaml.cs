/*
 * Adds an integer given as a converter parameter to a bound integer value, which suits one-way
 * bindings; the partial view class adds nothing here.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Media;
using ObsaTra.Desktop.Masken.SystemTypes;
using ObsaTra.Desktop.Masken.SystemViewModels;
using Avalonia.Markup.Xaml;
using ObsaTra.Desktop.Masken.Auftragsauskunft;
using System;
using System.Diagnostics.CodeAnalysis;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcCanSensorView : MaskeView
{
}

public sealed class SpaltePlusConverter : IValueConverter
{
    /// <summary>
    /// One shared instance, since the converter keeps no state.
    /// </summary>
    public static readonly SpaltePlusConverter Instanz = new SpaltePlusConverter();

    public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // For example, value 2 with parameter "1" gives 3. A missing parameter counts as 0, a
        // non-int value gives 0, and a non-numeric parameter makes int.Parse throw.
        return value is int v
            ? v + int.Parse(parameter as string ?? "0", System.Globalization.CultureInfo.InvariantCulture)
            : 0;
    }

    /// <summary>
    /// Two-way bindings using this converter fail when writing back.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}
