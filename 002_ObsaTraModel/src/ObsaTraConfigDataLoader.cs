/*
 * Sets up and serves the configurator's SQLite database. The constructor makes sure the data
 * folder exists and registers one shared connection under DbId.CONFIGURATOR. It then creates or
 * migrates the KeyValueStore, Forms, Fields, Templates and TemplatesData tables, runs numbered
 * update scripts, opens the connection, seeds default settings and forces a few overrides. After
 * construction, lazy getters build each data controller on first request and fill its reservoir
 * through the shared connection, while the Load and Save methods read and rewrite the Forms and
 * Fields visibility tables with plain SQL. Settings are addressed as DBKey(0, enum value), and
 * ExportData turns the current Fields rows into a template for a new update script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using System.IO;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using ObsaTra.DataManager;

namespace ObsaTra.Model
{
    //Wir brauchen einen DataLoader für Config, die er die erforderlichen DS laden und bereitstellen kann.
    public class ObsaTraConfigDataLoader
    {

        /// <summary>
        /// Controllers are cached per instance. Each stays null until its getter first runs and is
        /// then reused, so each controller's data is loaded from the database at most once per
        /// loader.
        /// </summary>
        private ObsaTra.Model.DataCtl.TaltanorKeyValueStoreCtl taltanorKeyValueStoreCtl;
        private ObsaTra.Model.DataCtl.TaltanorTemplateCtl taltanorTemplateCtl;
        private ObsaTra.Model.DataCtl.TaltanorTemplateDataCtl taltanorTemplateDataCtl;
        private ObsaTra.Model.DataCtl.SystemJournalEventCtl systemJournalEventCtl;
        private ObsaTra.Model.DataCtl.TemplateDispencerCtl templateDispencerCtl;
        private ObsaTra.Model.DataCtl.TemplateDispencerDataCtl templateDispencerDataCtl;

        /// <summary>
        /// Table names in the configurator database, passed to the existence checks in the CheckTbl
        /// methods. The CREATE statements for Forms, Fields and Templates spell their names out
        /// literally, so renaming a table means changing both places.
        /// </summary>
        public const String TALTANOR_TEMPLATES = "Templates";
        public const String TALTANOR_TEMPLATES_DATA = "TemplatesData";
        public const String TALTANOR_KEY_VALUE_STORE = "KeyValueStore";
        public const String TALTANOR_FIELDS = "Fields";
        public const String TALTANOR_FORMS = "Forms";
        public const String TALTANOR_TEMPLATE_DISPENCER = "TemplateDispencer";
        public const String TALTANOR_TEMPLATE_DISPENCER_DATA = "TemplateDispencerData";

        /// <summary>
        /// Exceptions from opening the connection, seeding and the fixes leave the constructor
        /// unchanged by the catch around them. Update-script failures are logged inside
        /// CheckUpdateScript instead and do not stop construction.
        /// </summary>
        public ObsaTraConfigDataLoader()
        {
            //Zuerst wird der Datenordner im YSC-Ordner gesucht, bzw. gegebenenfalls erstellt
            string taltanorAppDate = Util.GetTaltanorAppDateFolder();
            // The database file lives in this folder, and SQLite does not create missing
            // directories, so the folder must exist before the connection string is used.
            if (!Directory.Exists(taltanorAppDate))
            {
                Directory.CreateDirectory(taltanorAppDate);
            }

            // The connection is registered once with the DataLoaderFactory singleton.
            // GetConnection fetches it from there, so every later query in this class runs over
            // this one connection.
            SQLiteTaltanorConnection connection = new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DbId.CONFIGURATOR, Util.GetTaltanorAppDateFolder()), 0);
            DataLoaderFactory.Instance.AddConnections(DbId.CONFIGURATOR, connection);

            
            {
                // CheckTblKeyValueStore runs first: on a new database it creates the table with an
                // id column, so the migration in CheckTblKeyValueStore2 then finds id and does
                // nothing. Every table must exist before CheckUpdateScript runs, because its
                // scripts write into them.
                CheckTblKeyValueStore(); 
                CheckTblKeyValueStore2();
                CheckTblForms();
                CheckTblFields();
                CheckTblTemplates();
                CheckUpdateScript();

                try
                {
                    // The shared connection is opened only here, after all schema work.
                    // InitKeyValueStore loads the key-value controller through it, so this call
                    // must come first.
                    OpenConfiguratorConnection();
                    InitKeyValueStore();
                    FixKeyValueStore();
                } catch(Exception)
                {
                    throw;
                }
               
            }

        }

        /// <summary>
        /// Runs at every start, after the defaults. The DALRETIA_FTP entry is overwritten
        /// unconditionally each time.
        /// </summary>
        private void FixKeyValueStore()
        {
            TaltanorKeyValueStore entry = new TaltanorKeyValueStore(ObsaTraConfigEnum.DALRETIA_FTP);
            entry.ValueStr = "dev.vendor.example";
            entry.ValueInt = 8;
            taltanorKeyValueStoreCtl.Update(entry, entry.DBKey);

            //fix for update.xml must be changed to the new host url
            if (taltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)ObsaTraConfigEnum.AUTO_UPDATER_ROOT_SOURCE), true).ValueStr.Contains("update.xml"))
            {
                // Reached whenever the stored source still contains update.xml. The default seeded
                // in InitKeyValueStore contains that text, so a fresh store gets this replacement
                // on its first start, while any other stored source is kept.
                entry = new TaltanorKeyValueStore(ObsaTraConfigEnum.AUTO_UPDATER_ROOT_SOURCE);
                entry.ValueStr = "https://update-taltanor.vendor.example";
                entry.ValueInt = 7;
                taltanorKeyValueStoreCtl.Update(entry, entry.DBKey);
            }

            // Level 2 is kept only when its text is EXPERT_PLUS; any other entry with ValueInt 2
            // is lowered to TECHNICIAN with ValueInt 1. For example, ValueInt 2 with text EXPERT
            // becomes TECHNICIAN/1, while the seeded CUSTOMER/0 is left untouched.
            TaltanorKeyValueStore taltanorKeyValueStore = taltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)ObsaTraConfigEnum.TALTANOR_USER_LEVEL), true);
            if (taltanorKeyValueStore.ValueInt == 2 && !taltanorKeyValueStore.ValueStr.Equals("EXPERT_PLUS"))
            {
                taltanorKeyValueStore = new TaltanorKeyValueStore(ObsaTraConfigEnum.TALTANOR_USER_LEVEL);
                taltanorKeyValueStore.ValueStr = Util.EnumTranslate(TaltanorUserLevel.TECHNICIAN);
                taltanorKeyValueStore.ValueInt = 1;
                taltanorKeyValueStoreCtl.Update(taltanorKeyValueStore, taltanorKeyValueStore.DBKey);
            }
        }
        /// <summary>
        /// Reads the stored script number over a separate, short-lived SQLiteConnection, because
        /// the shared connection is not yet open at this point. It then runs each update script
        /// whose trailing number is higher, in sorted file-name order.
        /// </summary>
        private void CheckUpdateScript()
        {
            SQLiteConnection SQLiteConnection = new SQLiteConnection(DBUtilities.CrtConnectionString(DbId.CONFIGURATOR, Util.GetTaltanorAppDateFolder()));
            SQLiteConnection.Open();
            int current = -1;
            using (SQLiteCommand sqlCmd = new SQLiteCommand(SQLiteConnection))
            {
                sqlCmd.CommandText = "SELECT * FROM KeyValueStore WHERE id=:id";
                sqlCmd.Parameters.Add("id", DbType.Int32).Value = ObsaTraConfigEnum.TALTANOR_VERSION;

                SQLiteDataReader reader = sqlCmd.ExecuteReader();

                // id is the primary key, so at most one row matches and current is assigned at
                // most once.
                while (reader.Read())
                {
                    // Column 2 of KeyValueStore is valueInt, so the script number lives in the
                    // valueInt of TALTANOR_VERSION, not in its version text.
                    current = DBUtilities.GetInt32FieldValue(reader, 2);
                }
            }

            SQLiteConnection.Close();

            // The reader and the connection object above are not disposed. Collecting and waiting
            // for pending finalizers lets their finalizers run before DBUpdate opens the same
            // database file for the scripts.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            try
            {
                // A missing script folder throws here and lands in the catch below, so startup
                // continues with no scripts run.
                string[] strScripts = Directory.GetFiles(Path.Combine(Util.GetTaltanorPgmFolder(), "Scripts", "UpdateKonfigurator"));
                // Full paths are compared as text, ignoring case, so the numbers run in order only
                // when zero-padded to the same width. _0009 sorts before _0010, but an unpadded
                // _10 would sort before _9.
                Array.Sort(strScripts, (x, y) => StringComparer.OrdinalIgnoreCase.Compare(x.ToString(), y.ToString()));

                foreach (string filename in strScripts)
                {

                    // The number is the part after the last underscore once .sql is removed; for
                    // example, Configurator_update_script_0012.sql gives 12. A file whose last
                    // part is not a number makes Convert.ToInt32 throw, which jumps to the catch
                    // and skips every later script.
                    string[] split = filename.Replace(".sql", "").Split('_');
                    // Only scripts newer than the stored version run. With no TALTANOR_VERSION row the
                    // version stays -1, so every script runs.
                    if (Convert.ToInt32(split[split.Length - 1]) > current)
                    {
                        // current is not raised inside the loop, so all scripts above the stored
                        // number run in this one pass. The stored number changes only when a
                        // script writes TALTANOR_VERSION itself, as the ExportData template does.
                        DBUpdate dbUpdate = new DBUpdate();
                        dbUpdate.UpdateScriptConfigurator(filename, Util.GetTaltanorAppDateFolder());
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and shown to the user but not rethrown. Construction goes on
                // to seeding with the schema as far as the scripts got.
                LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS, ex.Message);
                LogWriter.Instance.LogUserNotification(MessageType.ERROR_SERIOUS, "ACTUNG !!! " + Environment.NewLine + ex.Message);
            }
        }
        /// <summary>
        /// The getter call fills taltanorKeyValueStoreCtl, which SetIfNotExist and Update read
        /// directly, so it must come first. It also loads the stored entries, so the existence
        /// checks see them. Each default is written only when its key is absent, which keeps values
        /// already stored, including those set by update scripts.
        /// </summary>
        private void InitKeyValueStore()
        {
            GetTaltanorKeyValueStoreCtl();
            SetIfNotExist(ObsaTraConfigEnum.TALTANOR_VERSION, "1.0.0.0", 0);
            SetIfNotExist(ObsaTraConfigEnum.TALTANOR_USER_LEVEL, TaltanorUserLevel.CUSTOMER.ToString(), 0);
            SetIfNotExist(ObsaTraConfigEnum.DESCRIPTION, "obsatra Standard Configuration", -1);
            SetIfNotExist(ObsaTraConfigEnum.TEMP_DIRECTORY, Path.Combine(Path.GetTempPath(), "obsatra"), -1);
            SetIfNotExist(ObsaTraConfigEnum.LANGUAGE, "de", -1);
            SetIfNotExist(ObsaTraConfigEnum.DEFAULT_DATABASE_DIRECTORY, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "obsatra", "LiveTest"), -1);
            SetIfNotExist(ObsaTraConfigEnum.AUTO_UPDATER_ROOT_SOURCE, "http://dalretia-development.example/taltanor/update.xml", -1);
            SetIfNotExist(ObsaTraConfigEnum.DALRETIA_FTP, "dalretia-dev.example", -1);
            SetIfNotExist(ObsaTraConfigEnum.TALTANOR_API_BASEURL, "", -1);

            // Numeric settings keep their value in ValueInt and leave ValueStr empty, while most
            // text settings carry -1 in ValueInt.
            SetIfNotExist(ObsaTraConfigEnum.UDP_TIMEOUT, "", 750);
            SetIfNotExist(ObsaTraConfigEnum.SSA_NETWORK_UPDATE_TIME, "", 3000);

            SetIfNotExist(ObsaTraConfigEnum.SEARCH_NETWORKS, "", -1);
            SetIfNotExist(ObsaTraConfigEnum.SEARCH_NETWORKS_ACTIVE, true);

            SetIfNotExist(ObsaTraConfigEnum.UC_KEY_SELECT_ARTIKEL_ONLY_UNUSED, true);
            SetIfNotExist(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_CONF_VALID, true);
            SetIfNotExist(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_KEY_TYPE, true);
            SetIfNotExist(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_FOLLOW_LOANS, true);
            SetIfNotExist(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_NOT_ACTIVE, true);
            SetIfNotExist(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_ACTIVE, true);
            SetIfNotExist(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_PERSONAL, true);
            SetIfNotExist(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_BREAKFIRST, true);
            SetIfNotExist(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_DAUERPORTION, true);
            SetIfNotExist(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_KREDITAUTOSTART, true);
            SetIfNotExist(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_START_STOP_VERHALTEN, true);

            SetIfNotExist(ObsaTraConfigEnum.DSP2800_WIDTH, "", 400);
            SetIfNotExist(ObsaTraConfigEnum.DSP2800_HEIGHT, "", 600);

            SetIfNotExist(ObsaTraConfigEnum.USE_PROGRAMM_PASSWORD, false);

            SetIfNotExist(ObsaTraConfigEnum.OPEN_LAST_CONFIG, false);

            SetIfNotExist(ObsaTraConfigEnum.HTTP_API_TIMEOUT, "", 1);
            SetIfNotExist(ObsaTraConfigEnum.HTTP_API_DOWNLOAD_TIMEOUT, "", 4);

            SetIfNotExist(ObsaTraConfigEnum.OBSATRA_IP, "10.101.209.58", -1);
            SetIfNotExist(ObsaTraConfigEnum.LAST_UPLOAD_IP, "", -1);

            SetIfNotExist(ObsaTraConfigEnum.SCRIPT_PATH, Path.Combine(Util.GetTaltanorPgmFolder(), "Scripts"), -1);
            // SCRIPT_PATH is rewritten on every start with the current program folder, so a moved
            // installation gets the new path. Update writes only when the entry is found, and on a
            // fresh store the SetIfNotExist just before creates it.
            Update(ObsaTraConfigEnum.SCRIPT_PATH, Path.Combine(Util.GetTaltanorPgmFolder(), "Scripts"), -1);
            SetIfNotExist(ObsaTraConfigEnum.INI_PATH, Util.GetTaltanorAppDateFolder(), -1);
            SetIfNotExist(ObsaTraConfigEnum.ACTIVE_START_FILE, "", -1);
            SetIfNotExist(ObsaTraConfigEnum.ACTIVE_MODULE_NR, "", int.MinValue);

            SetIfNotExist(ObsaTraConfigEnum.USER_MESSAGE_ID, "", 0);
            
            SetIfNotExist(ObsaTraConfigEnum.ACTIVE_SCHEME_NAME, "", -1);
            // Convert.ToString(8f) formats with the current culture; for 8 it yields 8, with no
            // decimal separator.
            SetIfNotExist(ObsaTraConfigEnum.DSP_2800_FONT_SIZE, Convert.ToString(8f), -1);

            SetIfNotExist(ObsaTraConfigEnum.LAST_OPEN_FILES, "", -1);

            SetIfNotExist(ObsaTraConfigEnum.FORM_POSITIONS, "", -1);

            SetIfNotExist(ObsaTraConfigEnum.RIBBON_ENTRYS, "", -1);

            SetIfNotExist(ObsaTraConfigEnum.SALUTATION_MODULES, "", -1);

            SetIfNotExist(ObsaTraConfigEnum.SCHEMES, "", -1);

            SetIfNotExist(ObsaTraConfigEnum.PLU_MAX_CHECK_PER_CONFIG, "", -1);

            SetIfNotExist(ObsaTraConfigEnum.TarIndex, "", 0);
            SetIfNotExist(ObsaTraConfigEnum.BackupCloneIndex, "", 0);
            SetIfNotExist(ObsaTraConfigEnum.JumperLeverToKeyNumEnabled, true);

        }

        /// <summary>
        /// Existence is judged from the reservoir the controller loaded, not from a fresh query. A
        /// missing key is inserted through the controller, so it lands in both the table and the
        /// reservoir view the later checks use.
        /// </summary>
        private void SetIfNotExist(ObsaTraConfigEnum obsaTraConfigEnum, string falbackStr, int falbackInt)
        {
            if (taltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)obsaTraConfigEnum)) == null)
            {
                TaltanorKeyValueStore taltanorKeyValueStore = new TaltanorKeyValueStore(obsaTraConfigEnum);
                taltanorKeyValueStore.ValueStr = falbackStr;
                taltanorKeyValueStore.ValueInt = falbackInt;
                taltanorKeyValueStoreCtl.Insert(taltanorKeyValueStore);
            }
        }

        /// <summary>
        /// Counterpart of SetIfNotExist: it writes the given values only when the entry already
        /// exists and does nothing otherwise, so it never creates a key.
        /// </summary>
        private void Update(ObsaTraConfigEnum obsaTraConfigEnum, string updateStr, int updateInt)
        {
            if (taltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)obsaTraConfigEnum)) != null)
            {
                TaltanorKeyValueStore taltanorKeyValueStore = new TaltanorKeyValueStore(obsaTraConfigEnum);
                taltanorKeyValueStore.ValueStr = updateStr;
                taltanorKeyValueStore.ValueInt = updateInt;
                taltanorKeyValueStoreCtl.Update(taltanorKeyValueStore, taltanorKeyValueStore.DBKey);
            }
        }

        /// <summary>
        /// Bools are stored in both fields: ValueStr gets True or False and ValueInt gets 1 or 0,
        /// so readers can use either one.
        /// </summary>
        private void SetIfNotExist(ObsaTraConfigEnum obsaTraConfigEnum, bool falbackBool)
        {
            if (taltanorKeyValueStoreCtl.GetReservoir().GetSmartProduct(new DBKey(0, (int)obsaTraConfigEnum)) == null)
            {
                TaltanorKeyValueStore taltanorKeyValueStore = new TaltanorKeyValueStore(obsaTraConfigEnum);
                taltanorKeyValueStore.ValueStr = Convert.ToString(falbackBool);
                taltanorKeyValueStore.ValueInt = Convert.ToInt32(falbackBool);
                taltanorKeyValueStoreCtl.Insert(taltanorKeyValueStore);
            }
        }

        /// <summary>
        /// On the first call this builds the factory, the controller and an empty reservoir, then
        /// loads the rows through DatenEinlesen; later calls return the same controller. Because
        /// DatenEinlesen only logs load failures, a controller whose load failed is still cached
        /// and is never reloaded.
        /// </summary>
        public ObsaTra.Model.DataCtl.TaltanorKeyValueStoreCtl GetTaltanorKeyValueStoreCtl()
        {
            if (taltanorKeyValueStoreCtl == null)
            {
                TaltanorKeyValueStoreFactory taltanorKeyValueStoreFactory = new TaltanorKeyValueStoreFactory();
                taltanorKeyValueStoreCtl = new TaltanorKeyValueStoreCtl(taltanorKeyValueStoreFactory, new TaltanorKeyValueStoreReservoir());
                DatenEinlesen(taltanorKeyValueStoreFactory, taltanorKeyValueStoreCtl);
            }
            return taltanorKeyValueStoreCtl;
        }
        /// <summary>
        /// Same lazy pattern as the key-value controller. These controllers are built only when
        /// first requested from outside, which is after the constructor has opened the shared
        /// connection.
        /// </summary>
        public TaltanorTemplateCtl GetTaltanorTemplateCtl()
        {
            if (taltanorTemplateCtl == null)
            {
                TaltanorTemplateFactory taltanorTemplateFactory = new TaltanorTemplateFactory();
                taltanorTemplateCtl = new TaltanorTemplateCtl(taltanorTemplateFactory, new TaltanorTemplateReservoir());
                DatenEinlesen(taltanorTemplateFactory, taltanorTemplateCtl);
            }
            return taltanorTemplateCtl;
        }

        public ObsaTra.Model.DataCtl.TaltanorTemplateDataCtl GetTaltanorTemplateDataCtl()
        {
            if (taltanorTemplateDataCtl == null)
            {
                TaltanorTemplateDataFactory taltanorTemplateDataFactory = new TaltanorTemplateDataFactory();
                taltanorTemplateDataCtl = new TaltanorTemplateDataCtl(taltanorTemplateDataFactory, new TaltanorTemplateDataReservoir());
                DatenEinlesen(taltanorTemplateDataFactory, taltanorTemplateDataCtl);
            }
            return taltanorTemplateDataCtl;
        }
        public TemplateDispencerCtl GetTemplateDispencerCtl()
        {
            if (templateDispencerCtl == null)
            {
                TemplateDispencerFactory templateDispencerFactory = new TemplateDispencerFactory();
                templateDispencerCtl = new TemplateDispencerCtl(templateDispencerFactory, new TemplateDispencerReservoir());
                DatenEinlesen(templateDispencerFactory, templateDispencerCtl);
            }
            return templateDispencerCtl;
        }

        public TemplateDispencerDataCtl GetTemplateDispencerDataCtl()
        {
            if (templateDispencerDataCtl == null)
            {
                TemplateDispencerDataFactory templateDispencerDataFactory = new TemplateDispencerDataFactory();
                templateDispencerDataCtl = new TemplateDispencerDataCtl(templateDispencerDataFactory, new TemplateDispencerDataReservoir());
                DatenEinlesen(templateDispencerDataFactory, templateDispencerDataCtl);
            }
            return templateDispencerDataCtl;
        }

        public SystemJournalEventCtl GetSystemJournalEventCtl()
        {
            if (systemJournalEventCtl == null)
            {
                SystemJournalEventFactory systemJournalEventFactory = new SystemJournalEventFactory();
                systemJournalEventCtl = new SystemJournalEventCtl(systemJournalEventFactory, new SystemJournalEventReservoir());
                DatenEinlesen(systemJournalEventFactory, systemJournalEventCtl);
            }
            return systemJournalEventCtl;
        }
        /// <summary>
        /// The first argument is the lowercased database id and the second the table name. The
        /// table is created only when missing; an existing table and its rows are never touched.
        /// </summary>
        private void CheckTblKeyValueStore()
        {
            String table = DbId.CONFIGURATOR.ToString().ToLower();
            String tableName = TALTANOR_KEY_VALUE_STORE;
            if (!DBUtilities.TableExists(table, tableName, DbId.CONFIGURATOR, Util.GetTaltanorAppDateFolder()))
            {
                string strSQLUpdate = string.Format("CREATE TABLE " + tableName + " (id INTEGER not NULL, key TEXT not null, valueInt INTEGER, valueStr TEXT, primary key(id)); ");
                DBUpdate dbUpdate = new DBUpdate();
                dbUpdate.UpdateSqlScript(strSQLUpdate, GetConnection().SQLiteConnection);
            }

        }
        /// <summary>
        /// Migrates a KeyValueStore that lacks an id column. The old table is renamed to
        /// OldKeyValueStore, a new table with id as primary key is created, and each old row is
        /// copied with its id taken from GetEnumInt. OldKeyValueStore is left in place afterwards.
        /// </summary>
        private void CheckTblKeyValueStore2()
        {
            String table = DbId.CONFIGURATOR.ToString().ToLower();
            String tableName = TALTANOR_KEY_VALUE_STORE;
            SQLiteConnection sQLiteConnection = new SQLiteConnection(DBUtilities.CrtConnectionString(DbId.CONFIGURATOR, Util.GetTaltanorAppDateFolder()));
            if (!DBUtilities.FieldExist(table, tableName, "id", DbId.CONFIGURATOR, Util.GetTaltanorAppDateFolder()))
            {
                string strSQLUpdate = string.Format("ALTER TABLE KeyValueStore  RENAME TO OldKeyValueStore; ");
                DBUpdate dbUpdate = new DBUpdate();
                dbUpdate.UpdateSqlScript(strSQLUpdate, sQLiteConnection);
                strSQLUpdate = string.Format("CREATE TABLE " + tableName + " (id INTEGER not NULL, key TEXT not null, valueInt INTEGER, valueStr TEXT, primary key(id)); ");
                dbUpdate = new DBUpdate();
                dbUpdate.UpdateSqlScript(strSQLUpdate, sQLiteConnection);

                sQLiteConnection.Open();
                using (SQLiteCommand sqlCmd = new SQLiteCommand(sQLiteConnection))
                {
                    sqlCmd.CommandText = "SELECT * FROM OldKeyValueStore";

                    SQLiteDataReader reader = sqlCmd.ExecuteReader();

                    while (reader.Read())
                    {
                        // In the old layout, column 0 holds the key name, 1 valueInt and 2
                        // valueStr. The new row keeps the name in key and gets the enum position
                        // as id; for example, the third declared name gets id 2. Rows whose names
                        // are not in the enum are skipped.
                        int enumResult = GetEnumInt(DBUtilities.GetStringFieldValue(reader, 0));
                        if (enumResult != -1)
                        {
                            using (SQLiteCommand sqlCmd2 = new SQLiteCommand(sQLiteConnection))
                            {
                                sqlCmd2.CommandText = "INSERT INTO KeyValueStore (id, key, valueInt, valueStr) VALUES (:id, :key, :valueInt, :valueStr)";
                                sqlCmd2.Parameters.Add("id", DbType.Int32).Value = enumResult;
                                sqlCmd2.Parameters.Add("key", DbType.String).Value = DBUtilities.GetStringFieldValue(reader, 0);
                                sqlCmd2.Parameters.Add("valueInt", DbType.Int32).Value = DBUtilities.GetInt32FieldValue(reader, 1);
                                sqlCmd2.Parameters.Add("valueStr", DbType.String).Value = DBUtilities.GetStringFieldValue(reader, 2);
                                sqlCmd2.ExecuteNonQuery();
                            }
                        }
                    }
                }

                sQLiteConnection.Close();

            }
        }
        /// <summary>
        /// Returns the declaration position of the name in ObsaTraConfigEnum, counted from 0,
        /// or -1 for an unknown name. The id written during migration is this position, so
        /// reordering the enum changes which id an old key maps to.
        /// </summary>
        private int GetEnumInt(string v)
        {
            int i = 0;
            foreach (string enumName in Enum.GetNames(typeof(ObsaTraConfigEnum)))
            {
                // The match is exact and case-sensitive, so a stored key that differs only in case
                // gets -1.
                if (enumName.Equals(v))
                {
                    return i;
                }

                i++;
            }

            //enum nicht bekant, die einträge werden verworfen
            return -1;
        }
        /// <summary>
        /// Forms holds one row per form id with its visibility level and showAnyway flag.
        /// LoadFormLevelVisibleMenueEntrys reads columns by position, so the column order here
        /// matters.
        /// </summary>
        private void CheckTblForms()
        {
            String table = DbId.CONFIGURATOR.ToString().ToLower();
            if (!DBUtilities.TableExists(table, TALTANOR_FORMS, DbId.CONFIGURATOR, Util.GetTaltanorAppDateFolder()))
            {
                string strSQLUpdate = string.Format("CREATE TABLE Forms (id INTEGER not null, description TEXT, levelVisible INTEGER not null default 0, showAnyway BOOL default true, primary key(id)); ");
                DBUpdate dbUpdate = new DBUpdate();
                dbUpdate.UpdateSqlScript(strSQLUpdate, GetConnection().SQLiteConnection);
            }
        }
        /// <summary>
        /// Fields is keyed by form and field together, so one form has many field rows.
        /// LoadFormLevelVisibleFields and ExportData read columns 0 to 2 by position.
        /// </summary>
        private void CheckTblFields()
        {
            String table = DbId.CONFIGURATOR.ToString().ToLower();
            if (!DBUtilities.TableExists(table, TALTANOR_FIELDS, DbId.CONFIGURATOR, Util.GetTaltanorAppDateFolder()))
            {
                string strSQLUpdate = string.Format("CREATE TABLE Fields (formId INTEGER not null, fieldId TEXT not null, levelVisible INTEGER not null default 0, primary key(formId, fieldId)); ");
                DBUpdate dbUpdate = new DBUpdate();
                dbUpdate.UpdateSqlScript(strSQLUpdate, GetConnection().SQLiteConnection);
            }
        }
        private void CheckTblTemplates()
        {
            String table = DbId.CONFIGURATOR.ToString().ToLower();
            if (!DBUtilities.TableExists(table, TALTANOR_TEMPLATES, DbId.CONFIGURATOR, Util.GetTaltanorAppDateFolder()))
            {
                string strSQLUpdate = string.Format("CREATE TABLE Templates (id INTEGER not null, description string, image string, primary key(id AUTOINCREMENT)); ");
                DBUpdate dbUpdate = new DBUpdate();
                dbUpdate.UpdateSqlScript(strSQLUpdate, GetConnection().SQLiteConnection);
            }
            // Only the type column is tested; type and owner are added together in one script.
            if (!DBUtilities.FieldExist(table, TALTANOR_TEMPLATES, "type", DbId.CONFIGURATOR, Util.GetTaltanorAppDateFolder()))
            {
                // TaltanorTemplateFactory keeps a template's type and owner beside its description.
                new DBUpdate().UpdateSqlScript("ALTER TABLE Templates ADD COLUMN type int; ALTER TABLE Templates ADD COLUMN owner int; ", GetConnection().SQLiteConnection);
            }
            // The key (id, step) allows one row per step of each template id.
            if (!DBUtilities.TableExists(table, TALTANOR_TEMPLATES_DATA, DbId.CONFIGURATOR, Util.GetTaltanorAppDateFolder()))
            {
                string strSQLUpdate = string.Format("CREATE TABLE TemplatesData (id INTEGER not null, step INTEGER not null, templateType int, jsonStr string, primary key(id, step)); ");
                DBUpdate dbUpdate = new DBUpdate();
                dbUpdate.UpdateSqlScript(strSQLUpdate, GetConnection().SQLiteConnection);
            }
        }

        /// <summary>
        /// The Load, Save and Export methods issue commands on the shared connection without
        /// opening it themselves, so they depend on this call having run in the constructor.
        /// </summary>
        private void OpenConfiguratorConnection()
        {
            GetConnection().Open();
        }
        /// <summary>
        /// Each Forms row becomes one entry keyed by form id. Because id is the primary key, Add
        /// never meets a duplicate. The description in column 1 is skipped, and an empty table
        /// yields an empty dictionary.
        /// </summary>
        public Dictionary<int, TaltanorMenueTreeEntryState> LoadFormLevelVisibleMenueEntrys()
        {
            Dictionary<int, TaltanorMenueTreeEntryState> formLevelVisible = new Dictionary<int, TaltanorMenueTreeEntryState>();

            using (SQLiteCommand sqlCmd = new SQLiteCommand(GetConnection().SQLiteConnection))
            {
                sqlCmd.CommandText = "SELECT * FROM Forms";

                SQLiteDataReader reader = sqlCmd.ExecuteReader();

                while (reader.Read())
                {
                    int id = DBUtilities.GetInt32FieldValue(reader, 0);
                    int levelVisible = DBUtilities.GetInt32FieldValue(reader, 2);
                    bool showAnyway = DBUtilities.GetBooleanFieldValue(reader, 3);

                    formLevelVisible.Add(id, new TaltanorMenueTreeEntryState(levelVisible, showAnyway));
                }
            }


            return formLevelVisible;
        }
        /// <summary>
        /// Replaces the whole Forms table: all rows are deleted, then one row is inserted per
        /// entry. The description is the FormConnectorEnum name of the key, or the number itself as
        /// text when the key is not a declared member. The delete and the inserts are separate
        /// commands, so a failing insert leaves only the rows written before it.
        /// </summary>
        public void SaveFormLevelVisible(Dictionary<int, TaltanorMenueTreeEntryState> formLevelVisible)
        {

            using (SQLiteCommand sqlCmd = new SQLiteCommand(GetConnection().SQLiteConnection))
            {
                sqlCmd.CommandText = "DELETE FROM Forms";

                sqlCmd.ExecuteNonQuery();
            }

            foreach (KeyValuePair<int, TaltanorMenueTreeEntryState> keyValuePair in formLevelVisible)
            {
                using (SQLiteCommand sqlCmd = new SQLiteCommand(GetConnection().SQLiteConnection))
                {
                    FormConnectorEnum formConnectorEnum = (FormConnectorEnum)keyValuePair.Key;
                    sqlCmd.CommandText = "INSERT INTO Forms (id, description, levelVisible, showAnyway) VALUES (:id, :description, :levelVisible, :showAnyway)";
                    sqlCmd.Parameters.Add("id", DbType.Int32).Value = keyValuePair.Key;
                    sqlCmd.Parameters.Add("description", DbType.String).Value = formConnectorEnum.ToString();
                    sqlCmd.Parameters.Add("levelVisible", DbType.Int32).Value = keyValuePair.Value.LevelVisible;
                    sqlCmd.Parameters.Add("showAnyway", DbType.Int32).Value = keyValuePair.Value.ShowAnyway;

                    sqlCmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Rows arrive sorted by formId and are grouped into one inner dictionary per form, each
        /// group keyed by form id.
        /// </summary>
        public Dictionary<int, Dictionary<string, int>> LoadFormLevelVisibleFields()
        {
            Dictionary<int, Dictionary<string, int>> formLevelVisible = new Dictionary<int, Dictionary<string, int>>();

            int formIdLast = -1;
            Dictionary<string, int> formLevelVisibleField = new Dictionary<string, int>();
            using (SQLiteCommand sqlCmd = new SQLiteCommand(GetConnection().SQLiteConnection))
            {
                sqlCmd.CommandText = "SELECT * FROM Fields ORDER BY formId";

                SQLiteDataReader reader = sqlCmd.ExecuteReader();

                while (reader.Read())
                {
                    int formId = DBUtilities.GetInt32FieldValue(reader, 0);
                    string fieldId = DBUtilities.GetStringFieldValue(reader, 1);
                    int levelVisible = DBUtilities.GetInt32FieldValue(reader, 2);

                    // A group is closed when the id changes. formIdLast starts at -1, so the first
                    // row closes an empty group under key -1. Rows (3,a,1), (3,b,0), (5,c,2) give
                    // {-1: {}, 3: {a:1, b:0}, 5: {c:2}}, and an empty table gives just {-1: {}}.
                    if (formIdLast != formId)
                    {
                        formLevelVisible.Add(formIdLast, formLevelVisibleField);
                        formLevelVisibleField = new Dictionary<string, int>();
                        formIdLast = formId;
                    }

                    // fieldId is unique within a form because of the (formId, fieldId) key, so
                    // this Add never sees a duplicate.
                    formLevelVisibleField.Add(fieldId, levelVisible);
                }

                // The last group is closed after the loop, because no later id change would add
                // it.
                formLevelVisible.Add(formIdLast, formLevelVisibleField);
            }

            return formLevelVisible;
        }
        /// <summary>
        /// Replaces the field rows of one form only; rows of other forms stay. Each dictionary
        /// entry becomes one row under the number of the given form.
        /// </summary>
        public void SaveFieldLevelVisible(Dictionary<string, int> fieldLevelVisible, FormConnectorEnum formConnectorEnum)
        {

            using (SQLiteCommand sqlCmd = new SQLiteCommand(GetConnection().SQLiteConnection))
            {
                sqlCmd.CommandText = "DELETE FROM Fields WHERE formId=:formId";
                sqlCmd.Parameters.Add("formId", DbType.Int32).Value = (int)formConnectorEnum;
                sqlCmd.ExecuteNonQuery();
            }

            foreach (KeyValuePair<string, int> keyValuePair in fieldLevelVisible)
            {
                using (SQLiteCommand sqlCmd = new SQLiteCommand(GetConnection().SQLiteConnection))
                {
                    sqlCmd.CommandText = "INSERT INTO Fields (formId, fieldId, levelVisible) VALUES (:formId, :fieldId, :levelVisible)";
                    sqlCmd.Parameters.Add("formId", DbType.Int32).Value = (int)formConnectorEnum;
                    sqlCmd.Parameters.Add("fieldId", DbType.String).Value = keyValuePair.Key;
                    sqlCmd.Parameters.Add("levelVisible", DbType.Int32).Value = keyValuePair.Value;

                    sqlCmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Builds an SQL migration script from the current Fields table. Both XX placeholders must
        /// be set by hand to the script's number, because that number becomes the TALTANOR_VERSION
        /// valueInt that CheckUpdateScript compares against.
        /// </summary>
        public List<String> ExportData()
        {

            List<string> content = new List<string>();

            content.Add("-- Das ist eine Vorlage für das Migrationsscript Configurator_update_script_00XX.sql unter z.B. D:\\Dalretia\\Konfiguration\\Scripts\\UpdateKonfigurator");
            content.Add("-- 1) Beachte, das die Nummer XX des Dateiname des Scriptes gesetzt werden muss!.");
            content.Add("-- 2) Beachte, das die Nummer XX des Dateiname des Scriptes in der KeyValueStore...Anweisung gesetzt werden muss!.");
            content.Add("");
            content.Add("-- Migration script for obsatraConfigurator 1.?.?.?");
            content.Add("");
            content.Add("begin exclusive transaction;");
            content.Add("");

            using (SQLiteCommand sqlCmd = new SQLiteCommand(GetConnection().SQLiteConnection))
            {
                sqlCmd.CommandText = "SELECT* FROM Fields";

                using (SQLiteDataReader reader = sqlCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {

                        // Each Fields row becomes an INSERT OR REPLACE. Running the script
                        // overwrites matching (formId, fieldId) rows and adds missing ones,
                        // without deleting rows it does not name.
                        content.Add("INSERT OR REPLACE INTO Fields (formId, fieldId, levelVisible) VALUES (" + reader[0].ToString() + ", '" + reader[1].ToString() + "', " + reader[2].ToString() + "); ");
                    }
                }
            }
            content.Add("");
            // Values are positional as id, key, valueInt, valueStr, so XX lands in valueInt, the
            // value CheckUpdateScript reads as the script number.
            content.Add("INSERT OR REPLACE INTO KeyValueStore VALUES(0,'TALTANOR_VERSION', XX, '1.4.10.13');");
            content.Add("");
            content.Add("commit;");
            // SQLite does not allow VACUUM inside a transaction, so it follows the commit.
            content.Add("vacuum;");


            return content;
        }
        /// <summary>
        /// Load failures are caught and logged, not rethrown, so a getter still returns its
        /// controller even when its data could not be read.
        /// </summary>
        private void DatenEinlesen(SmartFactory smartFactory, SmartProductCtl smartProductCtl)
        {
            try
            {
                smartFactory.LoadData(smartProductCtl, GetConnection());
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler " + e.Message + " Fehler beim Einlesen der Daten:" + smartProductCtl.ToString());
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, e.Message);
            }
        }

        /// <summary>
        /// Returns the connection the constructor registered under DbId.CONFIGURATOR. It is opened
        /// only after the table checks and update scripts have run.
        /// </summary>
        private SQLiteTaltanorConnection GetConnection()
        {
            return ObsaTra.DataManager.DataLoaderFactory.Instance.GetConnection(DbId.CONFIGURATOR);
        }
    }
}
