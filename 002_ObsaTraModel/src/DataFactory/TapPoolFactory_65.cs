/*
 * Maps rows of the TapPools table in the module's configuration database to TapPool objects and
 * back. NewSmartProduct builds a TapPool from one reader row and attaches a drink article,
 * billable key and lock made from the row's id and type columns. UpdateData rewrites the row that
 * the given DBKey selects, using SqlCommandGenerator. AddData inserts a new row with hand-written
 * SQL and then stores the new row's id on the object. Reader and both writers share one column
 * set, so a column added to one of them has to be added to the other two as well.
 */
using ObsaTra.Model.Data;
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Overrides how TapPoolFactory reads, updates and inserts TapPools rows.
    /// </summary>
    public class TapPoolFactory_65 : TapPoolFactory
    {
        public TapPoolFactory_65()
        {
        }

        /// <summary>
        /// Reads the current row of the reader into a TapPool, so the reader must already be
        /// positioned on a row. Price_Obsolete is not read from the row; it is fixed at
        /// double.MinValue. Related objects are created from their ids only.
        /// </summary>
        protected override SmartProduct NewSmartProduct(
          short moduleNr,
          SQLiteDataReader sQLiteDataReader)
        {
            TapPool tapPool = new TapPool(moduleNr)
            {
                ModuleNr = moduleNr,
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Price_Obsolete = double.MinValue,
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
            // The article carries only ARTICLEID, which is the value UpdateData and AddData write
            // back as articleId.
            tapPool.SetDrinkArticle(new DrinkArticle(GetInt32FieldValue(sQLiteDataReader, "ARTICLEID")));
            // The key is built through DBUtilities from a nullable DB key made of moduleNr and
            // BILLABLEKEYID. Both write methods accept a null BillableKey and then send no id for
            // billableKeyId.
            tapPool.SetBillableKey((Key)DBUtilities.CreateSmartProduct(DBUtilities.CreateDbKeyNullable(
              moduleNr,
              GetInt32FieldValue(sQLiteDataReader, "BILLABLEKEYID")), typeof(Key)));
            // MODE is kept as a raw integer in ModeFlags and written back unchanged as the mode
            // parameter.
            tapPool.ModeFlags = GetInt32FieldValue(sQLiteDataReader, "MODE");
            // LOCKTYPE is cast straight to LockTypeEnum, so any stored integer passes even if the
            // enum has no member for it. Together with LOCKINDEX it forms the lock that is written
            // back as lockType and lockIndex.
            tapPool.SetLockDisplayLock(moduleNr, (LockTypeEnum)GetInt32FieldValue(
              sQLiteDataReader,
              "LOCKTYPE"), GetInt32FieldValue(sQLiteDataReader, "LOCKINDEX"));
            return (SmartProduct)tapPool;
        }

        /// <summary>
        /// Overwrites the row chosen by dbKey.Key1, not by tapPool.Id, so the caller decides which
        /// row is changed. Returns ExecuteNonQuery's affected-row count, for example 0 when no row
        /// has that id. If the command throws, the exception leaves the method, and the using block
        /// still disposes the command.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int num = -1;
            TapPool tapPool = (TapPool)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, "TapPools", false);
                // Only this parameter gets the extra true argument, and its value comes from dbKey
                // rather than from the object.
                sqlCommandGenerator.AddParameterInt32("id", new int?(dbKey.Key1.KeyInt32), true);
                sqlCommandGenerator.AddParameterInt32("articleId", new int?(tapPool.DrinkArticle.Id));
                sqlCommandGenerator.AddParameterInt32("lockType", new int?((int)tapPool.LockDisplayLock.Type));
                sqlCommandGenerator.AddParameterInt32("lockIndex", new int?(tapPool.LockDisplayLock.Index));
                // A missing billable key becomes an empty int?, which keeps the call from
                // dereferencing BillableKey.Id on null.
                if (tapPool.BillableKey != null)
                    sqlCommandGenerator.AddParameterInt32("billableKeyId", new int?(tapPool.BillableKey.Id));
                else
                    sqlCommandGenerator.AddParameterInt32("billableKeyId", new int?());
                sqlCommandGenerator.AddParameterInt32("mode", new int?(tapPool.ModeFlags));
                sqlCommandGenerator.AddParameterInt32("minAmountMl", new int?(tapPool.MinAmountMl));
                sqlCommandGenerator.AddParameterBoolean("preDrawAllowed", tapPool.PreDrawAllowed);
                sqlCommandGenerator.AddParameterInt32("drawPauseSeconds", new int?(tapPool.DrawPauseSeconds));
                sqlCommandGenerator.AddParameterInt32("drawBreakSeconds", new int?(tapPool.DrawBreakSeconds));
                sqlCommandGenerator.AddParameterInt32("singlePortionDelayMs", new int?(tapPool.SinglePortionDelayMs));
                sqlCommandGenerator.AddParameterInt32("overToleranceMl", new int?(tapPool.OverToleranceMl));
                sqlCommandGenerator.AddParameterInt32("overToleranceMaxMl", new int?(tapPool.OverToleranceMaxMl));
                sqlCommandGenerator.AddParameterInt32("overToleranceRangePercent", new int?(tapPool.OverToleranceRangePercent));
                sqlCommandGenerator.AddParameterInt32("lowTolerancePercent", new int?(tapPool.LowTolerancePercent));
                sqlCommandGenerator.AddParameterInt32("minusCreditDeleteMinutes", new int?(tapPool.MinusCreditDeleteMinutes));
                sqlCommandGenerator.AddParameterInt32("OutputPercentage", new int?(tapPool.OutputPercentage));
                sqlCommandGenerator.AddParameterInt32("poolSettleMinutes", new int?(tapPool.PoolSettleMinutes));
                sqlCommandGenerator.AddParameterInt32("poolDebitConversionMinutes", new int?(tapPool.PoolDebitConversionMinutes));
                sqlCommandGenerator.AddParameterBoolean("useGlobalSettings", tapPool.UseGlobalSettings);
                sqlCommandGenerator.AddParameterBoolean("staffAllowed", tapPool.StaffAllowed);
                sqlCommandGenerator.AddParameterBoolean("breakfastAllowed", tapPool.BreakfastAllowed);
                // GetUpdateCommand builds the statement from the parameters added above, so every
                // column must be added before this call.
                num = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return num;
        }

        /// <summary>
        /// Inserts a row without an id column and returns the affected-row count. When
        /// ExecuteNonQuery does not report -1, tapPool.Id is then set from GetIndexOfRow on the
        /// TapPools id column.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int num = -1;
            TapPool tapPool = (TapPool)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Each :name placeholder must have a parameter of the same name added below. The
                // column order follows the parameter order used in UpdateData.
                command.CommandText = "INSERT INTO TapPools (articleId, lockType, lockIndex, billableKeyId, mode, minAmountMl, preDrawAllowed, drawPauseSeconds, drawBreakSeconds, singlePortionDelayMs, overToleranceMl, overToleranceMaxMl, overToleranceRangePercent, lowTolerancePercent, minusCreditDeleteMinutes, outputPercentage, poolSettleMinutes, poolDebitConversionMinutes, useGlobalSettings, staffAllowed, breakfastAllowed) VALUES (:articleId, :lockType, :lockIndex, :billableKeyId, :mode, :minAmountMl, :preDrawAllowed, :drawPauseSeconds, :drawBreakSeconds, :singlePortionDelayMs, :overToleranceMl, :overToleranceMaxMl, :overToleranceRangePercent, :lowTolerancePercent, :minusCreditDeleteMinutes, :outputPercentage, :poolSettleMinutes, :poolDebitConversionMinutes, :useGlobalSettings, :staffAllowed, :breakfastAllowed)";
                command.Parameters.Add("articleId", System.Data.DbType.Int32).Value = tapPool.DrinkArticle.Id;
                // The enum value itself is assigned here, and the Int32 DbType decides how it is
                // sent.
                command.Parameters.Add("lockType", System.Data.DbType.Int32).Value = tapPool.LockDisplayLock.Type;
                command.Parameters.Add("lockIndex", System.Data.DbType.Int32).Value = tapPool.LockDisplayLock.Index;
                // With no billable key the parameter value is null, so billableKeyId is inserted
                // without an id.
                if (tapPool.BillableKey == null)
                    command.Parameters.Add("billableKeyId", System.Data.DbType.Int32).Value = null;
                else
                    command.Parameters.Add("billableKeyId", System.Data.DbType.Int32).Value = tapPool.BillableKey.Id;
                command.Parameters.Add("mode", System.Data.DbType.Int32).Value = tapPool.ModeFlags;
                command.Parameters.Add("minAmountMl", System.Data.DbType.Int32).Value = tapPool.MinAmountMl;
                command.Parameters.Add("preDrawAllowed", System.Data.DbType.Boolean).Value = tapPool.PreDrawAllowed;
                command.Parameters.Add("drawPauseSeconds", System.Data.DbType.Int32).Value = tapPool.DrawPauseSeconds;
                command.Parameters.Add("drawBreakSeconds", System.Data.DbType.Int32).Value = tapPool.DrawBreakSeconds;
                command.Parameters.Add("singlePortionDelayMs", System.Data.DbType.Int32).Value = tapPool.SinglePortionDelayMs;
                command.Parameters.Add("overToleranceMl", System.Data.DbType.Int32).Value = tapPool.OverToleranceMl;
                command.Parameters.Add("overToleranceMaxMl", System.Data.DbType.Int32).Value = tapPool.OverToleranceMaxMl;
                command.Parameters.Add("overToleranceRangePercent", System.Data.DbType.Int32).Value = tapPool.OverToleranceRangePercent;
                command.Parameters.Add("lowTolerancePercent", System.Data.DbType.Int32).Value = tapPool.LowTolerancePercent;
                // This value passes through DBUtilities.GetIntOrNull before it is stored.
                command.Parameters.Add("minusCreditDeleteMinutes", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(tapPool.MinusCreditDeleteMinutes);
                command.Parameters.Add("outputPercentage", System.Data.DbType.Int32).Value = tapPool.OutputPercentage;
                command.Parameters.Add("poolSettleMinutes", System.Data.DbType.Int32).Value = tapPool.PoolSettleMinutes;
                command.Parameters.Add("poolDebitConversionMinutes", System.Data.DbType.Int32).Value = tapPool.PoolDebitConversionMinutes;
                command.Parameters.Add("useGlobalSettings", System.Data.DbType.Boolean).Value = tapPool.UseGlobalSettings;
                command.Parameters.Add("staffAllowed", System.Data.DbType.Boolean).Value = tapPool.StaffAllowed;
                command.Parameters.Add("breakfastAllowed", System.Data.DbType.Boolean).Value = tapPool.BreakfastAllowed;
                num = command.ExecuteNonQuery();
                // Id is assigned only after the insert has run, so an insert that throws leaves
                // the object's Id as it was.
                if (num != -1)
                    tapPool.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "TapPools", "id");
            }
            return num;
        }
    }
}
