/*
 * Extends TapPoolFactory so TapPools rows carry seven more settings: four integers
 * (MinusCreditDeleteMinutes, OutputPercentage, PoolSettleMinutes, PoolDebitConversionMinutes) and
 * three flags (UseGlobalSettings, StaffAllowed, BreakfastAllowed). It keeps the table name and
 * select text from the base constructor. Reading, updating and inserting are overridden in full
 * rather than calling the base versions, so every column is mapped again here. Deletion by Id is
 * inherited from TapPoolFactory unchanged.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    public class TapPoolFactory_49 : TapPoolFactory
    {
        /// <summary>
        /// The empty body still runs TapPoolFactory's parameterless constructor first, which sets
        /// sqlTableName to TapPools and sqlSelectText to a select of all columns.
        /// </summary>
        public TapPoolFactory_49()
        {
        }

        /// <summary>
        /// Repeats the base column mapping instead of calling base.NewSmartProduct, then adds the
        /// seven extra columns. A change to a shared column therefore has to be made in both
        /// factories.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            TapPool tapPool = new TapPool(moduleNr)
            {
                ModuleNr = moduleNr,
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Price_Obsolete = GetDoubleFieldValue(sQLiteDataReader, "PRICE"),
                MinAmountMl = GetInt32FieldValue(sQLiteDataReader, "MINAMOUNTML"),
                PreDrawAllowed = GetBooleanFieldValue(sQLiteDataReader, "PREDRAWALLOWED"),
                DrawPauseSeconds = GetInt32FieldValue(sQLiteDataReader, "DRAWPAUSESECONDS"),
                DrawBreakSeconds = GetInt32FieldValue(sQLiteDataReader, "DRAWBREAKSECONDS"),
                SinglePortionDelayMs = GetInt32FieldValue(sQLiteDataReader, "SINGLEPORTIONDELAYMS"),
                OverToleranceMl = GetInt32FieldValue(sQLiteDataReader, "OVERTOLERANCEML"),
                OverToleranceMaxMl = GetInt32FieldValue(sQLiteDataReader, "OVERTOLERANCEMAXML"),
                OverToleranceRangePercent = GetInt32FieldValue(sQLiteDataReader, "OVERTOLERANCERANGEPERCENT"),
                LowTolerancePercent = GetInt32FieldValue(sQLiteDataReader, "LOWTOLERANCEPERCENT"),
                MinusCreditDeleteMinutes = GetInt32FieldValue(sQLiteDataReader, "MINUSCREDITDELETEMINUTES"),
                OutputPercentage = GetInt32FieldValue(sQLiteDataReader, "OUTPUTPERCENTAGE"),
                PoolSettleMinutes = GetInt32FieldValue(sQLiteDataReader, "POOLSETTLEMINUTES"),
                PoolDebitConversionMinutes = GetInt32FieldValue(sQLiteDataReader, "POOLDEBITCONVERSIONMINUTES"),
                UseGlobalSettings = GetBooleanFieldValue(sQLiteDataReader, "USEGLOBALSETTINGS"),
                StaffAllowed = GetBooleanFieldValue(sQLiteDataReader, "STAFFALLOWED"),
                BreakfastAllowed = GetBooleanFieldValue(sQLiteDataReader, "BREAKFASTALLOWED")
            };
            // Related objects are attached after the initializer: the article from ARTICLEID, the
            // billable key from BILLABLEKEYID via DBUtilities, and the mode flags from MODE.
            tapPool.SetDrinkArticle(new DrinkArticle(GetInt32FieldValue(sQLiteDataReader, "ARTICLEID")));
            tapPool.SetBillableKey((Key)DBUtilities.CreateSmartProduct(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "BILLABLEKEYID")), typeof(Key)));
            tapPool.ModeFlags = GetInt32FieldValue(sQLiteDataReader, "MODE");
            // Unlike the base, the lock is passed as module number, LockTypeEnum cast and index,
            // using the SetLockDisplayLock overload that takes the parts instead of a ready Lock
            // object.
            tapPool.SetLockDisplayLock(moduleNr, (LockTypeEnum)GetInt32FieldValue(sQLiteDataReader, "LOCKTYPE"), GetInt32FieldValue(sQLiteDataReader, "LOCKINDEX"));
            return tapPool;
        }

        /// <summary>
        /// Writes every base column plus the seven extra ones to the row keyed by dbKey.Key1 and
        /// returns the ExecuteNonQuery count. As in the base, DrinkArticle and LockDisplayLock must
        /// not be null.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int i = -1;
            TapPool tapPool = (TapPool)smartProduct;
            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLiteCommand, "TapPools");
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, usedAsWhere: true);
                sqlCommandGenerator.AddParameterInt32("articleId", tapPool.DrinkArticle.Id);
                sqlCommandGenerator.AddParameterInt32("lockType", (int)tapPool.LockDisplayLock.Type);
                sqlCommandGenerator.AddParameterInt32("lockIndex", tapPool.LockDisplayLock.Index);
                // The billable key column is always included: with the key's Id when one is set,
                // otherwise through the overload that takes no value.
                if (tapPool.BillableKey != null)
                {
                    sqlCommandGenerator.AddParameterInt32("billableKeyId", tapPool.BillableKey.Id);
                }
                else
                {
                    sqlCommandGenerator.AddParameterInt32("billableKeyId");
                }
                sqlCommandGenerator.AddParameterInt32("mode", tapPool.ModeFlags);
                sqlCommandGenerator.AddParameterDouble("price", tapPool.Price_Obsolete);
                sqlCommandGenerator.AddParameterInt32("minAmountMl", tapPool.MinAmountMl);
                sqlCommandGenerator.AddParameterBoolean("preDrawAllowed", tapPool.PreDrawAllowed);
                sqlCommandGenerator.AddParameterInt32("drawPauseSeconds", tapPool.DrawPauseSeconds);
                sqlCommandGenerator.AddParameterInt32("drawBreakSeconds", tapPool.DrawBreakSeconds);
                sqlCommandGenerator.AddParameterInt32("singlePortionDelayMs", tapPool.SinglePortionDelayMs);
                sqlCommandGenerator.AddParameterInt32("overToleranceMl", tapPool.OverToleranceMl);
                sqlCommandGenerator.AddParameterInt32("overToleranceMaxMl", tapPool.OverToleranceMaxMl);
                sqlCommandGenerator.AddParameterInt32("overToleranceRangePercent", tapPool.OverToleranceRangePercent);
                sqlCommandGenerator.AddParameterInt32("lowTolerancePercent", tapPool.LowTolerancePercent);
                // The seven extra settings follow the base columns. The generator receives them as
                // plain values, without the GetIntOrNull wrapping that AddData applies to
                // minusCreditDeleteMinutes.
                sqlCommandGenerator.AddParameterInt32("minusCreditDeleteMinutes", tapPool.MinusCreditDeleteMinutes);
                sqlCommandGenerator.AddParameterInt32("OutputPercentage", tapPool.OutputPercentage);
                sqlCommandGenerator.AddParameterInt32("poolSettleMinutes", tapPool.PoolSettleMinutes);
                sqlCommandGenerator.AddParameterInt32("poolDebitConversionMinutes", tapPool.PoolDebitConversionMinutes);
                sqlCommandGenerator.AddParameterBoolean("useGlobalSettings", tapPool.UseGlobalSettings);
                sqlCommandGenerator.AddParameterBoolean("staffAllowed", tapPool.StaffAllowed);
                sqlCommandGenerator.AddParameterBoolean("breakfastAllowed", tapPool.BreakfastAllowed);
                i = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return i;
        }

        /// <summary>
        /// Inserts a full row of 22 columns: the 15 base columns followed by the 7 new ones, each
        /// bound to a placeholder of the same name. id is not in the column list and is read back
        /// afterwards.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int num = -1;
            TapPool tapPool = (TapPool)smartProduct;
            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sQLiteCommand.CommandText = "INSERT INTO TapPools (articleId, lockType, lockIndex, billableKeyId, mode, price, minAmountMl, preDrawAllowed, drawPauseSeconds, drawBreakSeconds, singlePortionDelayMs, overToleranceMl, overToleranceMaxMl, overToleranceRangePercent, lowTolerancePercent, minusCreditDeleteMinutes, outputPercentage, poolSettleMinutes, poolDebitConversionMinutes, useGlobalSettings, staffAllowed, breakfastAllowed) VALUES (:articleId, :lockType, :lockIndex, :billableKeyId, :mode, :price, :minAmountMl, :preDrawAllowed, :drawPauseSeconds, :drawBreakSeconds, :singlePortionDelayMs, :overToleranceMl, :overToleranceMaxMl, :overToleranceRangePercent, :lowTolerancePercent, :minusCreditDeleteMinutes, :outputPercentage, :poolSettleMinutes, :poolDebitConversionMinutes, :useGlobalSettings, :staffAllowed, :breakfastAllowed)";
                sQLiteCommand.Parameters.Add("articleId", DbType.Int32).Value = tapPool.DrinkArticle.Id;
                sQLiteCommand.Parameters.Add("lockType", DbType.Int32).Value = tapPool.LockDisplayLock.Type;
                sQLiteCommand.Parameters.Add("lockIndex", DbType.Int32).Value = tapPool.LockDisplayLock.Index;
                // Both branches bind billableKeyId, so the number of bound parameters stays at 22
                // to match the placeholders.
                if (tapPool.BillableKey == null)
                {
                    sQLiteCommand.Parameters.Add("billableKeyId", DbType.Int32).Value = null;
                }
                else
                {
                    sQLiteCommand.Parameters.Add("billableKeyId", DbType.Int32).Value = tapPool.BillableKey.Id;
                }
                sQLiteCommand.Parameters.Add("mode", DbType.Int32).Value = tapPool.ModeFlags;
                sQLiteCommand.Parameters.Add("price", DbType.Double).Value = tapPool.Price_Obsolete;
                sQLiteCommand.Parameters.Add("minAmountMl", DbType.Int32).Value = tapPool.MinAmountMl;
                sQLiteCommand.Parameters.Add("preDrawAllowed", DbType.Boolean).Value = tapPool.PreDrawAllowed;
                sQLiteCommand.Parameters.Add("drawPauseSeconds", DbType.Int32).Value = tapPool.DrawPauseSeconds;
                sQLiteCommand.Parameters.Add("drawBreakSeconds", DbType.Int32).Value = tapPool.DrawBreakSeconds;
                sQLiteCommand.Parameters.Add("singlePortionDelayMs", DbType.Int32).Value = tapPool.SinglePortionDelayMs;
                sQLiteCommand.Parameters.Add("overToleranceMl", DbType.Int32).Value = tapPool.OverToleranceMl;
                sQLiteCommand.Parameters.Add("overToleranceMaxMl", DbType.Int32).Value = tapPool.OverToleranceMaxMl;
                sQLiteCommand.Parameters.Add("overToleranceRangePercent", DbType.Int32).Value = tapPool.OverToleranceRangePercent;
                sQLiteCommand.Parameters.Add("lowTolerancePercent", DbType.Int32).Value = tapPool.LowTolerancePercent;
                // Only minusCreditDeleteMinutes goes through GetIntOrNull; the other new integers
                // are bound as they are.
                sQLiteCommand.Parameters.Add("minusCreditDeleteMinutes", DbType.Int32).Value = DBUtilities.GetIntOrNull(tapPool.MinusCreditDeleteMinutes);
                sQLiteCommand.Parameters.Add("outputPercentage", DbType.Int32).Value = tapPool.OutputPercentage;
                sQLiteCommand.Parameters.Add("poolSettleMinutes", DbType.Int32).Value = tapPool.PoolSettleMinutes;
                sQLiteCommand.Parameters.Add("poolDebitConversionMinutes", DbType.Int32).Value = tapPool.PoolDebitConversionMinutes;
                // The three flags are bound with DbType.Boolean, matching how NewSmartProduct
                // reads them back with GetBooleanFieldValue.
                sQLiteCommand.Parameters.Add("useGlobalSettings", DbType.Boolean).Value = tapPool.UseGlobalSettings;
                sQLiteCommand.Parameters.Add("staffAllowed", DbType.Boolean).Value = tapPool.StaffAllowed;
                sQLiteCommand.Parameters.Add("breakfastAllowed", DbType.Boolean).Value = tapPool.BreakfastAllowed;
                num = sQLiteCommand.ExecuteNonQuery();
                // After an insert not reported as -1, the id is read from the id column of
                // TapPools and stored on the object. The inherited DeleteData can then remove the
                // row by tapPool.Id.
                if (num != -1)
                {
                    tapPool.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "TapPools", "id");
                }
            }
            return num;
        }
    }
}
