/*
 * Loads PNG images from the app's TaltanorResources assets by name and keeps every result, null
 * included, in a static cache. A size-aware overload swaps an _NNpx suffix for the requested size
 * and falls back to the original name. A grey variant is built once from the cached colour image
 * and cached on its own. Two binding converters choose among these lookups: one by an optional
 * integer pixel parameter, the other by an active flag.
 */
using System;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ObsaTra.Desktop.Menue;

/// <summary>
/// Bilder aus den App-Ressourcen (TaltanorResources) mit Cache.
/// Ein fuehrender Unterstrich im Namen wird beim Laden ignoriert.
/// </summary>
public static class TaltanorBilder
{
    private static readonly Dictionary<string, Bitmap?> Cache = new();

    public static Bitmap? Hole(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        // Misses are cached as null, so a missing resource is probed only once. Keys are the names
        // as given, so "_Logo" and "Logo" are separate entries for the same file Logo.png.
        if (Cache.TryGetValue(name, out var vorhanden)) return vorhanden;

        var gestaffelt = name.StartsWith('_');
        var basis = gestaffelt ? name[1..] : name;
        var uri = new Uri("avares://ObsaTra.Desktop/TaltanorResources/" + basis + ".png");
        Bitmap? bild = AssetLoader.Exists(uri) ? new Bitmap(AssetLoader.Open(uri)) : null;
        Cache[name] = bild;
        return bild;
    }

    /// <summary>
    /// Bild in einem konkreten Pixelformat: aus Name_NNpx wird Name_{px}px,
    /// fehlt diese Variante, kommt das Originalbild. Namen ohne _NNpx-Suffix
    /// bleiben unveraendert.
    /// </summary>
    public static Bitmap? Hole(string name, int px)
    {
        if (string.IsNullOrEmpty(name) || px <= 0)
        {
            return Hole(name);
        }
        // Example: "Bier_32px" with px 64 tries "Bier_64px" and falls back to "Bier_32px". A name
        // without the suffix, or with px already 32, is looked up unchanged.
        var treffer = System.Text.RegularExpressions.Regex.Match(name, @"^(.*)_(\d+)px$");
        var stufe = px.ToString(CultureInfo.InvariantCulture);
        if (!treffer.Success || treffer.Groups[2].Value == stufe)
        {
            return Hole(name);
        }
        return Hole(treffer.Groups[1].Value + "_" + stufe + "px") ?? Hole(name);
    }
}

/// <summary>
/// Graustufen-Variante eines Ressourcenbilds; wird einmalig berechnet und
/// als WriteableBitmap im Cache gehalten.
/// </summary>
public static class TaltanorBilderGrau
{
    private static readonly Dictionary<string, Bitmap?> Cache = new();

    public static Bitmap? Hole(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        if (Cache.TryGetValue(name, out var vorhanden)) return vorhanden;

        var original = TaltanorBilder.Hole(name);
        if (original == null)
        {
            Cache[name] = null;
            return null;
        }

        // Bgra8888 unpremultiplied means four bytes per pixel in the order blue, green, red,
        // alpha, with colours not scaled by transparency.
        var ergebnis = new WriteableBitmap(
            original.PixelSize, original.Dpi, PixelFormat.Bgra8888, AlphaFormat.Unpremul);
        using (var frame = ergebnis.Lock())
        {
            original.CopyPixels(frame, AlphaFormat.Unpremul);
            var rowBytes = frame.RowBytes * frame.Size.Height;
            var daten = new byte[rowBytes];
            Marshal.Copy(frame.Address, daten, 0, rowBytes);
            for (var i = 0; i + 3 < rowBytes; i += 4)
            {
                // This is a weighted sum of blue, green and red plus a fixed offset. Black gives
                // 96.9, rounded to 97, and white gives about 226.0, rounded to 226; alpha is left
                // as it was.
                double luminanz =
                    0.0361 * daten[i] + 0.2577 * daten[i + 1] + 0.2125 * daten[i + 2] + 96.9;
                byte grau = (byte)System.Math.Min(255, System.Math.Round(luminanz));
                daten[i] = daten[i + 1] = daten[i + 2] = grau;
            }
            Marshal.Copy(daten, 0, frame.Address, rowBytes);
        }
        Cache[name] = ergebnis;
        return ergebnis;
    }
}

/// <summary>
/// Bildname und Aktiv-Zustand: aktiv (oder ohne Zustand) farbig,
/// inaktiv in Graustufen.
/// </summary>
public class TaltanorBildAktivConverter : IMultiValueConverter
{
    public static readonly TaltanorBildAktivConverter Instanz = new();

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        var name = values.Count > 0 ? values[0] as string : null;
        // Only an explicit boolean false selects grey; a missing second value, null or anything
        // else keeps colour.
        var aktiv = values.Count < 2 || values[1] is not false;
        if (!aktiv)
        {
            return TaltanorBilderGrau.Hole(name);
        }
        return TaltanorBilder.Hole(name);
    }
}

/// <summary>
/// Bildname zu Ressourcenbild; ein ganzzahliger Parameter waehlt das Pixelformat.
/// </summary>
public class TaltanorBildConverter : IValueConverter
{
    public static readonly TaltanorBildConverter Instanz = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // An absent or non-integer parameter, parsed invariantly, gives the plain lookup, while
        // "48" selects the 48px variant.
        if (string.IsNullOrEmpty(parameter?.ToString())
            || !int.TryParse(parameter.ToString(),
                System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var px))
        {
            return TaltanorBilder.Hole(value as string);
        }
        return TaltanorBilder.Hole(value as string, px);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new System.NotSupportedException();
}
