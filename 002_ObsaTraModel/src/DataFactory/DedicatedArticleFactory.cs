/*
 * Maps rows of the DedicatedArticles table to DedicatedArticle objects and writes them back.
 * Loading goes through NewSmartProduct, once per reader row: it fills the amount and pieces
 * columns and attaches a Key and a DrinkArticle built from the KEYID and ARTICLEID values. Update,
 * insert and delete each open their own command on the CONFIG_MODULE connection of the product's
 * module number. Rows are identified by SQLite's implicit rowid, which the select text fetches and
 * AddData copies back after an insert.
 */
using ObsaTra.Model.Data;
using System.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class DedicatedArticleFactory : SmartFactory
    {
        public DedicatedArticleFactory()
            : base()
        {
            sqlTableName = "DedicatedArticles";
            // SELECT * does not return SQLite's implicit rowid, so it is requested in front, and
            // NewSmartProduct reads it as ROWID.
            sqlSelectText = "SELECT rowid, * FROM " + sqlTableName;
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // Only the plain columns are set here. The Key and DrinkArticle references below are
            // built from the ids in KEYID and ARTICLEID.
            DedicatedArticle myDedicatedArticle = new DedicatedArticle(moduleNr)
            {
                RowID = GetInt32FieldValue(sQLiteDataReader, "ROWID"),
                Amount = GetInt32FieldValue(sQLiteDataReader, "AMOUNT"),
                Pieces = GetInt32FieldValue(sQLiteDataReader, "PIECES")
            };

            // Technische Abhängigkeit
            myDedicatedArticle.SetKey(new Key(
                    DBUtilities.CreateDbKeyNullable(
                    moduleNr,
                    GetInt32FieldValue(sQLiteDataReader, "KEYID")))
            );

            myDedicatedArticle.SetDrinkArticle(new DrinkArticle(
                    GetInt32FieldValue(sQLiteDataReader, "ARTICLEID"))
            );

            return myDedicatedArticle;
        }

        #region SmartSqlProcesser

        /// <summary>
        /// The rowid value comes from dbKey.Key1, not from the product's RowID, and it is the only
        /// parameter added with the flag set to true.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;

            DedicatedArticle myDedicatedArticle = (DedicatedArticle)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCmd = new SqlCommandGenerator(command, sqlTableName, false);
                sqlCmd.AddParameterInt32("rowid", dbKey.Key1.KeyInt32, true);
                sqlCmd.AddParameterInt32("keyId", myDedicatedArticle.Key.Id, false);
                sqlCmd.AddParameterInt32("articleId", myDedicatedArticle.DrinkArticle.Id, false);
                sqlCmd.AddParameterInt32("amount", myDedicatedArticle.Amount, false);
                sqlCmd.AddParameterInt32("pieces", myDedicatedArticle.Pieces, false);
                result = sqlCmd.GetUpdateCommand().ExecuteNonQuery();
            }
            return result;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;

            DedicatedArticle myDedicatedArticle = (DedicatedArticle)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                if (myDedicatedArticle.DrinkArticle != null)
                {
                    command.CommandText = "INSERT INTO DedicatedArticles " +
                            "(keyId, articleId, amount, pieces) VALUES " +
                            "(:keyId, :articleId, :amount, :pieces)";
                }
                // Parameters bind by name to the colon placeholders, so the order they are added
                // in need not match the column list.
                command.Parameters.Add("articleId", DbType.Int32).Value = myDedicatedArticle.DrinkArticle.Id;
                command.Parameters.Add("keyId", DbType.Int32).Value = myDedicatedArticle.Key.Id;
                command.Parameters.Add("amount", DbType.Int32).Value = myDedicatedArticle.Amount;
                command.Parameters.Add("pieces", DbType.Int32).Value = myDedicatedArticle.Pieces;

                result = command.ExecuteNonQuery();
                if (result != -1)
                {
                    // LastInsertRowId belongs to the connection, so it is read straight after the
                    // insert. The long value is cast to int.
                    myDedicatedArticle.RowID = (int)GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr).LastInsertRowId;
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the row whose rowid equals the product's RowID and returns the number of rows
        /// removed, which is 0 when none matched.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;

            DedicatedArticle myDedicatedArticle = (DedicatedArticle)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "DELETE FROM DedicatedArticles WHERE rowid=:rowid";
                command.Parameters.Add("rowid", DbType.Int32).Value = myDedicatedArticle.RowID;

                result = command.ExecuteNonQuery();
            }
            return result;
        }
        #endregion
    }
}
