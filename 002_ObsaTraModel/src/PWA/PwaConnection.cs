/*
 * Manages one connection to a remote PWA device through a PwaApi instance. It holds the selected
 * device, its file list, the operator tree offered for selection, and the stored user and password
 * passed with every API call. OpenConnectionAsync starts two thread-pool timers: a 4-second poll
 * that refreshes the device and raises PwaConnectionChanged when its online state or configuration
 * hash changes, and a 180-second job that re-posts a task-interval task. CloseConnection clears
 * the device and stops both timers. The Crt methods build PwaTask objects that callers pass to
 * AddTask, DeployConfig or DeleteTasks.
 */
using System.Net;
using System.Threading;
using ObsaTra.Model.Tools;

namespace ObsaTra.Model.PWA
{
    public class PwaConnection
    {
        public PwaDevice? PwaDevice { get; private set; }
        public PwaFileInfo? PwaFileInfo { get; private set; }
        public List<PwaFileInfo> PwaFileInfos { get; private set; }
        public List<PwaOperator> PwaOperators { get; private set; }
        public string FullPath { get; private set; }
        public PwaApi PwaApi { get; private set; }
        public bool IsOnLoading { get; private set; }
        /// <summary>
        /// Set true only after LoadDataAsync has stored a new operator list; callers may reset it
        /// once they have consumed the data.
        /// </summary>
        public bool HasNewDataForFilter { get; set; }
        private string? User { get; set; }
        private string? Password { get; set; }
        /// <summary>
        /// Always raised with the argument "gegenstelle", from open, close, the status poll and
        /// PwaConnectionChangedInvoke.
        /// </summary>
        public event EventHandler<string> PwaConnectionChanged;

        private Timer TimerConnectionStateOnline;
        private Timer TimerSetTaskInterval;
        private bool _lastStateOnline;

        /// <summary>
        /// Written by the status poll: true after an OK reply from UpdateDevice, false after any
        /// other status code.
        /// </summary>
        public bool IsReachable { get; set; }

        /// <summary>
        /// "-1" marks "no hash yet". The init hash is captured when a device is opened and the act
        /// hash on each successful poll; any difference between the two raises the change event.
        /// </summary>
        private string initConfigurationHashConnection = "-1";
        private string actConfigurationHashConnection = "-1";

        public PwaConnection()
        {
            // Selects the productive API only when the configured API name is exactly
            // "productive"; any other value gives the non-productive one.
            InitPwaConnection(("productive".Equals(ObsaTraConfig.Instance.GetPwaApi())));
        }

        /// <summary>
        /// Resets the connection to an empty, closed state with a fresh PwaApi. It can be called
        /// again later to switch between the productive and non-productive API.
        /// </summary>
        public void InitPwaConnection(bool productive)
        {
            LogWriter.Instance.Log(MessageType.INFO, "PwaConnection Init...");
            // Disposes the previous API instance before it is replaced; on the first call PwaApi
            // is still null and the null-conditional skips this step.
            PwaApi?.Dispose();

            IsOnLoading = true;
            HasNewDataForFilter = false;
            _lastStateOnline = false;
            initConfigurationHashConnection = "-1";
            actConfigurationHashConnection = "-1";

            PwaApi = new PwaApi(productive);
            PwaFileInfos = new List<PwaFileInfo>();
            PwaOperators = new List<PwaOperator>();
            PwaDevice = null;
            PwaFileInfo = null;

            FullPath = "";

            PwaApi.DataLoaded += PWAHelper_DataLoaded;

            // Both timers are created with infinite due time and period, so neither fires until
            // StartChecking arms them.
            TimerConnectionStateOnline = new Timer(CheckGegenstelleStatusAsync, null, Timeout.Infinite, Timeout.Infinite);
            TimerSetTaskInterval = new Timer(SetTaskIntervalStatusAsync, null, Timeout.Infinite, Timeout.Infinite);

            // Clears the device and file data, raises the change event and leaves both timers
            // disabled.
            CloseConnection();

            LogWriter.Instance.Log(MessageType.INFO, "PwaConnection Init Done.");
        }

