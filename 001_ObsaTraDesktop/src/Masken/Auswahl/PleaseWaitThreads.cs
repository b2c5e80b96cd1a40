using Newtonsoft.Json;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Client;
using ObsaTra.Model.DataCtl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    /// <summary>
    /// Runs a transfer in the background thread and reports its result through the callback; an
    /// exception is logged (and handed to the optional handler) and counts as a failure.
    /// </summary>
    internal static class ThreadLauf
    {
        internal static void Ausfuehren(Func<Task<bool>> ablauf, ObsatraThreadCallback resultCallback, string logText, Action<Exception> beiFehler = null)
        {
            bool success;
            try
            {
                success = ablauf().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, logText + ex);
                beiFehler?.Invoke(ex);
                success = false;
            }
            resultCallback(success);
        }
    }

    /// <summary>
    /// Firmware-Update fuer Geraete vor Version 62: Update-Datei (und MD5-Datei) an das Geraet
    /// senden; bei direktem Update das Einspielen sofort ausloesen.
    /// </summary>
    public class Thread_UPLOAD_OBSATRA_UPDATE
    {
        private readonly bool updateHX2;
        private readonly string updateFile;
        private readonly string updateFileMd5;
        private readonly ObsatraThreadCallback resultCallback;
        private readonly string ip;
        private readonly int modulNr;
        private readonly bool directUpdate;

        public Thread_UPLOAD_OBSATRA_UPDATE(bool updateHX2, string updateFile, string updateFileMd5,
            ObsatraThreadCallback resultCallback, string ip, int modulNr, bool directUpdate)
        {
            this.updateHX2 = updateHX2;
            this.updateFile = updateFile;
            this.updateFileMd5 = updateFileMd5;
            this.resultCallback = resultCallback;
            this.ip = ip;
            this.modulNr = modulNr;
            this.directUpdate = directUpdate;
        }

        // Laeuft im Hintergrund-Thread und meldet das Ergebnis ueber den Callback.
        public void RunObsatraUpdateAsync() => ThreadLauf.Ausfuehren(UpdateAsync, resultCallback, "RunObsatraUpdateAsync: ");

        private async Task<bool> UpdateAsync()
        {
            LogWriter.Instance.Log(MessageType.INFO, "AutoUpdate " + updateFile + " --> " + ip + " (Modul " + modulNr + ")");
            SscmToken token = await ObsaTraClientProzessor.GetSecureToken(ip, 10);
            if (token == null)
            {
                return false;
            }
            // Legt bei alten Geraeten den Ordner AutoUpdate an.
            await ObsaTraClientProzessor.SendCommandCrtAutoupdate(ip);
            if (!ObsaTraClientProzessor.UploadDirectUpdateViaWebClient(ip, token, Path.GetDirectoryName(updateFile), Path.GetFileName(updateFile)))
            {
                return false;
            }
            // Ein HX2-Update hat keine MD5-Datei.
            if (!updateHX2
                && !ObsaTraClientProzessor.UploadDirectUpdateViaWebClient(ip, token, Path.GetDirectoryName(updateFileMd5), Path.GetFileName(updateFileMd5)))
            {
                return false;
            }
            return !directUpdate || await ObsaTraClientProzessor.GetAutoupdateNow(ip, token);
        }
    }

    /// <summary>
    /// Firmware-Update fuer Geraete ab Version 62: Datei an den Firmware-Endpunkt senden; bei
    /// direktem Update das Einspielen sofort ausloesen.
    /// </summary>
    public class Thread_UPLOAD_OBSATRA_FIRMWARE_UPDATE
    {
        private readonly bool updateHX2;
        private readonly string updateFile;
        private readonly ObsatraThreadCallback resultCallback;
        private readonly string ip;
        private readonly int modulNr;
        private readonly bool directUpdate;

        public Thread_UPLOAD_OBSATRA_FIRMWARE_UPDATE(bool updateHX2, string updateFile,
            ObsatraThreadCallback resultCallback, string ip, int modulNr, bool directUpdate)
        {
            this.updateHX2 = updateHX2;
            this.updateFile = updateFile;
            this.resultCallback = resultCallback;
            this.ip = ip;
            this.modulNr = modulNr;
            this.directUpdate = directUpdate;
        }

        public void RunObsatraUpdateAsync() => ThreadLauf.Ausfuehren(UpdateAsync, resultCallback, "RunObsatraUpdateAsync: ");

        private async Task<bool> UpdateAsync()
        {
            LogWriter.Instance.Log(MessageType.INFO, "Firmwareupdate " + updateFile + " --> " + ip + " (Modul " + modulNr + ", HX2 " + updateHX2 + ")");
            SscmToken token = await ObsaTraClientProzessor.GetSecureToken(ip, 10);
            if (!ObsaTraClientProzessor.UploadUpdateFirmwareupdate(ip, token, Path.GetDirectoryName(updateFile), Path.GetFileName(updateFile)))
            {
                return false;
            }
            return !directUpdate || await ObsaTraClientProzessor.GetAutoupdateNow(ip, token);
        }
    }

    /// <summary>
    /// Sendet die Konfigurationsdateien des geladenen Datenstands an das Geraet und meldet den
    /// Upload an das Geraet zurueck.
    /// </summary>
    public class Thread_UPLOAD_DATA
    {
        private readonly string ip;
        private readonly ObsatraThreadCallback resultCallback;
        private readonly ObsatraSerialMismatchConfirmation confirmSerialMismatch;
        private readonly ObsatraThreadNotification notification;

        public Thread_UPLOAD_DATA(string ip, ObsatraThreadCallback resultCallback,
            ObsatraSerialMismatchConfirmation confirmSerialMismatch, ObsatraThreadNotification notification)
        {
            this.ip = ip;
            this.resultCallback = resultCallback;
            this.confirmSerialMismatch = confirmSerialMismatch;
            this.notification = notification;
        }

        public void RunUploadObsaTra() => ThreadLauf.Ausfuehren(UploadAsync, resultCallback, "RunUploadObsaTra: ",
            ex => notification(ObsatraThreadNotice.UPLOAD_EXCEPTION, ex.Message));

        private async Task<bool> UploadAsync()
        {
            var factory = DataLoaderFactory.Instance;
            var loader = factory.GetDataLoader();

            // Die Passwoerter der Selfservice-Anbindungen sind mit der Seriennummer verschluesselt:
            // bei einem anderen Geraet erst nachfragen, dann zuruecksetzen.
            string deviceSerial = await ObsaTraClientProzessor.GetSerialNumber(ip);
            string configSerial = loader.GetKeyValueStoreCtl().GetSerialNumberMaster();
            if (configSerial != KeyValueStoreCtl.UnknownSerialNumber
                && !new[] { "", Ausgabetexte.Offline, Ausgabetexte.Unknown, Ausgabetexte.NotFound }.Contains(deviceSerial)
                && deviceSerial != configSerial)
            {
                if (!confirmSerialMismatch(ip, deviceSerial, configSerial))
                {
                    return false;
                }
                if (loader.GetSelfserviceRemotePointCtl()?.ResetPasswords() == true)
                {
                    notification(ObsatraThreadNotice.SELFSERVICE_PASSWORDS_RESET, ip);
                }
            }

            var report = new TaltanorUploadReport
            {
                User = ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_USER_LOGIN, "", false),
                Errors = loader.CheckErrorBevoreUpload()
                    .GetMessage(new[] { MessageType.ERROR_SERIOUS, MessageType.ERROR })
                    .Select(TaltanorMessage.CreateLogString).ToArray(),
            };
            report.ErrorCount = report.Errors.Length;

            // Die Dateien werden geschlossen gesendet; Journale und Abrechnungen bleiben auf dem Geraet.
            string tempFolder = factory.GetTempFolder();
            factory.CloseKonfigConnections();
            bool success = true;
            SscmToken token = null;
            try
            {
                foreach (string file in Directory.GetFiles(tempFolder, "Config*.sqlite"))
                {
                    token = await ObsaTraClientProzessor.GetToken(ip, true);
                    if (!ObsaTraClientProzessor.UploadViaWebClient(ip, token, tempFolder, Path.GetFileName(file)))
                    {
                        success = false;
                        break;
                    }
                }
            }
            finally
            {
                factory.OpenKonfigConnections();
            }
            if (success)
            {
                await ObsaTraClientProzessor.PostReportUpload(ip, token, JsonConvert.SerializeObject(report));
            }
            return success;
        }
    }

    /// <summary>
    /// Laedt die Konfigurationsdateien des Geraets in den temporaeren Ordner des Datenstands.
    /// </summary>
    public class Thread_DOWNLOAD_DATA
    {
        private readonly bool downloadIncJournals;
        private readonly string ip;
        private readonly ObsatraThreadCallback resultCallback;

        public Thread_DOWNLOAD_DATA(bool downloadIncJournals, string ip, ObsatraThreadCallback resultCallback)
        {
            this.downloadIncJournals = downloadIncJournals;
            this.ip = ip;
            this.resultCallback = resultCallback;
        }

        public void InstanceMethodAsync() => ThreadLauf.Ausfuehren(DownloadAsync, resultCallback, "Download von " + ip + ": ");

        private async Task<bool> DownloadAsync()
        {
            // Leere Liste: das Geraet hat nicht fuer jedes Modul geantwortet.
            List<string> files = await ObsaTraClientProzessor.GetFilesFromSSA(ip);
            if (!downloadIncJournals)
            {
                files.Remove("SystemJournal.sqlite");
            }
            if (files.Count == 0)
            {
                return false;
            }

            var factory = DataLoaderFactory.Instance;
            string tempFolder = factory.GetTempFolder();
            Directory.CreateDirectory(tempFolder);
            factory.CloseKonfigConnections();
            foreach (string file in files)
            {
                var token = await ObsaTraClientProzessor.GetToken(ip, false);
                if (!await ObsaTraClientProzessor.Download(ip, token, tempFolder, "", file))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Sendet den Datenstand und die Logdatei per FTP an den Support-Server
    /// (Einstellung DALRETIA_FTP).
    /// </summary>
    public class Thread_FTP
    {
        private readonly string fileName;
        private readonly string ftpLog;
        private readonly ObsatraThreadCallback resultCallback;
        private readonly ObsatraThreadNotification notification;

        public Thread_FTP(string fileName, string ftpLog, ObsatraThreadCallback resultCallback,
            ObsatraThreadNotification notification)
        {
            this.fileName = fileName;
            this.ftpLog = ftpLog;
            this.resultCallback = resultCallback;
            this.notification = notification;
        }

        public void InstanceMethodAsync()
        {
            bool success = true;
            string host = ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.DALRETIA_FTP, "", false);
            try
            {
                using WebClient webClient = new();
                foreach (string file in new[] { fileName, ftpLog }.Where(f => !string.IsNullOrEmpty(f)))
                {
                    LogWriter.Instance.Log(MessageType.INFO, "FTP-Upload " + file + " --> " + host);
                    webClient.UploadFile(new Uri("ftp://" + host + "/" + Path.GetFileName(file)), file);
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "FTP-Upload nach " + host + ": " + ex);
                notification(ObsatraThreadNotice.UPLOAD_EXCEPTION, ex.Message);
                success = false;
            }
            resultCallback(success);
        }
    }
}
