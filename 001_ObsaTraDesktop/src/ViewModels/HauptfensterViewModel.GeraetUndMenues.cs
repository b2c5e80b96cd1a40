/*
 * Implements the main window's device commands and menus: rebooting or restarting the device after
 * a yes/no prompt, checking the connection and comparing module hashes, rebuilding the data menu
 * from search results, gating uploads, downloading a device database by IP or from a list,
 * synchronizing, building the developer and about menus by login level, and uploading a support
 * report. All of these read and change the shared DataLoaderFactory.Instance, so IP, path,
 * timestamp and composite can change between awaits. The Laedt flag marks a download or open in
 * progress, and the connection and search checks return early while it is set. Commands that open
 * other data call AktuelleDatenSchliessenAsync first and stop if it returns false. Commands that
 * pack the database close the configuration connections and pack the temp database first, then
 * reload the module.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Platform.Storage;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;

namespace ObsaTra.Desktop.ViewModels
{
    #region HauptfensterViewModel
    /// <summary>
    /// ViewModel für das Hauptfenster der ObsaTra-Applikation.
    /// Verbindung/Hash/Sync-Badges, Download, Maskennavigation, Menüs.
    /// </summary>
    public partial class HauptfensterViewModel : ViewModelBase
    {
        #region Hauptmenü-Befehle
        // ---- Hardware-Funktionen ----

        /// <summary>
        /// Fragt vor einem Neustart des Geräts nach. Nur nach ausdrücklicher Zustimmung <c>true</c>.
        /// </summary>
        private static async Task<bool> NeustartFragenAsync(string ip)
        {
            // Returns true only for DialogErgebnis.Ja, so Nein or any other result cancels. The
            // {0} placeholder in the prompt text is replaced by the device IP.
            return await Dialog.ZeigeAsync(Ausgabetexte.RestartObsatra.Replace("{0}", ip),
                                           Ausgabetexte.Question,
                                           DialogKnoepfe.JaNein)
                   == DialogErgebnis.Ja;
        }
        /// <summary>
        /// Startet das Gerät mittels ForceReboot neu.
        /// </summary>
        [RelayCommand]
        public async Task GeraetReboot()
        {
            // The IP is read before the prompt, so the dialog names the same device that
            // ForceReboot is later sent to.
            var ip = DataLoaderFactory.Instance.IpAddress;
            if (!await NeustartFragenAsync(ip)) return;

            // The test-run check comes after the prompt, so test runs still show the dialog but
            // never contact the device.
            if (StartArgumente.TestLauf) { Console.WriteLine("Reboot: im Testlauf gesperrt"); return; }
            // Unlike GeraetRestart, no secure token is fetched before this call.
            ObsaTra.Model.Client.ObsaTraClientProzessor.ForceReboot(ip);
        }
        /// <summary> Startet die Software des Geräts neu. </summary>
        [RelayCommand]
        public async Task GeraetRestart()
        {
            string ip = DataLoaderFactory.Instance.IpAddress;
            if (!await NeustartFragenAsync(ip)) return;

            if (StartArgumente.TestLauf) { Console.WriteLine("Restart: im Testlauf gesperrt"); return; }
            try
            {
                // A restart needs a secure token first. A null token is handled as no connection:
                // a warning is shown and Restart is never called.
                var token = await ObsaTra.Model.Client.ObsaTraClientProzessor.GetSecureToken(ip, 10);
                if (token == null)
                {
                    await Dialog.ZeigeAsync(Ausgabetexte.NoConnectionTo.Replace("{0}", ip), Ausgabetexte.Warning, DialogKnoepfe.Ok);
                    return;
                }
                ObsaTra.Model.Client.ObsaTraClientProzessor.Restart(ip, token);
            }
            catch (Exception ex)
            {
                // Exceptions from the token request or the restart are logged as serious, and the
                // same no-connection warning is shown as for a null token.
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS,
                    "Restart des obsatra " + ip + " fehlgeschlagen: " + ex.Message);
                await Dialog.ZeigeAsync(Ausgabetexte.NoConnectionTo.Replace("{0}", ip), Ausgabetexte.Warning, DialogKnoepfe.Ok);
            }
        }
        #endregion

        #region Handler
        /// <summary>
        /// Setzt die Verbindungsanzeige auf "Bitte warten" und blendet die Statusbilder aus.
        /// </summary>
        private void VerbindungWarten()
        {
            // All three visibility and upload flags are cleared, so neither status image shows and
            // upload stays off until VerbindungPruefenAsync sets them again.
            VerbindungText = Ausgabetexte.PleaseWait;
            OnlineBildSichtbar = false;
            OfflineBildSichtbar = false;
            UploadOnline = false;
        }
        #endregion

        #region online
        /// <summary>
        /// Prüft Verbindung und Synchronisationsstand des geladenen Geräts.
        /// </summary>
        public async Task VerbindungPruefenAsync()
        {
            var loader = DataLoaderFactory.Instance;
            // Returns without checking while data is loading, while an earlier check is still
            // awaiting (_pruefungLaeuft), or when there is no active module or composite.
            if (Laedt || _pruefungLaeuft || loader.GetActiveModule() == null || loader.TaltanorComposite == null) return;

            // The flag is set before the try, so the finally block clears it even if IsOnline or
            // the hash comparison throws.
            _pruefungLaeuft = true;
            try
            {
                var online = loader.TaltanorComposite.IsOnline(loader.IpAddress);
                // Online shows the IP and version, for example an IP followed by " | " and the
                // composite's version; offline shows the Offline text instead.
                VerbindungText = online ? loader.IpAddress + " | " + loader.TaltanorComposite.Version : Ausgabetexte.Offline;
                SetFooterText();

                OnlineBildSichtbar = online;
                OfflineBildSichtbar = !online;
                UploadOnline = online;
                // Raised by hand so bindings re-read SoftRestartMoeglich after the online state
                // changed.
                OnPropertyChanged(nameof(SoftRestartMoeglich));

                // Awaited inside the try, so _pruefungLaeuft stays set until the hash comparison
                // has finished too.
                await SynchronisationPruefenAsync(online);
            }
            finally { _pruefungLaeuft = false; }
        }

        /// <summary>
        /// prüft Synchronisation
        /// </summary>
        private async Task SynchronisationPruefenAsync(bool online)
        {
            // When offline, the sync command is switched off without contacting the device.
            if (!online) { SynchronisierenAktiv = false; return; }

            var fac = DataLoaderFactory.Instance;
            try
            {
                // Path, timestamp, IP and composite are saved before the await so they can be
                // compared with the factory's state afterwards.
                var datei = fac.FullPath;
                var zeitstempel = fac.TimeStamp;
                var ip = fac.IpAddress;
                var composite = fac.TaltanorComposite;
                // The IP and module list come from the saved composite, so the hashes belong to
                // the data that was open when the request started.
                var hashDaten = await ObsaTra.Model.Client.ObsaTraClientProzessor.GetHashModules(ip, composite.GetModules(), false);
                // während des Awaits kann ein anderes Stück geöffnet worden sein
                if (Laedt
                    || fac.TaltanorComposite == null || !ReferenceEquals(fac.TaltanorComposite, composite)
                    || fac.FullPath != datei || fac.TimeStamp != zeitstempel || fac.IpAddress != ip)
                    return;

                // Reached only when nothing changed during the await. The comparison sets
                // ObsatraChanged and ConfigChanged, which drive the sync command below.
                composite.CheckHasValesEqual(hashDaten);
                // Either flag enables synchronizing, for example when the device changed and the
                // local configuration did not.
                SynchronisierenAktiv = composite.ObsatraChanged || composite.ConfigChanged;

                // Meldung geräteseitige Datenänderung (einmalig)
                if (_meldungGeraetGeaendert && composite.ObsatraChanged)
                {
                    // The flag is cleared before the dialog is awaited, so later checks skip this
                    // message until something else sets the flag again.
                    _meldungGeraetGeaendert = false;
                    await Dialog.ZeigeAsync(Ausgabetexte.ObsatraDataChanged, "", DialogKnoepfe.Ok);
                }
            }
            catch (Exception ex)
            {
                // The full exception text is logged, and SynchronisierenAktiv keeps its previous
                // value.
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS,
                    "Synchronisationsprüfung (Hash-Abgleich) fehlgeschlagen: " + ex);
            }
        }
        #endregion

        #region SearchResult
        /// <summary>
        /// Baut bei neuen Suchergebnissen die Gerätehierarchie und das Datenmenü neu auf.
        /// </summary>
        public void SuchergebnisPruefen()
        {
            // Skipped during loading so the menu is not rebuilt while data is being swapped.
            if (Laedt) return;
            var loader = DataLoaderFactory.Instance;
            // The time is taken before UpdateSSA runs and is stored only when UpdateSSA returns
            // true, so the next call passes the start time of the last successful update.
            var approach = DateTime.Now;
            if (loader.UpdateSSA(_lastUpdateSSAs))
            {
                _lastUpdateSSAs = approach;
                // The hierarchy is rebuilt before the data menu is rebuilt from the updated search
                // results.
                loader.NetworkSSAs.BuildMasterSlaveHierarchy();
                DatenMenue = DatenMenueBauen();
                // DatenMenue is a plain auto-property, so the change has to be raised by hand for
                // bindings to see the new list.
                OnPropertyChanged(nameof(DatenMenue));
            }
        }

        /// <summary> Sucht erneut nach Geräten im Netz. </summary>
        [RelayCommand]
        public async Task DownloadAktualisieren()
        {
            // Does nothing unless network operation is enabled.
            if (!Netzbetrieb.Freigegeben) return;
            await DataLoaderFactory.Instance.SearchSSAAsync();
            DatenMenue = DatenMenueBauen();
            OnPropertyChanged(nameof(DatenMenue));
        }
        #endregion

        #region Upload
        /// <summary> Prüft die Daten und lädt sie auf das Gerät hoch. </summary>
        [RelayCommand]
        public async Task Upload()
        {
            var loader = DataLoaderFactory.Instance;
            // Without open data there is nothing to upload.
            if (loader.IsClosed() || loader.GetDataLoader() == null) return;
            // Three steps run in order, each only if the one before succeeded: pre-check, the
            // upload dialog, then marking the composite as synced.
            var ok = await UploadPruefenAsync();
            if (ok) ok = await Masken.Auswahl.UcUpload.ZeigeAsync();
            if (ok) loader.TaltanorComposite.MarkSyncedAfterUpload();
        }
        private async Task<bool> UploadPruefenAsync()
        {
            // Without a mask, unsaved data is not checked. If the mask reports unsaved changes and
            // the user cancels, the upload stops here.
            var abbruch = Maske != null && await Maske.AbbruchWegenUngespeicherterDatenAsync();
            if (abbruch) return false;
            var pruefung = DataLoaderFactory.Instance.GetDataLoader().CheckErrorBevoreUpload();
            // Only serious errors and errors go into the text, which both dialogs below show under
            // their own heading.
            var msg = $"{pruefung.GetMessageString(new[] { ObsaTra.Model.MessageType.ERROR_SERIOUS, ObsaTra.Model.MessageType.ERROR }, false, int.MaxValue)}";

            // The gate decides from error, serious error and login level: Allowed uploads without
            // asking, AllowedWithConfirm lets the user override with OK, anything else blocks the upload.
            switch (ObsaTra.Model.Mux.MuxUpload.GetUploadGate(pruefung.HasError(), pruefung.HasErrorSerious(), ObsaTra.Model.ObsaTraConfig.Instance.GetLoginLevel()))
            {
                case ObsaTra.Model.Mux.UploadGate.Allowed:
                    return true;

                case ObsaTra.Model.Mux.UploadGate.AllowedWithConfirm: // Benutzer darf die Fehler ignorieren ("Meldung überstimmen")
                    return await Dialog.ZeigeAsync(Ausgabetexte.IgnoreUploadErrorInConfig + Environment.NewLine + Environment.NewLine + msg,
                                                   Ausgabetexte.Error,
                                                   DialogKnoepfe.OkAbbrechen) == DialogErgebnis.Ok;

                // Any other gate value blocks the upload and only shows the error text.
                default: // kein Upload
                    // Serious errors get a support hint in front of the usual text; otherwise
                    // nothing is added.
                    string defectMsg = pruefung.HasErrorSerious() ? Ausgabetexte.PleaseCallTheSupport + Environment.NewLine + Environment.NewLine : "";
                    await Dialog.ZeigeAsync(defectMsg + Ausgabetexte.NoUploadErrorInConfig + Environment.NewLine + Environment.NewLine + msg,
                                            Ausgabetexte.Error,
                                            DialogKnoepfe.Ok);
                    return false;
            }
        }
        #endregion

        #region Menü Gerät
        /// <summary> Gerät direkt eingeben und lesen. </summary>
        [RelayCommand]
        public async Task DownloadIp()
        {
            // If the user refuses to close the current data, nothing changes.
            if (!await AktuelleDatenSchliessenAsync()) return;
            PrepareDataLoaderSwap();
            DatenGeladen = false;
            // Laedt stays true while the download dialog is open, so the connection and search
            // checks return early during that time.
            Laedt = true;
            LadeText = string.Empty;
            SetProgramTitle();
            var (erfolg, ip) = await Masken.Auswahl.UcDownload.ZeigeAsync();
            // Cleared after the dialog whatever its result, before the data is opened or reset.
            Laedt = false;
            var factory = DataLoaderFactory.Instance;
            if (erfolg)
            {
                // Opens the downloaded file with the module id looked up for the IP. The IP is
                // written to the factory after the open.
                await OeffneAsync(factory.FullPath, factory.GetNetworkModuleId(ip), true, factory.TimeStamp, true);
                DataLoaderFactory.Instance.IpAddress = ip;
            }
            else
            {
                // On failure or cancel, the configurator and the welcome view are reset.
                ResetKonfigurator();
                Begruessung.Aktualisieren(null, null);
            }
        }

        /// <summary> Gerät aus einer Liste auswählen und laden. </summary>
        [RelayCommand]
        public async Task DownloadAuswahl()
        {
            var taltanorModule = await Masken.Auswahl.FrmSelectObsatra.ZeigeAsync();
            // A cancelled selection returns null and loads nothing.
            if (taltanorModule != null) await GeraetLaden(taltanorModule);
        }

        /// <summary>
        /// Lädt die Datenbank vom Netzwerkmodul des gewählten Geräts.
        /// </summary>
        [RelayCommand]
        public async Task GeraetLaden(ObsaTra.Model.Components.TaltanorModule taltanorModule)
        {
            // Stops on a null module or when the user refuses to close the current data.
            if (taltanorModule == null || !await AktuelleDatenSchliessenAsync()) return;
            try
            {
                // Without an API client, the Offline text is thrown and then shown by the catch
                // block below.
                if (ObsaTra.Model.Client.ObsaTraClient.ApiClient == null)
                    throw new Exception(Ausgabetexte.Offline);

                var ip = taltanorModule.GetIpAddress();
                var factory = DataLoaderFactory.Instance;
                factory.CreateDownloadFolder();
                // Version and serial number are fetched before the download and stored only after
                // the data has been opened.
                var version = await ObsaTra.Model.Client.ObsaTraClientProzessor.GetVersionShort(ip);
                var serialNumber = await ObsaTra.Model.Client.ObsaTraClientProzessor.GetSerialNumber(ip);

                var warte = new ObsaTra.Desktop.Masken.Auswahl.PleaseWaitForm(ObsaTra.Model.Client.PleaseWaitJob.DOWNLOAD_DATA);
                warte.SetDownloadDataParm(ip);
                // Only an Ok result from the wait form opens the downloaded data; any other result
                // leaves the data closed.
                if (await warte.ZeigeAsync() == ObsaTra.Desktop.Masken.Auswahl.BitteWartenErgebnis.Ok)
                {
                    await OeffneAsync(factory.FullPath, factory.GetNetworkModuleId(ip), true, factory.TimeStamp, true);
                    factory.IpAddress = ip;

                    // Opening can fail and leave the factory closed, so the version and serial
                    // number are only stored on open data.
                    if (!factory.IsClosed())
                    {
                        factory.TaltanorComposite.Version = version;
                        factory.SerialNumber = serialNumber;
                        // The version and IP of the newly loaded device are passed on here.
                        await SpuleZurueckAsync(version, ip);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is logged with its stack trace and shown to the
                // user as a plain message.
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR, ex.ToString());
                await Dialog.ZeigeAsync(ex.Message, "", DialogKnoepfe.Ok);
            }

            // Runs after success, cancel and failure alike: if no data ended up open, the welcome
            // view is reset.
            if (DataLoaderFactory.Instance.IsClosed())
            {
                DatenGeladen = false;
                Begruessung.Aktualisieren(null, null);
            }
        }

        /// <summary> Synchronisiert die geladenen Daten mit dem Gerät. </summary>
        [RelayCommand]
        public async Task Synchronisieren()
        {
            var factory = DataLoaderFactory.Instance;
            if (factory.IsClosed() || factory.GetDataLoader() == null) return;
            // Cancel stops here; both other results reload the module.
            var ergebnis = await Masken.Auswahl.SynchronisationForm.ZeigeAsync();
            if (ergebnis == Masken.Auswahl.SynchronisationErgebnis.Abbruch) return;
            // The active module number is saved before the reload, which reopens that same module.
            short nr = factory.GetActiveModuleNr();
            await LadenAsync(factory =>
            {
                // Connections are closed before reloading, and a new snapshot of ERROR messages is
                // started so errors from the sync reload are collected.
                factory.CloseKonfigConnections();
                LogWriter.Instance.NewMessageSnap(ObsaTra.Model.MessageType.ERROR); // Syncfehler
                return factory.LoadModule(nr, string.Empty);
            }, Ausgabetexte.Error);

            if (!DataLoaderFactory.Instance.IsClosed())
            {
                // After a successful reload, the configuration is marked unchanged as of now. An
                // Upload result also sets RefreshHashValues for the next hash comparison.
                DataLoaderFactory.Instance.TaltanorComposite.SetConfigChanged(false, DateTime.Now);
                if (ergebnis == Masken.Auswahl.SynchronisationErgebnis.Upload)
                    DataLoaderFactory.Instance.TaltanorComposite.RefreshHashValues = true;
            }
        }

        [RelayCommand]
        public Task TestVorlagen()
            => ObsaTra.Desktop.Masken.Auswahl.UcTemplateDispencer.ZeigeAsync();
        #endregion

        #region Berechtigungen = Menü
        [RelayCommand]
        public async Task BerechtigungMenue()
        {
            // After the permission dialog, the menu tree is rebuilt for the current login level,
            // and the user menu is refreshed even when there is no tree.
            await ObsaTra.Desktop.Masken.Auswahl.FrmAdminTree.ZeigeAsync();
            if (_menueBaum != null)
            {
                PrepareDataLoaderSwap();
                _menueBaum.CrtFormConnectorTree(ObsaTra.Model.ObsaTraConfig.Instance.GetLoginLevel());
                FillTreeNode();
            }
            SetUserMenue();
        }
        #endregion

        #region Menü Tools
        /// <summary> Systemjournal </summary>
        [RelayCommand]
        public void SystemJournal() => ObsaTra.Desktop.Masken.Auswahl.SystemJournalLogForm.Zeige();

        /// <summary> Transaktionsjournal </summary>
        [RelayCommand]
        public void Transaktionen() => ObsaTra.Desktop.Masken.Auswahl.TransactionTableForm.Zeige();
        #endregion

        #region Weitere Menüs
        public List<object> EntwicklerMenue { get; private set; }

        // Menüs bauen
        private List<object> EntwicklerMenueBauen()
        {
            // Entries depend on the login level and on whether a data loader is open.
            var userLevel = ObsaTra.Model.ObsaTraConfig.Instance.GetLoginLevel();
            var actLoader = ObsaTra.DataManager.DataLoaderFactory.Instance.GetDataLoader();
            bool geradeGeoeffnet = actLoader != null;

            var menue = new List<object>();
            if (ObsaTra.Model.Mux.MuxTaltanorUser.MayEditValidFields(userLevel))
                menue.Add(new MenueEintrag(Ausgabetexte.MN_mniAdminValidFields, "FieldPermissions_16px",
                    geradeGeoeffnet ? FeldBerechtigungCommand : null));
            // The SQL script entry is hidden only when data is open, opening it failed, and the
            // user is at CUSTOMER level. Any one of these missing keeps it visible.
            if (!geradeGeoeffnet || !actLoader.ErrorOpeningFile || userLevel != ObsaTra.Model.TaltanorUserLevel.CUSTOMER)
                menue.Add(new MenueEintrag(Ausgabetexte.MN_mniSqlScript, "SqlScript_16px", SqlSkriptCommand));

            menue.Add(new Avalonia.Controls.Separator());
            menue.Add(new MenueEintrag(Ausgabetexte.MN_mniTaltanorSystemFiles, "SystemFileSizes_16px", SystemDateienCommand));
            menue.Add(new Avalonia.Controls.Separator());
            // Both journals get a command only while data is open.
            menue.Add(new MenueEintrag(Ausgabetexte.MN_mniSystemJournal, "SystemJournal_16px", geradeGeoeffnet ? SystemJournalCommand : null));
            menue.Add(new MenueEintrag(Ausgabetexte.MN_mniTransaktionen, "TransactionJournal_16px", geradeGeoeffnet ? TransaktionenCommand : null));
            // The screenshots entry, with no command, appears without open data or at DEVELOPMENT
            // level.
            if (!geradeGeoeffnet || userLevel == ObsaTra.Model.TaltanorUserLevel.DEVELOPMENT)
            {
                menue.Add(new Avalonia.Controls.Separator());
                menue.Add(new MenueEintrag(Ausgabetexte.MN_mniScreenshots, "Screenshots_16px", null));
            }
            return menue;
        }

        /// <summary> Feldberechtigungen bearbeiten. </summary>
        [RelayCommand]
        public void FeldBerechtigung()
        {
            // The current view is passed only if it shows this Maske; otherwise null is passed
            // along with the mask.
            ObsaTra.Desktop.Masken.Auswahl.FrmAdminFields.Zeige(
                Maske,
                ReferenceEquals(ObsaTra.Desktop.Masken.MaskeView.Aktuelle?.DataContext, Maske)
                    ? ObsaTra.Desktop.Masken.MaskeView.Aktuelle
                    : null);
        }

        [RelayCommand]
        public Task CanNodeObjekte()
            => Masken.Auswahl.FrmCanNodeObjects.ZeigeAsync();

        /// <summary>
        /// Zeigt die Optionen.
        /// </summary>
        [RelayCommand]
        public async Task Optionen()
        {
            // Without a folder picker, folder selection yields null. The image picker offers only
            // bitmap, JPEG, GIF and PNG files.
            await Masken.Auswahl.FrmOptionen.ZeigeAsync(
                o => OrdnerWaehlen == null ? Task.FromResult<string>(null) : OrdnerWaehlen(o),
                () => ImportDateiWahl(V2Texte.HF_BildWaehlen, new[] { V2Texte.HF_Bilddateien + "|*.bmp;*.jpg;*.jpeg;*.gif;*.png" }, null));
            SetUserMenue();
        }

        /// <summary> Produkttastenlayout </summary>
        [RelayCommand]
        public Task ProdukttastenLayout()
        {
            return Masken.Auswahl.FrmProdukttastenLayout.ZeigeAsync(() =>
            {
                // The current mask is rebuilt after a layout change only when it is the product
                // key list.
                if (Maske is Masken.Stammdaten.UcProductKeyListViewModel)
                    AktuelleMaskeNeu();
            });
        }

        public List<object> UeberMenue { get; private set; }

        private List<object> UeberMenueBauen()
        {
            var menue = new List<object> {
                new MenueEintrag(Ausgabetexte.MN_mniVersion, "Info_On_16px", InfoCommand),
                new MenueEintrag(Ausgabetexte.MN_mniThirdPartyLicenses, "ThirdPartyLicenses_16px", LizenzenCommand),
            };
            // The log entry is added only for levels allowed to display the log.
            if (ObsaTra.Model.Mux.MuxTaltanorUser.MayDisplayLog(ObsaTra.Model.ObsaTraConfig.Instance.GetLoginLevel()))
                menue.Add(new MenueEintrag(Ausgabetexte.MN_mniDisplayLog, "ShowLog_16px", LogAnzeigenCommand));
            return menue;
        }
        #endregion

        #region Header-Hinweis
        /// <summary>
        /// Hinweis
        /// </summary>
        private void HinweisPruefen()
        {
            // Shown only when data is loaded and the snapshot has messages. A null snapshot makes
            // the comparison false, and any exception hides the hint.
            try { HinweisSichtbar = DatenGeladen && LogWriter.Instance.GetMessageSnap()?.Count > 0; }
            catch (Exception) { HinweisSichtbar = false; }
        }

        [RelayCommand]
        public async Task Info()
        {
            // Without a loader, only the snapshot messages are listed between separator lines, or
            // a no-error notice is shown.
            if (DataLoaderFactory.Instance.GetDataLoader() == null)
            {
                var zeilen = new List<string>();
                var meldungen = LogWriter.Instance.GetMessageSnap();
                if (meldungen != null && meldungen.Count > 0)
                {
                    zeilen.AddRange(new[] { "======================================================", Ausgabetexte.ErrorFound, "======================================================", "" });
                    zeilen.AddRange(meldungen.Select(s => s.TaltanorMessage.MessageText));
                }
                else
                {
                    zeilen.AddRange(new[] { "======================================================", Ausgabetexte.NoErrorFound, "======================================================" });
                }
                await ObsaTra.Desktop.Masken.Auswahl.FrmInfo.ZeigeAsync(zeilen, Ausgabetexte.Info, Ausgabetexte.Save);
                return;
            }
            // With a loader, the database check is run, the PLU check is offered, and the report
            // is built from both.
            var dbCheck = await PluMaxPruefungAnbietenAsync(RunDbCheck());
            await ObsaTra.Desktop.Masken.Auswahl.FrmInfo.ZeigeAsync(
                ObsaTra.Model.ConfigCheckReportBuilder.Build(DataLoaderFactory.Instance.GetDataLoader(), dbCheck),
                Ausgabetexte.Info, Ausgabetexte.Save);
        }

        [RelayCommand]
        public async Task Lizenzen()
        {
            // The license text is expected in the program folder; if it is missing, an error
            // naming the path is shown.
            string path = System.IO.Path.Combine(ObsaTra.Model.Util.GetTaltanorPgmFolder(), "Drittanbieter-Lizenzen.txt");
            if (!System.IO.File.Exists(path)) { await ObsaTra.Desktop.Masken.Dialog.ZeigeAsync(Ausgabetexte.MissingFile.Replace("{0}", path), Ausgabetexte.Error, ObsaTra.Desktop.Masken.DialogKnoepfe.Ok); return; }

            // In test runs the path is only printed, not opened.
            if (StartArgumente.TestLauf) Console.WriteLine("Lizenzen: würde öffnen " + path);
            else ObsaTra.Model.Util.OpenFileWithDefaultProgram(path);
        }

        [RelayCommand]
        public void LogAnzeigen() => ObsaTra.Desktop.Masken.Auswahl.FrmLog.Zeige();

        /// <summary>
        /// Zeigt die aktuellen Hinweise und Fehlerinformationen der Anwendung und bietet danach das Hochladen des Berichts an.
        /// </summary>
        [RelayCommand]
        public async Task Hinweis()
        {
            var factory = DataLoaderFactory.Instance;
            // The IP is saved first and written back after the report upload, which closes and
            // reloads the module.
            string actIP = factory.IpAddress;
            await Masken.Auswahl.FrmHinweis.ZeigeAsync(LogWriter.Instance.GetMessageSnap());
            // If the data is closed after the hint dialog, the temp database is packed and the
            // active module reopened before the report upload.
            if (factory.IsClosed())
            {
                factory.PackActTempDataBase();
                await OeffneAsync(factory.FullPath, factory.GetActiveModuleNr(), true, factory.TimeStamp, false);
            }
            await UploadReport();
            DataLoaderFactory.Instance.IpAddress = actIP;
            HinweisPruefen();
        }

        [RelayCommand]
        public async Task UploadReport()
        {
            if (DataLoaderFactory.Instance.GetDataLoader() == null) return;
            // Only Ja continues; Nein and Abbrechen both leave without uploading.
            if (await Dialog.ZeigeAsync(Ausgabetexte.AskUploadLog, Ausgabetexte.Upload, DialogKnoepfe.JaNeinAbbrechen) != DialogErgebnis.Ja) return;
            if (StartArgumente.TestLauf) { Console.WriteLine("UploadReport: „Ja“ im Testlauf gesperrt (würde an den Dalretia-Server senden)"); return; }

            var factory = DataLoaderFactory.Instance;
            // The database check is written to the log first, so the uploaded log file contains
            // it.
            LogDbCheck();
            // UploadFtpFile: Tar des Datenstandes + Logdatei an den Support-Ordner auf dem Server
            string destName = ObsaTra.Model.FileUtilities.GetBackupFilename(factory.FullPath,factory.GetDataLoader().GetKeyValueStoreCtl().GetVersion(), ObsaTra.Model.ObsaTraConfig.Instance.GetConfigValueInt(ObsaTra.Model.ObsaTraConfigEnum.BackupCloneIndex));
            string tarFile = System.IO.Path.Combine(ObsaTra.Model.Util.GetTaltanorTmpFolder(), destName + ".tar.bz2");
            short actModuleNr = factory.GetActiveModuleNr();
            // Connections are closed and the temp database packed before the archive reads the
            // temp folder, so the archive holds the current data.
            factory.CloseKonfigConnections();
            factory.PackActTempDataBase();
            ObsaTra.Desktop.Masken.BackupDatei.Erzeugen(factory.GetTempFolder(), tarFile, factory.FilesToExclude(factory.GetTempFolder()));

            var warte = new Masken.Auswahl.PleaseWaitForm(ObsaTra.Model.Client.PleaseWaitJob.UPLOAD_FTP_LOG);
            warte.SetUploadFtpLog(tarFile, LogWriter.Instance.GetLogFilePathAndName());
            await warte.ZeigeAsync();
            // The connections were closed above, so the saved module is reloaded after the upload.
            await LadenAsync(factory => { return factory.LoadModule(actModuleNr, null); }, Ausgabetexte.Error);
        }

        /// <summary>
        /// Schreibt das Ergebnis der Datenbankprüfung ins Log.
        /// </summary>
        private static void LogDbCheck()
        {
            // The current level is saved and BASIC is set so the DBLOG lines are written. Both
            // exit paths restore the saved level.
            var loglevel = LogWriter.Instance.LogLevel;
            LogWriter.Instance.SetLogLevel(ObsaTra.Model.MessageType.BASIC);
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.DBLOG, "------------------------- Start DBLog -------------------------");
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.DBLOG, "");
            var dataLoader = ObsaTra.DataManager.DataLoaderFactory.Instance.GetDataLoader();
            if (dataLoader == null)
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.DBLOG, "Keine Datenbankverbindung");
                LogWriter.Instance.SetLogLevel(loglevel);
                return;
            }
            // Data that still needs converting is not checked; only a not-supported notice is
            // logged.
            if (dataLoader.DataHasToBeConverted)
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.DBLOG, Ausgabetexte.VersionNotSupported);
            }
            else
            {
                var dbCheck = RunDbCheck();
                var reportStringList = dbCheck.ReportStringList();
                foreach (var zeile in reportStringList)
                    LogWriter.Instance.Log(ObsaTra.Model.MessageType.DBLOG, zeile, null);
            }
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.DBLOG, "");
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.DBLOG, "------------------------- End DBLog -------------------------");
            LogWriter.Instance.SetLogLevel(loglevel);
        }
        #endregion

        #region Daten
        public List<object> DatenMenue { get; private set; }
        #endregion
    }
    #endregion
}
