/*
 * Maps rows of the AutoCleanerConfig table to AutoCleanerConfig objects keyed by canNodeId, and
 * writes them back. NewSmartProduct is called with a reader on one row. It builds the object,
 * attaches a CanNode and a FlowCounter resolved through DBUtilities, then copies the integer
 * settings across. UpdateData, AddData and DeleteData each open a command on the CONFIG_MODULE
 * connection for the product's module number. Each returns the row count reported by
 * ExecuteNonQuery.
 */
namespace ObsaTra.Model.DataFactory
{
    using ObsaTra.Model.Data;
    using System;
    using System.Data.SQLite;

    public class AutoCleanerConfigFactory : SmartFactory
    {
        /// <summary>
        /// The inherited table name is set before the SELECT text because the text interpolates it.
        /// Swapping the two lines would build the query from whatever sqlTableName held before.
        /// </summary>
        public AutoCleanerConfigFactory()
        {
            this.sqlTableName = "AutoCleanerConfig";
            sqlSelectText = $"SELECT * FROM {this.sqlTableName}";
        }

        /// <summary>
        /// The object's identity is the row's canNodeId. The same value comes back through Id when
        /// UpdateData and DeleteData later locate the row.
        /// </summary>
        protected override SmartProduct NewSmartProduct(Int16 moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            Int32 canNodeId = GetInt32FieldValue(sQLiteDataReader, "canNodeId");

            AutoCleanerConfig autoCleanerConfig = new AutoCleanerConfig(moduleNr, canNodeId);
            // The CanNode gets a key from CreateDbKeyNullable. The FlowCounter below is built from
            // a plain DBKey and loaded through CreateSmartProduct, so that call must return a
            // FlowCounter for typeof(FlowCounter) or the cast throws.
            autoCleanerConfig.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, canNodeId)));
            autoCleanerConfig.SetFlowCounter(
                (FlowCounter)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "flowCounterId"))
                , typeof(FlowCounter)));

            // The enum is stored by its numeric value. A column value of 2 becomes the LyeTypeEnum
            // member whose value is 2, so renumbering enum members changes how existing rows read.
            autoCleanerConfig.LyeType = (LyeTypeEnum)GetInt32FieldValue(sQLiteDataReader, "lyeType");
            autoCleanerConfig.MaxWaterFlowMlPerSec = GetInt32FieldValue(sQLiteDataReader, "maxWaterFlowMlPerSec");
            autoCleanerConfig.MaxSodaFlowMlPerSec = GetInt32FieldValue(sQLiteDataReader, "maxSodaFlowMlPerSec");
            autoCleanerConfig.MaxLyeFlowMlPerSec = GetInt32FieldValue(sQLiteDataReader, "maxLyeFlowMlPerSec");
            autoCleanerConfig.LyeContainerVolumeMl = GetInt32FieldValue(sQLiteDataReader, "lyeContainerVolumeMl");
            autoCleanerConfig.SupplyAmountMl = GetInt32FieldValue(sQLiteDataReader, "supplyAmountMl");
            autoCleanerConfig.AquastopAmountWaterL = GetInt32FieldValue(sQLiteDataReader, "aquastopAmountWaterL");
            autoCleanerConfig.AquastopAmountSodaL = GetInt32FieldValue(sQLiteDataReader, "aquastopAmountSodaL");
            autoCleanerConfig.InflowRateL10 = GetInt32FieldValue(sQLiteDataReader, "inflowRateL10");

            return autoCleanerConfig;
        }

        /// <summary>
        /// The row is matched on canNodeId taken from the object's Id, and the dbKey argument is
        /// not read. canNodeId is the only parameter added with true as the third argument, as the
        /// identifying column is in the other factories.
        /// </summary>
        internal override Int32 UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            Int32 smartProductsModified = -1;
            AutoCleanerConfig autoCleanerConfig = (AutoCleanerConfig)smartProduct;

            using (var command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator gen = new SqlCommandGenerator(command, sqlTableName, false);
                gen.AddParameterInt32("canNodeId", autoCleanerConfig.Id, true);
                // flowCounterId is taken from GetIntOrNullKey1 of the attached FlowCounter, not
                // from a field of the config itself. The stored value therefore follows whichever
                // FlowCounter object is set.
                gen.AddParameterInt32("flowCounterId", DBUtilities.GetIntOrNullKey1(autoCleanerConfig.FlowCounter), false);
                gen.AddParameterInt32("lyeType", (Int32)autoCleanerConfig.LyeType, false);
                gen.AddParameterInt32("maxWaterFlowMlPerSec", autoCleanerConfig.MaxWaterFlowMlPerSec, false);
                gen.AddParameterInt32("maxSodaFlowMlPerSec", autoCleanerConfig.MaxSodaFlowMlPerSec, false);
                gen.AddParameterInt32("maxLyeFlowMlPerSec", autoCleanerConfig.MaxLyeFlowMlPerSec, false);
                gen.AddParameterInt32("lyeContainerVolumeMl", autoCleanerConfig.LyeContainerVolumeMl, false);
                gen.AddParameterInt32("supplyAmountMl", autoCleanerConfig.SupplyAmountMl, false);
                gen.AddParameterInt32("aquastopAmountWaterL", autoCleanerConfig.AquastopAmountWaterL, false);
                gen.AddParameterInt32("aquastopAmountSodaL", autoCleanerConfig.AquastopAmountSodaL, false);
                gen.AddParameterInt32("inflowRateL10", autoCleanerConfig.InflowRateL10, false);
                smartProductsModified = gen.GetUpdateCommand().ExecuteNonQuery();
            }

            return smartProductsModified;
        }

        /// <summary>
        /// Unlike the taplines table, the key column canNodeId is part of the INSERT, so the caller
        /// must set Id before adding. Whether a repeated canNodeId is rejected depends on the table
        /// definition, not on this code.
        /// </summary>
        internal override Int32 AddData(SmartProduct smartProduct)
        {
            Int32 smartProductsAdded = -1;
            AutoCleanerConfig autoCleanerConfig = (AutoCleanerConfig)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sqlCommand.CommandText =
                    $"INSERT INTO {sqlTableName} "
                    + "(canNodeId, flowCounterId, lyeType, maxWaterFlowMlPerSec, maxSodaFlowMlPerSec, maxLyeFlowMlPerSec, lyeContainerVolumeMl, supplyAmountMl, aquastopAmountWaterL, aquastopAmountSodaL, inflowRateL10) " +
                    "VALUES (:canNodeId, :flowCounterId, :lyeType, :maxWaterFlowMlPerSec, :maxSodaFlowMlPerSec, :maxLyeFlowMlPerSec, :lyeContainerVolumeMl, :supplyAmountMl, :aquastopAmountWaterL, :aquastopAmountSodaL, :inflowRateL10)";

                sqlCommand.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = autoCleanerConfig.Id;
                sqlCommand.Parameters.Add("flowCounterId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(autoCleanerConfig.FlowCounter);
                sqlCommand.Parameters.Add("lyeType", System.Data.DbType.Int32).Value = (Int32)autoCleanerConfig.LyeType;
                sqlCommand.Parameters.Add("maxWaterFlowMlPerSec", System.Data.DbType.Int32).Value = autoCleanerConfig.MaxWaterFlowMlPerSec;
                sqlCommand.Parameters.Add("maxSodaFlowMlPerSec", System.Data.DbType.Int32).Value = autoCleanerConfig.MaxSodaFlowMlPerSec;
                sqlCommand.Parameters.Add("maxLyeFlowMlPerSec", System.Data.DbType.Int32).Value = autoCleanerConfig.MaxLyeFlowMlPerSec;
                sqlCommand.Parameters.Add("lyeContainerVolumeMl", System.Data.DbType.Int32).Value = autoCleanerConfig.LyeContainerVolumeMl;
                sqlCommand.Parameters.Add("supplyAmountMl", System.Data.DbType.Int32).Value = autoCleanerConfig.SupplyAmountMl;
                sqlCommand.Parameters.Add("aquastopAmountWaterL", System.Data.DbType.Int32).Value = autoCleanerConfig.AquastopAmountWaterL;
                sqlCommand.Parameters.Add("aquastopAmountSodaL", System.Data.DbType.Int32).Value = autoCleanerConfig.AquastopAmountSodaL;
                sqlCommand.Parameters.Add("inflowRateL10", System.Data.DbType.Int32).Value = autoCleanerConfig.InflowRateL10;

                smartProductsAdded = sqlCommand.ExecuteNonQuery();
            }

            return smartProductsAdded;
        }

        /// <summary>
        /// Deletes every row whose canNodeId equals the object's Id. The count of removed rows is
        /// returned, 0 when none matched.
        /// </summary>
        internal override Int32 DeleteData(SmartProduct smartProduct)
        {
            Int32 smartProductsDeleted = -1;
            AutoCleanerConfig autoCleanerConfig = (AutoCleanerConfig)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sqlCommand.CommandText = $"DELETE FROM {sqlTableName} WHERE canNodeId=:canNodeId";
                sqlCommand.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = autoCleanerConfig.Id;

                smartProductsDeleted = sqlCommand.ExecuteNonQuery();
            }

            return smartProductsDeleted;
        }
    }
}
