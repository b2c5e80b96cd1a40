/*
 * Maps BonParserCash key/value entries, stored as rows of BonParserCashes, between the database
 * and objects. Each row is identified by the pair cashId and key rather than by a generated id. So
 * AddData has nothing to read back, and UpdateData changes only value.
 */
using ObsaTra.Model.Data;
using System;
using System.Data.Common;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class BonParserCashFactory : SmartFactory
    {
        public BonParserCashFactory()
        {
            sqlTableName = "BonParserCashes";
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }
        /// <summary>
        /// Reads one row into an entry. The Cash is built from CASHID only as a reference, and the
        /// owning moduleNr is supplied by the caller.
        /// </summary>
        protected override SmartProduct NewSmartProduct(Int16 moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            BonParserCash bonParserCash = new BonParserCash(moduleNr);
            
            bonParserCash.SetCash(new Cash(moduleNr,GetInt32FieldValue(sQLiteDataReader, "CASHID")));
            bonParserCash.Key = GetStringFieldValue(sQLiteDataReader, "KEY");
            bonParserCash.Value = GetStringFieldValue(sQLiteDataReader, "VALUE");
            return bonParserCash;

        }

        /// <summary>
        /// The row to update is taken from dbKey: Key1 as the integer cashId and Key2 as the string
        /// key, both flagged true. The entry's own CashId and Key are not used here, so value is
        /// the only data written.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int ret = -1;

            BonParserCash bonParserCash = (BonParserCash)smartProduct;

            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLiteCommand, "BonParserCashes");
                sqlCommandGenerator.AddParameterInt32("cashId", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterString("key", dbKey.Key2.KeyString, true);
                sqlCommandGenerator.AddParameterString("value", bonParserCash.Value);

                ret = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return ret;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int ret = -1;

            BonParserCash bonParserCash = (BonParserCash)smartProduct;


            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Nothing is read back after the insert, because the composite key is already
                // known from the entry; the method only returns the rows inserted.
                sQLiteCommand.CommandText = "INSERT INTO BonParserCashes (cashId, key, value) VALUES (:cashId, :key, :value)";
                
                sQLiteCommand.Parameters.Add("cashId", System.Data.DbType.Int32).Value = bonParserCash.CashId;
                sQLiteCommand.Parameters.Add("key", System.Data.DbType.String).Value = bonParserCash.Key;
                sQLiteCommand.Parameters.Add("value", System.Data.DbType.String).Value = bonParserCash.Value;


                ret = sQLiteCommand.ExecuteNonQuery();
            }
            return ret;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int ret = -1;
            BonParserCash bonParserCash = (BonParserCash)smartProduct;
            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Both parts of the composite key must match. One cash can therefore hold many
                // keys, and deleting one entry leaves its other keys in place.
                sQLiteCommand.CommandText = "DELETE FROM BonParserCashes WHERE cashId=:cashId AND key=:key";
                sQLiteCommand.Parameters.Add("cashId", System.Data.DbType.Int32).Value = bonParserCash.CashId;
                sQLiteCommand.Parameters.Add("key", System.Data.DbType.String).Value = bonParserCash.Key;

                ret = sQLiteCommand.ExecuteNonQuery();
            }
            return ret;
        }
    }
}
