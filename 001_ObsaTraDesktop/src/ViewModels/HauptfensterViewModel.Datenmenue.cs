/*
 * Builds the main window's data menu and carries out its commands: the data check, the CSV, XLSX
 * and PDF exports, the imports of articles, users and keys and RCD data, module switching and the
 * PWA header bar. Most commands read the current data loader, module number and project path from
 * the DataLoaderFactory singleton, and ProjektOrdner gives every file dialog its start folder.
 * FesteImportDatei lets a test run skip the file dialog, and each import that reads it clears it
 * straight away. After a successful import or a module switch, the selected node is set again once
 * the data loader swap has been prepared. The PWA bar's text, visibility and colour follow the
 * connection's change event, which is handled on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Export;
using ObsaTra.Model.Mux;
using ObsaTra.Model.PWA;

namespace ObsaTra.Desktop.ViewModels
{
    public partial class HauptfensterViewModel : ViewModelBase
    {
        // ── Kopfleiste, Moduldaten und Daten-Menü ─────────────────────────────

        private List<object> DatenMenueBauen() => new()
        {
            new MenueEintrag(Ausgabetexte.MN_mniUploadMenue, "Upload_16px",
                UploadCommand),
            new MenueEintrag(Ausgabetexte.MN_mniDownloadMenue, "Download_16px",
                Kinder: DownloadUntermenue()),
            new MenueEintrag(Ausgabetexte.MN_mniSynchronice, Befehl: SynchronisierenAktiv ? SynchronisierenCommand : null),
            new MenueEintrag(Ausgabetexte.MN_mniBackupMenue,
                Befehl: BackupSpeichernCommand),
            new MenueEintrag(Ausgabetexte.MN_mniCheck, "CheckConfig_16px",
                DatenPruefenCommand),
            new Separator(),
            new MenueEintrag(Ausgabetexte.MN_mniImport, "ImportData_16px",
                Kinder: new List<object>
                {
                    new MenueEintrag(Ausgabetexte.MN_mniImportArticle, "Articles_16px",
                        ImportArtikelCommand),
                    new MenueEintrag(Ausgabetexte.MN_mniImportUserAndKey,
                        "UsersAndKeys_16px", ImportBenutzerUndSchluesselCommand),
                    new MenueEintrag(Ausgabetexte.MN_mniImportRcd, "RcdProducts_16px",
                        ImportRcdCommand)
                }),
            new MenueEintrag(Ausgabetexte.MN_mniExport,
                Kinder: new List<object>
                {
                    new MenueEintrag(Ausgabetexte.MN_ExportArtikel, "Articles_16px",
                        ExportArtikelCommand),
                    new MenueEintrag(Ausgabetexte.MN_ExportUserAndKey,
                        "UsersAndKeys_16px", ExportBenutzerUndSchluesselCommand),
                    new MenueEintrag(Ausgabetexte.MN_ExportRcd, "RcdProducts_16px",
                        ExportRcdCommand),
                    new MenueEintrag(Ausgabetexte.MN_ExportSystemOverview,
                        "SystemOverviewPdf_16px", ExportSystemCommand),
                    new MenueEintrag(Ausgabetexte.MN_ExportCanOverview,
                        "CanBusAssignment_16px", ExportCanCommand),
                    new Separator(),
                    new MenueEintrag(Ausgabetexte.MN_mniDatenExport, "DataExport_16px",
                        DatenExportCommand)
                })
        };

        /// <summary>
        /// Returns the folder of the loaded project file, so "projekte/anlage.taltanor" gives
        /// "projekte". When FullPath is null or empty, the configured default database directory is
        /// used instead.
        /// </summary>
        private static string ProjektOrdner()
        {
            string voll = DataLoaderFactory.Instance.FullPath;
            if (!string.IsNullOrEmpty(voll))
                return Path.GetDirectoryName(voll);
            return ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.DEFAULT_DATABASE_DIRECTORY, null, true);
        }

        /// <summary>
        /// Führt die Datenprüfung auf dem aktuellen Datenlader aus und liefert die Meldungen.
        /// </summary>
        private static DBCheckMessageContainer RunDbCheck()
        {
            // Each call uses a new container, so messages from an earlier check never mix into a
            // new report.
            DBCheckMessageContainer container = new DBCheckMessageContainer();
            new DBCheck(DataLoaderFactory.Instance.GetDataLoader()).DoCheck(container, false);
            return container;
        }

        /// <summary>
        /// Bietet berechtigten Nutzern an, die PLU-Max-Prüfung abzuschalten, wenn die
        /// Prüfung <paramref name="c"/> die zugehörige Warnung enthält; nach dem
        /// Abschalten wird die Prüfung wiederholt.
        /// </summary>
        private async Task<DBCheckMessageContainer> PluMaxPruefungAnbietenAsync(DBCheckMessageContainer c)
        {
            ObsaTraConfig config = ObsaTraConfig.Instance;
            // Returns the first result unchanged unless all three conditions hold: the login level
            // may disable the check, no PLU-max setting is stored yet (GetPluMaxCheck returns
            // null), and the report contains the PLU-max warning text.
            if (!MuxTaltanorUser.MayDisablePluMaxCheck(config.GetLoginLevel()) || config.GetPluMaxCheck() != null
                || !c.ContainsMessageText(Ausgabetexte.PluMaxWarning))
                return c;

            string frage = Ausgabetexte.PluMaxCheckAskDisable;
            // Without a stored PLU-max identity, the session-only note is added after a blank
            // line.
            if (!config.HasPluMaxCheckIdentity())
                frage += Environment.NewLine + Environment.NewLine + Ausgabetexte.PluMaxCheckSessionOnly;

            bool lassen = await Masken.Dialog.ZeigeAsync(frage, Ausgabetexte.Info,
                    Masken.DialogKnoepfe.JaNein) == Masken.DialogErgebnis.Ja;
            // A Yes answer sets lassen, and its negation is stored, so Yes stores false and No
            // stores true. Both answers store a value, but only Yes goes on to run the check
            // again.
            config.SetPluMaxCheck(!lassen);
            if (!lassen)
                return c;
            // The menu tree is checked again before the new run. The null-conditional skips this
            // step when no tree exists.
            _menueBaum?.ValidateTree();
            return RunDbCheck();
        }

        [RelayCommand]
        public async Task DatenPruefen()
        {
            var dl = DataLoaderFactory.Instance.GetDataLoader();
            // With no data loader there is nothing to check, so the command ends without showing a
            // form.
            if (dl == null) return;

            // The check runs first. The PLU-max offer may replace its result with a second run,
            // and the report that remains is shown with a save option.
            DBCheckMessageContainer container = await PluMaxPruefungAnbietenAsync(RunDbCheck());
            await Masken.Auswahl.FrmInfo.ZeigeAsync(
                container.ReportStringList(), Ausgabetexte.Info, Ausgabetexte.Save);
        }

        /// <summary>
        /// The article controller of the current data loader builds the export data. The dialog
        /// then lets the user pick CSV or XLSX, starting in the project folder.
        /// </summary>
        [RelayCommand]
        public Task ExportArtikel()
            => Masken.ExportDialoge.ExportCsvOrXlsxAsync(
                DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl().GenerateExport(),
                ProjektOrdner());

        /// <summary>
        /// Works like the article export, but takes its data from the user controller.
        /// </summary>
        [RelayCommand]
        public Task ExportBenutzerUndSchluessel()
            => Masken.ExportDialoge.ExportCsvOrXlsxAsync(
                DataLoaderFactory.Instance.GetDataLoader().GetUserCtl().GenerateExport(),
                ProjektOrdner());

        [RelayCommand]
        public async Task ExportRcd()
        {
            // Three-way question: Cancel ends the command without exporting, Yes passes true and
            // No passes false as the last GenerateExport argument, next to the active module
            // number.
            DialogErgebnis mitChip = await Masken.Dialog.ZeigeAsync(V2Texte.HF_FolgekrediteExport,
                Ausgabetexte.Export, DialogKnoepfe.JaNeinAbbrechen);
            if (mitChip == DialogErgebnis.Abbrechen)
                return;
            await Masken.ExportDialoge.ExportCsvOrXlsxAsync(
                new RcdImportExport().GenerateExport(
                    DataLoaderFactory.Instance.GetActiveModuleNr(),
                    mitChip == DialogErgebnis.Ja),
                ProjektOrdner());
        }

        /// <summary>
        /// The PDF name comes from the project path, for example "anlage.taltanor" becomes "anlage.pdf".
        /// With no loaded file, the suggested name is empty.
        /// </summary>
        [RelayCommand]
        public Task ExportSystem()
            => Masken.ExportDialoge.ExportPdfOnlyAsync(
                (DataLoaderFactory.Instance.FullPath ?? "").Replace(".taltanor", ".pdf"),
                datei => new PrintBeverageLine(datei,
                    Masken.ExportDialoge.RessourcePng).Print());

        /// <summary>
        /// The suggested file name follows the project file, for example "anlage.taltanor" becomes
        /// "anlage_CanBelegung.pdf".
        /// </summary>
        [RelayCommand]
        public Task ExportCan()
            => Masken.ExportDialoge.ExportMultiFormatAsync(
                (DataLoaderFactory.Instance.FullPath ?? "").Replace(".taltanor", "_CanBelegung.pdf"),
                datei => new CanNodeCanDomainExportCtl().Export(datei));

        /// <summary>
        /// Feste Importdatei für die Ablaufprüfung: ist sie gesetzt, wird statt des
        /// Dateidialogs diese Datei verwendet (leer bedeutet Abbruch) und danach zurückgesetzt.
        /// </summary>
        public static string FesteImportDatei { get; set; }

        /// <summary>Dateiauswahl für den Import (Titel, Filter, Startordner).</summary>
        public Func<string, string[], string, Task<string>> ImportDateiWaehlen { get; set; }

        /// <summary>
        /// Picks the file in this order: a non-null FesteImportDatei comes first, and an empty
        /// string there means cancel. Otherwise the ImportDateiWaehlen callback is used, and
        /// without a callback the result is null.
        /// </summary>
        [RelayCommand]
        public async Task ImportRcd()
        {
            string datei = FesteImportDatei != null
                ? (FesteImportDatei.Length == 0 ? null : FesteImportDatei)
                : (ImportDateiWaehlen == null
                    ? null
                    : await ImportDateiWaehlen(Ausgabetexte.Import, new[] { "CSV|*.csv", "Excel|*.xls;*.xlsx" }, ProjektOrdner()));
            // Cleared on every path, so a preset file serves exactly one import and the next
            // import opens the dialog again.
            FesteImportDatei = null;
            // A null file means the choice was cancelled or no chooser is set, and the command
            // then stops before asking anything.
            if (datei == null) return;

            DialogErgebnis mitChip = await Masken.Dialog.ZeigeAsync(V2Texte.HF_FolgekrediteImport,
                Ausgabetexte.Export, DialogKnoepfe.JaNeinAbbrechen);
            // Cancel stops here, before any data is read. Yes and No decide the last
            // GenerateImport argument.
            if (mitChip == DialogErgebnis.Abbrechen)
                return;

            // Any exception from building or applying the import is caught. The user sees the
            // wrong-version text with the exception message below it, and two error lines are
            // logged: first the file path, then the message.
            try
            {
                RcdImportExport rcd = new RcdImportExport();
                rcd.DoImort(rcd.GenerateImport(DataLoaderFactory.Instance.GetActiveModuleNr(), datei, mitChip == DialogErgebnis.Ja));
            }
            catch (Exception e)
            {
                await Masken.Dialog.ZeigeAsync(Ausgabetexte.ImportHasWrongVersion + Environment.NewLine + e.Message,
                        Ausgabetexte.Error,
                        DialogKnoepfe.Ok);
                LogWriter.Instance.Log(MessageType.ERROR, "Import Error at " + datei);
                LogWriter.Instance.Log(MessageType.ERROR, e.Message);
            }
            // Runs after both success and a caught failure, so the current form is set again
            // either way. It does not run if the user cancelled earlier.
            AktuelleMaskeNeu();
        }

        [RelayCommand]
        public Task DatenExport()
            => Masken.Auswahl.FrmDatenExport.ZeigeAsync();

        [RelayCommand]
        public async Task ImportArtikel()
        {
            // The import form reports true or false, and only true sets the current form again.
            // Passing ImportDateiWahl lets a preset test file take the place of the dialog.
            if (await Masken.Auswahl.FrmImportDrinkArticle.ZeigeAsync(ProjektOrdner(), ImportDateiWahl))
                AktuelleMaskeNeu();
        }

        /// <summary>
        /// Unlike the article import, this command does not set the current form again afterwards.
        /// </summary>
        [RelayCommand]
        public Task ImportBenutzerUndSchluessel()
            => Masken.Auswahl.FrmImportUserAndKey.ZeigeAsync(ProjektOrdner(), ImportDateiWahl);

        /// <summary>
        /// Uses the same precedence as ImportRcd. For example, FesteImportDatei "" returns null and
        /// resets the field to null, so the next call falls through to the dialog callback.
        /// </summary>
        private async Task<string> ImportDateiWahl(string titel, string[] filter, string ordner)
        {
            if (FesteImportDatei != null)
            {
                string datei = FesteImportDatei.Length == 0 ? null : FesteImportDatei;
                FesteImportDatei = null;
                return datei;
            }
            return ImportDateiWaehlen == null
                ? null
                : await ImportDateiWaehlen(titel, filter, ordner);
        }

        private void AktuelleMaskeNeu()
        {
            // With no selected node there is nothing to show again, so the swap is not prepared
            // either.
            MenueKnoten knoten = AusgewaehlterKnoten;
            if (knoten == null)
                return;
            // The node is saved before PrepareDataLoaderSwap, then assigned back to
            // AusgewaehlterKnoten so the selection is set again after the swap has been prepared.
            PrepareDataLoaderSwap();
            AusgewaehlterKnoten = knoten;
        }

        /// <summary>
        /// Die Einträge von <see cref="ModulMenue"/> als Text.
        /// </summary>
        public string TestModulMenue()
            => string.Join(" | ", ModulMenue.Select(e => e is MenueEintrag me
                ? me.Text + (me.Kinder != null
                    ? " [" + string.Join(", ", me.Kinder.Cast<MenueEintrag>().Select(k => k.Text)) + "]"
                    : "") + " (" + me.Bild + ")"
                : "—"));

        [RelayCommand]
        private async Task WechsleModul(short moduleNr)
        {
            // Choosing the module that is already active, or having no menu tree yet, makes the
            // command do nothing.
            if (_menueBaum == null || moduleNr == DataLoaderFactory.Instance.GetActiveModuleNr())
                return;
            // Die aktive Maske meldet offene Änderungen selbst und bietet die
            // Abfangung an — der Wechsel wird dann abgebrochen.
            if (!(Maske != null && await Maske.AbbruchWegenUngespeicherterDatenAsync()))
            {
                // The old node is kept only for its FormConnectorEnum, which is used to find the
                // matching node in the rebuilt tree.
                MenueKnoten alterKnoten = AusgewaehlterKnoten;
                // The order matters: the swap is prepared before SwitchModule, and the tree gets
                // the new module number before ValidateTree, so the tree is checked for the new
                // module. Title and footer are refreshed afterwards.
                PrepareDataLoaderSwap();
                DataLoaderFactory.Instance.SwitchModule(moduleNr);
                _menueBaum.ModuleNr = moduleNr;
                _menueBaum.ValidateTree();
                SetProgramTitle();
                SetFooterText();
                if (alterKnoten != null)
                    // nach dem Baum-Austausch auf der neuen Baumstruktur neu suchen
                    AusgewaehlterKnoten = _menueBaum.FindKnoten(alterKnoten.FormConnectorEnum);
            }
        }

        // ── PWA-Kopfleiste ─────────────────────────────────────────────────────

        private void PwaLeisteVerbinden()
        {
            // Without a connection, no handler is attached and the bar keeps its current state.
            PwaConnection verbindung = PwaVerbindung.Verbindung;
            if (verbindung == null)
                return;
            // Post runs the update on the Avalonia UI thread, whichever thread raises the event.
            // Each call adds one more handler.
            verbindung.PwaConnectionChanged += (_, _) =>
                Dispatcher.UIThread.Post(PwaVerbindungGeaendert);
            // Called once directly, so the bar shows the current state without waiting for the
            // first change event.
            PwaVerbindungGeaendert();
        }

        public void PwaVerbindungGeaendert()
        {
            PwaConnection verbindung = PwaVerbindung.Verbindung;
            LogWriter.Instance.Log(MessageType.INFO, "PwaConnection_PwaConnectionChanged: " + verbindung);
            // The bar is shown only when a device is attached, and its colour follows the device's
            // online state.
            if (verbindung?.PwaDevice != null)
            {
                PwaLeisteText = verbindung.GetConnectionInfo();
                PwaLeisteSichtbar = true;
                LogWriter.Instance.Log(MessageType.INFO, "PwaConnection_PwaConnectionChanged: " + PwaLeisteText);
                PwaLeisteFarbe = verbindung.PwaDevice.IsOnline() ? PwaOnline : PwaOffline;
            }
            else
            {
                // With no device, the text is reset and the bar is hidden. The colour keeps its
                // last value.
                PwaLeisteText = Ausgabetexte.NoConnectionTo;
                PwaLeisteSichtbar = false;
            }
        }

        [RelayCommand]
        public async Task AnlageAuswaehlenAsync()
        {
            PwaConnection verbindung = PwaVerbindung.Verbindung;
            if (verbindung == null)
            {
                // With no connection, the user is only told to restart after the change, and no
                // device selection opens.
                await FormUtils.ShowInfoAsync(Ausgabetexte.RestartAfterChange);
                return;
            }
            PwaDevice obsatra = await Masken.Auswahl.FrmPwaSelectObsatra.ZeigeAsync(verbindung);
            // A cancelled selection (null) or a device without an Id ends the command without
            // connecting.
            if (obsatra != null && obsatra.Id != null)
            {
                if (StartArgumente.TestLauf)
                {
                    // In der Ablaufprüfung wird keine Verbindung geöffnet.
                    Console.WriteLine($"Anlage auswählen (Testlauf): {obsatra.Id} {obsatra.Name} gewählt, OpenConnectionAsync am Server gesperrt");
                }
                else
                {
                    await verbindung.OpenConnectionAsync(obsatra);
                }
                // After the selection, the work-with-device form opens in test runs as well, even
                // though no connection was opened there.
                await PwaMitGeraetArbeitenAsync();
            }
        }

        [RelayCommand]
        public async Task PwaMitGeraetArbeitenAsync()
        {
            PwaConnection verbindung = PwaVerbindung.Verbindung;
            // Without a connection there is nothing to work with. Otherwise the form receives
            // OpenDbConnectionAsync as its callback.
            if (verbindung == null)
                return;
            await Masken.Auswahl.FrmPwaWorkWithDevice.ZeigeAsync(
                verbindung, OpenDbConnectionAsync);
        }
    }
}
