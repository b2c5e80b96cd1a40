/*
 * Shows an Avalonia wait window that runs one transfer job, chosen by the PleaseWaitJob given to
 * the constructor. The caller first calls the matching Set… method, which stores the job's
 * parameters, the window title and the texts for success and failure, and then awaits ZeigeAsync.
 * When the window opens, an optional one-shot Automatik hook runs first; PleaseWaitForm_ShownAsync
 * then dispatches to the job method. That method checks its preconditions, starts the moving bar
 * and a background thread. The thread reports through ResultCallback into a volatile string, which
 * a 100 ms DispatcherTimer polls on the UI thread to swap the bar for the result panel and set
 * Ergebnis.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Client;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    /// <summary>
    /// Wartefenster mit Fortschrittsbalken, das die Datenübertragung
    /// (Firmware-Update, Daten laden/senden, Log-Versand) abwickelt. Die
    /// Übertragungslogik selbst liegt in den <c>Thread_*</c>-Klassen des
    /// Model-Projekts.
    /// </summary>
    public sealed partial class PleaseWaitForm
    {
        /// <summary>
        /// Wird, falls gesetzt, beim Öffnen des Fensters einmalig vor dem
        /// Start des Ablaufs aufgerufen und danach zurückgesetzt.
        /// </summary>
        public static Func<PleaseWaitForm, Task>? Automatik { get; set; }
        public Button BtnDone;

        public Window Fenster { get; }

        public TextBlock LblInfo { get; }

        public Border PnlInfo { get; }

        public Border PnlPleaseWait { get; }

        private readonly PleaseWaitJob pleaseWaitJob;
        /// <summary>
        /// Small magenta block inside the black bar; PleaseWaitTimer_Tick moves it by rewriting its
        /// left margin.
        /// </summary>
        private readonly Border pnlPleaseWaitPos;
        private readonly Border infoRahmen;
        private readonly DispatcherTimer pleaseWaitTimer;
        private readonly DispatcherTimer transferCheckTimer;

        /// <summary>
        /// Direction of the block and its position on a 0 to 100 scale; the block bounces between
        /// both ends.
        /// </summary>
        private bool pleaseWaitToRight = true;
        private int pleaseWaitCounter;

        /// <summary>
        /// Readonly and initialized to true, so every download passes true to Thread_DOWNLOAD_DATA.
        /// </summary>
        private readonly bool downloadIncJournals = true;

        /// <summary>
        /// Texts shown by TransferCheckTimer_Tick; they are filled only by the Set… methods, so the
        /// caller must call one before the window opens.
        /// </summary>
        private string messageIfDone;
        private string messageIfError;

        /// <summary>
        /// Keeps its default value until ShowStartError or TransferCheckTimer_Tick assigns Fehler
        /// or Ok; a window closed after a failed MD5 check returns that default.
        /// </summary>
        private BitteWartenErgebnis dialogResult;

        // Erlaubt das Schliessen des Fensters; ohne diese Freigabe wird jedes
        // Schliessen (X-Knopf, Alt+F4) unterdrueckt.
        private bool schliessenErlaubt;

        // Ergebnis des Uebertragungs-Threads ("Done" oder "Error", null = laeuft
        // noch); vom Thread gesetzt, von TransferCheckTimer_Tick abgefragt.
        private volatile string threadErgebnis;

        // Parameter fuer den Firmware-Update-Ablauf.
        private bool updateHX2;
        private string autoUpdateFile;
        private string autoUpdateFileMd5;
        private string autoUpdateIP;
        private int autoUpdateModulNr;
        private bool autoUpdateDirect;

        // IP-Adresse fuer den Daten-Upload (PleaseWaitJob.UPLOAD_DATA).
        private string uploadToIp;
        // IP-Adresse fuer den Daten-Download (PleaseWaitJob.DOWNLOAD_DATA).
        private string downloadFromIp;

        // FTP-Log-Versand (PleaseWaitJob.UPLOAD_FTP_LOG).
        private string uploadFtpLog;
        private string uploadFileName;

        /// <summary>
        /// Liefert das Ergebnis des Ablaufs; wird nach <see cref="ZeigeAsync"/>
        /// ausgewertet.
        /// </summary>
        public BitteWartenErgebnis Ergebnis => dialogResult;

        /// <summary>
        /// Builds the whole layout in code: a hidden black progress bar with the moving block, and
        /// a hidden info panel holding the message and the OK button, then wires the two timers and
        /// the window events.
        /// </summary>
        public PleaseWaitForm(PleaseWaitJob job)
        {
            pleaseWaitJob = job;

            Fenster = ImportTabelle.Fenster(
                V2Texte.AP_BitteWarten, 704, 130,
                false);
            Fenster.Background = new SolidColorBrush(
                Avalonia.Media.Color.FromRgb(0xe1, 0xe1, 0xe1));
            Fenster.CanMinimize = false;
            Fenster.CanMaximize = false;

            pnlPleaseWaitPos = new Border
            {
                Width = 23d,
                Height = 37d,
                Background = new SolidColorBrush(
                    Avalonia.Media.Color.FromRgb(0xc0, 0x00, 0xc0)),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
                Margin = new Thickness(3d, 3d, 0d, 0d),
            };

            // With the 660 px width and the 23 px block, each step of the counter moves the block
            // (660 − 23) / 100 = 6.37 px.
            PnlPleaseWait = new Border
            {
                Height = 43d,
                Background = Brushes.Black,
                Margin = new Thickness(16d, 12d, 0d, 0d),
                Width = 660d,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
                IsVisible = false,
                Child = new Panel { Children = { pnlPleaseWaitPos } },
            };

            LblInfo = new TextBlock
            {
                Text = "lblInfo",
                FontSize = 16d,
                TextAlignment = Avalonia.Media.TextAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            };

            infoRahmen = new Border
            {
                Height = 43d,
                Margin = new Thickness(0d, 10d, 0d, 0d),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
                Child = LblInfo,
            };

            // btnDone (OK-Knopf): wird erst mit PnlInfo sichtbar.
            BtnDone = ImportTabelle.Knopf(
                Ausgabetexte.Ok, "Ok_On_32px", 95, 41, 32);
            BtnDone.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right;
            BtnDone.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Bottom;
            BtnDone.Margin = new Thickness(0d, 0d, 12d, 12d);

            PnlInfo = new Border
            {
                Margin = new Thickness(16d, 5d, 18d, 0d),
                IsVisible = false,
                Child = new Panel { Children = { infoRahmen, BtnDone } },
            };

            // Both panels sit in the same Panel and overlap, so only their visibility decides
            // whether the bar or the result is shown.
            Fenster.Content = new Panel { Children = { PnlPleaseWait, PnlInfo } };

            // 10 ms per step and 100 steps per direction give one sweep in roughly a second, as
            // far as the timer resolution allows.
            pleaseWaitTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(10d) };
            pleaseWaitTimer.Tick += (_, _) => PleaseWaitTimer_Tick();
            // Polls the result written by the background thread, because the thread never touches
            // the controls itself.
            transferCheckTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100d) };
            transferCheckTimer.Tick += (_, _) => TransferCheckTimer_Tick();

            BtnDone.Click += (_, _) =>
            {
                // The flag must be set before Close, or the Closing handler cancels the close.
                schliessenErlaubt = true;
                Fenster.Close();
            };

            // Ohne Freigabe ueber den OK-Knopf laesst sich das Fenster nicht schliessen.
            Fenster.Closing += (_, e) =>
            {
                if (!schliessenErlaubt)
                {
                    e.Cancel = true;
                }
            };

            // Only the timers are stopped here; the background thread is not touched and may still
            // call ResultCallback, which then has no visible effect.
            Fenster.Closed += (_, _) =>
            {
                pleaseWaitTimer.Stop();
                transferCheckTimer.Stop();
            };

            Fenster.Opened += async (_, _) =>
            {
                // The hook is copied and cleared before it is awaited, so it runs for one window
                // only, even if the hook itself opens another PleaseWaitForm.
                var automatik = Automatik;
                if (automatik != null)
                {
                    Automatik = null;
                    await automatik(this);
                }

                // Runs after the hook has finished, so the hook can prepare the window before the
                // job starts.
                await PleaseWaitForm_ShownAsync();
            };
        }

        /// <summary>
        /// Zeigt das Fenster und liefert nach dem Schliessen das Ergebnis zurück.
        /// </summary>
        public async Task<BitteWartenErgebnis> ZeigeAsync()
        {
            // Awaits until the window is closed; dialogResult is read afterwards, so the returned
            // value is the last one set.
            await ImportTabelle.ZeigenAsync(Fenster);
            return dialogResult;
        }

        /// <summary>
        /// Hinterlegt die Parameter des Firmware-Update-Ablaufs, bevor das
        /// Fenster gezeigt wird, und setzt Titel und Meldungstexte.
        /// </summary>
        internal void SetAutoUpdateParm(
            bool actUpdateHX2, string? actUpdateFile, string? actUpdateFileMd5,
            string actIP, int actModulNr, bool actDirectUpdate)
        {
            updateHX2 = actUpdateHX2;
            autoUpdateFile = actUpdateFile;
            autoUpdateFileMd5 = actUpdateFileMd5;
            autoUpdateIP = actIP;
            autoUpdateModulNr = actModulNr;
            autoUpdateDirect = actDirectUpdate;
            // For HX2 the title reuses the success text; otherwise the file name replaces the {0}
            // placeholder.
            Fenster.Title = updateHX2
                ? Ausgabetexte.UploadDone
                : Ausgabetexte.SendAutoUpdateFile.Replace("{0}", actUpdateFile!);
            messageIfError = Ausgabetexte.DataTransferError;
            messageIfDone = Ausgabetexte.UploadDone;
        }

        /// <summary>
        /// Hinterlegt die IP-Adresse für den Daten-Upload
        /// (PleaseWaitJob.UPLOAD_DATA), bevor das Fenster gezeigt wird.
        /// </summary>
        internal void SetUploadObsatraParm(string actIP)
        {
            uploadToIp = actIP;
            messageIfDone = Ausgabetexte.ConfigDataSendToObsatra.Replace("{0}", actIP);
            messageIfError = Ausgabetexte.ConfigDataSendToObsatraError.Replace("{0}", actIP);
            Fenster.Title = Ausgabetexte.UploadData + " " + actIP;
        }

        /// <summary>
        /// Hinterlegt Dateiname und Log für den FTP-Versand
        /// (PleaseWaitJob.UPLOAD_FTP_LOG), bevor das Fenster gezeigt wird.
        /// </summary>
        internal void SetUploadFtpLog(string? fileName, string ftpLog)
        {
            uploadFileName = fileName;
            uploadFtpLog = ftpLog;
            messageIfDone = Ausgabetexte.Upload + " via FTP " + Ausgabetexte.Ok;
            messageIfError = Ausgabetexte.Upload + " via FTP " + Ausgabetexte.Error;
            Fenster.Title = Ausgabetexte.UploadLog;
        }

        /// <summary>
        /// Hinterlegt die IP-Adresse für den Daten-Download
        /// (PleaseWaitJob.DOWNLOAD_DATA), bevor das Fenster gezeigt wird, und
        /// setzt Titel und Meldungstexte.
        /// </summary>
        internal void SetDownloadDataParm(string actIP)
        {
            downloadFromIp = actIP;
            messageIfDone = Ausgabetexte.ConfigDataDownloadedFromObsatra
                .Replace("{0}", downloadFromIp);
            messageIfError = Ausgabetexte.ConfigDataDownloadedFromObsatraError
                .Replace("{0}", downloadFromIp);
            Fenster.Title = Ausgabetexte.DownloadData.Replace("{0}", downloadFromIp);
        }

        /// <summary>
        /// Called on the background thread. The volatile field makes the value visible to the
        /// UI-thread timer, and a later call simply overwrites an earlier one.
        /// </summary>
        internal void ResultCallback(bool success)
        {
            threadErgebnis = success ? "Done" : "Error";
        }

        // Rueckfrage bei abweichender Seriennummer; laeuft im Uebertragungs-Thread
        // und gibt true bei Bestaetigung zurueck.
        private bool ConfirmSerialNumberMismatch(string deviceIp, string deviceSerial, string configSerial)
        {
            // The format arguments are passed in the order device serial, device IP, configuration
            // serial, so the placeholders in the resource text must follow that order.
            var text = string.Format(
                V2Texte.AP_SeriennummerAnders,
                deviceSerial, deviceIp, configSerial);
            // Blocks the worker thread until the user answers; only the OK button allows the
            // upload to go on.
            return AufUiWarten(() => Dialog.ZeigeAsync(text,
                Ausgabetexte.DataChanged,
                DialogKnoepfe.OkAbbrechen)) == DialogErgebnis.Ok;
        }

        // Zeigt eine Mitteilung des Uebertragungs-Threads auf der Oberflaeche.
        private void ShowThreadNotice(ObsatraThreadNotice notice, string details)
        {
            // Notice values without a case here are ignored.
            switch (notice)
            {
                case ObsatraThreadNotice.SELFSERVICE_PASSWORDS_RESET:
                    AufUiWarten(() => Dialog.ZeigeAsync(
                        V2Texte.AP_SelfserviceZurueckgesetzt,
                        Ausgabetexte.MessageType_WARNING,
                        DialogKnoepfe.Ok));
                    break;
                case ObsatraThreadNotice.UPLOAD_EXCEPTION:
                    AufUiWarten(() => Dialog.ZeigeAsync(details, "",
                        DialogKnoepfe.Ok));
                    break;
            }
        }

        // Fuehrt eine Dialogfrage aus dem Uebertragungs-Thread auf dem UI-Thread
        // aus und wartet auf das Ergebnis.
        private static DialogErgebnis AufUiWarten(Func<Task<DialogErgebnis>> frage)
        {
            // On the UI thread, GetResult would block the dispatcher while it waits for work
            // queued to that same dispatcher, so the dialog could never run.
            if (Dispatcher.UIThread.CheckAccess())
            {
                throw new InvalidOperationException("AufUiWarten nur aus dem Übertragungs-Thread");
            }

            // InvokeAsync runs the dialog on the UI thread; GetAwaiter().GetResult() holds the
            // worker thread until the dialog's task completes.
            return Dispatcher.UIThread.InvokeAsync(frage).GetAwaiter().GetResult();
        }

        // Zeigt einen Fehler, der den Start des Ablaufs verhindert.
        private void ShowStartError(string text)
        {
            // Unlike TransferCheckTimer_Tick, this runs directly on the UI thread, before any
            // worker thread exists, and shows the message with the OK button so the window can be
            // closed.
            LblInfo.Text = text;
            infoRahmen.Background = Brushes.Red;
            PnlPleaseWait.IsVisible = false;
            pleaseWaitTimer.Stop();
            transferCheckTimer.Stop();
            PnlInfo.IsVisible = true;
            dialogResult = BitteWartenErgebnis.Fehler;
        }

        /// <summary>
        /// Starts the animation. Polling is started only when mitPruefung is true; upload and
        /// download pass false and start polling themselves once their device checks pass.
        /// </summary>
        private void Warten(bool mitPruefung)
        {
            PnlPleaseWait.IsVisible = true;
            pleaseWaitTimer.Start();
            if (mitPruefung)
            {
                transferCheckTimer.Start();
            }
        }

        // Startet die Arbeit in einem Hintergrund-Thread.
        private static void Starte(ThreadStart arbeit, string? name = null)
        {
            // A background thread does not keep the process alive after the application ends.
            var thread = new Thread(arbeit);
            thread.IsBackground = true;
            if (name is not null)
            {
                thread.Name = name;
            }

            thread.Start();
        }

        // Prueft die MD5-Datei und startet den Update-Thread. Gibt true zurueck,
        // wenn der Uebertragungs-Thread gestartet wurde.
        private async Task<bool> UploadObsatraUpdateAsync()
        {
            // The MD5 file is required only for non-HX2 updates; when it is missing, a dialog
            // appears and false makes PleaseWaitForm_ShownAsync close the window without setting a
            // result.
            if (!updateHX2
                && !File.Exists(autoUpdateFileMd5!))
            {
                await Dialog.ZeigeAsync(
                    Ausgabetexte.MissingFile.Replace("{0}", "MD5: " + autoUpdateFile!),
                    Ausgabetexte.Error,
                    DialogKnoepfe.Ok);
                return false;
            }

            Warten(true);
            LblInfo.Text = Ausgabetexte.PleaseWaitAutoUpdate;
            // The method group is used as a ThreadStart, so RunObsatraUpdateAsync runs
            // synchronously on the new thread; its result arrives only through ResultCallback.
            Starte(
                new Thread_UPLOAD_OBSATRA_UPDATE(
                    updateHX2, autoUpdateFile!, autoUpdateFileMd5!, ResultCallback, autoUpdateIP,
                    autoUpdateModulNr, autoUpdateDirect).RunObsatraUpdateAsync,
                "AutoUpdateThread");
            return true;
        }

        /// <summary>
        /// Uses the parameters from SetAutoUpdateParm like UploadObsatraUpdateAsync, but checks no
        /// MD5 file and always starts the thread.
        /// </summary>
        private void UploadObsatraFirmwareUpdate()
        {
            Warten(true);
            LblInfo.Text = Ausgabetexte.PleaseWaitAutoUpdate;
            Starte(
                new Thread_UPLOAD_OBSATRA_FIRMWARE_UPDATE(
                    updateHX2, autoUpdateFile!, ResultCallback, autoUpdateIP,
                    autoUpdateModulNr, autoUpdateDirect).RunObsatraUpdateAsync,
                "AutoUpdateThread");
        }

        private async Task UploadObsatraAsync()
        {
            LblInfo.Text = Ausgabetexte.PleaseWait;

            // An invalid IP stops the job before any network call or thread is started.
            if (!Util.IsValidIp(uploadToIp))
            {
                ShowStartError(Ausgabetexte.InvalidThing
                    .Replace("{0}", Ausgabetexte.IpAdresse));
                return;
            }

            // The bar already moves while the device version is requested, but there is nothing to
            // poll yet.
            Warten(false);

            var main = await ObsaTraClientProzessor.GetMainVersion(uploadToIp);
            // A null result means the device may receive data; any returned text is shown as the
            // start error.
            var deviceError = DataLoaderFactory.Instance.GetTransferError(main, uploadToIp);
            if (deviceError is not null)
            {
                ShowStartError(deviceError);
                return;
            }

            // Polling starts just before the thread, so the result can never be written before the
            // timer runs.
            transferCheckTimer.Start();
            // The confirmation and notice delegates run on the worker thread and reach the UI
            // through AufUiWarten.
            Starte(
                new Thread_UPLOAD_DATA(
                    uploadToIp, ResultCallback, ConfirmSerialNumberMismatch, ShowThreadNotice).RunUploadObsaTra);
        }

        private async Task DownloadDataAsync()
        {
            // Without an API client no download is attempted; the condition is logged and shown as
            // a start error.
            if (ObsaTraClient.ApiClient == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "DownloadDataAsync():" + Ausgabetexte.Offline);
                ShowStartError(Ausgabetexte.Offline);
                return;
            }

            LblInfo.Text = Ausgabetexte.PleaseWait;
            Warten(false);

            var main = await ObsaTraClientProzessor.GetMainVersion(downloadFromIp);
            var fwMajor = DataLoaderFactory.Instance.GetMajorVersion();

            if (fwMajor.Equals(int.MinValue))
            {
                // Keine erkennbare Firmware - Erreichbarkeit allein entscheidet.
                if (!main.IsReachable)
                {
                    ShowStartError(main.GetTransferError(downloadFromIp, int.MinValue));
                    return;
                }
            }
            else
            {
                // With a known firmware version the same device check as for the upload decides
                // whether the download may start.
                var deviceError = DataLoaderFactory.Instance.GetTransferError(main, downloadFromIp);
                if (deviceError is not null)
                {
                    ShowStartError(deviceError);
                    return;
                }
            }

            transferCheckTimer.Start();
            Starte(
                new Thread_DOWNLOAD_DATA(downloadIncJournals, downloadFromIp, ResultCallback)
                    .InstanceMethodAsync);
        }

        /// <summary>
        /// Dispatches on the job from the constructor; any other job value starts nothing, and the
        /// window keeps its initial text.
        /// </summary>
        private async Task PleaseWaitForm_ShownAsync()
        {
            switch (pleaseWaitJob)
            {
                case PleaseWaitJob.UPLOAD_OBSATRA_UPDATE:
                    if (!await UploadObsatraUpdateAsync())
                    {
                        // The start was refused, so closing is allowed and the window closes at
                        // once.
                        schliessenErlaubt = true;
                        Fenster.Close();
                    }
                    break;

                case PleaseWaitJob.UPLOAD_OBSATRA_FIRMWARE_UPDATE:
                    UploadObsatraFirmwareUpdate();
                    break;

                case PleaseWaitJob.UPLOAD_DATA:
                    await UploadObsatraAsync();
                    break;

                case PleaseWaitJob.DOWNLOAD_DATA:
                    await DownloadDataAsync();
                    break;

                case PleaseWaitJob.UPLOAD_FTP_LOG:
                    UploadFtpLog();
                    break;
            }
        }

        // FTP-Log-Versand im Hintergrund-Thread.
        private void UploadFtpLog()
        {
            // Polling starts immediately, because the FTP job has no precondition to check.
            LblInfo.Text = Ausgabetexte.PleaseWait;
            Warten(true);

            Starte(
                new Thread_FTP(
                    uploadFileName, uploadFtpLog, ResultCallback, ShowThreadNotice).InstanceMethodAsync);
        }

        // Bewegt die Laufanzeige im Fortschrittsbalken hin und her.
        private void PleaseWaitTimer_Tick()
        {
            // The margin is computed from the bar's rendered width; for example, at counter 50 and
            // a width of 660 the block sits at 637 / 100 × 50 = 318.5 px.
            pleaseWaitCounter += pleaseWaitToRight ? 1 : -1;
            pnlPleaseWaitPos.Margin = new Thickness(
                (PnlPleaseWait.Bounds.Width - pnlPleaseWaitPos.Width) / 100d * pleaseWaitCounter,
                3d, 0d, 0d);

            // The direction flips only after the counter reaches 100 or 0, so each end position is
            // drawn once before the block turns around.
            if (pleaseWaitCounter >= 100)
            {
                pleaseWaitToRight = false;
            }

            if (pleaseWaitCounter <= 0)
            {
                pleaseWaitToRight = true;
            }
        }

        // Zeigt das Ergebnis des Uebertragungs-Threads im Meldefeld, sobald es
        // vorliegt.
        private void TransferCheckTimer_Tick()
        {
            // Null means the thread is still running, and the tick does nothing; the first Done or
            // Error stops both timers, so later results are ignored.
            if (threadErgebnis == "Done")
            {
                LblInfo.Text = messageIfDone;
                PnlPleaseWait.IsVisible = false;
                pleaseWaitTimer.Stop();
                transferCheckTimer.Stop();
                PnlInfo.IsVisible = true;
                dialogResult = BitteWartenErgebnis.Ok;
                return;
            }

            // Same as the success branch, but the message frame turns red and the result is
            // Fehler.
            if (threadErgebnis == "Error")
            {
                LblInfo.Text = messageIfError;
                infoRahmen.Background = Brushes.Red;
                PnlPleaseWait.IsVisible = false;
                pleaseWaitTimer.Stop();
                transferCheckTimer.Stop();
                PnlInfo.IsVisible = true;
                dialogResult = BitteWartenErgebnis.Fehler;
            }
        }

        // Zustandsbeschreibung des Fensters fuer Tests.
        public string TestZustand() =>
            $"Titel '{Fenster.Title}' Warten={PnlPleaseWait.IsVisible} " +
            $"Info={PnlInfo.IsVisible} Text '{LblInfo.Text}' " +
            $"rot={ReferenceEquals(infoRahmen.Background, Brushes.Red)} " +
            $"Ergebnis={dialogResult}";
    }
}
