/*
 * Supplies article images for the desktop masks. An article's stored Base64 image is decoded to a
 * bitmap, and a cached placeholder resource stands in when the article has none. Image files are
 * read as raster images or, for .svg, rasterised through Skia, then shrunk to a maximum edge
 * length; they can be turned back into prefixed Base64 text, which the product-image import does
 * file by file. The file and database pickers open the platform storage dialog on the owner
 * window, unless a one-shot preset path was set first. Read errors are logged and give null
 * instead of throwing.
 */
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using ObsaTra.Model;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Tools;
using System;
using System.IO;
using System.Linq;

namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Artikelbilder: Detailbild mit Platzhalter NoArticleImage_32px fuer Artikel
/// ohne eigenes Bild, Laden und Verkleinern von Bilddateien, Dateiauswahl.
/// </summary>
public static class ArtikelBilder
{
    /// <summary>
    /// Voreingestellte Dateipfade fuer die naechste Artikelbild-Auswahl
    /// statt des Dateidialogs.
    /// </summary>
    public static string[]? FesteDateien { get; set; }

    /// <summary>
    /// Detailbild eines Artikels: eigenes Bild, sonst Platzhalter, sonst null.
    /// </summary>
    public static Bitmap? Laden(DrinkArticleCtl ctl, Model.Data.DrinkArticle? artikel)
    {
        if (artikel == null)
        {
            return null;
        }
        if (!ctl.HasOwnImage(artikel))
        {
            // Articles without their own image get the shared placeholder from the resource cache,
            // the same instance each time. It is null when that resource is missing.
            return Menue.TaltanorBilder.Hole("NoArticleImage_32px");
        }
        return AusBase64(ctl.GetImageBase64(artikel));
    }