        /// <summary>
        /// Replaces the credentials and the API instance without re-subscribing DataLoaded and
        /// without a login.
        /// </summary>
        internal void SetApi(string user, String password, PwaApi pwaApi)
        {
            User = user;
            Password = password;
            PwaApi = pwaApi;
        }

        /// <summary>
        /// Arms the timers, selects the device, clears any chosen file, notifies listeners, then
        /// loads the device's file list into PwaFileInfos. The configuration hash is taken only
        /// after that load, as the baseline the poll compares against.
        /// </summary>
        public async Task OpenConnectionAsync(PwaDevice pwaDevice)
        {
            StartChecking();
            PwaDevice = pwaDevice;

            SetFileInfo(null);

            PwaConnectionChanged?.Invoke(this, "gegenstelle");

            await PwaApi.GetFileInfos(pwaDevice.GetId(), PwaFileInfos, User, Password);

            initConfigurationHashConnection = pwaDevice.ConfigurationHash;
        }

        public void PwaConnectionChangedInvoke()
        {
            PwaConnectionChanged?.Invoke(this, "gegenstelle");
        }

        /// <summary>
        /// Timer callback, run on the thread pool every 4 seconds. As async void, any exception
        /// outside the try would not reach a caller, so everything is caught and logged.
        /// </summary>
        private async void CheckGegenstelleStatusAsync(object state)
        {
            try
            {
                if (PwaDevice != null)
                {
                    // On OK, the poll reads PwaDevice.ConfigurationHash afterwards as the current
                    // value.
                    HttpStatusCode returnCode = await PwaApi.UpdateDevice(PwaDevice, User, Password);

                    if (returnCode == HttpStatusCode.OK)
                    {
                        actConfigurationHashConnection = PwaDevice?.ConfigurationHash;
                        IsReachable = true;
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.WARNING, " CheckGegenstelleStatusAsync ReturnCode:" + returnCode.ToString());
                        IsReachable = false;
                        // Returns before the change check, so _lastStateOnline keeps its old value
                        // and the comparison is done again on the next successful poll.
                        return;
                    }
                }

                // The right-hand side is a bool? value. With no device it is null, which never
                // equals false, so the event is also raised on that tick.
                if (!Equals(_lastStateOnline, PwaDevice?.IsOnline()) || initConfigurationHashConnection != actConfigurationHashConnection)
                {
                    PwaConnectionChanged?.Invoke(this, "gegenstelle");
                }

                if (PwaDevice == null)
                {
                    _lastStateOnline = false;
                }
                else
                {
                    _lastStateOnline = PwaDevice.IsOnline();
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.INFO, ex.ToString());
            }
        }

        /// <summary>
        /// Every 180 seconds, while the device is online, deletes every existing "set_taskinterval"
        /// task and then adds a new one with 6 seconds. Deleting first keeps at most one such task
        /// from this method on the device.
        /// </summary>
        private async void SetTaskIntervalStatusAsync(object state)
        {
            try
            {
                if (PwaDevice != null && PwaDevice.IsOnline())
                {
                    PwaTask pwaTask = CrtSetTaskInterval(6);
                    await DeleteTasks(pwaTask);
                    await AddTask(pwaTask);
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.INFO, ex.ToString());
            }
        }

        /// <summary>
        /// Logs in with the new credentials; only on LoginState.SUCCESS does it start
        /// LoadDataAsync, which is not awaited.
        /// </summary>
        internal async void SetUserAsync(string user, string password)
        {
            User = user;
            Password = password;
            LoginState success = await UserLogin.Instance.LoginApi(PwaApi, User, Password);
            if (success == LoginState.SUCCESS)
            {
                LoadDataAsync();
            }
        }

