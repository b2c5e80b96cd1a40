/*
 * Extends the _65 mapping of CanFailureInputs rows with the boolean disabled column. Reading
 * reuses the base row mapping and then sets Disabled, so the base rules for the CAN node, the
 * share text and the signaling valve still apply. Update and insert are written out in full rather
 * than calling the base, because each builds one command that must include the new column. Apart
 * from disabled, they send the same values as _65, so a change to a shared column has to be made
 * in both classes.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory {
    /// <summary>
    /// CanFailureInput extended with Disabled
    /// </summary>
    public class CanFailureInputFactory_66 : CanFailureInputFactory_65 {
        /// <summary>
        /// The cast holds because the base method returns a CanFailureInputs. DISABLED is then read
        /// from the same row, so the table read here must have that column.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader) {
            CanFailureInputs canFailureInput = (CanFailureInputs)base.NewSmartProduct(moduleNr, sQLiteDataReader);
            canFailureInput.Disabled = GetBooleanFieldValue(sQLiteDataReader, "DISABLED");
            return canFailureInput;
        }

        /// <summary>
        /// Same update as in _65 plus the disabled flag, still matched on dbKey.Key1 rather than on
        /// the product's Id.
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
                generator.AddParameterBoolean("disabled", canFailureInput.Disabled, false);
                generator.AddParameterString("share", ShareCodec.ToDbString(canFailureInput), false);
                // Subscribers write null for canNodeId and number; for other inputs CanNode is
                // dereferenced without a check, so it has to be set before saving.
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
        /// Inserts a row including disabled. If the count is not -1, it fills ModuleNr and Id, with
        /// Id taken from GetIndexOfRow on the id column.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct) {
            int countLinesAffected = -1;
            CanFailureInputs canFailureInput = (CanFailureInputs)smartProduct;
            using (SQLiteCommand sqlCmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {

                // Eleven columns, each filled from the parameter of the same name added below; the
                // Add calls may come in any order.
                sqlCmd.CommandText = "INSERT INTO CanFailureInputs (canNodeId, number, severity, text, displayIds, repeatIntervalSeconds, delaySeconds, share, lockWhenActive, signalingValveId, disabled) VALUES (:canNodeId, :number, :severity, :text, :displayIds, :repeatIntervalSeconds, :delaySeconds, :share, :lockWhenActive, :signalingValveId, :disabled)";
                sqlCmd.Parameters.Add("severity", System.Data.DbType.Int32).Value = canFailureInput.Severity;
                sqlCmd.Parameters.Add("text", System.Data.DbType.String).Value = canFailureInput.Text;
                sqlCmd.Parameters.Add("displayIds", System.Data.DbType.String).Value = canFailureInput.DisplayIds;
                sqlCmd.Parameters.Add("repeatIntervalSeconds", System.Data.DbType.Int32).Value = canFailureInput.RepeatIntervalSeconds;
                sqlCmd.Parameters.Add("delaySeconds", System.Data.DbType.Int32).Value = canFailureInput.DelaySeconds;
                sqlCmd.Parameters.Add("lockWhenActive", System.Data.DbType.Int32).Value = canFailureInput.LockWhenActive;
                sqlCmd.Parameters.Add("signalingValveId", System.Data.DbType.Int32).Value = GetIntOrNullValveKey1(canFailureInput.SignalingValve);
                // DbType.Boolean matches the AddParameterBoolean used for the same column in
                // UpdateData.
                sqlCmd.Parameters.Add("disabled", System.Data.DbType.Boolean).Value = canFailureInput.Disabled;
                sqlCmd.Parameters.Add("share", System.Data.DbType.String).Value = ShareCodec.ToDbString(canFailureInput);
#pragma warning disable CS8602
                if (canFailureInput.IsSubscriber) {
                    sqlCmd.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = null;
                    sqlCmd.Parameters.Add("number", System.Data.DbType.Int32).Value = null;
                } else {
                    sqlCmd.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = canFailureInput.CanNode.Id;
                    sqlCmd.Parameters.Add("number", System.Data.DbType.Int32).Value = canFailureInput.Number;
                }
                countLinesAffected = sqlCmd.ExecuteNonQuery();

                if (countLinesAffected != -1) {
                    canFailureInput.ModuleNr = smartProduct.ModuleNr;
                    canFailureInput.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "CanFailureInputs", "id");
                }
#pragma warning restore CS8602
            }
            return countLinesAffected;
        }

        /// <summary>
        /// Repeats the base helper because a private method of _65 cannot be called from this
        /// subclass. Null or the no-output placeholder becomes a null column value, and any other
        /// valve gives its Id.
        /// </summary>
        private int? GetIntOrNullValveKey1(Valve valve) {
            if (valve == null || valve.Equals(SysPlaceholder.NoSignalOutput)) {

                return null;
            }
            return valve.Id;
        }
    }
}
