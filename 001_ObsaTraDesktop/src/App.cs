using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using ObsaTra.Model;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Desktop.Views;

namespace ObsaTra.Desktop
{
    /// <summary>
    /// Einstieg der Desktop-App: wertet die Startparameter aus, führt bei Bedarf den Login aus
    /// und baut das Hauptfenster auf.
    /// </summary>
    public class App : Application
    {
        public override void Initialize()
        {
            // Vorschau (Designer/Kompilierung) ganz am Anfang zurückhalten.
            Vorschau.Abschirmen();
            AvaloniaXamlLoader.Load(this);

            // Das gewählte Farbschema so früh wie möglich anwenden, bevor die
            // Oberflächen aufgebaut werden.
            Masken.Schema.Farbschemata.BeimStartAnwenden(true);

            // Bilder beim Setzen der Quelle hochwertig skalieren
            Avalonia.Controls.Image.SourceProperty.Changed.AddClassHandler<Avalonia.Controls.Image>(
                (bild, _) => Avalonia.Media.RenderOptions.SetBitmapInterpolationMode(bild, Avalonia.Media.Imaging.BitmapInterpolationMode.HighQuality));
        }

        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                DisableAvaloniaDataAnnotationValidation();
                TempOrdnerAnlegen();
                // Error capture is set up before arguments and login are processed, so failures
                // there are covered too.
                Masken.Fehlerfang.Einrichten();
                Masken.DialogFokus.Einrichten();

                // --schema NAME: Testschema; --schema-wert WERT: zusätzliche Testwerte.
                var args = desktop.Args ?? Array.Empty<string>();
                // Only the first --schema counts. A trailing --schema with no value is ignored.
                var schemaNamensIndex = Array.IndexOf(args, "--schema");
                if (schemaNamensIndex >= 0 && schemaNamensIndex + 1 < args.Length)
                    Masken.Schema.Farbschemata.TestSchema = args[schemaNamensIndex + 1];
                // Every --schema-wert that is followed by a value is collected, so the option may
                // repeat. The loop stops before the last argument, so a trailing flag is skipped.
                for (var i = 0; i + 1 < args.Length; i++)
                    if (args[i] == "--schema-wert")
                        Masken.Schema.Farbschemata.TestWerte.Add(args[i + 1]);
                // The scheme is applied a second time here, now with the test scheme and values
                // from the arguments. Designer previews skip this.
                if (!Vorschau.Aktiv)
                    Masken.Schema.Farbschemata.BeimStartAnwenden(false);
                if (args.Contains("--schema-probe"))
                    Masken.Schema.SchemaProbe.Ausfuehren();

                // Verlangt der Start einen Login, läuft dieser zuerst; danach wird das
                // Hauptfenster aufgebaut.
                if (StartArgumente.VorDemStart(args))
                {
                    // Das Login-Fenster soll beim Schließen die App nicht beenden.
                    desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    // The task is not awaited, so startup continues at once; failures are caught
                    // and handled inside LoginUndStartAsync, which ends with Shutdown(1).
                    _ = LoginUndStartAsync(desktop, args);
                }
                else
                    Starten(desktop, args);
            }