        /// <summary>
        /// Builds a one-line status text. For example, device 12 named "A", file "x.conf", online
        /// gives "Verbunden mit: 12 A   |     Konfiguration:x.conf   |   Online".
        /// </summary>
        internal string GetConnectionInfo()
        {
            string conState;
            if (PwaDevice != null && PwaDevice.IsOnline())
            {
                conState = "Online";
            }
            else
            {
                conState = "offline";
            }

            string tmpString = "Verbunden mit: ";
            if (PwaDevice != null)
            {
                tmpString += PwaDevice.GetId().ToString() + " " + PwaDevice.Name;
            }
            else
            {
                tmpString = tmpString + " niemanden ? ";
            }
            return tmpString + "   |     Konfiguration:" + PwaFileInfo?.FileName + "   |   " + conState;
        }

        private void StartChecking()
        {
            // Due time zero makes each timer fire at once and then every interval: the device poll
            // every 4 seconds and the task-interval job every 180 seconds.
            SetTimerInterval(TimerConnectionStateOnline, 4);
            SetTimerInterval(TimerSetTaskInterval, 180);
        }

        private void StopChecking()
        {
            // -1 for both due time and period disables the timer until it is armed again.
            TimerConnectionStateOnline.Change(-1, -1);
            TimerSetTaskInterval.Change(-1, -1);
        }

        internal void SetFileInfo(PwaFileInfo? pWAFileInfo)
        {
            PwaFileInfo = pWAFileInfo;
        }

        private void SetTimerInterval(Timer timer, int intervalInSeconds)
        {
            timer?.Change(TimeSpan.Zero, TimeSpan.FromSeconds(intervalInSeconds));
        }

