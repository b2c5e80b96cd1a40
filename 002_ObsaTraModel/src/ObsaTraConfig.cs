/*
 * Loads the application settings once from a key-value store and offers typed get and set methods
 * over it. On first access, Instance runs the constructor. It starts the log, loads the store
 * controllers through ObsaTraConfigDataLoader, then reads each key and turns the stored JSON
 * strings into in-memory lists, visibility tables and module entries. Get and set calls go through
 * the store's reservoir under DBKey(0, (int)key), and SaveConfig writes the in-memory lists back
 * as JSON. If anything fails during startup, the configuration database file is deleted, the user
 * is told to restart, and StartupFailed is set.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using ObsaTra.Model.Mux;
namespace ObsaTra.Model;

/// <summary>
/// Every instance member reads or writes TaltanorKeyValueStoreCtl, so that controller must be
/// loaded before any other step. The lists below are only in-memory copies of stored strings until
/// SaveConfig or SaveRibbonEntrys writes them back.
/// </summary>
public class ObsaTraConfig
{
    /// <summary>
    /// The controllers are set once in the constructor from the data loader and have no setter. If
    /// startup fails before a line assigns one, it stays null.
    /// </summary>
    public TaltanorKeyValueStoreCtl TaltanorKeyValueStoreCtl { get; }
    public TaltanorTemplateCtl TaltanorTemplateCtl { get; }
    public TaltanorTemplateDataCtl TaltanorTemplateDataCtl { get; }
    public SystemJournalEventCtl SystemJournalEventCtl { get; }
    public TemplateDispencerCtl TemplateDispencerCtl { get; }
    public TemplateDispencerDataCtl TemplateDispencerDataCtl { get; }
    /// <summary>
    /// Holds the recently opened files, oldest first. It is parsed from the LAST_OPEN_FILES JSON,
    /// and AddLastOpenFile keeps it at ten entries or fewer.
    /// </summary>
    public List<string> LastOpenFiles { get; set; }
    /// <summary>
    /// Parsed from FORM_POSITIONS JSON. GetFormPosition adds entries, SaveFormPosition changes
    /// them, and SaveConfig writes the list back.
    /// </summary>
    public List<FormPossition> FormPossitions { get; set; }
    /// <summary>
    /// Init fills in three default entries when this list is null or empty after loading.
    /// </summary>
    public List<string> RibbonEntrys { get; set; }
    /// <summary>
    /// Is null, not empty, when the stored string is missing or empty. SaveRibbonEntrys writes null
    /// back as "", so the null survives a restart.
    /// </summary>
    public List<string> RibbonFreeEntrys { get; set; }
    /// <summary>
    /// Modules loaded from SALUTATION_MODULES with both answer flags cleared.
    /// RegisterDiscoveredModules adds to it or replaces entries.
    /// </summary>
    public List<TaltanorModule> SalutationModules { get; set; }
    /// <summary>
    /// Keyed by (int)FormConnectorEnum, and each state holds the minimum login level and the
    /// ShowAnyway flag. IsVisible, GetLevelVisible and ShowAnyway read this table.
    /// </summary>
    public Dictionary<int, TaltanorMenueTreeEntryState> FormLevelVisibleMenueEntrys { get; set; }
    /// <summary>
    /// Outer key is (int)FormConnectorEnum, inner key is the field name, and the value is the
    /// minimum login level that shows the field.
    /// </summary>
    public Dictionary<int, Dictionary<string, int>> FormLevelVisibleFields { get; set; }
    /// <summary>
    /// Created empty before any loading, so it is never null. LoadTreeNodeState clears and refills
    /// this same list object.
    /// </summary>
    public List<FormConnectorEnum> TreeNodesNotExpand { get; private set; }
    /// <summary>
    /// Set to true only in the constructor's catch block. When it is true, properties assigned
    /// after the failing step may still be null.
    /// </summary>
    public bool StartupFailed { get; private set; }

    #region SingletonCode
    private static ObsaTraConfig instance;
    /// <summary>
    /// Built in the constructor and used again later by the Save and Export methods that pass
    /// through to the loader.
    /// </summary>
    private readonly ObsaTraConfigDataLoader myDataLoaderConfigurator;

    /// <summary>
    /// Created lazily on first access and kept from then on. A failed startup still leaves an
    /// instance with StartupFailed set, and later calls return that same object without trying
    /// again.
    /// </summary>
    public static ObsaTraConfig Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ObsaTraConfig();
            }
            return instance;
        }
    }
    /// <summary>
    /// The order matters. The log starts before anything logs, the controllers are loaded, the log
    /// level is set, the lists are parsed, and then Init runs; the database folder and tree state
    /// come only after that. Any exception skips every later step and runs the catch block.
    /// </summary>
    private ObsaTraConfig()
    {
        try
        {
            // The log has to be started before anything logs (LogWriter.Start); until the store
            // that names its folder is loaded, it writes to the store's default temp folder, so the
            // store's own messages of a first start are logged too.
            LogWriter.Instance.Start(Path.Combine(Path.GetTempPath(), "obsatra"));
            // The loader must exist before the six Get calls below, which take their controllers
            // from it.
            myDataLoaderConfigurator = new ObsaTraConfigDataLoader();
            TreeNodesNotExpand = new List<FormConnectorEnum>();
            TaltanorKeyValueStoreCtl = myDataLoaderConfigurator.GetTaltanorKeyValueStoreCtl();
            TaltanorTemplateCtl = myDataLoaderConfigurator.GetTaltanorTemplateCtl();
            TaltanorTemplateDataCtl = myDataLoaderConfigurator.GetTaltanorTemplateDataCtl();
            SystemJournalEventCtl = myDataLoaderConfigurator.GetSystemJournalEventCtl();
            TemplateDispencerCtl = myDataLoaderConfigurator.GetTemplateDispencerCtl();
            TemplateDispencerDataCtl = myDataLoaderConfigurator.GetTemplateDispencerDataCtl();
            // The log moves to its configured folder once the key-value store controller is loaded,
            // because the log directory itself is read from the store.
            LogWriter.Instance.Start(GetConfigValueStr(ObsaTraConfigEnum.TEMP_DIRECTORY));
            LogWriter.Instance.Log(MessageType.BASIC, "Start ObsaTraConfig...");

            // A missing key returns int.MinValue, which is not a MessageType member, so the level
            // falls back to INFO. Any other value outside the enum does the same.
            int loglevel = GetConfigValueInt(ObsaTraConfigEnum.TALTANOR_LOG_LEVEL);
            MessageType messageType;
            if (Enum.IsDefined(typeof(MessageType), loglevel))
            {
                messageType = (MessageType)loglevel;
            }
            else
            {
                messageType = MessageType.INFO;
            }
            LogWriter.Instance.SetLogLevel(messageType);
            LogWriter.Instance.Log(MessageType.INFO, "Loglevel: " + messageType.ToString());

            // GetConfigValueStr returns null for a missing key, and calling .ToString() on null
            // throws. That ends startup through the catch block.
            LogWriter.Instance.Log(MessageType.INFO, "LastOpenFiles: " + GetConfigValueStr(ObsaTraConfigEnum.LAST_OPEN_FILES).ToString());
            LastOpenFiles = LoadListOfStrings(GetConfigValueStr(ObsaTraConfigEnum.LAST_OPEN_FILES));

            LogWriter.Instance.Log(MessageType.INFO, "FormPossitions: " + GetConfigValueStr(ObsaTraConfigEnum.FORM_POSITIONS).ToString());
            FormPossitions = LoadFormPossition(GetConfigValueStr(ObsaTraConfigEnum.FORM_POSITIONS));

            LogWriter.Instance.Log(MessageType.INFO, "RibbonEntrys: " + GetConfigValueStr(ObsaTraConfigEnum.RIBBON_ENTRYS).ToString());
            RibbonEntrys = LoadListOfStrings(GetConfigValueStr(ObsaTraConfigEnum.RIBBON_ENTRYS));

            // Read with logError false, so a missing key is not reported. Null or "" gives a null
            // list rather than an empty one.
            string taltanorRibbonFreeEntriesString = GetConfigValueStr(ObsaTraConfigEnum.RIBBON_FREE_ENTRYS, logError: false);
            RibbonFreeEntrys = String.IsNullOrEmpty(taltanorRibbonFreeEntriesString) ? null : LoadListOfStrings(taltanorRibbonFreeEntriesString);
            
            LogWriter.Instance.Log(MessageType.INFO, "SalutationModules: " + GetConfigValueStr(ObsaTraConfigEnum.SALUTATION_MODULES).ToString());
            SalutationModules = LoadSalutationModules(GetConfigValueStr(ObsaTraConfigEnum.SALUTATION_MODULES));
            
            LogWriter.Instance.Log(MessageType.INFO, "Schemes: " + GetConfigValueStr(ObsaTraConfigEnum.SCHEMES).ToString());
            
            LogWriter.Instance.Log(MessageType.INFO, "FormLevelVisibleMenueEntrys: LoadFormLevelVisibleMenueEntrys()");
            // Both visibility tables come from the loader itself, not from key-value entries.
            FormLevelVisibleMenueEntrys = myDataLoaderConfigurator.LoadFormLevelVisibleMenueEntrys();
            
            
            // Hier wird bestimmt welche Felder auf welcher Eben angezeigt werden
            LogWriter.Instance.Log(MessageType.INFO, "FormLevelVisibleFields: LoadFormLevelVisibleFields()");
            FormLevelVisibleFields = myDataLoaderConfigurator.LoadFormLevelVisibleFields();

            // Runs after the lists are loaded because it checks RibbonEntrys. It also needs the
            // store for the user level, language and journal flag.
            Init();
            try
            {
                // CreateDirectory does nothing when the folder already exists. A failure here only
                // shows a notification, and startup goes on.
                Directory.CreateDirectory(GetConfigValueStr(ObsaTraConfigEnum.DEFAULT_DATABASE_DIRECTORY));
            }
            catch (Exception)
            {
                LogWriter.Instance.LogUserNotification(MessageType.ERROR, Ausgabetexte.Error + " " + Ausgabetexte.Create + " " + GetConfigValueStr(ObsaTraConfigEnum.DEFAULT_DATABASE_DIRECTORY) + Environment.NewLine + Environment.NewLine + "Bitte prüfen Sie unter Etras/Optionen die Eingabe unter Data "+ Ausgabetexte.FilePath);
            }
            LogWriter.Instance.Log(MessageType.BASIC, "SDirectory:" + GetConfigValueStr(ObsaTraConfigEnum.DEFAULT_DATABASE_DIRECTORY));
            // TreeNodesNotExpand was created at the start, so LoadTreeNodeState can clear it even
            // when the stored value is null.
            LoadTreeNodeState(GetConfigValueStr(ObsaTraConfigEnum.NOT_EXPAND_TREE_NODES));

            LogWriter.Instance.Log(MessageType.BASIC, ".. Fertig mit ObsaTraConfig");
        }
        catch (Exception exception)
        {
            // Catches any exception from the steps above. After the user is notified, the settings
            // database in the application data folder is deleted so the next start can build it
            // again.
            LogWriter.Instance.LogUserNotification(MessageType.ERROR_SERIOUS, exception.Message);
            string filePath = Path.Combine(Util.GetTaltanorAppDateFolder(), "Configurator.sqlite");
            string messagePath = "Es wird nun versucht die Datei " + filePath + " zu löschen.";
            LogWriter.Instance.LogUserNotification(MessageType.ERROR_SERIOUS, messagePath);
            // remove locks (if defined) before deleting the file
            DataLoaderFactory.Instance.CloseKonfigConnections();
            try
            {
                // File.Delete does not throw when the file is absent. Any other failure is only
                // shown to the user.
                File.Delete(filePath);
            }
            catch (Exception e)
            {
                LogWriter.Instance.LogUserNotification(MessageType.ERROR_SERIOUS, e.Message);
            }
            messagePath = "Das Programm wird nun beendet. Bitte starten Sie es erneut." + Environment.NewLine + Environment.NewLine + "Sollte der Fehler weiter auftreten kontaktieren Sie bitte den Support der Firma Dalretia";
            LogWriter.Instance.LogUserNotification(MessageType.ERROR_SERIOUS, messagePath);
            StartupFailed = true;
        }
    }
    #endregion

    /// <summary>
    /// Public and also called from the constructor. Copying the stored user level into the
    /// in-memory login level means ForeignLogin starts out false.
    /// </summary>
    public void Init()
    {
        LogWriter.Instance.Log(MessageType.BASIC, "Start init...");

        if (RibbonEntrys == null || RibbonEntrys.Count == 0)
        {
            RibbonEntrys = new List<string>() 
            { 
                "PRODUCT_KEY_LIST", 
                "VALVES_AND_TAPS", 
                "FLOW_COUNTER" 
            };
        }
        SetLoginLevel(GetTaltanorUserLevel());
        ApplyCurrentLanguage();
        // The journal flag is written as true only when no entry exists yet, so a value the user
        // saved is kept.
        if (GetConfigValue(ObsaTraConfigEnum.DOWNLOAD_INC_SYSTEM_JOURNAL) == null)
        {
            SetDownloadIncSystemJournal(true);
        }
        LogWriter.Instance.Log(MessageType.BASIC, "Start init Done.");
    }

    /// <summary>
    /// Creates INI_PATH when it is missing and then blocks the calling thread for two seconds. Any
    /// exception is only logged.
    /// </summary>
    public void CheckIniPath()
    {
        try
        {
            if (!Directory.Exists(GetConfigValueStr(ObsaTraConfigEnum.INI_PATH)))
            {
                LogWriter.Instance.Log(MessageType.INFO, "Es wird versucht das Verzeichnis " + GetConfigValueStr(ObsaTraConfigEnum.INI_PATH) + " zu erstellen");
                Directory.CreateDirectory(GetConfigValueStr(ObsaTraConfigEnum.INI_PATH));                
                LogWriter.Instance.Log(MessageType.INFO, "Verzeichnis wurd erstelle: Ich warte 2 Sekunden..");
                Thread.Sleep(2000);
                LogWriter.Instance.Log(MessageType.INFO, "Verzeichnis wurd erstelle: OK");
            }
        }
        catch (Exception exception)
        {
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, exception.Message);
        }
    }

    internal TaltanorUserLevel GetTaltanorUserLevel()
    {
        // A missing key yields int.MinValue cast to TaltanorUserLevel, which is not a named level.
        return (TaltanorUserLevel)GetConfigValueInt(ObsaTraConfigEnum.TALTANOR_USER_LEVEL);
    }

    /// <summary>
    /// Writes the level's name into ValueStr and its number into ValueInt. GetTaltanorUserLevel
    /// reads back only the number.
    /// </summary>
    internal void SetTaltanorUserLevel(TaltanorUserLevel taltanorUserLevel)
    {
        SetConfigValue(ObsaTraConfigEnum.TALTANOR_USER_LEVEL, taltanorUserLevel.ToString(), (int)taltanorUserLevel);
    }
    /// <summary>
    /// SSA16 reads PAGE_ZOOM_SA16, and every other platform shares PAGE_ZOOM_SA21. A missing or
    /// unparsable value gives 1.0 through GetConfigValueDouble.
    /// </summary>
    internal double GetPageZoom(HwPlattformEnum hwPlattformEnum)
    {
        if (hwPlattformEnum == HwPlattformEnum.SSA16)
        {
            return GetConfigValueDouble(ObsaTraConfigEnum.PAGE_ZOOM_SA16, logError: false);
        }
        else
        {
            return GetConfigValueDouble(ObsaTraConfigEnum.PAGE_ZOOM_SA21, logError: false);
        }
    }

    internal void SetPageZoom(double value, HwPlattformEnum hwPlattformEnum)
    {
        if (hwPlattformEnum == HwPlattformEnum.SSA16)
        {
            SetConfigValue(ObsaTraConfigEnum.PAGE_ZOOM_SA16, value);
        }
        else
        {
            SetConfigValue(ObsaTraConfigEnum.PAGE_ZOOM_SA21, value);
        }
    }

    /// <summary>
    /// The stored DSP2800 sizes include a border, and the stored height covers three rows. For
    /// example, a stored width of 108 gives 100, and a stored height of 312 gives (312 - 12) / 3 =
    /// 100.
    /// </summary>
    const int ProductKeyBorderWidth = 8;
    const int ProductKeyBorderHeight = 12;
    const int ProductKeyHeightRows = 3;

    internal int GetProductKeyWidth()
    {
        // Subtracts the border from the stored width. Setting 100 stores 108.
        return GetConfigValueInt(ObsaTraConfigEnum.DSP2800_WIDTH) - ProductKeyBorderWidth;
    }

    internal void SetProductKeyWidth(int width)
    {
        SetConfigValue(ObsaTraConfigEnum.DSP2800_WIDTH, width + ProductKeyBorderWidth);
    }
    internal int GetProductKeyHeight()
    {
        // Integer division drops any remainder, so a stored 314 also gives 100 and is saved back
        // as 312.
        return (GetConfigValueInt(ObsaTraConfigEnum.DSP2800_HEIGHT) - ProductKeyBorderHeight) / ProductKeyHeightRows;
    }
    internal void SetProductKeyHeight(int height)
    {
        SetConfigValue(ObsaTraConfigEnum.DSP2800_HEIGHT, height * ProductKeyHeightRows + ProductKeyBorderHeight);
    }

    // Zustand der Restart-relevanten Optionen als String einfrieren
    internal string GetRestartRelevantState()
    {
        // Joins the user level, the API timeout and the download timeout with '|', for example
        // "DEVELOPMENT|30|300". A caller keeps this string from before saving and passes it to
        // RequiresRestart.
        return GetTaltanorUserLevel().ToString() + "|"
           + GetConfigValueInt(ObsaTraConfigEnum.HTTP_API_TIMEOUT).ToString() + "|"
           + GetConfigValueInt(ObsaTraConfigEnum.HTTP_API_DOWNLOAD_TIMEOUT).ToString();
    }

    // prueft, ob sich die Neustart-relevante Optionen geaendert haben  
    internal bool RequiresRestart(string stateBeforeSave)
    {
        // Plain string comparison, so a change in any one of the three parts means a restart is
        // needed.
        return !GetRestartRelevantState().Equals(stateBeforeSave);
    }

    // flag for  Auto-Update: download Systemjournal
    internal bool GetDownloadIncSystemJournal()
    {
        // Reads ValueInt, where any non-zero number is true and a missing key is false.
        return GetConfigValueBool(ObsaTraConfigEnum.DOWNLOAD_INC_SYSTEM_JOURNAL);
    }
    internal void SetDownloadIncSystemJournal(bool value)
    {
        SetConfigValue(ObsaTraConfigEnum.DOWNLOAD_INC_SYSTEM_JOURNAL, value);
    }

    // per installation (Config-id) persisted PluMax true/false/null; JSON field names single source (see PluMaxCheckSettings)
    private PluMaxCheckSettings pluMaxCheckSettings;

    /// <summary>
    /// Parsed once from the PLU_MAX_CHECK_PER_CONFIG JSON and kept. Later changes to the stored
    /// string are not re-read; SetPluMaxCheck writes this cached object back.
    /// </summary>
    private PluMaxCheckSettings GetPluMaxCheckSettings()
    {
        if (pluMaxCheckSettings == null)
        {
            pluMaxCheckSettings = new PluMaxCheckSettings(GetConfigValueStr(ObsaTraConfigEnum.PLU_MAX_CHECK_PER_CONFIG, "", logError: false));
        }
        return pluMaxCheckSettings;
    }

    /// <summary>
    /// Returns null when no DataLoader is open. Otherwise the id comes from the master serial
    /// number and the web app device id of the active module.
    /// </summary>
    private String GetPluMaxCheckConfigId()
    {
        DataLoader dataLoader = DataLoaderFactory.Instance.GetDataLoader();
        if (dataLoader == null)
        {
            return null;
        }
        ObsaTra.Model.DataCtl.KeyValueStoreCtl ctl = dataLoader.GetKeyValueStoreCtl();
        return MuxConfigIdentity.GetConfigId(ctl.GetSerialNumberMaster(),
                ctl.GetWebAppDeviceId(DataLoaderFactory.Instance.GetActiveModuleNr()));
    }

    /// <summary>
    /// Null without a DataLoader. Otherwise it is the open file's full path, or the text "&lt;ohne
    /// Datei&gt;" when that path is empty.
    /// </summary>
    private String GetPluMaxCheckSessionKey()
    {
        if (DataLoaderFactory.Instance.GetDataLoader() == null)
        {
            return null;
        }
        return !string.IsNullOrEmpty(DataLoaderFactory.Instance.FullPath) ? DataLoaderFactory.Instance.FullPath : "<ohne Datei>";
    }

    internal bool HasPluMaxCheckIdentity()
    {
        return GetPluMaxCheckConfigId() != null;
    }

    internal bool? GetPluMaxCheck()
    {
        // Passes the config id even when it is null and leaves that case to
        // PluMaxCheckSettings.Get.
        return GetPluMaxCheckSettings().Get(GetPluMaxCheckConfigId(), GetPluMaxCheckSessionKey());
    }

    internal void SetPluMaxCheck(bool? value)
    {
        // The JSON is written to the store only when Set reports a change.
        if (GetPluMaxCheckSettings().Set(GetPluMaxCheckConfigId(), GetPluMaxCheckSessionKey(), value))
        {
            SetConfigValue(ObsaTraConfigEnum.PLU_MAX_CHECK_PER_CONFIG, GetPluMaxCheckSettings().ToJson());
        }
    }

    /// <summary>
    /// Every key lives under DBKey(0, enum value), and this lookup always logs when the entry is
    /// missing.
    /// </summary>
    internal TaltanorKeyValueStore GetConfigValue(ObsaTraConfigEnum obsaTraConfigEnum)
    {
        return TaltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)obsaTraConfigEnum),true);
    }

    /// <summary>
    /// Returns falback only when the entry is missing. An existing entry returns its ValueStr even
    /// when that is null.
    /// </summary>
    internal string GetConfigValueStr(ObsaTraConfigEnum obsaTraConfigEnum, string falback = null, bool logError = true)
    {
        TaltanorKeyValueStore taltanorKeyValueStore = TaltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)obsaTraConfigEnum), logError);
        if (taltanorKeyValueStore != null)
        {
            return taltanorKeyValueStore.ValueStr;
        }
       return falback;
    }
    /// <summary>
    /// Narrows ValueInt with Convert.ToInt16, which throws OverflowException outside -32768..32767.
    /// A missing entry gives Int16.MinValue.
    /// </summary>
    internal Int16 GetConfigValueInt16(ObsaTraConfigEnum obsaTraConfigEnum)
    {
        TaltanorKeyValueStore taltanorKeyValueStore = TaltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)obsaTraConfigEnum), true);
        if (taltanorKeyValueStore != null)
        {
            return Convert.ToInt16(taltanorKeyValueStore.ValueInt);
        }
        return Int16.MinValue;
    }

    /// <summary>
    /// A missing entry gives int.MinValue. SetModuleData stores that same value to mean no active
    /// module.
    /// </summary>
    internal int GetConfigValueInt(ObsaTraConfigEnum obsaTraConfigEnum)
    {
        TaltanorKeyValueStore taltanorKeyValueStore = TaltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)obsaTraConfigEnum), true);
        if (taltanorKeyValueStore != null)
        {
            return taltanorKeyValueStore.ValueInt;
        }
        return int.MinValue;
    }

    /// <summary>
    /// Parses ValueStr, not ValueInt. A missing entry or text that does not parse gives 1.0.
    /// </summary>
    internal double GetConfigValueDouble(ObsaTraConfigEnum obsaTraConfigEnum, bool logError)
    {
        TaltanorKeyValueStore taltanorKeyValueStore = TaltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)obsaTraConfigEnum), logError);
        double value;
        if (taltanorKeyValueStore != null && Util.TryParseInput(taltanorKeyValueStore.ValueStr, out value))
        {
            return value;
        }
        return 1.0;
    }

    /// <summary>
    /// Reads ValueInt, where 0 is false and any other number is true. The bool setter fills that
    /// field.
    /// </summary>
    internal bool GetConfigValueBool(ObsaTraConfigEnum obsaTraConfigEnum, bool showError = true)
    {
        TaltanorKeyValueStore taltanorKeyValueStore = TaltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)obsaTraConfigEnum), showError);
        if (taltanorKeyValueStore != null)
        {
            return Convert.ToBoolean(taltanorKeyValueStore.ValueInt);
        }
        return false;
    }

    /// <summary>
    /// Each overload updates the existing entry or inserts a new one built from the key. This one
    /// changes only ValueStr, so an old ValueInt stays as it was.
    /// </summary>
    internal void SetConfigValue(ObsaTraConfigEnum obsaTraConfigEnum, string valueStr)
    {
        TaltanorKeyValueStore taltanorKeyValueStore = TaltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)obsaTraConfigEnum), true);
        if (taltanorKeyValueStore != null)
        {
            taltanorKeyValueStore.ValueStr = valueStr;
            TaltanorKeyValueStoreCtl.Update(taltanorKeyValueStore, taltanorKeyValueStore.DBKey);
        }
        else
        {
            taltanorKeyValueStore = new TaltanorKeyValueStore(obsaTraConfigEnum) ;
            taltanorKeyValueStore.ValueStr = valueStr;
            TaltanorKeyValueStoreCtl.Insert(taltanorKeyValueStore);
        }
    }
    /// <summary>
    /// Stores both forms, "True"/"False" and 1/0, so string and bool readers both see the value.
    /// </summary>
    internal void SetConfigValue(ObsaTraConfigEnum obsaTraConfigEnum, bool valueBool)
    {
        TaltanorKeyValueStore taltanorKeyValueStore = TaltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)obsaTraConfigEnum), true);
        if (taltanorKeyValueStore != null)
        {
            taltanorKeyValueStore.ValueStr = Convert.ToString(valueBool);
            taltanorKeyValueStore.ValueInt = Convert.ToInt32(valueBool);
            TaltanorKeyValueStoreCtl.Update(taltanorKeyValueStore, taltanorKeyValueStore.DBKey);
        }
        else
        {
            taltanorKeyValueStore = new TaltanorKeyValueStore(obsaTraConfigEnum);
            taltanorKeyValueStore.ValueStr = Convert.ToString(valueBool);
            taltanorKeyValueStore.ValueInt = Convert.ToInt32(valueBool);
            TaltanorKeyValueStoreCtl.Insert(taltanorKeyValueStore);
        }
    }
    /// <summary>
    /// Changes only ValueInt. GetConfigValueStr on the same key still returns the older text.
    /// </summary>
    internal void SetConfigValue(ObsaTraConfigEnum obsaTraConfigEnum, int valueInt)
    {
        TaltanorKeyValueStore taltanorKeyValueStore = TaltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)obsaTraConfigEnum), true);
        if (taltanorKeyValueStore != null)
        {
            taltanorKeyValueStore.ValueInt = valueInt;
            TaltanorKeyValueStoreCtl.Update(taltanorKeyValueStore, taltanorKeyValueStore.DBKey);
        }
        else
        {
            taltanorKeyValueStore = new TaltanorKeyValueStore(obsaTraConfigEnum);
            taltanorKeyValueStore.ValueInt = valueInt;
            TaltanorKeyValueStoreCtl.Insert(taltanorKeyValueStore);
        }
    }
    /// <summary>
    /// Formats with the invariant culture, so 1.25 is always stored as "1.25" whatever the UI
    /// culture is. ValueInt is left alone.
    /// </summary>
    internal void SetConfigValue(ObsaTraConfigEnum obsaTraConfigEnum, double valueDouble)
    {
        string valueStr = valueDouble.ToString(CultureInfo.InvariantCulture);
        TaltanorKeyValueStore taltanorKeyValueStore = TaltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)obsaTraConfigEnum), true);
        if (taltanorKeyValueStore != null)
        {
            taltanorKeyValueStore.ValueStr = valueStr;
            TaltanorKeyValueStoreCtl.Update(taltanorKeyValueStore, taltanorKeyValueStore.DBKey);
        }
        else
        {
            taltanorKeyValueStore = new TaltanorKeyValueStore(obsaTraConfigEnum);
            taltanorKeyValueStore.ValueStr = valueStr;
            TaltanorKeyValueStoreCtl.Insert(taltanorKeyValueStore);
        }
    }
    /// <summary>
    /// Writes both fields together. SetTaltanorUserLevel uses this to keep the level's name and
    /// number in step.
    /// </summary>
    internal void SetConfigValue(ObsaTraConfigEnum obsaTraConfigEnum, string valueStr, int valueInt)
    {
        TaltanorKeyValueStore taltanorKeyValueStore = TaltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)obsaTraConfigEnum), true);
        if (taltanorKeyValueStore != null)
        {
            taltanorKeyValueStore.ValueStr = valueStr;
            taltanorKeyValueStore.ValueInt = valueInt;
            TaltanorKeyValueStoreCtl.Update(taltanorKeyValueStore, taltanorKeyValueStore.DBKey);
        }
        else
        {
            taltanorKeyValueStore = new TaltanorKeyValueStore(obsaTraConfigEnum);
            taltanorKeyValueStore.ValueStr = valueStr;
            taltanorKeyValueStore.ValueInt = valueInt;
            TaltanorKeyValueStoreCtl.Insert(taltanorKeyValueStore);
        }
    }


    //   Login Niveau
    private TaltanorUserLevel tmpLoginLevel;
    /// <summary>
    /// The login level is kept only in memory and never persisted. Init starts it from the stored
    /// user level, and SetLoginLevel replaces it.
    /// </summary>
    internal TaltanorUserLevel GetLoginLevel()
    {
        return tmpLoginLevel;
    }

    // liefert true, wenn von der Config abweichender Login vorliegt 
    internal bool ForeignLogin()
    {
        // True once SetLoginLevel has set a level other than the stored TALTANOR_USER_LEVEL.
        return !GetLoginLevel().Equals(GetTaltanorUserLevel());
    }

    internal void SetLoginLevel(TaltanorUserLevel taltanorUserLevel)
    {
        tmpLoginLevel = taltanorUserLevel;
    }

    internal void ApplyCurrentLanguage()
    {
        // Only "de" selects German, and any other value selects en-US. The change applies to the
        // calling thread only.
        if (GetConfigValueStr(ObsaTraConfigEnum.LANGUAGE).Equals("de"))
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
        }
        else
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        }
    }

    internal bool IsVisible(FormConnectorEnum formConnectorEnum)
    {
        // A form with no entry is always visible. Otherwise ShowAnyway wins, and then the login
        // level must reach LevelVisible; with LevelVisible 3 and login level 2 the result is
        // false.
        if (FormLevelVisibleMenueEntrys.ContainsKey((int)formConnectorEnum))  // ob bereits beschreibender LevelEintrag vorhanden
        {
            TaltanorMenueTreeEntryState taltanorMenueTreeEntryState = FormLevelVisibleMenueEntrys[(int)formConnectorEnum];
            if (taltanorMenueTreeEntryState.ShowAnyway) 
                return true;
            return (int)GetLoginLevel() >= taltanorMenueTreeEntryState.LevelVisible;
        }
        return true;
    }


    // Tristate fuer fieldName: Leveleintrag vorhanden (true/false) oder nicht (null)
    internal bool? GetFieldVisible(FormConnectorEnum formConnectorEnum, string fieldName,
                       bool currentVisible, bool extendedVisible)
    {
        // Returns null when the field has no entry. With currentVisible false, canVisible stays
        // null unless the extended rule below makes it true.
        Dictionary<string, int> fieldLevelVisibles = GetFormLevelVisibleFields(formConnectorEnum);
        if (!fieldLevelVisibles.ContainsKey(fieldName))
        {
            // kein Eintrag
            return null;
        }

        bool? canVisible = null;
        if (currentVisible)
        {
            // Einschraenken auf aktuelle Anzeige
            canVisible = (int)GetLoginLevel() >= fieldLevelVisibles[fieldName];
        }

        bool alreadyVisible = canVisible ?? currentVisible;

        // Extended fields hidden so far become visible only for login levels that MuxTaltanorUser
        // allows. Example: shown field, login level 2 below required 3: the result is false, or
        // true if extended fields are allowed.
        if (extendedVisible && !alreadyVisible &&
                  MuxTaltanorUser.MayShowExtendedFields(GetLoginLevel()))
        {
            canVisible = true;
        }
        return canVisible;
    }

    /// <summary>
    /// A form without an entry needs level 0.
    /// </summary>
    internal int GetLevelVisible(FormConnectorEnum formConnectorEnum)
    {
        if (FormLevelVisibleMenueEntrys.ContainsKey((int)formConnectorEnum))  // ob bereits beschreibender LevelEintrag vorhanden
        {
            return FormLevelVisibleMenueEntrys[(int)formConnectorEnum].LevelVisible;
        }

        return 0;
    }

    /// <summary>
    /// The fallback is a new object each call and is not added to the table, so changes to it are
    /// not kept.
    /// </summary>
    internal TaltanorMenueTreeEntryState GetTaltanorMenueTreeEntryState(FormConnectorEnum formConnectorEnum)
    {
        if (FormLevelVisibleMenueEntrys.ContainsKey((int)formConnectorEnum))  // ob bereits beschreibender LevelEintrag vorhanden
        {
            return FormLevelVisibleMenueEntrys[(int)formConnectorEnum];
        }
        return new TaltanorMenueTreeEntryState(0,true); // Level 0 muss immer angezeigt werden
    }

    /// <summary>
    /// Missing entries count as ShowAnyway, which matches IsVisible returning true for them.
    /// </summary>
    internal bool ShowAnyway(FormConnectorEnum formConnectorEnum)
    {
        return (!FormLevelVisibleMenueEntrys.ContainsKey((int)formConnectorEnum) || FormLevelVisibleMenueEntrys[(int)formConnectorEnum].ShowAnyway); // ob bereits beschreibender LevelEintrag vorhanden
    }
    internal void AddLastOpenFile(string filename)
    {
        // Removing every copy of the name first moves a reopened file to the end instead of adding
        // it twice. With ten entries already, the oldest at index 0 is dropped, so the list never
        // grows past ten.
        int maxLastOpenFilesCount = 10;
        LastOpenFiles.RemoveAll(x => x == filename);
        if ( LastOpenFiles.Count < maxLastOpenFilesCount)
        {
            LastOpenFiles.Add(filename); // hinzufügen
        }
        else
        {
            LastOpenFiles.RemoveAt(0); // erstes Element wegnehmen
            LastOpenFiles.Add(filename);  // zuletztgenutztes Element hinzufügen
        }
    }

    public int[] GetOnboardRangeIndex()
    {
        int[] Range = { 0, 1, 2, 3 };
        // Needs an open DataLoader, since its lock controller is queried. Both return paths give
        // the indices 0 to 3.
        LockCtl lockCtl = DataLoaderFactory.Instance.GetDataLoader().GetLockCtl();
        if (lockCtl.OnboardRangeEstablishedByDbVersion())              
                   return new int[] { 0, 1, 2, 3 };
        return Range;
    }

    public string GetAutoUpdaterSource()
    {
        try
        {
            LogWriter.Instance.Log(MessageType.BASIC, "GetAutoUpdaterSource() ...");
            // Uses the in-memory login level, not the stored user level. EXPERT_PLUS is sent to
            // the DEVELOPMENT folder.
            string levelStr = tmpLoginLevel.ToString();
            if (tmpLoginLevel == TaltanorUserLevel.EXPERT_PLUS) // Umleitung für Innovationsthemen
            {
                levelStr = TaltanorUserLevel.DEVELOPMENT.ToString();
            }
            levelStr = levelStr.ToLower();
            // Trailing slashes are trimmed from the root so exactly one '/' joins the parts. For
            // example, root "updates/" with level DEVELOPMENT gives
            // "updates/development/update.xml".
            return
                GetConfigValueStr(ObsaTraConfigEnum.AUTO_UPDATER_ROOT_SOURCE).TrimEnd('/') +
                "/" + levelStr.Trim('/') +
                "/update.xml";
        }
        catch (Exception)
        {
            // Any exception, such as a missing root value, gives an empty string instead of a URL.
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Updateverzeichnis kann nicht gelesen werden.");
            return "";
        }
    }

    // Aktivmodul aus Liste
    internal void SetModuleData(TaltanorModule taltanorModule)
    {
        // With no module, the IP is stored as the placeholder "?.?.?.?" and the module number as
        // int.MinValue. GetConfigValueInt returns that same number for a missing entry.
        if (taltanorModule == null)
        {
            SetConfigValue(ObsaTraConfigEnum.OBSATRA_IP, "?.?.?.?");
            SetConfigValue(ObsaTraConfigEnum.ACTIVE_MODULE_NR, int.MinValue);
        }
        else
        {
            SetConfigValue(ObsaTraConfigEnum.OBSATRA_IP, taltanorModule.IpAddressValidated);
            SetConfigValue(ObsaTraConfigEnum.ACTIVE_MODULE_NR, (int)taltanorModule.ModuleId);
        }
    }

    public string GetEmptyDBFilePath(string version)
    {
        // A missing SCRIPT_PATH becomes "", which makes the result the relative path DB/Config.
        string dbFilePath = Path.Combine(
                     GetConfigValueStr(ObsaTraConfigEnum.SCRIPT_PATH, string.Empty),
                     "DB", "Config");
        if (string.IsNullOrEmpty(version))
        {
            return dbFilePath;
        }
        // Dots become underscores in the folder name. For example, version "2.4.1" gives
        // .../DB/Config/2_4_1.
        return Path.Combine(dbFilePath, version.Replace(".", "_"));
    }

    public string GetDBUpdateScriptPath()
    {
        return Path.Combine(
                     GetConfigValueStr(ObsaTraConfigEnum.SCRIPT_PATH, string.Empty),
                     "Update");
    }

    /// <summary>
    /// Changes only an entry that already exists; unknown ids do nothing. With windowState 0 the
    /// bounds and state are stored, with 2 the entry is left unchanged, and any other value stores
    /// only the state. Nothing is persisted until SaveConfig runs.
    /// </summary>
    internal void SaveFormPosition(int id, int height, int width, int top, int left, int windowState)
    {
        foreach (FormPossition item in FormPossitions)
        {
            if (item.Id == id)
            {
                if (windowState == 0)
                {
                    item.Height = height;
                    item.Width = width;
                    item.Top = top;
                    item.Left = left;
                }
                if (windowState == 2)
                {
                    break;
                }
                item.WindowState = windowState;
                return;
            }
        }
    }

    public FormPossition GetFormPosition(int id, int height, int width, int top, int left, int windowState)
    {
        FormPossition formPossition = null;
        // The loop does not stop at the first match, so with duplicate ids the last entry is
        // returned.
        foreach (FormPossition item in FormPossitions)
        {
            if (item.Id == id)
            {
                formPossition = item;
            }
        }

        // An unknown id gets a new entry built from the given values. It goes into the list so
        // SaveFormPosition and SaveConfig see it.
        if (formPossition == null)
        {
            formPossition = new FormPossition(id, height, width, top, left, windowState);
            FormPossitions.Add(formPossition);
        }
        return formPossition;
    }

    internal void SaveRibbonEntrys()
    {
        try
        {
            // Failures are only logged. A null RibbonFreeEntrys is stored as "", which the
            // constructor reads back as null.
            SetConfigValue(ObsaTraConfigEnum.RIBBON_ENTRYS, CrtConfigValueFromListOfStrings(RibbonEntrys));
            SetConfigValue(ObsaTraConfigEnum.RIBBON_FREE_ENTRYS, RibbonFreeEntrys == null ? "" : CrtConfigValueFromListOfStrings(RibbonFreeEntrys));
        }
        catch (Exception e)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "Ribbon konnte nicht gespeichert werden: " + e.Message);
        }
    }

    internal void SaveConfig()
    {
        // The four lists are written as JSON first, and then every cached store entry is updated.
        // RibbonFreeEntrys is not written here.
        SetConfigValue(ObsaTraConfigEnum.LAST_OPEN_FILES, CrtConfigValueFromListOfStrings(LastOpenFiles));
        SetConfigValue(ObsaTraConfigEnum.FORM_POSITIONS, CrtConfigValueFromFormPossitions(FormPossitions));
        SetConfigValue(ObsaTraConfigEnum.RIBBON_ENTRYS, CrtConfigValueFromListOfStrings(RibbonEntrys));
        SetConfigValue(ObsaTraConfigEnum.SALUTATION_MODULES, CrtConfigValueFromSalutationModules(SalutationModules));
        foreach (var x in TaltanorKeyValueStoreCtl.GetReservoir().GetSmartProducts())
        {
            TaltanorKeyValueStoreCtl.Update(x, x.DBKey);
        }
    }

    // remember every call for uAres/muxer
    internal void RegisterDiscoveredModules(IEnumerable<TaltanorModule> foundModules)
    {
        // Modules are matched by HasSameIdentity. Unknown ones are appended, and a known one is
        // replaced when a different object arrives; passing the same object changes nothing. The
        // whole config is saved only when something changed.
        bool changed = false;
        foreach (TaltanorModule module in foundModules)
        {
            int index = SalutationModules.FindIndex(known => known.HasSameIdentity(module));
            if (index < 0)
            {
                SalutationModules.Add(module);
                changed = true;
            }
            else if (!ReferenceEquals(SalutationModules[index], module))
            {
                SalutationModules[index] = module;
                changed = true;
            }
        }
        if (changed) SaveConfig();
    }

    // kollabiert-markierten Tree-Nodes persistieren & laden 
    internal void SetTreeNodeState(List<FormConnectorEnum> notExpanded)
    {
        try
        {
            // Each id is followed by '|', so [5, 12] is stored as "5|12|". Reloading from this
            // string rebuilds TreeNodesNotExpand without keeping a reference to the caller's list.
            string configValue = "";
            foreach (FormConnectorEnum formConnectorEnum in notExpanded)
            {
                int formConnectorEnumId = (int)formConnectorEnum;
                configValue += formConnectorEnumId.ToString() + "|";
            }
            SetConfigValue(ObsaTraConfigEnum.NOT_EXPAND_TREE_NODES, configValue);
            LoadTreeNodeState(configValue);
        }
        catch (Exception e)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "Fehler in SaveTreeNodeState " + e.Message);
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SaveTreeNodeState " + e.Message);
        }
    }

    private void LoadTreeNodeState(string notExpandTreeNodes)
    {
        // Cleared before parsing. If a segment fails to convert, the ids read before it stay in
        // the list and the error is only logged.
        TreeNodesNotExpand.Clear();
        try
        {
            if (notExpandTreeNodes != null)
            {
                string[] formConnectorEnumIds = notExpandTreeNodes.Split('|');
                foreach (string formConnectorEnumId in formConnectorEnumIds)
                {
                    // Skips the empty piece that the trailing '|' leaves after Split.
                    if (!string.IsNullOrEmpty(formConnectorEnumId))    
                    {
                        int id = Convert.ToInt32(formConnectorEnumId);
                        TreeNodesNotExpand.Add((FormConnectorEnum)id);
                    }
                }
            }
        }
        catch (Exception e)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "Fehler in LoadTreeNodeState " + e.Message);
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "LoadTreeNodeState " + e.Message);
        }
    }

    private string CrtConfigValueFromListOfStrings(List<string> listOfStrings)
    {
        return Newtonsoft.Json.JsonConvert.SerializeObject(listOfStrings);
    }

    /// <summary>
    /// Null, "", or text that is not valid JSON gives an empty list. The JSON text "null"
    /// deserializes to null and is returned as null.
    /// </summary>
    private List<string> LoadListOfStrings(string listOfStrings)
    {
        try
        {
            if (string.IsNullOrEmpty(listOfStrings))
            {
                return new List<string>();
            }
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(listOfStrings);
        }
        catch (Exception)
        {
            return new List<string>();
        }
    }

    private string CrtConfigValueFromFormPossitions(List<FormPossition> formPossitions)
    {
        return Newtonsoft.Json.JsonConvert.SerializeObject(formPossitions);
    }

    private List<FormPossition> LoadFormPossition(string formPossition)
    {
        // Has no try block, so invalid JSON throws to the caller. During startup that leads to the
        // catch block and the file deletion.
        if (string.IsNullOrEmpty(formPossition))
        {
            return new List<FormPossition>() ;
        }
        return Newtonsoft.Json.JsonConvert.DeserializeObject<List<FormPossition>>(formPossition);
    }

    // übergabedateien; discovery & persistance auch für 5600 & ggf. 5601
    private List<TaltanorModule> LoadSalutationModules(string salutationModules)
    {
        try
        {
            if (string.IsNullOrEmpty(salutationModules))
            {
                return new List<TaltanorModule>();
            }

            // The ?? turns the JSON text "null" into an empty list. Both answer flags are cleared
            // on each loaded module, whatever was saved.
            List<TaltanorModule> taltanorModules = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TaltanorModule>>(salutationModules) ?? new List<TaltanorModule>();
            foreach (TaltanorModule taltanorModule in taltanorModules)
            {
                taltanorModule.AnswerUDP = false;
                taltanorModule.AnswerTCP = false;
            }
            return taltanorModules;
        }
        catch (Exception)
        {
            return new List<TaltanorModule>();
        }
    }

    private string CrtConfigValueFromSalutationModules(List<TaltanorModule> salutationModules)
    {
        return Newtonsoft.Json.JsonConvert.SerializeObject(salutationModules);
    }

    public bool GetShowElementsOfDomain()
    {
        // A missing entry is read as false without logging an error.
        return GetConfigValueBool(ObsaTraConfigEnum.SHOW_ELEMENTS_OF_DOMAIN, showError:false);
    }
    public void SetShowElementsOfDomain(bool ShowElementsOfDomain)
    {
        SetConfigValue(ObsaTraConfigEnum.SHOW_ELEMENTS_OF_DOMAIN, ShowElementsOfDomain);
    }

    // from PluScsJsonSettings -> TaltanorConfigEnums
    public string GetPwaApi()
    {
        // A missing entry gives null without logging.
        return GetConfigValueStr(ObsaTraConfigEnum.PWA_API, logError:false);
    }
    public void SetPwaApi(string pwaApi)
    {
        SetConfigValue(ObsaTraConfigEnum.PWA_API, pwaApi);
    }
    public Dictionary<string, int> GetFormLevelVisibleFields(FormConnectorEnum formConnectorEnum)
    {
        // Returns the stored inner dictionary itself, so changes the caller makes to it alter the
        // cached table. A missing form gets a new empty dictionary that is not stored.
        if (FormLevelVisibleFields.ContainsKey((int)formConnectorEnum))
                return FormLevelVisibleFields[(int)formConnectorEnum];
                
        return new Dictionary<string, int>();
    }

    public void SaveFieldLevelVisible(Dictionary<string, int> fieldLevelVisible, FormConnectorEnum formConnectorEnum)
    {
        // Saved through the loader first. If that throws, the cached table stays unchanged; if it
        // succeeds, the caller's dictionary replaces the cached entry.
        myDataLoaderConfigurator.SaveFieldLevelVisible(fieldLevelVisible, formConnectorEnum);
        if (FormLevelVisibleFields.ContainsKey((int)formConnectorEnum))
        {
            FormLevelVisibleFields.Remove((int)formConnectorEnum);
        }
        FormLevelVisibleFields.Add((int)formConnectorEnum, fieldLevelVisible);
    }

    public List<String> ExportData()
    {
        return myDataLoaderConfigurator.ExportData();
    }

    public void SaveFormLevelVisible(Dictionary<int, TaltanorMenueTreeEntryState> formLevelVisible)
    {
        // The cache is replaced only after the loader saves, and it is replaced with the caller's
        // own dictionary.
        myDataLoaderConfigurator.SaveFormLevelVisible(formLevelVisible);
        FormLevelVisibleMenueEntrys = formLevelVisible;
    }
    // DSP2800 programming font
    internal float GetDsp2800FontSize()
    {
        double value;
        // A missing entry or one that does not parse gives the default size 8.
        if (!Util.TryParseInput(GetConfigValueStr(ObsaTraConfigEnum.DSP_2800_FONT_SIZE, logError: false), out value))
        {
            return 8.0f;
        }
        return (float)value;
    }

    internal void SetDsp2800FontSize(float fontSize)
    {
        // Stored as text with the invariant culture, so the decimal separator is always a dot.
        SetConfigValue(ObsaTraConfigEnum.DSP_2800_FONT_SIZE, fontSize.ToString(CultureInfo.InvariantCulture));
    }
}