            // This is called on every path, including the login path, which is still running when
            // this point is reached.
            base.OnFrameworkInitializationCompleted();
        }

        /// <summary>
        /// Legt den konfigurierten Temp-Ordner an, falls er konfiguriert, aber noch nicht
        /// vorhanden ist. Fehler werden nur auf der Konsole gemeldet.
        /// </summary>
        private static void TempOrdnerAnlegen()
        {
            try
            {
                // A missing or empty setting means no folder is created.
                var ordner = ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TEMP_DIRECTORY, null, true);
                if (!string.IsNullOrEmpty(ordner) && !System.IO.Directory.Exists(ordner))
                {
                    System.IO.Directory.CreateDirectory(ordner);
                    LogWriter.Instance.Log(MessageType.INFO, "Temp-Ordner angelegt: " + ordner);
                }
            }
            catch (Exception ex)
            {
                // Startup continues even if the folder cannot be created. Only the console shows
                // the reason.
                System.Console.Error.WriteLine("Temp-Ordner: " + ex.Message);
            }
        }

        /// <summary>
        /// Baut das Hauptfenster auf, startet Onlinebetrieb/Programmupdate und Parameter.
        /// </summary>
        private static void Starten(IClassicDesktopStyleApplicationLifetime desktop, string[] args)
        {
            var vm = new HauptfensterViewModel();
            var fenster = new Hauptfenster { DataContext = vm };
            desktop.MainWindow = fenster;

            // Kommandozeilen-Parameter anwenden
            StartArgumente.Anwenden(args, fenster, vm, desktop);

            // Onlinebetrieb im Hintergrund starten, sofern eingestellt – außer im Testlauf
            // und beim Start mit --foto.
            if (ViewModels.V2Einstellungen.Instanz.OnlineBeimStart
                && !StartArgumente.TestLauf
                && !System.Array.Exists(args, a => a == "--foto"))
                ViewModels.Netzbetrieb.Starten();

            if (!StartArgumente.TestLauf) // Testlauf: kein Update-Flow im Hintergrund starten
                if (!System.Array.Exists(args, a => a == "--foto"))
                {
                    // Die Update-Prüfung startet erst, wenn das Hauptfenster angezeigt wird.
                    EventHandler? beimOeffnen = null;
                    beimOeffnen = (sender, e) =>
                    {
                        // Unsubscribing first makes the update check run at most once, even if
                        // Opened fires again.
                        fenster.Opened -= beimOeffnen;
                        // Posting at Background priority lets the window finish rendering before
                        // the update check starts. Its task is discarded, so its errors are not
                        // observed here.
                        Avalonia.Threading.Dispatcher.UIThread.Post(
                            () => _ = ProgrammUpdate.BeimStartAsync(vm),
                            Avalonia.Threading.DispatcherPriority.Background);
                    };
                    fenster.Opened += beimOeffnen;
                }
        }

        /// <summary>
        /// Führt den Login aus und startet danach die Anwendung. Ohne Verbindung oder bei
        /// einem Fehler wird das Programm beendet.
        /// </summary>
        private static async Task LoginUndStartAsync(IClassicDesktopStyleApplicationLifetime desktop, string[] args)
        {
            try
            {
                var connection = await Masken.Auswahl.FrmLogin.CheckUserLoginAsync(window =>
                {
                    // Das Login-Fenster vorübergehend als Hauptfenster eintragen.
                    desktop.MainWindow = window;
                });
                if (connection == null)
                {
                    // Kein Login zustande gekommen - die Anwendung beenden.
                    desktop.MainWindow = null;
                    await Masken.Dialog.ZeigeAsync(V2Texte.DL_ProgrammBeendet, "", Masken.DialogKnoepfe.Ok);
                    LogWriter.Instance.Log(MessageType.WARNING, "Programm wird abgebrochen da der Login fehlerhaft ist.");
                    // Exit code 1 marks the failed login. Shutdown is needed explicitly because
                    // ShutdownMode is OnExplicitShutdown at this point.
                    desktop.Shutdown(1);
                    return;
                }
                PwaVerbindung.Verbindung = connection;
                Starten(desktop, args);
                // Starten only assigns MainWindow. On this path the lifetime has already started,
                // so the window is not shown automatically and must be shown here.
                desktop.MainWindow!.Show();
                // This is switched back only after the main window is shown. From then on, closing
                // the main window ends the app, and the login window's close no longer does.
                desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "Start nach dem Login fehlgeschlagen: " + ex);
                // Showing the error dialog can itself fail during startup. The inner catch makes
                // sure Shutdown(1) still runs.
                try { await Masken.Dialog.ZeigeAsync(string.Format(V2Texte.AP_StartFehler, ex.Message), Ausgabetexte.Error, Masken.DialogKnoepfe.Ok); }
                catch (Exception meldEx)
                {
                    System.Console.Error.WriteLine("Startfehler: " + ex.Message + " (Meldung: " + meldEx.Message + ")");
                }
                desktop.Shutdown(1);
            }
        }

        /// <summary>
        /// Removal goes through a copied array because the collection is modified while it is being
        /// iterated.
        /// </summary>
        private void DisableAvaloniaDataAnnotationValidation()
        {
            // Den DataAnnotations-Validator entfernen, damit nicht doppelt validiert wird
            foreach (var plugin in BindingPlugins.DataValidators.OfType<DataAnnotationsValidationPlugin>().ToArray())
            {
                BindingPlugins.DataValidators.Remove(plugin);
            }
        }
    }
}
