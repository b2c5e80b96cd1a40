/*
 * Extends ContainerScalePoolFactory and reads the same six minute and flag columns as
 * ContainerScalePoolFactory_49. It neither reads nor writes the drawPauseSeconds and price
 * columns. The two _Obsolete properties are set to int.MinValue and double.MinValue instead of
 * column values, so no value for them reaches the database through this factory. The constructor
 * and DeleteData come from the base class.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    public class ContainerScalePoolFactory_65 : ContainerScalePoolFactory
    {
        /// <summary>
        /// base() runs ContainerScalePoolFactory's constructor, which sets the table name and the
        /// SELECT * text; nothing else is set here.
        /// </summary>
        public ContainerScalePoolFactory_65() : base()
        {

        }

        /// <summary>
        /// Matches ContainerScalePoolFactory_49's mapping except for the two _Obsolete properties.
        /// The inherited SELECT * is unchanged, so any DRAWPAUSESECONDS or PRICE column in the
        /// result is simply not read.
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
            // These two values are fixed, not taken from the reader. UpdateData and AddData here
            // never write these properties, so the fixed values stay in memory only.
            containerScalePool.DrawPauseSeconds_Obsolete = int.MinValue;
            containerScalePool.PreDrawAllowed = GetBooleanFieldValue(sQLiteDataReader, "PREDRAWALLOWED");
            containerScalePool.Price_Obsolete = double.MinValue;

            containerScalePool.SetDrinkArticle((DrinkArticle)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ARTICLEID")), typeof(DrinkArticle)));
            // The article key is a plain DBKey and the billable key goes through
            // CreateDbKeyNullable. Only BillableKey is tested for null when writing.
            containerScalePool.SetBillableKey((Data.Key)DBUtilities.CreateSmartProduct(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "BILLABLEKEYID")), typeof(Data.Key)));

            containerScalePool.MinusCreditDeleteMinutes = GetInt32FieldValue(sQLiteDataReader, "MINUSCREDITDELETEMINUTES");
            containerScalePool.PoolSettleMinutes = GetInt32FieldValue(sQLiteDataReader, "POOLSETTLEMINUTES");
            containerScalePool.PoolDebitConversionMinutes = GetInt32FieldValue(sQLiteDataReader, "POOLDEBITCONVERSIONMINUTES");
            containerScalePool.UseGlobalSettings = GetBooleanFieldValue(sQLiteDataReader, "USEGLOBALSETTINGS");
            containerScalePool.StaffAllowed = GetBooleanFieldValue(sQLiteDataReader, "STAFFALLOWED");
            containerScalePool.BreakfastAllowed = GetBooleanFieldValue(sQLiteDataReader, "BREAKFASTALLOWED");

            return containerScalePool;
        }

        /// <summary>
        /// Same columns as ContainerScalePoolFactory_49's UpdateData minus drawPauseSeconds and
        /// price. An update therefore leaves those columns, if the table has them, as they were.
        /// The target row is dbKey.Key1.KeyInt32.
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
                if (containerScalePool.BillableKey != null)
                {
                    sqlCommandGenerator.AddParameterInt32("billableKeyId", containerScalePool.BillableKey.Id);
                }
                else
                {
                    // A null BillableKey takes the overload with no value, because reading .Id on
                    // it would throw.
                    sqlCommandGenerator.AddParameterInt32("billableKeyId");
                }

                sqlCommandGenerator.AddParameterInt32("overToleranceMl", containerScalePool.OverToleranceMl);
                sqlCommandGenerator.AddParameterInt32("overToleranceMaxMl", containerScalePool.OverToleranceMaxMl);
                sqlCommandGenerator.AddParameterInt32("overToleranceRangePercent", containerScalePool.OverToleranceRangePercent);
                sqlCommandGenerator.AddParameterInt32("lowTolerancePercent", containerScalePool.LowTolerancePercent);
                sqlCommandGenerator.AddParameterBoolean("preDrawAllowed", containerScalePool.PreDrawAllowed);

                // MinusCreditDeleteMinutes is passed unchanged here, while AddData passes it
                // through DBUtilities.GetIntOrNull first.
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
        /// Inserts thirteen columns: the fifteen of ContainerScalePoolFactory_49 without
        /// drawPauseSeconds and price. Any such columns in the table get whatever the table
        /// definition supplies.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int numberOfAffectedRows = -1;
            ContainerScalePool containerScalePool = (ContainerScalePool)smartProduct;
            using (System.Data.SQLite.SQLiteCommand sqlAddCommand = new System.Data.SQLite.SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // The thirteen placeholders are bound by name to the thirteen parameters added
                // below, so the column list, the VALUES list and the parameters must change
                // together.
                sqlAddCommand.CommandText
                    = "INSERT INTO ContainerScalePools (articleId, billableKeyId, overToleranceMl, overToleranceMaxMl, overToleranceRangePercent, lowTolerancePercent, preDrawAllowed, minusCreditDeleteMinutes, poolSettleMinutes, poolDebitConversionMinutes, useGlobalSettings, staffAllowed, breakfastAllowed) VALUES (:articleId, :billableKeyId, :overToleranceMl, :overToleranceMaxMl, :overToleranceRangePercent, :lowTolerancePercent, :preDrawAllowed,:minusCreditDeleteMinutes, :poolSettleMinutes, :poolDebitConversionMinutes, :useGlobalSettings, :staffAllowed, :breakfastAllowed)";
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
                sqlAddCommand.Parameters.Add("preDrawAllowed", System.Data.DbType.Boolean).Value = containerScalePool.PreDrawAllowed;

                // Only this value is passed through DBUtilities.GetIntOrNull; the five new values
                // after it are bound as they are.
                sqlAddCommand.Parameters.Add("minusCreditDeleteMinutes", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(containerScalePool.MinusCreditDeleteMinutes);
                sqlAddCommand.Parameters.Add("poolSettleMinutes", System.Data.DbType.Int32).Value = containerScalePool.PoolSettleMinutes;
                sqlAddCommand.Parameters.Add("poolDebitConversionMinutes", System.Data.DbType.Int32).Value = containerScalePool.PoolDebitConversionMinutes;
                sqlAddCommand.Parameters.Add("useGlobalSettings", System.Data.DbType.Boolean).Value = containerScalePool.UseGlobalSettings;
                sqlAddCommand.Parameters.Add("staffAllowed", System.Data.DbType.Boolean).Value = containerScalePool.StaffAllowed;
                sqlAddCommand.Parameters.Add("breakfastAllowed", System.Data.DbType.Boolean).Value = containerScalePool.BreakfastAllowed;

                numberOfAffectedRows = sqlAddCommand.ExecuteNonQuery();

                // The stored id is copied onto the product here, so the inherited DeleteData,
                // which matches on Id, can find the row.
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
