/*
 * Persists ScaleDoorSensor objects in the ScaleDoorSensors table of each module's CONFIG_MODULE
 * database. Each row holds an id, the id of a CAN node and a number. Loading passes the row id to
 * the sensor's constructor and attaches a CanNode built from a key made by CreateDbKeyNullable.
 * The overridden UpdateData opens a command and hands it to a private overload that builds the
 * UPDATE. Inserts read the new id back, and deletes select the row by the sensor's Id.
 */
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory {
    public class ScaleDoorSensorFactory : SmartFactory {
        public ScaleDoorSensorFactory() {
            sqlTableName = "ScaleDoorSensors";
            sqlSelectText = $"SELECT * FROM {sqlTableName}";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader cReader) {
            // The id is passed through the constructor rather than the initializer. ModuleNr is
            // also assigned in the initializer.
            var sensor = new ScaleDoorSensor(moduleNr, GetInt32FieldValue(cReader, "ID")) {
                ModuleNr = moduleNr,  
                Number = GetInt32FieldValue(cReader, "NUMBER") 
            };

            // The CAN node is built from the module number and a key made by CreateDbKeyNullable
            // from CANNODEID.
            sensor.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(cReader, "CANNODEID"))));

            return sensor;
        }

        /// <summary>
        /// Builds and runs the UPDATE on a command the caller owns and disposes. Returns the
        /// affected-row count, so 0 means no row has dbKey.Key1 as its id.
        /// </summary>
        private int UpdateData(DBKey dbKey, ScaleDoorSensor myScaleDoorSensor, SQLiteCommand command) {
            var cmdGen = new SqlCommandGenerator(command, sqlTableName);
            cmdGen.AddParameterInt32("id", dbKey.Key1.KeyInt32, usedAsWhere: true);
            // Writes CanNode.Id directly, not through GetIntOrNullKey1, so the sensor must have a
            // CanNode or this throws NullReferenceException.
            cmdGen.AddParameterInt32("canNodeId", myScaleDoorSensor.CanNode.Id);
            cmdGen.AddParameterInt32("number", myScaleDoorSensor.Number);

            return cmdGen.GetUpdateCommand().ExecuteNonQuery();
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey) {
            var result = -1;
            var myScaleDoorSensor = (ScaleDoorSensor)smartProduct;
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                // The using block disposes the command after the private overload has executed it.
                result = UpdateData(dbKey, myScaleDoorSensor, cmd);
            }

            return result;
        }

        internal override int AddData(SmartProduct smartProduct) {
            int result = -1;
            var scaleDoorSensor = (ScaleDoorSensor)smartProduct;
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                cmd.CommandText = $"INSERT INTO {sqlTableName} (canNodeId, number) VALUES (:canNodeId, :number)";
                // This has the same precondition as UpdateData: CanNode must be set, because its
                // Id is read directly.
                cmd.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = scaleDoorSensor.CanNode.Id;
                cmd.Parameters.Add("number", System.Data.DbType.Int32).Value = scaleDoorSensor.Number;
                result = cmd.ExecuteNonQuery();
                if (result != -1) {
                    // On success, the module number and the id read back by GetIndexOfRow are both
                    // stored, so the sensor identifies its new row in this module's database.
                    scaleDoorSensor.ModuleNr = smartProduct.ModuleNr;
                    string columnID = "id";
                    scaleDoorSensor.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, columnID);
                }
            }

            return result;
        }
        
        internal override int DeleteData(SmartProduct smartProduct) {
            var result = -1;
            var isd = (ScaleDoorSensor)smartProduct;
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                // Deletes by the sensor's own Id, so an object never loaded or inserted through
                // this factory may not match any row.
                cmd.CommandText = $"DELETE FROM {sqlTableName} WHERE id=:id";
                cmd.Parameters.Add("id", System.Data.DbType.Int32).Value = isd.Id;

                result = cmd.ExecuteNonQuery();
            }

            return result;
        }
    }
}
