/*
 * Keeps one shared instance that turns a configuration archive into a working set of SQLite
 * databases and tracks the devices found on the network. LoadModule with a file name first fixes
 * FullPath and TimeStamp, which together decide the temp folder, and extracts the tar.bz2 archive
 * there. The second LoadModule overload then reads the database version, lists the ConfigModule
 * files, fills TaltanorComposite from the Eeprom keys in ConfigGlobal, picks a version-specific
 * DataLoader and opens the module and global connections. ShutDown closes them again and remembers
 * the active module for the next load. The pack methods write the temp folder back into an
 * archive, and SearchSSAAsync and StartThreads fill NetworkSSAs by UDP and TCP searches.
 */
using ICSharpCode.SharpZipLib.Tar;
using ObsaTra.Model;
using ObsaTra.Model.Client;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace ObsaTra.DataManager
{
    /// <summary>
    /// Only the Instance property creates an object, and every other class in the document reaches
    /// this state through that one instance.
    /// </summary>
    public class DataLoaderFactory
    {
        /// <summary>
        /// Maps a major database version to a factory for the matching DataLoader subclass.
        /// Versions 53 to 59 have no entry. CreateMyDataLoader then uses the highest key not above
        /// the version: 55 gets the loader for 52, and 70 gets the loader for 66.
        /// </summary>
        public static readonly Dictionary<int, Func<string, string, DataLoader>> DataLoaderMap = new Dictionary<int, Func<string, string, DataLoader>>
        {
            { 45, (p, m) => CreateLoader(new DataLoader(), p, m) },
            { 46, (p, m) => CreateLoader(new DataLoader46(), p, m) },
            { 47, (p, m) => CreateLoader(new DataLoader47(), p, m) },
            { 48, (p, m) => CreateLoader(new DataLoader48(), p, m) },
            { 49, (p, m) => CreateLoader(new DataLoader49(), p, m) },
            { 50, (p, m) => CreateLoader(new DataLoader50(), p, m) },
            { 51, (p, m) => CreateLoader(new DataLoader51(), p, m) },
            { 52, (p, m) => CreateLoader(new DataLoader52(), p, m) },
            { 60, (p, m) => CreateLoader(new DataLoader60(), p, m) },
            { 61, (p, m) => CreateLoader(new DataLoader61(), p, m) },
            { 62, (p, m) => CreateLoader(new DataLoader62(), p, m) },
            { 63, (p, m) => CreateLoader(new DataLoader63(), p, m) },
            { 64, (p, m) => CreateLoader(new DataLoader64(), p, m) },
            { 65, (p, m) => CreateLoader(new DataLoader65(), p, m) },
            { 66, (p, m) => CreateLoader(new DataLoader66(), p, m) },
        };
        /// <summary>
        /// Set on the first read of Instance and kept after that.
        /// </summary>
        private static DataLoaderFactory instance;
        private DataLoader myDataLoader;
        private List<ObsaTraModule> myObsaTraModuls;
        /// <summary>
        /// Holds -32768 while no module is remembered. ShutDown stores the active number here, and
        /// RestoreLastModuleNrIfNeeded reads it back.
        /// </summary>
        private short LastActiveModuleNr;
        /// <summary>
        /// Keys are numeric DbId values, so that GetConnection(DbId) can find a connection by
        /// casting the id to short.
        /// </summary>
        private List<KeyValuePair<short, SQLiteTaltanorConnection>> GlobalConnections;
        protected string configFilePathOverhead;
        protected string configModuleFileName_X;

        /// <summary>
        /// Created by StartThreads and cancelled by EndThreads. The task is the one EndThreads
        /// waits for.
        /// </summary>
        private CancellationTokenSource ssaStateCts;
        private Task ssaStateTask;

        /// <summary>
        /// Name of the session subfolder below the tmp folder. It stays null until LoadModule or
        /// CreateDownloadFolder sets it, and ShutDown sets it to an empty string.
        /// </summary>
        public string TimeStamp { get; private set; }
        /// <summary>
        /// Path of the loaded archive. GetProfileName takes its file name without extension as the
        /// second part of the temp folder path.
        /// </summary>
        public string FullPath { get; private set; }
        /// <summary>
        /// While true, PackActTempDataBase writes nothing back to FullPath.
        /// </summary>
        public bool ActTarFileIsDownload { get; private set; }
        public string IpAddress { get; set; }
        public string SerialNumber { get; set; }
        public TaltanorComposite TaltanorComposite { get; private set; }
        public TaltanorBasicSettings TaltanorBasicSettings { get; private set; }
        public TaltanorNetworkModule NetworkSSAs { get; private set; }
        /// <summary>
        /// Static, unlike the other properties, and -32768 when no module is active. LoadModule,
        /// SwitchModule, HandleInvalidActiveModule and ShutDown change it.
        /// </summary>
        public static short ActiveModuleNr { get; private set; }
        /// <summary>
        /// One entry per ConfigModule.N.sqlite file, keyed by module number. It stays null until
        /// the first InitConnections call, and ShutDown only empties it.
        /// </summary>
        public List<KeyValuePair<short, SQLiteTaltanorConnection>> ModuleConnections { get; private set; }
        public SQLiteTaltanorConnection SQLiteConfiguratorConnection { get; private set; }
        /// <summary>
        /// Always rebuilt from the keys of ModuleConnections, both in InitConnections and in
        /// AddConnections.
        /// </summary>
        public List<short> ModuleNumbers { get; private set; }
        /// <summary>
        /// Set when the UDP pass of SearchSSAAsync is done and again when the whole search ends.
        /// UpdateSSA compares against it.
        /// </summary>
        public DateTime LastSSACallback { get; private set; }

        /// <summary>
        /// Creates the instance on first access and gives it start values. Both module numbers use
        /// -32768 for "none", TimeStamp and FullPath start null, and the composite shares the same
        /// NetworkSSAs object.
        /// </summary>
        public static DataLoaderFactory Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DataLoaderFactory();
                    instance.LastActiveModuleNr = -32768;
                    instance.TimeStamp = null;
                    instance.FullPath = null;
                    instance.NetworkSSAs = new TaltanorNetworkModule();
                    instance.TaltanorComposite = new TaltanorComposite(instance.NetworkSSAs);
                    instance.myObsaTraModuls = new List<ObsaTraModule>();
                    instance.TaltanorBasicSettings = new TaltanorBasicSettings();
                    instance.IpAddress = Ausgabetexte.Offline;
                    instance.SerialNumber = "";
                    instance.GlobalConnections = new List<KeyValuePair<short, SQLiteTaltanorConnection>>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Calls Init with the folder and module name before returning, so every entry in
        /// DataLoaderMap hands back a loader that is already initialized.
        /// </summary>
        private static T CreateLoader<T>(T loader, string configFilePath, string moduleName)
            where T : DataLoader
        {
            loader.Init(configFilePath, moduleName);
            return loader;
        }

        /// <summary>
        /// Resets the composite and the module list and stores the session values before
        /// extracting, because GetTempFolder builds its path from TimeStamp and FullPath. Passing a
        /// time stamp reuses that session folder, and passing null starts a new one. The archive is
        /// only extracted when a file name is given and extractFile is true. A failed extraction
        /// returns null before anything is loaded. The load itself always asks for the version to
        /// be read from the files.
        /// </summary>
        internal DataLoader LoadModule(string fileName, bool extractFile, short moduleNr, string? timeStamp, bool isDownload)
        {
            FullPath = fileName;
            TimeStamp = timeStamp ?? CreateNewTimeStamp();
            ActTarFileIsDownload = isDownload;
            TaltanorComposite = new ObsaTra.Model.Components.TaltanorComposite(NetworkSSAs);
            myObsaTraModuls = new List<ObsaTraModule>();
            if (!string.IsNullOrEmpty(fileName) & extractFile)
            {
                if (!ExtractTarFile(fileName, GetTempFolder()))
                {
                    return null;
                }
            }
            return LoadModule(moduleNr, string.Empty);
        }

        /// <summary>
        /// Runs the whole load of an already extracted folder and returns the loader, which is also
        /// kept in myDataLoader.
        /// </summary>
        internal DataLoader LoadModule(short activeModuleNr, string argDbVersion)
        {
            string configGlobalHeaderHashMD5Old = "unknown";
            string tempFolder = GetTempFolder();
            // This branch is taken when there are no connections or no loader, for example after
            // ShutDown. Only here is the Config folder hashed and the configurator connection
            // reopened, so that connection must have been registered through AddConnections first.
            // In the other branch the hash stays "unknown".
            if (IsShutdownState())
            {
                configGlobalHeaderHashMD5Old = FileUtilities.GetFolderHashMD5(tempFolder, "Config");
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $"=======================================");
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $" DataLoaderFactory  StartUp() Module: {activeModuleNr} DB Version: {argDbVersion}");
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $" DataLoaderFactory  IsShutdownState = TRUE");
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $"=======================================");
                OpenConnection(SQLiteConfiguratorConnection);
            }
            else
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $"=======================================");
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $" DataLoaderFactory  StartUp() Module: {activeModuleNr} DB Version: {argDbVersion}");
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $" DataLoaderFactory  IsShutdownState = FALSE");
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $"=======================================");
            }
            // An empty version or the placeholder "?.?.?.?" makes the version come from
            // ConfigGlobal in the temp folder instead of from the caller.
            string DbVersion = (string.IsNullOrEmpty(argDbVersion) || argDbVersion.Equals("?.?.?.?")) ? ReadObsaTraVersion(tempFolder) : argDbVersion;

            // A request for -32768 becomes the module that was active at the last ShutDown, when
            // there is one.
            RestoreLastModuleNrIfNeeded(ref activeModuleNr);         

            ActiveModuleNr = activeModuleNr;
            SetObsaTraModule(tempFolder);

            // The requested module must have a ConfigModule file in the folder. Otherwise the
            // first found module is used, which is the lowest number because SetObsaTraModule
            // scans 1 to 32 in order.
            if (!myObsaTraModuls.Any(module => module.Number == ActiveModuleNr))
            {
                HandleInvalidActiveModule();
            }

            // Must run after SetObsaTraModule, because the composite only takes modules that have
            // a file in the list built there.
            FillTaltanorComposite(myObsaTraModuls, tempFolder);

            // ConfigurationHashPC receives the hash taken before loading, or "unknown", and the
            // changed flag starts out false.
            myDataLoader = CreateMyDataLoader(tempFolder, DbVersion);
            myDataLoader.ConfigurationHashPC = configGlobalHeaderHashMD5Old;
            myDataLoader.ConfigurationHashPCChanged = false;

            // A loader that needs conversion, such as one for a version below 45, leaves the
            // connections as they were. IsShutdownState then stays true.
            if (!myDataLoader.DataHasToBeConverted)
            {
                InitConnections(tempFolder);
                OpenKonfigConnections();
            }
            return myDataLoader;
        }

        /// <summary>
        /// Example: ShutDown while module 3 is active stores 3, and a later load asking for -32768
        /// loads module 3. An explicit number is never replaced.
        /// </summary>
        private void RestoreLastModuleNrIfNeeded(ref short activeModuleNr)
        {
            if (activeModuleNr == -32768 && LastActiveModuleNr != -32768)
                activeModuleNr = LastActiveModuleNr;
        }

        /// <summary>
        /// Picks the first listed module, which is the lowest number. With an empty list the active
        /// number becomes -32768. Both the old and the new value are logged as warnings.
        /// </summary>
        private void HandleInvalidActiveModule()
        {
            LogWriter.Instance.Log(MessageType.WARNING, $"Module {ActiveModuleNr} wurde beim Daten einlesen nicht gefunden.");

            ActiveModuleNr = myObsaTraModuls.Any() ? myObsaTraModuls[0].Number : (short)-32768;

            LogWriter.Instance.Log(MessageType.WARNING, $"Module wurde beim Daten einlesen auf {ActiveModuleNr} geändert.");
        }

        /// <summary>
        /// Closes the module and global connections, and the configurator connection only when
        /// asked to. The lists are emptied but not set to null, which is how IsShutdownState sees
        /// the closed state. The active module is copied to LastActiveModuleNr before it is reset.
        /// Because TimeStamp and FullPath become empty strings, GetTempFolder returns the bare tmp
        /// folder until a new time stamp is set.
        /// </summary>
        internal void ShutDown(bool closeConfigurator)
        {
            CloseKonfigConnections();
            if (closeConfigurator)
            {
                CloseConnection(SQLiteConfiguratorConnection);
            }
            myDataLoader = null;
            myObsaTraModuls.Clear();
            TimeStamp = "";
            FullPath = "";
            IpAddress = "";
            SerialNumber = "";
            LastActiveModuleNr = ActiveModuleNr;
            ActiveModuleNr = -32768;
            ActTarFileIsDownload = false;
            ModuleConnections?.Clear();
            GlobalConnections?.Clear();
        }

        /// <summary>
        /// Chooses the loader class from the major version of dbVersion and always stores that
        /// version string on the result.
        /// </summary>
        private DataLoader CreateMyDataLoader(string configFilePath, string dbVersion)
        {
            int majorVersion = DBUtilities.GetSystemVersion(dbVersion);
            DataLoader loader;

            // Versions below 45 get a plain DataLoader that is not passed through Init and is
            // marked for conversion, together with a version error. A result of int.MinValue from
            // GetSystemVersion also takes this branch.
            if (majorVersion < 45)
            {
                loader = new DataLoader();
                loader.AddErrorMessage(MessageType.ERROR, Ausgabetexte.VersionNotSupported.Replace("{0}", dbVersion));
                loader.DataHasToBeConverted = true;
            }
            else
            {
                string moduleName = DBUtilities.GetModuleName(ActiveModuleNr);
                if (DataLoaderMap.TryGetValue(majorVersion, out var creator))
                {
                    loader = creator(configFilePath, moduleName);
                }
                else
                {
                    // fallback auf höchste definierte Version <= majorVersion
                    int fallback = DataLoaderMap.Keys.Where(v => v <= majorVersion).DefaultIfEmpty(DataLoaderMap.Keys.Min()).Max();
                    loader = DataLoaderMap[fallback](configFilePath, moduleName);
                    // The warning is raised twice: once as a user notification and once in the
                    // loader's own message list.
                    LogWriter.Instance.LogUserNotification(MessageType.WARNING, Ausgabetexte.VersionNotSupportedYet.Replace("{0}", dbVersion));
                    loader.AddErrorMessage(MessageType.WARNING, Ausgabetexte.VersionNotSupportedYet.Replace("{0}", dbVersion));
                }
            }
            loader.SetDbVersion(dbVersion);
            return loader;
        }

        /// <summary>
        /// A module connection is found by its module number and is null when no file for that
        /// number was found. Every other id goes to the one-argument overload, which ignores
        /// modulNr.
        /// </summary>
        internal SQLiteTaltanorConnection GetConnection(DbId dbId, short modulNr)
        {
            if (dbId == DbId.CONFIG_MODULE)
            {
                foreach (KeyValuePair<short, SQLiteTaltanorConnection> keyPair in ModuleConnections)
                {
                    if (keyPair.Key == modulNr)
                    {
                        return keyPair.Value;
                    }
                }
                return null;
            }
            else
            {
                return GetConnection(dbId);
            }
        }

        /// <summary>
        /// Module connections are refused here because they need a module number, so CONFIG_MODULE
        /// records a serious error and returns null. The configurator connection comes from its own
        /// property. Global ids are found by their numeric value, and an id that was never
        /// registered gives null, as CONFIG_IMAGES does up to version 51.
        /// </summary>
        internal SQLiteTaltanorConnection GetConnection(DbId dbId)
        {
            if (dbId == DbId.CONFIG_MODULE)
            {
                this.GetDataLoader().AddErrorMessage(MessageType.ERROR_SERIOUS, "Falscher Aufruf von SQLiteTaltanorConnection GetConnection(DbId dbId)");
                return null;
            }
            else if (dbId == DbId.CONFIGURATOR)
            {
                return SQLiteConfiguratorConnection;
            }
            else
            {
                foreach (KeyValuePair<short, SQLiteTaltanorConnection> keyPair in GlobalConnections)
                {
                    if (keyPair.Key == (short)dbId)
                    {
                        return keyPair.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns early before the first InitConnections call. The configurator connection stays
        /// open; only ShutDown(true) closes it.
        /// </summary>
        internal void CloseKonfigConnections()
        {
            if (ModuleConnections == null)
            {
                return;
            }
            foreach (KeyValuePair<short, SQLiteTaltanorConnection> keyPair in ModuleConnections)
            {
                CloseConnection(keyPair.Value);
            }
            foreach (KeyValuePair<short, SQLiteTaltanorConnection> keyPair in GlobalConnections)
            {
                CloseConnection(keyPair.Value);
            }
        }

        /// <summary>
        /// Needs InitConnections first, because it walks both lists without a null check.
        /// </summary>
        internal void OpenKonfigConnections()
        {                        
            foreach (KeyValuePair<short, SQLiteTaltanorConnection> keyPair in ModuleConnections)
            {
                OpenConnection(keyPair.Value);
            }
            foreach (KeyValuePair<short, SQLiteTaltanorConnection> keyPair in GlobalConnections)
            {
                OpenConnection(keyPair.Value);
            }
        }

        /// <summary>
        /// Tries again until the underlying SQLiteConnection reports Open, so a connection that is
        /// already open is not touched. Any exception is logged with the connection string and
        /// thrown again, which stops the caller's loop and leaves the later connections closed.
        /// </summary>
        private void OpenConnection(SQLiteTaltanorConnection sQLiteTaltanorConnection)
        {            
            try
            {
                while (sQLiteTaltanorConnection.SQLiteConnection.State != ConnectionState.Open)
                {
                    LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $"Datenbanken {sQLiteTaltanorConnection.ConnectionString} soll geöffnet werden...");
                    sQLiteTaltanorConnection.Open();
                    if (sQLiteTaltanorConnection.State == ConnectionState.Open)
                    {
                        LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $"Verbindung zur Datenbank geöffnet: {sQLiteTaltanorConnection.ConnectionString}");
                    }
                    else
                    {
                        LogWriter.Instance.Log(ObsaTra.Model.MessageType.WARNING, $"Verbindung zur Datenbank konnte nicht geöffnet werden: {sQLiteTaltanorConnection.ConnectionString}");
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR, $"Fehler beim Öffnen der Verbindung zur Datenbank ({sQLiteTaltanorConnection.ConnectionString}): {e.Message}");
                throw;
            }
        }

        /// <summary>
        /// Tries again until the connection reports Closed. After each Close it forces a garbage
        /// collection and waits for finalizers, so that SQLite objects that were not disposed can
        /// let go of their database files. Exceptions are logged and thrown again.
        /// </summary>
        internal void CloseConnection(SQLiteTaltanorConnection sQLiteTaltanorConnection)
        {               
            try
            {
                while (sQLiteTaltanorConnection.SQLiteConnection.State != ConnectionState.Closed)
                {
                    sQLiteTaltanorConnection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    if (sQLiteTaltanorConnection.State == ConnectionState.Closed)
                    {
                        LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $"Verbindung zur Datenbank geschlossen: {sQLiteTaltanorConnection.ConnectionString}");
                    }
                    else
                    {
                        LogWriter.Instance.Log(ObsaTra.Model.MessageType.WARNING, $"Verbindung zur Datenbank konnte nicht geschlossen werden: {sQLiteTaltanorConnection.ConnectionString}");
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR, $"Fehler beim schließen der Verbindung zur Datenbank ({sQLiteTaltanorConnection.ConnectionString}): {e.Message}");
                throw;
            }
        }

        /// <summary>
        /// Asks each controller of the current loader to clear the entries of one module from its
        /// reservoir. Controllers without a reservoir are skipped.
        /// </summary>
        internal void ClearClearModuleData(short moduleNr)
        {
            List<SmartProductCtl> allSmartProductCtl = GetDataLoader().GetAllCtl();
            foreach (SmartProductCtl smartProductCtl in allSmartProductCtl)
            {
                smartProductCtl.GetSmartReservoir()?.Clear(moduleNr);
            }                        
        }

        /// <summary>
        /// The number is written without padding: 3 gives "ConfigModule.3.sqlite" and 12 gives
        /// "ConfigModule.12.sqlite".
        /// </summary>
        internal string GetModulSQLiteName(short modulNr)
        {
            return "ConfigModule.??.sqlite".Replace("??", modulNr.ToString());
        }

        /// <summary>
        /// Reports shutdown when there is no loader, when connections were never created, or when
        /// ShutDown has emptied the list.
        /// </summary>
        internal bool IsShutdownState()
        {
            if (ModuleConnections == null || GetDataLoader() == null)
            {
                return true;
            }

            return ModuleConnections.Count == 0;
        }

        /// <summary>
        /// Besides the shutdown cases, this is also true when any single module connection is
        /// closed. Global and configurator connections are not checked.
        /// </summary>
        internal bool IsClosed()
        {


            bool isClosed = ModuleConnections == null || ModuleConnections.Count == 0 || GetDataLoader() == null;
            if (isClosed)
            {
                return isClosed;
            }
            foreach (KeyValuePair<short, SQLiteTaltanorConnection> keyPair in ModuleConnections)
            {
                if (keyPair.Value.SQLiteConnection.State == ConnectionState.Closed)
                {
                    isClosed = true;
                }
            }
            return isClosed;
        }

        /// <summary>
        /// Reports false when no loader exists yet.
        /// </summary>
        internal bool ErrorOpeningFile()
        {
            if (this.GetDataLoader() == null)
            {
                return false;
            }
            return this.GetDataLoader().ErrorOpeningFile;
        }

        /// <summary>
        /// Empties the module list and marks the search as running. The UDP pass runs first, and
        /// its time stamp lets UpdateSSA report its results before the TCP pass ends. The finally
        /// block clears the flag and stamps the time even when a pass throws; the exception still
        /// reaches the awaiting caller.
        /// </summary>
        public async Task SearchSSAAsync()
        {
            NetworkSSAs.ClearModule();
            NetworkSSAs.StillSearching = true;
            try
            {                
                await SearchSSAViaUdpAsync(); // Führt UDP Broadcast aus
                LastSSACallback = DateTime.Now;
                await SearchSSAViaTcpAsync(); // Führt TCP-Suche in Suchnetzen aus
            }
            finally
            {
                NetworkSSAs.StillSearching = false;
                LastSSACallback = DateTime.Now;
            }
        }
                
        /// <summary>
        /// The timeout comes from the UDP_TIMEOUT setting. Every module returned is added to
        /// NetworkSSAs.
        /// </summary>
        private async Task SearchSSAViaUdpAsync()
        {
            UdpSearchHelper udpSearch = new UdpSearchHelper(ObsaTraConfig.Instance.GetConfigValueInt(ObsaTraConfigEnum.UDP_TIMEOUT));
            var ssAList = await udpSearch.SearchObsaTrasAsync();
            foreach (var item in ssAList)
            {
                NetworkSSAs.AddModule(item);
            }            
        }

        /// <summary>
        /// Returns at once when SEARCH_NETWORKS_ACTIVE is off, which is its default, or when no
        /// ranges are configured. The range string is passed to TcpSearchHelper unchanged.
        /// </summary>
        private async Task SearchSSAViaTcpAsync()
        {
            if (!ObsaTraConfig.Instance.GetConfigValueBool(ObsaTraConfigEnum.SEARCH_NETWORKS_ACTIVE, false)) 
            {
                LogWriter.Instance.Log(MessageType.INFO, "SearchSSA: Die Suche in den zusätzlichen Suchnetzen ist deaktiviert.");
                return;
            }
            
            string ranges = ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.SEARCH_NETWORKS, "", false);

            if (string.IsNullOrWhiteSpace(ranges))
            {                
                return;
            }
                        
            // Collects every non-empty address of the modules already listed, including the
            // validated one. The set keeps one copy of an address that appears more than once.
            var knownIps = new HashSet<string>();

            foreach (var module in NetworkSSAs.GetModules())
            {
                if (!string.IsNullOrEmpty(module.IpAddress)) knownIps.Add(module.IpAddress);
                if (!string.IsNullOrEmpty(module.IpAddress2)) knownIps.Add(module.IpAddress2);
                if (!string.IsNullOrEmpty(module.IpAddress3)) knownIps.Add(module.IpAddress3);
                if (!string.IsNullOrEmpty(module.IpAddressValidated)) knownIps.Add(module.IpAddressValidated);
            }

            TcpSearchHelper tcpSearch = new TcpSearchHelper();
            var ssAList = await tcpSearch.SearchObsaTrasAsync(ranges, knownIps);

            foreach (var item in ssAList)
            {
                NetworkSSAs.AddModule(item);
            }

        }

        /// <summary>
        /// True when the caller's last refresh is older than the latest search stamp. After a
        /// refresh, the caller stores its own time and gets false until the next stamp.
        /// </summary>
        public bool UpdateSSA(DateTime lastUpdate)
        {
            return lastUpdate < LastSSACallback;
        }

        /// <summary>
        /// Only changes the active number and resets the loader's init manager. The connections
        /// stay as they are, because InitConnections opened one for every module file at load time.
        /// </summary>
        internal void SwitchModule(short activeModuleNr)
        {
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $"=======================================");
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $" DataLoaderFactory  Stwitch Module: {activeModuleNr}");
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $"=======================================");
            ActiveModuleNr = activeModuleNr;
            myDataLoader?.InitDataManager.Reset();
        }

        private void InitConnections(string configFilePath)
        {
            // Global connections are keyed by the numeric DbId value. GetConnection(DbId) finds
            // them by casting the id to short, so these keys must match the enum. Like the module
            // connections, they are those of the loaded folder only.
            GlobalConnections = new List<KeyValuePair<short, SQLiteTaltanorConnection>>();
            GlobalConnections.Add(new KeyValuePair<short, SQLiteTaltanorConnection>(2, new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_GLOBAL, configFilePath, null), 0)));
            GlobalConnections.Add(new KeyValuePair<short, SQLiteTaltanorConnection>(4, new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DbId.SYSTEM_JOURNAL, configFilePath, null), 0)));
            GlobalConnections.Add(new KeyValuePair<short, SQLiteTaltanorConnection>(5, new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DbId.TRANSACTION_JOURNAL, configFilePath, null), 0)));
            // GetMajorVersion reads the version from myDataLoader, so this method has to run after
            // LoadModule has assigned the new loader. Otherwise the image database would be added
            // or left out based on the previous load.
            if (GetMajorVersion() > 51)
            {
                GlobalConnections.Add(new KeyValuePair<short, SQLiteTaltanorConnection>(3, new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_IMAGES, configFilePath, null), 0)));
            }
            ModuleConnections = new List<KeyValuePair<short, SQLiteTaltanorConnection>>();
            // Module files 0 to 32 are probed here, while SetObsaTraModule lists only 1 to 32.
            // A module 0 file gets a connection but no ObsaTraModule entry.
            for (short i = 0; i < 33; i++)
            {
                if (File.Exists(Path.Combine(configFilePath, GetModulSQLiteName(i))))
                {
                    SQLiteTaltanorConnection sQLiteTaltanorConnection = new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_MODULE, configFilePath, GetModulSQLiteName(i)), i);
                    if (sQLiteTaltanorConnection == null)
                    {
                        GetDataLoader().AddErrorMessage(ObsaTra.Model.MessageType.ERROR_SERIOUS, "Fehler bei InitAdditionalDomainModules!");
                    }
                    else
                    {
                        ModuleConnections.Add(new KeyValuePair<short, SQLiteTaltanorConnection>(i, sQLiteTaltanorConnection));
                    }
                }
            }
            // Keeps ModuleNumbers in step with the connections, including a module 0 when its file
            // exists.
            ModuleNumbers = (from x in ModuleConnections select x.Key).ToList();
        }

        /// <summary>
        /// A configurator connection replaces the stored one. A module connection with a non-zero
        /// ModuleId is appended without a duplicate check, so ModuleConnections must already exist.
        /// Any other id, and module 0, throws InvalidOperationException.
        /// </summary>
        internal void AddConnections(DbId dbId, SQLiteTaltanorConnection sQLiteTaltanorConnection)
        {
            if (dbId == DbId.CONFIGURATOR)
            {
                SQLiteConfiguratorConnection = sQLiteTaltanorConnection;
                return;
            }
            else if (dbId == DbId.CONFIG_MODULE && sQLiteTaltanorConnection.ModuleId != 0)
            {
                ModuleConnections.Add(new KeyValuePair<short, SQLiteTaltanorConnection>(sQLiteTaltanorConnection.ModuleId, sQLiteTaltanorConnection));
                ModuleNumbers = (from x in ModuleConnections select x.Key).ToList();
                return;
            }
            throw new InvalidOperationException("SQLiteTaltanorConnection has to be DbId.CONFIGURATOR");
        }

        /// <summary>
        /// Joins the parts without padding or separators. Example: month 3, day 7 and time 9:05:02
        /// give "37952" after the year digits.
        /// </summary>
        internal string CreateNewTimeStamp()
        {
            DateTime now = DateTime.Now;
            return now.Year.ToString() + now.Month.ToString() + now.Day.ToString() + now.Hour.ToString() + now.Minute.ToString() + now.Second.ToString();
        }

        /// <summary>
        /// Starts a new session folder for a download. FullPath is cleared, so the folder is
        /// tmp\&lt;TimeStamp&gt; with no profile subfolder. Returns null and logs the error when
        /// the folder cannot be created.
        /// </summary>
        internal string CreateDownloadFolder()
        {
            TimeStamp = CreateNewTimeStamp();
            FullPath = "";
            string tempFolder = GetTempFolder();
            try
            {
                Directory.CreateDirectory(tempFolder);
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, $"Verzeichnis {tempFolder} konnte nicht erstellt werden!");
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, e.ToString());
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, e.Message);
                return null;
            }
            return tempFolder;
        }

        /// <summary>
        /// A failure to create the folder is logged, but the extraction is still attempted.
        /// ExtractTarBZip2 returns an empty string on success and error text otherwise; that text
        /// is logged and the method returns false.
        /// </summary>
        private bool ExtractTarFile(string tarFile, string tempFolder)
        {            
            try
            {
                Directory.CreateDirectory(tempFolder);
            }
            catch (Exception exception)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, $"Fehler bei Verzeichnis erstellen {tempFolder} --> {exception.ToString()}");
            }
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.BASIC, $"Entpacken {tarFile} --> {tempFolder}");
            string result = ObsaTra.Model.FileUtilities.ExtractTarBZip2(tempFolder, tarFile);
            if (result != string.Empty)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, $"Error at open File {tarFile}\r{result}");
                return false;
            }            
            return true;
        }

        /// <summary>
        /// Clears both answer flags before adding the module, so it is listed without any UDP or
        /// TCP reply.
        /// </summary>
        internal void AddOfflineSSA(TaltanorModule taltanorModule)
        {
            taltanorModule.AnswerTCP = false;
            taltanorModule.AnswerUDP = false;
            NetworkSSAs.AddModule(taltanorModule);
        }

        /// <summary>
        /// Opens ConfigGlobal in the given folder and takes the second column of the KeyValueStore
        /// row with key obsaTraVersion. If that value does not parse as a version, it rebuilds the
        /// version from the ChangeLog table. Any exception is added to the loader's messages when a
        /// loader exists, and the placeholder text is returned.
        /// </summary>
        internal string ReadObsaTraVersion(string filePath)
        {
            string obsaTraVersion = "No obsaTraVersion detected";
            try
            {
                using (SQLiteConnection dbConnection = new SQLiteConnection(DBUtilities.CrtConnectionString(filePath, "ConfigGlobal.sqlite")))
                {
                    dbConnection.Open();
                    using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM KeyValueStore WHERE key=:key", dbConnection))
                    {
                        command.Parameters.Add("key", DbType.String).Value = "obsaTraVersion";
                        using (SQLiteDataReader dataReader = command.ExecuteReader()) // Datenbankversion aus ConfigGlobal auslesen
                        {
                            while (dataReader.Read())
                            {
                                obsaTraVersion = DBUtilities.GetStringFieldValue(dataReader, 1);
                            }
                        }
                    }

                    // int.MinValue is the result that GetSystemVersion also gives for the
                    // placeholder text used when the key is missing.
                    if(DBUtilities.GetSystemVersion(obsaTraVersion) == int.MinValue)
                    {
                        DBUpdate dbUpdate = new DBUpdate();
                        using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM ChangeLog", dbConnection))
                        {
                            using (SQLiteDataReader dataReader = command.ExecuteReader()) // Datenbankversion aus der ChangeLog der ConfigGlobal auslesen
                            {
                                while (dataReader.Read())
                                {
                                    // Each ChangeLog row is matched against the version list from
                                    // DBUpdate. A later matching row overwrites an earlier one, so
                                    // the last match in read order wins.
                                    string changeLog_ScriptName = ExtractConfigGlobalUpdateScriptName(DBUtilities.GetStringFieldValue(dataReader, 1));
                                    var Versionsnummern = dbUpdate.GetVersionsList(); // Liste der Updates als KeyValuePair; Key = Version-Name, Value = ScriptName
                                    foreach (KeyValuePair<string, string> kvp in Versionsnummern)
                                    {
                                        if (changeLog_ScriptName.Equals(kvp.Value))
                                        {
                                            obsaTraVersion = kvp.Key;
                                        }
                                    }
                                }
                            }
                        }
                    }
                   
                }
            }
            catch (Exception e)
            {
                GetDataLoader()?.AddErrorMessage(ObsaTra.Model.MessageType.ERROR_SERIOUS, e.StackTrace);
                GetDataLoader()?.AddErrorMessage(ObsaTra.Model.MessageType.ERROR_SERIOUS, e.Message);
            }
            return obsaTraVersion;
        }

        /// <summary>
        /// Findet in einem Changelog-Eintrag den Namen des ConfigGlobal-Updateskripts
        /// </summary>
        /// <param name="input">Changelog-Eintrag, z.B. mit ConfigGlobal_update_script_45200.sql</param>
        /// <returns>Der gefundene Skriptname z.B. ConfigGlobal_update_script_45200.sql, sonst "?.?.?"</returns>
        private string ExtractConfigGlobalUpdateScriptName(string input)
        {

            // match.Value is the whole file name, not just the captured digits, so the caller
            // compares against full script names.
            Match match = Regex.Match(input, @"ConfigGlobal_update_script_(\d+)\.sql");
            if (match.Success)
            {
                return match.Value;
            }

            return "?.?.?";
        }

        private void FillTaltanorComposite(List<ObsaTraModule> sQLiteModuls, string tempFolder)
        {
            this.TaltanorComposite.Clear();
            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(DBUtilities.CrtConnectionString(tempFolder, "ConfigGlobal.sqlite"));
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (SQLiteCommand comand = new SQLiteCommand(conn))
                {
                    // The split drops empty parts, so "Eeprom::3:X" still counts as three parts.
                    char[] delimiters = new char[] { ':' };
                    comand.CommandText = "SELECT * FROM KeyValueStore ORDER BY Key";
                    SQLiteDataReader datareader = comand.ExecuteReader();
                    while (datareader.Read())
                    {
                        string text = DBUtilities.GetStringFieldValue(datareader, 0);
                        string stringFieldValue = DBUtilities.GetStringFieldValue(datareader, 1);
                        if (text.Contains("Eeprom"))
                        {
                            string[] array = text.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                            if (array.Length == 3 && array[0] == "Eeprom")
                            {
                                TaltanorModule taltanorModule = this.TaltanorComposite.GetTaltanorModule(Util.ToIntOrDefault(array[1], int.MinValue));
                                if (taltanorModule == null)
                                {
                                    // A new TaltanorModule is only added to the composite when a module
                                    // file with that number exists. Otherwise the parameter is set
                                    // on an object that is then dropped.
                                    taltanorModule = new TaltanorModule(Util.ToInt16OrDefault(array[1], -32768));
                                    foreach (ObsaTraModule sQLiteModul in sQLiteModuls)
                                    {
                                        if (sQLiteModul.Number == taltanorModule.ModuleId)
                                        {
                                            this.TaltanorComposite.AddModule(taltanorModule);
                                        }
                                    }
                                }
                                taltanorModule.SetParameter(array[2], stringFieldValue);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GetDataLoader()?.AddErrorMessage(ObsaTra.Model.MessageType.ERROR_SERIOUS, e.Message);
            }
            finally
            {
                conn?.Close();
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Every module file gets an TaltanorModule, even when ConfigGlobal holds no Eeprom keys for
            // it, so GetActiveModule finds one for each listed module.
            foreach (ObsaTraModule item in sQLiteModuls)
            {
                TaltanorModule taltanorModule2 = this.TaltanorComposite.GetTaltanorModule(item.Number);
                if (taltanorModule2 == null)
                {
                    taltanorModule2 = new TaltanorModule(item.Number);
                    this.TaltanorComposite.AddModule(taltanorModule2);
                }
            }
            // Runs after the gap filling, so modules that had no Eeprom keys also get their
            // addresses set up.
            this.TaltanorComposite.InitIpAddress();
        }

        /// <summary>
        /// Returns null when the reservoir holds no Module for the active number. More than one
        /// records an error, but the first entry is still returned. Needs a loader to exist.
        /// </summary>
        public Module GetActModule()
        {
            if (GetDataLoader().GetModuleCtl().GetReservoir().GetSmartProducts<Module>(GetActiveModuleNr()).Count == 0)
            {
                return null;
            }
            if (GetDataLoader().GetModuleCtl().GetReservoir().GetSmartProducts<Module>(GetActiveModuleNr()).Count != 1)
            {
                GetDataLoader().AddErrorMessage(ObsaTra.Model.MessageType.ERROR, $"Die Anzahl der geladenen Module beträgt: {GetDataLoader().GetModuleCtl().GetReservoir().GetSmartProducts<Module>(GetActiveModuleNr()).Count}. Es muss aber genau ein Modul geaden sein!");
            }
            return GetDataLoader().GetModuleCtl().GetReservoir().GetSmartProducts<Module>(GetActiveModuleNr())[0];
        }

        /// <summary>
        /// Rebuilds the module list from the temp folder. The outer loop runs from 1 to 32, so
        /// entries come out sorted by number, and the names are compared without regard to case.
        /// Each entry's description is read from its own database. An exception is logged and
        /// leaves the list filled up to that point.
        /// </summary>
        private void SetObsaTraModule(string tempFolder)
        {
            myObsaTraModuls.Clear();
            try
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $"Füllen von DataLoaderFactory -> {nameof(myObsaTraModuls)}...");
                DirectoryInfo dir = new DirectoryInfo(tempFolder);
                FileInfo[] configModuleFileInfos = dir.GetFiles("ConfigModule.??.sqlite");
                for (short i = 1; i < 33; i++)
                {
                    string filePathXX = GetModulSQLiteName(i);
                    foreach (FileInfo configModuleFileInfo in configModuleFileInfos)
                    {
                        if (configModuleFileInfo.Name.ToLower().CompareTo(filePathXX.ToLower()) == 0)
                        {
                            ObsaTraModule taltanorModul = new ObsaTraModule();
                            taltanorModul.Number = i;
                            taltanorModul.FilePath = configModuleFileInfo.DirectoryName;
                            taltanorModul.FileName = configModuleFileInfo.Name;
                            taltanorModul.Description = ReadModuleName(taltanorModul, tempFolder);
                            myObsaTraModuls.Add(taltanorModul);
                            LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, Path.Combine(taltanorModul.FilePath, taltanorModul.FileName) + " hinzugefügt.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, e.ToString());
            }
        }

        /// <summary>
        /// Opens the module file read through a short-lived connection and joins the name of every
        /// Module row into one string. On an error it returns what was read so far, often an empty
        /// string.
        /// </summary>
        internal string ReadModuleName(ObsaTraModule obsaTraModule, string tempFolder)
        {
            string title = "";
            SQLiteConnection localSqliteConnection = null;
            try
            {
                localSqliteConnection = new SQLiteConnection(DBUtilities.CrtConnectionString(tempFolder, obsaTraModule.FileName));
                if (localSqliteConnection.State != ConnectionState.Open)
                {
                    localSqliteConnection.Open();
                }
                using (SQLiteCommand comand = new SQLiteCommand(localSqliteConnection))
                {
                    comand.CommandText = "SELECT name FROM Module";
                    SQLiteDataReader datareader = comand.ExecuteReader();
                    while (datareader.Read())
                    {
                        title += DBUtilities.GetStringFieldValue(datareader, 0);
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, e.StackTrace);
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, e.Message);
            }
            finally
            {
                localSqliteConnection?.Close();
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return title;
        }

        /// <summary>
        /// With replaceVersionX, every lowercase "x" becomes "0", so "52.1.x" becomes "52.1.0".
        /// Gives an empty string while no loader exists.
        /// </summary>
        internal string GetVersion(bool replaceVersionX)
        {
            string dbversion = myDataLoader?.DbVersion ?? string.Empty;
            return replaceVersionX ? dbversion.Replace("x", "0") : dbversion;
        }

        /// <summary>
        /// Returns the main version of the database
        /// </summary>
        /// <returns>Version of the database</returns>
        internal int GetMajorVersion()
        {
            // Before a load, or after ShutDown, there is no loader, so the parse works on an empty
            // string. PackAsNewTaltanorFile treats int.MinValue as "unknown".
            return DBUtilities.GetSystemVersion(GetVersion(false));
        }

        /// <summary>
        /// The fallback is passed on to DBUtilities.GetMinorVersion unchanged.
        /// </summary>
        internal int GetPatchVersion(int fallback)
        {
            return DBUtilities.GetMinorVersion(GetVersion(false), fallback);
        }

        internal string GetTransferError(TaltanorDeviceVersion deviceVersion, string ip)
        {
            return deviceVersion.GetTransferError(ip, GetMajorVersion());
        }

        /// <summary>
        /// Writes the temp folder back to the loaded archive, leaving out the journal and billing
        /// files. The method does nothing and still returns true for downloaded data, when no
        /// loader exists, or when no path is known. Only a successful write marks the composite as
        /// saved and adds the path to the recent files.
        /// </summary>
        internal bool PackActTempDataBase()
        {
            if (!ActTarFileIsDownload && GetDataLoader() != null && !string.IsNullOrEmpty(FullPath))
            {
                string tempFolder = GetTempFolder();
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $"Packen {tempFolder} --> {FullPath}");
                if (!FileUtilities.CreateTarBZip2(tempFolder, FullPath, FilesToExclude(tempFolder)))
                {
                    LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, $"Die Konfiguration konnte nicht gespeichert werden: {FullPath}");
                    return false;
                }
                else
                {
                    TaltanorComposite.ConfigSaved = true;
                    ObsaTraConfig.Instance.AddLastOpenFile(FullPath);
                }
            }
            return true;
        }

        /// <summary>
        /// Funktion sichert das aktive Profil unter einem neuen Namen.
        /// </summary>
        internal bool PackTempDataBaseAsNewTarFile(string tarFileName)
        {
            string tempFolder = GetTempFolder();
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $"Packen {tempFolder} --> {tarFileName}");
            // Unlike PackActTempDataBase, this leaves the ConfigSaved flag unchanged and returns
            // the packing result directly.
            bool result =FileUtilities.CreateTarBZip2(tempFolder, tarFileName, FilesToExclude(tempFolder));
            ObsaTraConfig.Instance.AddLastOpenFile(FullPath);
            return result;
        }

        /// <summary>
        /// Diese Funktionen dient zur Sicherung der aktiven Konfiguration unter dem neunen Namen. Wird genutzt für das "Umbenennen" eines Profils.
        /// </summary>
        internal string PackAsNewTaltanorFile(string sourceFolder, string targetFileName)
        {
            // If no version is loaded, it is read from the source folder's ConfigGlobal instead.
            int majorVersion = GetMajorVersion();
            if (majorVersion == int.MinValue)
            {
                majorVersion = DBUtilities.GetSystemVersion(ReadObsaTraVersion(sourceFolder));
            }
            // Closes the module and global connections and resets the session before packing; the
            // configurator connection stays open. The version has to be read before this line,
            // because ShutDown drops the loader.
            ShutDown(false);
            // The archive extension is derived from the major version. Returns null when packing
            // fails.
            string targetFile = FileUtilities.SetTaltanorExtension(targetFileName, majorVersion.ToString());
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.INFO, $"Packen {sourceFolder} --> {targetFile}");
            if (!FileUtilities.CreateTarBZip2(sourceFolder, targetFile, FilesToExclude(sourceFolder)))
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, $"Die Konfiguration konnte nicht gespeichert werden: {targetFile}");
                return null;
            }
            else
            {
                ObsaTraConfig.Instance.AddLastOpenFile(targetFile);
            }
            return targetFile;
        }

        /// <summary>
        /// Builds tmp\&lt;TimeStamp&gt;\&lt;profile&gt;, or tmp\&lt;TimeStamp&gt; when no FullPath
        /// is set. Example: FullPath ending in "Shop.cfg" gives tmp\&lt;TimeStamp&gt;\Shop. A null
        /// TimeStamp is logged, and Path.Combine then throws ArgumentNullException.
        /// </summary>
        internal string GetTempFolder()
        {
            if (TimeStamp == null)
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, "Interner Fehler: Es est kein TimeStamp gesetzt!");
            }
            if (string.IsNullOrEmpty(GetProfileName()))
            {
                return Path.Combine(Util.GetTaltanorTmpFolder(), TimeStamp);
            }
            return Path.Combine(Util.GetTaltanorTmpFolder(), TimeStamp, GetProfileName());
        }

        /// <summary>
        /// These four database files are never written into an archive by the pack methods.
        /// </summary>
        internal List<string> FilesToExclude(string tempFolder)
        {
            return new List<string>
            {
                Path.Combine(tempFolder, "Billings.sqlite"),
                Path.Combine(tempFolder, "Credits_DB.sqlite"),
                Path.Combine(tempFolder, "SystemJournal.sqlite"),
                Path.Combine(tempFolder, "TransactionJournal.sqlite")
            };
        }

        /// <summary>
        /// Gives an empty string when no archive path is set, which makes GetTempFolder leave out
        /// the profile level.
        /// </summary>
        internal string GetProfileName()
        {
            if (string.IsNullOrEmpty(FullPath))
            {
                return "";
            }
            return Path.GetFileNameWithoutExtension(FullPath);
        }

        /// <summary>
        /// The UPDATE has no WHERE clause, so it sets hwPlattform on every row of the Module table.
        /// Errors are only logged.
        /// </summary>
        internal void InitModuleHwPlattform(string newModuleFilePath, string newModuleFileName, int hwPlattform)
        {
            try
            {
                SQLiteConnection localSqliteConnection = new SQLiteConnection(DBUtilities.CrtConnectionString(newModuleFilePath, newModuleFileName));
                if (localSqliteConnection.State != ConnectionState.Open)
                {
                    localSqliteConnection.Open();
                }
                using (SQLiteCommand comand = new SQLiteCommand(localSqliteConnection))
                {
                    comand.CommandText = "UPDATE Module SET hwPlattform=:hwPlattform";
                    comand.Parameters.Add("hwPlattform", DbType.Int32).Value = hwPlattform;
                    comand.ExecuteNonQuery();
                }
                localSqliteConnection.Close();
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, e.Message);
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Registers bus domain 1 under the given name and links the module to it. The two inserts
        /// share no transaction, so an error in the second leaves the first row in place. Errors
        /// are only logged.
        /// </summary>
        internal void InitDomainPlattform(string name, string description, int moduleId, string newModuleFilePath)
        {
            try
            {
                int newDomainId = 1;
                SQLiteConnection globalConnection = new SQLiteConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_GLOBAL, newModuleFilePath, ""));
                if (globalConnection.State != ConnectionState.Open)
                {
                    globalConnection.Open();
                }
                using (SQLiteCommand command = new SQLiteCommand(globalConnection))
                {
                    command.CommandText = "INSERT INTO CanDomainNames (busDomain, name, description) VALUES (:busDomain, :name, :description)";
                    command.Parameters.Add("busDomain", DbType.Int32).Value = newDomainId;
                    command.Parameters.Add("name", DbType.String).Value = name;
                    command.Parameters.Add("description", DbType.String).Value = description;
                    command.ExecuteNonQuery();
                }
                using (SQLiteCommand command = new SQLiteCommand(globalConnection))
                {
                    command.CommandText = "INSERT INTO CanDomains (moduleId, busDomain) VALUES (:moduleId, :busDomain)";
                    command.Parameters.Add("moduleId", DbType.Int32).Value = moduleId;
                    command.Parameters.Add("busDomain", DbType.Int32).Value = newDomainId;
                    command.ExecuteNonQuery();
                }
                globalConnection.Close();
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, e.Message);
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Only the domain name row for bus domain 1 is inserted here; no module link is added.
        /// </summary>
        internal void InitDomainPlattformName(string name, string description, string newModuleFilePath)
        {
            try
            {
                int newDomainId = 1;
                SQLiteConnection globalConnection = new SQLiteConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_GLOBAL, newModuleFilePath, ""));
                if (globalConnection.State != ConnectionState.Open)
                {
                    globalConnection.Open();
                }
                using (SQLiteCommand command = new SQLiteCommand(globalConnection))
                {
                    command.CommandText = "INSERT INTO CanDomainNames (busDomain, name, description) VALUES (:busDomain, :name, :description)";
                    command.Parameters.Add("busDomain", DbType.Int32).Value = newDomainId;
                    command.Parameters.Add("name", DbType.String).Value = name;
                    command.Parameters.Add("description", DbType.String).Value = description;
                    command.ExecuteNonQuery();
                }
                globalConnection.Close();
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, e.Message);
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Only links the module to bus domain 1; the name row must come from
        /// InitDomainPlattformName or InitDomainPlattform.
        /// </summary>
        internal void InitDomainPlattformModule(int moduleId, string newModuleFilePath)
        {
            try
            {
                int newDomainId = 1;
                SQLiteConnection globalConnection = new SQLiteConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_GLOBAL, newModuleFilePath, ""));
                if (globalConnection.State != ConnectionState.Open)
                {
                    globalConnection.Open();
                }
                using (SQLiteCommand command = new SQLiteCommand(globalConnection))
                {
                    command.CommandText = "INSERT INTO CanDomains (moduleId, busDomain) VALUES (:moduleId, :busDomain)";
                    command.Parameters.Add("moduleId", DbType.Int32).Value = moduleId;
                    command.Parameters.Add("busDomain", DbType.Int32).Value = newDomainId;
                    command.ExecuteNonQuery();
                }
                globalConnection.Close();
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, e.Message);
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Null before the first load and after ShutDown. Many callers here check for this before
        /// using the loader.
        /// </summary>
        internal DataLoader GetDataLoader()
        {
            if (myDataLoader != null)
            {
                return myDataLoader;
            }
            return null;
        }

        internal short GetActiveModuleNr()
        {
            return ActiveModuleNr;
        }

        internal bool IsActiveModule(short moduleNr)
        {
            return moduleNr == ActiveModuleNr;
        }

        /// <summary>
        /// Gives int.MinValue when the loader has no CAN domain controller. A loader must exist,
        /// since GetDataLoader is not null-checked here.
        /// </summary>
        internal int GetActivBusDomain()
        {            
            if (GetDataLoader().GetCanDomainCtl() == null)
            {
                return int.MinValue;
            }
            return GetDataLoader().GetCanDomainCtl().GetDomain(GetActiveModuleNr());
        }

        /// <summary>
        /// Without an argument, the instance's IpAddress is looked up. Gives -32768 when no listed
        /// module has that address. Convert.ToInt16 throws OverflowException for a ModuleId outside
        /// the short range.
        /// </summary>
        internal short GetNetworkModuleId(string ipAddress = null)
        {
            if (ipAddress == null)
            {
                ipAddress = IpAddress;
            }
            short moduleNr = -32768;
            ObsaTra.Model.Components.TaltanorModule taltanorModule = NetworkSSAs.GetModuleByIp(ipAddress);
            if (taltanorModule != null)
            {
                moduleNr = Convert.ToInt16(taltanorModule.ModuleId);
            }
            return moduleNr;
        }

        /// <summary>
        /// Null when the composite holds no module for the active number, for example while it is
        /// -32768.
        /// </summary>
        internal TaltanorModule GetActiveModule()
        {
            return TaltanorComposite.GetTaltanorModule(ActiveModuleNr);
        }

        internal SQLiteTaltanorConnection GetActModuleConnection()
        {
            return GetConnection(DbId.CONFIG_MODULE, GetActiveModuleNr());
        }

        internal List<ObsaTraModule> GetModuls()
        {
            return myObsaTraModuls;
        }

        internal void StartThreads()
        {
            LogWriter.Instance.Log(MessageType.INFO, "StartThreads(): Starte DataLoaderFactory Threads...");
            // The search task is discarded and not awaited, so its exceptions are not seen here.
            _ = Task.Run(SearchSSAAsync);
            LogWriter.Instance.Log(MessageType.INFO, "StartThreads(): Task.Run(RefressSSAAsync) gerufen");

            // The state checker gets its interval from SSA_NETWORK_UPDATE_TIME, the shared
            // NetworkSSAs list and the token that EndThreads cancels.
            ssaStateCts = new CancellationTokenSource();
            var checkSSAStates = new SSAState(
                ObsaTraConfig.Instance.GetConfigValueInt(ObsaTraConfigEnum.SSA_NETWORK_UPDATE_TIME),
                NetworkSSAs,
                ssaStateCts.Token);

            ssaStateTask = Task.Run(() => { checkSSAStates.CheckSSAStatesAsync(); });
            LogWriter.Instance.Log(MessageType.INFO, $"StartThreads(): SSAState wurde gestartet...");
        }

        /// <summary>
        /// Cancels the state checker and waits up to 2 seconds, logging whether it finished. A
        /// failure is logged from the AggregateException. The search task started by StartThreads
        /// is not touched.
        /// </summary>
        internal void EndThreads() // Funktion beendet Hintergrundaufgaben für CheckSSAStatesAsync wenn die SC beendet wurde.
        {
            ssaStateCts?.Cancel();
            if (ssaStateTask != null)
            {
                try
                {
                    bool completed = ssaStateTask.Wait(2000); // optionales Warten (2 Sekunden max)
                    LogWriter.Instance.Log(MessageType.INFO, completed ? "SSAStateTask beendet." : "SSAStateTask nach 2 s noch nicht beendet.");
                }
                catch (AggregateException ex)
                {
                    LogWriter.Instance.Log(MessageType.ERROR, $"SSAStateTask beendet mit Fehler: {ex.InnerException?.Message}");
                }
            }
        }

        /// <summary>
        /// Changing this moves GetTempFolder to another profile subfolder, and PackActTempDataBase
        /// then writes to the new path.
        /// </summary>
        internal void SetFullPath(string sourceFolder)
        {
            FullPath = sourceFolder;
        }

        /// <summary>
        /// Copies a module's new name into the description of the matching list entry, so the list
        /// follows a rename without a new scan of the folder.
        /// </summary>
        internal void UpdateModule(Module cloneModule)
        {
            foreach (ObsaTraModule obsaTraModul in myObsaTraModuls)
            {
                if (obsaTraModul.Number.Equals(cloneModule.ModuleNr))
                {
                    obsaTraModul.Description = cloneModule.Name;
                }
            }
        }
    }
}
