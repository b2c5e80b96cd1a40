/*
 * Talks over HTTP to obsatra devices, addressed by IP, and to a download server. It fetches
 * tokens, versions, module ids, serial numbers, key values and per-module database hashes,
 * downloads and uploads files, and sends restart, reboot and autoupdate commands. Many device
 * calls build their address with GetUrl from the IP, ApiVersion and an endpoint, while the
 * download, upload, report and autoupdate calls build theirs by hand. Calls that need
 * authorization first get a token, usually through GetSecureToken, and put its GetTokenEncrypt()
 * text into the path. Several calls retry a failed request a few times with a short ProzessDelay
 * between tries, log through AddTextMessage or LogWriter, and mostly catch exceptions and report
 * failure through the return value (null, false, an empty string, short.MinValue, a message
 * container or an Ausgabetexte text).
 */
using ExcelDataReader.Log;
using Newtonsoft.Json;
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Tools;
using ObsaTra.Model.Validater;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Security;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ObsaTra.Model.Client
{
    /// <summary>
    /// All members are static, and the only field is the read-only ApiVersion. The shared state
    /// lives outside the class: the ObsaTraClient HTTP clients and the process-wide
    /// ServicePointManager callback that GetUpdateList sets.
    /// </summary>
    public static class ObsaTraClientProzessor
    {
        /// <summary>
        /// GetUrl inserts this segment after "/config/", so the endpoint "version" becomes the path
        /// /config/1.0/version on the device. The hand-built URLs in the upload, report and
        /// autoupdate methods spell out "1.0" themselves, so changing this value does not reach
        /// them.
        /// </summary>
        internal static readonly string ApiVersion = "1.0";

        /// <summary>
        /// Builds one log line from the local time in long time format, the text category and the
        /// message, joined by " | ". For example, REQUEST with "abc" becomes "&lt;time&gt; |
        /// REQUEST | abc". That line is then passed to LogWriter at the given level.
        /// </summary>
        private static void AddTextMessage(MessageType messageType, TextMessageType textMessageType, string message)
        {
            message = DateTime.Now.ToLongTimeString() + " | " + textMessageType.ToString() + " | " + message;
            LogWriter.Instance.Log(messageType, message);
        }

       private static bool ValidateCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a server certificate only when the TLS handshake reported no policy errors,
            // so a name mismatch or a broken chain makes the connection fail.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Builds the list of update entries for display: first the release list, then, for
        /// development logins, a separator and the release-candidate list. Failures are not thrown
        /// but added to the returned list as text.
        /// </summary>
        internal static List<string> GetUpdateList(UpdateSsaData updateSsaData)
        {
            List<string> ret = [];
            // This callback is set process-wide on ServicePointManager, so it governs the TLS
            // checks of every later WebClient connection, not just the one below.
            ServicePointManager.ServerCertificateValidationCallback = ValidateCertificate;
            using (WebClient client = new())
            {
                try
                {
                    // One validator and one message container serve both ProcessUpdateFiles calls.
                    // ProcessUpdateFiles clears the container before each file, so reusing it is
                    // safe.
                    UpdateValidator updateValidator = new();
                    TaltanorMessageContainer messageContainer = new("");
                    ProcessUpdateFiles(client, "https://downloads.example/", updateSsaData, updateValidator, messageContainer, ret);
                    // The release-candidate list is queried only for the DEVELOPMENT login level.
                    // Its entries are converted with isDevelopmentMode true, which lets the
                    // display tell them apart from the release entries above the separator.
                    if (ObsaTraConfig.Instance.GetLoginLevel() == TaltanorUserLevel.DEVELOPMENT)
                    {
                        ret.Add("------------------------------");
                        ProcessUpdateFiles(client, "https://downloads.example/rc.php", updateSsaData, updateValidator, messageContainer, ret, true);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from either download or from deserialization ends here.
                    // Entries added before the failure stay in ret and are followed by the
                    // no-connection text.
                    AddTextMessage(MessageType.ERROR, TextMessageType.ERROR, "Fehler beim Abrufen der Seite: " + ex.Message);
                    // The "{0}" placeholder in the text is filled with the base download address,
                    // even when the failure came from the release-candidate request.
                    ret.Add(Ausgabetexte.NoConnectionTo.Replace("{0}", "https://downloads.example/"));
                }
            }

            return ret;
        }

        /// <summary>
        /// Downloads a JSON object that maps names to string lists and joins the "updatefiles" and
        /// "updatecontainer" entries, in that order. A missing key contributes nothing. Each entry
        /// that UpdateValidator accepts without an error is appended to result, converted by
        /// UpdateConvertToDisplay.
        /// </summary>
        private static void ProcessUpdateFiles(WebClient client, string url, UpdateSsaData updateSsaData, UpdateValidator updateValidator, TaltanorMessageContainer messageContainer, List<string> result, bool isDevelopmentMode = false)
        {
            // DownloadString is synchronous and blocks until the whole reply has been read. A
            // reply that is not a JSON object of string lists throws here, and GetUpdateList
            // catches it.
            Dictionary<string, List<string>> responseData = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(client.DownloadString(url));

            List<string> updateFilesAndContainer = [];
            if (responseData.ContainsKey("updatefiles")) {
                updateFilesAndContainer.AddRange(responseData["updatefiles"]);
            }
            if (responseData.ContainsKey("updatecontainer")) {
                updateFilesAndContainer.AddRange(responseData["updatecontainer"]);
            }
            
            if (updateFilesAndContainer.Count>0) {
                foreach (string updateFile in updateFilesAndContainer) {
                    // The container is cleared first so that errors from an earlier file do not
                    // reject this one. The file name is set on updateSsaData only for the
                    // validation call and then reset to empty, so the shared object does not keep
                    // the last candidate.
                    messageContainer.Clear();
                    updateSsaData.SetUpdateFile(updateFile);
                    updateValidator.ValidateUpdate(updateSsaData, messageContainer);
                    updateSsaData.SetUpdateFile(string.Empty);
                    if (!messageContainer.HasError()) {
                        result.Add(UpdateSsaData.UpdateConvertToDisplay(updateFile, isDevelopmentMode));
                    }
                }
            }
        }

        /// <summary>
        /// Gets a token from the secure endpoint. When its Expiration is known (not -1) and below
        /// minExpirationSec, it waits minExpirationSec + 1 seconds and asks once more. For example,
        /// minExpirationSec 10 and Expiration 4 lead to an 11-second wait. The second token is
        /// returned without another expiry check and can itself be null.
        /// </summary>
        public static async Task<SscmToken?> GetSecureToken(string ip, int minExpirationSec)
        {
            AddTextMessage(MessageType.INFO, TextMessageType.REQUEST, "GetSecureToken for "+ip);
            SscmToken? token = await GetToken(ip, true);
            if (token == null) {
                LogWriter.Instance.Log(MessageType.WARNING, "GetSecureToken: kein Token von " + ip);
                return null;
            }
            if (token.Expiration != -1 && token.Expiration < minExpirationSec)
            {
                AddTextMessage(MessageType.WARNING, TextMessageType.REQUEST, "Retry: GetSecureToken for " + ip);
                await Task.Delay(new TimeSpan(0, 0, minExpirationSec + 1));
                token = await GetToken(ip, true);
            }
            return token;
        }

        /// <summary>
        /// Requests a token from the gettokensecure or gettoken endpoint, with up to four requests,
        /// and deserializes the body with Newtonsoft. It returns null when every attempt fails. Any
        /// exception, such as a connection error, hands over to GetTokenText, which starts a fresh
        /// set of up to four attempts.
        /// </summary>
        public static async Task<SscmToken?> GetToken(string ip, bool secure)
        {
            SscmToken? token = null;
            string url;
            if (secure) {
                url = GetUrl(ip, "gettokensecure");
            } else { 
                url = GetUrl(ip, "gettoken");
            }

            try
            {
                int maxTry = 4;
                int loopNr = 1;
                // A failed status code or an empty answer counts toward the four attempts. The loop
                // ends as soon as a token has been deserialized.
                while ((loopNr <= maxTry) && (token == null))
                {
                    AddTextMessage(MessageType.INFO, TextMessageType.REQUEST, url);
                    using HttpResponseMessage response = await ObsaTraClient.ApiClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        // A body that deserializes to null, such as the JSON literal null, uses up
                        // an attempt but is followed by no delay, unlike a failed status code.
                        token = JsonConvert.DeserializeObject<SscmToken>(await response.Content.ReadAsStringAsync()) as SscmToken;
                        if (token == null) { loopNr++; }
                    }
                    else
                    {
                        AddTextMessage(MessageType.WARNING, TextMessageType.NO_SUCCESS, "Read Token: " + response.ReasonPhrase.ToString());
                        LogWriter.Instance.Log(MessageType.WARNING, "GetToken auf " + url + " konnte nicht ausgeführt werden.");
                        LogWriter.Instance.Log(MessageType.WARNING, "GetToken " + response.ReasonPhrase.ToString());
                        loopNr++;
                        ProzessDelay(loopNr);
                    }
                }
            }
            catch (Exception ex)
            {
                AddTextMessage(MessageType.ERROR_SERIOUS, TextMessageType.ERROR, ex.Message);
                // The fallback's result replaces token outright, so a loop broken off partway
                // leaves nothing behind.
                token = await GetTokenText(ip, secure);
            }

            return token;
        }

        /// <summary>
        /// Runs the same request sequence as GetToken against the same endpoint choice. On an
        /// exception, though, it returns a newly constructed SscmToken instead of null, so the null
        /// checks in GetSecureToken and its callers do not stop on it.
        /// </summary>
        private static async Task<SscmToken?> GetTokenText(string ip, bool secure)
        {
            SscmToken? token = null;
            string url;
            if (secure)
            {
                url = GetUrl(ip, "gettokensecure");
            }
            else
            {
                url = GetUrl(ip, "gettoken");
            }

            try
            {
                int maxTry = 4;
                int loopNr = 1;
                while ((loopNr <= maxTry) && (token == null))
                {
                    AddTextMessage(MessageType.INFO, TextMessageType.REQUEST, url);
                    using HttpResponseMessage response = await ObsaTraClient.ApiClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        token = JsonConvert.DeserializeObject<SscmToken>(await response.Content.ReadAsStringAsync()) as SscmToken;
                        if (token == null) { loopNr++; }
                    }
                    else
                    {
                        AddTextMessage(MessageType.WARNING, TextMessageType.NO_SUCCESS, "Read Token: " + response.ReasonPhrase.ToString());
                        LogWriter.Instance.Log(MessageType.WARNING, "GetToken auf " + url + " konnte nicht ausgeführt werden.");
                        LogWriter.Instance.Log(MessageType.WARNING, "GetToken " + response.ReasonPhrase.ToString());
                        loopNr++;
                        ProzessDelay(loopNr);
                    }
                }

            }
            catch (Exception ex)
            {
                AddTextMessage(MessageType.ERROR_SERIOUS, TextMessageType.ERROR, ex.Message);
                token = new SscmToken();
            }
            return token;
        }

        /// <summary>
        /// Requests GetDbHash/&lt;module&gt; and returns the body text unchanged on the first
        /// success. loopNr starts at 1, rises on each failed status, and the loop stops when it
        /// reaches 4, so at most three requests are made. After that, or on any exception, the
        /// result is string.Empty. GetHashModules and GetFilesFromSSA treat empty as a failure and
        /// the body "-1" as having no hash.
        /// </summary>
        private static async Task<string> GetHash(string ip, int module, bool logUpdate)
        {
            string url = GetUrl(ip, "GetDbHash/" + module.ToString());

            try
            {
                int maxTry = 4;
                int loopNr = 1;
                while (loopNr!= maxTry)
                {
                    // logUpdate controls only this request line; the failure messages below are
                    // always logged.
                    if (logUpdate)
                    {
                        AddTextMessage(MessageType.INFO, TextMessageType.REQUEST, "GetHash für Module " + module.ToString() + " " + ip);
                    }
                    using HttpResponseMessage response = await ObsaTraClient.ApiClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        AddTextMessage(MessageType.WARNING, TextMessageType.NO_SUCCESS, "GetHash: " + response.ReasonPhrase.ToString());
                        loopNr++;
                        ProzessDelay(loopNr);
                    }
                }
                AddTextMessage(MessageType.ERROR_SERIOUS, TextMessageType.ERROR, "GetHash: Schwerer Fehler beim ermitteln des Hascodes für Module " + module.ToString());
                return string.Empty;
            }
            catch (Exception ex)
            {
                AddTextMessage(MessageType.ERROR_SERIOUS, TextMessageType.ERROR, ex.Message);
                LogWriter.Instance.Log(MessageType.WARNING, "GetHash auf " + url + " konnte nicht ausgeführt werden. Wahrscheinlich ist die URL nicht gültig, oder dort ist kein obsatra.");
                return string.Empty;
            }

        }

        /// <summary>
        /// Makes one request to the version endpoint, with no retries, and returns the body. It
        /// returns Ausgabetexte.Offline when there is no ApiClient, when Util.IsIP rejects the IP,
        /// when the status is not a success, or when the request throws. CheckSSAResponse treats
        /// any result other than Offline as proof that the device answered.
        /// </summary>
        public static async Task<string> GetVersionShort(string ip)
        {
            if (ObsaTraClient.ApiClient == null)
            {
                return Ausgabetexte.Offline;
            }
            try
            {
                if (!Util.IsIP(ip, false))
                {
                    return Ausgabetexte.Offline;
                }

                string url = GetUrl(ip, "version");
                using HttpResponseMessage response = await ObsaTraClient.ApiClient.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
              
            }
            catch (Exception)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Version konnte nicht ermittelt werden für ip: " + ip);
            }

            return Ausgabetexte.Offline;
        }

        /// <summary>
        /// Prefers the versiondetailed endpoint. Only a 404 falls back to GetVersionShort, which
        /// makes a second request to the version endpoint. Any other failed status, or an
        /// exception, returns Offline directly.
        /// </summary>
        public static async Task<string> GetVersion(string ip)
        {
            try
            {
                if (ObsaTraClient.ApiClient == null)
                {
                    return Ausgabetexte.Offline;
                }
                if (!Util.IsIP(ip, false))
                {
                    return Ausgabetexte.Offline;
                }

                string url = GetUrl(ip, "versiondetailed");
                using HttpResponseMessage response = await ObsaTraClient.ApiClient.GetAsync(url);
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return await GetVersionShort(ip);
                }
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
             
            }
            catch (Exception)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Version konnte nicht ermittelt werden für ip: " + ip);
            }

            return Ausgabetexte.Offline;
        }

        /// <summary>
        /// Reads the moduleinfo endpoint and returns the id that ModuleInfoResponse parses from it.
        /// short.MinValue is the single failure value for a missing client, an invalid IP, a failed
        /// status, an unparseable answer or an exception. Callers must therefore test for it before
        /// using the result as a module number.
        /// </summary>
        internal static async Task<short> GetModuleId(string ip)
        {
            if (ObsaTraClient.ApiClient == null)
            {
                return short.MinValue;
            }
            if (!Util.IsIP(ip, false))
            {
                return short.MinValue;
            }

            string url = GetUrl(ip, "moduleinfo");
            try
            {
                using HttpResponseMessage response = await ObsaTraClient.ApiClient.GetAsync(url);
                if (!(response.IsSuccessStatusCode))
                {
                    LogWriter.Instance.Log(MessageType.INFO,  "Die Modulnummer konnte nicht ermittelt werden für ip: " + ip + " --> "+response.StatusCode.ToString());
                    return short.MinValue;
                }
                ModuleInfoResponse? moduleInfoResponse = ModuleInfoResponse.Parse(await response.Content.ReadAsStringAsync());
                // A null parse result means the answer did not come from a obsatra device, and it
                // is logged as such.
                if (moduleInfoResponse == null)
                {
                    LogWriter.Instance.Log(MessageType.INFO, "Die Antwort auf moduleinfo stammt nicht von einem obsatra. ip: " + ip);
                    return short.MinValue;
                }
                return moduleInfoResponse.GetModuleId();
            }
            catch (Exception)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Die Modulnummer konnte nicht ermittelt werden für ip: " + ip);
            }
            return short.MinValue;
        }

        /// <summary>
        /// Turns the body of the version endpoint into a TaltanorDeviceVersion through
        /// DBUtilities.GetSystemVersion. There are three outcomes: ConfiguratorOffline when there
        /// is no ApiClient, Reachable with the parsed version on success, and NotReachable on a
        /// failed status or an exception. Unlike GetVersionShort, it does not check the IP with
        /// Util.IsIP first.
        /// </summary>
        internal static async Task<TaltanorDeviceVersion> GetMainVersion(string ip)
        {
            if (ObsaTraClient.ApiClient == null)
            {
                return TaltanorDeviceVersion.ConfiguratorOffline;
            }

            string url = GetUrl(ip, "version");
            try
            {
                using HttpResponseMessage response = await ObsaTraClient.ApiClient.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    return TaltanorDeviceVersion.Reachable(DBUtilities.GetSystemVersion(await response.Content.ReadAsStringAsync()));
                }
                LogWriter.Instance.Log(MessageType.WARNING, "GetMainVersion " + url + " --> " + response.StatusCode.ToString());
                return TaltanorDeviceVersion.NotReachable;
            }
            catch (Exception ex)
            {
                AddTextMessage(MessageType.ERROR_SERIOUS, TextMessageType.ERROR, "GetMainVersion " + url + " " + ex.Message);
            }

            return TaltanorDeviceVersion.NotReachable;
        }

        /// <summary>
        /// Streams an update file from the download server into zielPath, using the
        /// release-candidate folder when useRcPath is true, and reports progress as a percentage.
        /// Errors are collected in the returned container as ERROR messages rather than thrown, so
        /// an empty container means the file was written. An existing local file with the same name
        /// is replaced, because the file stream uses FileMode.Create.
        /// </summary>
        public static async Task<TaltanorMessageContainer> DownloadSsaUpdateFile(string ssaUpdateFile, bool useRcPath, string zielPath, IProgress<int> progress, Action<string> statusUpdate)
        {
            TaltanorMessageContainer ret = new("");

            string url = "https://downloads.example/updatefiles/" + ssaUpdateFile;
            if (useRcPath) {
                url = "https://downloads.example/updatefiles/rc/" + ssaUpdateFile;
            }
            // The same ssaUpdateFile string is used both as the last URL segment and as the local
            // file name.
            string filePathAndName = Path.GetFullPath(Path.Combine(zielPath, ssaUpdateFile));
          
            try
            {
                statusUpdate(Ausgabetexte.Download+" "+url);
                AddTextMessage(MessageType.INFO, TextMessageType.REQUEST, url);
                using HttpResponseMessage response = await ObsaTraClient.ApiDownloadClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                if (response.IsSuccessStatusCode)
                {
                    AddTextMessage(MessageType.INFO, TextMessageType.REQUEST, "Daten werden gelesen...");
                    using (System.IO.Stream contentStream = await response.Content.ReadAsStreamAsync(), fileStream = new FileStream(filePathAndName, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // Without a Content-Length header, totalBytes stays -1, no intermediate
                        // percentages are reported, and only the final 100 is sent.
                        long totalBytes = response.Content.Headers.ContentLength ?? -1L;
                        long totalRead = 0L;
                        byte[] buffer = new byte[8192];
                        bool isMoreToRead = true;

                        do
                        {
                            int read = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                            // A zero-byte read marks the end of the stream. Progress is set to 100
                            // here even when the length was unknown, and continue jumps to the
                            // loop test, which now fails.
                            if (read == 0)
                            {
                                isMoreToRead = false;
                                progress.Report(100);
                                continue;
                            }

                            await fileStream.WriteAsync(buffer, 0, read);
                            totalRead += read;
                            if (totalBytes != -1L)
                            {
                                // Multiplying before dividing keeps integer precision. For
                                // example, 8192 bytes read of 32768 gives 8192*100/32768 = 25.
                                int percent = (int)(totalRead * 100L / totalBytes);
                                progress.Report(percent);
                            }
                        }
                        while (isMoreToRead);
                    }
                    LogWriter.Instance.Log(MessageType.INFO, "GetDownload von " + url + " durchgeführt und nach " + filePathAndName + " geschrieben.");
                    AddTextMessage(MessageType.INFO, TextMessageType.SUCCESS, "Daten geschrieben nach " + filePathAndName);
                   
                }
                else
                {
                    AddTextMessage(MessageType.WARNING, TextMessageType.NO_SUCCESS, response.ReasonPhrase + " " + url);
                    ret.Add(MessageType.ERROR, response.ReasonPhrase + " " + url);
                }
            }
            catch (Exception ex)
            {
                AddTextMessage(MessageType.ERROR_SERIOUS, TextMessageType.ERROR, ex.Message);
                ret.Add(MessageType.ERROR, ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// Reads the device version through GetVersion. Only when the major version is below 62
        /// does it send one syscall request, whose response is not checked. A missing client or a
        /// bad IP is logged before returning, while exceptions are swallowed without a log entry.
        /// </summary>
        public static async Task SendCommandCrtAutoupdate(string ip)
        {
            try
            {
                if (ObsaTraClient.ApiClient == null)
                {
                    LogWriter.Instance.Log(MessageType.WARNING, "SendCommandCrtAutoupdate():" + Ausgabetexte.Offline);
                    return;
                }
                if (!Util.IsIP(ip, false))
                {
                    LogWriter.Instance.Log(MessageType.WARNING, "SendCommandCrtAutoupdate: invalid IP: "+ip);
                    return;
                }
                SsaVersion ssaVersion = new SsaVersion();
                ssaVersion.InitByVersion(await GetVersion(ip));

                if (ssaVersion.Major < 62) {
                    string url = GetUrl(ip, "syscall/sh%20-c%20%22cd%20..&&cd%20..&&cd%20media%20&&%20cd%20update%20&&%20mkdir%20AutoUpdate%22");
                    await ObsaTraClient.ApiClient.GetAsync(url);
                }
            }
            catch (Exception)
            {
                return;
            }

        }
        
        /// <summary>
        /// Downloads fileNameUrlPath + fileName from the device's /download/&lt;token&gt; path into
        /// path/fileName, up to four attempts. It writes to a ".tmp" sibling and moves that over
        /// the target only when the byte count matches Content-Length, or when no length was sent.
        /// It returns true only after the move. On failure any leftover .tmp is removed, and an
        /// existing target file is left untouched.
        /// </summary>
        public static async Task<bool> Download(string ip, SscmToken? token, string path, string fileNameUrlPath, string fileName)
        {
            if (token == null)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Download: kein Token für " + ip + " (" + fileName + ")");
                return false;
            }
            // This address does not go through GetUrl, so it has no /config/<version> part.
            string url = "http://" + ip + "/download/" + token.GetTokenEncrypt() + "/" + fileNameUrlPath + fileName;

            bool result = false;

            string filePathAndName = Path.GetFullPath(Path.Combine(path, fileName));
            string tmpPathAndName = filePathAndName + ".tmp";
            try
            {
                int maxTry = 4;
                int loopNr = 1;
                while ((loopNr <= maxTry)&&(!result))
                {
                    AddTextMessage(MessageType.INFO, TextMessageType.REQUEST, url);

                    using HttpResponseMessage response = await ObsaTraClient.ApiDownloadClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        AddTextMessage(MessageType.INFO, TextMessageType.REQUEST, "Daten werden gelesen...");
                        // When there is no Content-Length header, expectedLength stays -1 and the
                        // length check below is skipped, so any complete stream is accepted.
                        long expectedLength = response.Content.Headers.ContentLength ?? -1L;

                        long actualLength;
                        using (System.IO.Stream contentStream = await response.Content.ReadAsStreamAsync(), fileStream = new FileStream(tmpPathAndName, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await contentStream.CopyToAsync(fileStream);
                            actualLength = fileStream.Length;
                        }
                        // fileStream.Length gibt die tatsächliche Größe der temporären Datei zurück.
                        if (expectedLength != -1L && actualLength != expectedLength)
                        {
                            // Dateilängen stimmen nicht überein: tmp-Datei löschen und erneut versuchen.
                            AddTextMessage(MessageType.WARNING, TextMessageType.NO_SUCCESS, "Download unvollständig: " + actualLength + " von " + expectedLength + " Byte (" + fileName + ")");
                            LogWriter.Instance.Log(MessageType.WARNING, "Download von " + url + " unvollständig: " + actualLength + " von " + expectedLength + " Byte.");
                            File.Delete(tmpPathAndName);
                            loopNr++; ProzessDelay(loopNr);
                            // continue re-tests the loop condition with the raised loopNr, so
                            // after a fourth short file the loop ends with result still false.
                            continue;
                        }
                        // Download vollständig verifiziert: atomar umbenennen.
                        File.Move(tmpPathAndName, filePathAndName, overwrite: true);

                        LogWriter.Instance.Log(MessageType.INFO, "GetDownload von " + url + " durchgeführt und nach " + filePathAndName + " geschrieben.");
                        AddTextMessage(MessageType.INFO, TextMessageType.SUCCESS, "Daten geschrieben nach " + filePathAndName);
                        result = true;
                    }
                    else
                    {
                        AddTextMessage(MessageType.WARNING, TextMessageType.NO_SUCCESS, "GetHash: " + response.ReasonPhrase.ToString());
                        loopNr++;
                        ProzessDelay(loopNr);
                    }
                }
            }
            catch (Exception ex)
            {
                AddTextMessage(MessageType.ERROR_SERIOUS, TextMessageType.ERROR, ex.Message);
                LogWriter.Instance.Log(MessageType.ERROR, "Download von " + url + " fehlgeschlagen: " + ex.Message);
                result = false;
            }
            if (!result)
            {   // Aufräummen tmp-Datei nur löschen wenn vorhanden
                // Errors during cleanup are ignored, so the method still returns false rather than
                // throwing.
                try { if (File.Exists(tmpPathAndName)) File.Delete(tmpPathAndName); } catch (Exception) { }
            }

            return result;
        }

        /// <summary>
        /// Works on a copy of modules, so a change to the caller's list during the awaits cannot
        /// break the enumeration. Each hash that is neither empty nor "-1" is added as
        /// "&lt;ModuleId&gt;:&lt;hash&gt;". A "-1" module is skipped and the scan goes on, while an
        /// empty hash stops it and returns what has been gathered so far. For example, modules 3,
        /// 5, 7 and 9 with hashes "ab", "-1", "" and "cd" give ["3:ab"], and module 9 is never
        /// asked.
        /// </summary>
        public static async Task<List<String>> GetHashModules(string ip, List<TaltanorModule> modules, bool logUpdate)
        {
            List<String> result = [];
            foreach (TaltanorModule taltanorModule in new List<TaltanorModule>(modules))
            {
                string md5 = await GetHash(ip, taltanorModule.ModuleId, logUpdate);
                if (md5 != string.Empty && !md5.Equals("-1"))
                {
                    result.Add(taltanorModule.ModuleId.ToString() + ":" + md5);
                }
                if (md5 == string.Empty)
                {
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Vergleicht die lokalen Dateien mit den vom SSA gemeldeten Hashcodes.
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static async Task<List<String>> GetDeviatingFiles_PC_VS_SSA(string ip, string folder)
        {
            List<String> result = [];

            // The 33 iterations cover module ids 0 through 32. Id 0 maps to the global database,
            // and the other ids map to the names DataLoaderFactory gives.
            for (short i = 0; i < 33; i++)
            {
                string md5Device = await GetHash(ip, i, true);

                string fileName;
                if (i == 0)
                {
                    fileName = "ConfigGlobal.sqlite";
                }
                else
                {
                    fileName = DataLoaderFactory.Instance.GetModulSQLiteName(i);
                }
                string md5Local = FileUtilities.GetFileHashSH1(Path.Combine(folder, fileName));
                // string.Equals is an ordinal, case-sensitive comparison, so both hashes must use
                // the same text form. An empty or "-1" device answer is not filtered here, so it
                // counts as a deviation unless the local hash has the same text.
                if (!md5Device.Equals(md5Local))
                {
                    result.Add(fileName);
                }
            }
            // The image database is asked for under id 999 first, and under id 33 only when 999
            // gives an empty answer or "-1".
            string md5DeviceImage = await GetHash(ip, 999, true);
            if (md5DeviceImage == string.Empty || md5DeviceImage.Equals("-1"))
            {
                md5DeviceImage = await GetHash(ip, 33, true);
            }
            string fileNameImage = "ConfigImages.sqlite";
            string md5LocalImage = FileUtilities.GetFileHashSH1(Path.Combine(folder, fileNameImage));
            if (!md5DeviceImage.Equals(md5LocalImage))
            {
                result.Add(fileNameImage);
            }
            return result;
        }

        /// <summary>
        /// Fragt die vom SSA gemeldeten Hashcodes für Dateien ab. Es wird eine Liste mit gefundenen Dateinamen zurückgegeben.
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static async Task<List<String>> GetFilesFromSSA(string ip)
        {
            List<String> result = [];

            #region Anfragen der MD5-Summen verschiedener Module und der BilddB.

            // A module that answers "-1" is left out and the scan continues. An empty answer for
            // any module from 0 to 32 clears the list and returns it empty, so callers never get a
            // partial module list.
            for (short i = 0; i < 33; i++)
            {
                string md5Device = await GetHash(ip, i, true);

                if (md5Device != string.Empty && !md5Device.Equals("-1"))
                {
                    if (i == 0)
                    {
                        result.Add("ConfigGlobal.sqlite");
                    }
                    else
                    {
                        result.Add(DataLoaderFactory.Instance.GetModulSQLiteName(i));
                    }
                }
                if (md5Device == string.Empty)
                {
                    LogWriter.Instance.Log(MessageType.ERROR, "GetFilesFromSSA: kein Hash für Modul " + i+" von "+ip+" - Download abgebrochen.");
                    result.Clear();
                    return result;
                }
            }
            // The image database is probed only under id 999 here, with no fallback to 33, and a
            // failure at this step does not clear the list.
            string md5DeviceImage = await GetHash(ip, 999, true);
            if (md5DeviceImage != string.Empty && !md5DeviceImage.Equals("-1"))
            {
                result.Add("ConfigImages.sqlite");
            }
            // SystemJournal.sqlite is added from the local configuration alone, without asking the
            // device for a hash.
            if (ObsaTraConfig.Instance.GetDownloadIncSystemJournal())
            {
                result.Add("SystemJournal.sqlite");
            }

            #endregion

            return result;
        }

        /// <summary>
        /// Because this is async void, the caller cannot await it or see its exceptions, and the
        /// outcome shows only in the log. It gets a secure token with at least 10 seconds of
        /// validity, then calls forcereboot when DataLoaderFactory reports major version 51 or
        /// higher and reboot otherwise, with up to four attempts. The version is read from
        /// DataLoaderFactory, not from the device at ip.
        /// </summary>
        public static async void ForceReboot(string ip)
        {
            SscmToken? secureToken = null;
            string? url=null;
            bool result= false;
            int maxTry = 4;
            int loopNr = 1;
            try
            {
                secureToken = await GetSecureToken(ip, 10);
                if (secureToken==null) {
                    AddTextMessage(MessageType.ERROR, TextMessageType.ERROR, "ForceReboot: kein Token von " + ip);
                    return;
                }
                if (DataLoaderFactory.Instance.GetMajorVersion() >= 51)
                {
                    url = GetUrl(ip, secureToken.GetTokenEncrypt() + "/forcereboot");
                }
                else
                { 
                    url = GetUrl(ip, secureToken.GetTokenEncrypt() + "/reboot");
                }
                while ((loopNr <= maxTry) && (!result))
                {
                    AddTextMessage(MessageType.BASIC, TextMessageType.REQUEST, "Try ForceReboot of "+url);
                    using HttpResponseMessage response = await ObsaTraClient.ApiClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        AddTextMessage(MessageType.INFO, TextMessageType.SUCCESS, "ForceReboot: " + response.StatusCode.ToString());
                        result = true;
                    }
                    else
                    {
                        AddTextMessage(MessageType.WARNING, TextMessageType.NO_SUCCESS, "GetHash: " + response.ReasonPhrase.ToString());
                        loopNr++;
                        ProzessDelay(loopNr);
                    }
                }
            }
            catch (Exception ex)
            {
                AddTextMessage(MessageType.ERROR, TextMessageType.ERROR, "ForceReboot: Keine Verbindung zu " + url+" "+ex.Message);
                // When a request throws after a token was obtained, it falls back to Reboot with
                // the same token. Reboot is async void as well, so it carries on without being
                // awaited.
                if (secureToken!=null) {
                    Reboot(ip, secureToken);
                }
            }
        }

        /// <summary>
        /// Sends the restart command using a token the caller already holds, with up to four
        /// attempts on failed status codes. An exception ends the attempts at once and is only
        /// logged.
        /// </summary>
        public static async void Restart(string ip, SscmToken? secureToken)
        {
            if (secureToken== null) {
                AddTextMessage(MessageType.ERROR, TextMessageType.ERROR, "Restart: kein Token von " + ip);
                return;
            }
            string? url = null;
            bool result = false;
            int maxTry = 4;
            int loopNr = 1;
            try
            {
                url = GetUrl(ip, secureToken.GetTokenEncrypt() + "/restart");
                while ((loopNr <= maxTry) && (!result))
                {
                    AddTextMessage(MessageType.BASIC, TextMessageType.REQUEST, "Try Restart of " + url);
                    using HttpResponseMessage response = await ObsaTraClient.ApiClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        AddTextMessage(MessageType.INFO, TextMessageType.SUCCESS, "Restart: " + response.StatusCode.ToString());
                        result = true;
                    }
                    else
                    {
                        AddTextMessage(MessageType.WARNING, TextMessageType.NO_SUCCESS, "Restart: " + response.ReasonPhrase.ToString());
                        loopNr++;
                        ProzessDelay(loopNr);
                    }
                }
            }
            catch (Exception ex)
            {
                AddTextMessage(MessageType.ERROR, TextMessageType.ERROR, "Restart: Keine Verbindung zu " + url+" "+ex.Message);
            }
        }

        /// <summary>
        /// Sends the reboot command using a token the caller holds, with up to four attempts on
        /// failed status codes. It is called directly and also as ForceReboot's fallback when the
        /// forcereboot request throws.
        /// </summary>
        public static async void Reboot(string ip, SscmToken? secureToken)
        {
            if (secureToken== null) {
                AddTextMessage(MessageType.ERROR, TextMessageType.ERROR, "Reboot: kein Token von " + ip);
                return;
            }
            string? url=null;
            bool result = false;
            int maxTry = 4;
            int loopNr = 1;
            try
            {
                url = GetUrl(ip, secureToken.GetTokenEncrypt() + "/reboot");
                while ((loopNr <= maxTry) && (!result))
                {
                    AddTextMessage(MessageType.BASIC, TextMessageType.REQUEST, "Try Reboot of " + url);
                    using HttpResponseMessage response = await ObsaTraClient.ApiClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        AddTextMessage(MessageType.INFO, TextMessageType.SUCCESS, "Reboot: " + response.StatusCode.ToString());
                        result = true;
                    }
                    else
                    {
                        AddTextMessage(MessageType.WARNING, TextMessageType.NO_SUCCESS, "GetHash: " + response.ReasonPhrase.ToString());
                        loopNr++;
                        ProzessDelay(loopNr);
                    }
                }
            }
            catch (Exception ex)
            {
                AddTextMessage(MessageType.ERROR, TextMessageType.ERROR, "Reboot: Keine Verbindung zu " + url + " " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the whole file into memory and sends it in one synchronous PUT to the
        /// firmwareupdate path with the token, typed as application/octet-stream and with a
        /// Content-Disposition naming the file. The response body is decoded as UTF-8 and logged.
        /// WebClient throws on a non-success status, so such a reply also ends in the catch and
        /// returns false, and true means the PUT completed.
        /// </summary>
        public static bool UploadUpdateFirmwareupdate(string ip, SscmToken? tokenSecure, string filePath, string fileName)
        {
            if (tokenSecure == null)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "UploadUpdateFirmwareupdate: kein Token für " + ip);
                return false;
            }
            string url = "http://" + ip + "/config/1.0/firmwareupdate/" + tokenSecure.GetTokenEncrypt() + "/";

            try
            {
                LogWriter.Instance.Log(MessageType.INFO, "Try Upload nach " + url);
                string filePathAndName = Path.GetFullPath(Path.Combine(filePath, fileName));

                WebClient webClient = new();
                webClient.Headers.Add("Content-Disposition", "attachment; filename=\"" + fileName + "\"");
                webClient.Headers.Add("Content-Type", "application/octet-stream");
                Uri requestUri = new(url);
                byte[] data = File.ReadAllBytes(filePathAndName);
                byte[] responseArray = webClient.UploadData(requestUri, "PUT", data);
                string resultString = Encoding.UTF8.GetString(responseArray);
                LogWriter.Instance.Log(MessageType.INFO, "Server response: " + resultString);
                LogWriter.Instance.Log(MessageType.INFO, "...Done " + data.Length.ToString());
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "UploadViaWebClient: Keine Verbindung zu " + url);
                LogWriter.Instance.Log(MessageType.WARNING, ex.ToString());
                return false;
            }

        }

        /// <summary>
        /// Uses the same one-shot PUT pattern as the firmware upload, sent to
        /// upload/db/&lt;token&gt;/&lt;fileName&gt;, without extra headers and without reading the
        /// response. There is no retry, and any exception, including a non-success status raised by
        /// WebClient, returns false.
        /// </summary>
        public static bool UploadViaWebClient(string ip, SscmToken? tokenSecure, string filePath, string fileName)
        {
            if (tokenSecure == null)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "UploadViaWebClient: kein Token für " + ip + " (" + fileName + ")");
                return false;
            }
            string url = "http://" + ip + "/config/1.0/upload/db/" + tokenSecure.GetTokenEncrypt()  + "/" + fileName;

            try
            {
                LogWriter.Instance.Log(MessageType.INFO, "Try Upload nach " + url);
                string filePathAndName = Path.GetFullPath(Path.Combine(filePath, fileName));

                WebClient webClient = new();
                Uri requestUri = new(url);
                byte[] data = File.ReadAllBytes(filePathAndName);

                webClient.UploadData(requestUri, "PUT", data);
                LogWriter.Instance.Log(MessageType.INFO, "...Done " + data.Length.ToString());
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "UploadViaWebClient: Keine Verbindung zu " + url);
                LogWriter.Instance.Log(MessageType.WARNING, ex.ToString());
                return false;
            }

        }
        /// <summary>
        /// POSTs the report string as UTF-8 JSON to taltanorNotifyConfigUpload. A null token only
        /// logs a warning and returns.
        /// </summary>
        public static async Task PostReportUpload(string ip, SscmToken? tokenSecure, String taltanorUploadReport)
        {
            if (tokenSecure == null)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "PostReportUpload: kein Token für " + ip);
                return ;
            }
            string url = "http://" + ip + "/config/1.0/"+ tokenSecure.GetTokenEncrypt() + "/taltanorNotifyConfigUpload";

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    LogWriter.Instance.Log(MessageType.INFO, "PostReportUpload Report: " + taltanorUploadReport);
                    // A separate HttpClient is used here instead of ObsaTraClient.ApiClient. The
                    // response is only logged, and the status does not change the outcome.
                    var responseMessage = await client.PostAsync(url, new StringContent(taltanorUploadReport, Encoding.UTF8, "application/json"));
                    LogWriter.Instance.Log(MessageType.INFO, "PostReportUpload Responce:" + responseMessage?.ToString());
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "PostReportUpload:" + ex.ToString());
                LogWriter.Instance.Log(MessageType.ERROR, "PostReportUpload:" + ex.Message);
            }
        }

        /// <summary>
        /// Works like UploadViaWebClient, except that it sends a single PUT to the
        /// upload/update/&lt;token&gt;/&lt;fileName&gt; path. It returns true only when the PUT
        /// completes.
        /// </summary>
        public static bool UploadDirectUpdateViaWebClient(string ip, SscmToken? tokenSecure, string filePath, string fileName)
        {
            if (tokenSecure == null)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "UploadDirectUpdateViaWebClient: kein Token für " + ip + " (" + fileName + ")");
                return false;
            }
            string url = "http://" + ip + "/config/1.0/upload/update/" + tokenSecure.GetTokenEncrypt()  + "/" + fileName;

            try
            {
                LogWriter.Instance.Log(MessageType.INFO, "Try Upload nach " + url);
                string filePathAndName = Path.GetFullPath(Path.Combine(filePath, fileName));

                WebClient webClient = new();
                Uri requestUri = new(url);
                byte[] data = File.ReadAllBytes(filePathAndName);

                webClient.UploadData(requestUri, "PUT", data);
                LogWriter.Instance.Log(MessageType.INFO, "...Done " + data.Length.ToString());
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "UploadViaWebClient: Keine Verbindung zu " + url);
                LogWriter.Instance.Log(MessageType.WARNING, ex.ToString());
                return false;
            }

        }

        /// <summary>
        /// Triggers autoupdatenow with the token, with up to four attempts. It returns true after
        /// the first success status, once the body has been logged. An exception ends the loop and
        /// returns false.
        /// </summary>
        public static async Task<bool> GetAutoupdateNow(string ip, SscmToken? tokenSecure)
        {
            if (tokenSecure == null)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "GetAutoupdateNow: kein Token für " + ip);
                return false;
            }
            string url = "http://" + ip + "/config/1.0/" + tokenSecure.GetTokenEncrypt()  + "/autoupdatenow";

            bool result = false;
            try
            {
                int maxTry = 4;
                int loopNr = 1;
                while ((loopNr <= maxTry) && (!result))
                {
                    AddTextMessage(MessageType.INFO, TextMessageType.REQUEST, url);
                    using HttpResponseMessage response = await ObsaTraClient.ApiClient.GetAsync(url);
                   
                    if (response.IsSuccessStatusCode)
                    {
                        LogWriter.Instance.Log(MessageType.INFO, "Responce " + url + ": " +  await response.Content.ReadAsStringAsync());
                        result = true;
                    } else {
                        AddTextMessage(MessageType.WARNING, TextMessageType.NO_SUCCESS, "Read Token: " + response.ReasonPhrase.ToString());
                        LogWriter.Instance.Log(MessageType.WARNING, "GetAutoupdateNow auf " + url + " konnte nicht ausgeführt werden.");
                        LogWriter.Instance.Log(MessageType.WARNING, "GetAutoupdateNow " + response.ReasonPhrase.ToString());
                        loopNr++;
                        ProzessDelay(loopNr);
                    }
                }
            }
            catch (Exception ex)
            {
                AddTextMessage(MessageType.ERROR_SERIOUS, TextMessageType.ERROR, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Judges reachability by whether GetVersionShort returns anything other than Offline. The
        /// already validated address is tried first. If it is empty or gets no answer, IpAddress,
        /// IpAddress2 and IpAddress3 are tried in that order, and the first one that answers is
        /// stored through SetIpValidated. AnswerTCP is set on every path, and to false when no
        /// address answers.
        /// </summary>
        public static async Task<bool> CheckSSAResponse(TaltanorModule taltanorModule)
        {
            if (!string.IsNullOrEmpty(taltanorModule.IpAddressValidated))
            {
                string response = await ObsaTraClientProzessor.GetVersionShort(taltanorModule.IpAddressValidated);
                if (!response.Equals(Ausgabetexte.Offline))
                {
                    taltanorModule.AnswerTCP = true;
                    return true;
                }
            }
            string[] ipAdds = [taltanorModule.IpAddress, taltanorModule.IpAddress2, taltanorModule.IpAddress3];
            foreach (string ip in ipAdds)
            {
                if (!string.IsNullOrEmpty(ip))
                {
                    string response = await ObsaTraClientProzessor.GetVersionShort(ip);
                    if (!response.Equals(Ausgabetexte.Offline))
                    {
                        taltanorModule.SetIpValidated(ip);
                        taltanorModule.AnswerTCP = true;
                        return true;
                    }
                }
            }
            taltanorModule.AnswerTCP = false;
            return false;
        }
        private static string GetUrl(string ip, string endpoint)
        {
            // Nothing is escaped, and endpoint is appended as given, so callers pass segments that
            // are already encoded. An endpoint with a leading slash, as GetHwPlattform passes,
            // produces a double slash after the version segment.
            return "http://" + ip + "/config/" + ApiVersion + "/" + endpoint;
        }

        /// <summary>
        /// The return value depends on the cause. It gives Offline when there is no client, an
        /// empty string for an invalid IP, the body on success, NotFound on a 404, and Unknown for
        /// any other status or an exception.
        /// </summary>
        public static async Task<string> GetSerialNumber(string ip)
        {
            try
            {
                if (ObsaTraClient.ApiClient == null)
                {
                    return Ausgabetexte.Offline;
                }
                if (!Util.IsIP(ip, false))
                {
                    return "";
                }

                string url = GetUrl(ip, "serial");
                using HttpResponseMessage response = await ObsaTraClient.ApiClient.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return Ausgabetexte.NotFound;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Seriennummer konnte nicht ermittelt werden für ip: " + ip + ex.ToString());
            }

            return Ausgabetexte.Unknown;
        }


        /// <summary>
        /// Neither ApiClient nor the IP is checked first, so a missing client throws inside the try
        /// and ends as Unknown. Otherwise it returns the body on success and NotFound on a 404.
        /// </summary>
        public static async Task<string> GetHwPlattform(string ip)
        {
            String url = GetUrl(ip, "/hw_platform");
            try
            {
                using HttpResponseMessage response = await ObsaTraClient.ApiClient.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return Ausgabetexte.NotFound;
                }
            }
            catch (Exception ex)
            {
                AddTextMessage(MessageType.ERROR, TextMessageType.ERROR, "GetKeyValue: Keine Verbindung zu " + url + " " + ex.Message);
            }

            return Ausgabetexte.Unknown;
        }



        /// <summary>
        /// Gets a fresh secure token with at least 10 seconds of validity on every call, then reads
        /// keyvalue/&lt;key&gt;, with the key inserted unescaped. It returns the body on success,
        /// NotFound on a 404, and Unknown for any other status, an exception or a missing token.
        /// </summary>
        public static async Task<string> GetKeyValue(string ip, string key)
        {
            SscmToken? secureToken = await GetSecureToken(ip, 10);
            if (secureToken == null)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "GetKeyValue: kein Token für " + ip);
                return Ausgabetexte.Unknown;
            }
            string url = GetUrl(ip, secureToken.GetTokenEncrypt() + "/keyvalue/" + key);
            try
            {
                using HttpResponseMessage response = await ObsaTraClient.ApiClient.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return Ausgabetexte.NotFound;
                }
            }
            catch (Exception ex)
            {
                AddTextMessage(MessageType.ERROR, TextMessageType.ERROR, "GetKeyValue: Keine Verbindung zu " + url+" "+ex.Message);
            }

            return Ausgabetexte.Unknown;
        }

        /// <summary>
        /// Gets a fresh secure token and POSTs jsonData as UTF-8 JSON to the same keyvalue path,
        /// using a new HttpClient. The response is only logged, and nothing about the outcome
        /// reaches the caller.
        /// </summary>
        public static async Task PostKeyValue(string ip, string key, string jsonData)
        {
            SscmToken? secureToken = await GetSecureToken(ip, 10);
            if (secureToken == null)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "PostKeyValue: kein Token für " + ip);
                return;
            }
            string url = GetUrl(ip, secureToken.GetTokenEncrypt() + "/keyvalue/" + key);

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    LogWriter.Instance.Log(MessageType.INFO, "PostKeyValue : " + jsonData);
                    var responseMessage = await client.PostAsync(url, new StringContent(jsonData, Encoding.UTF8, "application/json"));
                    LogWriter.Instance.Log(MessageType.INFO, "PostKeyValue Responce:" + responseMessage?.ToString());
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "PostKeyValue:" + ex.ToString());
                LogWriter.Instance.Log(MessageType.ERROR, "PostKeyValue:" + ex.Message);
            }
        }

        /// <summary>
        /// Blocks the calling thread for 10 ms with Thread.Sleep, not Task.Delay, between two log
        /// lines. loopNr is only logged and does not lengthen the wait, so every retry waits the
        /// same.
        /// </summary>
        private static void ProzessDelay(int loopNr)
        {
            int delayMilliSec = 10;
            AddTextMessage(MessageType.WARNING, TextMessageType.SLEEP, "Ich warte mal " + delayMilliSec + " ms und versuche es dann noch mal..");
            Thread.Sleep(delayMilliSec);
            AddTextMessage(MessageType.WARNING, TextMessageType.SLEEP, "Versuch Nummer: " + loopNr.ToString());
        }
    }
}
