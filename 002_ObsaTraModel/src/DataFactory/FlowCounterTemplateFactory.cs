/*
 * Reads and writes FlowCounterTemplates rows, each a named set of integer flow-counter settings,
 * on the CONFIG_GLOBAL connection. NewSmartProduct maps one row to a FlowCounterTemplate,
 * UpdateData rewrites the row named by a DBKey, AddData inserts and copies back the generated id,
 * and DeleteData removes a row by Id. The same five setting columns appear in the reader, the
 * update and the insert, so a new setting must be added to all three.
 */
using ObsaTra.Model.Data;
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class FlowCounterTemplateFactory : SmartFactory
    {
        public FlowCounterTemplateFactory()
            : base()
        {
            sqlSelectText = "SELECT * FROM FlowCounterTemplates";
        }

        /// <summary>
        /// Each setting is read as a 32-bit integer with no range check, so stored values reach the
        /// template unchanged.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            FlowCounterTemplate flowCounterTemplate = new FlowCounterTemplate();
            flowCounterTemplate.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
            flowCounterTemplate.Name = GetStringFieldValue(sQLiteDataReader, "NAME");
            flowCounterTemplate.ImpulsesPerLiter = GetInt32FieldValue(sQLiteDataReader, "IMPULSESPERLITER");
            flowCounterTemplate.StopCorrectionImpulses = GetInt32FieldValue(sQLiteDataReader, "STOPCORRECTIONIMPULSES");
            flowCounterTemplate.ThresholdLowImpPerSec = GetInt32FieldValue(sQLiteDataReader, "THRESHOLDLOWIMPPERSEC");
            flowCounterTemplate.AdjustTolerancePercent = GetInt32FieldValue(sQLiteDataReader, "ADJUSTTOLERANCEPERCENT");
            return flowCounterTemplate;
        }

        /// <summary>
        /// Uses dbKey.Key1 to find the row, so the key, not flowCounterTemplate.Id, decides which
        /// template is overwritten.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int retVal = -1; // no success
            FlowCounterTemplate flowCounterTemplate = (FlowCounterTemplate)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(connectionCommand, "FlowCounterTemplates", false);
                // The id parameter, the only one passed with true, comes from the key; the five
                // settings below come from the object.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterString("name", flowCounterTemplate.Name, false);
                sqlCommandGenerator.AddParameterInt32("impulsesPerLiter", flowCounterTemplate.ImpulsesPerLiter, false);
                sqlCommandGenerator.AddParameterInt32("stopCorrectionImpulses", flowCounterTemplate.StopCorrectionImpulses, false);
                sqlCommandGenerator.AddParameterInt32("thresholdLowImpPerSec", flowCounterTemplate.ThresholdLowImpPerSec, false);
                sqlCommandGenerator.AddParameterInt32("adjustTolerancePercent", flowCounterTemplate.AdjustTolerancePercent, false);

                retVal = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return retVal;
        }

        /// <summary>
        /// The database assigns the id; name and the four integer settings are bound under the
        /// names used in the statement text.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int retVal = -1; // no success
            FlowCounterTemplate flowCounterTemplate = (FlowCounterTemplate)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // Column names here are camelCase while NewSmartProduct reads them in upper case;
                // SQLite matches column names case-insensitively in SQL.
                connectionCommand.CommandText = @"INSERT INTO FlowCounterTemplates (name, impulsesPerLiter, stopCorrectionImpulses, thresholdLowImpPerSec, adjustTolerancePercent) VALUES " +
                                                                           "(:name, :impulsesPerLiter, :stopCorrectionImpulses, :thresholdLowImpPerSec, :adjustTolerancePercent)";

                connectionCommand.Parameters.Add("name", System.Data.DbType.String).Value = flowCounterTemplate.Name;
                connectionCommand.Parameters.Add("impulsesPerLiter", System.Data.DbType.Int32).Value = flowCounterTemplate.ImpulsesPerLiter;
                connectionCommand.Parameters.Add("stopCorrectionImpulses", System.Data.DbType.Int32).Value = flowCounterTemplate.StopCorrectionImpulses;
                connectionCommand.Parameters.Add("thresholdLowImpPerSec", System.Data.DbType.Int32).Value = flowCounterTemplate.ThresholdLowImpPerSec;
                connectionCommand.Parameters.Add("adjustTolerancePercent", System.Data.DbType.Int32).Value = flowCounterTemplate.AdjustTolerancePercent;

                retVal = connectionCommand.ExecuteNonQuery();
                // Reads the new id back only if the insert did not return -1, so the template's Id
                // otherwise keeps its prior value.
                if (retVal != -1)
                {
                    flowCounterTemplate.Id = GetIndexOfRow(DbId.CONFIG_GLOBAL, smartProduct.ModuleNr, "FlowCounterTemplates", "id");
                }
            }
            return retVal;
        }

        /// <summary>
        /// Deletes the row whose id equals flowCounterTemplate.Id; the returned count is 0 when no
        /// such row exists.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int retVal = -1; // no success
            FlowCounterTemplate flowCounterTemplate = (FlowCounterTemplate)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                connectionCommand.CommandText = "DELETE FROM FlowCounterTemplates WHERE id=:id";

                connectionCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = flowCounterTemplate.Id;

                retVal = connectionCommand.ExecuteNonQuery();
            }
            return retVal;
        }
    }
}
