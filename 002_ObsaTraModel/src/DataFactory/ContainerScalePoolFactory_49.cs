/*
 * Extends ContainerScalePoolFactory so that it also reads and writes six more ContainerScalePools
 * columns: three minute counts and three flags. It keeps the base constructor (same table and
 * SELECT * text) and the base DeleteData. Its other three methods repeat the base mapping in full
 * and then add the new fields, without calling the base methods. Both _Obsolete properties are
 * still read and written alongside the new columns.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    public class ContainerScalePoolFactory_49 : ContainerScalePoolFactory
    {
        /// <summary>
        /// base() runs ContainerScalePoolFactory's constructor, which sets sqlTableName and
        /// sqlSelectText; nothing else is set here.
        /// </summary>
        public ContainerScalePoolFactory_49() : base()
        {
        }

        /// <summary>
        /// The first part repeats the base NewSmartProduct line by line, and the base method is
        /// never called. A change to a shared column therefore has to be made in the base class and
        /// in each derived factory.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, System.Data.SQLite.SQLiteDataReader sQLiteDataReader)
        {
            ContainerScalePool containerScalePool
                = new ContainerScalePool(moduleNr, int.MinValue); 
            containerScalePool.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
            containerScalePool.OverToleranceMl = GetInt32FieldValue(sQLiteDataReader, "OVERTOLERANCEML");
            containerScalePool.OverToleranceMaxMl = GetInt32FieldValue(sQLiteDataReader, "OVERTOLERANCEMAXML");
            containerScalePool.OverToleranceRangePercent = GetInt32FieldValue(sQLiteDataReader, "OVERTOLERANCERANGEPERCENT");
            containerScalePool.LowTolerancePercent = GetInt32FieldValue(sQLiteDataReader, "LOWTOLERANCEPERCENT");
            containerScalePool.DrawPauseSeconds_Obsolete = GetInt32FieldValue(sQLiteDataReader, "DRAWPAUSESECONDS");
            containerScalePool.PreDrawAllowed = GetBooleanFieldValue(sQLiteDataReader, "PREDRAWALLOWED");
            containerScalePool.Price_Obsolete = GetDoubleFieldValue(sQLiteDataReader, "PRICE");

            // As in the base mapping, the article key is a plain DBKey and the billable key goes
            // through CreateDbKeyNullable, so only the billable key is tested for null when
            // writing.
            containerScalePool.SetDrinkArticle((DrinkArticle)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ARTICLEID")), typeof(DrinkArticle)));
            containerScalePool.SetBillableKey((Data.Key)DBUtilities.CreateSmartProduct(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "BILLABLEKEYID")), typeof(Data.Key)));

            // These six columns are read here and in ContainerScalePoolFactory_65, but not by the
            // base factory. An object loaded through the base factory keeps whatever values its
            // constructor leaves in these properties.
            containerScalePool.MinusCreditDeleteMinutes = GetInt32FieldValue(sQLiteDataReader, "MINUSCREDITDELETEMINUTES");
            containerScalePool.PoolSettleMinutes = GetInt32FieldValue(sQLiteDataReader, "POOLSETTLEMINUTES");
            containerScalePool.PoolDebitConversionMinutes = GetInt32FieldValue(sQLiteDataReader, "POOLDEBITCONVERSIONMINUTES");
            containerScalePool.UseGlobalSettings = GetBooleanFieldValue(sQLiteDataReader, "USEGLOBALSETTINGS");
            containerScalePool.StaffAllowed = GetBooleanFieldValue(sQLiteDataReader, "STAFFALLOWED");
            containerScalePool.BreakfastAllowed = GetBooleanFieldValue(sQLiteDataReader, "BREAKFASTALLOWED");

            return containerScalePool;
        }

        /// <summary>
        /// Writes the same columns as the base UpdateData plus the six new ones, to the row named
        /// by dbKey.Key1.KeyInt32, and returns the ExecuteNonQuery count.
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
                // A null BillableKey takes the overload with no value, because reading .Id on it
                // would throw.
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

                // MinusCreditDeleteMinutes is passed unchanged here, while AddData first passes it
                // through DBUtilities.GetIntOrNull. The other five new values are passed unchanged
                // in both methods.
                sqlCommandGenerator.AddParameterInt32("minusCreditDeleteMinutes", containerScalePool.MinusCreditDeleteMinutes);
                sqlCommandGenerator.AddParameterInt32("poolSettleMinutes", containerScalePool.PoolSettleMinutes);
                sqlCommandGenerator.AddParameterInt32("poolDebitConversionMinutes", containerScalePool.PoolDebitConversionMinutes);
                sqlCommandGenerator.AddParameterBoolean("useGlobalSettings", containerScalePool.UseGlobalSettings);
                sqlCommandGenerator.AddParameterBoolean("staffAllowed", containerScalePool.StaffAllowed);
                sqlCommandGenerator.AddParameterBoolean("breakfastAllowed", containerScalePool.BreakfastAllowed);


                numberOfAffectedRows = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return numberOfAffectedRows;
        }

        /// <summary>
        /// Inserts one row covering all fifteen columns except id, then reads the new id back onto
        /// the product. The count from ExecuteNonQuery is returned.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int numberOfAffectedRows = -1;
            ContainerScalePool containerScalePool = (ContainerScalePool)smartProduct;
            using (System.Data.SQLite.SQLiteCommand sqlAddCommand = new System.Data.SQLite.SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Each of the fifteen placeholders has a parameter of the same name below. Adding
                // a column means changing the column list, the VALUES list and the parameters
                // together.
                sqlAddCommand.CommandText
                    = "INSERT INTO ContainerScalePools (articleId, billableKeyId, overToleranceMl, overToleranceMaxMl, overToleranceRangePercent, lowTolerancePercent, drawPauseSeconds, preDrawAllowed, price, minusCreditDeleteMinutes, poolSettleMinutes, poolDebitConversionMinutes, useGlobalSettings, staffAllowed, breakfastAllowed) VALUES (:articleId, :billableKeyId, :overToleranceMl, :overToleranceMaxMl, :overToleranceRangePercent, :lowTolerancePercent, :drawPauseSeconds, :preDrawAllowed, :price, :minusCreditDeleteMinutes, :poolSettleMinutes, :poolDebitConversionMinutes, :useGlobalSettings, :staffAllowed, :breakfastAllowed)";
                sqlAddCommand.Parameters.Add("articleId", System.Data.DbType.Int32).Value = containerScalePool.DrinkArticle.Id;
                if (containerScalePool.BillableKey != null)
                {
                    sqlAddCommand.Parameters.Add("billableKeyId", System.Data.DbType.Int32).Value = containerScalePool.BillableKey.Id;
                }
                else
                {
                    // The parameter is still added when there is no billable key, so
                    // :billableKeyId is always bound; only its Value is null.
                    sqlAddCommand.Parameters.Add("billableKeyId", System.Data.DbType.Int32).Value = null;
                }
                sqlAddCommand.Parameters.Add("overToleranceMl", System.Data.DbType.Int32).Value = containerScalePool.OverToleranceMl;
                sqlAddCommand.Parameters.Add("overToleranceMaxMl", System.Data.DbType.Int32).Value = containerScalePool.OverToleranceMaxMl;
                sqlAddCommand.Parameters.Add("overToleranceRangePercent", System.Data.DbType.Int32).Value = containerScalePool.OverToleranceRangePercent;
                sqlAddCommand.Parameters.Add("lowTolerancePercent", System.Data.DbType.Int32).Value = containerScalePool.LowTolerancePercent;
                sqlAddCommand.Parameters.Add("drawPauseSeconds", System.Data.DbType.Int32).Value = containerScalePool.DrawPauseSeconds_Obsolete;
                sqlAddCommand.Parameters.Add("preDrawAllowed", System.Data.DbType.Boolean).Value = containerScalePool.PreDrawAllowed;
                sqlAddCommand.Parameters.Add("price", System.Data.DbType.Double).Value = containerScalePool.Price_Obsolete;

                // Only this new value is passed through DBUtilities.GetIntOrNull before binding;
                // the five values after it are bound as they are.
                sqlAddCommand.Parameters.Add("minusCreditDeleteMinutes", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(containerScalePool.MinusCreditDeleteMinutes);
                sqlAddCommand.Parameters.Add("poolSettleMinutes", System.Data.DbType.Int32).Value = containerScalePool.PoolSettleMinutes;
                sqlAddCommand.Parameters.Add("poolDebitConversionMinutes", System.Data.DbType.Int32).Value = containerScalePool.PoolDebitConversionMinutes;
                sqlAddCommand.Parameters.Add("useGlobalSettings", System.Data.DbType.Boolean).Value = containerScalePool.UseGlobalSettings;
                sqlAddCommand.Parameters.Add("staffAllowed", System.Data.DbType.Boolean).Value = containerScalePool.StaffAllowed;
                sqlAddCommand.Parameters.Add("breakfastAllowed", System.Data.DbType.Boolean).Value = containerScalePool.BreakfastAllowed;

                numberOfAffectedRows = sqlAddCommand.ExecuteNonQuery();

                // The stored id is copied onto the product here, so a later DeleteData through the
                // base class can match the row.
                if (numberOfAffectedRows != -1)
                {
                    // Read last added ID
                    containerScalePool.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "ContainerScalePools", "id");
                }
            }

            return numberOfAffectedRows;
        }
    }
}
