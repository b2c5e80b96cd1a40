/*
 * Maps rows of the CanFailureInputs table in a module's configuration database to CanFailureInputs
 * objects and writes them back, building on the _63 factory through its constructor and three
 * overrides. Reading turns each row into a product. It attaches a CanNode reference built from the
 * stored node id, applies the SHARE string through ShareCodec and resolves the signaling valve.
 * Update and insert send the same field set. The valve is reduced to a nullable id by
 * GetIntOrNullValveKey1, and the CAN node and number are left null for subscribers. Both open a
 * command on the CONFIG_MODULE connection of the product's module and return the affected row
 * count.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory {
    public class CanFailureInputFactory_65 : CanFailureInputFactory_63 {
        /// <summary>
        /// Replaces the table name and SELECT text so the inherited read path loads every row of
        /// CanFailureInputs, with no ORDER BY.
        /// </summary>
        public CanFailureInputFactory_65() {
            sqlTableName = "CanFailureInputs";
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        /// <summary>
        /// Builds one product from the current reader row. The ID column goes to the constructor,
        /// the other columns fill properties, and SEVERITY and LOCKWHENACTIVE are cast straight
        /// from their stored integers to the enums.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader) {
            CanFailureInputs canFailureInput = new CanFailureInputs(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ID")) {
                ModuleNr = moduleNr,
                Number = GetInt32FieldValue(sQLiteDataReader, "NUMBER"),
                Severity = (ServertyEnum)GetInt32FieldValue(sQLiteDataReader, "SEVERITY"),
                Text = GetStringFieldValue(sQLiteDataReader, "TEXT"),
                DisplayIds = GetStringFieldValue(sQLiteDataReader, "DISPLAYIDS"),
                RepeatIntervalSeconds = GetInt32FieldValue(sQLiteDataReader, "REPEATINTERVALSECONDS"),
                DelaySeconds = GetInt32FieldValue(sQLiteDataReader, "DELAYSECONDS"),
                LockWhenActive = (LockWhenActiveEnum)GetInt32FieldValue(sQLiteDataReader, "LOCKWHENACTIVE")
            };
            // Only the node's key is known here, so a CanNode is created from the module number
            // and the CANNODEID key rather than filled with the node's own columns.
            canFailureInput.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CANNODEID"))));
            // ShareCodec.Apply puts the SHARE text onto the product; ShareCodec.ToDbString in the
            // write methods produces the text that goes back into this column.
            ShareCodec.Apply(canFailureInput, GetStringFieldValue(sQLiteDataReader, "SHARE"));
            // The valve goes through GetSignalValve, so a sentinel id becomes the shared no-output
            // placeholder instead of a new Valve.
            canFailureInput.SetSignalingValve(GetSignalValve(moduleNr, GetInt32FieldValue(sQLiteDataReader, "signalingValveId")));

            return canFailureInput;
        }

        /// <summary>
        /// Updates the row whose id is dbKey.Key1, not the product's own Id; id is the only
        /// parameter added with true.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey) {
            int countLinesAffected = -1;
            CanFailureInputs canFailureInput = (CanFailureInputs)smartProduct;
            using (SQLiteCommand sqlCmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
#pragma warning disable CS8602
                SqlCommandGenerator generator = new SqlCommandGenerator(sqlCmd, "CanFailureInputs", false);
                generator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                generator.AddParameterString("text", canFailureInput.Text, false);
                generator.AddParameterString("displayIds", canFailureInput.DisplayIds, false);
                generator.AddParameterInt32("repeatIntervalSeconds", canFailureInput.RepeatIntervalSeconds, false);
                generator.AddParameterInt32("delaySeconds", canFailureInput.DelaySeconds, false);
                generator.AddParameterInt32("severity", (int)canFailureInput.Severity, false);
                generator.AddParameterInt32("lockWhenActive", (int)canFailureInput.LockWhenActive, false);
                generator.AddParameterInt32("signalingValveId", GetIntOrNullValveKey1(canFailureInput.SignalingValve), false);
                generator.AddParameterString("share", ShareCodec.ToDbString(canFailureInput), false);
                // A subscriber stores neither a CAN node nor a number, so both columns are written
                // as null; otherwise CanNode must be set, as its Id is read without a null check.
                if (canFailureInput.IsSubscriber) {
                    generator.AddParameterInt32("canNodeId", null, false);
                    generator.AddParameterInt32("number", null, false);
                }
                else {
                    generator.AddParameterInt32("canNodeId", canFailureInput.CanNode.Id, false);
                    generator.AddParameterInt32("number", canFailureInput.Number, false);
                }
                countLinesAffected = generator.GetUpdateCommand().ExecuteNonQuery();
#pragma warning restore CS8602
            }
            return countLinesAffected;
        }

        /// <summary>
        /// Inserts a new row and then copies the new id onto the product, so later updates and
        /// deletes can address it.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct) {
            int countLinesAffected = -1;
            CanFailureInputs canFailureInput = (CanFailureInputs)smartProduct;
            using (SQLiteCommand sqlCmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {

#pragma warning disable CS8602
                // Parameters are added below in a different order from this column list; each is
                // matched to its :name placeholder, so the order of the Add calls does not matter.
                sqlCmd.CommandText = "INSERT INTO CanFailureInputs (canNodeId, number, severity, text, displayIds, repeatIntervalSeconds, delaySeconds, share, lockWhenActive, signalingValveId) VALUES (:canNodeId, :number, :severity, :text, :displayIds, :repeatIntervalSeconds, :delaySeconds, :share, :lockWhenActive, :signalingValveId)";
                sqlCmd.Parameters.Add("severity", System.Data.DbType.Int32).Value = canFailureInput.Severity;
                sqlCmd.Parameters.Add("text", System.Data.DbType.String).Value = canFailureInput.Text;
                sqlCmd.Parameters.Add("displayIds", System.Data.DbType.String).Value = canFailureInput.DisplayIds;
                sqlCmd.Parameters.Add("repeatIntervalSeconds", System.Data.DbType.Int32).Value = canFailureInput.RepeatIntervalSeconds;
                sqlCmd.Parameters.Add("delaySeconds", System.Data.DbType.Int32).Value = canFailureInput.DelaySeconds;
                sqlCmd.Parameters.Add("lockWhenActive", System.Data.DbType.Int32).Value = canFailureInput.LockWhenActive;
                sqlCmd.Parameters.Add("signalingValveId", System.Data.DbType.Int32).Value = GetIntOrNullValveKey1(canFailureInput.SignalingValve);
                sqlCmd.Parameters.Add("share", System.Data.DbType.String).Value = ShareCodec.ToDbString(canFailureInput);
                if (canFailureInput.IsSubscriber) {
                    sqlCmd.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = null;
                    sqlCmd.Parameters.Add("number", System.Data.DbType.Int32).Value = null;
                } else {
                    sqlCmd.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = canFailureInput.CanNode.Id;
                    sqlCmd.Parameters.Add("number", System.Data.DbType.Int32).Value = canFailureInput.Number;
                }
                countLinesAffected = sqlCmd.ExecuteNonQuery();

                // canFailureInput and smartProduct are the same object, so ModuleNr keeps its
                // value; Id is taken from GetIndexOfRow on the id column.
                if (countLinesAffected != -1) {
                    canFailureInput.ModuleNr = smartProduct.ModuleNr;
                    canFailureInput.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "CanFailureInputs", "id");
                }
#pragma warning restore CS8602
            }
            return countLinesAffected;
        }

        /// <summary>
        /// Turns a stored valve id into a Valve. -1 and int.MinValue both mean no signaling valve
        /// and yield SysPlaceholder.NoSignalOutput; any other value, 0 included, gives a new Valve,
        /// so 7 yields new Valve(moduleNr, 7).
        /// </summary>
        private Valve GetSignalValve(short moduleNr, int dingId) {
            if (dingId == -1 || int.MinValue == dingId) { return SysPlaceholder.NoSignalOutput; }
            else { return new Valve(moduleNr, dingId); }
        }

        /// <summary>
        /// Reverse of GetSignalValve for writing: null or the placeholder becomes a database null,
        /// so a valve read from -1 is saved as null rather than -1; any other valve saves its Id.
        /// </summary>
        private int? GetIntOrNullValveKey1(Valve valve) {
            if (valve == null || valve.Equals(SysPlaceholder.NoSignalOutput)) {

                return null;
            }
            return valve.Id;
        }
    }
}
