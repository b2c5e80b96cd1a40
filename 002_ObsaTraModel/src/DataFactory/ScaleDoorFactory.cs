/*
 * Loads and saves ScaleDoor objects in the ScaleDoors table of the module's CONFIG_MODULE
 * database. Each row holds the door's description and mode, a display lock stored as a type and an
 * index, and the ids of a valve and a door sensor. NewSmartProduct rebuilds these parts as linked
 * objects. UpdateData and AddData flatten them back into columns, using Key1 values for the valve
 * and the sensor. ScaleDoorFactory_46 derives from this class and inherits the table settings and
 * DeleteData.
 */
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory {
    public class ScaleDoorFactory : SmartFactory {
        /// <summary>
        /// ScaleDoorFactory_46 has an empty constructor, so this table name and select text apply
        /// to it as well.
        /// </summary>
        public ScaleDoorFactory() {
            sqlTableName = "ScaleDoors";
            sqlSelectText = $"SELECT * FROM {sqlTableName}";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader cReader) {
            var scaleDoor = new ScaleDoor(moduleNr) {
                Id = GetInt32FieldValue(cReader, "ID"),
                Description = GetStringFieldValue(cReader, "DESCRIPTION"), 
                Mode = (ScaleDoorWorkModeEnum)GetInt32FieldValue(cReader, "MODE")
            };

            // The lock is not a foreign key. It is rebuilt from two plain columns, LOCKTYPE cast
            // to LockTypeEnum and LOCKINDEX.
            scaleDoor.SetLockDisplayLock(new LockDisplayLock(moduleNr, (LockTypeEnum)GetInt32FieldValue(cReader, "LOCKTYPE"), GetInt32FieldValue(cReader, "LOCKINDEX")));
            // The valve is built from a key made by CreateDbKeyNullable. The door sensor on the
            // next line is built from the raw id instead, unlike the ScaleDoorFactory_46 override.
            scaleDoor.SetValve(new Valve(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(cReader, "VALVEID"))));
            scaleDoor.SetScaleDoorSensor(new ScaleDoorSensor(moduleNr, GetInt32FieldValue(cReader, "DOORSENSORID")));

            return scaleDoor;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey) {
            var result = -1;
            var scaleDoor = (ScaleDoor)smartProduct;
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                var columnGen = new SqlCommandGenerator(cmd, sqlTableName);
                // The update selects the row by dbKey.Key1. The door's Id is not used here.
                columnGen.AddParameterInt32("id", dbKey.Key1.KeyInt32, usedAsWhere: true); 
                columnGen.AddParameterString("description", scaleDoor.Description); 
                // Lock index and type are written as two columns, mirroring how NewSmartProduct
                // reads them.
                columnGen.AddParameterInt32("lockIndex", scaleDoor.LockDisplayLock.Index);
                columnGen.AddParameterInt32("lockType", (int)scaleDoor.LockDisplayLock.Type);
                // The valve and the door sensor are saved as the Key1 values that GetIntOrNullKey1
                // takes from them. These are the VALVEID and DOORSENSORID values read back on
                // load.
                columnGen.AddParameterInt32("valveId", DBUtilities.GetIntOrNullKey1(scaleDoor.Valve));
                columnGen.AddParameterInt32("doorSensorId", DBUtilities.GetIntOrNullKey1(scaleDoor.ScaleDoorSensor));
                columnGen.AddParameterInt32("mode", (int)scaleDoor.Mode);

                result = columnGen.GetUpdateCommand().ExecuteNonQuery();
            }

            return result;
        }

        internal override int AddData(SmartProduct smartProduct) {
            int result = -1;
            var scaleDoor = (ScaleDoor)smartProduct;
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                // Parameters are bound by name, so the order of the Add calls below need not
                // follow this column list.
                cmd.CommandText = $"INSERT INTO {sqlTableName} (description, lockType, lockIndex, valveId, doorSensorId, mode) VALUES (:description, :lockType, :lockIndex, :valveId, :doorSensorId, :mode)";
                
                cmd.Parameters.Add("description", System.Data.DbType.String).Value = scaleDoor.Description;
                cmd.Parameters.Add("lockIndex", System.Data.DbType.Int32).Value = scaleDoor.LockDisplayLock.Index;
                cmd.Parameters.Add("lockType", System.Data.DbType.Int32).Value = scaleDoor.LockDisplayLock.Type;
                cmd.Parameters.Add("valveId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(scaleDoor.Valve);
                cmd.Parameters.Add("doorSensorId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(scaleDoor.ScaleDoorSensor);
                cmd.Parameters.Add("mode", System.Data.DbType.Int32).Value = scaleDoor.Mode;

                result = cmd.ExecuteNonQuery();
                // After an insert that did not return -1, the new id is read back with
                // GetIndexOfRow and stored on the door.
                if (result != -1) {
                    string columnID = "id";
                    scaleDoor.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, columnID);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Deletes by the door's own Id. ScaleDoorFactory_46 does not override this, so the same
        /// delete applies to it.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct) {
            var result = -1;
            var isd = (ScaleDoor)smartProduct;
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                cmd.CommandText = $"DELETE FROM {sqlTableName} WHERE id=:id";
                cmd.Parameters.Add("id", System.Data.DbType.Int32).Value = isd.Id;

                result = cmd.ExecuteNonQuery();
            }

            return result;
        }
    }
}
