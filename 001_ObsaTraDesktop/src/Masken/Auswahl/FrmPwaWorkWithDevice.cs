/*
 * Builds and runs the window for working with one connected device: eight large job buttons in a
 * table over a footer with Back and Disconnect, and the jobs drive a PwaConnection that posts
 * tasks for the device and fetches files from the server. While a job runs, IntiPleaseWaitPanel
 * hides the job's button, swaps a waiting panel with a moving bar and a cancel button into its
 * row, and disables all other buttons. A per-job CancellationTokenSource links the cancel button,
 * AbbrechenWarten and the download helper. In a test run, DateiHolenAsync, AufgabeStellenAsync and
 * the other server calls are replaced with console lines, a configured test file and static test
 * lists. Callers open the window through ZeigeAsync; the Automatik hook and Zustand let a test run
 * drive and inspect it.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Client;
using ObsaTra.Model.PWA;
using ObsaTra.Model.Validater;
using ObsaTra.Model.Tools;
using ObsaTra.Desktop.Menue;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    public sealed partial class FrmPwaWorkWithDevice
    {
        #region Testlauf-Eingriffe

        /// <summary>
        /// Testlauf-Eingriff: wird beim Start des Fensters einmal ausgefuehrt.
        /// Wird nur von <see cref="ZeigeAsync"/> benutzt. Produktion: null.
        /// </summary>
        public static Func<FrmPwaWorkWithDevice, Task> Automatik { get; set; }
        /// <summary>
        /// Public fields filled once in the constructor: the first eight are the job buttons in
        /// table row order 0 to 7, then the cancel button of the waiting panel, then the two footer
        /// buttons.
        /// </summary>
        public Button BtnOpenBackup, BtnPwaUpload, BtnGetSsaConfig, BtnOpenCustomPort, BtnDownloadSsaLogFiles, BtnTaskList, BtnSsaFirmwareUpdate, BtnAppSpecialFunctions, BtnPwaCancelWaiting, BtnClose, BtnCloseConnection;
        /// <summary>
        /// The job button whose row the waiting panel currently occupies, or null while the panel
        /// sits in its zero-height home row; IntiPleaseWaitPanel uses it to decide whether to swap
        /// and which button to swap back.
        /// </summary>
        private Button? _wartenKnopf;

        /// <summary>
        /// Testlauf-Eingriff: Datei, die statt eines Downloads
        /// (<see cref="DateiHolenAsync"/>) "erhalten" wird.
        ///
        /// Der Server existiert im Testlauf nicht. Ohne einen Eingriff hier
        /// koennten die Download-Knoepfe "Backup oeffnen" und "Konfiguration
        /// holen" nicht getestet werden.
        ///
        /// Produktion: null.
        /// </summary>
        public static string TestDownloadDatei { get; set; }
        #endregion

        /// <summary>
        /// The connection every job works through; it also carries the device whose version and id
        /// several jobs read, and the file info that FrmPwaDownload leaves behind.
        /// </summary>
        private readonly PwaConnection _pwaConnection;

        // Das Fenster
        public Window Fenster { get; }

        // Warte-Panel mit Auftragsname, Laufbalken und Abbrechen-Knopf.
        public Border PnlPwaWaiting { get; }
        /// <summary>
        /// Shows the text of the running job's button, copied there by IntiPleaseWaitPanel.
        /// </summary>
        public TextBlock LblActPwaJob { get; }

        // Zeile der Tabelle, in der das Warte-Panel liegt.
        private const int WarteZeile = 8;

        /// <summary>
        /// Eight job rows plus the zero-height waiting row; IntiPleaseWaitPanel moves controls
        /// between these rows.
        /// </summary>
        private readonly Grid      _tabelle;
        private readonly Border    _pnlPleaseWait;
        private readonly Border    _pnlPleaseWaitPos;
        /// <summary>
        /// Moves the bar every 10 ms while a job runs; started and stopped through
        /// IntiPleaseWaitPanel, and also stopped when the window closes.
        /// </summary>
        private readonly DispatcherTimer _pleaseWaitTimer;
        /// <summary>
        /// Bar position in percent (0 to 100) and its direction; both keep their values between
        /// jobs, so a new job resumes the bar where the last one left it.
        /// </summary>
        private bool               _pleaseWaitToRight = true;
        private int                _pleaseWaitCounter;

        // Abbruch des laufenden Auftrags.
        private System.Threading.CancellationTokenSource _cancellationTokenSource;

        // Wird nach einem erfolgreichen Auftrag aufgerufen (z.B. Konfiguration übernehmen).
        public Func<Task> PwaWorkEvent { get; set; }


        // Das Fenster anzeigen und funktionieren lassen.
        public static async Task ZeigeAsync(PwaConnection pwaConnection, Func<Task> pwaWorkEvent)
        {
            // PwaWorkEvent is set before the window shows, so the jobs that finish a download can
            // call it.
            var fenster = new FrmPwaWorkWithDevice(pwaConnection) { PwaWorkEvent = pwaWorkEvent };
            if (Automatik != null)
            {
                // The hook is read and cleared before the window opens, so it runs for this one
                // window only; later windows open without it unless it is set again. Attached to
                // Opened, it runs once the controls exist and are shown.
                var starter = Automatik;
                Automatik = null;
                fenster.Fenster.Opened += (_, _) => starter(fenster);
            }
            await ImportTabelle.ZeigenAsync(fenster.Fenster);
        }


        // Konstruktor
        private FrmPwaWorkWithDevice(PwaConnection pwaConnection)
        {
            _pwaConnection = pwaConnection;

            // ImportTabelle.Fenster creates the window; minimize and maximize are switched off,
            // and the table inside has a fixed size of 373 by 437.
            Fenster = ImportTabelle.Fenster("", 379, 507, false);
            Fenster.Background = Uebertragung.MaskenFlaeche;
            Fenster.CanMinimize = false;
            Fenster.CanMaximize = false;
            Fenster.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Each job button gets only its symbol here; TranslateComponent fills in the text
            // later, and Text reads it back from the grid's TextBlock. The row is set by Tabelle,
            // not by this order.
            BtnOpenBackup          = Gross("OpenBackup_On_32px");
            BtnPwaUpload           = Gross("UploadConfiguration_On_32px");
            BtnGetSsaConfig        = Gross("LoadConfiguration_On_32px");
            BtnOpenCustomPort      = Gross("RemoteControl_On_32px");
            BtnDownloadSsaLogFiles = Gross("DownloadLogs_On_32px");
            BtnTaskList            = Gross("ShowTasks_On_32px");
            BtnSsaFirmwareUpdate   = Gross("UpdateFirmware_On_32px");
            BtnAppSpecialFunctions = Gross("SpecialFunctions_On_32px");
            LblActPwaJob           = new TextBlock { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };

            // Blauer Laufbalken im Warte-Panel "PnlPwaWaiting".
            _pnlPleaseWaitPos = new Border { Width = 23, Height = 16, Background = Brushes.Blue };
            // ClipToBounds hides any part of the bar that lies outside the canvas.
            var pnlPleaseWaitCanvas = new Canvas { ClipToBounds = true };
            Canvas.SetTop(_pnlPleaseWaitPos, 1);
            Canvas.SetLeft(_pnlPleaseWaitPos, 30);
            pnlPleaseWaitCanvas.Children.Add(_pnlPleaseWaitPos);
            _pnlPleaseWait = new Border
            {
                Height = 19,
                Margin = new Thickness(3, 0, 3, 3),
                VerticalAlignment = VerticalAlignment.Bottom,
                Background = new SolidColorBrush(Color.FromRgb(105, 105, 105)),
                Child = pnlPleaseWaitCanvas,
            };

            // Cancel button of the waiting panel; its click cancels the current job's token
            // source.
            BtnPwaCancelWaiting = new Button
            {
                Width = 34,
                Height = 19,
                Margin = new Thickness(3, 0, 3, 3),
                Padding = new Thickness(0),
                MinHeight = 0,
                Classes = { "taltanorKnopf" },
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Content = new Image { Width = 16, Height = 16, Source = TaltanorBilder.Hole("Cancel_On_16px") },
            };

            // Waiting panel layout: the label spans both columns in the top row; the bar strip
            // fills the left and the 40-wide cancel column the right of the bottom row.
            var pwaWaiting = new Grid { ColumnDefinitions = new ColumnDefinitions("*,40"), RowDefinitions = new RowDefinitions("*,*") };
            Grid.SetColumnSpan(LblActPwaJob, 2);
            pwaWaiting.Children.Add(LblActPwaJob);
            Grid.SetRow(_pnlPleaseWait, 1);
            pwaWaiting.Children.Add(_pnlPleaseWait);
            Grid.SetRow(BtnPwaCancelWaiting, 1); Grid.SetColumn(BtnPwaCancelWaiting, 1);
            pwaWaiting.Children.Add(BtnPwaCancelWaiting);

            // Starts hidden; IntiPleaseWaitPanel shows it and moves it into the running job's row.
            PnlPwaWaiting = new Border
            {
                Child = pwaWaiting,
                Margin = new Thickness(3),
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Color.FromRgb(160, 160, 160)),
                IsVisible = false,
            };

            // Tabelle: acht Knopfzeilen, die letzte Zeile (Höhe 0) hält das Warte-Panel.
            _tabelle = new Grid { Width = 373, Height = 437, RowDefinitions = new RowDefinitions("*,*,*,*,*,*,*,*,0") };
            // Rows 0 to 7 in this order; Zustand reports these rows, and IntiPleaseWaitPanel swaps
            // one of them with row 8 while a job runs.
            Tabelle(BtnOpenBackup, 0);
            Tabelle(BtnPwaUpload, 1);
            Tabelle(BtnGetSsaConfig, 2);
            Tabelle(BtnOpenCustomPort, 3);
            Tabelle(BtnDownloadSsaLogFiles, 4);
            Tabelle(BtnTaskList, 5);
            Tabelle(BtnSsaFirmwareUpdate, 6);
            Tabelle(BtnAppSpecialFunctions, 7);
            // Row 8 has height 0, so the panel takes no space while it stays there.
            Tabelle(PnlPwaWaiting, WarteZeile);

            // Fußleiste mit Zurück- und Trennen-Knopf.
            BtnClose = Uebertragung.Knopf("", "Back_32px", 105, 40, 32, false);
            // The texts of both footer buttons come from TranslateComponent.
            BtnCloseConnection = KnopfBildRechts("Disconnect_On_32px", 175, 40);
            var fuss = new Canvas { Height = 51, Background = Uebertragung.FussFlaeche };
            Uebertragung.Setze(fuss, BtnClose, 4, 6);
            Uebertragung.Setze(fuss, BtnCloseConnection, 191, 6);

            // dock
            var oben = new Canvas();
            // The canvas holds the fixed-size table at 0,0; added last to the DockPanel, it fills
            // the space above the footer.
            Uebertragung.Setze(oben, _tabelle, 0, 0);

            var dock = new DockPanel { Margin = new Thickness(4, 0, 4, 4) };
            DockPanel.SetDock(fuss, Dock.Bottom);
            dock.Children.Add(fuss);
            dock.Children.Add(oben);
            Fenster.Content = dock;

            // Upload needs an open data loader and stays grey without one; IntiPleaseWaitPanel
            // repeats this check whenever it re-enables the buttons.
            BtnPwaUpload.IsEnabled = DataLoaderFactory.Instance.GetDataLoader() != null;
            // Texts first, then visibility, which hides the remote button for devices below 61.0.3
            // unless the user is at development level.
            TranslateComponent();
            SetComponentVisible();

            // Created after the layout; it does nothing until IntiPleaseWaitPanel starts it.
            _pleaseWaitTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(10) };
            _pleaseWaitTimer.Tick += (_, _) => PleaseWaitTimer_Tick();

            Fenster.Closed += (_, _) =>
            {
                // Stops the bar when the window closes during a job, so no tick moves it
                // afterwards.
                _pleaseWaitTimer.Stop();
            };

            // Events Button click
            BtnOpenBackup.Click              += async(_, _) => await BtnOpenBackup_ClickAsync();
            BtnGetSsaConfig.Click            += async(_, _) => await BtnGetSsaConfig_ClickAsync();
            BtnPwaUpload.Click               += async(_, _) => await BtnPwaUpload_ClickAsync();
            BtnOpenCustomPort.Click          += async(_, _) => await BtnOpenTunnel_ClickAsync();
            BtnDownloadSsaLogFiles.Click     += async(_, _) => await BtnDownloadSsaLogFiles_ClickAsync();
            BtnTaskList.Click                += async(_, _) => await BtnTaskList_ClickAsync();
            BtnSsaFirmwareUpdate.Click       += async(_, _) => await BtnSsaFirmwareUpdate_ClickAsync();
            BtnAppSpecialFunctions.Click     += async(_, _) => await BtnAppSpecialFunctions_ClickAsync();
            // The null-conditional makes the click do nothing while no token source exists:
            // between jobs, and during special functions, which never create one.
            BtnPwaCancelWaiting.Click        += (_, _) => _cancellationTokenSource?.Cancel();
            BtnClose.Click                   += (_, _) => Fenster.Close();
            // Disconnect closes the connection and then the window.
            BtnCloseConnection.Click         += (_, _) => BtnCloseConnection_Click();
        }

        // Großer Knopf der Tabelle: Text links, 32px-Symbol rechts.
        private static Button Gross(string bild)
        {
            // Column 0 holds the wrapping text and column 1 the 32-pixel symbol; the text must
            // stay the first TextBlock in the grid, because Text reads the first one.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            grid.Children.Add(new TextBlock { VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.Wrap });
            var symbol = new Image { Width = 32, Height = 32, Source = TaltanorBilder.Hole(bild) };
            Grid.SetColumn(symbol, 1);
            grid.Children.Add(symbol);
            return new Button
            {
                Content = grid, Margin = new Thickness(3), Padding = new Thickness(4, 2),
                MinHeight = 0, Classes = { "taltanorKnopf" },
                HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch,
            };
        }

        // Setzt den Button in die Reihe z und trägt ihn in die Tabelle.
        private void Tabelle(Control c, int z)
        {
            Grid.SetRow(c, z);
            _tabelle.Children.Add(c);
        }

        // Fußknopf mit Symbol rechts.
        private static Button KnopfBildRechts(string bild, double breite, double hoehe)
        {
            // Same layout as Gross, but with a fixed size and no wrapping; the text column holds
            // the TextBlock that Text reads.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            grid.Children.Add(new TextBlock { VerticalAlignment = VerticalAlignment.Center });
            var symbol = new Image { Width = 32, Height = 32, Source = TaltanorBilder.Hole(bild) };
            Grid.SetColumn(symbol, 1);
            grid.Children.Add(symbol);
            return new Button { Width = breite, Height = hoehe, Padding = new Thickness(3, 0), Content = grid,
                Classes = { "taltanorKnopf" }, HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
        }

        // Text eines Buttons: in einem Grid steckt er im TextBlock (nicht als Button.Content).
        private static string Text(Button b) =>
            ((b.Content as Grid)?.Children.OfType<TextBlock>().FirstOrDefault())?.Text;

        // set visibility
        private void SetComponentVisible()
        {
            // Read once here, so a device change while the window is open neither shows nor hides
            // the remote button.
            BtnOpenCustomPort.IsVisible = DeviceSupportsRemotePorts();
            // Puts the waiting row back to height 0 and hides the panel, the state
            // IntiPleaseWaitPanel expects while _wartenKnopf is null.
            _tabelle.RowDefinitions[WarteZeile].Height = new GridLength(0);
            PnlPwaWaiting.IsVisible = false;
        }

        // translate
        private void TranslateComponent()
        {
            FrmPwaCrtTask.SetzeText(BtnOpenBackup,          Ausgabetexte.OpenBackup);
            FrmPwaCrtTask.SetzeText(BtnPwaUpload,           Ausgabetexte.Upload + " " + Ausgabetexte.Configuration);
            FrmPwaCrtTask.SetzeText(BtnGetSsaConfig,        Ausgabetexte.CallForConfigData);
            FrmPwaCrtTask.SetzeText(BtnSsaFirmwareUpdate,   Ausgabetexte.Firmwareversion + " " + Ausgabetexte.Refresh.ToLower());
            FrmPwaCrtTask.SetzeText(BtnDownloadSsaLogFiles, Ausgabetexte.Download + " Logs");
            FrmPwaCrtTask.SetzeText(BtnTaskList,            Ausgabetexte.ShowTaskList);
            FrmPwaCrtTask.SetzeText(BtnOpenCustomPort,      Ausgabetexte.Remotecontrol);
            FrmPwaCrtTask.SetzeText(BtnAppSpecialFunctions, Ausgabetexte.AppSpecialFunctions);
            FrmPwaCrtTask.SetzeText(BtnCloseConnection,     Ausgabetexte.CloseConnection);
            FrmPwaCrtTask.SetzeText(BtnClose, V2Texte.AP_Zurueck);
        }


        #region Hilfen

        // Fernsteuerung ab Softwareversion 61.0.3 oder für die Benutzerstufe 3.
        private bool DeviceSupportsRemotePorts()
        {
            // Without a device there is no remote control, even at development level.
            var d = _pwaConnection.PwaDevice;
            if (d == null) return false;
            // Passes from 61.0.3 on: 62.0.0 and 61.1.0 pass the first two tests, 61.0.3 the third,
            // and 61.0.2 fails all three. A null version part makes its comparisons false.
            bool altVersion = d.SoftwareVersionMajor > 61
                           || (d.SoftwareVersionMajor == 61 && d.SoftwareVersionMinor > 0)
                           || (d.SoftwareVersionMajor == 61 && d.SoftwareVersionMinor == 0 && d.SoftwareVersionVariant >= 3);
            // Below that version, the development login level still unlocks the remote button.
            return altVersion || ObsaTraConfig.Instance.GetLoginLevel() == TaltanorUserLevel.DEVELOPMENT;
        }

        // Interne Hilfsmethoden

        // Name für Backupdatei eindeutig machen.
        private static string AddTimeAndIdToFileName(string fileName, int id)
        {
            // The file name is made unique with the id and the current date and time. For example,
            // "taltanor_configfile.taltanor" with id 42 becomes "taltanor_configfile_42_<date>_<time>.taltanor", with
            // ':' and '/' replaced by '_'. The date and time format follows the current culture.
            return Path.GetFileNameWithoutExtension(fileName) + "_" + id + "_"
                   + (DateTime.Now.ToShortDateString() + "_" + DateTime.Now.ToLongTimeString()).Replace(":", "_").Replace("/", "_")
                   + Path.GetExtension(fileName);
        }

        /// <summary>
        /// Shows (visible true) or hides the waiting panel for the job of jobKnopf. Showing
        /// disables every button, hides the job's button and moves the panel into its row; hiding
        /// re-enables them, Upload only if a data loader exists, and moves the panel back. A null
        /// button changes nothing.
        /// </summary>
        private void IntiPleaseWaitPanel(bool visible, Button jobKnopf)
        {
            if (jobKnopf == null) return;

            // Also set on hide, but then the panel is hidden, so the text matters only in the
            // shown case.
            LblActPwaJob.Text = Text(jobKnopf);
            BtnOpenBackup.IsEnabled          = !visible;
            BtnPwaUpload.IsEnabled           = !visible && DataLoaderFactory.Instance.GetDataLoader() != null;
            BtnGetSsaConfig.IsEnabled        = !visible;
            BtnSsaFirmwareUpdate.IsEnabled   = !visible;
            BtnDownloadSsaLogFiles.IsEnabled = !visible;
            BtnTaskList.IsEnabled            = !visible;
            BtnOpenCustomPort.IsEnabled      = !visible;
            BtnAppSpecialFunctions.IsEnabled = !visible;
            BtnCloseConnection.IsEnabled     = !visible;
            BtnClose.IsEnabled               = !visible;
            PnlPwaWaiting.IsVisible          = visible;
            PnlPwaWaiting.IsEnabled          = visible;
            // The job button is hidden while its row holds the panel; after the swap it sits in
            // the zero-height row 8.
            jobKnopf.IsVisible               = !visible;

            // The bar moves only while the panel is shown.
            if (visible) _pleaseWaitTimer.Start(); else _pleaseWaitTimer.Stop();

            // Returns when the panel is already where the request wants it: shown with a job row
            // held, or hidden at home. Repeated show or hide calls therefore never swap twice.
            if (visible == (_wartenKnopf != null)) return;   // nichts zu tauschen
            // Example: showing for BtnTaskList in row 5 moves the panel from row 8 to row 5 and
            // the button to row 8; the hide call swaps _wartenKnopf (row 8) and the panel (row 5)
            // back, whichever button it is given.
            var andererKnopf = visible ? jobKnopf : _wartenKnopf;   // Knopf, dessen Zeile das Warte-Panel übernimmt bzw. zurückgibt
            int zWartend = Grid.GetRow(PnlPwaWaiting);       // Zeilen von Warte-Panel und Knopf tauschen
            int zAndere  = Grid.GetRow(andererKnopf);
            Grid.SetRow(andererKnopf, zWartend);
            Grid.SetRow(PnlPwaWaiting, zAndere);
            // Remembers the moved button for the hide call.
            _wartenKnopf = visible ? jobKnopf : null;
        }

        private void PleaseWaitTimer_Tick()
        {
            // Steps one percent per tick, so one sweep takes 100 ticks, about one second at 10 ms.
            _pleaseWaitCounter += _pleaseWaitToRight ? 1 : -1;
            // Left is a share of the free width: in a strip 223 wide, the 23-wide bar has 200
            // free, so counter 50 puts it at 100. Before the first layout, Bounds.Width is 0 and
            // the position comes out negative.
            Canvas.SetLeft(_pnlPleaseWaitPos, (_pnlPleaseWait.Bounds.Width - _pnlPleaseWaitPos.Width) / 100.0 * _pleaseWaitCounter);
            // The direction turns at both ends, so the bar swings back and forth.
            if (_pleaseWaitCounter >= 100) _pleaseWaitToRight = false;
            if (_pleaseWaitCounter <= 0) _pleaseWaitToRight = true;
        }

        /// <summary>
        /// Downloads a server file to zielPfad and returns Ausgabetexte.Ok or an error text. It
        /// reads the current token source, so callers must create _cancellationTokenSource first,
        /// as all callers here do.
        /// </summary>
        private async Task<string> DateiHolenAsync(PwaFileInfo info, string zielPfad)
        {
            if (!StartArgumente.TestLauf) return await _pwaConnection.GetFile(info, _cancellationTokenSource.Token, zielPfad);
            // Testlauf-Eingriff auf den Server-Aufruf.
            //
            // Keine Datei eingestellt: "gesperrt".
            if (string.IsNullOrEmpty(TestDownloadDatei))
            {
                // With no test file set, it returns a text other than Ok, so callers take their
                // error path as they would for a refused server.
                Console.WriteLine("GetFile (Testlauf): Server gesperrt, keine Testdatei");
                return "Testlauf: Server gesperrt";
            }
            // Eine Sekunde warten, in der ein Abbruch möglich ist.
            for (int i = 0; i < 10; i++)
            {
                // Ten 100 ms pauses, each followed by a check, let the cancel button end the test
                // download within about 0.1 s by an OperationCanceledException that callers catch.
                await Task.Delay(100);
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            }
            // The target folder may not exist yet; File.Copy overwrites an existing target.
            Directory.CreateDirectory(Path.GetDirectoryName(zielPfad));
            File.Copy(TestDownloadDatei, zielPfad, true);
            // Wie PwaConnection.GetFile: FullPath zeigt danach auf die lokale Datei.
            typeof(PwaConnection).GetProperty("FullPath").SetValue(_pwaConnection, zielPfad);
            Console.WriteLine("GetFile (Testlauf): " + Path.GetFileName(TestDownloadDatei) + " → " + zielPfad);
            // Only this return counts as success, because callers compare the result with
            // Ausgabetexte.Ok.
            return Ausgabetexte.Ok;
        }

        /// <summary>
        /// Posts a task for the device and returns Ausgabetexte.Ok or an error text.
        /// </summary>
        private async Task<string> AufgabeStellenAsync(PwaTask task)
        {
            if (!StartArgumente.TestLauf) return await _pwaConnection.AddTask(task);
            // Testlauf-Eingriff: die Aufgabe wird nur protokolliert.
            Console.WriteLine($"AddTask (Testlauf): {task.Task} '{task.TaskDetail1}' '{task.TaskDetail2}' nicht gesendet");
            // In a test run, success depends on TestDownloadDatei: without a test file the task
            // counts as refused, so callers stop before waiting for a download.
            return string.IsNullOrEmpty(TestDownloadDatei) ? "Testlauf: Server gesperrt" : Ausgabetexte.Ok;
        }

        private void AufraeumenOhneWarten(PwaTask task, PwaFileInfo info)
        {
            if (StartArgumente.TestLauf)
            {
                Console.WriteLine("DeleteTask/DeleteFile (Testlauf): nicht gesendet");
                return;
            }
            // Aufgabe und Datei am Server entfernen, ohne auf das Ergebnis zu warten.
            _pwaConnection.DeleteTask(task);
            _pwaConnection.DeleteFile(info);
        }

        // BtnClick events

        // Alte Sicherung öffnen, danach evtl. PwaWorkEvent (z.B. Konfiguration holen)
        public async Task BtnOpenBackup_ClickAsync()
        {
            // Sicherung in FrmPwaDownload auswählen
            if (await FrmPwaDownload.ZeigeAsync(_pwaConnection) && _pwaConnection.PwaFileInfo != null)
            {
                // FrmPwaDownload left the chosen backup in PwaFileInfo; its name and id are copied
                // into a new CONFIGURATION_BACKUP info for the download.
                string fileName = _pwaConnection.PwaFileInfo.FileName;
                // The panel shows before the token source exists, so a cancel click in between
                // finds null and does nothing.
                IntiPleaseWaitPanel(true, BtnOpenBackup);
                _cancellationTokenSource = new System.Threading.CancellationTokenSource();
                var zielinfo = new PwaFileInfo(FileType.CONFIGURATION_BACKUP)
                {
                    FileName = fileName,
                    FileId   = _pwaConnection.PwaFileInfo.FileId,
                };
                // The finally disposes and clears the token source on every path, so the cancel
                // button and AbbrechenWarten do nothing after the job.
                try
                {
                    // Datei vom Server holen, in Ordner temp speichern.
                    var result = await DateiHolenAsync(zielinfo, Path.Combine(Util.GetTaltanorTmpFolder(), fileName));

                    // Any text other than Ok is an error message from the server call or the test
                    // hook.
                    if (!Ausgabetexte.Ok.Equals(result))
                    {
                        // Each path hides the panel before its dialog, so the buttons are usable
                        // again once the message shows.
                        IntiPleaseWaitPanel(false, BtnOpenBackup);
                        await Dialog.ZeigeAsync(string.Format(V2Texte.AP_FehlerOpenBackup, result), Ausgabetexte.Error, DialogKnoepfe.Ok);
                    }
                    else
                    {
                        // Eventuelle Event nach dem ausgeführtem pwa-Auftrag.
                        if (PwaWorkEvent != null) await PwaWorkEvent();
                        // Raised after PwaWorkEvent, so listeners see the state that the event
                        // left behind.
                        _pwaConnection.PwaConnectionChangedInvoke();

                        IntiPleaseWaitPanel(false, BtnOpenBackup);
                        await FormUtils.ShowInfoAsync(Ausgabetexte.DataLoaded.Replace("{0}", zielinfo.FileName));
                    }
                }
                catch (OperationCanceledException)
                {
                    // A cancel during the download arrives here through the token passed to the
                    // download.
                    IntiPleaseWaitPanel(false, BtnOpenBackup);
                    await Dialog.ZeigeAsync(V2Texte.AP_TaskAbgebrochen, "", DialogKnoepfe.Ok);
                }
                catch (Exception exp)
                {
                    IntiPleaseWaitPanel(false, BtnOpenBackup);
                    await Dialog.ZeigeAsync(string.Format(V2Texte.AP_FehlerOpenBackup, exp.Message), Ausgabetexte.Error, DialogKnoepfe.Ok);
                }
                finally { _cancellationTokenSource?.Dispose(); _cancellationTokenSource = null; }
            }
        }

        // Konfigurationsdaten von Gerät holen, danach evtl. PwaWorkEvent (z.B. Konfiguration öffnen)
        public async Task BtnGetSsaConfig_ClickAsync()
        {
            // The name the device uploads under; it carries the device id and the current time, so
            // it differs per device and call.
            var uploadFileName = AddTimeAndIdToFileName("taltanor_configfile.taltanor", _pwaConnection.PwaDevice.GetId());
            // The task is built from this name, and the file info below uses the same name, which
            // ties the download to this task.
            var task = _pwaConnection.CrtUploadSsaConfigTask(uploadFileName);

            // Aufgabe anzeigen; das Gerät sendet die Konfigurationsdatei an den Server.
            if (await FrmPwaCrtTask.ZeigeAsync(_pwaConnection, task, PwaTaskMode.EXECUTE_NOW))
            {
                // The task is posted only after the user confirms it in FrmPwaCrtTask.
                string result = await AufgabeStellenAsync(task);
                if (Ausgabetexte.Ok.Equals(result))
                {
                    // Waiting starts only once the server has accepted the task; a refused task is
                    // shown as an error without the panel.
                    IntiPleaseWaitPanel(true, BtnGetSsaConfig);
                    var fileInfo = new PwaFileInfo(FileType.TEMP_SSA_CONF)
                    {
                        FileName = uploadFileName
                    };
                    _cancellationTokenSource = new System.Threading.CancellationTokenSource();

                    // Besides disposing the token source, the finally removes the task and the
                    // file on the server after success, error or cancel.
                    try
                    {
                        // Datei in einen eigenen Temp-Ordner holen, Dateiname mit der Geräte-ID.
                        var tempDir = Path.Combine(Util.GetTaltanorTmpFolder(), DataLoaderFactory.Instance.CreateNewTimeStamp());
                        int id      = _pwaConnection.PwaDevice.GetId();
                        // Example: device id 42 gives the file 42_SsaConfig.taltanor inside that
                        // folder.
                        var tmpFile = Path.Combine(tempDir, $"{id}_SsaConfig.taltanor");

                        Directory.CreateDirectory(tempDir);
                        result = await DateiHolenAsync(fileInfo, tmpFile);
                        // The panel is hidden before either message.
                        IntiPleaseWaitPanel(false, BtnGetSsaConfig);
                        if (!Ausgabetexte.Ok.Equals(result))
                        {
                            await FormUtils.ShowErrorAsync(string.Format(V2Texte.AP_FehlerUpload, result));
                        }
                        else
                        {
                            if (PwaWorkEvent != null) await PwaWorkEvent();
                            await FormUtils.ShowInfoAsync(string.Format(V2Texte.AP_TaskErfolgreich, task.Description));
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        IntiPleaseWaitPanel(false, BtnGetSsaConfig);
                        await FormUtils.ShowWarningAsync(string.Format(V2Texte.AP_TaskAbgebrochenName, task.Description));
                    }
                    catch (Exception exp)
                    {
                        IntiPleaseWaitPanel(false, BtnGetSsaConfig);
                        await FormUtils.ShowErrorAsync(string.Format(V2Texte.AP_FehlerUpload, exp.Message));
                    }
                    finally { _cancellationTokenSource?.Dispose(); _cancellationTokenSource = null; AufraeumenOhneWarten(task, fileInfo); }
                }
                else
                {
                    await FormUtils.ShowErrorAsync(result);
                }
            }
            // Raised on every path, including when the user declined the task dialog.
            _pwaConnection.PwaConnectionChangedInvoke();
        }

        // Verbindung mit Gerät schließen.
        public void BtnCloseConnection_Click()
        {
            // Closes the connection before the window; the window's Closed handler then stops the
            // timer.
            _pwaConnection.CloseConnection();
            Fenster.Close();
        }

        // Konfigurationsdaten zu Server upload.
        public async Task BtnPwaUpload_ClickAsync()
        {
            // The data loader holds the configuration to upload; with none, the method returns at
            // the quality check below without a message.
            var loader    = DataLoaderFactory.Instance;
            if (loader.GetDataLoader() != null)
            {
                int loadVersion = loader.GetMajorVersion();
                int devVersion  = _pwaConnection.PwaDevice.SoftwareVersionMajor.Value;
                // Only the major versions must match: loader 61 against device 62 stops with an
                // error naming both, while 61.0.2 against 61.1.0 passes.
                if (loadVersion != devVersion)
                {
                    await FormUtils.ShowErrorAsync(Ausgabetexte.SourceVersionNotEqTargetVersion
                        .Replace("{0}", loadVersion.ToString()).Replace("{1}", devVersion.ToString()));
                    return;
                }
            }

            // Testen Sie die Datenqualität.
            if (loader.GetDataLoader() == null || !await CheckErrorBevoreUploadAsync()) return;

            this.Fenster.Cursor = new Cursor(StandardCursorType.Wait);
            TaltanorMessage retmsg = new TaltanorMessage(MessageType.WARNING, "");
            // Major version as text for the server file name, read before the connections close.
            string dataLoadersMajorVersion = loader.GetDataLoader().GetMajorVersion() + "";
            // The configuration connections stay closed while the data is packed and are reopened
            // in finally on every path.
            loader.CloseKonfigConnections();

            // Configurationsdaten verpacken
            string tmpConfigDataFile = Path.Combine(Util.GetTaltanorAppDateFolder(), loader.CreateNewTimeStamp() + ".taltanor");
            // Records whether the user confirmed the task; a result is reported only then.
            bool gesendet = false;
            try
            {
                // Packed into a temporary file in the app data folder, named with a new time
                // stamp; the finally deletes it again.
                loader.PackTempDataBaseAsNewTarFile(tmpConfigDataFile);

                string md5       = FileUtilities.GetFileHashMD5(tmpConfigDataFile);
                // The server name adds the major version: a stamp S with major 61 gives
                // S.61.taltanor.
                var    fileName2 = Path.GetFileNameWithoutExtension(tmpConfigDataFile) + "." + dataLoadersMajorVersion + ".taltanor";

                // file infos
                PwaFileInfo fileInfo = _pwaConnection.CrtDeployFileInfo(tmpConfigDataFile, fileName2, md5);

                // task info
                PwaTask task = _pwaConnection.CrtDeployTask(-1);

                // Task open dialog
                gesendet = await FrmPwaCrtTask.ZeigeAsync(_pwaConnection, task, PwaTaskMode.DEFAULT_EXECUTE_NOW);
                // Deploys only after confirmation; in a test run nothing is sent and retmsg
                // becomes an ERROR message, so the warning below appears.
                if (gesendet)
                {
                    // Konfiguration an das Gerät senden.
                    if (StartArgumente.TestLauf)
                    {
                        // Im Testlauf nur protokollieren.
                        Console.WriteLine($"DeployConfig (Testlauf): {fileName2} ({new FileInfo(tmpConfigDataFile).Length} Bytes, Hash {md5}) nicht gesendet");
                        retmsg = new TaltanorMessage(MessageType.ERROR, "Testlauf: Server gesperrt");
                    }
                    else retmsg = await _pwaConnection.DeployConfig(fileInfo, task);
                }
            }
            finally
            {
                // Exceptions from packing or deploying are not caught here; they leave the method
                // after this cleanup.
                if (File.Exists(tmpConfigDataFile)) {
                    File.Delete(tmpConfigDataFile);
                }

                loader.OpenKonfigConnections();
                this.Fenster.Cursor = Cursor.Default;
            }

            // Show Information to User
            if (gesendet)
            {
                // retmsg starts as an empty WARNING; success needs both no HasError and a type
                // other than ERROR, otherwise the warning shows with the message text.
                if (!retmsg.HasError() && retmsg.MessageType != MessageType.ERROR)
                {
                    await FormUtils.ShowInfoAsync(Ausgabetexte.ConfigDataSendToObsatra.Replace("{0}", _pwaConnection.PwaDevice.Name));
                }
                else
                {
                    await FormUtils.ShowWarningAsync(Ausgabetexte.ConfigDataSendToObsatraError.Replace("{0}", _pwaConnection.PwaDevice.Name) + ": " + retmsg);
                }
            }
        }

        /// <summary>
        /// Returns true when the upload may go on: no errors, or a user at development level or
        /// above who confirms with OK while no error is serious. Otherwise it shows the messages
        /// and returns false.
        /// </summary>
        private static async Task<bool> CheckErrorBevoreUploadAsync()
        {
            TaltanorMessageContainer errors = DataLoaderFactory.Instance.GetDataLoader().CheckErrorBevoreUpload();

            if (!errors.HasError()) return true;

            // Collects all ERROR and WARNING messages, with no limit on their count.
            string fehlertext = errors.GetMessageString(new MessageType[] { MessageType.ERROR, MessageType.WARNING }, false, int.MaxValue);

            // Login levels are compared by order, so every level from development upward
            // qualifies.
            if (ObsaTraConfig.Instance.GetLoginLevel() >= TaltanorUserLevel.DEVELOPMENT && !errors.HasErrorSerious())
            {
                return await Dialog.ZeigeAsync(
                    Ausgabetexte.IgnoreUploadErrorInConfig + Environment.NewLine + Environment.NewLine + fehlertext,
                    Ausgabetexte.Error, DialogKnoepfe.OkAbbrechen) == DialogErgebnis.Ok;
            }

            // Serious errors put a hint to call support ahead of the list.
            await Dialog.ZeigeAsync(
                (errors.HasErrorSerious() ? Ausgabetexte.PleaseCallTheSupport + Environment.NewLine + Environment.NewLine : "")
                + Ausgabetexte.NoUploadErrorInConfig + Environment.NewLine + Environment.NewLine + fehlertext,
                Ausgabetexte.Error, DialogKnoepfe.Ok);
            return false;
        }

        // Fernzugang (Tunnel) öffnen.
        public async Task BtnOpenTunnel_ClickAsync()
        {
            // In a test run, port 0 is offered and no server call is made.
            int port;
            // Testlauf-Eingriff auf die Server-Aufrufe.
            if (StartArgumente.TestLauf)
            {
                Console.WriteLine("Fernsteuerung (Testlauf): GetNewSsaKeysFromCloud/GetNextRemotePort gesperrt, Port 0");
                port = 0;
            }
            else
            {
                // Fetching new keys is started without awaiting it; only the next remote port is
                // awaited.
                _ = ObsaTra.Model.Client.RemoteObsaTraTunnel.GetNewSsaKeysFromCloud();
                port = await ObsaTra.Model.Client.RemoteObsaTraTunnel.GetNextRemotePort();
            }

            // A placeholder task with -1 values carries the suggested external port into the
            // ASK_PORT dialog, where the user sets the ports, the module and the expiry.
            var auswahl = _pwaConnection.CrtTunnelTask(-1, -1, -1, -1);
            auswahl.TunnelPortExtern = port;
            if (!await FrmPwaCrtTask.ZeigeAsync(_pwaConnection, auswahl, PwaTaskMode.ASK_PORT)) return;

            // The real task is built from the values the dialog left in the placeholder.
            var task = _pwaConnection.CrtTunnelTask(auswahl.TunnelPortIntern, auswahl.TunnelPortExtern, auswahl.TunnelModuleNr, auswahl.TunnelExpireTime);
            string result = await AufgabeStellenAsync(task);
            // A refused task ends the job without a message.
            if (!Ausgabetexte.Ok.Equals(result)) return;

            // Waits, with the panel in the remote button's row, until the remote port answers or
            // the user cancels.
            if (!await OpenPortAsync(BtnOpenCustomPort)) return;

            // Internal port 5900 opens a VNC client and port 80 the web interface through the
            // shell; any other port is only reported.
            if (task.TunnelPortIntern == 5900)
            {
                ExternStarten("vnc://remote.fernzugang.example:80", "VNC");
            }
            else if (task.TunnelPortIntern == 80)
            {
                ExternStarten("http://remote.fernzugang.example/", "WEB-Interface");
            }
            else
            {
                await Dialog.ZeigeAsync(string.Format(V2Texte.AP_PortBereit, task.TunnelPortIntern), "", DialogKnoepfe.Ok);
            }
        }

        // Öffnet das Ziel mit dem verknüpften externen Programm, im Testlauf nicht.
        internal static void ExternStarten(string ziel, string was)
        {
            // In a test run nothing starts; only a console line is written.
            if (StartArgumente.TestLauf)
            {
                Console.WriteLine(was + ": im Testlauf nicht gestartet → " + ziel);
                return;
            }
            try
            {
                // UseShellExecute lets the operating system choose the program for the target's
                // scheme.
                Process.Start(new ProcessStartInfo { FileName = ziel, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // A failed start is logged, not thrown, so callers continue.
                LogWriter.Instance.Log(MessageType.ERROR, was + " konnte nicht gestartet werden (" + ziel + "): " + ex.Message);
            }
        }

        /// <summary>
        /// Wraps WaitForPortOpenAsync in the waiting panel and a fresh token source, and returns
        /// true only when the port opened.
        /// </summary>
        private async Task<bool> OpenPortAsync(Button knopf)
        {
            IntiPleaseWaitPanel(true, knopf);
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            try
            {
                return await WaitForPortOpenAsync();
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception exp)
            {
                // This dialog shows while the panel is still up; the finally hides the panel
                // afterwards.
                await Dialog.ZeigeAsync(string.Format(V2Texte.AP_FehlerOpenVnc, exp.Message), Ausgabetexte.Error, DialogKnoepfe.Ok);
                return false;
            }
            finally
            {
                // Disposed and cleared before the panel hides, so a late cancel click does
                // nothing.
                _cancellationTokenSource?.Dispose(); _cancellationTokenSource = null;
                IntiPleaseWaitPanel(false, knopf);
            }
        }

        // Remote-Fernsteuerung prüfen, jede halbe Sek. prüfen, ob Fernsteuerung bereit.
        private async Task<bool> WaitForPortOpenAsync()
        {
            // Loops until the port is open or the token source reports a cancel request, where a
            // null source counts as no request. There is no time limit, so only the cancel button
            // ends a wait for a port that never opens.
            bool offen       = false;
            int  waitTime    = 0;
            while (!offen && (_cancellationTokenSource?.IsCancellationRequested ?? false) == false)
            {
                // Im Testlauf gilt der Port sofort als offen.
                offen = StartArgumente.TestLauf || await ObsaTra.Model.Client.RemoteObsaTraTunnel.IsRemotePortOpen();
                // Checks every half second; each failed check adds 500 ms.
                if (!offen)
                {
                    await Task.Delay(500);
                    waitTime += 500;
                }
                // Nach 75 Sek. ohne Erreichbarkeit wird einmalig ein neuer Key von der
                // Cloud geholt. Danach kein zweiter Anlauf.
                if (waitTime >= 75000)
                {
                    await ObsaTra.Model.Client.RemoteObsaTraTunnel.GetNewSsaKeysFromCloud();
                    // int.MinValue puts the counter so far below 75000 that the refresh cannot
                    // recur in practice: at 500 ms per check, getting back would take about 4.3
                    // million checks, some 25 days.
                    waitTime = int.MinValue;
                }
            }
            // False only after a cancel request.
            return offen;
        }

        // Logdateien des Geräts holen und lokal speichern.
        public async Task BtnDownloadSsaLogFiles_ClickAsync()
        {
            // Suggests ssa_logfiles_<id>_<date>_<time>.zip in the user's Downloads folder.
            var uploadFileName = AddTimeAndIdToFileName("ssa_logfiles.zip", _pwaConnection.PwaDevice.GetId());
            string downloadDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            string downloadFilePath = Path.Combine(downloadDir, uploadFileName);
            // The user may change the name and the folder; null means the dialog was cancelled.
            string destinationPath = await ExportDialoge.SpeichernUnterAsync(downloadFilePath, "*.*", "*.zip", "zip", downloadDir);
            if (destinationPath == null) return;
            // The device uploads under the chosen file name only; the full path is the local
            // target.
            var info = Path.GetFileName(destinationPath);
            var task = _pwaConnection.CrtUploadSsaLogsTask(info);
            if (await FrmPwaCrtTask.ZeigeAsync(_pwaConnection, task, PwaTaskMode.EXECUTE_NOW))
            {
                // The panel and the token source come before posting the task, so the wait also
                // covers that call.
                IntiPleaseWaitPanel(true, BtnDownloadSsaLogFiles);
                _cancellationTokenSource = new System.Threading.CancellationTokenSource();
                var result = await AufgabeStellenAsync(task);
                var zielinfo = new PwaFileInfo(FileType.TEMP_SSA_LOGS) { FileName = info };

                if (!Ausgabetexte.Ok.Equals(result))
                {
                    IntiPleaseWaitPanel(false, BtnDownloadSsaLogFiles);
                    // This branch lies outside the try, so it disposes the token source itself;
                    // server cleanup runs only after a download attempt.
                    _cancellationTokenSource.Dispose(); _cancellationTokenSource = null;
                    await FormUtils.ShowErrorAsync(result);
                }
                else try
                {
                    // A cancel during the download arrives below as OperationCanceledException.
                    result = await DateiHolenAsync(zielinfo, destinationPath);
                    IntiPleaseWaitPanel(false, BtnDownloadSsaLogFiles);
                    if (Ausgabetexte.Ok.Equals(result))
                         await FormUtils.ShowInfoAsync(Ausgabetexte.FileSavedAs.Replace("{0}", destinationPath));
                    else
                         await FormUtils.ShowErrorAsync(string.Format(V2Texte.AP_FehlerUpload, result));
                }
                catch (OperationCanceledException)
                {
                    IntiPleaseWaitPanel(false, BtnDownloadSsaLogFiles);
                    await FormUtils.ShowWarningAsync(V2Texte.AP_TaskAbgebrochen);
                }
                catch (Exception exp)
                {
                    IntiPleaseWaitPanel(false, BtnDownloadSsaLogFiles);    
                    await FormUtils.ShowErrorAsync(string.Format(V2Texte.AP_FehlerUpload, exp.Message));
                }
                finally { _cancellationTokenSource?.Dispose(); _cancellationTokenSource = null; AufraeumenOhneWarten(task, zielinfo); }
            }
        }

        // Aufgabenliste, Task löschen.
        public async Task BtnTaskList_ClickAsync()
        {
            // Filled by GetTasks or from TestAufgaben; a failed or cancelled load leaves whatever
            // was added so far.
            var taskList = new List<PwaTask>();

            IntiPleaseWaitPanel(true, BtnTaskList);
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            try
            {
                if (StartArgumente.TestLauf)
                {
                    // Im Testlauf die Testaufgaben statt der Server-Liste.
                    Console.WriteLine("GetTasks (Testlauf): Server gesperrt, " + TestAufgaben.Count + " Testaufgaben");
                    taskList.AddRange(TestAufgaben);
                    // Pauses 300 ms before the panel hides.
                    await Task.Delay(300);
                }
                else await _pwaConnection.GetTasks(taskList);
            }
            catch (OperationCanceledException)
            {
                // Errors are shown, but the method goes on and offers whatever list it has.
                await Dialog.ZeigeAsync(V2Texte.AP_TaskAbgebrochen, "", DialogKnoepfe.Ok);
            }
            catch (Exception exp)
            {
                await Dialog.ZeigeAsync(string.Format(V2Texte.AP_FehlerUpload, exp.Message), Ausgabetexte.Error, DialogKnoepfe.Ok);
            }
            finally { _cancellationTokenSource?.Dispose(); _cancellationTokenSource = null; IntiPleaseWaitPanel(false, BtnTaskList); }

            // Entries whose task name is set_taskinterval are left out of the choice.
            var show = await Dialog.AuswahlAsync(taskList.Where(x => !"set_taskinterval".Equals(x.Task)).Cast<object>().ToList(),
                V2Texte.AP_AnstehendeTasks, V2Texte.AP_TaskWaehlen, -1, "");
            // Only a chosen PwaTask that is confirmed in DELETE_TASK mode is deleted; cancelling
            // the choice ends the job here.
            if (show is PwaTask task && await FrmPwaCrtTask.ZeigeAsync(_pwaConnection, task, PwaTaskMode.DELETE_TASK))
            {
                string dresult;
                if (StartArgumente.TestLauf)
                {
                    // Testlauf-Eingriff: Löschen wird nur protokolliert.
                    Console.WriteLine("DeleteTask (Testlauf): " + task.Description + " nicht gesendet");
                    dresult = Ausgabetexte.Ok;
                }
                else dresult = await _pwaConnection.DeleteTask(task);

                // Ok confirms with the task's description; any other text is shown as a warning.
                if (Ausgabetexte.Ok.Equals(dresult))
                     await FormUtils.ShowInfoAsync(Ausgabetexte.ThingWasDeletet.Replace("{0}", task.Description));
                else await FormUtils.ShowWarningAsync(dresult);
            }
        }

        // Firmware-Update des Geräts.
        public async Task BtnSsaFirmwareUpdate_ClickAsync()
        {
            // Without a device, the update is only logged.
            var device = _pwaConnection.PwaDevice;
            if (device == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR, " BtnSsaFirmwareUpdate_ClickAsync --> PwaConnection.PwaDevice is NULL");
                return;
            }

            // Interconnection type 3 is refused with a message before any list is loaded.
            if (device.InterconnectionType.Equals(3))
            {
                LogWriter.Instance.Log(MessageType.WARNING, " BtnSsaFirmwareUpdate_ClickAsync --> Abbruch wegen PwaConnection.PwaDevice.InterconnectionType == " + device.InterconnectionType);
                await Dialog.ZeigeAsync(V2Texte.AP_DatamasterKeinUpdate, Ausgabetexte.ErrorInput, DialogKnoepfe.Ok);
                return;
            }

            if (StartArgumente.TestLauf)
                Console.WriteLine("Update-Liste (Testlauf): update.fernzugang.example gesperrt, " + TestUpdates.Count + " Testeinträge");
            // The online list is loaded on a worker thread through Task.Run, so the window stays
            // responsive; entries become objects for the choice dialog.
            var updateTypes = StartArgumente.TestLauf
                ? TestUpdates.Cast<object>().ToList()   // Testlauf: Testliste statt Online-Abruf
                : await Task.Run(() => ObsaTraClientProzessor.GetUpdateList(InitializeUpdateSsaData()).Cast<object>().ToList());

            var show = await Dialog.AuswahlAsync(updateTypes, string.Format(V2Texte.AP_SsaUpdateVon, device.GetSoftwareVersion()), V2Texte.AP_UpdateWaehlen);
            // Only a string choice goes on.
            if (!(show is string displayUpdateFile)) return;

            // Marks a test version when the shown text contains the translated Testversion word.
            bool testVersionSelected = displayUpdateFile.Contains(Ausgabetexte.Testversion);
            // Turns the shown text back into an update file name, using the device's major
            // version.
            var  updateFile          = UpdateSsaData.DisplayConvertToUpdate(displayUpdateFile, device.SoftwareVersionMajor.Value);
            var  task                = _pwaConnection.CrtFirmwareUpdateTask(updateFile, testVersionSelected);

            // A task with no detail, or with a detail containing ---, ends without a message.
            if (string.IsNullOrEmpty(task.TaskDetail1) || task.TaskDetail1.Contains("---")) return;

            var uploadSwVersion = new SsaVersion();
            uploadSwVersion.InitByUpdateFileName(updateFile);

            // A downgrade is judged by major version only: going from 62 to 61 asks twice, once
            // for the downgrade and once for the data loss, and either No ends the job.
            if (uploadSwVersion.Major < device.SoftwareVersionMajor.Value)
            {
                if (await Dialog.ZeigeAsync(string.Format(V2Texte.AP_Downgrade, device.GetSoftwareVersion(), uploadSwVersion), Ausgabetexte.Warning, DialogKnoepfe.JaNein) != DialogErgebnis.Ja)
                    return;
                if (await Dialog.ZeigeAsync(V2Texte.AP_DowngradeDatenVerloren, Ausgabetexte.Warning, DialogKnoepfe.JaNein) != DialogErgebnis.Ja)
                    return;
            }

            // The same version as installed asks whether to install it anyway.
            if (uploadSwVersion.Equals(device.GetSsaVersion()))
            {
                if (await Dialog.ZeigeAsync(string.Format(V2Texte.AP_VersionIdentisch, uploadSwVersion), Ausgabetexte.Question, DialogKnoepfe.JaNein) != DialogErgebnis.Ja)
                    return;
            }

            // The task is posted after the final confirmation; its result is not shown.
            if (await FrmPwaCrtTask.ZeigeAsync(_pwaConnection, task, PwaTaskMode.DEFAULT_EXECUTE_NOW))
                await AufgabeStellenAsync(task);
        }

        private UpdateSsaData InitializeUpdateSsaData()
        {
            // Copies the device version into the data passed to GetUpdateList; a missing RC
            // becomes 0, while the other version parts must have values.
            var device = _pwaConnection.PwaDevice;
            var data = new UpdateSsaData()
            {
                SsaVersion = { Major   = device.SoftwareVersionMajor.Value,
                               Variant = device.SoftwareVersionVariant.Value,
                               Minor   = device.SoftwareVersionMinor.Value,
                               RC      = device.VersionRc ?? 0 },
            };

            // Module -1 gets platform 16 or 21 from the platform name, compared without case; any
            // other name leaves the module's platform unchanged.
            var module = new ObsaTra.Model.Data.Module(-1);
            if (device.HwPlattform?.ToUpper() == "SSA16U") module.HwPlattform = 16;
            if (device.HwPlattform?.ToUpper() == "SSA21U") module.HwPlattform = 21;
            data.Module = module;
            return data;
        }

        // Selten gebrauchte Funktionen
        public async Task BtnAppSpecialFunctions_ClickAsync()
        {
            // FrmPwaCrtTaskDeleteAndReset returns the chosen task, or null on cancel.
            var task = await FrmPwaCrtTaskDeleteAndReset.ZeigeAsync(_pwaConnection);
            if (task == null) return;

            // No token source is created, so the cancel button has no effect during this job, and
            // the result of the post is not shown.
            IntiPleaseWaitPanel(true, BtnAppSpecialFunctions);
            await AufgabeStellenAsync(task);
            IntiPleaseWaitPanel(false, BtnAppSpecialFunctions);
        }
        #endregion

        #region Auswertung

        /// <summary>Bricht den laufenden Auftrag ab.</summary>
        public void AbbrechenWarten()
        {
            // Same as the cancel button; does nothing while no job has a token source.
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>Testlauf-Eingriff: Aufgaben statt der Server-Liste</summary>
        public static List<PwaTask> TestAufgaben { get; } = new List<PwaTask>();

        /// <summary>Testlauf-Eingriff: Updates statt des Online-Abrufs</summary>
        public static List<string> TestUpdates { get; } = new List<string>();

        /// <summary>Der Zustand dieses Fensters: jeder Knopf mit Text, Sichtbarkeit,
        /// Aktivität und Zeile der Tabelle sowie der Zustand des Warte-Panels.</summary>
        public string Zustand()
        {
            // One entry per button: its text, then " (aus)" if hidden and " (grau)" if disabled,
            // then @ and the row. The running job's button, for example, reads "<text> (aus)
            // (grau)@8".
            string K(Button d) => Text(d) + (d.IsVisible ? "" : " (aus)") + (d.IsEnabled ? "" : " (grau)") + "@" + Grid.GetRow(d);
            // The waiting part shows the job label and the panel's row while the panel is visible,
            // otherwise "aus".
            return "Gerät '" + _pwaConnection.PwaDevice?.Name + "' | "
                 + string.Join(" | ", new[] { BtnOpenBackup, BtnPwaUpload, BtnGetSsaConfig, BtnOpenCustomPort,
                                              BtnDownloadSsaLogFiles, BtnTaskList, BtnSsaFirmwareUpdate, BtnAppSpecialFunctions }.Select(K))
                 + $" | Warten {(PnlPwaWaiting.IsVisible ? "'" + LblActPwaJob.Text + "'@" + Grid.GetRow(PnlPwaWaiting) : "aus")} | Fuß: {K(BtnClose)}, {K(BtnCloseConnection)}";
        }
        #endregion
    }
}
