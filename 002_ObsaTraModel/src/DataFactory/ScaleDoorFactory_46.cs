/*
 * Reads and writes scale doors like ScaleDoorFactory, for a table that also has an ISACTIVE
 * column, and uses the same table name and select text set by the base constructor. Loading
 * differs in two ways: the door sensor is built from a key made by CreateDbKeyNullable, and the
 * active flag is applied through SetActive. UpdateData and AddData repeat the base column handling
 * and add isActive as a boolean parameter. DeleteData is inherited unchanged, since deleting needs
 * only the id.
 */
#nullable enable

using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory {
    public class ScaleDoorFactory_46 : ScaleDoorFactory {
        /// <summary>
        /// The body is empty. The base constructor runs first and sets sqlTableName and
        /// sqlSelectText.
        /// </summary>
        public ScaleDoorFactory_46() {
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader cReader) {
            var scaleDoor = new ScaleDoor(moduleNr) {
                Id = GetInt32FieldValue(cReader, "ID"),
                Description = GetStringFieldValue(cReader, "DESCRIPTION"),
                Mode = (ScaleDoorWorkModeEnum)GetInt32FieldValue(cReader, "MODE")
            };

            // The lock is rebuilt from LOCKTYPE and LOCKINDEX exactly as in the base factory.
            scaleDoor.SetLockDisplayLock(new LockDisplayLock(moduleNr, (LockTypeEnum)GetInt32FieldValue(cReader, "LOCKTYPE"), GetInt32FieldValue(cReader, "LOCKINDEX")));
            scaleDoor.SetValve(new Valve(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(cReader, "VALVEID"))));
            // Unlike the base class, the sensor is built from a key made by CreateDbKeyNullable
            // rather than from the module number and the raw id. This matches how the valve is
            // built on the line above.
            scaleDoor.SetScaleDoorSensor(new ScaleDoorSensor(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(cReader, "DOORSENSORID"))));
            // ISACTIVE is read as a boolean and applied through SetActive rather than in the
            // object initializer.
            scaleDoor.SetActive(GetBooleanFieldValue(cReader, "ISACTIVE"));

            return scaleDoor;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey) {
            var result = -1;
            var scaleDoor = (ScaleDoor)smartProduct;
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                var columnGen = new SqlCommandGenerator(cmd, sqlTableName);
                // The row is selected by dbKey.Key1. The remaining parameters are set columns.
                columnGen.AddParameterInt32("id", dbKey.Key1.KeyInt32, usedAsWhere: true); 
                columnGen.AddParameterString("description", scaleDoor.Description); 
                columnGen.AddParameterInt32("lockIndex", scaleDoor.LockDisplayLock.Index);
                columnGen.AddParameterInt32("lockType", (int)scaleDoor.LockDisplayLock.Type);
                columnGen.AddParameterInt32("valveId", DBUtilities.GetIntOrNullKey1(scaleDoor.Valve));
                columnGen.AddParameterInt32("doorSensorId", DBUtilities.GetIntOrNullKey1(scaleDoor.ScaleDoorSensor));
                columnGen.AddParameterInt32("mode", (int)scaleDoor.Mode);
                // This is the only column beyond those written by ScaleDoorFactory.UpdateData.
                columnGen.AddParameterBoolean("isActive", scaleDoor.IsActive);

                result = columnGen.GetUpdateCommand().ExecuteNonQuery();
            }

            return result;
        }

        internal override int AddData(SmartProduct smartProduct) {
            int result = -1;
            var scaleDor = (ScaleDoor)smartProduct;
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                // The column list must stay in step with the base INSERT plus isActive, because
                // AddData here fully replaces the base version.
                cmd.CommandText = $"INSERT INTO {sqlTableName} (description, lockType, lockIndex, valveId, doorSensorId, mode, isActive) VALUES (:description, :lockType, :lockIndex, :valveId, :doorSensorId, :mode, :isActive)";

                cmd.Parameters.Add("description", System.Data.DbType.String).Value = scaleDor.Description;
                cmd.Parameters.Add("lockIndex", System.Data.DbType.Int32).Value = scaleDor.LockDisplayLock.Index;
                cmd.Parameters.Add("lockType", System.Data.DbType.Int32).Value = scaleDor.LockDisplayLock.Type;
                cmd.Parameters.Add("valveId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(scaleDor.Valve);
                cmd.Parameters.Add("doorSensorId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(scaleDor.ScaleDoorSensor);
                cmd.Parameters.Add("mode", System.Data.DbType.Int32).Value = scaleDor.Mode;
                // The active flag is written with DbType.Boolean, matching GetBooleanFieldValue on
                // read.
                cmd.Parameters.Add("isActive", System.Data.DbType.Boolean).Value = scaleDor.IsActive;

                result = cmd.ExecuteNonQuery();
                // On success, the generated id is read back so the inherited DeleteData can later
                // find the row.
                if (result != -1) {
                    string columnID = "id";
                    scaleDor.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, columnID);
                }
            }

            return result;
        }
    }
}
