/*
 * Brings a SQLite-backed configuration to database version 66 and builds the controller objects
 * that read it. Update() works through a DBUpdate helper in a fixed order: it adds columns,
 * creates the BaseLoadSwitchers table, rebuilds the PressureControllers and Module tables,
 * migrates the point type of self-service points once per module, and finally vacuums. Each
 * Get…Ctl override builds its controller only on first call and caches it in an inherited field. A
 * controller is built by pairing a factory with a reservoir, loading rows through DatenEinlesen,
 * and then linking it to the reservoirs of other controllers, which in turn are built lazily by
 * their own getters.
 */
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace ObsaTra.DataManager
{
    /// <summary>
    /// Version-66 loader; it inherits everything from DataLoader65 and overrides only the schema
    /// update and the controllers whose factories, controller types or links change in this
    /// version.
    /// </summary>
    public class DataLoader66 : DataLoader65
    {
        /// <summary>
        /// Registers the schema version string this loader stands for; the base class keeps it
        /// through SetDbVersion.
        /// </summary>
        public DataLoader66()
        {
            SetDbVersion("66.0.0");
        }

        /// <summary>
        /// Applies the version-66 schema changes through a single DBUpdate instance. The steps run
        /// top to bottom, and later steps rely on earlier ones: the Module rebuild copies
        /// poolCleaningDefaultEnabled, so that column must already have been added further up. Each
        /// EnsureColumn/EnsureTable call names the column or table whose presence it checks, and
        /// that name is passed together with the SQL that creates it.
        /// </summary>
        public override void Update()
        {
            DBUpdate dbUpdate = new DBUpdate();

            // AutoCleaningPrograms: flushMedium, rinseMedium
            dbUpdate.EnsureColumn(DbScope.Global, "AutoCleaningPrograms", "flushMedium",
                "ALTER TABLE AutoCleaningPrograms ADD COLUMN flushMedium INTEGER NOT NULL DEFAULT 0");
            // Same pattern as the flushMedium step above; existing rows receive 0 through the
            // column default.
            dbUpdate.EnsureColumn(DbScope.Global, "AutoCleaningPrograms", "rinseMedium",
                "ALTER TABLE AutoCleaningPrograms ADD COLUMN rinseMedium INTEGER NOT NULL DEFAULT 0");

            // Module: poolCleaningDefaultEnabled
            dbUpdate.EnsureColumn(DbScope.Module, "Module", "poolCleaningDefaultEnabled",
                "ALTER TABLE Module ADD COLUMN poolCleaningDefaultEnabled BOOL NOT NULL DEFAULT 1");

            // SelfservicePoints: neue Spalte `pointType`, einmalige Datenmigration
            // aus der Spalte `parameters`.
            if (!dbUpdate.ColumnExists(DbScope.Module, "SelfservicePoints", "pointType"))
            {
                // EnsureColumn sits inside a ColumnExists check so that the migration below runs
                // only in the pass where pointType is still absent. On a later Update pointType
                // already exists, so the parameters column is not stripped a second time.
                dbUpdate.EnsureColumn(DbScope.Module, "SelfservicePoints", "pointType",
                    "ALTER TABLE SelfservicePoints ADD COLUMN pointType INTEGER NOT NULL DEFAULT 0");
                // Must run after the column has been added, because its UPDATE statements write to
                // pointType.
                MigratePointTypeFromParameters();
            }

            // The remaining column additions all carry defaults, so rows that already exist stay
            // valid under the new definitions: 0 for integers, '' for Scales.unit and 1.0 for
            // Scales.scalingFactor.
            dbUpdate.EnsureColumn(DbScope.Module, "AutoCleanerConfig", "InflowRateL10",
                "ALTER TABLE AutoCleanerConfig ADD COLUMN InflowRateL10 INTEGER NOT NULL DEFAULT 0");
            // Unlike the other new columns, the two disabled columns are declared without NOT NULL
            // and only have a default of 0.
            dbUpdate.EnsureColumn(DbScope.Module, "CanFailureInputs", "disabled",
                "ALTER TABLE CanFailureInputs ADD COLUMN disabled BOOL DEFAULT 0");
            dbUpdate.EnsureColumn(DbScope.Module, "CanSensors", "disabled",
                "ALTER TABLE CanSensors ADD COLUMN disabled BOOL DEFAULT 0");
            // With the defaults unit '' and scalingFactor 1.0, existing scales start with no unit
            // and a factor of 1.
            dbUpdate.EnsureColumn(DbScope.Module, "Scales", "unit",
                "ALTER TABLE Scales ADD COLUMN unit TEXT NOT NULL DEFAULT ''");
            dbUpdate.EnsureColumn(DbScope.Module, "Scales", "format",
                "ALTER TABLE Scales ADD COLUMN format INTEGER NOT NULL DEFAULT 0");
            dbUpdate.EnsureColumn(DbScope.Module, "Scales", "scalingFactor",
                "ALTER TABLE Scales ADD COLUMN scalingFactor REAL NOT NULL DEFAULT 1.0");

            // Creates the table for base-load switchers. Each row references a CAN node through
            // canNodeId, so a row can only point at an id that exists in CanNodes.
            dbUpdate.EnsureTable(DbScope.Module, "BaseLoadSwitchers",
                "CREATE TABLE BaseLoadSwitchers ("
                + "id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, "
                + "canNodeId INTEGER NOT NULL, "
                + "baseLoadNumber INTEGER NOT NULL, "
                + "maxAllowedActive INTEGER NOT NULL, "
                + "pressureSensorSwitchingThreshold INTEGER NOT NULL, "
                + "waitFirstSwitchingSeconds INTEGER NOT NULL, "
                + "waitFurtherSwitchingSeconds INTEGER NOT NULL, "
                + "emergencySetPressurePercent INTEGER NOT NULL, "
                + "drainTimeSeconds10 INTEGER NOT NULL, "
                + "FOREIGN KEY(canNodeId) REFERENCES CanNodes(id));"
                );
            // Triggered when PressureControllers has no type column. SQLite cannot add the column
            // in place here, so the script renames the old table, creates the new layout, and
            // copies every row with its id intact. The old column emptyIndicatorTapId is copied
            // into the new emptyIndicatorId. Type is left out of the column list, so every copied
            // row gets the default 0. Finally the renamed old table is dropped.
            dbUpdate.EnsureColumn(DbScope.Module, "PressureControllers", "type",
                "ALTER TABLE `PressureControllers` RENAME TO `PressureControllers_obsolete`;" +
                "CREATE TABLE PressureControllers(" +
                "    id                      INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL," +
                "    description             TEXT    NOT NULL," +
                "    pressureSensorId        INTEGER NOT NULL," +
                "    temperatureSensorId     INTEGER NOT NULL," +
                "    emptyIndicatorId        INTEGER NOT NULL," +
                "    type                    INTEGER NOT NULL DEFAULT 0," +
                "    saturationPress1Degrees INTEGER NOT NULL," +
                "    saturationPress1Mbar    INTEGER NOT NULL," +
                "    saturationPress2Degrees INTEGER NOT NULL," +
                "    saturationPress2Mbar    INTEGER NOT NULL," +
                "    overPressStandbyMbar    INTEGER NOT NULL," +
                "    overPressIdleMbar       INTEGER NOT NULL," +
                "    overPressLowMbar        INTEGER NOT NULL," +
                "    overPressHighMbar       INTEGER NOT NULL," +
                "    highFlowMl              INTEGER NOT NULL," +
                "    runTimePressIncrMbar    INTEGER NOT NULL," +
                "    runTimePressMaxMbar     INTEGER NOT NULL," +
                "    drinkTemperatureDegrees REAL    NOT NULL DEFAULT 10.0" +
                ");" +
                "INSERT INTO `PressureControllers`(" +
                "    `id`, `description`, `pressureSensorId`, `temperatureSensorId`, `emptyIndicatorId`," +
                "    `saturationPress1Degrees`, `saturationPress1Mbar`, `saturationPress2Degrees`, `saturationPress2Mbar`," +
                "    `overPressStandbyMbar`, `overPressIdleMbar`, `overPressLowMbar`, `overPressHighMbar`," +
                "    `highFlowMl`, `runTimePressIncrMbar`, `runTimePressMaxMbar`, `drinkTemperatureDegrees`" +
                ")" +
                "SELECT" +
                "    `id`, `description`, `pressureSensorId`, `temperatureSensorId`, `emptyIndicatorTapId`," +
                "    `saturationPress1Degrees`, `saturationPress1Mbar`, `saturationPress2Degrees`, `saturationPress2Mbar`," +
                "    `overPressStandbyMbar`, `overPressIdleMbar`, `overPressLowMbar`, `overPressHighMbar`," +
                "    `highFlowMl`, `runTimePressIncrMbar`, `runTimePressMaxMbar`, `drinkTemperatureDegrees`" +
                "FROM `PressureControllers_obsolete`;" +
                "DROP TABLE `PressureControllers_obsolete`;"
                );

            // Module: Tabelle mit der neuen Spalte displayMode neu aufbauen
            dbUpdate.EnsureColumn(DbScope.Module, "Module", "displayMode",
                "CREATE TABLE Module_obsolete  (" +
                "    name                                  TEXT PRIMARY KEY NOT NULL," +
                "    language                               TEXT NOT NULL," +
                "    timezone                               TEXT," +
                "    confirmationWindowTimeoutSeconds       INTEGER NOT NULL," +
                "    screenSaverTimeoutMinutes              INTEGER NOT NULL," +
                "    workingMode                            INTEGER NOT NULL," +
                "    creditMode                             INTEGER NOT NULL," +
                "    preDraw                                BOOL NOT NULL," +
                "    canTermination                         BOOL NOT NULL," +
                "    postingExternalKeysDisabled            BOOL NOT NULL," +
                "    mdbAdvancePayment                      INTEGER NOT NULL," +
                "    remoteLicenseKey                       TEXT," +
                "    canNodeEnablesCleaner                  BOOL NOT NULL," +
                "    pourButtonMode                         INTEGER NOT NULL," +
                "    tapStartMode                           INTEGER NOT NULL," +
                "    illuminationHighPercent                INTEGER NOT NULL," +
                "    illuminationLowPercent                 INTEGER NOT NULL," +
                "    illuminationPowersavePercent           INTEGER NOT NULL," +
                "    emptyMessageTimeoutSeconds             INTEGER NOT NULL," +
                "    emptyMessageDisplays                   INTEGER NOT NULL," +
                "    emptyMessageRepeatIntervalSeconds      INTEGER NOT NULL," +
                "    tableObligatory                        BOOL NOT NULL," +
                "    placeNumberMax                         INTEGER," +
                "    tableClearingSeconds                   INTEGER NOT NULL," +
                "    tableReleaseMinutes                    INTEGER NOT NULL," +
                "    tableOffset                            INTEGER NOT NULL," +
                "    bonPrintFlags                          INTEGER NOT NULL," +
                "    mainViewLayout                         TEXT DEFAULT NULL," +
                "    hwPlattform                            INTEGER DEFAULT -1," +
                "    beepEnabled                            BOOL NOT NULL DEFAULT 1," +
                "    screenOffTimeoutMinutes                INTEGER NOT NULL," +
                "    poolCleaningDefaultEnabled             BOOL NOT NULL," +
                "    displayMode                            TEXT NOT NULL DEFAULT '0'" +
                "  );" +
                "INSERT INTO `Module_obsolete`" +
                "  (" +
                "    `name`, `language`, `timezone`, `confirmationWindowTimeoutSeconds`," +
                "    `screenSaverTimeoutMinutes`, `workingMode`, `creditMode`, `preDraw`," +
                "    `canTermination`, `postingExternalKeysDisabled`, `mdbAdvancePayment`," +
                "    `remoteLicenseKey`, `canNodeEnablesCleaner`, `pourButtonMode`, `tapStartMode`," +
                "    `illuminationHighPercent`, `illuminationLowPercent`, `illuminationPowersavePercent`," +
                "    `emptyMessageTimeoutSeconds`, `emptyMessageDisplays`, `emptyMessageRepeatIntervalSeconds`," +
                "    `tableObligatory`, `placeNumberMax`, `tableClearingSeconds`, `tableReleaseMinutes`," +
                "    `tableOffset`, `bonPrintFlags`, `mainViewLayout`, `hwPlattform`, `beepEnabled`," +
                "    `screenOffTimeoutMinutes`, `poolCleaningDefaultEnabled`" +
                "  )" +
                "SELECT" +
                "    `name`, `language`, `timezone`, `confirmationWindowTimeoutSeconds`," +
                "    `screenSaverTimeoutMinutes`, `workingMode`, `creditMode`, `preDraw`," +
                "    `canTermination`, `postingExternalKeysDisabled`, `mdbAdvancePayment`," +
                "    `remoteLicenseKey`, `canNodeEnablesCleaner`, `pourButtonMode`, `tapStartMode`," +
                "    `illuminationHighPercent`, `illuminationLowPercent`, `illuminationPowersavePercent`," +
                "    `emptyMessageTimeoutSeconds`, `emptyMessageDisplays`, `emptyMessageRepeatIntervalSeconds`," +
                "    `tableObligatory`, `placeNumberMax`, `tableClearingSeconds`, `tableReleaseMinutes`," +
                "    `tableOffset`, `bonPrintFlags`, `mainViewLayout`, `hwPlattform`, `beepEnabled`," +
                "    `screenOffTimeoutMinutes`, `poolCleaningDefaultEnabled`" +
                "FROM `Module`;" +
                "DROP TABLE `Module`;" +
                "ALTER TABLE `Module_obsolete` RENAME TO `Module`;"

                );

            // Runs last, after every table rebuild and drop, so that space freed by the dropped
            // tables is reclaimed.
            dbUpdate.VacuumConfigGlobal();
        }

        /// <summary>
        /// Lazily builds the MaxCleaner controller for all module numbers and loads its rows from
        /// the module connections. The cached field is assigned before DatenEinlesen and before the
        /// CAN-node link, so any call made during those steps already sees the instance.
        /// </summary>
        public override MaxCleanerCtl GetMaxCleanerCtl()
        {
            if (maxCleanerCtl == null)
            {
                MaxCleanerFactory factory = new MaxCleanerFactory();
                maxCleanerCtl = new MaxCleanerCtl(factory, new MaxCleanerReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, maxCleanerCtl, GetModuleConnections());

                maxCleanerCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
            }
            return maxCleanerCtl;
        }

        /// <summary>
        /// Built like the other module controllers, but linked to two other reservoirs, CAN nodes
        /// and flow counters. Calling this getter can therefore build those two controllers first
        /// if they do not exist yet.
        /// </summary>
        public override AutoCleanerConfigCtl GetAutoCleanerConfigCtl()
        {
            if (autoCleanerConfigCtl == null)
            {
                AutoCleanerConfigFactory factory = new AutoCleanerConfigFactory();
                autoCleanerConfigCtl = new AutoCleanerConfigCtl(factory, new AutoCleanerConfigReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, autoCleanerConfigCtl, GetModuleConnections());

                autoCleanerConfigCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
                autoCleanerConfigCtl.SetFlowCounter(GetFlowCounterCtl().GetReservoir());
            }
            return autoCleanerConfigCtl;
        }

        /// <summary>
        /// Links each tap-line assignment to both the tap layout and the global cleaning programs.
        /// Calling it builds GetTapLayoutCtl and GetAutoCleaningProgramCtl if needed;
        /// GetTapLayoutCtl in turn pulls in several more controllers.
        /// </summary>
        public override AutoCleaningProgramTaplinesCtl GetAutoCleaningProgramTaplinesCtl()
        {
            if (autoCleaningProgramTaplinesCtl == null)
            {
                AutoCleaningProgramTaplinesFactory factory = new AutoCleaningProgramTaplinesFactory();
                autoCleaningProgramTaplinesCtl = new AutoCleaningProgramTaplinesCtl(factory, new AutoCleaningProgramTaplinesReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, autoCleaningProgramTaplinesCtl, GetModuleConnections());

                autoCleaningProgramTaplinesCtl.SetTapLayout(GetTapLayoutCtl().GetReservoir());
                autoCleaningProgramTaplinesCtl.SetAutoCleaningPrograms(GetAutoCleaningProgramCtl().GetReservoir());
            }
            return autoCleaningProgramTaplinesCtl;
        }

        /// <summary>
        /// Cleaning programs are global rather than per module. The reservoir is therefore created
        /// without module numbers, and rows are read from the CONFIG_GLOBAL connection instead of
        /// the module connections. This matches the DbScope.Global used for AutoCleaningPrograms in
        /// Update.
        /// </summary>
        public override AutoCleaningProgramCtl GetAutoCleaningProgramCtl()
        {
            if (autoCleaningProgramCtl == null)
            {
                AutoCleaningProgramFactory factory = new AutoCleaningProgramFactory();
                autoCleaningProgramCtl = new AutoCleaningProgramCtl(factory, new AutoCleaningProgramReservoir());
                // Global-Einstellung: aus der Config_Global-Verbindung einlesen/schreiben.
                DatenEinlesen(factory, autoCleaningProgramCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return autoCleaningProgramCtl;
        }

        /// <summary>
        /// Controller for the BaseLoadSwitchers table created in Update. Its entries are linked to
        /// CAN nodes, which is the same relation as the table's foreign key.
        /// </summary>
        public override BaseLoadSwitcherCtl GetBaseLoadSwitcherCtl()
        {
            if (baseLoadSwitcherCtl == null)
            {
                BaseLoadSwitcherFactory factory = new BaseLoadSwitcherFactory();
                baseLoadSwitcherCtl = new BaseLoadSwitcherCtl(factory, new BaseLoadSwitcherReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, baseLoadSwitcherCtl, GetModuleConnections());

                baseLoadSwitcherCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
            }
            return baseLoadSwitcherCtl;
        }

        /// <summary>
        /// Uses the version-66 factory subclass in place of the base CanFailureInputFactory. The
        /// variable keeps the base type, so the controller and DatenEinlesen are typed the same as
        /// before. Failure inputs are linked to CAN nodes and to a signalling valve from the valve
        /// reservoir.
        /// </summary>
        public override CanFailureInputCtl GetCanFailureInputCtl()
        {
            if (canFailureInputCtl == null)
            {
                CanFailureInputFactory factory = new CanFailureInputFactory_66();
                canFailureInputCtl = new CanFailureInputCtl(factory, new CanFailureInputReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, canFailureInputCtl, GetModuleConnections());

                canFailureInputCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
                canFailureInputCtl.SetSignalingValve(GetValveCtl().GetReservoir());
            }
            return canFailureInputCtl;
        }

        /// <summary>
        /// Built like GetCanFailureInputCtl, with the version-66 sensor factory. The warning and
        /// the error sign are both resolved against the same valve reservoir, so each can point at
        /// any valve.
        /// </summary>
        public override CanSensorCtl GetCanSensorCtl()
        {
            if (canSensorsCtl == null)
            {
                CanSensorFactory factory = new CanSensorFactory_66();
                canSensorsCtl = new CanSensorCtl(factory, new CanSensorReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, canSensorsCtl, GetModuleConnections());

                canSensorsCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
                canSensorsCtl.SetWarnSignValve(GetValveCtl().GetReservoir());
                canSensorsCtl.SetErrorSignValve(GetValveCtl().GetReservoir());
            }
            return canSensorsCtl;
        }

        /// <summary>
        /// The factory is held in its _66 type, and the cached field is set to KegSwitcherCtl_66.
        /// Callers still receive it through the base return type.
        /// </summary>
        public override KegSwitcherCtl GetKegSwitcherCtl()
        {
            if (kegSwitcherCtl == null)
            {
                KegSwitcherFactory_66 factory = new KegSwitcherFactory_66();
                kegSwitcherCtl = new KegSwitcherCtl_66(factory, new KegSwitcherReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, kegSwitcherCtl, GetModuleConnections());

                kegSwitcherCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
            }
            return kegSwitcherCtl;
        }

        /// <summary>
        /// The controller is created through a local of type PressureControllerCtl_66 and then
        /// stored in the cached field. Sensors come from GetCanSensorCtl, the override above, so
        /// the first call here can also build the sensor controller with its version-66 factory.
        /// SetValves is called with no reservoir, unlike the other setters.
        /// </summary>
        public override PressureControllerCtl GetPressureControllerCtl()
        {
            if (pressureControllerCtl == null)
            {
                PressureControllerFactory_66 factory = new PressureControllerFactory_66();
                PressureControllerCtl_66 ctl = new PressureControllerCtl_66(factory, new PressureControllerReservoir(GetModuleNumbers()));
                pressureControllerCtl = ctl;
                DatenEinlesen(factory, pressureControllerCtl, GetModuleConnections());

                pressureControllerCtl.SetSensors(GetCanSensorCtl().GetReservoir());
                pressureControllerCtl.SetEmptyIndicator(GetEmptyIndicatorCtl().GetReservoir());
                pressureControllerCtl.SetValves();
            }
            return pressureControllerCtl;
        }

        /// <summary>
        /// The tap layout has the most links of all controllers here: empty indicators, flow
        /// counters, tap pool, valves and drink articles. Each is resolved through its getter, so
        /// the first call can build all of them. GetTapPoolCtl is called with null as its argument.
        /// </summary>
        public override TapLayoutCtl GetTapLayoutCtl()
        {
            if (tapLayoutsCtl == null)
            {
                TapLayoutFactory_66 factory = new TapLayoutFactory_66();
                tapLayoutsCtl = new TapLayoutCtl_66(factory, new TapLayoutReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, tapLayoutsCtl, GetModuleConnections());

                tapLayoutsCtl.SetEmptyIndicator(GetEmptyIndicatorCtl().GetReservoir());
                tapLayoutsCtl.SetFlowCounter(GetFlowCounterCtl().GetReservoir());
                tapLayoutsCtl.SetTapPool(GetTapPoolCtl(null).GetReservoir());
                tapLayoutsCtl.SetValves(GetValveCtl().GetReservoir());
                tapLayoutsCtl.SetMixArticles(GetDrinkArticleCtl().GetReservoir());
            }
            return tapLayoutsCtl;
        }

        // Einmalige Datenmigration je Modul: der Punkttyp wird aus der Spalte
        // `parameters` gelesen und in die neue Spalte `pointType` geschrieben,
        // die Spalte `parameters` wird davon bereinigt.
        private void MigratePointTypeFromParameters()
        {
            // Walks every module the loader factory knows. Each module's database file is opened
            // from the temp folder, using the module's file name.
            List<ObsaTraModule> modules = DataLoaderFactory.Instance.GetModuls();
            foreach (ObsaTraModule modul in modules)
            {
                LogWriter.Instance.Log(MessageType.INFO,
                    "DataLoader66 PointType-Migration in " + modul.FileName);
                string filePath = Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), modul.FileName);
                // One connection per module, disposed when the module is finished. A failure for
                // one module is caught inside, so the loop moves on to the next module.
                using (SQLiteConnection cnn = DBUtilities.OpenFinalizers(filePath, modul.Number).SQLiteConnection)
                {
                    try
                    {
                        // All ids and parameter strings are collected first, and the rows are
                        // updated only after the reader is closed. This way no UPDATE runs on the
                        // connection while the SELECT's reader is still open. A NULL parameters
                        // value is stored as null and passed on unchanged.
                        Dictionary<int, string> rows = new Dictionary<int, string>();
                        using (SQLiteCommand command = new SQLiteCommand("SELECT id, parameters FROM SelfservicePoints", cnn))
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            int idIndex = reader.GetOrdinal("id");
                            int parametersIndex = reader.GetOrdinal("parameters");
                            while (reader.Read())
                            {
                                // Keyed by id; a null value means the column was NULL in the
                                // database.
                                rows[reader.GetInt32(idIndex)] = reader.IsDBNull(parametersIndex) ? null : reader.GetString(parametersIndex);
                            }
                        }
                        foreach (KeyValuePair<int, string> row in rows)
                        {
                            // The same original string feeds both calls: one extracts the point
                            // type, the other returns the parameters without it. Both receive null
                            // for NULL parameters.
                            ServicePointType pointType = SelfservicePointParameter.ReadPointType(row.Value);
                            string cleared = SelfservicePointParameter.StripPointType(row.Value);
                            using (SQLiteCommand command = new SQLiteCommand(
                                "UPDATE SelfservicePoints SET pointType = :pointType, parameters = :parameters WHERE id = :id", cnn))
                            {
                                // The enum is stored as its integer value, matching the INTEGER
                                // column added in Update.
                                command.Parameters.Add("pointType", DbType.Int32).Value = (int)pointType;
                                // A null result from StripPointType is written back as SQL NULL
                                // rather than as an empty string.
                                command.Parameters.Add("parameters", DbType.String).Value = cleared == null ? (object)DBNull.Value : cleared;
                                command.Parameters.Add("id", DbType.Int32).Value = row.Key;
                                // Each row is updated with its own statement and no transaction is
                                // opened here. If an exception occurs partway through, the rows
                                // updated before it keep their new values.
                                command.ExecuteNonQuery();
                            }
                        }
                        // The logged count is the number of rows read, and with no exception that
                        // is also the number of rows updated. For example, a module with 12
                        // self-service points logs "(12 Rows)".
                        LogWriter.Instance.Log(MessageType.INFO,
                            "DataLoader66 PointType-Migration abgeschlossen für " + modul.FileName
                            + " (" + rows.Count + " Rows)");
                    }
                    catch (Exception exp)
                    {
                        // The error is only logged and not rethrown, so Update still goes on to
                        // the remaining steps and the vacuum. Because pointType was already added,
                        // the migration for this module will not be tried again on a later Update.
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS,
                            "DataLoader66 PointType-Migration fehlgeschlagen in " + modul.FileName + ": " + exp.Message);
                    }
                }
            }
        }
    }
}
