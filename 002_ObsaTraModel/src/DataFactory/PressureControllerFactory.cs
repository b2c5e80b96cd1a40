/*
 * Maps rows of the PressureControllers table in a module's CONFIG_MODULE database to
 * PressureController objects. Each row holds a description, saturation and over-pressure settings
 * in mbar and degrees, flow amounts in ml, run-time pressure limits and a drink temperature. A row
 * also references two CanSensor ids and two EmptyIndicator ids. Reading turns these ids into
 * objects, and writing turns the objects back into ids through DBUtilities.GetIntOrNullKey1. The
 * id column is the key: updates take it from the DBKey, deletes from the object, and inserts omit
 * it and read it back. All SQL text is built from sqlTableName.
 */
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    public class PressureControllerFactory : SmartFactory
    {
        public PressureControllerFactory()
        {
            sqlTableName = "PressureControllers";
            // sqlTableName must be assigned first, because the select text is concatenated from it
            // at this point. Changing sqlTableName later would leave the select text unchanged.
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        /// <summary>
        /// Scalar columns are copied in the object initializer. The four reference columns are
        /// resolved afterwards through the setter methods.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // DRINKTEMPERATUREDEGREES is the only column read as a double. DESCRIPTION is read as
            // a string, and every other scalar column as Int32.
            PressureController pressureCtl = new PressureController(moduleNr)
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
                SaturationPress1Degrees = GetInt32FieldValue(sQLiteDataReader, "SATURATIONPRESS1DEGREES"),
                SaturationPress1Mbar = GetInt32FieldValue(sQLiteDataReader, "SATURATIONPRESS1MBAR"),
                SaturationPress2Degrees = GetInt32FieldValue(sQLiteDataReader, "SATURATIONPRESS2DEGREES"),
                SaturationPress2Mbar = GetInt32FieldValue(sQLiteDataReader, "SATURATIONPRESS2MBAR"),
                OverPressStandbyMbar = GetInt32FieldValue(sQLiteDataReader, "OVERPRESSSTANDBYMBAR"),
                OverPressIdleMbar = GetInt32FieldValue(sQLiteDataReader, "OVERPRESSIDLEMBAR"),
                OverPressLowMbar = GetInt32FieldValue(sQLiteDataReader, "OVERPRESSLOWMBAR"),
                OverPressHighMbar = GetInt32FieldValue(sQLiteDataReader, "OVERPRESSHIGHMBAR"),
                StartFlowMl = GetInt32FieldValue(sQLiteDataReader, "STARTFLOWML"),
                HighFlowMl = GetInt32FieldValue(sQLiteDataReader, "HIGHFLOWML"),
                RunTimePressIncrMbar = GetInt32FieldValue(sQLiteDataReader, "RUNTIMEPRESSINCRMBAR"),
                RunTimePressMaxMbar = GetInt32FieldValue(sQLiteDataReader, "RUNTIMEPRESSMAXMBAR"),
                DrinkTemperatureDegrees = GetDoubleFieldValue(sQLiteDataReader, "DRINKTEMPERATUREDEGREES")
            };
            
            // The two sensors are built directly with new, from the module number and the stored
            // id.
            pressureCtl.SetPressureSensor(new CanSensor(moduleNr, GetInt32FieldValue(sQLiteDataReader, "PRESSURESENSORID")));
            pressureCtl.SetTempSensor(new CanSensor(moduleNr, GetInt32FieldValue(sQLiteDataReader, "TEMPERATURESENSORID")));
            // The empty indicators are instead created by DBUtilities.CreateSmartProduct, from a
            // DBKey of module number and stored id plus the EmptyIndicator type. The result is
            // cast to EmptyIndicator, so a non-null product of another type would throw
            // InvalidCastException.
            pressureCtl.SetEmptyIndicatorKeg((EmptyIndicator)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "EMPTYINDICATORKEGID")), typeof(EmptyIndicator)));
            pressureCtl.SetEmptyIndicatorTap((EmptyIndicator)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "EMPTYINDICATORTAPID")), typeof(EmptyIndicator)));

            return pressureCtl;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int affectedRows = -1;
            PressureController pressureController = (PressureController)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Passing sqlTableName rather than a literal keeps the update aimed at the same
                // table as the select and the delete.
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sqlCommand, sqlTableName, false);

                // The id value comes from dbKey, not pressureController.Id, and it is the only
                // parameter flagged true.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterString("description", pressureController.Description);
                // The four reference columns are written from the referenced objects themselves
                // through DBUtilities.GetIntOrNullKey1. NewSmartProduct mirrors this on the read
                // side with the four setters.
                sqlCommandGenerator.AddParameterInt32("pressureSensorId", DBUtilities.GetIntOrNullKey1(pressureController.PressureSensor));
                sqlCommandGenerator.AddParameterInt32("temperatureSensorId", DBUtilities.GetIntOrNullKey1(pressureController.TemperatureSensor));
                sqlCommandGenerator.AddParameterInt32("emptyIndicatorKegId", DBUtilities.GetIntOrNullKey1(pressureController.EmptyIndicatorKeg));
                sqlCommandGenerator.AddParameterInt32("emptyIndicatorTapId", DBUtilities.GetIntOrNullKey1(pressureController.EmptyIndicatorTap));
                sqlCommandGenerator.AddParameterInt32("saturationPress1Degrees", pressureController.SaturationPress1Degrees);
                sqlCommandGenerator.AddParameterInt32("saturationPress1Mbar", pressureController.SaturationPress1Mbar);
                sqlCommandGenerator.AddParameterInt32("saturationPress2Degrees", pressureController.SaturationPress2Degrees);
                sqlCommandGenerator.AddParameterInt32("saturationPress2Mbar", pressureController.SaturationPress2Mbar);
                sqlCommandGenerator.AddParameterInt32("overPressStandbyMbar", pressureController.OverPressStandbyMbar);
                sqlCommandGenerator.AddParameterInt32("overPressIdleMbar", pressureController.OverPressIdleMbar);
                sqlCommandGenerator.AddParameterInt32("overPressLowMbar", pressureController.OverPressLowMbar);
                sqlCommandGenerator.AddParameterInt32("overPressHighMbar", pressureController.OverPressHighMbar);
                sqlCommandGenerator.AddParameterInt32("startFlowMl", pressureController.StartFlowMl);
                sqlCommandGenerator.AddParameterInt32("highFlowMl", pressureController.HighFlowMl);
                sqlCommandGenerator.AddParameterInt32("runTimePressIncrMbar", pressureController.RunTimePressIncrMbar);
                sqlCommandGenerator.AddParameterInt32("runTimePressMaxMbar", pressureController.RunTimePressMaxMbar);
                // drinkTemperatureDegrees is the one double parameter, matching
                // GetDoubleFieldValue on read.
                sqlCommandGenerator.AddParameterDouble("drinkTemperatureDegrees", pressureController.DrinkTemperatureDegrees);

                // The count from ExecuteNonQuery is passed back unchanged to the caller.
                affectedRows = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return affectedRows;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int affectedRows = -1;
            PressureController pressureController = (PressureController)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // The column list, the placeholder list and the Parameters.Add calls below must
                // stay in step. Adding a column, such as a third saturation pair, needs an entry
                // in all three places. id is left out here and read back after the insert.
                sqlCommand.CommandText = "INSERT INTO " + sqlTableName + " " +
                                         "(description, pressureSensorId, temperatureSensorId, emptyIndicatorKegId, emptyIndicatorTapId, saturationPress1Degrees, saturationPress1Mbar, saturationPress2Degrees, saturationPress2Mbar, overPressStandbyMbar, overPressIdleMbar, overPressLowMbar, overPressHighMbar, startFlowMl, highFlowMl, runTimePressIncrMbar, runTimePressMaxMbar, drinkTemperatureDegrees) " +
                                         "VALUES " +
                                         "(:description, :pressureSensorId, :temperatureSensorId, :emptyIndicatorKegId, :emptyIndicatorTapId, :saturationPress1Degrees, :saturationPress1Mbar, :saturationPress2Degrees, :saturationPress2Mbar, :overPressStandbyMbar, :overPressIdleMbar, :overPressLowMbar, :overPressHighMbar, :startFlowMl, :highFlowMl, :runTimePressIncrMbar, :runTimePressMaxMbar, :drinkTemperatureDegrees)";

                sqlCommand.Parameters.Add("description", System.Data.DbType.String).Value = pressureController.Description;
                // These reference values use the same GetIntOrNullKey1 helper as UpdateData, so
                // both paths store the same value for a given sensor or indicator.
                sqlCommand.Parameters.Add("pressureSensorId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(pressureController.PressureSensor);
                sqlCommand.Parameters.Add("temperatureSensorId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(pressureController.TemperatureSensor);
                sqlCommand.Parameters.Add("emptyIndicatorKegId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(pressureController.EmptyIndicatorKeg);
                sqlCommand.Parameters.Add("emptyIndicatorTapId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(pressureController.EmptyIndicatorTap);
                sqlCommand.Parameters.Add("saturationPress1Degrees", System.Data.DbType.Int32).Value = pressureController.SaturationPress1Degrees;
                sqlCommand.Parameters.Add("saturationPress1Mbar", System.Data.DbType.Int32).Value = pressureController.SaturationPress1Mbar;
                sqlCommand.Parameters.Add("saturationPress2Degrees", System.Data.DbType.Int32).Value = pressureController.SaturationPress2Degrees;
                sqlCommand.Parameters.Add("saturationPress2Mbar", System.Data.DbType.Int32).Value = pressureController.SaturationPress2Mbar;
                sqlCommand.Parameters.Add("overPressStandbyMbar", System.Data.DbType.Int32).Value = pressureController.OverPressStandbyMbar;
                sqlCommand.Parameters.Add("overPressIdleMbar", System.Data.DbType.Int32).Value = pressureController.OverPressIdleMbar;
                sqlCommand.Parameters.Add("overPressLowMbar", System.Data.DbType.Int32).Value = pressureController.OverPressLowMbar;
                sqlCommand.Parameters.Add("overPressHighMbar", System.Data.DbType.Int32).Value = pressureController.OverPressHighMbar;
                sqlCommand.Parameters.Add("startFlowMl", System.Data.DbType.Int32).Value = pressureController.StartFlowMl;
                sqlCommand.Parameters.Add("highFlowMl", System.Data.DbType.Int32).Value = pressureController.HighFlowMl;
                sqlCommand.Parameters.Add("runTimePressIncrMbar", System.Data.DbType.Int32).Value = pressureController.RunTimePressIncrMbar;
                sqlCommand.Parameters.Add("runTimePressMaxMbar", System.Data.DbType.Int32).Value = pressureController.RunTimePressMaxMbar;
                sqlCommand.Parameters.Add("drinkTemperatureDegrees", System.Data.DbType.Double).Value = pressureController.DrinkTemperatureDegrees;

                affectedRows = sqlCommand.ExecuteNonQuery();
                // On a result other than -1, the object's Id is replaced with what GetIndexOfRow
                // reports for this table's id column. Callers holding the object then see its new
                // key.
                if (affectedRows != -1)
                {
                    pressureController.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }

            return affectedRows;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int affectedRows = -1;
            PressureController pressureController = (PressureController)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Deletion uses the object's own Id: the value NewSmartProduct read from the ID
                // column, or the one AddData assigned after an insert.
                sqlCommand.CommandText = "DELETE FROM " + sqlTableName + " WHERE id=:id";
                sqlCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = pressureController.Id;
                affectedRows = sqlCommand.ExecuteNonQuery();
            }

            return affectedRows;
        }
    }
}
