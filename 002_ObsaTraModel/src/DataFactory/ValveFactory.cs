/*
 * Maps rows of the Valves table in a module's configuration database to Valve objects, and writes
 * them back. NewSmartProduct fills a Valve from one reader row and then attaches its CAN node.
 * UpdateData, AddData and DeleteData each open a command on the CONFIG_MODULE connection for the
 * valve's ModuleNr and return the count from ExecuteNonQuery. The CAN node is stored only as
 * canNodeId, which is null when the valve has no node. Updates find their row through the caller's
 * dbKey, while deletes use valve.Id, so the two must agree for a change to reach the intended row.
 */
using ObsaTra.Model.Data;
using System.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class ValveFactory : SmartFactory
    {

        public ValveFactory()
        {
            // The plural table name is shared by the select, insert, update and delete text.
            sqlTableName = "Valves";
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        /// <summary>
        /// ModuleNr is passed to the constructor and set again in the initializer. ID, NUMBER and
        /// TYPE are read with no fallback. Most of the other numeric columns fall back to 0, and
        /// NAME falls back to an empty string.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            var valve = new Valve(moduleNr)
            {
                ModuleNr = moduleNr,
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Number = GetInt32FieldValue(sQLiteDataReader, "NUMBER"),
                Name = GetStringFieldValue(sQLiteDataReader, "NAME", string.Empty),
                Type = (ValveTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE"),
                FlowTimePerLiterMs = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMS", 0),
                FlowTimePerLiterMsAt25_Obsolte = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMSAT25", 0),
                FlowTimePerLiterMsAt50_Obsolte = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMSAT50", 0),
                FlowTimePerLiterMsAt75__Obsolte = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMSAT75", 0),
                FlowTimePerLiterMsAt100__Obsolte = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMSAT100", 0),
                DefaultPowerPercent = GetInt32FieldValue(sQLiteDataReader, "DEFAULTPOWERPERCENT", 0),
                RefreshIntervalSeconds = GetInt32FieldValue(sQLiteDataReader, "REFRESHINTERVALSECONDS", 0),
                OpenTimeMs = GetInt32FieldValue(sQLiteDataReader, "OPENTIMEMS", 0),
                Mode = GetInt32FieldValue(sQLiteDataReader, "MODE", 0),
                TimeoutSeconds = GetInt32FieldValue(sQLiteDataReader, "TIMEOUTSECONDS", 0),
                PumpMinPowerPercent = GetInt32FieldValue(sQLiteDataReader, "PUMPMINPOWERPERCENT", 0),          
            };
            // The CAN node is set through SetCanNode once the initializer has run. It is a CanNode
            // built from the module number and a nullable key made from CANNODEID, not a loaded
            // node.
            valve.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CANNODEID"))));  // can handle null value

            return valve;
        }


        /// <summary>
        /// The row is chosen by dbKey.Key1.KeyInt32, not by valve.Id. A caller whose key differs
        /// from the object's Id will overwrite the row the key names.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int count = -1;

            Valve valve = (Valve)smartProduct;

            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, sqlTableName);
                // id is the only parameter given the extra true argument; the parameters that
                // follow carry the column values written to the row.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);

                // CAN cart/node
                if (valve.CanNode != null)
                {
                    sqlCommandGenerator.AddParameterInt32("canNodeId", valve.CanNode.Id);
                }
                else
                {
                    sqlCommandGenerator.AddParameterInt32("canNodeId", null);
                }

                sqlCommandGenerator.AddParameterInt32("number", valve.Number);
                sqlCommandGenerator.AddParameterString("name", valve.Name);

                
                // The enum is stored as its int value, which is the inverse of the cast
                // NewSmartProduct applies when reading.
                sqlCommandGenerator.AddParameterInt32("type", (int)valve.Type);

                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMs", valve.FlowTimePerLiterMs);
                // The four percent-specific flow times are still read and written. This lets
                // values already in the row survive a read and a later update.
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt25", valve.FlowTimePerLiterMsAt25_Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt50", valve.FlowTimePerLiterMsAt50_Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt75", valve.FlowTimePerLiterMsAt75__Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt100", valve.FlowTimePerLiterMsAt100__Obsolte);
                sqlCommandGenerator.AddParameterInt32("defaultPowerPercent", valve.DefaultPowerPercent);
                sqlCommandGenerator.AddParameterInt32("refreshIntervalSeconds", valve.RefreshIntervalSeconds);
                sqlCommandGenerator.AddParameterInt32("openTimeMs", valve.OpenTimeMs);
                sqlCommandGenerator.AddParameterInt32("mode", valve.Mode);
                sqlCommandGenerator.AddParameterInt32("timeoutSeconds", valve.TimeoutSeconds);
                sqlCommandGenerator.AddParameterInt32("pumpMinPowerPercent", valve.PumpMinPowerPercent);

                count = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();

            }
            return count;
        }


        /// <summary>
        /// The INSERT leaves out id so that the database assigns it. Once the insert has run, the
        /// new id is copied into valve.Id.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int count = -1;

            Valve valve = (Valve)smartProduct;

            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {

                // All fifteen columns are bound by :name, so each parameter added below must match
                // a name in this list.
                command.CommandText = "INSERT INTO " + sqlTableName + " (canNodeId, number, name, type, flowTimePerLiterMs, flowTimePerLiterMsAt25, flowTimePerLiterMsAt50, flowTimePerLiterMsAt75, flowTimePerLiterMsAt100, defaultPowerPercent, refreshIntervalSeconds, openTimeMs, mode, timeoutSeconds, pumpMinPowerPercent) VALUES (:canNodeId, :number, :name, :type, :flowTimePerLiterMs, :flowTimePerLiterMsAt25, :flowTimePerLiterMsAt50, :flowTimePerLiterMsAt75, :flowTimePerLiterMsAt100, :defaultPowerPercent, :refreshIntervalSeconds, :openTimeMs, :mode, :timeoutSeconds, :pumpMinPowerPercent)";

                // As in UpdateData, a valve without a CAN node is written with a null canNodeId.
                command.Parameters.Add("canNodeId", DbType.Int32).Value = valve.CanNode?.Id;
                command.Parameters.Add("number", DbType.Int32).Value = valve.Number;
                command.Parameters.Add("name", DbType.String).Value = valve.Name;
                // Here the enum value itself is assigned as the parameter value, while UpdateData
                // casts it to int first.
                command.Parameters.Add("type", DbType.Int32).Value = valve.Type;
                command.Parameters.Add("flowTimePerLiterMs", DbType.Int32).Value = valve.FlowTimePerLiterMs;
                command.Parameters.Add("flowTimePerLiterMsAt25", DbType.Int32).Value = valve.FlowTimePerLiterMsAt25_Obsolte;
                command.Parameters.Add("flowTimePerLiterMsAt50", DbType.Int32).Value = valve.FlowTimePerLiterMsAt50_Obsolte;
                command.Parameters.Add("flowTimePerLiterMsAt75", DbType.Int32).Value = valve.FlowTimePerLiterMsAt75__Obsolte;
                command.Parameters.Add("flowTimePerLiterMsAt100", DbType.Int32).Value = valve.FlowTimePerLiterMsAt100__Obsolte;
                command.Parameters.Add("defaultPowerPercent", DbType.Int32).Value = valve.DefaultPowerPercent;
                command.Parameters.Add("refreshIntervalSeconds", DbType.Int32).Value = valve.RefreshIntervalSeconds;
                command.Parameters.Add("openTimeMs", DbType.Int32).Value = valve.OpenTimeMs;
                command.Parameters.Add("mode", DbType.Int32).Value = valve.Mode;
                command.Parameters.Add("timeoutSeconds", DbType.Int32).Value = valve.TimeoutSeconds;
                command.Parameters.Add("pumpMinPowerPercent", DbType.Int32).Value = valve.PumpMinPowerPercent;

                count = command.ExecuteNonQuery();

                // The id has to be fetched after ExecuteNonQuery. Before the insert, the row and
                // its id do not exist yet.
                if (count != -1)
                {
                    valve.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }
            return count;
        }

        /// <summary>
        /// Deletes by valve.Id, which UpdateData does not use. Tilting stations or other valves
        /// that refer to this id are not touched.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int count = -1;

            Valve valve = (Valve)smartProduct;

            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // The row is matched only by the bound :id parameter.
                command.CommandText = "DELETE FROM " + sqlTableName + "  WHERE id=:id";

                command.Parameters.Add("id", DbType.Int32).Value = valve.Id;

                count = command.ExecuteNonQuery();
            }

            return count;
        }
    }
}
