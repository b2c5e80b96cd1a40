/*
 * Maps rows of the TapPools table in a module's CONFIG_MODULE database to TapPool objects and
 * back. The constructor sets the inherited sqlTableName and sqlSelectText fields to the table and
 * a select of all its columns. NewSmartProduct turns one reader row into a TapPool with its
 * article, lock and billable key attached. UpdateData, AddData and DeleteData write that object
 * back with parameterized commands. Each write opens a command on the connection chosen by the
 * product's ModuleNr and disposes it at the end of its using block.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    public class TapPoolFactory : SmartFactory
    {
        /// <summary>
        /// Both fields are set here, so any subclass whose constructor runs this one, even
        /// implicitly, shares the TapPools table name and select text.
        /// </summary>
        public TapPoolFactory()
        {
            sqlTableName = "TapPools";
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        /// <summary>
        /// Builds the TapPool from the reader's current row. Scalar settings are copied in the
        /// object initializer by upper-case column name, and the related objects are then attached
        /// through their setters.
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
                LowTolerancePercent = GetInt32FieldValue(sQLiteDataReader, "LOWTOLERANCEPERCENT")
            };
            // The lock is built from the LOCKTYPE integer cast to LockTypeEnum plus LOCKINDEX. A
            // number with no matching enum member still casts without error, because C# enum casts
            // do not validate.
            tapPool.SetLockDisplayLock(new Data.Lock(moduleNr, (LockTypeEnum)GetInt32FieldValue(sQLiteDataReader, "LOCKTYPE"), GetInt32FieldValue(sQLiteDataReader, "LOCKINDEX")));
            // The article is created from the ARTICLEID value alone; no other article column is
            // read here.
            tapPool.SetDrinkArticle(new DrinkArticle(GetInt32FieldValue(sQLiteDataReader, "ARTICLEID")));
            // BILLABLEKEYID is turned into a DB key for this module by CreateDbKeyNullable and
            // then into a product by CreateSmartProduct. The cast succeeds only if that call
            // returns a Key or null.
            tapPool.SetBillableKey((Key)DBUtilities.CreateSmartProduct(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "BILLABLEKEYID")), typeof(Key)));
            tapPool.ModeFlags = GetInt32FieldValue(sQLiteDataReader, "MODE");
            return tapPool;
        }

        /// <summary>
        /// Overwrites every column of the row whose id is dbKey.Key1 (marked usedAsWhere) and
        /// returns the ExecuteNonQuery count. DrinkArticle and LockDisplayLock are dereferenced
        /// without checks, so both must be set before calling.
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
                // A missing billable key is added through the overload that takes no value, while
                // a set key contributes its Id. Either way the billableKeyId column is part of the
                // update.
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
                i = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return i;
        }

        /// <summary>
        /// Inserts a new TapPool row; the :name placeholders in the text line up with the 15
        /// parameters added below. id is left out of the column list and is fetched after the
        /// insert.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int num = -1;
            TapPool tapPool = (TapPool)smartProduct;
            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sQLiteCommand.CommandText = "INSERT INTO TapPools (articleId, lockType, lockIndex, billableKeyId, mode, price, minAmountMl, preDrawAllowed, drawPauseSeconds, drawBreakSeconds, singlePortionDelayMs, overToleranceMl, overToleranceMaxMl, overToleranceRangePercent, lowTolerancePercent) VALUES (:articleId, :lockType, :lockIndex, :billableKeyId, :mode, :price, :minAmountMl, :preDrawAllowed, :drawPauseSeconds, :drawBreakSeconds, :singlePortionDelayMs, :overToleranceMl, :overToleranceMaxMl, :overToleranceRangePercent, :lowTolerancePercent)";
                sQLiteCommand.Parameters.Add("articleId", DbType.Int32).Value = tapPool.DrinkArticle.Id;
                sQLiteCommand.Parameters.Add("lockType", DbType.Int32).Value = tapPool.LockDisplayLock.Type;
                sQLiteCommand.Parameters.Add("lockIndex", DbType.Int32).Value = tapPool.LockDisplayLock.Index;
                // billableKeyId is added on both branches so the :billableKeyId placeholder is
                // always bound, whether or not a key exists.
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
                num = sQLiteCommand.ExecuteNonQuery();
                // When the insert is not reported as -1, the new row's id is read back with
                // GetIndexOfRow and stored on the object. DeleteData later finds the row by this
                // Id.
                if (num != -1)
                {
                    tapPool.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "TapPools", "id");
                }
            }
            return num;
        }

        /// <summary>
        /// Deletes by the object's own Id, unlike UpdateData, which takes the row from dbKey.
        /// Returns the ExecuteNonQuery count, for example 0 when no row has that id.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int num = -1;
            TapPool tapPool = (TapPool)smartProduct;
            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sQLiteCommand.CommandText = "DELETE FROM TapPools WHERE id=:id";
                sQLiteCommand.Parameters.Add("id", DbType.Int32).Value = tapPool.Id;
                num = sQLiteCommand.ExecuteNonQuery();
            }
            return num;
        }
    }
}
