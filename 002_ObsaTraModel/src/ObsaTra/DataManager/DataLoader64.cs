/*
 * Moves the schema to version 64 by adding the TapStartVenting table and a drinkTemperatureDegrees
 * column, and builds the two controllers that read them. Both getters follow the lazy pattern of
 * DataLoader63: create once, read rows from the module connections, then attach reservoirs from
 * other controllers.
 */
using ObsaTra.Model;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.DataManager
{
    public class DataLoader64 : DataLoader63
    {
        public DataLoader64()
        {
            SetDbVersion("64.0.0");
        }
        #region Update DB
        public override void Update()
        {
            // A fresh updater per call; TapStartVenting allows at most one row per
            // emptyIndicatorId and per ventingValveId through its UNIQUE constraints.
            DBUpdate updater = new DBUpdate();
            // new TapStartVenting
            updater.EnsureTable(DbScope.Module, "TapStartVenting",
                "CREATE TABLE TapStartVenting (" +
                    "id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, " +
                    "description TEXT NOT NULL, " +
                    "emptyIndicatorId INTEGER NOT NULL, " +
                    "ventingValveId INTEGER NOT NULL, " +
                    "waterFlushingValveId INTEGER NOT NULL, " +
                    "ventingMaxNumber INTEGER NOT NULL, " +
                    "ventingTimeMsec INTEGER NOT NULL, " +
                    "ventingPauseMsec INTEGER NOT NULL, " +
                    "postVentingNumber INTEGER NOT NULL, " +
                    "postVentingTimeMsec     INTEGER NOT NULL, " +
                    "postVentingPauseMsec INTEGER NOT NULL, " +
                    "waterFlushingTimeMsec INTEGER NOT NULL, " +
                    "waterFlushingDelayMsec INTEGER NOT NULL, " +
                    "UNIQUE(emptyIndicatorId), " +
                    "UNIQUE(ventingValveId));");

            // attribute drinkTemperatureDegrees added in PressureController
            updater.EnsureColumn(DbScope.Module, "PressureControllers", "drinkTemperatureDegrees",
                "ALTER TABLE PressureControllers ADD COLUMN drinkTemperatureDegrees REAL NOT NULL DEFAULT 10.0");

            // Called after both schema steps, as in the version 63 Update.
            updater.VacuumConfigGlobal();
        }
        #endregion Update DB

        #region Controller, Factory, Reservoir
        public override TapStartVentingCtl GetTapStartVentingCtl()
        {
            // Built once; after reading, it links the empty indicator reservoir and the valve
            // reservoir twice, once for the venting valve and once for the water flushing valve,
            // matching the three id columns of TapStartVenting.
            if (tapStartVentingCtl == null)
            {
                TapStartVentingFactory factory = new TapStartVentingFactory();
                tapStartVentingCtl = new TapStartVentingCtl(factory,
                    new TapStartVentingReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, tapStartVentingCtl, GetModuleConnections());
            
                tapStartVentingCtl.SetEmptyIndicator(GetEmptyIndicatorCtl().GetReservoir());
                tapStartVentingCtl.SetVentingValve(GetValveCtl().GetReservoir());
                tapStartVentingCtl.SetWaterFlushingValve(GetValveCtl().GetReservoir());
            }
            return tapStartVentingCtl;
        }
        public override PressureControllerCtl GetPressureControllerCtl()
        {
            if (pressureControllerCtl == null)
            {
                PressureControllerFactory factory = new PressureControllerFactory();
                pressureControllerCtl = new PressureControllerCtl(factory,
                    new PressureControllerReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, pressureControllerCtl, GetModuleConnections());
            
                // Sensors come from the CanSensor controller that replaced CanTempSensor at
                // version 63; SetValves takes no reservoir argument, unlike the other links.
                pressureControllerCtl.SetSensors(GetCanSensorCtl().GetReservoir());
                pressureControllerCtl.SetEmptyIndicator(GetEmptyIndicatorCtl().GetReservoir());
                pressureControllerCtl.SetValves();
            }
            return pressureControllerCtl;
        }
        #endregion Controller, Factory, Reservoir
    }
}
