/*
 * Maps rows of the TiltingStation table in a module's configuration database to TiltingStation
 * objects, and writes such objects back. NewSmartProduct turns one reader row into a station.
 * UpdateData, AddData and DeleteData each open a command on the CONFIG_MODULE connection for the
 * station's ModuleNr and return the row count from ExecuteNonQuery. Only the valve's index is
 * stored: reading wraps VALVEINDEX in a new Valve built from the module number, and writing turns
 * the Valve back into an int or null through DBUtilities.GetIntOrNullKey1.
 */
using ObsaTra.Model.Data;
using System.Data.SQLite;
using System.Data;

namespace ObsaTra.Model.DataFactory
{
    public class TiltingStationFactory : SmartFactory
    {
        public TiltingStationFactory()
        {
            // The same table name is put into the select text and into the insert, update and
            // delete commands, so every operation works on the same table.
            sqlTableName = "TiltingStation";
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        /// <summary>
        /// Fills one TiltingStation from the reader's current row, reading each column by name. The
        /// Valve holds only the module number and VALVEINDEX; none of the valve's other columns are
        /// read here.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            TiltingStation tiltingStation = new TiltingStation(moduleNr)
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
                State = GetInt32FieldValue(sQLiteDataReader, "STATE"),
                Valve = new Valve(moduleNr, GetInt32FieldValue(sQLiteDataReader, "VALVEINDEX")),
                StartDelayMs = GetInt32FieldValue(sQLiteDataReader, "STARTDELAYMS"),
                DeactivationPercent= GetInt32FieldValue(sQLiteDataReader, "DEACTIVATIONPERCENT"),
            };

            return tiltingStation;
        }


        /// <summary>
        /// The dbKey argument is not used here; the row to change is found through
        /// tiltingStation.Id.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int count = -1;

            TiltingStation tiltingStation = (TiltingStation)smartProduct;

            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, sqlTableName);
                // id is added first and is the only parameter given the extra true argument; the
                // parameters that follow carry the column values written to the row.
                sqlCommandGenerator.AddParameterInt32("id", tiltingStation.Id, true);

                sqlCommandGenerator.AddParameterString("description", tiltingStation.Description);
                sqlCommandGenerator.AddParameterInt32("state", tiltingStation.State);
                // AddData converts the valve in the same way, so an update and an insert store the
                // same valve reference.
                sqlCommandGenerator.AddParameterInt32("valveIndex", DBUtilities.GetIntOrNullKey1(tiltingStation.Valve));
                sqlCommandGenerator.AddParameterInt32("startDelayMs", tiltingStation.StartDelayMs);
                sqlCommandGenerator.AddParameterInt32("deactivationPercent", tiltingStation.DeactivationPercent);

                count = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return count;
        }

        /// <summary>
        /// The INSERT leaves out id, so the database assigns it. Once the insert is done, the new
        /// id is read back into the station object.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int count = -1;

            TiltingStation tiltingStation = (TiltingStation)smartProduct;

            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Parameters are bound by name through the colon prefix, so each one below must
                // match its :name in this text.
                command.CommandText = "INSERT INTO " + sqlTableName + "(description, state, valveIndex, startDelayMs, deactivationPercent) VALUES (:description, :state, :valveIndex, :startDelayMs, :deactivationPercent)";

                command.Parameters.Add("description", DbType.String).Value = tiltingStation.Description;
                command.Parameters.Add("state", DbType.Int32).Value = tiltingStation.State;
                command.Parameters.Add("valveIndex", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tiltingStation.Valve);
                command.Parameters.Add("startDelayMs", DbType.Int32).Value = tiltingStation.StartDelayMs;
                command.Parameters.Add("deactivationPercent", DbType.Int32).Value = tiltingStation.DeactivationPercent;

                count = command.ExecuteNonQuery();

                // The new id is only fetched after ExecuteNonQuery has run. Fetching it earlier
                // would find no row for this station.
                if (count != -1)
                {
                    tiltingStation.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }

            return count;
        }

        /// <summary>
        /// Deletes only the row whose id equals the station's Id. Any Valves row it refers to is
        /// left in place.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int count = -1;

            TiltingStation tiltingStation = (TiltingStation)smartProduct;

            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "DELETE FROM " + sqlTableName + " WHERE id=:id";

                command.Parameters.Add("id", DbType.Int32).Value = tiltingStation.Id;

                count = command.ExecuteNonQuery();
            }

            return count;
        }
    }
}