        /// <summary>
        /// Reloads the operator, location and device tree. It expires the API token first, fills a
        /// temporary list and replaces PwaOperators only with the finished, filtered result. On an
        /// exception it logs, returns Ausgabetexte.Error and leaves IsOnLoading true and
        /// HasNewDataForFilter false.
        /// </summary>
        public async Task<string> LoadDataAsync()
        {
            try
            {
                LogWriter.Instance.Log(MessageType.INFO, "PWAHelper LoadDataAsync() Start...");

                IsOnLoading = true;
                HasNewDataForFilter = false;

                PwaApi.ExpireToken();

                List<PwaOperator> tmpPwaOperators = new List<PwaOperator>();
                string returnValue = await PwaApi.ApiFillOperatorsAsync(tmpPwaOperators, User, Password);
                PwaOperators = GetFilteredList(tmpPwaOperators);

                IsOnLoading = false;
                HasNewDataForFilter = true;

                LogWriter.Instance.Log(MessageType.INFO, "PWAHelper LoadDataAsync() Done.");
                return returnValue;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.INFO, "PWAHelper LoadDataAsync() Failed!");
                LogWriter.Instance.Log(MessageType.ERROR, ex.Message);
                // The {0} placeholder is filled with the configured API name.
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, Ausgabetexte.NoConnectionTo.Replace("{0}", ObsaTraConfig.Instance.GetPwaApi()));
                return Ausgabetexte.Error;
            }
        }

        /// <summary>
        /// Keeps only devices with a hardware platform and a major version of at least 61. A null
        /// major version compares as false, so such devices are dropped. Locations left without
        /// devices are removed, and so are operators left without locations, and survivors are
        /// rebuilt through NewLocation and NewOperator. Example: an operator with one location of
        /// only platform-less devices and one location with a single version-61 device keeps just
        /// that second location.
        /// </summary>
        private List<PwaOperator> GetFilteredList(List<PwaOperator> operatorsList)
        {
            var filteredList = operatorsList
                .Select(op => new
                {
                    op,
                    locations = (op.Locations ?? Enumerable.Empty<PwaLocation>())
                        .Select(loc => new
                        {
                            loc,
                            devices = loc.Devices?
                                                .Where(dev => dev.HwPlattform != null && dev.SoftwareVersionMajor >= 61)
                                                .ToList() ?? new List<PwaDevice>()
                        })
                        .Where(a => a.devices.Any())
                        .Select(a => PwaLocation.NewLocation(a.loc, a.devices))
                        .ToList()
                })
                .Where(a => a.locations.Any())
                .Select(a => PwaOperator.NewOperator(a.op, a.locations))
                .ToList();

            return filteredList;
        }

        void PWAHelper_DataLoaded(object? sender, EventArgs e)
        {
            LogWriter.Instance.Log(MessageType.INFO, "PWAHelper_DataLoaded Done. Callback LoadDataAsync()");
        }

        /// <summary>
        /// Refreshes PwaFileInfos for the open device; with no device it logs an error and does
        /// nothing.
        /// </summary>
        public async Task UpdateGetFileInfos()
        {
            if (PwaDeviceIsNull())
            {
                return;
            }

            await PwaApi.GetFileInfos(PwaDevice.GetId(), PwaFileInfos, User, Password);
        }

        /// <summary>
        /// Replaces the file list with a new empty list instead of clearing it, so a list reference
        /// a caller obtained earlier keeps its old contents.
        /// </summary>
        public void CloseConnection()
        {
            PwaFileInfos = new List<PwaFileInfo>();
            SetFileInfo(null);
            PwaDevice = null;


            FullPath = "";

            PwaConnectionChanged?.Invoke(this, "gegenstelle");

            StopChecking();
        }

        /// <summary>
        /// Uploads the file with the task's expiry, then writes the file info's FileId, as it
        /// stands after the upload, into TaskDetail1 and adds the deploy task. If the upload
        /// reports an error, its message is returned and no task is added.
        /// </summary>
        internal async Task<TaltanorMessage> DeployConfig(PwaFileInfo ioPwaFileInfo, PwaTask pwaDeployTask)
        {
            if (PwaDeviceIsNull())
            {
                return new TaltanorMessage(MessageType.ERROR_SERIOUS, "PwaDeviceIsNull");
            }
            ioPwaFileInfo.ExpireTs = pwaDeployTask.ExpireTs;

            TaltanorMessage message = await PwaApi.UploadFile(PwaDevice.GetId(), ioPwaFileInfo, User, Password);
            if (!message.HasError())
            {
                pwaDeployTask.TaskDetail1 = "" + ioPwaFileInfo.FileId;
                return await PwaApi.AddTask(PwaDevice.GetId(), pwaDeployTask, User, Password);
            }
            else
            {
                return message;
            }
        }

        /// <summary>
        /// The object initializer runs after the constructor, so Type ends as 102 rather than the
        /// value derived from FileType.TEMP_TALTANOR_CONF.
        /// </summary>
        internal PwaFileInfo CrtDeployFileInfo(string fullPath, string fileName, string fileHash)
        {
            return new PwaFileInfo(FileType.TEMP_TALTANOR_CONF)
            {
                FullPath = fullPath,
                FileName = fileName,
                Type = 102,
                Hash = fileHash
            };
        }

        /// <summary>
        /// Polls about once per second until the wanted file appears in the device's file list,
        /// then downloads it to saveFullPath. uploadResult is never reassigned, so the loop ends
        /// only through a return or the cancellation throw. If the list request fails, its response
        /// text is returned.
        /// </summary>
        internal async Task<string> GetFile(PwaFileInfo ioPwaFileInfo, CancellationToken cancellationToken, string saveFullPath)
        {
            List<PwaFileInfo> pwaFileInfos = new List<PwaFileInfo>();

            string uploadResult = string.Empty;
            while (!Ausgabetexte.Ok.Equals(uploadResult))
            {
                // Checked before the try block, so a cancellation detected here propagates to the
                // caller instead of becoming the returned message.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    int totalSteps = 10; // Total number of steps (10 steps × 100ms = 1000ms = 1 second)

                    for (int i = 0; i < totalSteps; i++)
                    {
                        await Task.Delay(100);
                    }

                    string response = await PwaApi.GetFileInfos(PwaDevice.GetId(), pwaFileInfos, User, Password);
                    if (!Equals(response, Ausgabetexte.Ok))
                    {
                        return response;
                    }

                    int fileId = int.MinValue;

                    // A Type 1 file is identified by its own FileId. Any other type is looked up
                    // by file name; the last matching entry wins, and its id is stored back into
                    // ioPwaFileInfo. A Type 1 file without a FileId never gets an id, so the loop
                    // keeps polling until cancelled.
                    if (ioPwaFileInfo.Type == 1 && ioPwaFileInfo.FileId.HasValue)
                    {
                        fileId = (int)ioPwaFileInfo.FileId;
                    }
                    else if (ioPwaFileInfo.Type != 1)
                    {
                        foreach (PwaFileInfo? pwaFileInfo in pwaFileInfos)
                        {
                            if (ioPwaFileInfo.FileName.Equals(pwaFileInfo.FileName) && pwaFileInfo.FileId.HasValue)
                            {
                                fileId = (int)pwaFileInfo.FileId;
                                ioPwaFileInfo.FileId = fileId;
                            }
                        }
                    }

                    if (fileId != int.MinValue)
                    {
                        TaltanorMessage fileStatus = await PwaApi.GetFile(PwaDevice, fileId, saveFullPath, User, Password);
                        if (!fileStatus.HasError())
                        {
                            // FullPath is updated only after a download without error.
                            FullPath = saveFullPath;
                        }
                        return fileStatus.MessageText;
                    }
                }
                catch (OperationCanceledException)
                {
                    return "Aufgabe wurde abgebrochen";
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
            return "Aufgabe wurde abgebrochen";
        }

        internal PwaTask CrtFirmwareUpdateTask(string selUpdate, bool testVersion)
        {
            PwaTask p = new PwaTask();
            p.Task = "firmware_update";
            p.TaskDetail1 = selUpdate;
            // Both timestamps are cast to int; the task expires one hour after creation. A test
            // version sets TaskDetail2 to "rc", otherwise it is empty.
            p.ExpireTs = (int)DateTime.UtcNow.AddHours(1).ToUnixTimeUTC();
            p.ScheduledTs = (int)DateTime.UtcNow.ToUnixTimeUTC();

            if (testVersion)
            {
                p.TaskDetail2 = "rc";
            }
            else
            {
                p.TaskDetail2 = "";
            }
            return p;
        }

        public PwaTask CrtDeployTask(int fileId)
        {
            PwaTask deployTask = new PwaTask()
            {
                Task = "deploy_config",
                TaskDetail1 = "" + fileId,
                ScheduledTs = DateTime.UtcNow.ToUnixTimeUTC(),
                ExpireTs = CrtExpireTsUTC(10)
            };
            return deployTask;
        }

        public PwaTask CrtUploadSsaConfigTask(string fileName)
        {
            PwaTask saveTask = new PwaTask()
            {
                Task = "upload_config",
                TaskDetail1 = fileName,
                ScheduledTs = DateTime.UtcNow.ToUnixTimeUTC(),
                ExpireTs = CrtExpireTsUTC(10)
            };
            return saveTask;
        }

        public PwaTask CrtUploadSsaLogsTask(string fileName)
        {
            PwaTask logTask = new PwaTask()
            {
                Task = "upload_logs",
                TaskDetail1 = fileName,
                TaskDetail2 = "all",
                ScheduledTs = DateTime.UtcNow.ToUnixTimeUTC(),
                ExpireTs = CrtExpireTsUTC(10)
            };
            return logTask;
        }

        private PwaTask CrtSetTaskInterval(int sekunden)
        {
            PwaTask deployTask = new PwaTask()
            {
                Task = "set_taskinterval",
                TaskDetail1 = "" + sekunden,
                TaskDetail2 = "",
                ScheduledTs = DateTime.UtcNow.ToUnixTimeUTC(),
                ExpireTs = CrtExpireTsUTC(10)
            };
            return deployTask;
        }

        /// <summary>
        /// Returns now plus addMinutes as a Unix time, clamped to 23:59:50 of the current UTC day.
        /// Example: at 23:55:00 with 10 minutes the result would be 00:05 the next day, so it
        /// becomes 23:59:50; at 12:00 it stays 12:10.
        /// </summary>
        private long? CrtExpireTsUTC(int addMinutes)
        {
            DateTime tmpTsNowUtc = DateTime.UtcNow;
            DateTime tmpTsLast = tmpTsNowUtc.Date.AddHours(23).AddMinutes(59).AddSeconds(50);
            DateTime tmpTsNowPlusMinutes = tmpTsNowUtc.AddMinutes(addMinutes);
            if (tmpTsNowPlusMinutes > tmpTsLast)
            {
                tmpTsNowPlusMinutes = tmpTsLast;
            }
            return tmpTsNowPlusMinutes.ToUnixTimeUTC();
        }

        /// <summary>
        /// The tunnel parameters are set on the task object and also serialized as JSON into
        /// TaskDetail2, with TaskDetail1 set to "json". The task expires after expireMinutes.
        /// </summary>
        public PwaTask CrtTunnelTask(int portInt, int portExt, short modulNr, int expireMinutes)
        {
            return new PwaTask()
            {
                TunnelPortIntern = portInt,
                TunnelPortExtern = portExt,
                TunnelModuleNr = modulNr,
                TunnelExpireTime = expireMinutes,
                Task = "tunnel",
                TaskDetail1 = "json",
                TaskDetail2 = CrtTunnelDetailString2(portInt, portExt, expireMinutes, modulNr),
                ScheduledTs = DateTime.UtcNow.ToUnixTimeUTC(),
                ExpireTs = DateTime.UtcNow.AddMinutes(expireMinutes).ToUnixTimeUTC()
            };
        }

        private static string CrtTunnelDetailString2(int portInt, int portExt, int timeOut, short modulNr)
        {
            PwaTunnel pwaTunnel = new PwaTunnel();
            pwaTunnel.PortIntern = portInt;
            pwaTunnel.PortExtern = portExt;
            pwaTunnel.TimeOut = timeOut;
            // Both short.MinValue and 0 are sent as module -1.
            if (modulNr == short.MinValue || modulNr == 0)
            {
                pwaTunnel.ModulNr = -1;
            }
            else
            {
                pwaTunnel.ModulNr = modulNr;
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(pwaTunnel);
        }

        internal async Task<string> DeleteTask(PwaTask pwaTask)
        {
            return await PwaApi.DeleteTask(PwaDevice, pwaTask, User, Password);
        }

        /// <summary>
        /// Loads all tasks of the open device and deletes each one whose Task name equals that of
        /// pwaTask; the other fields of pwaTask are ignored.
        /// </summary>
        internal async Task DeleteTasks(PwaTask pwaTask)
        {
            List<PwaTask> tasks = new List<PwaTask>();
            await GetTasks(tasks);

            foreach (PwaTask p in tasks.Where(x => pwaTask.Task.Equals(x.Task)))
            {
                await PwaApi.DeleteTask(PwaDevice, p, User, Password);
            }
        }

        internal async Task<string> DeleteFile(PwaFileInfo pwaFileInfo)
        {
            return await PwaApi.DeleteFile(PwaDevice, pwaFileInfo, User, Password);
        }

        internal async Task<string> GetTasks(List<PwaTask> ioPwaTasks)
        {
            return await PwaApi.GetTasks(PwaDevice.GetId(), ioPwaTasks, User, Password);
        }

        internal async Task<string> AddTask(PwaTask pwaTask)
        {
            return (await PwaApi.AddTask(PwaDevice.GetId(), pwaTask, User, Password)).MessageText;
        }

        /// <summary>
        /// Logs a serious error when no device is open; the result is the same null check as the
        /// log condition.
        /// </summary>
        private bool PwaDeviceIsNull()
        {
            if (PwaDevice == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler: Kein PWA Device geladen!");
            }
            return PwaDevice == null;
        }

        internal PwaTask CrtRestartTask()
        {
            PwaTask p = new PwaTask();
            p.Task = "restart";
            p.ScheduledTs = DateTime.UtcNow.ToUnixTimeUTC();
            p.ExpireTs = DateTime.UtcNow.AddMinutes(5).ToUnixTimeUTC();
            return p;
        }

        internal PwaTask CrtDeleteResetTask(string detailString)
        {
            PwaTask p = new PwaTask();
            p.Task = "delete_reset";
            p.ScheduledTs = DateTime.UtcNow.ToUnixTimeUTC();
            p.ExpireTs = DateTime.UtcNow.AddMinutes(5).ToUnixTimeUTC();
            p.TaskDetail1 = detailString;
            return p;
        }
    }
}
