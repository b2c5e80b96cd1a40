/*
 * Reads and writes TiltingStation rows whose table has an extra DescentValveIndex column. It
 * inherits DeleteData and the table settings from TiltingStationFactory. It overrides the read,
 * update and insert methods so they also carry the descent valve. The descent valve is stored only
 * as an index, just as the main valve is.
 */
using ObsaTra.Model.Data;
using System.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory {
    public class TiltingStationFactory_65 : TiltingStationFactory {
        /// <summary>
        /// These are the same table name and select text that the base constructor has already set,
        /// because that constructor runs first.
        /// </summary>
        public TiltingStationFactory_65() {
            sqlTableName  = "TiltingStation";
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        /// <summary>
        /// The mapping is the base one plus DescentValve. Unlike Valve, DescentValve is built from
        /// the key that DBUtilities.CreateDbKeyNullable makes out of the module number and
        /// DescentValveIndex. This is the same route ValveFactory uses for CANNODEID, rather than
        /// the (moduleNr, int) constructor.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader) {
            TiltingStation tiltingStation = new TiltingStation(moduleNr) {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Description = GetStringFieldValue(sQLiteDataReader, "Description"),
                State = GetInt32FieldValue(sQLiteDataReader, "State"),
                Valve = new Valve(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ValveIndex")),
                DescentValve = new Valve(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "DescentValveIndex"))),
                StartDelayMs = GetInt32FieldValue(sQLiteDataReader, "StartDelayMs"),
                DeactivationPercent = GetInt32FieldValue(sQLiteDataReader, "DeactivationPercent"),
            };

            return tiltingStation;
        }


        /// <summary>
        /// This is the same update as the base, plus DescentValveIndex. As in the base, dbKey is
        /// ignored and the row is chosen by tiltingStation.Id.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey) {
            int count = -1;

            TiltingStation tiltingStation = (TiltingStation)smartProduct;

            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, sqlTableName);
                sqlCommandGenerator.AddParameterInt32("id", tiltingStation.Id, true);

                sqlCommandGenerator.AddParameterString("description", tiltingStation.Description);
                sqlCommandGenerator.AddParameterInt32("state", tiltingStation.State);
                sqlCommandGenerator.AddParameterInt32("valveIndex", DBUtilities.GetIntOrNullKey1(tiltingStation.Valve));
                // Both valve references go through GetIntOrNullKey1, so the main valve and the
                // descent valve are written the same way.
                sqlCommandGenerator.AddParameterInt32("DescentValveIndex", DBUtilities.GetIntOrNullKey1(tiltingStation.DescentValve));
                sqlCommandGenerator.AddParameterInt32("startDelayMs", tiltingStation.StartDelayMs);
                sqlCommandGenerator.AddParameterInt32("deactivationPercent", tiltingStation.DeactivationPercent);

                count = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return count;
        }

        /// <summary>
        /// This is the same insert as the base, with descentValveIndex added. The new id is again
        /// read back only after the insert has run.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct) {
            int count = -1;

            TiltingStation tiltingStation = (TiltingStation)smartProduct;

            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                // descentValveIndex comes last in this column list, but its parameter is added
                // fourth below. Binding is by name, so the order in which parameters are added
                // does not matter.
                command.CommandText = "INSERT INTO " + sqlTableName + "(description, state, valveIndex, startDelayMs, deactivationPercent, descentValveIndex) VALUES (:description, :state, :valveIndex, :startDelayMs, :deactivationPercent, :descentValveIndex)";

                command.Parameters.Add("description", DbType.String).Value = tiltingStation.Description;
                command.Parameters.Add("state", DbType.Int32).Value = tiltingStation.State;
                command.Parameters.Add("valveIndex", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tiltingStation.Valve);
                command.Parameters.Add("descentValveIndex", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tiltingStation.DescentValve);
                command.Parameters.Add("startDelayMs", DbType.Int32).Value = tiltingStation.StartDelayMs;
                command.Parameters.Add("deactivationPercent", DbType.Int32).Value = tiltingStation.DeactivationPercent;

                count = command.ExecuteNonQuery();

                if (count != -1) {
                    tiltingStation.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }

            return count;
        }
    }
}
