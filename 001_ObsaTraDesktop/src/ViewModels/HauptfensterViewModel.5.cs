using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.Werkzeuge;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static ObsaTra.Desktop.Werkzeuge.ToolKonvertieren;
using System.Diagnostics.CodeAnalysis;
using Avalonia;

namespace ObsaTra.Desktop.ViewModels
{
    public partial class HauptfensterViewModel : ViewModelBase
    {
        [ObservableProperty]
        private string _qualitaetsBild;

        [ObservableProperty]
        private string _loginText;

        [ObservableProperty]
        private string _loginBild;

        [ObservableProperty]
        private bool _entwicklerSichtbar;

        [ObservableProperty]
        private string _entwicklerText;


        [ObservableProperty]
        private ButtonMenue _buttonMenue;

        [ObservableProperty]
        private MaskeViewModel _maske;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SystemDateienCommand))]
        private bool _uploadOnline;

        [ObservableProperty]
        private bool _onlineBildSichtbar;

        [ObservableProperty]
        private bool _offlineBildSichtbar;

        [ObservableProperty]
        private bool _synchronisierenAktiv;

        [ObservableProperty]
        private bool _hinweisSichtbar;

        [ObservableProperty]
        private bool _pwaLeisteSichtbar;

        [ObservableProperty]
        private string _pwaLeisteText;

        [ObservableProperty]
        private IBrush _pwaLeisteFarbe;

        [RelayCommand]
        private async Task LetzteDateiOeffnen(string filename)
        {
            await Oeffnen(filename);
        }


        [RelayCommand]
        private async Task ZwischensicherungLaden()
        {
            if (DatenGeladen == false) return;

            // Automatic safety saving is turned off and stored before the interim save is loaded,
            // so the load is not overwritten by a new auto save.
            Config.AutoSafetySaveActive = false;
            await Config.SaveJsonAsync(true);

            // The interim save sits next to the root directory, not inside it. If it is missing,
            // nothing happens.
            string filename = Path.Join(Path.GetDirectoryName(Config.Rootverzeichnis), "AutoSicherung.zip");
            if (File.Exists(filename))
            {
                await FilenameVerarbeiten(filename);
            }
        }

        [RelayCommand]
        private async Task Login()
        {
            // The same command toggles: when logged in it logs out, falls back to the offline
            // target file and rebuilds the Schank without waiting for it.
            if (DatenGeladen && Config.Loggedin == true) // Logout
            {
                Config.Loggedin = false;
                Config.OfflineSollFilename = "ObsaTra(x-soll).mdb";
                await Config.SaveJsonAsync(true);
                _ = CreateSchankAsync();
                return;
            }

            // When logged out and not admin, the system PIN is asked first. The login dialog is
            // shown afterwards even if the PIN was not entered.
            if (DatenGeladen && (Config.Loggedin == false && CheckAdmin() == false))
            {
                await PinSystemAdmin();
            }
            var login = new Login.ViewModel(this);
            await login.LoadAsync();
            await login.ViewModelShowDialog();
        }

        [RelayCommand]
        private async Task BackupSpeichern()
        {
            if (DatenGeladen == false) return;
            await SaveAsync();

            // The backup zip takes the root file's name with .zip and is written into the root
            // file's parent directory. Errors are swallowed, so a failed backup gives no message.
            if (FilenameRoot != null)
            {
                string filename = FilenameRoot;
                try
                {
                    var item = new ZipItem[1];
                    item[0].Filename = Path.GetFileName(filename);
                    item[0].Data = await File.ReadAllBytesAsync(filename);

                    string Localfilename = Path.Join(
                                Path.GetDirectoryName(Config!.Rootverzeichnis),
                                Path.GetFileNameWithoutExtension(filename) + ".zip");
                    await ToolDateien.WriteZipiAsync(Localfilename, item);
                }
                catch { }
            }
        }

        [RelayCommand]
        private async Task NeueKonfigurationAsync()
        {
            if (DatenGeladen == false) return;
            if (await SecurityOk() == false) return;

            string file = new Tile(0, true, Path.GetFileName(Config.Rootverzeichnis)).Filename;
            string fileLogout = file!;
            // Logged out, the offline target file is also marked as deleted on the server below,
            // in place of the tile file.
            if (Config.Loggedin == false && string.IsNullOrEmpty(Config.OfflineSollFilename) == false)
            {
                fileLogout = Config.OfflineSollFilename;
            }

            if (file != null && fileLogout != null)
            {
                var filedata = new List<byte[]>();

                if (BackupSpeichernVorUpload)
                {
                    FileInfo? backupFileInfo = null;

                    if (Config.Loggedin == false)
                    {
                        // The timestamp uses the sortable "s" format with colons replaced, because
                        // ':' is not allowed in Windows file names.
                        filedata.Add(ZwischensicherungSpeichern());
                        backupFileInfo = new(Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ObsaTra", $"Sicherung({DateTime.Now.ToString("s").Replace(":", "-")}).zip"));
                        try
                        {
                            var zipItem = new ZipItem
                            {
                                Filename = Path.GetFileName(Config.Rootverzeichnis),
                                Data = File.ReadAllBytes(Config.Rootverzeichnis)
                            };

                            await ToolDateien.WriteZipiAsync(backupFileInfo.FullName, [zipItem]);
                        }
                        catch
                        {
                            await Meldungen.ViewModel.Fehleranzeigen($"Sicherung der Datei, konnte nicht im Benutzerverzeichnis der Datei {backupFileInfo.FullName} gespeichert werden." + Environment.NewLine
                                + "Die Konfiguration wird nicht gelöscht.", null);
                            return;
                        }
                    }
                    else
                    {
                        System.Net.HttpStatusCode statusCode;

                        string cookie = await ToolHttp.LoginCookieAsync(Config);
                        (filedata, statusCode) = await ToolHttp.GetZipBytesArrayFromFiles(file, cookie, Config.ServerBackupLimitMb);

                        string meldungSicherung = "Ohne einer aktularisierten Sicherung, " + Environment.NewLine
                        + "kann die Konfiguration nicht erneuert werden.";

                        if (statusCode == System.Net.HttpStatusCode.OK)
                        {
                            try
                            {
                                (filedata[0], _) = ToolCrypt.Wrap(filedata[0], Config.PinRoot!);
                            }
                            catch
                            {
                                // The size is shown in whole KB. For example, 5000 bytes / 1024 is
                                // shown as 4.
                                int length = filedata[0].Length / 1024;
                                await Meldungen.ViewModel.Fehleranzeigen($"Fehler bei der Zip-Datensicherung."+Environment.NewLine+$"Datensicherung(KB): ({length})", meldungSicherung);
                                return;
                            }

                            backupFileInfo = new(Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ObsaTra", $"Sicherung({DateTime.Now.ToString("s").Replace(":", "-")}).zip"));
                            try
                            {
                                var zipItem=new ZipItem
                                {
                                    Filename = Path.GetFileName(backupFileInfo.FullName),
                                    Data = filedata[0],
                                };

                                await ToolDateien.WriteZipiAsync(backupFileInfo.FullName, [zipItem]);
                            }
                            catch
                            {
                                await Meldungen.ViewModel.Fehleranzeigen($"Sicherung der Datei, konnte nicht im Benutzerverzeichnis der Datei {backupFileInfo.FullName} gespeichert werden." + Environment.NewLine
                                   + meldungSicherung, null);
                                return;
                            }
                        }
                        else
                        {
                            await Meldungen.ViewModel.Fehleranzeigen($"Datensicherung vom Stamm: {Config!.Rootverzeichnis}, nicht möglich"+Environment.NewLine
                                +$"Download der Datei: {file}, fehlgeschlagen" + Environment.NewLine
                                + $"{statusCode}" + Environment.NewLine
                               + meldungSicherung, null);
                            return;
                        }
                    }

                    // The plain zip written to Documents is removed again. Only the data collected
                    // in filedata is kept.
                    if (backupFileInfo != null && backupFileInfo.Exists)
                    {
                        // unverschlüsseltes Zip-Backup entfernen
                        File.Delete(backupFileInfo.FullName);
                    }
                }
                // The list of local configuration files is collected before the server is reset.
                // The files themselves are deleted further down.
                var confiFiles = await StructLeeren(Config.Rootverzeichnis!);
                bool confNichtGeloescht = false;

                // Anhand Logindaten Server abfragen,
                // Dateiliste für diesen Benutzer auf Server löschen
                try
                {
                    // A failed upload-list reset is ignored and does not stop the deletion.
                    await ToolHttp.ResetUploadListAsync(Config);
                }
                catch { }

                // -- Server --
                if (Config.Loggedin == true)
                {
                    string statusCode = await LeeresStammVerzeichnisAufServerSpeichernAsync();
                    if (statusCode == "OK")
                    {
                        // A server status of "OK" clears nothing here. A local delete failure
                        // below can still set the flag.
                        confNichtGeloescht = false;
                    }
                    else
                    {
                        await Meldungen.ViewModel.Fehleranzeigen($"Das Benutzerverzeichnis: " + Environment.NewLine + $"{Config.Rootverzeichnis}" + Environment.NewLine + " konnte nicht gelöscht werden" + Environment.NewLine
                                + "im Server" + Environment.NewLine + $"https://{Config.Server}" + Environment.NewLine + "bitte melden Sie den Fehler" + Environment.NewLine + $"{statusCode}", null);
                        confNichtGeloescht = true;
                    }
                }

                await LoadingStart();
                foreach (var kvp in confiFiles)
                {
                    // Deletion stops at the first file that cannot be removed. The rest stay, and
                    // the config is not deleted afterwards.
                    if (await ToolDateien.ExistAndDeleteAsync(kvp.Value) == false)
                    {
                        confNichtGeloescht = true;
                        string titel = "Fehler beim Löschen der Konfiguration";
                        await Meldungen.ViewModel.Fehleranzeigen(titel, $"Datei:" + Environment.NewLine + $"{kvp.Value}" + Environment.NewLine + "kann nicht gelöscht werden");
                        break;
                    }
                }
                await LoadingAktiv(false);
                // Damit nicht nachträglich archivierte Konfiguration gespeichert wird
                await ToolDateien.HttpArchivAsync(Config!, file + ".del");
                await ToolDateien.HttpArchivAsync(Config!, fileLogout + ".del");                

                string meldung = "Um jetzt auf Neu zu starten," + Environment.NewLine
                            + "schließen Sie die Software und" + Environment.NewLine
                            + "starten Sie die Software mit der Datei" + Environment.NewLine
                            + "Start.exe von Verzeichnis:" + Environment.NewLine
                            + $"{Path.GetDirectoryName(Config.Rootverzeichnis)}" + Environment.NewLine
                            + "Falls Start.exe nicht angezeigt wird" + Environment.NewLine
                            + "bitte installieren Sie die Software neu";

                // Config is only deleted when both the server and the local deletion worked. In
                // every case the user is told to restart with Start.exe.
                if (confNichtGeloescht == false)
                {
                    await ConfigLoeschenAsync();
                    await Meldungen.ViewModel.Fehleranzeigen("Konfiguration neu laden", meldung);
                }
                else
                {
                    await Meldungen.ViewModel.Fehleranzeigen(null, meldung);
                }
            }
        }

        [RelayCommand]
        private async Task PinSystemAdmin()
        {
            await Admin.ViewModel.PinEingabe(Config.PinRoot);
        }


        [RelayCommand]
        private async Task KonvertierenAuf(string name)
        {
            if (name == null) return;

            // Renders three widths one after another, each name prefixed with its width in
            // brackets. The loading indicator covers all three.
            ToolModules.DrawKomplexitaet = DrawKomplexitaet.ab;
            await LoadingStart();
            await DrawToPng(1280, "(1280)");
            await DrawToPng(458, "(458)");
            await DrawToPng(194, "(194)");
            await LoadingAktiv(false);
        }

        private async Task DrawToPng(int breite, string vorsatzName)
        {
            await Task.CompletedTask;
        }


        partial void OnDatenGeladenChanged(bool value)
        {
            OnPropertyChanged(nameof(KopfAnzeigen));
            OnPropertyChanged(nameof(BegruessungSichtbar));
            if (!value)
            {
                // When the data is unloaded, the greeting is reset.
                Begruessung.Aktualisieren(null, null);
            }
            SetUserMenue();
            HinweisPruefen();
        }

        partial void OnLaedtChanged(bool value)
        {
            OnPropertyChanged(nameof(BegruessungSichtbar));
        }

        partial void OnMeldungChanged(string value)
        {
            OnPropertyChanged(nameof(HatMeldung));
        }

        // MENÜ

        partial void OnAusgewaehlterKnotenChanged(MenueKnoten oldValue, MenueKnoten newValue)
        {
            // Set while the selection is being reset programmatically, so that change does not
            // start a node switch.
            if(_auswahlZuruecksetzen) return;
            // This is not awaited, because partial change handlers return void.
            KnotenWechselnAsync(oldValue, newValue);
        }


        /// <summary>
        /// Änderung der Bildschirminhaltsdaten
        /// </summary>
        partial void OnMaskeChanged(MaskeViewModel value)
        {
            OnPropertyChanged(nameof(HatMaske));
            OnPropertyChanged(nameof(KopfAnzeigen));
        }
    }
}
