/*
 * Reads and writes CanFailureInputs for the table layout that also has delaySeconds and share
 * columns, and reuses DeleteData from CanFailureInputFactory. The share column is a string:
 * ShareCodec.Apply decodes it onto a loaded object, and ShareCodec.ToDbString produces it when
 * saving. Entries whose IsSubscriber is true store NULL in canNodeId and number. Every other entry
 * stores its CAN node id and number.
 */
using ObsaTra.Model.Data;
using System;
using System.Data.Common;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class CanFailureInputFactory_63 : CanFailureInputFactory
    {
        public CanFailureInputFactory_63()
        {
            sqlTableName = "CanFailureInputs";
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }
        /// <summary>
        /// Reads DELAYSECONDS and SHARE in addition to the base columns. ShareCodec.Apply is called
        /// last, after the CAN node is attached, so every other field is already set when the share
        /// string is applied.
        /// </summary>
        protected override SmartProduct NewSmartProduct(Int16 moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            CanFailureInputs canFailureInputs = new CanFailureInputs(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ID"))
            {
                ModuleNr = moduleNr,
                Number = GetInt32FieldValue(sQLiteDataReader, "NUMBER"),
                Severity = (ServertyEnum)GetInt32FieldValue(sQLiteDataReader, "SEVERITY"),
                Text = GetStringFieldValue(sQLiteDataReader, "TEXT"),
                DisplayIds = GetStringFieldValue(sQLiteDataReader, "DISPLAYIDS"),
                RepeatIntervalSeconds = GetInt32FieldValue(sQLiteDataReader, "REPEATINTERVALSECONDS"),
                DelaySeconds = GetInt32FieldValue(sQLiteDataReader, "DELAYSECONDS"),
                LockWhenActive = (LockWhenActiveEnum)GetInt32FieldValue(sQLiteDataReader, "LOCKWHENACTIVE")
            };
            canFailureInputs.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CANNODEID"))));
            ShareCodec.Apply(canFailureInputs, GetStringFieldValue(sQLiteDataReader, "SHARE"));

            return canFailureInputs;
        }
        /// <summary>
        /// The row is chosen by dbKey.Key1 as id. The share string is encoded from the object on
        /// every update, so the stored share column follows the object's current share state.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int ret = -1;

            CanFailureInputs canFailureInputs = (CanFailureInputs)smartProduct;

            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLiteCommand, "CanFailureInputs");

                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterString("text", canFailureInputs.Text);
                sqlCommandGenerator.AddParameterString("displayIds", canFailureInputs.DisplayIds);
                sqlCommandGenerator.AddParameterInt32("repeatIntervalSeconds", canFailureInputs.RepeatIntervalSeconds);
                sqlCommandGenerator.AddParameterInt32("delaySeconds", canFailureInputs.DelaySeconds);
                sqlCommandGenerator.AddParameterInt32("severity", (int)canFailureInputs.Severity);
                sqlCommandGenerator.AddParameterInt32("lockWhenActive", (int)(canFailureInputs.LockWhenActive));
                sqlCommandGenerator.AddParameterString("share", ShareCodec.ToDbString(canFailureInputs));

                // If the entry is added by a share. Do not update the otherwise used index and provide a null value
                if(canFailureInputs.IsSubscriber)
                {
                    sqlCommandGenerator.AddParameterInt32("canNodeId", null);
                    sqlCommandGenerator.AddParameterInt32("number", null);
                }
                else
                {
                    // A non-subscriber writes its CAN node id and number, the same values AddData
                    // stores for it.
                    sqlCommandGenerator.AddParameterInt32("canNodeId", canFailureInputs.CanNode.Id);
                    sqlCommandGenerator.AddParameterInt32("number", canFailureInputs.Number);
                }


                ret = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return ret;
        }

        /// <summary>
        /// Inserts with the extended column list. id is omitted and read back afterwards, as in the
        /// base AddData.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int ret = -1;

            CanFailureInputs canFailureInputs = (CanFailureInputs)smartProduct;


            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sQLiteCommand.CommandText = "INSERT INTO CanFailureInputs (canNodeId, number, severity, text, displayIds, repeatIntervalSeconds, delaySeconds, share, lockWhenActive) " +
                                                                                                       "VALUES (:canNodeId, :number, :severity, :text, :displayIds, :repeatIntervalSeconds, " +
                                                                                                               ":delaySeconds, :share, :lockWhenActive)";
                // Parameters are bound by name to the :placeholders. Adding canNodeId and number
                // last, out of column order, therefore does not change which value lands in which
                // column.
                sQLiteCommand.Parameters.Add("severity", System.Data.DbType.Int32).Value = canFailureInputs.Severity;
                sQLiteCommand.Parameters.Add("text", System.Data.DbType.String).Value = canFailureInputs.Text;
                sQLiteCommand.Parameters.Add("displayIds", System.Data.DbType.String).Value = canFailureInputs.DisplayIds;
                sQLiteCommand.Parameters.Add("repeatIntervalSeconds", System.Data.DbType.Int32).Value = canFailureInputs.RepeatIntervalSeconds;
                sQLiteCommand.Parameters.Add("delaySeconds", System.Data.DbType.Int32).Value = canFailureInputs.DelaySeconds;
                sQLiteCommand.Parameters.Add("lockWhenActive", System.Data.DbType.Int32).Value = canFailureInputs.LockWhenActive;
                sQLiteCommand.Parameters.Add("share", System.Data.DbType.String).Value = ShareCodec.ToDbString(canFailureInputs);
                // Shared items has no valid entry here. Setting them to null to avoid problems
                if (canFailureInputs.IsSubscriber)
                {
                    sQLiteCommand.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = null;
                    sQLiteCommand.Parameters.Add("number", System.Data.DbType.Int32).Value = null;
                }
                else
                {
                    sQLiteCommand.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = canFailureInputs.CanNode.Id;
                    sQLiteCommand.Parameters.Add("number", System.Data.DbType.Int32).Value = canFailureInputs.Number;
                }

                ret = sQLiteCommand.ExecuteNonQuery();
                // As in the base AddData, ModuleNr and Id are set only when the result is not -1.
                // A subscriber entry gets its id the same way as any other entry.
                if(ret != -1)
                {
                    canFailureInputs.ModuleNr = smartProduct.ModuleNr;
                    canFailureInputs.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "CanFailureInputs", "id");
                }
            }
            return ret;
        }
    }
}
