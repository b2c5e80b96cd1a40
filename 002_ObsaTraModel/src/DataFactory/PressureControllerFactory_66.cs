/*
 * Maps rows of the pressure-controller table to PressureController objects and writes them back,
 * always through the CONFIG_MODULE connection of the product's own module. Reading copies each
 * scalar column into a property and then attaches the linked pressure sensor, temperature sensor
 * and empty indicator, which are built from their stored ids. UpdateData builds an UPDATE through
 * SqlCommandGenerator, using the caller's DBKey as the row selector. AddData issues a hand-written
 * INSERT and, once it succeeds, reads the new row's id back into the object. The table name and
 * select text are not set here, so they come from the base PressureControllerFactory.
 */
#nullable enable

using ObsaTra.Model.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory {
    /// <summary>
    /// Overrides only reading, updating and inserting. Deletion, the table name and the select text
    /// stay with the base PressureControllerFactory.
    /// </summary>
    public class PressureControllerFactory_66 : Model.DataFactory.PressureControllerFactory {
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader) {
            // Reader column names are upper case here, but lower case in the write methods. The
            // TYPE integer is cast straight to PressureControllerTypeEnum, and C# does not
            // range-check such casts, so an unknown stored value becomes an unnamed enum value
            // rather than an error.
            var pressureController = new PressureController(moduleNr) {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
                Type = (PressureControllerTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE"),
                SaturationPress1Degrees = GetInt32FieldValue(sQLiteDataReader, "SATURATIONPRESS1DEGREES"),
                SaturationPress1Mbar = GetInt32FieldValue(sQLiteDataReader, "SATURATIONPRESS1MBAR"),
                SaturationPress2Degrees = GetInt32FieldValue(sQLiteDataReader, "SATURATIONPRESS2DEGREES"),
                SaturationPress2Mbar = GetInt32FieldValue(sQLiteDataReader, "SATURATIONPRESS2MBAR"),
                OverPressStandbyMbar = GetInt32FieldValue(sQLiteDataReader, "OVERPRESSSTANDBYMBAR"),
                OverPressIdleMbar = GetInt32FieldValue(sQLiteDataReader, "OVERPRESSIDLEMBAR"),
                OverPressLowMbar = GetInt32FieldValue(sQLiteDataReader, "OVERPRESSLOWMBAR"),
                OverPressHighMbar = GetInt32FieldValue(sQLiteDataReader, "OVERPRESSHIGHMBAR"),
                HighFlowMl = GetInt32FieldValue(sQLiteDataReader, "HIGHFLOWML"),
                RunTimePressIncrMbar = GetInt32FieldValue(sQLiteDataReader, "RUNTIMEPRESSINCRMBAR"),
                RunTimePressMaxMbar = GetInt32FieldValue(sQLiteDataReader, "RUNTIMEPRESSMAXMBAR"),
                DrinkTemperatureDegrees = GetDoubleFieldValue(sQLiteDataReader, "DRINKTEMPERATUREDEGREES"),
            };

            // Both sensors are created from the module number and the stored id only. The row
            // supplies no other sensor data.
            pressureController.SetPressureSensor(new CanSensor(moduleNr, GetInt32FieldValue(sQLiteDataReader, "PRESSURESENSORID")));
            pressureController.SetTempSensor(new CanSensor(moduleNr, GetInt32FieldValue(sQLiteDataReader, "TEMPERATURESENSORID")));
            // Unlike the sensors, the empty indicator is built through
            // DBUtilities.CreateSmartProduct, keyed by module and EMPTYINDICATORID. If the
            // returned object is not null and not an EmptyIndicator, the explicit cast throws
            // InvalidCastException.
            pressureController.SetEmptyIndicatorTap((EmptyIndicator)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "EMPTYINDICATORID")), typeof(EmptyIndicator)));

            return pressureController;
        }

        /// <summary>
        /// The row is chosen by dbKey.Key1, not by the controller's own Id, so the caller decides
        /// which stored row is overwritten. The return value is the affected-row count, where 0
        /// means no row had that id.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey) {
            var result = -1;
            var pressureController = (PressureController)smartProduct;
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                var scmd = new SqlCommandGenerator(cmd, sqlTableName);
                // The true argument is the usedAsWhere flag that other factories pass by name. It
                // makes id the WHERE condition instead of a column being set.
                scmd.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                scmd.AddParameterString("description", pressureController.Description);
                // Linked objects are stored by the Key1 value that GetIntOrNullKey1 takes from
                // them, matching the three *ID columns that NewSmartProduct reads back.
                scmd.AddParameterInt32("pressureSensorId", DBUtilities.GetIntOrNullKey1(pressureController.PressureSensor));
                scmd.AddParameterInt32("temperatureSensorId", DBUtilities.GetIntOrNullKey1(pressureController.TemperatureSensor));
                scmd.AddParameterInt32("emptyIndicatorId", DBUtilities.GetIntOrNullKey1(pressureController.EmptyIndicatorTap));
                // The enum is stored as its integer value, the reverse of the cast in
                // NewSmartProduct.
                scmd.AddParameterInt32("type", (int)pressureController.Type);
                scmd.AddParameterInt32("saturationPress1Degrees", pressureController.SaturationPress1Degrees);
                scmd.AddParameterInt32("saturationPress1Mbar", pressureController.SaturationPress1Mbar);
                scmd.AddParameterInt32("saturationPress2Degrees", pressureController.SaturationPress2Degrees);
                scmd.AddParameterInt32("saturationPress2Mbar", pressureController.SaturationPress2Mbar);
                scmd.AddParameterInt32("overPressStandbyMbar", pressureController.OverPressStandbyMbar);
                scmd.AddParameterInt32("overPressIdleMbar", pressureController.OverPressIdleMbar);
                scmd.AddParameterInt32("overPressLowMbar", pressureController.OverPressLowMbar);
                scmd.AddParameterInt32("overPressHighMbar", pressureController.OverPressHighMbar);
                scmd.AddParameterInt32("highFlowMl", pressureController.HighFlowMl);
                scmd.AddParameterInt32("runTimePressIncrMbar", pressureController.RunTimePressIncrMbar);
                scmd.AddParameterInt32("runTimePressMaxMbar", pressureController.RunTimePressMaxMbar);
                // This is the only floating-point column, written as a double to match
                // GetDoubleFieldValue on read.
                scmd.AddParameterDouble("drinkTemperatureDegrees", pressureController.DrinkTemperatureDegrees);

                result = scmd.GetUpdateCommand().ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Inserts a new row. Id is left out of the column list, so the database assigns it, and it
        /// is copied back into the object afterwards.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct) {
            var result = -1;
            var pressureController = (PressureController)smartProduct;
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                // Parameters use the ':' prefix and are bound by name, so the order of the
                // Parameters.Add calls below does not have to match the column list. Every :name
                // in the text must still be added exactly once.
                cmd.CommandText = $"INSERT INTO {sqlTableName} (description, pressureSensorId, temperatureSensorId, emptyIndicatorId, type, saturationPress1Degrees, saturationPress1Mbar, saturationPress2Degrees, saturationPress2Mbar, overPressStandbyMbar, overPressIdleMbar, overPressLowMbar, overPressHighMbar, highFlowMl, runTimePressIncrMbar, runTimePressMaxMbar, drinkTemperatureDegrees) VALUES (:description, :pressureSensorId, :temperatureSensorId, :emptyIndicatorId, :type, :saturationPress1Degrees, :saturationPress1Mbar, :saturationPress2Degrees, :saturationPress2Mbar, :overPressStandbyMbar, :overPressIdleMbar, :overPressLowMbar, :overPressHighMbar, :highFlowMl, :runTimePressIncrMbar, :runTimePressMaxMbar, :drinkTemperatureDegrees)";
                cmd.Parameters.Add("description", System.Data.DbType.String).Value = pressureController.Description;
                // These three reference values must use the same GetIntOrNullKey1 conversion as
                // UpdateData, so inserted and updated rows hold comparable ids.
                cmd.Parameters.Add("pressureSensorId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(pressureController.PressureSensor);
                cmd.Parameters.Add("temperatureSensorId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(pressureController.TemperatureSensor);
                cmd.Parameters.Add("emptyIndicatorId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(pressureController.EmptyIndicatorTap);

                cmd.Parameters.Add("type", System.Data.DbType.Int32).Value = (int)pressureController.Type;
                cmd.Parameters.Add("saturationPress1Degrees", System.Data.DbType.Int32).Value = pressureController.SaturationPress1Degrees;
                cmd.Parameters.Add("saturationPress1Mbar", System.Data.DbType.Int32).Value = pressureController.SaturationPress1Mbar;
                cmd.Parameters.Add("saturationPress2Degrees", System.Data.DbType.Int32).Value = pressureController.SaturationPress2Degrees;
                cmd.Parameters.Add("saturationPress2Mbar", System.Data.DbType.Int32).Value = pressureController.SaturationPress2Mbar;
                cmd.Parameters.Add("overPressStandbyMbar", System.Data.DbType.Int32).Value = pressureController.OverPressStandbyMbar;
                cmd.Parameters.Add("overPressIdleMbar", System.Data.DbType.Int32).Value = pressureController.OverPressIdleMbar;
                cmd.Parameters.Add("overPressLowMbar", System.Data.DbType.Int32).Value = pressureController.OverPressLowMbar;
                cmd.Parameters.Add("overPressHighMbar", System.Data.DbType.Int32).Value = pressureController.OverPressHighMbar;
                cmd.Parameters.Add("highFlowMl", System.Data.DbType.Int32).Value = pressureController.HighFlowMl;
                cmd.Parameters.Add("runTimePressIncrMbar", System.Data.DbType.Int32).Value = pressureController.RunTimePressIncrMbar;
                cmd.Parameters.Add("runTimePressMaxMbar", System.Data.DbType.Int32).Value = pressureController.RunTimePressMaxMbar;
                cmd.Parameters.Add("drinkTemperatureDegrees", System.Data.DbType.Double).Value = pressureController.DrinkTemperatureDegrees;

                // ExecuteNonQuery returns the number of rows inserted, so a successful single-row
                // insert gives 1.
                result = cmd.ExecuteNonQuery();

                // The Id is refreshed only after a result other than -1. It comes from
                // GetIndexOfRow on the id column of the same module database, read in a separate
                // step after the insert.
                if (result != -1) {
                    string columnID = "id";
                    pressureController.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, columnID);
                }
            }

            return result;
        }
    }
}