    /// <summary>
    /// Null or empty text gives null, and any decoding or bitmap error is logged and also gives
    /// null, so callers only need a null check.
    /// </summary>
    public static Bitmap? AusBase64(string? base64)
    {
        if (string.IsNullOrEmpty(base64))
        {
            return null;
        }
        try
        {
            return new Bitmap(new MemoryStream(Base64ImageText.ToPngBytes(base64)));
        }
        catch (Exception ex)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "Bild nicht lesbar: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Datei (PNG oder SVG) verkleinert laden: Kante hoechstens maxKante.
    /// </summary>
    public static Bitmap? DateiLaden(string datei, int maxKante)
    {
        try
        {
            // The extension test ignores case, so x.svg and X.SVG both go through Skia; every
            // other file goes to the Avalonia bitmap decoder.
            Bitmap? original = datei.EndsWith(".svg", StringComparison.OrdinalIgnoreCase)
                ? SvgLaden(datei)
                : BitmapLaden(datei);
            if (original == null)
            {
                return null;
            }
            // The factor is the smaller edge ratio, capped at 1, so images only ever shrink. For
            // example, 800x400 with maxKante 200 gives min(0.25, 0.5) = 0.25, and a 150x100 image
            // gives 1 and is returned as loaded.
            double faktor = Math.Min(Math.Min(
                (double)maxKante / original.PixelSize.Width,
                (double)maxKante / original.PixelSize.Height), 1d);
            if (faktor >= 1d)
            {
                return original;
            }
            // Each edge is rounded and kept at least 1 pixel. At factor 0.2, a 1000x2 image would
            // round its height of 0.4 to 0, so it becomes 200x1.
            var ziel = new Avalonia.PixelSize(
                Math.Max(1, Convert.ToInt32(original.PixelSize.Width * faktor)),
                Math.Max(1, Convert.ToInt32(original.PixelSize.Height * faktor)));
            var skaliert = original.CreateScaledBitmap(
                ziel, Avalonia.Media.Imaging.BitmapInterpolationMode.HighQuality);
            // Only the scaled copy reaches the caller, so the full-size original is released here.
            original.Dispose();
            return skaliert;
        }
        catch (Exception ex)
        {
            LogWriter.Instance.Log(MessageType.ERROR,
                "Bilddatei nicht lesbar: " + datei + " – " + ex.Message);
            return null;
        }
    }

    private static Bitmap? BitmapLaden(string datei)
    {
        using var stream = File.OpenRead(datei);
        return new Bitmap(stream);
    }

    /// <summary>SVG per Skia rastern.</summary>
    private static Bitmap? SvgLaden(string datei)
    {
        using var svg = new Svg.Skia.SKSvg();
        // Load returns null for content it cannot parse, and that case is logged here. Exceptions
        // go on to the catch in DateiLaden.
        var picture = svg.Load(datei);
        if (picture == null)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "SVG nicht lesbar: " + datei);
            return null;
        }
        // Picture-Koordinaten muessen in den Ursprung verschoben werden, sonst
        // schneidet DrawPicture am Zielrand ab.
        var rand = picture.CullRect;
        // The canvas is the picture bounds rounded up and at least 1x1, so a width of 31.5 becomes
        // 32 and an empty picture still gets a valid bitmap.
        int breite = Math.Max(1, (int)Math.Ceiling(rand.Width));
        int hoehe = Math.Max(1, (int)Math.Ceiling(rand.Height));
        using var bitmap = new SkiaSharp.SKBitmap(breite, hoehe);
        using (var canvas = new SkiaSharp.SKCanvas(bitmap))
        {
            canvas.Clear(SkiaSharp.SKColors.Transparent);
            // Shifting by the left and top of the bounds puts the picture's corner at the bitmap
            // origin, so bounds starting at (10, 20) are drawn from (0, 0).
            canvas.Translate(-rand.Left, -rand.Top);
            canvas.DrawPicture(picture);
        }
        using var bild = SkiaSharp.SKImage.FromBitmap(bitmap);
        // The Skia result reaches Avalonia as encoded PNG bytes, and all Skia objects are disposed
        // on return.
        using var daten = bild.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);
        using var stream = new MemoryStream(daten.ToArray());
        return new Bitmap(stream);
    }

    /// <summary>Bild als Base64-Text mit Prefix.</summary>
    public static string ZuBase64(Bitmap bild)
    {
        using var stream = new MemoryStream();
        bild.Save(stream);
        return Base64ImageText.WithPrefix(
            Convert.ToBase64String(stream.ToArray()));
    }

    /// <summary>
    /// Produktbilder auf 200 px Kantenlaenge verkleinert uebernehmen
    /// (SmartImageCtl.SaveImage). Rueckgabe: Anzahl uebernommener Bilder.
    /// </summary>
    public static int ImportProductImages(SmartImageCtl ctl, string[] dateien)
    {
        int n = 0;
        foreach (string datei in dateien)
        {
            // Each file is shrunk to at most 200 pixels per edge and disposed once its Base64 text
            // exists. Unreadable files are skipped and not counted.
            using var bild = DateiLaden(datei, 200);
            if (bild == null)
            {
                continue;
            }
            ctl.SaveImage(ZuBase64(bild), int.MinValue, Model.ImageType.PRODUCT_IMAGE);
            n++;
        }
        return n;
    }

    /// <summary>
    /// Voreingestellter Dateipfad fuer die naechste Datenbank-Auswahl statt
    /// des Systemdialogs.
    /// </summary>
    public static string? FesteTaltanorDatei { get; set; }

    /// <summary>
    /// Datenbankdatei (*.taltanor) waehlen, wahlweise ab einem Startordner.
    /// </summary>
    public static async System.Threading.Tasks.Task<string?> TaltanorDateiWaehlenAsync(string? startOrdner)
    {
        // A preset path bypasses the dialog once and is cleared on read. An empty string yields
        // null, like a cancel.
        if (FesteTaltanorDatei != null)
        {
            string festgelegt = FesteTaltanorDatei;
            FesteTaltanorDatei = null;
            return festgelegt.Length == 0 ? null : festgelegt;
        }
        var top = DialogBesitzer.Fenster();
        if (top == null)
        {
            return null;
        }
        // The start folder is resolved only when one is given; if the provider cannot resolve it,
        // the dialog opens at its default place.
        Avalonia.Platform.Storage.IStorageFolder? startort = string.IsNullOrEmpty(startOrdner)
            ? null
            : await top.StorageProvider.TryGetFolderFromPathAsync(startOrdner);
        var dateien = await top.StorageProvider.OpenFilePickerAsync(
            new Avalonia.Platform.Storage.FilePickerOpenOptions
        {
            Title = V2Texte.HF_KonfigDbWaehlen,
            SuggestedStartLocation = startort,
            FileTypeFilter = new[]
            {
                new Avalonia.Platform.Storage.FilePickerFileType("ObsaTra")
                {
                    Patterns = new[] { "*.taltanor" },
                },
            },
        });
        // Only the first chosen file counts, and a file without a local path yields null, like a
        // cancel.
        return dateien.Count == 0 ? null : dateien[0].TryGetLocalPath();
    }

    /// <summary>
    /// PNG- oder SVG-Datei(en) auswaehlen; voreingestellte Pfade haben Vorrang.
    /// </summary>
    public static async System.Threading.Tasks.Task<string[]?> DateiWaehlenAsync(bool mehrfach = false)
    {
        // Preset paths win once and are cleared on read. An empty preset array yields null, the
        // same as a cancelled dialog.
        if (FesteDateien != null)
        {
            string[] festgelegt = FesteDateien;
            FesteDateien = null;
            return festgelegt.Length == 0 ? null : festgelegt;
        }
        var top = DialogBesitzer.Fenster();
        if (top == null)
        {
            return null;
        }
        var dateien = await top.StorageProvider.OpenFilePickerAsync(
            new Avalonia.Platform.Storage.FilePickerOpenOptions
        {
            AllowMultiple = mehrfach,
            FileTypeFilter = new[]
            {
                new Avalonia.Platform.Storage.FilePickerFileType("PNG") { Patterns = new[] { "*.png" } },
                new Avalonia.Platform.Storage.FilePickerFileType("SVG") { Patterns = new[] { "*.svg" } },
            },
        });
        // Picked entries without a local path are dropped, and the ! on return relies on this. An
        // empty result gives null rather than an empty array.
        var gefiltert = dateien.Select(d => d.TryGetLocalPath()).Where(p => p != null).ToArray();
        return gefiltert.Length == 0 ? null : gefiltert!;
    }
}
