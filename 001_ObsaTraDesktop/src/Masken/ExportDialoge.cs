using Avalonia.Controls;
using Avalonia.Platform.Storage;
using ObsaTra.Model;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken;

/// <summary>
/// „Speichern unter“-Dateidialog für Ausgabedateien.
/// </summary>
public static class ExportDialoge
{
    /// <summary>
    /// Im Test: wird ein nichtleerer Pfad gesetzt, gilt er statt des nativen Dateidialogs
    /// einmalig für den nächsten Export. Leere Zeichenkette = Export abbrechen.
    /// </summary>
    public static string FesteDatei { get; set; }

    /// <summary>
    /// True, wenn der letzte Dateiname aus <see cref="FesteDatei"/> kam und kein nativer
    /// Dateidialog geöffnet wurde.
    /// </summary>
    public static bool ImTest { get; private set; }

    /// <summary>
    /// „Speichern unter" mit einem einzelnen Dateityp.
    /// </summary>
    /// <param name="endung">Standard-Dateiendung, z.B. "pdf".</param>
    public static Task<string> SpeichernUnterAsync(string vorschlag, string filterName, string muster, string endung, string startOrdner = null)
    {
        var typ = new FilePickerFileType(filterName) { Patterns = new[] { muster } };
        var typen = new[] { typ };

        return DateiWaehlenAsync(vorschlag, typen, endung, startOrdner);
    }

    /// <summary>
    /// Dateidialog nur für PDF oder für PDF, CSV und XLSX.
    /// Im Test: mit <see cref="FesteDatei"/> einmalig festlegen.
    /// </summary>
    private static Task<string> DateiWaehlenAsync(string vorschlag, bool nurPdf)
    {
        // Both variants default to the "pdf" extension; in the mixed list the chosen file type
        // decides the actual ending.
        var typen = nurPdf
            ? new[] { new FilePickerFileType("pdf") { Patterns = new[] { "*.pdf" } } }
            : new[]
            {
                new FilePickerFileType("PDF") { Patterns = new[] { "*.pdf" } },
                new FilePickerFileType(V2Texte.DL_Textdatei) { Patterns = new[] { "*.csv" } },
                new FilePickerFileType("Excel") { Patterns = new[] { "*.xlsx" } }
            };

        return DateiWaehlenAsync(vorschlag, typen, "pdf");
    }

