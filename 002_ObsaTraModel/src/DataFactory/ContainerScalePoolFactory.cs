/*
 * Maps rows of the ContainerScalePools table to ContainerScalePool objects and writes them back to
 * the module's configuration database. A row holds tolerance values, a pre-draw flag, two values
 * kept under _Obsolete property names, a drink article ID and an optional billable key ID.
 * NewSmartProduct passes both IDs to DBUtilities.CreateSmartProduct to get the related objects,
 * while UpdateData and AddData store only their Id values. ContainerScalePoolFactory_49 and
 * ContainerScalePoolFactory_65 derive from this class, reuse its constructor and DeleteData, and
 * replace the other three methods.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    public class ContainerScalePoolFactory : SmartFactory
    {
        public ContainerScalePoolFactory()
        {
            // The derived factories reach this constructor through base(), so this table name and
            // this SELECT * text also serve the extra columns they read.
            sqlTableName = "ContainerScalePools";
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, System.Data.SQLite.SQLiteDataReader sQLiteDataReader)
        {
            ContainerScalePool containerScalePool
                = new ContainerScalePool(moduleNr, int.MinValue);
            containerScalePool.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
            containerScalePool.OverToleranceMl = GetInt32FieldValue(sQLiteDataReader, "OVERTOLERANCEML");
            containerScalePool.OverToleranceMaxMl = GetInt32FieldValue(sQLiteDataReader, "OVERTOLERANCEMAXML");
            containerScalePool.OverToleranceRangePercent = GetInt32FieldValue(sQLiteDataReader, "OVERTOLERANCERANGEPERCENT");
            containerScalePool.LowTolerancePercent = GetInt32FieldValue(sQLiteDataReader, "LOWTOLERANCEPERCENT");
            // Both _Obsolete properties are still read from DRAWPAUSESECONDS and PRICE here and
            // written by UpdateData and AddData. Those statements name both columns, so the table
            // must have them for this factory to write.
            containerScalePool.DrawPauseSeconds_Obsolete = GetInt32FieldValue(sQLiteDataReader, "DRAWPAUSESECONDS");
            containerScalePool.PreDrawAllowed = GetBooleanFieldValue(sQLiteDataReader, "PREDRAWALLOWED");
            containerScalePool.Price_Obsolete = GetDoubleFieldValue(sQLiteDataReader, "PRICE");

            // ARTICLEID is wrapped in a plain DBKey, while BILLABLEKEYID goes through
            // CreateDbKeyNullable. This matches the writers below: they test BillableKey for null
            // but read DrinkArticle.Id directly.
            containerScalePool.SetDrinkArticle((DrinkArticle)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ARTICLEID")), typeof(DrinkArticle)));
            containerScalePool.SetBillableKey((Data.Key)DBUtilities.CreateSmartProduct(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "BILLABLEKEYID")), typeof(Data.Key)));

            return containerScalePool;
        }

        /// <summary>
        /// Overwrites the row whose id is dbKey.Key1.KeyInt32, which need not equal
        /// containerScalePool.Id, and returns the ExecuteNonQuery count.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int numberOfAffectedRows = -1;
            ContainerScalePool containerScalePool = (ContainerScalePool)smartProduct;
            using (System.Data.SQLite.SQLiteCommand sqlAddCommand = new System.Data.SQLite.SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                var sqlCommandGenerator = new SqlCommandGenerator(sqlAddCommand, "ContainerScalePools", false);
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("articleId", containerScalePool.DrinkArticle.Id);
                // Reading .Id on a null BillableKey would throw. For that case the
                // AddParameterInt32 overload that takes only the name is used, so the column is
                // still part of the update.
                if (containerScalePool.BillableKey != null)
                {
                    sqlCommandGenerator.AddParameterInt32("billableKeyId", containerScalePool.BillableKey.Id);
                }
                else 
                { 
                    sqlCommandGenerator.AddParameterInt32("billableKeyId");   
                }
                
                sqlCommandGenerator.AddParameterInt32("overToleranceMl", containerScalePool.OverToleranceMl);
                sqlCommandGenerator.AddParameterInt32("overToleranceMaxMl", containerScalePool.OverToleranceMaxMl);
                sqlCommandGenerator.AddParameterInt32("overToleranceRangePercent", containerScalePool.OverToleranceRangePercent);
                sqlCommandGenerator.AddParameterInt32("lowTolerancePercent", containerScalePool.LowTolerancePercent);
                sqlCommandGenerator.AddParameterInt32("drawPauseSeconds", containerScalePool.DrawPauseSeconds_Obsolete);
                sqlCommandGenerator.AddParameterBoolean("preDrawAllowed", containerScalePool.PreDrawAllowed);
                sqlCommandGenerator.AddParameterDouble("price", containerScalePool.Price_Obsolete);


                numberOfAffectedRows = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return numberOfAffectedRows;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int numberOfAffectedRows = -1;
            ContainerScalePool containerScalePool = (ContainerScalePool)smartProduct;
            using (System.Data.SQLite.SQLiteCommand sqlAddCommand = new System.Data.SQLite.SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // id is not in the column list, so its value comes from the table definition and
                // GetIndexOfRow reads it back below. Each placeholder is bound by name to one of
                // the parameters added next.
                sqlAddCommand.CommandText
                    = "INSERT INTO ContainerScalePools (articleId, billableKeyId, overToleranceMl, overToleranceMaxMl, overToleranceRangePercent, lowTolerancePercent, drawPauseSeconds, preDrawAllowed, price) VALUES (:articleId, :billableKeyId, :overToleranceMl, :overToleranceMaxMl, :overToleranceRangePercent, :lowTolerancePercent, :drawPauseSeconds, :preDrawAllowed, :price)";
                sqlAddCommand.Parameters.Add("articleId", System.Data.DbType.Int32).Value = containerScalePool.DrinkArticle.Id;
                if (containerScalePool.BillableKey != null)
                {
                    sqlAddCommand.Parameters.Add("billableKeyId", System.Data.DbType.Int32).Value = containerScalePool.BillableKey.Id;
                }
                else
                {
                    // The parameter is still added when there is no billable key, so the
                    // :billableKeyId placeholder always has a matching parameter; only its Value
                    // is null.
                    sqlAddCommand.Parameters.Add("billableKeyId", System.Data.DbType.Int32).Value = null;
                }
                sqlAddCommand.Parameters.Add("overToleranceMl", System.Data.DbType.Int32).Value = containerScalePool.OverToleranceMl;
                sqlAddCommand.Parameters.Add("overToleranceMaxMl", System.Data.DbType.Int32).Value = containerScalePool.OverToleranceMaxMl;
                sqlAddCommand.Parameters.Add("overToleranceRangePercent", System.Data.DbType.Int32).Value = containerScalePool.OverToleranceRangePercent;
                sqlAddCommand.Parameters.Add("lowTolerancePercent", System.Data.DbType.Int32).Value = containerScalePool.LowTolerancePercent;
                sqlAddCommand.Parameters.Add("drawPauseSeconds", System.Data.DbType.Int32).Value = containerScalePool.DrawPauseSeconds_Obsolete;
                sqlAddCommand.Parameters.Add("preDrawAllowed", System.Data.DbType.Boolean).Value = containerScalePool.PreDrawAllowed;
                sqlAddCommand.Parameters.Add("price", System.Data.DbType.Double).Value = containerScalePool.Price_Obsolete;
                numberOfAffectedRows = sqlAddCommand.ExecuteNonQuery();

                // Only after the insert does the product get its stored id, which DeleteData needs
                // to find the row.
                if (numberOfAffectedRows != -1)
                {
                    // Read last added ID
                    containerScalePool.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "ContainerScalePools", "id");
                }
            }

            return numberOfAffectedRows;
        }

        /// <summary>
        /// Deletes the row that matches the product's Id and returns 0 if none matches. Neither
        /// derived factory overrides this method, so both use it.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int numberOfAffectedRows = -1;
            ContainerScalePool containerScalePool = (ContainerScalePool)smartProduct;
            using (System.Data.SQLite.SQLiteCommand sqlDeleteCommand = new System.Data.SQLite.SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sqlDeleteCommand.CommandText
                    = "DELETE FROM ContainerScalePools WHERE id=:id";
                sqlDeleteCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = containerScalePool.Id;

                numberOfAffectedRows = sqlDeleteCommand.ExecuteNonQuery();

            }

            return numberOfAffectedRows;
        }
    }
}
