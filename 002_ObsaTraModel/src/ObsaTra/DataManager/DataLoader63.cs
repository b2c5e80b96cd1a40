/*
 * Brings the configuration database schema to version 63 and builds the controllers whose data
 * appeared or changed at that version. Update runs a fixed sequence of schema steps, each given a
 * scope (Module or Global), a table or column name and the SQL to apply. The seeded sensor
 * templates carry four raw-to-physical calibration pairs each, for example KTY-81 maps raw 0,
 * 1000, 1500 and 2000 to -100, 0, 50 and 100 °C. Each Get...Ctl override creates its controller
 * lazily: it makes a factory and a reservoir, stores the controller in an inherited field, reads
 * rows through DatenEinlesen from the module or global connection, then links reservoirs of other
 * controllers. Getters not overridden here come from DataLoader62.
 */
using System;
using System.Collections.Generic;

using ObsaTra.Model;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.DataManager
{
    /// <summary>
    /// Only Update and the getters below differ from the version 62 loader; every other member is
    /// inherited unchanged.
    /// </summary>
    public class DataLoader63 : DataLoader62
    {
        public DataLoader63()
        {
            // Records the schema version this loader matches; DataLoader64 sets its own version in
            // the same way.
            SetDbVersion("63.0.0");
        }
        #region Update DB
        public override void Update()
        {
            // Steps run in source order, and the last two depend on it: DefaultUsers is filled by
            // copying type, lockIndex and defaultUserId out of Locks, so it must run before Locks
            // is rebuilt without defaultUserId, otherwise that SELECT would find no such column.
            // The rebuild copies the remaining five columns into Locks_dg_tmp, drops Locks and
            // renames the copy back.
            DBUpdate updater = new DBUpdate();
            // parameters in SelfservicePoints
            updater.EnsureColumn(DbScope.Module, "SelfservicePoints", "parameters",
                "ALTER TABLE SelfservicePoints ADD COLUMN parameters TEXT");
            // parameters in Scanners
            updater.EnsureColumn(DbScope.Module, "Scanners", "parameters",
                "ALTER TABLE Scanners ADD COLUMN parameters TEXT");
            // description field in SelfserviceRemotePoints
            updater.EnsureColumn(DbScope.Global, "SelfserviceRemotePoints", "description",
                "ALTER TABLE SelfserviceRemotePoints ADD COLUMN description TEXT");
            // neu fuer empty indicators
            // leitung = share
            updater.EnsureColumn(DbScope.Module, "EmptyIndicators", "share",
                "ALTER TABLE EmptyIndicators ADD COLUMN share TEXT DEFAULT NULL");
            // type = temp or flow
            updater.EnsureColumn(DbScope.Module, "EmptyIndicators", "type",
                "ALTER TABLE EmptyIndicators ADD COLUMN type INTEGER NOT NULL DEFAULT 0");
            // mode = emptying mode
            updater.EnsureColumn(DbScope.Module, "EmptyIndicators", "mode",
                "ALTER TABLE EmptyIndicators ADD COLUMN mode INTEGER NOT NULL DEFAULT 0");
            // minAmount in MilliLiter
            updater.EnsureColumn(DbScope.Module, "EmptyIndicators", "minAmountMl",
                "ALTER TABLE EmptyIndicators ADD COLUMN minAmountMl INTEGER NOT NULL DEFAULT 0");
            // neu fuer CanFailureInput
            updater.EnsureColumn(DbScope.Module, "CanFailureInputs", "delaySeconds",
                "ALTER TABLE CanFailureInputs ADD COLUMN delaySeconds INTEGER NOT NULL DEFAULT 0");
            // Unlike the NOT NULL columns, share may stay null, so existing rows carry no share
            // value.
            updater.EnsureColumn(DbScope.Module, "CanFailureInputs", "share",
                "ALTER TABLE CanFailureInputs ADD COLUMN share TEXT DEFAULT NULL");
            // beepEnabled and the hysteresis column below are NOT NULL, which SQLite only allows
            // in ALTER TABLE ADD COLUMN with a non-null default, so existing Module rows get 1 and
            // existing CanSensors rows get 1.0.
            updater.EnsureColumn(DbScope.Module, "Module", "beepEnabled", 
                "ALTER TABLE Module ADD COLUMN beepEnabled BOOL NOT NULL DEFAULT 1");
            // hysteresis for CanSensors
            updater.EnsureColumn(DbScope.Module, "CanSensors", "hysteresis",
                "ALTER TABLE CanSensors ADD COLUMN hysteresis REAL NOT NULL DEFAULT 1.0");

            // new TiltingStation
            updater.EnsureTable(DbScope.Module, "TiltingStation",
                "CREATE TABLE TiltingStation (" +
                  "id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, " +
                  "description TEXT, " +
                  "state INTEGER NOT NULL, " +
                  "valveIndex INTEGER NOT NULL, " +
                  "startDelayMs INTEGER NOT NULL, " +
                  "deactivationPercent INTEGER NOT NULL);");

            // new TiltingKeys
            updater.EnsureTable(DbScope.Module, "TiltingKeys",
                "CREATE TABLE TiltingKeys (" +
                  "keyId INTEGER PRIMARY KEY NOT NULL, " +
                  "stationId INTEGER NOT NULL, " +
                  "deactivationMl INTEGER, " +
                  "FOREIGN KEY(keyId) REFERENCES Keys(id));");

            // new CanSensorTemplates
            updater.EnsureTable(DbScope.Global, "CanSensorTemplates",
                "CREATE TABLE CanSensorTemplates (" +
                    "id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, " +
                    "type INTEGER NOT NULL DEFAULT 11, " +
                    "name TEXT NOT NULL, " +
                    "description TEXT NOT NULL, " +
                    "unit TEXT NOT NULL DEFAULT '°C', " +
                    "format INTEGER NOT NULL DEFAULT 0, " +
                    "calPoint1Raw INTEGER NOT NULL DEFAULT 0, " +
                    "calPoint1Phys REAL NOT NULL DEFAULT -100.0, " +
                    "calPoint2Raw INTEGER NOT NULL DEFAULT 1000, " +
                    "calPoint2Phys REAL NOT NULL DEFAULT 0.0, " +
                    "calPoint3Raw INTEGER NOT NULL DEFAULT 1500, " +
                    "calPoint3Phys REAL NOT NULL DEFAULT 50.0, " +
                    "calPoint4Raw INTEGER NOT NULL DEFAULT 2000, " +
                    "calPoint4Phys REAL NOT NULL DEFAULT 100.0, " +
                    "hysteresis REAL NOT NULL DEFAULT 1.0, " +
                    "selectable INTEGER NOT NULL DEFAULT 0); " +

                "INSERT INTO CanSensorTemplates (type, name, description, unit, format, calPoint1Raw, calPoint1Phys, calPoint2Raw, calPoint2Phys, calPoint3Raw, calPoint3Phys, calPoint4Raw, calPoint4Phys, hysteresis, selectable) VALUES " +
                    "(10, 'Unbekannt',                     ' ',                      '°C',  0,  0,   -100,    1000,      0,   1500,     50,   2000,    100,  1,   0), " +
                    "(11, 'KTY-81',                        ' ',                      '°C',  0,  0,   -100,    1000,      0,   1500,     50,   2000,    100,  1,   1), " +
                    "(12, 'NTC-1k',                        ' ',                      '°C',  0,  0,   -100,    1000,      0,   1500,     50,   2000,    100,  1,   1), " +
                    "(13, 'NTC-1k8',                       ' ',                      '°C',  0,  0,   -100,    1000,      0,   1500,     50,   2000,    100,  5,   1), " +
                    "(20, 'Unbekannt',                     ' ',                     'bar',  3,  0,      0,    1000,    2.5,   1500,   3.75,   2000,      5,  0.01, 0), " +
                    "(21, 'Hygiene-Sensor 0…5 bar',        'absolut',               'bar',  3,  0,      0,    1000,      2,   1500,      3,   2000,      5,  0.01, 1), " +
                    "(22, 'HUBA 505 0…4 bar',              'relativ',               'bar',  3,  0,      0,    1000,    2.5,   1500,   3.75,   2000,      5,  0.01, 1), " +
                    "(23, 'HUBA 505 0…12 bar',             'absolut',               'bar',  3,  0,      0,    1000,      6,   1500,      9,   2000,     12,  0.01, 1);");

            // neu fuer DefaultUser
            updater.EnsureTable(DbScope.Module, "DefaultUsers",
                "CREATE TABLE DefaultUsers (type INTEGER NOT NULL, lockIndex INTEGER NOT NULL, userId INTEGER, timeEnabled INTEGER NOT NULL);" +
                    "INSERT INTO `DefaultUsers` (`type`, `lockIndex`, `userId`, `timeEnabled`) SELECT `type`, `lockIndex`, `defaultUserId`, 0 FROM `Locks`;");

            // defaultUserId in Locks entfernen
            updater.EnsureColumnRemoved(DbScope.Module, "Locks", "defaultUserId", 
                "CREATE TABLE Locks_dg_tmp (type INTEGER NOT NULL, lockIndex INTEGER NOT NULL, lockGroup INTEGER, announceToIp TEXT, showInverted BOOL NOT NULL DEFAULT 0, PRIMARY KEY(type, lockIndex));" +
                    "INSERT INTO `Locks_dg_tmp` (`type`, `lockIndex`, `lockGroup`, `announceToIp`, `showInverted`) SELECT `type`, `lockIndex`, `lockGroup`, `announceToIp`, `showInverted` FROM `Locks`;" +
                    "DROP TABLE `Locks`;" +
                    "ALTER TABLE `Locks_dg_tmp` RENAME TO `Locks`;");

            // Runs after every schema step above, including the Locks rebuild.
            updater.VacuumConfigGlobal();
        }

        #endregion Update DB

        #region Controller, Factory, Reservoir
        [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. " +
                  "Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. " +
                  "Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
        // GetCanTempSensorCtl() liefert ab DB-Version 63 null, da CanTempSensors
        // ab dieser Version durch CanSensors ersetzt ist.
        public override CanTempSensorCtl GetCanTempSensorCtl()
        {
            // Any caller that dereferences this result without a null check fails from version 63
            // on.
            return null;
        }
        // neu CanSensor Controller
        public override CanSensorCtl GetCanSensorCtl()
        {
            // Lazy creation: the first call builds and fills the controller, later calls return
            // the cached instance while the field stays set.
            if (canSensorsCtl == null)
            {
                CanSensorFactory factory = new CanSensorFactory();
                canSensorsCtl = new CanSensorCtl(factory, new CanSensorReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, canSensorsCtl, GetModuleConnections());

                // Runs after DatenEinlesen, so the node reservoir is attached to a controller
                // whose sensor rows are already loaded.
                canSensorsCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
            }
            return canSensorsCtl;
        }
        // neu CanNodeObject Controller
        public override CanNodeObjectCtl GetCanNodeObjectCtl()
        {
            // Same lazy pattern as above, without any link to another controller.
            if (canNodeObjectCtl == null)
            {
                CanNodeObjectFactory factory = new CanNodeObjectFactory();
                canNodeObjectCtl = new CanNodeObjectCtl(factory, new CanNodeObjectReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, canNodeObjectCtl, GetModuleConnections());
            }
            return canNodeObjectCtl;
        }
        // erweitert um Parameter
        public override SelfserviceRemotePointCtl GetSelfserviceRemotePointCtl()
        {
            if (selfserviceRemotePointCtl == null)
            {
                // Remote points are read with the version 62 factory.
                SelfserviceRemotePointFactory factory = new SelfserviceRemotePointFactory_62();
                // Remote points live in the global database, so the reservoir gets the single
                // module number 0 instead of the module list, and rows come from the CONFIG_GLOBAL
                // connection.
                selfserviceRemotePointCtl = new SelfserviceRemotePointCtl(factory, new SelfserviceRemotePointReservoir(new List<Int16>() { 0 }));
                DatenEinlesen(factory, selfserviceRemotePointCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return selfserviceRemotePointCtl;
        }
        // neu SideUpStation Controller
        public override SideUpStationCtl GetSideUpStationCtl()
        {
            if (sideUpStationCtl == null)
            {
                SideUpStationFactory factory = new SideUpStationFactory();
                sideUpStationCtl = new SideUpStationCtl(factory, new SideUpStationReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, sideUpStationCtl, GetModuleConnections());
            }
            return sideUpStationCtl;
        }
        // geaendert: announceToIp hat neue Daten
        public override LockCtl GetLockCtl()
        {
            if (locksCtl == null)
            {
                // Version 63 factory; the Locks table it reads no longer has a defaultUserId
                // column once Update has run.
                LockFactory factory = new LockFactory_63();
                locksCtl = new LockCtl(factory, new LockReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, locksCtl, GetModuleConnections());
            }
            return locksCtl;
        }
        // neu CanSensorTemplate Controller
        public override CanSensorTemplateCtl GetCanSensorTemplateCtl()
        {
            if (canSensorTemplateCtl == null)
            {
                CanSensorTemplateFactory factory = new CanSensorTemplateFactory();
                // Templates are global: the reservoir takes no module numbers and rows come from
                // CONFIG_GLOBAL, the table Update creates with eight seeded rows.
                canSensorTemplateCtl = new CanSensorTemplateCtl(factory, new CanSensorTemplateReservoir());
                DatenEinlesen(factory, canSensorTemplateCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return canSensorTemplateCtl;
        }
        public override DefaultUserCtl GetDefaultUserCtl()
        {
            if (defaultUserCtl == null)
            {
                DefaultUserFactory factory = new DefaultUserFactory();
                defaultUserCtl = new DefaultUserCtl(factory, new DefaultUserReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, defaultUserCtl, GetModuleConnections());

                // Attaches the user controller's reservoir once the DefaultUsers rows are loaded.
                defaultUserCtl.SetUser(GetUserCtl().GetReservoir());
            }
            return defaultUserCtl;
        }

        // neu TiltingStation Controller
        public override ObsaTra.Model.DataCtl.TiltingStationCtl GetTiltingStationCtl()
        {
            // The field is assigned before DatenEinlesen and before GetTiltingKeyCtl, which calls
            // back into this getter; because the field is already set, that nested call returns
            // the cached controller instead of recursing again.
            if (tiltingStationCtl == null)
            {
                TiltingStationFactory i_factory = new TiltingStationFactory();
                tiltingStationCtl = new ObsaTra.Model.DataCtl.TiltingStationCtl(i_factory,
                    new TiltingStationReservoir(GetModuleNumbers()));
                DatenEinlesen(i_factory, tiltingStationCtl, GetModuleConnections());
                
                // Valve and decent valve are both linked from the same valve reservoir.
                tiltingStationCtl.SetValve(GetValveCtl().GetReservoir());
                tiltingStationCtl.SetDecentValve(GetValveCtl().GetReservoir());
                // When keys are built from here, their call back to GetTiltingStationCtl receives
                // this controller, already holding its rows and valve links.
                GetTiltingKeyCtl();  // laden, falls noch nicht vorhanden
            }
            return tiltingStationCtl;
        }
        // neu TiltingKeys Controller
        public override ObsaTra.Model.DataCtl.TiltingKeyCtl GetTiltingKeyCtl()
        {
            // Mirror of the station getter: tiltingKeyCtl is set before GetTiltingStationCtl runs,
            // so if that getter calls back here it receives this controller, whose key and station
            // links are not yet set.
            if (tiltingKeyCtl == null)
            {
                TiltingKeyFactory i_factory = new TiltingKeyFactory();
                tiltingKeyCtl = new ObsaTra.Model.DataCtl.TiltingKeyCtl(i_factory,
                    new TiltingKeyReservoir(GetModuleNumbers()));
                DatenEinlesen(i_factory, tiltingKeyCtl, GetModuleConnections());

                // Links the key reservoir that the keyId foreign key of TiltingKeys refers to;
                // GetKeyCtl is passed null as shown.
                tiltingKeyCtl.SetKey(GetKeyCtl(null).GetReservoir());
                tiltingKeyCtl.SetTiltingStation(GetTiltingStationCtl().GetReservoir());
            }
            return tiltingKeyCtl;
        }

        // CanFailureInputs wird neu im GetCanFailureInputCtl in DataLoader63 erzeugt, 
        // weil sich die Datenstruktur geaendert hat.
        public override CanFailureInputCtl GetCanFailureInputCtl()
        {
            if (canFailureInputCtl == null)
            {
                // Version 63 factory; Update adds delaySeconds and share to CanFailureInputs at
                // this version.
                CanFailureInputFactory factory = new CanFailureInputFactory_63();
                canFailureInputCtl = new CanFailureInputCtl(factory, new CanFailureInputReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, canFailureInputCtl, GetModuleConnections());

                canFailureInputCtl.SetCanNodes(GetCanNodeCtl().GetReservoir());
            }
            return canFailureInputCtl;
        }
        #endregion Controller, Factory, Reservoir
    }
}
