/*
 * Keeps a lazily built cache of control objects for SQLite configuration databases: one global
 * database plus one database per module, whose connections and module numbers come from the
 * DataLoaderFactory singleton. Each GetXxxCtl method does the same things on its first call: it
 * creates a factory, a control and a reservoir, stores the control in its field, reads rows
 * through DatenEinlesen, and links the control to the reservoirs of the controls it depends on.
 * Those linked controls may load in turn. Load errors never escape a getter; they are logged and
 * set ErrorOpeningFile. The database version given to SetDbVersion steers the factories and
 * several version checks, so set it before the first getter runs. Run Init's repairs and integrity
 * checks before loading. GetAllValidators and GetAllCtl give whole-configuration views for
 * checking and iterating.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Domain;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Validater;
using Module = ObsaTra.Model.Data.Module;

namespace ObsaTra.DataManager
{
    /// <summary>
    /// Every cached control lives in a protected field that stays null until its getter first runs.
    /// From then on the getter returns that same instance. The reload and reopen parameters on a
    /// few getters are the public ways to replace one. Many getters, and Update, are virtual, so a
    /// subclass can add controls or replace how they are built.
    /// </summary>
    public class DataLoader : IDisposable
    {

        /// <summary>
        /// Holds the messages that go through AddErrorMessage. It is created empty in the
        /// constructor and its setter is private, so inside this class only the constructor assigns
        /// it.
        /// </summary>
        public TaltanorMessageContainer TaltanorMessageContainer { get; private set; }
        /// <summary>
        /// Three things set this to true: AddErrorMessage for high-severity types, IntegrityCheck
        /// when quick_check reports anything but the OK text, and DatenEinlesen when a load throws.
        /// Init resets it to false at its start, so read it after Init and after the getters that
        /// matter have run.
        /// </summary>
        public bool ErrorOpeningFile { get; protected set; }
        public bool DataHasToBeConverted { get; set; }

        public string ConfigurationHashPC { get; set; }

        public bool ConfigurationHashPCChanged { get; set; }

        protected string configFilePathOverhead;
        /// <summary>
        /// Read by OpenTmpModuleConnection and GetTransactionTableCtl to build connection strings
        /// and to find the transaction journal. Init gets its folder as a parameter and works from
        /// that parameter.
        /// </summary>
        protected string configFilePath;
        protected string configModuleFileName = null;

        /// <summary>
        ///  die von SC am PC eingestellte Datenbankversion
        /// </summary>
        public string DbVersion { get; private set; }
        /// <summary>
        /// Created on demand by GetDomainManager. GetCanNodeCtl adds CAN nodes to it while loading,
        /// and GetFlowCounterCtl asks it to update module domain state after flow counters are
        /// linked.
        /// </summary>
        protected ObsaTra.Model.Domain.DomainManager domainManager = null;

        /// <summary>
        /// Supplies the factories whose behaviour depends on the database major version. It starts
        /// at 45 and SetDbVersion passes it the new major number. A control cached before that call
        /// keeps the factory it was built with.
        /// </summary>
        protected DataFactory dataFactory = null;

        /// <summary>
        /// Each of these fields is assigned before its rows are read, so it stays set even if
        /// reading fails. After a failure the getter returns a possibly partly filled control and
        /// does not try again. Assigning first also lets a nested call for the same control return
        /// it instead of recursing.
        /// </summary>
        protected AccessCodeCtl accessCodesCtl = null;
        protected BillingSettingCtl billingSettingsCtl = null;
        protected ChangeLogCtl changeLogCtl = null;
        protected ChangeLogGlobalCtl changeLogGlobalCtl = null;
        protected DrinkArticleCtl drinkArticlesCtl = null;
        protected DrinkArticlesInUseCtl drinkArticlesInUseCtl = null;
        protected EmailAccountCtl emailAccountsCtl = null;
        protected EmailRecipientCtl emailRecipientsCtl = null;
        protected FlowCounterTemplateCtl flowCounterTemplatesCtl = null;
        protected GlobalSettingsCtl globalSettingsCtl = null;
        protected KeyValueStoreCtl keyValueStoreCtl = null;
        protected LocationCtl locationsCtl = null;
        protected PouringTransponderCtl pouringTranspondersCtl = null;
        protected ObsaTra.Model.DataCtl.UserCtl userCtl = null;
        protected UserGroupCtl userGroupsCtl = null;
        protected AllowedTableRangeCtl allowedTableRangesCtl = null;
        protected AuxValveCtl auxValvesCtl = null;
        protected AdditionalValidArticleCtl additionalValidArticlesCtl = null;
        protected BonParserCashCtl bonParserCashesCtl = null;
        protected CanDisplayCtl canDisplaysCtl = null;
        protected CanFailureInputCtl canFailureInputCtl = null;
        protected CanNodeCtl canNodesCtl = null;

        protected CanTempSensorCtl canTempSensorsCtl = null;
        protected CashCtl cashesCtl = null;
        protected CashTicketPrinterCtl cashTicketPrintersCtl = null;
        protected CodeCapDeviceCtl codeCapDevicesCtl = null;
        protected CodeCapKeyCtl codeCapKeyCtl = null;
        protected ContainerScalePoolCtl containerScalePoolsCtl = null;
        protected DedicatedArticleCtl dedicatedArticlesCtl = null;
        protected DeviceCtl devicesCtl = null;
        protected DspiDeviceCtl dspiDevicesCtl = null;
        protected EmptyIndicatorCtl emptyIndicatorsCtl = null;
        protected FlowCounterCtl flowCountersCtl = null;
        protected InforCashCtl inforCashesCtl = null;
        protected KeyCtl keyCtl = null;
        protected LockCtl locksCtl = null;
        protected LockDisplayLockCtl lockDisplayLockCtl = null;
        protected MixSequenceCtl mixSequencesCtl = null;
        protected ModuleCtl moduleCtl = null;
        protected NetworkInterfaceCtl networkInterfacesCtl = null;
        protected PouringDefaultsCtl pouringDefaultsCtl = null;
        protected PouringDeviceCtl pouringDevicesCtl = null;
        protected PrinterCtl printersCtl = null;
        protected ScaleDoorCtl scaleDoorsCtl = null;
        protected ScaleDoorSensorCtl scaleDoorSensorsCtl = null;
        protected ScaleCtl scalesCtl = null;
        protected ScannerCtl scannersCtl = null;
        protected SerialInterfaceCtl serialInterfacesCtl = null;
        protected TapKeyCtl tapKeysCtl = null;
        protected TapLayoutCtl tapLayoutsCtl = null;
        protected TapPoolCtl tapPoolCtl = null;
        protected ValveCtl valvesCtl = null;
        protected CircuitBoardCtl circuitBoardCtl = null;
        /// <summary>
        /// True only while GetCircuitBoardCtl runs its build loop. A call that re-enters during
        /// that time can then be logged as an error, rather than silently receiving boards that are
        /// only partly built.
        /// </summary>
        private bool circuitBoardCtlIsBuilding = false;
        protected RcdArticleCtl rcdArticleCtl = null;
        protected SystemJournalLogCtl systemJournalLogCtl = null;
        protected TransactionTableCtl transactionTableCtl = null;
        protected SelfserviceRemotePointCtl selfserviceRemotePointCtl = null;
        protected SelfservicePointCtl selfservicePointCtl = null;
        protected DrinkArticleGroupsCtl drinkArticleGroupsCtl = null;
        protected ScaleDoorUserCtl scaleDoorUserCtl = null;
        protected SmartImageCtl smartImageCtl = null;
        protected CanDomainCtl canDomainCtl = null;
        protected CanDomainNameCtl canDomainNameCtl = null;
        protected GlobalLockCtl globalLockCtl = null;
        protected LockGroupCtl lockGroupCtl = null;
        protected CanSensorCtl canSensorsCtl = null;
        protected CanNodeObjectCtl canNodeObjectCtl = null;
        protected SideUpStationCtl sideUpStationCtl = null;
        protected CanSensorTemplateCtl canSensorTemplateCtl = null;
        protected DefaultUserCtl defaultUserCtl = null;
        protected TiltingKeyCtl tiltingKeyCtl = null;
        protected TiltingStationCtl tiltingStationCtl = null;
        protected TapStartVentingCtl tapStartVentingCtl = null;
        protected PressureControllerCtl pressureControllerCtl = null;
        protected GlobalArticleCtl globalArticleCtl = null;
        protected HappyHourCtl happyHourCtl = null;
        protected KegSwitcherCtl kegSwitcherCtl = null;
        protected MaxCleanerCtl maxCleanerCtl = null;
        protected AutoCleanerConfigCtl autoCleanerConfigCtl = null;
        protected AutoCleaningProgramTaplinesCtl autoCleaningProgramTaplinesCtl = null;
        protected AutoCleaningProgramCtl autoCleaningProgramCtl = null;
        protected BaseLoadSwitcherCtl baseLoadSwitcherCtl = null;
        /// <summary>
        /// Created once together with the loader and exposed internally. The property is read-only,
        /// so this one instance lasts as long as the loader.
        /// </summary>
        internal InitDataManager InitDataManager { get; } = new InitDataManager();

        /// <summary>
        /// Starts with major version 45 in both dataFactory and DbVersion, so until SetDbVersion is
        /// called every version check here sees 45. Update is called last. Because it is virtual, a
        /// subclass override runs before that subclass's own constructor body has executed.
        /// </summary>
        public DataLoader()
        {
            TaltanorMessageContainer = new TaltanorMessageContainer("");
            dataFactory = new DataFactory(45);
            DbVersion = "45.0.0";
            DataHasToBeConverted = false;
            ErrorOpeningFile = false;
            Update();
        }

        /// <summary>
        /// Hook for subclasses to run extra setup at the end of construction. The base version does
        /// nothing.
        /// </summary>
        public virtual void Update()
        {
        }

        /// <summary>
        /// DbVersion must be stored first, because GetMajorVersion parses it. For example, "63.1.0"
        /// becomes 63 and is handed to dataFactory. Controls that are already cached are not
        /// rebuilt.
        /// </summary>
        internal void SetDbVersion(string dbVersion)
        {
            this.DbVersion = dbVersion;
            dataFactory.SetMajorVersion(GetMajorVersion());
        }

        /// <summary>
        /// Prepares the databases before any getter reads them. It first clears ErrorOpeningFile,
        /// so an error flag left from an earlier run is lost. It then runs the repair steps and
        /// finally a quick integrity check of the global file and of the module file.
        /// </summary>
        internal void Init(string configFilePath, string configModuleFileName)
        {
            ErrorOpeningFile = false;
            // The module repair runs for every version. The two further repairs run only when the
            // major version is above 52: for DbVersion "52.3.0" they are skipped, for "53.0.0"
            // they run. An unparsable version gives int.MinValue, which also skips them.
            DBCheckBeforeLoading.FixModule(configFilePath, configModuleFileName);
            int majorVersion = GetMajorVersion();
            if (majorVersion > 52)
            {
                DBCheckBeforeLoading.FixMissingDomainModules(configFilePath);
                DBCheckBeforeLoading.FixMissingModulesKeyValueStore(configFilePath);
            }
            // The global database is always checked under its fixed file name. The module database
            // is checked under the name the caller passed in.
            IntegrityCheck(DbId.CONFIG_GLOBAL, configFilePath, "ConfigGlobal.sqlite");
            IntegrityCheck(DbId.CONFIG_MODULE, configFilePath, configModuleFileName);
        }

        /// <summary>
        /// Each message goes to both the log writer and TaltanorMessageContainer. Only message
        /// types whose numeric value is 5 or more also mark the load as failed; lower types are
        /// recorded and nothing else happens.
        /// </summary>
        internal void AddErrorMessage(MessageType messageType, string message)
        {
            LogWriter.Instance.Log(messageType, message);
            this.TaltanorMessageContainer.Add(messageType, message);
            if ((int)messageType >= 5)
            {
                ErrorOpeningFile = true;
            }
        }

        /// <summary>
        /// Builds the manager on first use and returns the same instance afterwards. GetCanNodeCtl
        /// calls this first and then uses the domainManager field directly, which depends on this
        /// having created it.
        /// </summary>
        internal DomainManager GetDomainManager()
        {
            if (this.domainManager == null)
            {
                this.domainManager = new DomainManager();
            }
            return domainManager;
        }

        /// <summary>
        /// Gathers the CAN-addressed products of one module into a single list in a fixed order:
        /// valves, flow counters, empty indicators, failure inputs, scales and scale door sensors,
        /// then CAN sensors and temperature sensors when those controls exist. Calling it forces
        /// every one of these controls, and their dependencies, to load. The lists are concatenated
        /// as they are, without merging entries.
        /// </summary>
        internal List<SmartCanAddress> GetSmartCanAddressObjects(short moduleNr)
        {
            List<SmartCanAddress> list = new List<SmartCanAddress>();
            list.AddRange(GetValveCtl().GetReservoir().GetSmartProducts(moduleNr));
            list.AddRange(GetFlowCounterCtl().GetReservoir().GetSmartProducts(moduleNr));
            // Empty indicators are the only source queried with an extra argument, given here as
            // true.
            list.AddRange(GetEmptyIndicatorCtl().GetReservoir().GetSmartProducts(moduleNr, true));
            list.AddRange(GetCanFailureInputCtl().GetReservoir().GetSmartProducts(moduleNr));
            list.AddRange(GetScaleCtl().GetReservoir().GetSmartProducts(moduleNr));
            list.AddRange(GetScaleDoorSensorCtl().GetReservoir().GetSmartProducts(moduleNr));
            // The base GetCanSensorCtl returns null, and callers in this class also test the
            // temperature sensor control for null, so these two sources are guarded. The six calls
            // above assume their controls are never null.
            if (GetCanSensorCtl() != null)
            {
                list.AddRange(GetCanSensorCtl().GetReservoir().GetSmartProducts(moduleNr));
            }
            if (GetCanTempSensorCtl() != null)
            {
                list.AddRange(GetCanTempSensorCtl().GetReservoir().GetSmartProducts(moduleNr));
            }
            return list;
        }

        /// <summary>
        /// close the Conection
        /// </summary>
        internal void CloseConnection(SQLiteTaltanorConnection sQLiteConnection)
        {
            // A null connection is ignored. After closing, a forced garbage collection and a wait
            // for finalizers let pending finalization finish before the state is checked again.
            // That second check only decides which log line is written; a connection that stays
            // open is logged as an error and nothing is thrown.
            if (sQLiteConnection != null)
            {
                LogWriter.Instance.Log(MessageType.INFO, "Connection " + sQLiteConnection.ConnectionString + " soll geschlossen werden....");
                if (sQLiteConnection.State != ConnectionState.Closed)
                {
                    sQLiteConnection.Close();
                }
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (sQLiteConnection != null && sQLiteConnection.State != ConnectionState.Closed)
                {
                    LogWriter.Instance.Log(MessageType.ERROR, "Connection " + sQLiteConnection.ConnectionString + " konnte NICHT geschlossen werden");
                }
                else
                {

                    LogWriter.Instance.Log(MessageType.INFO, "Connection " + sQLiteConnection.ConnectionString + " wurde geschlossen.");
                }
            }
        }
        /// <summary>
        /// Runs the full Validate of every validator and merges the results with noDuplicate, so a
        /// message reported by several validators appears once. The validators are fetched from the
        /// loader held by DataLoaderFactory, which need not be this instance.
        /// </summary>
        internal TaltanorMessageContainer CheckErrorBevoreUpload()
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer("");
            foreach (TaltanorValidator taltanorValidator in DataLoaderFactory.Instance.GetDataLoader().GetAllValidators())
            {
                taltanorMessageContainer.Add(taltanorValidator.Validate(), noDuplicate: true);
            }
            return taltanorMessageContainer;
        }

        /// <summary>
        /// Unlike CheckErrorBevoreUpload, this validates only the active module, given by the
        /// factory's active module number. It keeps only ERROR_SERIOUS and ERROR messages. A
        /// container without errors is skipped entirely, so warnings and info never reach the
        /// returned list.
        /// </summary>
        internal List<TaltanorMessage> GettAllCtlErrors()
        {
            short actModuleNr = GetActModuleNr();
            List<TaltanorMessage> list = new List<TaltanorMessage>();
            foreach (TaltanorValidator allValidator in DataLoaderFactory.Instance.GetDataLoader().GetAllValidators())
            {
                TaltanorMessageContainer taltanorMessageContainer = allValidator.ValidateModule(actModuleNr);
                if (taltanorMessageContainer.HasError())
                {
                    // These two types select what GetMessage returns from a container that has
                    // errors; any other message types in that container are left out.
                    MessageType[] messageTypes = new MessageType[2]
                    {
                    MessageType.ERROR_SERIOUS,
                    MessageType.ERROR
                    };
                    list.AddRange(taltanorMessageContainer.GetMessage(messageTypes));
                }
            }
            return list;
        }

        private void IntegrityCheck(DbId dbID, string configFilePath, string configModuleFileName)
        {
            LogWriter.Instance.Log(MessageType.INFO, "IntegrityCheck: " + configModuleFileName);
            SQLiteTaltanorConnection sQLiteTaltanorConnection = null;
            try
            {
                sQLiteTaltanorConnection = new SQLiteTaltanorConnection(ObsaTra.Model.DBUtilities.CrtConnectionString(dbID, configFilePath, configModuleFileName), 0);
                sQLiteTaltanorConnection.Open();
                using (SQLiteCommand sQLiteCommand = new SQLiteCommand(sQLiteTaltanorConnection.SQLiteConnection))
                {
                    sQLiteCommand.CommandText = "pragma quick_check;";
                    SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
                    while (sQLiteDataReader.Read())
                    {
                        string @string = sQLiteDataReader.GetString(0);
                        LogWriter.Instance.Log(MessageType.INFO, @string);
                        if (!Util.EqualLowerString(Ausgabetexte.Ok, @string))
                        {
                            ErrorOpeningFile = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The stack trace is recorded before the exception message, so in the container
                // and the log the two appear in that order.
                AddErrorMessage(MessageType.ERROR_SERIOUS, ex.StackTrace);
                AddErrorMessage(MessageType.ERROR_SERIOUS, ex.Message);
            }
            finally
            {
                // Closing sits in finally so the file is closed both after a successful check and
                // after an exception. The collection and finalizer wait that follow run in both
                // cases too.
                sQLiteTaltanorConnection?.Close();
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Calls Open until the connection reports the Open state, logging every pass. An already
        /// open connection is logged once and left as it is. An exception thrown by Open ends the
        /// loop and reaches the caller unchanged.
        /// </summary>
        internal void OpenConnection(SQLiteTaltanorConnection sQLiteConnection)
        {
            do
            {
                LogWriter.Instance.Log(MessageType.INFO, " Öffne Datenbanken... " + sQLiteConnection.ToString());
                if (sQLiteConnection.State != ConnectionState.Open)
                {
                    sQLiteConnection.Open();
                }
            }
            while (sQLiteConnection.State != ConnectionState.Open);
        }

        /// <summary>
        /// close all Conections
        /// </summary>
        internal void CloseConnections()
        {
            // Closes the configuration connections owned by DataLoaderFactory, which every loader
            // obtained from that factory shares. It then forces a collection and waits for
            // finalizers before logging that this step is done.
            LogWriter.Instance.Log(MessageType.INFO, "Schließe Datenbanken...");
            DataLoaderFactory.Instance.CloseKonfigConnections();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            LogWriter.Instance.Log(MessageType.INFO, "Nach GC.Collect() und GC.WaitForPendingFinalizers()...");
        }

        /// <summary>
        /// Parses the text before the first dot. "45.0.0" gives 45 and "7" gives 7. When that part
        /// is not an integer the result is int.MinValue. That value is below every threshold used
        /// here, so checks such as "&gt; 52" or "&gt;= 46" come out false and "&lt; 49" comes out
        /// true.
        /// </summary>
        public int GetMajorVersion()
        {
            string[] array = this.DbVersion.Split('.');
            int result;
            if (array.Length != 0)
            {
                if (int.TryParse(array[0], out result))
                {
                    return result;
                }
                else
                {
                    return int.MinValue;
                }
            }
            return int.MinValue;
        }

        /// <summary>
        /// Loads the module control on first use. A module that is found has its stored number cast
        /// directly to HwPlattformEnum. An unknown module number returns HwPlattformEnum.ERROR.
        /// </summary>
        public HwPlattformEnum GetHwPlattform(short moduleNr)
        {
            Module module = GetModuleCtl().GetModule(moduleNr);
            if (module != null)
            {
                return (HwPlattformEnum)module.HwPlattform;
            }
            return HwPlattformEnum.ERROR;
        }

        /// <summary>
        /// Used by the module-scoped getters to read one control from every module connection. Any
        /// exception is caught: the message is logged twice as ERROR_SERIOUS and ErrorOpeningFile
        /// is set. The caller then goes on to link and cache a control that may be only partly
        /// filled. This path does not use AddErrorMessage, so TaltanorMessageContainer does not
        /// receive these errors.
        /// </summary>
        protected void DatenEinlesen(SmartFactory smartFactory, SmartProductCtl smartProductCtl, List<KeyValuePair<short, SQLiteTaltanorConnection>> connections)
        {
            try
            {
                smartFactory.LoadData(smartProductCtl, connections);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler " + ex.Message + " Fehler beim Einlesen der Daten:" + smartProductCtl.ToString());
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, ex.Message);
                ErrorOpeningFile = true;
            }
        }

        /// <summary>
        /// Same error handling as the overload above, for controls read through one connection,
        /// such as the global configuration database.
        /// </summary>
        internal void DatenEinlesen(SmartFactory smartFactory, SmartProductCtl smartProductCtl, SQLiteTaltanorConnection connection)
        {
            try
            {
                smartFactory.LoadData(smartProductCtl, connection);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler " + ex.Message + " Fehler beim Einlesen der Daten:" + smartProductCtl.ToString());
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, ex.Message);
                ErrorOpeningFile = true;
            }
        }

        /// <summary>
        /// Shows the usual shape of a global getter. It builds the factory and the control, assigns
        /// the field, reads from the CONFIG_GLOBAL connection, and then links users. That link
        /// calls GetUserCtl, which loads user groups in turn, so the first call can read three
        /// tables.
        /// </summary>
        public AccessCodeCtl GetAccessCodeCtl()
        {
            if (accessCodesCtl == null)
            {
                AccessCodeFactory accessCodeFactory = new AccessCodeFactory();
                accessCodesCtl = new AccessCodeCtl(accessCodeFactory, new AccessCodeReservoir());
                DatenEinlesen(accessCodeFactory, accessCodesCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
                accessCodesCtl.SetUser(GetUserCtl().GetReservoir());
            }
            return accessCodesCtl;
        }

        /// <summary>
        /// The factory comes from dataFactory, so it is the version-specific one for the major
        /// version in effect when this getter first runs.
        /// </summary>
        public BillingSettingCtl GetBillingSettingCtl()
        {
            if (billingSettingsCtl == null)
            {
                BillingSettingFactory billingSettingFactory = dataFactory.CrtBillingSettingFactory();
                billingSettingsCtl = new BillingSettingCtl(billingSettingFactory, new BillingSettingReservoir());
                DatenEinlesen(billingSettingFactory, billingSettingsCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return billingSettingsCtl;
        }

        /// <summary>
        /// Reads change log entries from the global database. Unlike the module change log, its
        /// reservoir gets the single number 0 instead of the list of module numbers.
        /// </summary>
        public ChangeLogGlobalCtl GetChangeLogGlobalCtl()
        {
            if (changeLogGlobalCtl == null)
            {
                ChangeLogGlobalFactory changeLogGlobalFactory = new ChangeLogGlobalFactory();
                changeLogGlobalCtl = new ChangeLogGlobalCtl(changeLogGlobalFactory, new ChangeLogReservoir(new List<short> { 0 }));
                DatenEinlesen(changeLogGlobalFactory, changeLogGlobalCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return changeLogGlobalCtl;
        }

        /// <summary>
        /// Shares the changeLogCtl field with GetChangeLogCtlModule, which builds the same control
        /// in the same way. Whichever method runs first creates it, and the other one returns it.
        /// </summary>
        public ChangeLogCtl GetChangeLogCtl()
        {
            if (changeLogCtl == null)
            {
                ChangeLogFactory changeLogFactory = new ChangeLogFactory();
                changeLogCtl = new ChangeLogCtl(changeLogFactory, new ChangeLogReservoir(GetModuleNumbers()));
                DatenEinlesen(changeLogFactory, changeLogCtl, GetModuleConnections());
            }
            return changeLogCtl;
        }

        public DrinkArticleCtl GetDrinkArticleCtl()
        {
            if (drinkArticlesCtl == null)
            {
                // Times the whole load, including attaching drink article groups after reading,
                // and writes the elapsed milliseconds to the console.
                var sw = System.Diagnostics.Stopwatch.StartNew();
                DrinkArticleFactory drinkArticleFactory = dataFactory.CrtDrinkArticleFactory();
                drinkArticlesCtl = new DrinkArticleCtl(drinkArticleFactory, new DrinkArticleReservoir());
                DatenEinlesen(drinkArticleFactory, drinkArticlesCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
                drinkArticlesCtl.SetDrinkArticleGroups();
                sw.Stop();
Console.WriteLine($"Ladezeit von GetDrinkArticleCtl: {sw.ElapsedMilliseconds} ms");
            }
            return drinkArticlesCtl;
        }

        /// <summary>
        /// With reload set to true, a new control replaces the cached one and the table is read
        /// again. Code still holding the previous instance keeps its old data.
        /// </summary>
        public DrinkArticlesInUseCtl GetDrinkArticlesInUseCtl(bool reload = false)
        {
            if (drinkArticlesInUseCtl == null || reload)
            {
                DrinkArticlesInUseFactory drinkArticlesInUseFactory = new DrinkArticlesInUseFactory();
                drinkArticlesInUseCtl = new DrinkArticlesInUseCtl(drinkArticlesInUseFactory, new DrinkArticlesInUseReservoir());
                DatenEinlesen(drinkArticlesInUseFactory, drinkArticlesInUseCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return drinkArticlesInUseCtl;
        }

        public EmailAccountCtl GetEmailAccountCtl()
        {
            if (emailAccountsCtl == null)
            {
                EmailAccountFactory emailAccountFactory = new EmailAccountFactory();
                emailAccountsCtl = new EmailAccountCtl(emailAccountFactory, new EmailAccountReservoir());
                DatenEinlesen(emailAccountFactory, emailAccountsCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return emailAccountsCtl;
        }

        public EmailRecipientCtl GetEmailRecipientCtl()
        {
            if (emailRecipientsCtl == null)
            {
                EmailRecipientFactory emailRecipientFactory = new EmailRecipientFactory();
                emailRecipientsCtl = new EmailRecipientCtl(emailRecipientFactory, new EmailRecipientReservoir());
                DatenEinlesen(emailRecipientFactory, emailRecipientsCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
                // Recipients are linked to accounts only after they are read, and that link loads
                // the email account control if it is not yet cached.
                emailRecipientsCtl.SetEMailAccount(GetEmailAccountCtl().GetReservoir());
            }
            return emailRecipientsCtl;
        }

        public FlowCounterTemplateCtl GetFlowCounterTemplateCtl()
        {
            if (flowCounterTemplatesCtl == null)
            {
                FlowCounterTemplateFactory flowCounterTemplateFactory = new FlowCounterTemplateFactory();
                flowCounterTemplatesCtl = new FlowCounterTemplateCtl(flowCounterTemplateFactory, new FlowCounterTemplateReservoir());
                DatenEinlesen(flowCounterTemplateFactory, flowCounterTemplatesCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return flowCounterTemplatesCtl;
        }

        public GlobalSettingsCtl GetGlobalSettingsCtl()
        {
            if (globalSettingsCtl == null)
            {
                GlobalSettingsFactory globalSettingsFactory = dataFactory.CrtGlobalSettingsFactory();
                globalSettingsCtl = new GlobalSettingsCtl(globalSettingsFactory, new GlobalSettingsReservoir());
                DatenEinlesen(globalSettingsFactory, globalSettingsCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
                // Only when the major version is below 49 is the unused-credits user resolved
                // against the user reservoir. From version 49 on, this getter makes no such link.
                if (GetMajorVersion() < 49)
                {
                    globalSettingsCtl.SetUnusedCreditsUser_Old(GetUserCtl().GetReservoir());
                }
            }
            return globalSettingsCtl;
        }

        public KeyValueStoreCtl GetKeyValueStoreCtl()
        {
            if (keyValueStoreCtl == null)
            {
                KeyValueStoreFactory keyValueStoreFactory = new KeyValueStoreFactory();
                keyValueStoreCtl = new KeyValueStoreCtl(keyValueStoreFactory, new KeyValueStoreReservoir());
                DatenEinlesen(keyValueStoreFactory, keyValueStoreCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return keyValueStoreCtl;
        }

        public LocationCtl GetLocationCtl()
        {
            if (locationsCtl == null)
            {
                LocationFactory locationFactory = new LocationFactory();
                locationsCtl = new LocationCtl(locationFactory, new LocationReservoir());
                DatenEinlesen(locationFactory, locationsCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return locationsCtl;
        }

        public PouringTransponderCtl GetPouringTransponderCtl()
        {
            if (pouringTranspondersCtl == null)
            {
                PouringTransponderFactory pouringTransponderFactory = new PouringTransponderFactory();
                pouringTranspondersCtl = new PouringTransponderCtl(pouringTransponderFactory, new PouringTransponderReservoir());
                DatenEinlesen(pouringTransponderFactory, pouringTranspondersCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
                // Links transponders to drink articles, and loads the drink article control first
                // if it is not cached.
                pouringTranspondersCtl.SetDrinkArticle(GetDrinkArticleCtl().GetReservoir());
            }
            return pouringTranspondersCtl;
        }

        public ObsaTra.Model.DataCtl.UserCtl GetUserCtl()
        {
            if (userCtl == null)
            {
                UserFactory userFactory = dataFactory.CrtUserFactory();
                userCtl = new ObsaTra.Model.DataCtl.UserCtl(userFactory, new UserReservoir());
                DatenEinlesen(userFactory, userCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
                // User groups are linked after users are read. GetAccessCodeCtl,
                // GetGlobalSettingsCtl and GetLockCtl all use the user reservoir produced here.
                userCtl.SetUserGroup(GetUserGroupCtl().GetReservoir());
            }
            return userCtl;
        }

        public UserGroupCtl GetUserGroupCtl()
        {
            if (userGroupsCtl == null)
            {
                UserGroupFactory userGroupFactory = dataFactory.CrtUserGroupFactory();
                userGroupsCtl = new UserGroupCtl(userGroupFactory, new UserGroupReservoir());
                DatenEinlesen(userGroupFactory, userGroupsCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return userGroupsCtl;
        }

        /// <summary>
        /// First of the module-scoped getters. The reservoir receives the current module numbers,
        /// and rows are read from every pair of module number and connection held by
        /// DataLoaderFactory.
        /// </summary>
        public AllowedTableRangeCtl GetAllowedTableRangeCtl()
        {
            if (allowedTableRangesCtl == null)
            {
                AllowedTableRangeFactory allowedTableRangeFactory = new AllowedTableRangeFactory();
                allowedTableRangesCtl = new AllowedTableRangeCtl(allowedTableRangeFactory, new AllowedTableRangeReservoir(GetModuleNumbers()));
                DatenEinlesen(allowedTableRangeFactory, allowedTableRangesCtl, GetModuleConnections());
            }
            return allowedTableRangesCtl;
        }
        
        public AuxValveCtl GetAuxValveCtl()
        {
            if (auxValvesCtl == null)
            {
                AuxValveFactory auxValveFactory = new AuxValveFactory();
                auxValvesCtl = new AuxValveCtl(auxValveFactory, new AuxValveReservoir(GetModuleNumbers()));
                DatenEinlesen(auxValveFactory, auxValvesCtl, GetModuleConnections());
                // Links auxiliary valves to valves. Loading valves also loads CAN nodes and feeds
                // the domain manager.
                auxValvesCtl.SetValve(GetValveCtl().GetReservoir());
            }
            return auxValvesCtl;
        }

        public AdditionalValidArticleCtl GetAdditionalValidArticleCtl()
        {
            if (additionalValidArticlesCtl == null)
            {
                AdditionalValidArticleFactory additionalValidArticleFactory = new AdditionalValidArticleFactory();
                additionalValidArticlesCtl = new AdditionalValidArticleCtl(additionalValidArticleFactory, new AdditionalValidArticleReservoir(GetModuleNumbers()));
                DatenEinlesen(additionalValidArticleFactory, additionalValidArticlesCtl, GetModuleConnections());
                // Drink articles are linked before keys. GetKeyCtl pulls in CAN nodes, devices and
                // scales when it builds its cached control.
                additionalValidArticlesCtl.SetDrinkarticle(GetDrinkArticleCtl().GetReservoir());
                additionalValidArticlesCtl.SetKey(GetKeyCtl().GetReservoir());
            }
            return additionalValidArticlesCtl;
        }

        public BonParserCashCtl GetBonParserCashCtl()
        {
            if (bonParserCashesCtl == null)
            {
                BonParserCashFactory bonParserCashFactory = new BonParserCashFactory();
                bonParserCashesCtl = new BonParserCashCtl(bonParserCashFactory, new BonParserCashReservoir(GetModuleNumbers()));
                DatenEinlesen(bonParserCashFactory, bonParserCashesCtl, GetModuleConnections());
            }
            return bonParserCashesCtl;
        }

        public CanDisplayCtl GetCanDisplayCtl()
        {
            if (canDisplaysCtl == null)
            {
                CanDisplayFactory canDisplayFactory = new CanDisplayFactory();
                canDisplaysCtl = new CanDisplayCtl(canDisplayFactory, new CanDisplayReservoir(GetModuleNumbers()));
                DatenEinlesen(canDisplayFactory, canDisplaysCtl, GetModuleConnections());
                canDisplaysCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
                // Sorting runs only after the CAN node link, so any ordering that depends on
                // linked nodes sees them set.
                canDisplaysCtl.GetReservoir().Sort();
            }
            return canDisplaysCtl;
        }

        /// <summary>
        /// Virtual, so a subclass can supply a different failure-input control.
        /// GetSmartCanAddressObjects uses the result without checking for null.
        /// </summary>
        public virtual CanFailureInputCtl GetCanFailureInputCtl()
        {
            if (canFailureInputCtl == null)
            {
                CanFailureInputFactory canFailureInputFactory = new CanFailureInputFactory();
                canFailureInputCtl = new CanFailureInputCtl(canFailureInputFactory, new CanFailureInputReservoir(GetModuleNumbers()));
                DatenEinlesen(canFailureInputFactory, canFailureInputCtl, GetModuleConnections());
                canFailureInputCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
            }
            return canFailureInputCtl;
        }

        /// <summary>
        /// After reading, the domain manager first syncs its do-not-touch nodes. Then each node
        /// whose DoNotTouch is false is added to the manager. The field is already set by then, so
        /// a nested call to this getter returns this control.
        /// </summary>
        public CanNodeCtl GetCanNodeCtl()
        {
            if (canNodesCtl == null)
            {
                CanNodeFactory canNodeFactory = dataFactory.CrtCanNodeFactory();
                canNodesCtl = new CanNodeCtl(canNodeFactory, new CanNodeReservoir(GetModuleNumbers()));
                DatenEinlesen(canNodeFactory, canNodesCtl, GetModuleConnections());
                this.GetDomainManager().SyncDoNotTouchCanNodes();
                List<CanNode> canNodes = canNodesCtl.GetSmartReservoir().GetSmartProducts<CanNode>(true);
                foreach (CanNode canNode in canNodes)
                {
                    if (!canNode.DoNotTouch)
                    {
                        domainManager.AddCanNode(canNode);
                    }
                }
            }
            return canNodesCtl;
        }

        /// <summary>
        /// The base version always builds a control with the factory from dataFactory.
        /// GetSmartCanAddressObjects and GetAllCtl still test the result for null, so an override
        /// may return null.
        /// </summary>
        [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
        public virtual CanTempSensorCtl GetCanTempSensorCtl()
        {
            if (canTempSensorsCtl == null)
            {
                CanTempSensorFactory canTempSensorFactory = dataFactory.CrtCanTempSensorFactory();
                canTempSensorsCtl = new CanTempSensorCtl(canTempSensorFactory, new CanTempSensorReservoir(GetModuleNumbers()));
                DatenEinlesen(canTempSensorFactory, canTempSensorsCtl, GetModuleConnections());
                canTempSensorsCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
            }
            return canTempSensorsCtl;
        }

        /// <summary>
        /// Reads cash registers and loads the ticket printer control before linking cashes to bon
        /// parser cashes, serial interfaces, network interfaces and InforCash entries. Each of
        /// those links loads its control if it is not cached.
        /// </summary>
        public CashCtl GetCasheCtl()
        {
            if (cashesCtl == null)
            {
                CashFactory cashFactory = new CashFactory();
                cashesCtl = new CashCtl(cashFactory, new CashReservoir(GetModuleNumbers()));
                DatenEinlesen(cashFactory, cashesCtl, GetModuleConnections());
                // Because GetCashTicketPrinterCtl assigns this field itself, the assignment only
                // ensures that ticket printers are read while cashes are being built.
                cashTicketPrintersCtl = GetCashTicketPrinterCtl();
                cashesCtl.SetBonParserCashes(GetBonParserCashCtl().GetReservoir());
                cashesCtl.SetSerialInterfaces(GetSerialInterfaceCtl().GetReservoir());
                cashesCtl.SetNetworkInterfaces(GetNetworkInterfaceCtl().GetReservoir());
                cashesCtl.SetInforCashes(GetInforCashCtl().GetReservoir());
            }
            return cashesCtl;
        }

        public CashTicketPrinterCtl GetCashTicketPrinterCtl()
        {
            if (cashTicketPrintersCtl == null)
            {
                CashTicketPrinterFactory cashTicketPrinterFactory = new CashTicketPrinterFactory();
                cashTicketPrintersCtl = new CashTicketPrinterCtl(cashTicketPrinterFactory, new CashTicketPrinterReservoir(GetModuleNumbers()));
                DatenEinlesen(cashTicketPrinterFactory, cashTicketPrintersCtl, GetModuleConnections());
            }
            return cashTicketPrintersCtl;
        }

        public ChangeLogCtl GetChangeLogCtlModule()
        {
            if (changeLogCtl == null)
            {
                ChangeLogFactory changeLogFactory = new ChangeLogFactory();
                changeLogCtl = new ChangeLogCtl(changeLogFactory, new ChangeLogReservoir(GetModuleNumbers()));
                DatenEinlesen(changeLogFactory, changeLogCtl, GetModuleConnections());
            }
            return changeLogCtl;
        }

        public CodeCapDeviceCtl GetCodeCapDeviceCtl()
        {
            if (codeCapDevicesCtl == null)
            {
                CodeCapDeviceFactory codeCapDeviceFactory = new CodeCapDeviceFactory();
                codeCapDevicesCtl = new CodeCapDeviceCtl(codeCapDeviceFactory, new CodeCapDeviceReservoir(GetModuleNumbers()));
                DatenEinlesen(codeCapDeviceFactory, codeCapDevicesCtl, GetModuleConnections());
                codeCapDevicesCtl.SetScanner(GetScannerCtl().GetReservoir());
                // Code cap devices are linked to scanners and to valves, so the first call also
                // loads serial interfaces, CAN nodes and the valve reservoir.
                codeCapDevicesCtl.SetValve(GetValveCtl().GetReservoir());
            }
            return codeCapDevicesCtl;
        }

        public CodeCapKeyCtl GetCodeCapKeyCtl()
        {
            if (codeCapKeyCtl == null)
            {
                // No factory and no database read: the control is created empty and cached. The
                // lock display and RCD article getters below work the same way.
                codeCapKeyCtl = new CodeCapKeyCtl();
            }
            return codeCapKeyCtl;
        }

        /// <summary>
        /// With a connection argument, this builds a new, separate control on every call and never
        /// caches it. The argument only selects that branch; rows still come from the shared module
        /// connections. Without an argument it is the normal cached getter. Both branches link
        /// drink articles and keys.
        /// </summary>
        public ContainerScalePoolCtl GetContainerScalePoolCtl(SQLiteTaltanorConnection tmpSQLiteModuleConnection = null)
        {
            if (tmpSQLiteModuleConnection != null || containerScalePoolsCtl == null)
            {
                if (tmpSQLiteModuleConnection != null)
                {
                    ContainerScalePoolFactory csFactory = dataFactory.CrtContainerScalePoolFactory();
                    ContainerScalePoolCtl respCtl = new ContainerScalePoolCtl(csFactory, new ContainerScalePoolReservoir(GetModuleNumbers()));
                    DatenEinlesen(csFactory, respCtl, GetModuleConnections());
                    respCtl.SetDrinkArticle(GetDrinkArticleCtl().GetReservoir());
                    respCtl.SetKey(GetKeyCtl().GetReservoir());
                    return respCtl;
                }
                else
                {
                    ContainerScalePoolFactory cFactory = dataFactory.CrtContainerScalePoolFactory();
                    containerScalePoolsCtl = new ContainerScalePoolCtl(cFactory, new ContainerScalePoolReservoir(GetModuleNumbers()));
                    DatenEinlesen(cFactory, containerScalePoolsCtl, GetModuleConnections());
                    containerScalePoolsCtl.SetDrinkArticle(GetDrinkArticleCtl().GetReservoir());
                    containerScalePoolsCtl.SetKey(GetKeyCtl().GetReservoir());
                }

            }
            return containerScalePoolsCtl;
        }

        public DedicatedArticleCtl GetDedicatedArticleCtl()
        {
            if (dedicatedArticlesCtl == null)
            {
                DedicatedArticleFactory dedicatedArticleFactory = new DedicatedArticleFactory();
                dedicatedArticlesCtl = new DedicatedArticleCtl(dedicatedArticleFactory, new DedicatedArticleReservoir(GetModuleNumbers()));
                DatenEinlesen(dedicatedArticleFactory, dedicatedArticlesCtl, GetModuleConnections());
                // The control's own reservoir is passed along with the target reservoir, so the
                // links are made on the entries that were just read.
                dedicatedArticlesCtl.SetDrinkArticle(dedicatedArticlesCtl.GetReservoir(), GetDrinkArticleCtl().GetReservoir());
                dedicatedArticlesCtl.SetKey(dedicatedArticlesCtl.GetReservoir(), GetKeyCtl().GetReservoir());
            }
            return dedicatedArticlesCtl;
        }

        public DeviceCtl GetDeviceCtl()
        {
            if (devicesCtl == null)
            {
                DeviceFactory deviceFactory = new DeviceFactory();
                devicesCtl = new DeviceCtl(deviceFactory, new DeviceReservoir(GetModuleNumbers()));
                DatenEinlesen(deviceFactory, devicesCtl, GetModuleConnections());
                // Devices are linked to serial interfaces. DspiDeviceCtl in turn depends on this
                // device reservoir.
                devicesCtl.SetSerialInterfaces(GetSerialInterfaceCtl().GetReservoir());
            }
            return devicesCtl;
        }

        public DspiDeviceCtl GetDspiDeviceCtl()
        {
            if (dspiDevicesCtl == null)
            {
                DspiDeviceFactory dspiDeviceFactory = new DspiDeviceFactory();
                dspiDevicesCtl = new DspiDeviceCtl(dspiDeviceFactory, new DspiDeviceReservoir(GetModuleNumbers()));
                DatenEinlesen(dspiDeviceFactory, dspiDevicesCtl, GetModuleConnections());
                dspiDevicesCtl.SetDevice(GetDeviceCtl().GetReservoir());
            }
            return dspiDevicesCtl;
        }

        /// <summary>
        /// Virtual, and built from the version-specific factory. GetSmartCanAddressObjects and
        /// GetTapLayoutCtl both depend on its reservoir.
        /// </summary>
        public virtual EmptyIndicatorCtl GetEmptyIndicatorCtl()
        {
            if (emptyIndicatorsCtl == null)
            {
                EmptyIndicatorFactory emptyIndicatorFactory = dataFactory.CrtEmptyIndicatorFactory();
                emptyIndicatorsCtl = new EmptyIndicatorCtl(emptyIndicatorFactory, new EmptyIndicatorReservoir(GetModuleNumbers()));
                DatenEinlesen(emptyIndicatorFactory, emptyIndicatorsCtl, GetModuleConnections());
                emptyIndicatorsCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
            }
            return emptyIndicatorsCtl;
        }

        public FlowCounterCtl GetFlowCounterCtl()
        {
            if (flowCountersCtl == null)
            {
                FlowCounterFactory flowCounterFactory = new FlowCounterFactory();
                flowCountersCtl = new FlowCounterCtl(flowCounterFactory, new FlowCounterReservoir(GetModuleNumbers()));
                DatenEinlesen(flowCounterFactory, flowCountersCtl, GetModuleConnections());
                flowCountersCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
                flowCountersCtl.SetFlowCounterTemplates(GetFlowCounterTemplateCtl().GetReservoir());
                // Runs only after CAN nodes and templates are linked, so the domain manager sees
                // flow counters that are fully linked.
                GetDomainManager().SetModuleDomainStateFlowCounter();
            }
            return flowCountersCtl;
        }

        public InforCashCtl GetInforCashCtl()
        {
            if (inforCashesCtl == null)
            {
                InforCashFactory inforCashFactory = new InforCashFactory();
                inforCashesCtl = new InforCashCtl(inforCashFactory, new InforCashReservoir(GetModuleNumbers()));
                DatenEinlesen(inforCashFactory, inforCashesCtl, GetModuleConnections());
            }
            return inforCashesCtl;
        }

        /// <summary>
        /// Has the same two branches as GetContainerScalePoolCtl. The uncached branch, used with a
        /// connection argument, only links drink articles. The cached branch also sets parents from
        /// CAN nodes, devices, scales and the key reservoir itself, and then ensures display start
        /// keys for every module.
        /// </summary>
        public KeyCtl GetKeyCtl(SQLiteTaltanorConnection tmpSQLiteModuleConnection = null)
        {
            if (tmpSQLiteModuleConnection != null || keyCtl == null)
            {
                if (tmpSQLiteModuleConnection != null)
                {
                    KeyFactory kFactory = dataFactory.CrtKeyFactory();
                    KeyCtl respCtl = new KeyCtl(kFactory, new KeyReservoir(GetModuleNumbers()));
                    DatenEinlesen(kFactory, respCtl, GetModuleConnections());
                    respCtl.SetDrinkArticle(respCtl.GetReservoir(), GetDrinkArticleCtl().GetReservoir());
                    return respCtl;
                }
                else
                {
                    KeyFactory keyFactory = dataFactory.CrtKeyFactory();
                    keyCtl = new KeyCtl(keyFactory, new KeyReservoir(GetModuleNumbers()));
                    DatenEinlesen(keyFactory, keyCtl, GetModuleConnections());
                    keyCtl.SetDrinkArticle(keyCtl.GetReservoir(), GetDrinkArticleCtl().GetReservoir());
                    // GetScaleCtl reaches GetContainerScalePoolCtl, which calls GetKeyCtl again.
                    // Because keyCtl is already assigned, that nested call returns this control
                    // before SetParent and the start keys are finished, which ends the cycle
                    // instead of recursing.
                    keyCtl.SetParent(GetCanNodeCtl(), GetCanNodeCtl().GetReservoir(), GetDeviceCtl().GetReservoir(), GetScaleCtl().GetReservoir(), keyCtl.GetReservoir());

                    // Runs once per module number, after parents are set, so the start keys can
                    // rely on linked CAN nodes, devices and scales.
                    foreach (var mod in GetModuleNumbers())
                    {
                        keyCtl.EnsureDisplayStartKeys(mod);
                    }
                }
            }
            return keyCtl;
        }

        public virtual LockCtl GetLockCtl()
        {
            if (locksCtl == null)
            {
                LockFactory lockFactory = new LockFactory();
                locksCtl = new LockCtl(lockFactory, new LockReservoir(GetModuleNumbers()));
                DatenEinlesen(lockFactory, locksCtl, GetModuleConnections());
                // Locks are linked to a default user from the user reservoir, which also loads
                // user groups.
                locksCtl.SetDefaultUser(GetUserCtl().GetReservoir());
            }
            return locksCtl;
        }

        public LockDisplayLockCtl GetLockDisplayLockCtl()
        {
            if (lockDisplayLockCtl == null)
            {
                lockDisplayLockCtl = new LockDisplayLockCtl();
            }
            return lockDisplayLockCtl;
        }

        public MixSequenceCtl GetMixSequenceCtl()
        {
            if (mixSequencesCtl == null)
            {
                MixSequenceFactory mixSequenceFactory = new MixSequenceFactory();
                mixSequencesCtl = new MixSequenceCtl(mixSequenceFactory, new MixSequenceReservoir(GetModuleNumbers()));
                DatenEinlesen(mixSequenceFactory, mixSequencesCtl, GetModuleConnections());
                // Tap layouts are linked before keys. The first tap layout load can pull in empty
                // indicators, flow counters, tap pools and valves.
                mixSequencesCtl.SetTapLayout(GetTapLayoutCtl().GetReservoir());
                mixSequencesCtl.SetKey(GetKeyCtl().GetReservoir());
            }
            return mixSequencesCtl;
        }

        /// <summary>
        /// Builds a connection to one module's file from configFilePath and the module name, opens
        /// it with OpenConnection's retry loop, and returns it without caching it. Closing it is up
        /// to the caller, for example through CloseConnection.
        /// </summary>
        public SQLiteTaltanorConnection OpenTmpModuleConnection(short modulNr)
        {
            SQLiteTaltanorConnection respConnection = new  SQLiteTaltanorConnection(ObsaTra.Model.DBUtilities.CrtConnectionString(DbId.CONFIG_MODULE, configFilePath, ObsaTra.Model.DBUtilities.GetModuleName(modulNr)), modulNr);
            OpenConnection(respConnection);
            return respConnection;
        }

        /// <summary>
        /// For every module number that has a module row, this builds the bon print settings from
        /// the stored flags and creates a main view layout when the module lacks one. Module
        /// numbers without a row are skipped.
        /// </summary>
        public ModuleCtl GetModuleCtl()
        {
            if (moduleCtl == null)
            {
                ModuleFactory moduleFactory = dataFactory.CrtModuleFactory();
                moduleCtl = new ModuleCtl(moduleFactory, new ModulReservoir(GetModuleNumbers()));
                DatenEinlesen(moduleFactory, moduleCtl, GetModuleConnections());
                foreach (var modNr in GetModuleNumbers())
                {
                    Module modCtl = moduleCtl.GetModule(modNr);
                    if (modCtl != null)
                    {
                        ModuleBonPrint modBon = new ModuleBonPrint();
                        // The second argument is true when the major version is 46 or later, so
                        // "46.0.0" and above take the newer reading of the flags.
                        modBon.SetModuleBonPrint(modCtl._ModuleBonPrintFlags, GetMajorVersion() >= 46);
                        modCtl.SetModuleBonPrint(modBon);
                        moduleCtl.CrtMainViewLayoutIfMissing(modCtl);
                    }
                } 
            }
            return moduleCtl;
        }

        /// <summary>
        /// Follows the same pattern as GetKeyCtl. In the uncached branch the billable keys come
        /// from a fresh key control built with the same connection argument, not from the cached
        /// key control.
        /// </summary>
        public TapPoolCtl GetTapPoolCtl(SQLiteTaltanorConnection tmpSQLiteModuleConnection = null)
        {
            if (tmpSQLiteModuleConnection != null || tapPoolCtl == null)
            {
                if (tmpSQLiteModuleConnection != null)
                {
                    TapPoolFactory tbFactory = dataFactory.CrtTapPoolFactory();
                    TapPoolCtl respCtl = new TapPoolCtl(tbFactory, new TapPoolReservoir(GetModuleNumbers()));
                    DatenEinlesen(tbFactory, respCtl, GetModuleConnections());
                    respCtl.SetDrinkArticle(GetDrinkArticleCtl().GetReservoir());
                    respCtl.SetBillableKey(GetKeyCtl(tmpSQLiteModuleConnection).GetReservoir());
                    return respCtl;
                }
                else
                {
                    TapPoolFactory tapBoardFactory = dataFactory.CrtTapPoolFactory();
                    tapPoolCtl = new TapPoolCtl(tapBoardFactory, new TapPoolReservoir(GetModuleNumbers()));
                    DatenEinlesen(tapBoardFactory, tapPoolCtl, GetModuleConnections());
                    tapPoolCtl.SetDrinkArticle(GetDrinkArticleCtl().GetReservoir());
                    tapPoolCtl.SetBillableKey(GetKeyCtl().GetReservoir());
                }
            }
            return tapPoolCtl;
        }

        public NetworkInterfaceCtl GetNetworkInterfaceCtl()
        {
            if (networkInterfacesCtl == null)
            {
                NetworkInterfaceFactory networkInterfaceFactory = new NetworkInterfaceFactory();
                networkInterfacesCtl = new NetworkInterfaceCtl(networkInterfaceFactory, new NetworkInterfaceReservoir(GetModuleNumbers()));
                DatenEinlesen(networkInterfaceFactory, networkInterfacesCtl, GetModuleConnections());
            }
            return networkInterfacesCtl;
        }

        public PouringDefaultsCtl GetPouringDefaultsCtl()
        {
            if (pouringDefaultsCtl == null)
            {
                PouringDefaultFactory pouringDefaultFactory = new PouringDefaultFactory();
                pouringDefaultsCtl = new PouringDefaultsCtl(pouringDefaultFactory, new PouringDefaultReservoir(GetModuleNumbers()));
                DatenEinlesen(pouringDefaultFactory, pouringDefaultsCtl, GetModuleConnections());
            }
            return pouringDefaultsCtl;
        }

        public PouringDeviceCtl GetPouringDeviceCtl()
        {
            if (pouringDevicesCtl == null)
            {
                PouringDeviceFactory pouringDeviceFactory = new PouringDeviceFactory();
                pouringDevicesCtl = new PouringDeviceCtl(pouringDeviceFactory, new PouringDeviceReservoir(GetModuleNumbers()));
                DatenEinlesen(pouringDeviceFactory, pouringDevicesCtl, GetModuleConnections());
            }
            return pouringDevicesCtl;
        }

        public PrinterCtl GetPrinterCtl()
        {
            if (printersCtl == null)
            {
                PrinterFactory printerFactory = new PrinterFactory();
                printersCtl = new PrinterCtl(printerFactory, new PrinterReservoir(GetModuleNumbers()));
                DatenEinlesen(printerFactory, printersCtl, GetModuleConnections());
                printersCtl.SetSerialInterfaces(GetSerialInterfaceCtl().GetReservoir());
                // Printers are linked to serial interfaces and to network interfaces, in that
                // order.
                printersCtl.SetNetworkInterfaces(GetNetworkInterfaceCtl().GetReservoir());
            }
            return printersCtl;
        }

        /// <summary>
        /// Links in both directions: doors get sensors and valves, then sensors get the door
        /// reservoir back. The sensor control is requested twice; the second call returns the
        /// cached instance.
        /// </summary>
        public ScaleDoorCtl GetScaleDoorCtl()
        {
            if (scaleDoorsCtl == null)
            {
                ScaleDoorFactory scaleDoorFactory = dataFactory.CrtScaleDoorFactory();
                scaleDoorsCtl = new ScaleDoorCtl(scaleDoorFactory, new ScaleDoorReservoir(GetModuleNumbers()));
                DatenEinlesen(scaleDoorFactory, scaleDoorsCtl, GetModuleConnections());
                scaleDoorsCtl.SetScaleDoorSensor(GetScaleDoorSensorCtl().GetReservoir());
                scaleDoorsCtl.SetValve(GetValveCtl().GetReservoir());
                GetScaleDoorSensorCtl().SetScaleDoors(scaleDoorsCtl.GetReservoir());
            }
            return scaleDoorsCtl;
        }

        public ScaleDoorSensorCtl GetScaleDoorSensorCtl()
        {
            if (scaleDoorSensorsCtl == null)
            {
                ScaleDoorSensorFactory scaleDoorSensorFactory = dataFactory.CrtScaleDoorSensorFactory();
                scaleDoorSensorsCtl = new ScaleDoorSensorCtl(scaleDoorSensorFactory, new ScaleDoorSensorReservoir(GetModuleNumbers()));
                DatenEinlesen(scaleDoorSensorFactory, scaleDoorSensorsCtl, GetModuleConnections());
                scaleDoorSensorsCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
            }
            return scaleDoorSensorsCtl;
        }

        /// <summary>
        /// Links in this order: CAN nodes, scale doors, container scale pools, and finally SetKey
        /// with no argument, which runs after the pool reservoir is in place.
        /// </summary>
        public ScaleCtl GetScaleCtl()
        {
            if (scalesCtl == null)
            {
                ScaleFactory scaleFactory = dataFactory.CrtScaleFactory();
                scalesCtl = new ScaleCtl(scaleFactory, new ScaleReservoir(GetModuleNumbers()));
                DatenEinlesen(scaleFactory, scalesCtl, GetModuleConnections());
                scalesCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
                scalesCtl.SetScaleDoor(GetScaleDoorCtl().GetReservoir());
                scalesCtl.SetContainerScalePoolReservoir(GetContainerScalePoolCtl().GetReservoir());
                // At this point the cached key control may still be under construction, when this
                // getter was reached from GetKeyCtl.
                scalesCtl.SetKey();
            }
            return scalesCtl;
        }

        public ScannerCtl GetScannerCtl()
        {
            if (scannersCtl == null)
            {
                ScannerFactory scannerFactory = dataFactory.CrtScannerFactory();
                scannersCtl = new ScannerCtl(scannerFactory, new ScannerReservoir(GetModuleNumbers()));
                DatenEinlesen(scannerFactory, scannersCtl, GetModuleConnections());
                scannersCtl.SetSerialInterfaces(GetSerialInterfaceCtl().GetReservoir());
            }
            return scannersCtl;
        }

        public SerialInterfaceCtl GetSerialInterfaceCtl()
        {
            if (serialInterfacesCtl == null)
            {
                SerialInterfaceFactory serialInterfaceFactory = new SerialInterfaceFactory();
                serialInterfacesCtl = new SerialInterfaceCtl(serialInterfaceFactory, new SerialInterfaceReservoir(GetModuleNumbers()));
                DatenEinlesen(serialInterfaceFactory, serialInterfacesCtl, GetModuleConnections());
            }
            return serialInterfacesCtl;
        }

        public TapKeyCtl GetTapKeyCtl()
        {
            if (tapKeysCtl == null)
            {
                TapKeyFactory tapKeyFactory = new TapKeyFactory();
                tapKeysCtl = new TapKeyCtl(tapKeyFactory, new TapKeyReservoir(GetModuleNumbers()));
                DatenEinlesen(tapKeyFactory, tapKeysCtl, GetModuleConnections());
                // Tap keys are linked to the key reservoir, together with this control's own
                // reservoir.
                tapKeysCtl.SetKeys(tapKeysCtl.GetReservoir(), GetKeyCtl().GetReservoir());
            }
            return tapKeysCtl;
        }

        /// <summary>
        /// Virtual, and one of the most connected controls. Its first call may load empty
        /// indicators, flow counters with templates, tap pools with drink articles and keys, and
        /// valves.
        /// </summary>
        public virtual TapLayoutCtl GetTapLayoutCtl()
        {
            if (tapLayoutsCtl == null)
            {
                TapLayoutFactory tapLayoutFactory = new TapLayoutFactory();
                tapLayoutsCtl = new TapLayoutCtl(tapLayoutFactory, new TapLayoutReservoir(GetModuleNumbers()));
                DatenEinlesen(tapLayoutFactory, tapLayoutsCtl, GetModuleConnections());
                tapLayoutsCtl.SetEmptyIndicator(GetEmptyIndicatorCtl().GetReservoir());
                tapLayoutsCtl.SetFlowCounter(GetFlowCounterCtl().GetReservoir());
                tapLayoutsCtl.SetTapPool(GetTapPoolCtl().GetReservoir());
                tapLayoutsCtl.SetValves(GetValveCtl().GetReservoir());
            }
            return tapLayoutsCtl;
        }

        public ValveCtl GetValveCtl()
        {
            if (valvesCtl == null)
            {
                ValveFactory valveFactory = dataFactory.CrtValveFactory();
                valvesCtl = new ValveCtl(valveFactory, new ValveReservoir(GetModuleNumbers()));
                DatenEinlesen(valveFactory, valvesCtl, GetModuleConnections());
                valvesCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
                // Mix partners are resolved inside the valve reservoir itself, so valves only pair
                // with valves that have already been read.
                valvesCtl.SetMixPartner(valvesCtl.GetReservoir());
                // Runs on every valve build and attaches the NoSignalOutput placeholder to the
                // NoCanNode placeholder.
                SysPlaceholder.NoSignalOutput.SetCanNode(SysPlaceholder.NoCanNode);
            }
            return valvesCtl;
        }

        public CircuitBoardCtl GetCircuitBoardCtl()
        {
            if (circuitBoardCtl == null)
            {
                // Nothing is read from a database: boards are generated per module from CAN nodes
                // and flow counters. The field is assigned before the loop, so a nested call
                // during the build returns the unfinished control.
                circuitBoardCtl = new CircuitBoardCtl(new CircuitBoardFactory(), new CircuitBoardReservoir(GetModuleNumbers()));
                circuitBoardCtlIsBuilding = true;
                foreach (var modNr in GetModuleNumbers())
                {
                    circuitBoardCtl.CrtCircuitBoards(modNr, GetCanNodeCtl(), GetFlowCounterCtl());
                }
                // Cleared only when the loop completes normally; after that, later calls simply
                // return the cached control.
                circuitBoardCtlIsBuilding = false;
            }
            else if (circuitBoardCtlIsBuilding)
            {
                // CircuitBoardCtl wird noch aufgebaut — Stackoverflow verhindern
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS,
                    "GetCircuitBoardCtl() wird während des eigenen Aufbaus erneut aufgerufen — CircuitBoards sind noch unvollständig!");
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS,
                    new System.Diagnostics.StackTrace().ToString());
            }
            return circuitBoardCtl;
        }
        public RcdArticleCtl GetRcdArticleCtl()
        {
            if (rcdArticleCtl == null)
            {
                rcdArticleCtl = new RcdArticleCtl();
            }
            return rcdArticleCtl;
        }

        /// <summary>
        /// No rows are read in this method. reopen set to true replaces the cached control with a
        /// new, empty one.
        /// </summary>
        public SystemJournalLogCtl GetSystemJournalLogCtl(bool reopen = false)
        {
            if (systemJournalLogCtl == null || reopen)
            {
                SystemJournalLogFactory systemJournalLogFactory = new SystemJournalLogFactory();
                systemJournalLogCtl = new SystemJournalLogCtl(systemJournalLogFactory, new SystemJournalLogReservoir());
            }
            return systemJournalLogCtl;
        }

        public TransactionTableCtl GetTransactionTableCtl(bool reopen = false)
        {
            if (transactionTableCtl == null || reopen)
            {
                TransactionTableFactory transactionTableFactory = new TransactionTableFactory();
                string databaseName = "TransactionJournal.sqlite";
                string tableName = "TransactionTable";
                string fieldName = "AddWorkingState";
                // Checks whether TransactionTable in TransactionJournal.sqlite has an
                // AddWorkingState column and stores the answer on the factory as Lt_RC41 before it
                // reads. reopen set to true repeats the check and the read.
                transactionTableFactory.Lt_RC41 = ObsaTra.Model.DBUtilities.FieldExist(databaseName, tableName, fieldName, DbId.TRANSACTION_JOURNAL, configFilePath);
                transactionTableCtl = new TransactionTableCtl(transactionTableFactory, new TransactionTableReservoir());
                DatenEinlesen(transactionTableFactory, transactionTableCtl, GetModuleConnections());
            }
            return transactionTableCtl;
        }

        /// <summary>
        /// From here to the end, each of these getters returns null in the base loader and exists
        /// to be overridden. GetAllCtl adds their results only when they are not null.
        /// </summary>
        public virtual SelfserviceRemotePointCtl GetSelfserviceRemotePointCtl()
        {
            return null;
        }

        public virtual SelfservicePointCtl GetSelfservicePointCtl()
        {
            return null;
        }

        public virtual DrinkArticleGroupsCtl GetDrinkArticleGroupsCtl()
        {
            return null;
        }

        public virtual ScaleDoorUserCtl GetScaleDoorUserCtl()
        {
            return null;
        }

        public virtual SmartImageCtl GetSmartImageCtl()
        {
            return null;
        }

        public virtual CanDomainCtl GetCanDomainCtl()
        {
            return null;
        }

        public virtual CanDomainNameCtl GetCanDomainNameCtl()
        {
            return null;
        }

        public virtual GlobalLockCtl GetGlobalLockCtl()
        {
            return null;
        }

        public virtual LockGroupCtl GetLockGroupCtl()
        {
            return null;
        }

        /// <summary>
        /// A null result makes GetSmartCanAddressObjects skip CAN sensors.
        /// </summary>
        public virtual CanSensorCtl GetCanSensorCtl()
        {
            return null;
        }

        public virtual CanNodeObjectCtl GetCanNodeObjectCtl()
        {
            return null;
        }

        public virtual PressureControllerCtl GetPressureControllerCtl()
        {
            return null;
        }

        public virtual SideUpStationCtl GetSideUpStationCtl()
        {
            return null;
        }

        public virtual CanSensorTemplateCtl GetCanSensorTemplateCtl()
        {
            return null;
        }

        public virtual DefaultUserCtl GetDefaultUserCtl()
        {
            return null;
        }

        public virtual TiltingKeyCtl GetTiltingKeyCtl()
        {
            return null;
        }

        public virtual TiltingStationCtl GetTiltingStationCtl()
        {
            return null;
        }

        public virtual TapStartVentingCtl GetTapStartVentingCtl()
        {
            return null;
        }

        public virtual GlobalArticleCtl GetGlobalArticleCtl()
        {
            return null;
        }

        public virtual HappyHourCtl GetHappyHourCtl()
        {
            return null;
        }

        public virtual KegSwitcherCtl GetKegSwitcherCtl()
        {
            return null;
        }

        public virtual MaxCleanerCtl GetMaxCleanerCtl()
        {
            return null;
        }

        public virtual AutoCleanerConfigCtl GetAutoCleanerConfigCtl()
        {
            return null;
        }

        public virtual AutoCleaningProgramTaplinesCtl GetAutoCleaningProgramTaplinesCtl()
        {
            return null;
        }

        public virtual AutoCleaningProgramCtl GetAutoCleaningProgramCtl()
        {
            return null;
        }

        public virtual BaseLoadSwitcherCtl GetBaseLoadSwitcherCtl()
        {
            return null;
        }

        /// <summary>
        /// Does work only on the disposing path: it closes the configuration connections held by
        /// DataLoaderFactory, which are shared with everything else using that singleton, and then
        /// forces a collection and waits for finalizers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                LogWriter.Instance.Log(MessageType.INFO, " Schließe Datenbanken vi Dispose!!...");
                DataLoaderFactory.Instance.CloseKonfigConnections();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// The active module number comes from DataLoaderFactory, not from any state of this
        /// loader.
        /// </summary>
        protected short GetActModuleNr()
        {
            return DataLoaderFactory.Instance.GetActiveModuleNr();
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// All module-scoped getters read through this list of module number and connection pairs
        /// held by DataLoaderFactory.
        /// </summary>
        protected List<KeyValuePair<short, SQLiteTaltanorConnection>> GetModuleConnections()
        {
            return DataLoaderFactory.Instance.ModuleConnections;
        }

        /// <summary>
        /// Global getters pass DbId.CONFIG_GLOBAL here to get the factory's connection for that
        /// database.
        /// </summary>
        protected SQLiteTaltanorConnection GetGlobalConnection(DbId dbId)
        {
            return DataLoaderFactory.Instance.GetConnection(dbId);
        }

        /// <summary>
        /// Module numbers also come from DataLoaderFactory; every module-scoped reservoir and
        /// per-module loop here uses them.
        /// </summary>
        internal List<short> GetModuleNumbers()
        {
            return DataLoaderFactory.Instance.ModuleNumbers;
        }

        public List<TaltanorValidator> GetAllValidators()
        {
            // New validator instances are created on every call. This list order is the order in
            // which CheckErrorBevoreUpload and GettAllCtlErrors run them and gather messages.
            return new List<TaltanorValidator>
            {
                new CircuitBoardValidator(),
                new AllowedTableRangeValidator(),
                new BillingSettingValidator(),
                new CanDisplayValidator(),
                new CanFailureInputValidator(),
                new CanNodeValidator(),
                new CanTempSensorValidator(),
                new CanTerminationValidater(),
                new CashValidator(),
                new CodeCapDeviceValidator(),
                new ContainerScalePoolValidator(),
                new DedicatedArticleValidator(),
                new DeviceValidator(),
                new DrinkArticleGroupValidator(),
                new DrinkArticleValidator(),
                new EmailAccountValidator(),
                new EmailRecipientValidator(),
                new EmptyIndicatorValidator(),
                new FlowCounterValidator(),
                new GlobalLockValidator(),
                new GlobalSettingsValidator(),
                new KeyValidator(),
                new LockDisplayLockValidator(),
                new LockValidator(),
                new ModuleValidator(),
                new NetworkInterfaceValidator(),
                new PouringDeviceValidator(),
                new PrinterValidator(),
                new RcdValidater(),
                new RcdProductKeyValidater(),
                new ScaleDoorSensorValidator(),
                new ScaleDoorValidator(),
                new ScaleValidator(),
                new ScannerValidator(),
                new SelfservicePointValidator(),
                new SerialInterfaceValidator(),
                new SideUpStaionValidator(),
                new TapKeyValidator(),
                new TapLayoutValidator(),
                new TapPoolValidator(),
                new TapStartVentingValidator(),
                new TiltingStationValidator(),
                new UserGroupValidator(),
                new UserValidator(),
                new ValveValidator(),
                new UltralightLayoutValidator(),
                new CodeCapKeyValidator(),
                new MaxKomponendValidator(),
                new CanNodeObjectValidator(),
                new KegSwitchValidator()
            };
        }

        public List<SmartProductCtl> GetAllCtl()
        {
            // Calling every getter forces the whole configuration to load, with dependencies
            // loaded along the way in list order. GetCanDisplayCtl appears twice, so that control
            // is in the list twice.
            List<SmartProductCtl> list = new List<SmartProductCtl>
            {
                GetAccessCodeCtl(),
                GetBillingSettingCtl(),
                GetChangeLogCtl(),
                GetChangeLogGlobalCtl(),
                GetDrinkArticleCtl(),
                GetDrinkArticlesInUseCtl(),
                GetEmailAccountCtl(),
                GetEmailRecipientCtl(),
                GetFlowCounterTemplateCtl(),
                GetGlobalSettingsCtl(),
                GetKeyValueStoreCtl(),
                GetLocationCtl(),
                GetPouringTransponderCtl(),
                GetUserCtl(),
                GetUserGroupCtl(),
                GetAllowedTableRangeCtl(),
                GetAuxValveCtl(),
                GetAdditionalValidArticleCtl(),
                GetBonParserCashCtl(),
                GetCanDisplayCtl(),
                GetCanFailureInputCtl(),
                GetCanNodeCtl(),
                GetCasheCtl(),
                GetCashTicketPrinterCtl(),
                GetCodeCapDeviceCtl(),
                GetContainerScalePoolCtl(null),
                GetDedicatedArticleCtl(),
                GetDeviceCtl(),
                GetDspiDeviceCtl(),
                GetEmptyIndicatorCtl(),
                GetFlowCounterCtl(),
                GetInforCashCtl(),
                GetKeyCtl(),
                GetLockCtl(),
                GetMixSequenceCtl(),
                GetModuleCtl(),
                GetNetworkInterfaceCtl(),
                GetPouringDefaultsCtl(),
                GetPouringDeviceCtl(),
                GetPrinterCtl(),
                GetScaleDoorCtl(),
                GetScaleDoorSensorCtl(),
                GetScaleCtl(),
                GetScannerCtl(),
                GetSerialInterfaceCtl(),
                GetTapKeyCtl(),
                GetTapLayoutCtl(),
                GetTapPoolCtl(),
                GetValveCtl(),
                GetCircuitBoardCtl(),
                GetRcdArticleCtl(),
                GetCanDisplayCtl()
            };
            // Each optional control is appended only when its getter returns something other than
            // null. The getter is called a second time to add the result.
            if (GetSelfserviceRemotePointCtl() != null)
            {
                list.Add(GetSelfserviceRemotePointCtl());
            }
            if (GetSelfservicePointCtl() != null)
            {
                list.Add(GetSelfservicePointCtl());
            }
            if (GetScaleDoorUserCtl() != null)
            {
                list.Add(GetScaleDoorUserCtl());
            }
            if (GetSmartImageCtl() != null)
            {
                list.Add(GetSmartImageCtl());
            }
            if (GetCanDomainCtl() != null)
            {
                list.Add(GetCanDomainCtl());
            }
            if (GetCanDomainNameCtl() != null)
            {
                list.Add(GetCanDomainNameCtl());
            }
            if (GetGlobalLockCtl() != null)
            {
                list.Add(GetGlobalLockCtl());
            }
            if (GetLockGroupCtl() != null)
            {
                list.Add(GetLockGroupCtl());
            }
            // Although the temperature sensor getter in this class always builds a control, it is
            // treated as optional here, so an override may return null.
            if (GetCanTempSensorCtl() != null)
            {
                list.Add(GetCanTempSensorCtl());
            }
            if (GetCanSensorCtl() != null)
            {
                list.Add(GetCanSensorCtl());
            }
            if (GetPressureControllerCtl() != null)
            {
                list.Add(GetPressureControllerCtl());
            }
            if (GetCanSensorTemplateCtl() != null)
            {
                list.Add(GetCanSensorTemplateCtl());
            }
            if (GetDefaultUserCtl() != null)
            {
                list.Add(GetDefaultUserCtl());
            }
            if (GetTiltingKeyCtl() != null)
            {
                list.Add(GetTiltingKeyCtl());
            }
            if (GetTiltingStationCtl() != null)
            {
                list.Add(GetTiltingStationCtl());
            }
            if (GetTapStartVentingCtl() != null)
            {
                list.Add(GetTapStartVentingCtl());
            }
            if (GetGlobalArticleCtl() != null)
            {
                list.Add(GetGlobalArticleCtl());
            }
            if (GetHappyHourCtl() != null)
            {
                list.Add(GetHappyHourCtl());
            }
            if (GetKegSwitcherCtl() != null)
            {
                list.Add(GetKegSwitcherCtl());
            }
            if (GetMaxCleanerCtl() != null)
            {
                list.Add(GetMaxCleanerCtl());
            }
            if (GetAutoCleanerConfigCtl() != null)
            {
                list.Add(GetAutoCleanerConfigCtl());
            }
            if (GetAutoCleaningProgramTaplinesCtl() != null)
            {
                list.Add(GetAutoCleaningProgramTaplinesCtl());
            }
            if (GetAutoCleaningProgramCtl() != null)
            {
                list.Add(GetAutoCleaningProgramCtl());
            }
            if (GetBaseLoadSwitcherCtl() != null)
            {
                list.Add(GetBaseLoadSwitcherCtl());
            }
            return list;
        }
    }
}