    /// <summary>
    /// Im Test mit "<see cref="FesteDatei"/>" gesetzt: kein Dialog, der Dateiname wird nach
    /// der Rückgabe gelöscht.
    /// </summary>
    /// <returns>null = abgebrochen.</returns>
    private static async Task<string> DateiWaehlenAsync(string vorschlag, FilePickerFileType[] typen, string endung,
        string startOrdner = null)
    {
        // Only null means "no test path"; an empty string still takes this branch and ends in a
        // cancel.
        if (FesteDatei != null)
        {
            string test = FesteDatei;

            // The test name is cleared before returning, so it applies to exactly one export; the
            // next call opens the native dialog again unless it is set anew.
            FesteDatei = null;
            ImTest = true;

            // An empty FesteDatei counts as a cancel, just like closing the native dialog; any
            // other value is returned unchecked as the file name.
            return test.Length == 0 ? null : test;
        }

        // ImTest is reset here, so it always describes the most recent file choice and never a
        // stale one.
        ImTest = false;

        TopLevel top = DialogBesitzer.Fenster();
        // Without an owner window no dialog can be shown, and the caller sees this the same way as
        // a cancel.
        if (top == null) return null;

        // An explicit start folder wins; otherwise the folder of the suggested path is used, and
        // with no suggestion the platform's default location applies.
        string ordner = startOrdner ?? (string.IsNullOrEmpty(vorschlag) ? null : Path.GetDirectoryName(vorschlag));
        IStorageFolder startOrt = null;
        if (!string.IsNullOrEmpty(ordner))
            startOrt = await top.StorageProvider.TryGetFolderFromPathAsync(ordner);

        IStorageFile datei = await top.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Ausgabetexte.Save,
            SuggestedFileName = string.IsNullOrEmpty(vorschlag) ? null : Path.GetFileName(vorschlag),
            SuggestedStartLocation = startOrt,
            DefaultExtension = endung,
            FileTypeChoices = typen
        });

        // A file with no local path, or a closed dialog, both give null, which callers treat as a
        // cancel.
        return datei?.TryGetLocalPath();
    }

    /// <summary>
    /// Dateiauswahl für den Export: PDF, CSV oder XLSX.
    /// </summary>
    public static Task<string> DateiFuerExportAsync(string vorschlag)
        => DateiWaehlenAsync(vorschlag, false);

    public static async Task ExportPdfOnlyAsync(string vorschlag, Action<string> drucken)
    {
        string dateiname = await DateiWaehlenAsync(vorschlag, nurPdf: true);
        if (dateiname == null) return;

        try
        {
            // A test run also goes through the print callback; only opening the viewer is skipped,
            // since a viewer window would block an automated run.
            drucken(dateiname);
            // Im Test den PDF-Betrachter nicht öffnen.
            if (!ImTest)
                Util.OpenPdfWithDefaultViewer(dateiname);
        }
        catch (Exception e)
        {
            // Errors from printing or from starting the viewer are shown to the user instead of
            // being passed to the caller.
            await Dialog.ZeigeAsync(e.Message);
        }
    }

    public static async Task ExportMultiFormatAsync(string vorschlag, Func<string, bool> exportieren)
    {
        string dateiname = await DateiWaehlenAsync(vorschlag, false);
        if (dateiname == null) return;

        // The callback reports success as a bool; "{0}" in the message text is replaced by the
        // chosen path.
        await Dialog.ZeigeAsync((exportieren(dateiname)
            ? Ausgabetexte.ExportDone
            : Ausgabetexte.ExportFailed).Replace("{0}", dateiname), Ausgabetexte.Export);
    }

    /// <summary>
    /// Speichert eine Zeilenliste als CSV oder XLSX.
    /// </summary>
    /// <param name="zeilen">Zeilen der Ausgabe.</param>
    /// <param name="startOrdner">Ordner im Dateidialog; null = kein vorgegebener Ordner.</param>
    public static async Task ExportCsvOrXlsxAsync(List<string> zeilen, string startOrdner = null)
    {
        FilePickerFileType[] typen =
        {
            new FilePickerFileType("CSV") { Patterns = new[] { "*.csv" } },
            new FilePickerFileType("Excel") { Patterns = new[] { "*.xlsx" } }
        };
        string dateiname = await DateiWaehlenAsync(null, typen, "csv", startOrdner);
        if (dateiname == null)
            return;

        // The format comes only from the file's ending (case is ignored), so any name that does
        // not end in ".xlsx" is written as CSV.
        bool ok = dateiname.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase)
            ? ImportExport.ExportXlsx(zeilen, dateiname)
            : ImportExport.ExportCsv(zeilen, dateiname);
        await Dialog.ZeigeAsync((ok ? Ausgabetexte.ExportDone : Ausgabetexte.ExportFailed)
            .Replace("{0}", dateiname), Ausgabetexte.Export);
    }

    /// <summary>
    /// Textdatei mit einem einzelnen Dateityp speichern.
    /// </summary>
    public static async Task<bool> ExportTextFileAsync(string typ, string muster, List<string> zeilen)
    {
        FilePickerFileType[] typen = { new FilePickerFileType(typ) { Patterns = new[] { muster } } };
        // The default extension comes from the pattern, e.g. "*.txt" becomes "txt".
        string dateiname = await DateiWaehlenAsync(null, typen, muster.TrimStart('*', '.'));
        // The && ensures nothing is written after a cancel, and the method then returns false.
        return dateiname != null && FileUtilities.SaveTextFile(dateiname, zeilen);
    }

    /// <summary>
    /// PNG-Ressource als Byte-Array.
    /// </summary>
    public static byte[] RessourcePng(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;

        // A single leading underscore is dropped from the name, so "_Logo" and "Logo" load the
        // same asset.
        string basis = name.StartsWith('_') ? name[1..] : name;
        var uri = new Uri($"avares://ObsaTra.Desktop/TaltanorResources/{basis}.png");
        // A missing asset gives null instead of an exception.
        if (!Avalonia.Platform.AssetLoader.Exists(uri))
            return null;

        using Stream assetStrom = Avalonia.Platform.AssetLoader.Open(uri);
        using var mem = new MemoryStream();
        assetStrom.CopyTo(mem);
        return mem.ToArray();
    }
}
