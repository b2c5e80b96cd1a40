/*
 * Wraps a remote REST service for devices, tasks and files behind async methods that report their
 * outcome as text, TaltanorMessage objects or status codes instead of throwing. Each call first
 * gets a bearer token from GetTokenAsync. That method reuses the cached token for 900 seconds
 * after it was fetched; otherwise it posts the decrypted credentials to the token endpoint, and
 * the same response also supplies the key kept in apiKey. Requests are then addressed through the
 * GetPath overloads, given headers by the Add* helpers and sent through one lazily created
 * HttpClient. SetApiUrl, ExpireToken and Dispose clear the cached token, so the next call logs in
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObsaTra.Model.PWA;

namespace ObsaTra.Model
{
    /// <summary>
    /// Holds the state shared by all calls: the base address, the reused HTTP client, the cached
    /// token with its expiry time and the API key. Dispose releases the client and forgets the
    /// credentials.
    /// </summary>
    public class PwaApi : IDisposable
    {
        /// <summary>
        /// Base address that every GetPath overload prepends by plain string concatenation, with no
        /// separator added. It is written only by SetApiUrl.
        /// </summary>
        private string apiUrl;
        private HttpClient _httpClient;
        /// <summary>
        /// The cached token counts as valid only while it is non-null and the current time is
        /// before _accessTokenExpiration. The initial value MinValue means no token has been
        /// fetched yet.
        /// </summary>
        private string _accessToken;
        private DateTime _accessTokenExpiration = DateTime.MinValue;
        /// <summary>
        /// Comes from the token response and is sent as the x-api-key header on every request. It
        /// stays null until the first successful login.
        /// </summary>
        private string apiKey;
        /// <summary>
        /// Raised only by ApiFillOperatorsAsync, after it has replaced the caller's operator list.
        /// </summary>
        public event EventHandler DataLoaded;
        /// <summary>Schlüssel der gespeicherten Anmeldung: Login-Fenster, Optionen und die Anfragen hier</summary>
        public const string LoginSchluessel = "<ENCRYPTION_KEY>";

        /// <summary>
        /// Only chooses the base address. No HTTP traffic happens until the first API or login
        /// call.
        /// </summary>
        public PwaApi(bool argProductive)
        {
            SetApiUrl(argProductive);
            LogWriter.Instance.Log(MessageType.INFO, "PwaApi Instanziiert.");
        }
        /// <summary>
        /// Picks the productive or development address from the flag; a non-empty
        /// TALTANOR_API_BASEURL setting replaces either choice. For example, with argProductive
        /// false and an empty setting, the development address is used.
        /// </summary>
        internal void SetApiUrl(bool argProductive)
        {
            if (argProductive)
            {
                apiUrl = " https://app.service.example/ords/tenant/";
            }
            else
            {
                apiUrl = "https://devapp.service.example/ords/tenant/";
            }
            // Die Einstellung TALTANOR_API_BASEURL geht vor, wenn sie einen Wert hat
            string basisUrl = ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_API_BASEURL, logError: false);
            if (!string.IsNullOrEmpty(basisUrl))
            {
                apiUrl = basisUrl;
            }
            // Clearing the token makes the next GetTokenAsync call fetch a new one from the
            // address that is now in use, even if the old token has not expired yet.
            _accessToken = null;
        }

        /// <summary>
        /// Creates the client on first use with a 30-second timeout and reuses it for every request
        /// except LoginUser. Because Dispose sets the field to null, a later call creates a fresh
        /// client.
        /// </summary>
        private HttpClient HttpClientInstance
        {
            get
            {
                if (_httpClient == null)
                {
                    _httpClient = new HttpClient
                    {
                        Timeout = TimeSpan.FromSeconds(30)
                    };
                }
                return _httpClient;
            }
        }

        // implements IDisposable
        public void Dispose()
        {
            LogWriter.Instance.Log(MessageType.INFO, "PwaApi Dispose.");
            // Setting the field to null after disposal keeps HttpClientInstance from handing out a
            // disposed client; it builds a new one instead.
            _httpClient?.Dispose();
            _httpClient = null;

            // Resetting token, expiry and key means any call after Dispose must log in again.
            _accessToken = null;
            _accessTokenExpiration = DateTime.MinValue;
            apiKey = null;
        }

        protected virtual void OnDataLoaded()
        {
            DataLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The caller passes user and password encrypted with LoginSchluessel; they are decrypted
        /// only into the form body. The credential list is built before the try block, so an
        /// exception from decryption reaches the caller instead of becoming LoginState.ERROR. A
        /// successful login fills the same token, expiry and key cache that GetTokenAsync reads, so
        /// the API calls that follow reuse this token without a second request.
        /// </summary>
        internal async Task<LoginState> LoginUser(string user, string password)
        {
            var content = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("username", Util.DecryptString(LoginSchluessel, user)),
                new KeyValuePair<string, string>("password", Util.DecryptString(LoginSchluessel, password))
            };

            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, new Uri(GetPath("/obsaTraConfiguration/token"))))
                {
                    request.Content = new FormUrlEncodedContent(content);

                    // This request uses its own client with a 60-second timeout instead of the
                    // shared 30-second one.
                    var http = new HttpClient();
                    http.Timeout = TimeSpan.FromSeconds(60);

                    using (var response = await http.SendAsync(request))
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();

                        if (response.IsSuccessStatusCode)
                        {
                            var pwatoken = JsonConvert.DeserializeObject<PwaToken>(responseContent);
                            _accessToken = pwatoken.AccessToken;
                            // The expiry is set locally to 900 seconds after receipt and does not
                            // depend on any lifetime the server might report.
                            _accessTokenExpiration = DateTime.Now.AddSeconds(900); // etwa 15 min
                            apiKey = pwatoken.ApiKey;
                            return LoginState.SUCCESS;
                        }
                        else
                        {
                            LogWriter.Instance.Log(MessageType.ERROR, "Token request failed: " + responseContent);
                            // A rejected login discards any earlier token, so later API calls
                            // request a new one.
                            _accessToken = null;
                            return LoginState.ERROR;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, ex.Message);
                return LoginState.ERROR;
            }
        }

        /// <summary>
        /// Returns the cached token while it is valid. Otherwise it requests a new one with the
        /// same form fields as LoginUser and refreshes token, expiry and apiKey. On an HTTP failure
        /// or an exception it logs and returns null. The callers do not check for null; they still
        /// send their request, and the result comes back through their own error path.
        /// </summary>
        private async Task<string> GetTokenAsync(string user, string password)
        {
            // For example, a token fetched at time t is reused for calls up to just before t+900
            // seconds; a call at t+900 or later triggers a new token request.
            if (_accessToken != null && DateTime.Now < _accessTokenExpiration)
            {
                return _accessToken;
            }

            // Decryption happens only when a new token is needed, and outside the try block, so
            // its exceptions propagate to the calling method's own catch.
            var content = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("username", Util.DecryptString(LoginSchluessel, user)),
                new KeyValuePair<string, string>("password", Util.DecryptString(LoginSchluessel, password))
            };

            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, new Uri(GetPath("/obsaTraConfiguration/token"))))
                {
                    request.Content = new FormUrlEncodedContent(content);

                    using (var response = await HttpClientInstance.SendAsync(request))
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            var pwatoken = JsonConvert.DeserializeObject<PwaToken>(responseContent);
                            _accessToken = pwatoken.AccessToken;
                            _accessTokenExpiration = DateTime.Now.AddSeconds(900); // etwa 15 min
                            apiKey = pwatoken.ApiKey;
                            return _accessToken;
                        }
                        else
                        {
                            LogWriter.Instance.Log(MessageType.ERROR, "Token request failed: " + responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Fetches the device list and replaces the contents of the caller's list in place, so
        /// other references to that list see the new entries. It returns Ausgabetexte.Ok on
        /// success. On failure it returns the response's ToString text, or Ausgabetexte.Error
        /// followed by the exception text, which callers can tell apart from Ok.
        /// </summary>
        public async Task<string> ApiFillOperatorsAsync(List<PwaOperator> pwaOperators, string user, string password)
        {
            try
            {
                string token = await GetTokenAsync(user, password);

                var request = new HttpRequestMessage(HttpMethod.Get, GetPath("/obsaTraConfiguration/v1/devices"));
                AddUserAgent(request);
                AddAcceptJson(request);
                AddAuthorization(request, token);
                AddApiKey(request, apiKey);

                using (var response = await HttpClientInstance.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();

                        PwaDeviceCall deserializedPwaDevices = JsonConvert.DeserializeObject<PwaDeviceCall>(responseBody);
                        // The list is cleared only after deserialization succeeded. If parsing
                        // throws, the catch runs and the old entries remain.
                        pwaOperators.Clear();
                        pwaOperators.AddRange(deserializedPwaDevices.Items);
                        // The event fires after the list is refilled, so handlers already see the
                        // new operators.
                        OnDataLoaded(); // Ereignis auslösen
                        return Ausgabetexte.Ok;
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, "Response requestUri "+request.RequestUri.ToString());
                        LogWriter.Instance.Log(MessageType.ERROR, "Response "+ response.ToString());
                        return response.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "ApiFillOperatorsAsync encountered an exception: " + ex.ToString());
                return Ausgabetexte.Error + ex.ToString();
            }
        }

        /// <summary>
        /// Posts the task as JSON to the task address of the device, for example apiUrl +
        /// "obsaTraConfiguration/v1/devices/task/7" for deviceId 7. From the returned task only
        /// TaskId is copied into the caller's object, which is the id DeleteTask later uses.
        /// Exceptions go to LogUserNotification instead of Log.
        /// </summary>
        internal async Task<TaltanorMessage> AddTask(int deviceId, PwaTask pwaTask, string user, string password)
        {
            try
            {
                string token = await GetTokenAsync(user, password);

                var request = new HttpRequestMessage(HttpMethod.Post, GetPath("obsaTraConfiguration/v1/devices/task/", deviceId));
                AddUserAgent(request);
                AddAcceptJson(request);
                AddAuthorization(request, token);
                AddApiKey(request, apiKey);
                var jaso = JsonConvert.SerializeObject(pwaTask);
                var content = new StringContent(jaso, Encoding.UTF8, "application/json");
                request.Content = content;

                using (var response = await HttpClientInstance.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.Created)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        PwaTask addedPwaTask = JsonConvert.DeserializeObject<PwaTask>(responseBody);
                        pwaTask.TaskId = addedPwaTask.TaskId;
                        return new TaltanorMessage(MessageType.INFO, Ausgabetexte.Ok);
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, "Response requestUri " + request.RequestUri.ToString());
                        LogWriter.Instance.Log(MessageType.ERROR, "Response " + response.ToString());
                        return new TaltanorMessage(MessageType.ERROR, response.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.LogUserNotification(MessageType.ERROR, "AddTask encountered an exception: " + ex.ToString());
                return new TaltanorMessage(MessageType.ERROR, ex.ToString());
            }
        }

        /// <summary>
        /// Addresses the task by device id and task id. For example, device 7 with task 42 gives
        /// apiUrl + "obsaTraConfiguration/v1/devices/task/7/42". It returns Ausgabetexte.Ok, the
        /// response text, or Ausgabetexte.Error followed by the exception text.
        /// </summary>
        internal async Task<string> DeleteTask(PwaDevice pwaDevice, PwaTask pwaTask, string user, string password)
        {
            try
            {
                string token = await GetTokenAsync(user, password);

                var request = new HttpRequestMessage(HttpMethod.Delete, GetPath("obsaTraConfiguration/v1/devices/task/", pwaDevice.GetId(), pwaTask.TaskId.ToString()));
                AddUserAgent(request);
                AddAcceptJson(request);
                AddAuthorization(request, token);
                AddApiKey(request, apiKey);

                using (var response = await HttpClientInstance.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        LogWriter.Instance.Log(MessageType.INFO, "Response requestUri " + response.ToString());
                        return Ausgabetexte.Ok;
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, "Response requestUri " + request.RequestUri.ToString());
                        LogWriter.Instance.Log(MessageType.ERROR, "Response " + response.ToString());
                        return response.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "DeleteTask encountered an exception: " + ex.ToString());
                return Ausgabetexte.Error + ex.ToString();
            }
        }

        /// <summary>
        /// Only the token is cleared. GetTokenAsync then sees null and requests a new token no
        /// matter what expiry time is stored.
        /// </summary>
        internal void ExpireToken()
        {
            _accessToken=null;
        }

        /// <summary>
        /// Works like DeleteTask but on the file segment, using FileId, for example
        /// ".../devices/file/7/15" for device 7 and file 15.
        /// </summary>
        internal async Task<string> DeleteFile(PwaDevice pwaDevice, PwaFileInfo pwaFileInfo, string user, string password)
        {
            try
            {
                string token = await GetTokenAsync(user, password);

                var request = new HttpRequestMessage(HttpMethod.Delete, GetPath("obsaTraConfiguration/v1/devices/file/",  pwaDevice.GetId(), pwaFileInfo.FileId.ToString()));
                AddUserAgent(request);
                AddAcceptJson(request);
                AddAuthorization(request, token);
                AddApiKey(request, apiKey);

                using (var response = await HttpClientInstance.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        LogWriter.Instance.Log(MessageType.INFO, "Response requestUri " + response.ToString());
                        return Ausgabetexte.Ok;
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, "Response requestUri " + request.RequestUri.ToString());
                        LogWriter.Instance.Log(MessageType.ERROR, "Response " + response.ToString());
                        return response.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "DeleteFile encountered an exception: " + ex.ToString());
                return Ausgabetexte.Error + ex.ToString();
            }
        }

        /// <summary>
        /// Downloads the file's raw bytes and writes them to newFilePath. No JSON Accept header is
        /// added because the body is binary. The result starts as Ok with BASIC and is replaced
        /// only on an HTTP failure, which reports status code and request URI, or on an exception,
        /// which reports ex.Message.
        /// </summary>
        public async Task<TaltanorMessage> GetFile(PwaDevice pwaDevice, int pwaFileId, string newFilePath, string user, string password)
        {
            TaltanorMessage result = new TaltanorMessage(MessageType.BASIC, Ausgabetexte.Ok);
            try
            {
                string token = await GetTokenAsync(user, password);

                using (var request = new HttpRequestMessage(HttpMethod.Get, GetPath("obsaTraConfiguration/v1/devices/file/", pwaDevice.GetId(), pwaFileId.ToString())))
                {
                    AddUserAgent(request);
                    AddAuthorization(request, token);
                    AddApiKey(request, apiKey);

                    using (var response = await HttpClientInstance.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var fileBytes = await response.Content.ReadAsByteArrayAsync();
                            // WriteAllBytes creates or overwrites the target file. An IO exception
                            // here is caught below and becomes an ERROR message.
                            File.WriteAllBytes(newFilePath, fileBytes);
                        }
                        else
                        {
                            LogError(response,request);
                            result= new TaltanorMessage(MessageType.ERROR,$"{response.StatusCode} {response.RequestMessage.RequestUri}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.WARNING, $"Error bei Download: {ex}");
                result= new TaltanorMessage(MessageType.ERROR, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Used by GetFile. It blocks on .Result to read the response body, then logs the URI and
        /// the response at WARNING level and status plus body at ERROR_SERIOUS.
        /// </summary>
        private void LogError(HttpResponseMessage response, HttpRequestMessage request)
        {
            string uri = request.RequestUri.ToString();
            string content = response.Content.ReadAsStringAsync().Result;
            LogWriter.Instance.Log(MessageType.WARNING, "Error bei Verbindung: " + uri);
            LogWriter.Instance.Log(MessageType.WARNING, $"Response: {response}");
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, $"Error: {response.StatusCode}, Content: {content}");
        } 

        /// <summary>
        /// Same pattern as ApiFillOperatorsAsync: on success the caller's list is cleared and
        /// refilled with Items from the file-info response. No event is raised here.
        /// </summary>
        public async Task<string> GetFileInfos(int deviceId, List<PwaFileInfo> ioPwaFileInfos, string user, string password)
        {
            try
            {
                string token = await GetTokenAsync(user, password);

                var request = new HttpRequestMessage(HttpMethod.Get, GetPath("obsaTraConfiguration/v1/devices/file/info/",  deviceId));
                AddUserAgent(request);
                AddAcceptJson(request);
                AddAuthorization(request, token);
                AddApiKey(request, apiKey);

                using (var response = await HttpClientInstance.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();

                        PwaUploadResponseFileInfos pwaUploadResponseFileInfos = JsonConvert.DeserializeObject<PwaUploadResponseFileInfos>(responseBody);
                        ioPwaFileInfos.Clear();
                        ioPwaFileInfos.AddRange(pwaUploadResponseFileInfos.Items);
                        return Ausgabetexte.Ok;
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, "Response requestUri " + request.RequestUri.ToString());
                        LogWriter.Instance.Log(MessageType.ERROR, "Response " + response.ToString());
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Error:" + response.ToString());
                        return response.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "GetFileInfos encountered an exception: " + ex.ToString());
                return Ausgabetexte.Error + ex.ToString();
            }
        }

        /// <summary>
        /// Fetches the device's tasks and, on success, replaces the contents of ioPwaTasks with the
        /// returned Items. On failure or exception the list keeps its old entries.
        /// </summary>
        public async Task<string> GetTasks(int deviceId, List<PwaTask> ioPwaTasks, string user, string password)
        {
            try
            {
                string token = await GetTokenAsync(user, password);

                var request = new HttpRequestMessage(HttpMethod.Get, GetPath("obsaTraConfiguration/v1/devices/task/", deviceId));
                AddUserAgent(request);
                AddAcceptJson(request);
                AddAuthorization(request, token);
                AddApiKey(request, apiKey);

                using (var response = await HttpClientInstance.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();

                        PwaUploadResponsePwaTasks pwaUploadResponsePwaTasks = JsonConvert.DeserializeObject<PwaUploadResponsePwaTasks>(responseBody);
                        ioPwaTasks.Clear();
                        ioPwaTasks.AddRange(pwaUploadResponsePwaTasks.Items);
                        return Ausgabetexte.Ok;
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, "Response requestUri " + request.RequestUri.ToString());
                        LogWriter.Instance.Log(MessageType.ERROR, "Response " + response);
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Error:" + response);
                        return response.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "GetTasks encountered an exception: " + ex.ToString());
                return Ausgabetexte.Error + ex.ToString();
            }
        }

        /// <summary>
        /// Reports the outcome as a status code. A null device returns Gone without any request. On
        /// success the fetched data is merged into the existing object through Update, so the
        /// caller's reference stays valid. NotFound is returned without logging, other failures are
        /// logged, and any exception maps to InternalServerError.
        /// </summary>
        public async Task<HttpStatusCode> UpdateDevice(PwaDevice ioPwaDevice, string user, string password)
        {
            if (ioPwaDevice == null) return HttpStatusCode.Gone;
            try
            {
                string token = await GetTokenAsync(user, password);

                var request = new HttpRequestMessage(HttpMethod.Get, GetPath("/obsaTraConfiguration/v1/devices/info/",  ioPwaDevice.GetId()));
                AddUserAgent(request);
                AddAcceptJson(request);
                AddAuthorization(request, token);
                AddApiKey(request, apiKey);

                using (var response = await HttpClientInstance.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();

                        var updatedPwaDevice = JsonConvert.DeserializeObject<PwaDevice>(responseBody);
                        ioPwaDevice.Update(updatedPwaDevice);
                        return HttpStatusCode.OK; 
                    }
                    else if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return response.StatusCode;
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, "Response requestUri " + request.RequestUri.ToString());
                        LogWriter.Instance.Log(MessageType.ERROR, "Response " + response.ToString());
                        return response.StatusCode;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "UpdateDevice encountered an exception: " + ex.ToString());
                return HttpStatusCode.InternalServerError;
            }
        }

        /// <summary>
        /// Uploads in two steps with one token. PostFile sends the bytes and returns the response
        /// body, from which FileId is read; PutFile then sends the metadata to that file id. If
        /// PostFile fails, its error message is returned and no PUT is made.
        /// </summary>
        public async Task<TaltanorMessage> UploadFile(int deviceId, PwaFileInfo ioPwaFileInfo, string user, string password)
        {
            var token = await GetTokenAsync(user, password);
            var taltanorMessage = await PostFile(token, deviceId, ioPwaFileInfo);
            if (!taltanorMessage.HasError())
            {
                try
                {
                    // The INFO message from PostFile carries the raw response body as its text. A
                    // body that does not parse lands in the catch and becomes an ERROR message.
                    PwaFileInfo pwaFileId = JsonConvert.DeserializeObject<PwaFileInfo>(taltanorMessage.MessageText);
                    ioPwaFileInfo.FileId = pwaFileId.FileId;
                    taltanorMessage = await PutFile(token, deviceId, ioPwaFileInfo);
                }
                catch (Exception ex)
                {
                    LogWriter.Instance.Log(MessageType.ERROR, ex.Message);
                    return new TaltanorMessage(MessageType.ERROR, ex.Message);
                }
             }
            return taltanorMessage;
        }

        /// <summary>
        /// Reads the whole file at FullPath into memory and posts it as application/octet-stream.
        /// On success it returns the unparsed response body inside an INFO message for UploadFile.
        /// A missing or unreadable file throws in ReadAllBytes and is returned as an ERROR message
        /// containing the exception text.
        /// </summary>
        private async Task<TaltanorMessage> PostFile(string token, int deviceId, PwaFileInfo ioPwaFileInfo)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, GetPath("obsaTraConfiguration/v1/devices/file/",deviceId));
                AddUserAgent(request);
                AddAcceptJson(request);
                AddAuthorization(request, token);
                AddApiKey(request, apiKey);

                var fileContent = new ByteArrayContent(File.ReadAllBytes(ioPwaFileInfo.FullPath));
                fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                request.Content = fileContent;

                using (var response = await HttpClientInstance.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        return new TaltanorMessage(MessageType.INFO, content); 
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, "Response requestUri " + request.RequestUri.ToString());
                        LogWriter.Instance.Log(MessageType.ERROR, "Response " + response.ToString());
                        return new TaltanorMessage(MessageType.ERROR, Ausgabetexte.Error +" "+ response.StatusCode.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "PostFile encountered an exception: " + ex.ToString());
                return new TaltanorMessage(MessageType.ERROR, ex.ToString());
            }
        }

        /// <summary>
        /// Takes the token from its caller instead of calling GetTokenAsync. It sends a
        /// PwaFileDataPut built from the file info as JSON to
        /// ".../devices/file/{deviceId}/{FileId}", so FileId must already hold the id returned by
        /// the POST.
        /// </summary>
        internal async Task<TaltanorMessage> PutFile(string token, int deviceId, PwaFileInfo ioPwaFileInfo)
        {
            try
            {
                // fileId=123: Here 123 is the file ID in the database.
                String path = GetPath("obsaTraConfiguration/v1/devices/file/",deviceId, ioPwaFileInfo.FileId.ToString());
                using (var request = new HttpRequestMessage(HttpMethod.Put, path))
                {
                    AddUserAgent(request);
                    AddAcceptJson(request);
                    AddAuthorization(request, token);
                    AddApiKey(request, apiKey);
                    string restContent = JsonConvert.SerializeObject(new PwaFileDataPut(ioPwaFileInfo));
                    var content = new StringContent(restContent, Encoding.UTF8, "application/json");
                    request.Content = content;

                    using (var response = await HttpClientInstance.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var responseBody = await response.Content.ReadAsStringAsync();
                            LogWriter.Instance.Log(MessageType.INFO, "Successfully uploaded file: " + responseBody);
                            return new TaltanorMessage(MessageType.INFO, Ausgabetexte.Ok);
                        }
                        else
                        {
                            // Unlike LogError, this logs at ERROR level only.
                            LogErrorResponse(response, request);
                            return new TaltanorMessage(MessageType.ERROR, Ausgabetexte.Error + " " + response.StatusCode.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, $"PutFile encountered an exception: {ex}");
                return new TaltanorMessage(MessageType.ERROR, ex.Message);
            }
        }

        /// <summary>
        /// Logs URI, status code and the body, which it reads synchronously through .Result.
        /// </summary>
        private void LogErrorResponse(HttpResponseMessage response, HttpRequestMessage request)
        {
            LogWriter.Instance.Log(MessageType.ERROR, $"Response requestUri: {request.RequestUri}");
            LogWriter.Instance.Log(MessageType.ERROR, $"Response status code: {response.StatusCode}");
            LogWriter.Instance.Log(MessageType.ERROR, "Response content: " + response.Content.ReadAsStringAsync().Result);
        }
        /// <summary>
        /// The three overloads only concatenate strings; the device id is appended without a
        /// separator after pathPart2. For example, GetPath("x/", 7, "42") gives apiUrl + "x/7/42".
        /// </summary>
        private string GetPath(string pathPart2)
        {
            return apiUrl + pathPart2;
        }
        private string GetPath(string pathPart2, int deviceId)
        {
            return apiUrl + pathPart2 + deviceId;
        }
        private string GetPath(string pathPart2, int deviceId, string fileName)
        {
            return apiUrl + pathPart2 + deviceId + "/" + fileName;
        }
        /// <summary>
        /// Uses "&amp;" when the URL already has a query part and "?" otherwise. For example,
        /// AddParam("a?x=1", "y", "2") gives "a?x=1&amp;y=2". Name and value are inserted as given,
        /// with no URL encoding.
        /// </summary>
        private string AddParam(string url, string paramName, string paramValue)
        {
            if (url.Contains("?"))
            {
                return url + "&" + paramName + "=" + paramValue;
            }
            else
            {
                return url + "?" + paramName + "=" + paramValue;
            }
        }
        /// <summary>
        /// The header value is "Bearer " followed by the token as passed, with no check for null.
        /// </summary>
        private void AddAuthorization(HttpRequestMessage request, string token)
        {
            request.Headers.Add("Authorization", "Bearer " + token);
        }
        private void AddAcceptJson(HttpRequestMessage request)
        {
            request.Headers.Add("Accept", "application/json");
        }
        /// <summary>
        /// Sends the same fixed User-Agent string on every request.
        /// </summary>
        private void AddUserAgent(HttpRequestMessage request)
        {
            request.Headers.Add("User-Agent", "Thunder Client (https://www.thunderclient.com)");
        }
        /// <summary>
        /// The parameter hides the field of the same name; every caller passes the field apiKey.
        /// </summary>
        private void AddApiKey(HttpRequestMessage request, string apiKey)
        {
            request.Headers.Add("x-api-key", apiKey);
        }
    }
}
