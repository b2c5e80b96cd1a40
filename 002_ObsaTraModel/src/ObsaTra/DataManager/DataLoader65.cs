/*
 * Brings the configuration databases to schema version 65.0.0 and builds the controllers that read
 * the new schema. Update adds columns to module and global tables and creates the KegSwitchers
 * table. It then writes a service point type into the parameters JSON of each SelfservicePoints
 * row, and finally vacuums the global configuration. Each Get…Ctl method builds its controller on
 * first call from a factory and a reservoir, loads rows through DatenEinlesen, wires in reservoirs
 * of other controllers, and caches the result in a field inherited from the base chain.
 */
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace ObsaTra.DataManager
{
    public class DataLoader65 : DataLoader64
    {
        public DataLoader65() : base()
        {
            // The constructor records "65.0.0" as the database version this loader handles, after
            // the base constructor has run.
            SetDbVersion("65.0.0");
        }
        /// <summary>
        /// The order matters here: schema changes first, then the JSON migration, then
        /// VacuumConfigGlobal. That way the vacuum runs only after every module has been processed.
        /// </summary>
        public override void Update()
        {
            var updater = new DBUpdate();

            // ── Module-Scope: neue Spalten ────────────────────────────────
            updater.EnsureColumn(DbScope.Module, "Keys", "priceGroup",
                "ALTER TABLE Keys ADD COLUMN priceGroup INTEGER NOT NULL DEFAULT 1");
            // Existing rows get NULL here. GetEmptyIndicatorCtl and GetCanFailureInputCtl later
            // pass the valve reservoir through SetSignalingValve.
            updater.EnsureColumn(DbScope.Module, "EmptyIndicators", "signalingValveId",
                "ALTER TABLE EmptyIndicators ADD COLUMN signalingValveId INTEGER DEFAULT NULL REFERENCES Valves(id)");
            updater.EnsureColumn(DbScope.Module, "CanFailureInputs", "signalingValveId",
                "ALTER TABLE CanFailureInputs ADD COLUMN signalingValveId INTEGER DEFAULT NULL REFERENCES Valves(id)");
            // The warn and error valve columns are both nullable references to Valves.
            // GetCanSensorCtl hands the same valve reservoir to both setters.
            updater.EnsureColumn(DbScope.Module, "CanSensors", "warnSignValveId",
                "ALTER TABLE CanSensors ADD COLUMN warnSignValveId  INTEGER DEFAULT NULL REFERENCES Valves(id)");
            updater.EnsureColumn(DbScope.Module, "CanSensors", "errorSignValveId",
                "ALTER TABLE CanSensors ADD COLUMN errorSignValveId  INTEGER DEFAULT NULL REFERENCES Valves(id)"); 
            // descentValveIndex is a plain nullable integer with no foreign key, unlike the
            // valve-id columns above. TiltingKeys gains descent time and pause in milliseconds,
            // defaulting to 0.
            updater.EnsureColumn(DbScope.Module, "TiltingStation", "descentValveIndex",
                "ALTER TABLE TiltingStation ADD COLUMN descentValveIndex INTEGER DEFAULT NULL");
            updater.EnsureColumn(DbScope.Module, "TiltingKeys", "descentTimeMs",
                "ALTER TABLE TiltingKeys ADD COLUMN descentTimeMs INTEGER DEFAULT 0");
            updater.EnsureColumn(DbScope.Module, "TiltingKeys", "descentPauseMs",
                "ALTER TABLE TiltingKeys ADD COLUMN descentPauseMs INTEGER DEFAULT 0");

            // ── Global-Scope: neue Spalten ────────────────────────────────
            updater.EnsureColumn(DbScope.Global, "Users", "priceGroup",
                "ALTER TABLE Users ADD COLUMN priceGroup INTEGER NOT NULL DEFAULT 0");
            // The four price columns hold cents and default to 0 for existing articles.
            // Users.priceGroup defaults to 0, while Keys.priceGroup defaults to 1.
            updater.EnsureColumn(DbScope.Global, "DrinkArticles", "price1InCent",
                "ALTER TABLE DrinkArticles ADD COLUMN price1InCent INTEGER DEFAULT 0");
            updater.EnsureColumn(DbScope.Global, "DrinkArticles", "price2InCent",
                "ALTER TABLE DrinkArticles ADD COLUMN price2InCent INTEGER DEFAULT 0");
            updater.EnsureColumn(DbScope.Global, "DrinkArticles", "price3InCent",
                "ALTER TABLE DrinkArticles ADD COLUMN price3InCent INTEGER DEFAULT 0");
            updater.EnsureColumn(DbScope.Global, "DrinkArticles", "price4InCent",
                "ALTER TABLE DrinkArticles ADD COLUMN price4InCent INTEGER DEFAULT 0");

            // ── Scales: neue Spalte info ──────────────────────────────────
            updater.EnsureColumn(DbScope.Module, "Scales", "info",
                "ALTER TABLE Scales ADD COLUMN info STRING DEFAULT NULL");

            // ── KegSwitchers: neue Tabelle ────────────────────────────────
            updater.EnsureTable(DbScope.Module, "KegSwitchers",
                "CREATE TABLE KegSwitchers (id INTEGER NOT NULL, canNodeId INTEGER NOT NULL, name TEXT, feedLines INTEGER NOT NULL, maxAllowedActiveKegs INTEGER NOT NULL, pressureSensorSwitchingThreshold INTEGER NOT NULL, pressureBuildUpMaxWaitTimeSeconds10 INTEGER NOT NULL, waitAfterEmptySeconds10 INTEGER NOT NULL, maxVentAttempts INTEGER NOT NULL, maxVentTimeSeconds10 INTEGER NOT NULL, ventAttemptPauseSeconds10 INTEGER NOT NULL, ventTimeReductionSecondsPerHour INTEGER NOT NULL, automaticPostVents INTEGER NOT NULL, postVentTimeSeconds10 INTEGER NOT NULL, postVentPauseSeconds10 INTEGER NOT NULL, waterRinseDurationSeconds INTEGER NOT NULL, waterRinseWaitTimeSeconds INTEGER NOT NULL, additionalValvesFunction INTEGER NOT NULL, PRIMARY KEY(id AUTOINCREMENT), FOREIGN KEY(canNodeId) REFERENCES CanNodes(id));");

            // This runs after all schema changes. It reads SelfservicePoints and the global
            // SelfserviceRemotePoints table, neither of which Update alters.
            MigratePointTypeFromParameters();
            // This compacts only the global configuration database, after all module migrations
            // have finished.
            updater.VacuumConfigGlobal();
        }

        // ── Migration: Servicetyp in das parameters-JSON der SelfservicePoints einbetten ──
        // Ohne zugeordneten Remote-Point gilt ServicePointType.SCANNER, sonst der
        // Default-Servicetyp via MuxSelfServiceRemotePoint.GetDefaultPointType.
        // Die Logik selbst lebt in SelfservicePointParameter.EmbedPointType.
        private void MigratePointTypeFromParameters()
        {
            // id → SelfserviceRemotePointEnum aus der Referenztabelle (einmalig lesen)
            Dictionary<int, SelfserviceRemotePointEnum> remotePointServiceTypes = ReadRemotePointServiceTypes();

            // Each module is migrated on its own connection inside its own try. A failure in one
            // module is logged, and the loop moves on to the next module.
            foreach (ObsaTraModule module in DataLoaderFactory.Instance.GetModuls())
            {
                LogWriter.Instance.Log(MessageType.INFO,
                    $"DataLoader65 PointType-Migration in {module.FileName}");

                // Module databases are opened from the temp folder by file name, with the module
                // number passed to OpenFinalizers.
                string filePath = Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), module.FileName);
                // With a using declaration, the connection is disposed at the end of each loop
                // iteration.
                using var conn = DBUtilities.OpenFinalizers(filePath, module.Number).SQLiteConnection;
                try
                {
                    // Alle Rows zuerst einlesen
                    var rows = new List<Tuple<int, string?, int?>>();
                    // All rows are read into memory before any update. The reader is then closed
                    // before UPDATE statements run against the same table on the same connection.
                    using (var selectCmd = new SQLiteCommand(
                               "SELECT id, parameters, remoteSelfservicePoint FROM SelfservicePoints",
                               conn))
                    {
                        using SQLiteDataReader reader = selectCmd.ExecuteReader();
                        // Column ordinals are looked up once, before the read loop.
                        int idxId = reader.GetOrdinal("id");
                        int idxParams = reader.GetOrdinal("parameters");
                        int idxRemote = reader.GetOrdinal("remoteSelfservicePoint");
                        while (reader.Read())
                        {
                            int id = reader.GetInt32(idxId);
                            // A NULL parameters column stays null and is passed as null to
                            // ContainsPointType and EmbedPointType.
                            string? parameters = reader.IsDBNull(idxParams)
                                ? null
                                : reader.GetString(idxParams);
                            // A NULL remoteSelfservicePoint becomes a null int? and leads to the
                            // SCANNER default below.
                            int? remoteId = reader.IsDBNull(idxRemote)
                                ? (int?)null
                                : reader.GetInt32(idxRemote);
                            rows.Add(Tuple.Create(id, parameters, remoteId));
                        }
                    }

                    // Idempotent: Parameter, die bereits einen PointType enthalten, bleiben.
                    int migrated = 0;
                    foreach (Tuple<int, string?, int?> row in rows)
                    {
                        int rowId = row.Item1;
                        string? parameters = row.Item2;
                        int? rowRemoteServicePointId = row.Item3;

                        // Nur Eintraege ohne PointType migrieren, kein erneutes Anhaengen
                        if (SelfservicePointParameter.ContainsPointType(parameters))
                            continue;

                        // SCANNER is kept when the row has no remote id, or when its id is missing
                        // from the global lookup. For example, remote 7 with a global row 7 uses
                        // GetDefaultPointType of that row's type. A remote id of 9 with no global
                        // row 9 stays SCANNER.
                        ServicePointType pointType = ServicePointType.SCANNER; // Default
                        if (rowRemoteServicePointId.HasValue
                            && remotePointServiceTypes.TryGetValue(
                                rowRemoteServicePointId.Value, out SelfserviceRemotePointEnum remotePoint))
                        {
                            pointType = MuxSelfServiceRemotePoint.GetDefaultPointType(remotePoint);
                        }

                        // The result is typed string?, so a null result is possible; the parameter
                        // assignment below writes it as DBNull.
                        string? newJson = SelfservicePointParameter.EmbedPointType(parameters, pointType);

                        // One parameterised UPDATE is created and disposed per migrated row, keyed
                        // by the row id read earlier.
                        using var updateCmd = new SQLiteCommand(
                            "UPDATE SelfservicePoints SET parameters = :parameters WHERE id = :id",
                            conn);
                        // The `?? DBNull.Value` is needed because ADO.NET parameters express SQL
                        // NULL as DBNull, not as a C# null.
                        updateCmd.Parameters.Add("parameters", System.Data.DbType.String).Value = (object?)newJson ?? DBNull.Value;
                        updateCmd.Parameters.Add("id", System.Data.DbType.Int32).Value = rowId;
                        updateCmd.ExecuteNonQuery();

                        // Only rows that were actually rewritten are counted. With 5 rows, 2 of
                        // which already contain a type, the log reports "3 von 5".
                        migrated++;
                    }

                    LogWriter.Instance.Log(MessageType.INFO,
                        $"DataLoader65 PointType-Migration abgeschlossen für {module.FileName} ({migrated} von {rows.Count} Rows)");
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, at ERROR_SERIOUS. Update itself gets
                    // no signal that this module failed.
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS,
                        $"DataLoader65 PointType-Migration fehlgeschlagen in {module.FileName}: {ex.Message}");
                }
            }
        }

        // Kleine Referenztabelle SelfserviceRemotePoints einmalig lesen (id → Typ).
        private Dictionary<int, SelfserviceRemotePointEnum> ReadRemotePointServiceTypes()
        {
            // Keys are SelfserviceRemotePoints ids, and values are their type column cast to the
            // enum.
            var result = new Dictionary<int, SelfserviceRemotePointEnum>();

            // This read runs before the per-module loop and outside its try. An exception here
            // therefore leaves Update before any module is migrated and before the vacuum. Module
            // number 0 is passed for the global file.
            string filePath = Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), "ConfigGlobal.sqlite");
            using var conn = DBUtilities.OpenFinalizers(filePath, 0).SQLiteConnection;

            using SQLiteCommand cmd = new SQLiteCommand(
                             "SELECT id, type FROM SelfserviceRemotePoints", conn);
            using SQLiteDataReader reader = cmd.ExecuteReader();
            int idxRowId = reader.GetOrdinal("id");
            int idxType = reader.GetOrdinal("type");
            while (reader.Read())
            {
                int rowId = reader.GetInt32(idxRowId);
                // The type integer is cast to the enum without a range check. Because the indexer
                // is used, a repeated id keeps the last value read.
                result[rowId] = (SelfserviceRemotePointEnum)reader.GetInt32(idxType);
            }

            return result;
        }

        // TapLayout
        public override TapLayoutCtl GetTapLayoutCtl()
        {
            // The field is set before DatenEinlesen and the wiring calls. A nested call back into
            // this getter during setup therefore returns the partly built instance instead of
            // building a second one.
            if (tapLayoutsCtl == null)
            {
                // The version 65 tap layout factory is used. After loading, the layout is linked
                // to the empty indicator, flow counter, tap pool, valve and drink article
                // reservoirs; each getter builds its controller if needed. GetTapPoolCtl is called
                // with null.
                TapLayoutFactory_65 fac = new TapLayoutFactory_65();
                TapLayoutReservoir rs = new TapLayoutReservoir(GetModuleNumbers());
                tapLayoutsCtl = new TapLayoutCtl(fac, rs);
                DatenEinlesen(fac, tapLayoutsCtl, GetModuleConnections());
                tapLayoutsCtl.SetEmptyIndicator(GetEmptyIndicatorCtl().GetReservoir());
                tapLayoutsCtl.SetFlowCounter(GetFlowCounterCtl().GetReservoir());
                tapLayoutsCtl.SetTapPool(GetTapPoolCtl(null).GetReservoir());
                tapLayoutsCtl.SetValves(GetValveCtl().GetReservoir());
                tapLayoutsCtl.SetMixArticles(GetDrinkArticleCtl().GetReservoir());
            }
            return tapLayoutsCtl;
        }
        // GlobalArticle
        public override GlobalArticleCtl GetGlobalArticleCtl()
        {
            if (globalArticleCtl == null)
            {
                GlobalArticleFactory fac = new GlobalArticleFactory();
                GlobalArticleReservoir rs = new GlobalArticleReservoir();
                globalArticleCtl = new GlobalArticleCtl(fac, rs);
                // Global articles load from the CONFIG_GLOBAL connection only. The reservoir is
                // created without module numbers, unlike the module-scoped controllers.
                DatenEinlesen(fac, globalArticleCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return globalArticleCtl;
        }
        // HappyHour
        public override HappyHourCtl GetHappyHourCtl()
        {
            if (happyHourCtl == null)
            {
                HappyHourFactory fac = new HappyHourFactory();
                HappyHourReservoir rs = new HappyHourReservoir();
                happyHourCtl = new HappyHourCtl(fac, rs);
                DatenEinlesen(fac, happyHourCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
                // Happy hours load from the global configuration and are then linked to the user
                // group reservoir.
                happyHourCtl.SetUserGroups(GetUserGroupCtl().GetReservoir());
            }
            return happyHourCtl;
        }

        // KegSwitcher
        public override KegSwitcherCtl GetKegSwitcherCtl()
        {
            if (kegSwitcherCtl == null)
            {
                KegSwitcherFactory fac = new KegSwitcherFactory();
                // Keg switchers are module-scoped: the reservoir gets the module numbers and rows
                // come from every module connection.
                KegSwitcherReservoir rs = new KegSwitcherReservoir(GetModuleNumbers());
                kegSwitcherCtl = new KegSwitcherCtl(fac, rs);
                DatenEinlesen( fac, kegSwitcherCtl, GetModuleConnections());
                // The CanNodes reservoir is wired in to match the canNodeId foreign key in the
                // KegSwitchers table created by Update.
                kegSwitcherCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
            }
            return kegSwitcherCtl;
        }

        //Emptyindication
        public override EmptyIndicatorCtl GetEmptyIndicatorCtl()
        {
            if (emptyIndicatorsCtl == null)
            {
                // The _65 factory is held in a variable of the base factory type. It belongs to
                // the table that gained signalingValveId in Update.
                EmptyIndicatorFactory fac = new EmptyIndicatorFactory_65();
                EmptyIndicatorReservoir rs = new EmptyIndicatorReservoir(GetModuleNumbers());
                emptyIndicatorsCtl = new EmptyIndicatorCtl(fac, rs);
                DatenEinlesen(fac, emptyIndicatorsCtl, GetModuleConnections());
                emptyIndicatorsCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
                emptyIndicatorsCtl.SetSignalingValve(GetValveCtl().GetReservoir());
            }
            return emptyIndicatorsCtl;
        }

        //CanSensors
        public override CanSensorCtl GetCanSensorCtl()
        {
            if (canSensorsCtl == null)
            {
                // CanSensors gained warn and error valve columns in this version, so both setters
                // below receive the same valve reservoir.
                CanSensorFactory fac = new CanSensorFactory_65();
                CanSensorReservoir rs = new CanSensorReservoir(GetModuleNumbers());
                canSensorsCtl = new CanSensorCtl(fac, rs);
                DatenEinlesen(fac, canSensorsCtl, GetModuleConnections());
                canSensorsCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
                canSensorsCtl.SetWarnSignValve(GetValveCtl().GetReservoir());
                canSensorsCtl.SetErrorSignValve(GetValveCtl().GetReservoir());
            }
            return canSensorsCtl;
        }

        //CanFailureInput
        public override CanFailureInputCtl GetCanFailureInputCtl()
        {
            if (canFailureInputCtl == null)
            {
                // This follows the same pattern as empty indicators: the _65 factory, CanNodes
                // wiring, then the signaling valve reservoir.
                CanFailureInputFactory fac = new CanFailureInputFactory_65();
                CanFailureInputReservoir rs = new CanFailureInputReservoir(GetModuleNumbers());
                canFailureInputCtl = new CanFailureInputCtl(fac, rs);
                DatenEinlesen(fac, canFailureInputCtl, GetModuleConnections());
                canFailureInputCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
                canFailureInputCtl.SetSignalingValve(GetValveCtl().GetReservoir());
            }
            return canFailureInputCtl;
        }

        //TiltingStation
        public override TiltingStationCtl GetTiltingStationCtl()
        {
            if (tiltingStationCtl == null)
            {
                TiltingStationFactory fac = new TiltingStationFactory_65();
                TiltingStationReservoir rs = new TiltingStationReservoir(GetModuleNumbers());
                // The field is assigned before GetTiltingKeyCtl is called below. When that getter
                // calls back into GetTiltingStationCtl, it gets this cached instance, so the two
                // do not recurse forever.
                tiltingStationCtl = new TiltingStationCtl(fac, rs);
                DatenEinlesen(fac, tiltingStationCtl, GetModuleConnections());
                tiltingStationCtl.SetValve(GetValveCtl().GetReservoir());
                // The same valve reservoir serves both the regular valve and the descentValveIndex
                // column added by Update.
                tiltingStationCtl.SetDecentValve(GetValveCtl().GetReservoir());
                // Building a station always ensures the tilting keys exist too. The returned key
                // controller is not needed here.
                GetTiltingKeyCtl(); // Initialisierung der Kipptasten
            }
            return tiltingStationCtl;
        }

        //TiltingKey
        public override TiltingKeyCtl GetTiltingKeyCtl()
        {
            if (tiltingKeyCtl == null)
            {
                TiltingKeyFactory fac = new TiltingKeyFactory_65();
                TiltingKeyReservoir rs = new TiltingKeyReservoir(GetModuleNumbers());
                tiltingKeyCtl = new TiltingKeyCtl(fac, rs);
                DatenEinlesen(fac, tiltingKeyCtl, GetModuleConnections());
                // GetKeyCtl is called with null, and its reservoir lets tilting keys resolve their
                // key references.
                tiltingKeyCtl.SetKey(GetKeyCtl(null).GetReservoir());
                tiltingKeyCtl.SetTiltingStation(GetTiltingStationCtl().GetReservoir());
            }
            return tiltingKeyCtl;
        }
    }
}
