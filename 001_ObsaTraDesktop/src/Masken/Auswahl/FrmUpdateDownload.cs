/*
 * Opens a small window that starts downloading an update as soon as it is shown, and LadenAsync
 * returns the resulting file path. The file is downloaded into a "laden.tmp" subfolder of the
 * target folder, then moved into the target folder, and the subfolder is deleted. The Cancel
 * button and an attempt to close the window both cancel the shared token while a download runs. In
 * that case closing is refused until LadenImFensterAsync finishes and closes the window itself.
 * DownloadedFile stays null after a cancel or an error, and an error is shown in a dialog first.
 */
using System;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Model.Update;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    /// <summary>Update-Download laden: ein Fenster mit Statuszeile, Fortschrittsbalken und
    /// Abbrechen-Knopf; nach dem Herunterladen liegt die Datei im Zielordner,
    /// ihr Pfad ist über <see cref="DownloadedFile"/> zugreifbar.</summary>
    public sealed partial class FrmUpdateDownload
    {
        private readonly UpdateInfo updateInfo;
        private readonly string targetFolder;
        /// <summary>
        /// This one token source is shared by the Cancel button, the Closing handler and the
        /// download. It is disposed at the end of LadenImFensterAsync.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource cancellation = new();
        /// <summary>
        /// True from the start of LadenImFensterAsync until its catch blocks are done. While it is
        /// true, closing the window is turned into a cancellation.
        /// </summary>
        private bool downloadRunning;

        public Window Fenster { get; }
        public TextBlock LblStatus { get; }
        public ProgressBar PrgDownload { get; }
        public Button BtnCancel;

        /// <summary>Pfad der heruntergeladenen Datei; null beim Abbruch oder nach einem Fehler.</summary>
        public string? DownloadedFile { get; private set; }

        private FrmUpdateDownload(UpdateInfo info, string ziel)
        {
            updateInfo = info;
            targetFolder = ziel;
            Fenster = ImportTabelle.Fenster(Ausgabetexte.UpdateFound, 424, 121, false);
            Fenster.CanMinimize = false;
            Fenster.CanMaximize = false;
            // The "{0}" placeholder is replaced with the version, or with an empty string when
            // Version is null.
            LblStatus = new TextBlock
            {
                Text = Ausgabetexte.UpdateDownloading.Replace("{0}", info.Version?.ToString() ?? string.Empty),
                Width = 400, Height = 32, TextWrapping = TextWrapping.Wrap,
            };
            // The bar stays indeterminate until ShowProgress receives its first value.
            PrgDownload = new ProgressBar
            {
                Width = 397, Height = 23,
                IsIndeterminate = true, Minimum = 0, Maximum = 100,
            };
            BtnCancel = new Button
            {
                Content = Ausgabetexte.Cancel, Width = 75, Height = 23, Padding = new Avalonia.Thickness(0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            var content = new Canvas();
            Platz(content, LblStatus, 12, 13);
            Platz(content, PrgDownload, 15, 52);
            Platz(content, BtnCancel, 337, 86);
            Fenster.Content = content;

            // Cancel only requests the stop; the window closes once DownloadAsync gives up and
            // LadenImFensterAsync reaches Fenster.Close. Disabling the button marks that the
            // request was made.
            BtnCancel.Click += (_, _) =>
            {
                BtnCancel.IsEnabled = false;
                cancellation.Cancel();
            };
            Fenster.Closing += (_, e) =>
            {
                if (downloadRunning) // Download läuft – abbrechen statt schließen
                {
                    // Keeps the window open; it closes later from LadenImFensterAsync, after
                    // downloadRunning has been reset.
                    e.Cancel = true;
                    BtnCancel.IsEnabled = false;
                    cancellation.Cancel();
                }
            };
            // The download starts only when the window opens, so LadenAsync needs nothing else to
            // begin it.
            Fenster.Opened += async (_, _) => await LadenImFensterAsync();
        }

        private static void Platz(Canvas c, Control k, double x, double y)
        {
            Canvas.SetLeft(k, x);
            Canvas.SetTop(k, y);
            c.Children.Add(k);
        }

        /// <summary>Lädt das Update im Modal-Fenster; null, wenn der Anwender abbricht
        /// oder das Laden fehlschlägt.</summary>
        public static async System.Threading.Tasks.Task<string?> LadenAsync(UpdateInfo info, string ziel)
        {
            var f = new FrmUpdateDownload(info, ziel);
            await ImportTabelle.ZeigenAsync(f.Fenster);
            return f.DownloadedFile;
        }

        private async System.Threading.Tasks.Task LadenImFensterAsync()
        {
            downloadRunning = true;
            var progress = new Progress<double>(ShowProgress);
            string? fehler = null;
            try
            {
                // Download in einen temporären Unterordner; danach die Datei in den Zielordner
                // verschieben und den temporären Ordner löschen.
                var tmpOrdner = System.IO.Path.Combine(this.targetFolder, "laden.tmp");
                // A leftover temporary folder from an earlier run is removed with its contents, so
                // the download starts in an empty folder.
                if (System.IO.Directory.Exists(tmpOrdner))
                    System.IO.Directory.Delete(tmpOrdner, true);
                var tmp = await updateService.DownloadAsync(updateInfo, tmpOrdner, progress, cancellation.Token);
                // The file keeps its name and moves up one level. For example,
                // <target>/laden.tmp/x.zip becomes <target>/x.zip.
                var ziel = System.IO.Path.Combine(this.targetFolder, System.IO.Path.GetFileName(tmp));
                // overwrite: true replaces an existing file of the same name in the target folder.
                System.IO.File.Move(tmp, ziel, true);
                System.IO.Directory.Delete(tmpOrdner, true);
                // This is set only after the move and the folder deletion succeed. If either step
                // throws, the catch blocks run and DownloadedFile stays null.
                DownloadedFile = ziel;
                Console.WriteLine("Update: geladen nach " + DownloadedFile);
            }
            catch (OperationCanceledException)
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, "Update: Laden vom Anwender abgebrochen.");
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR, "Update: Laden fehlgeschlagen: " + ex.Message);
                fehler = ex.Message;
            }
            // Reset before Close so the Closing handler no longer cancels the close.
            downloadRunning = false;
            // The error dialog is awaited before the download window closes.
            if (fehler is not null)
                await Dialog.ZeigeAsync(fehler, Ausgabetexte.UpdateFailed, DialogKnoepfe.Ok);
            Fenster.Close();
            cancellation.Dispose();
        }

        private void ShowProgress(double value)
        {
            // Mit dem ersten Fortschrittswert wird der Balken bestimmt.
            PrgDownload.IsIndeterminate = false;
            // The reported value is a fraction that is scaled to percent and clamped to 0–100. For
            // example, 0.375 gives 37.5, 1.2 gives 100 and -0.1 gives 0.
            PrgDownload.Value = Math.Max(0, Math.Min(100, value * 100));
        }

        /// <summary>
        /// One static UpdateService instance serves every download window.
        /// </summary>
        private static readonly UpdateService updateService = new();
    }
}
