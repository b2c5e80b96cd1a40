/*
 * Maps rows of the AdditionalValidArticles table in a module's configuration database to
 * AdditionalValidArticle objects and writes them back. The SQLite rowid is selected alongside
 * every column and kept in RowID. DeleteData finds its row by that rowid, and AddData reads the
 * new rowid back after inserting. Each write opens a command on the CONFIG_MODULE connection for
 * the object's ModuleNr, so ModuleNr must be set before any add, update or delete.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    // ReSharper disable once UnusedType.Global
    public class AdditionalValidArticleFactory : SmartFactory
    {
        public AdditionalValidArticleFactory()
        {
            sqlTableName = "AdditionalValidArticles";
            // rowid is named explicitly because SELECT * leaves out SQLite's hidden rowid;
            // NewSmartProduct reads it under the name ROWID.
            sqlSelectText = "SELECT rowid, * FROM " + sqlTableName;
        }

        protected override SmartProduct? NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            var additionalValidArticle = new AdditionalValidArticle(moduleNr)
            {
                ModuleNr = moduleNr,
                RowID = GetInt32FieldValue(sQLiteDataReader, "ROWID"),
            };
            // The key is built from the module number together with the stored KEYID, and the
            // drink article below from ARTICLEID alone; both are attached through setters instead
            // of the initializer.
            additionalValidArticle.SetKey(new Key(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "KEYID"))));

            additionalValidArticle.Pieces = GetInt32FieldValue(sQLiteDataReader, "PIECES");
            additionalValidArticle.SetDrinkArticle(new DrinkArticle(GetInt32FieldValue(sQLiteDataReader, "ARTICLEID")));
            return additionalValidArticle;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            DbCommand dbCommand;

            int rowCount = -1;
            var smartObject = (AdditionalValidArticle)smartProduct;

            using (var sqLiteConnection = new SQLiteCommand(this.GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                var sqlCommandGenerator = new SqlCommandGenerator(sqLiteConnection, "AdditionalValidArticles", false);

                // The row being changed is picked by the value taken from dbKey, not by the
                // object's RowID, so the caller decides which stored row receives the new keyId,
                // articleId and pieces.
                sqlCommandGenerator.AddParameterInt32("rowid", dbKey.Key1.KeyInt32, true);

                sqlCommandGenerator.AddParameterInt32("keyId", smartObject.Key.Id);
                sqlCommandGenerator.AddParameterInt32("articleId", smartObject.DrinkArticle.Id);
                sqlCommandGenerator.AddParameterInt32("pieces", smartObject.Pieces);

                dbCommand = sqlCommandGenerator.GetUpdateCommand();
                rowCount = dbCommand.ExecuteNonQuery();
            }

            return rowCount;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int rowCount = -1;
            var smartObject = (AdditionalValidArticle)smartProduct;

            using (var sqLiteCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // rowid is not in the column list, so SQLite assigns it and the object only learns
                // it through the read-back below.
                sqLiteCommand.CommandText =
                        "INSERT INTO AdditionalValidArticles (keyId, articleId, pieces) VALUES (:keyId, :articleId, :pieces)";
                sqLiteCommand.Parameters.Add("keyId", System.Data.DbType.Int32).Value = smartObject.Key.Id;
                sqLiteCommand.Parameters.Add("articleId", System.Data.DbType.Int32).Value = smartObject.DrinkArticle.Id;
                sqLiteCommand.Parameters.Add("pieces", System.Data.DbType.Int32).Value = smartObject.Pieces;

                rowCount = sqLiteCommand.ExecuteNonQuery();
                // ExecuteNonQuery reports the rows changed, normally 1 for this INSERT. The rowid
                // just assigned is then taken from LastInsertRowId of the module's connection,
                // narrowed from long to int, and stored so that later deletes and updates can
                // locate this row.
                if (rowCount != -1)
                {
                    // https://stackoverflow.com/questions/37616512/getting-last-inserted-row-rowid-sqlite-c-sharp

                    smartObject.RowID = (int)GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr).LastInsertRowId;

                }
            }
            return rowCount;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int rowCount = -1;
            var smartObject = (AdditionalValidArticle)smartProduct;

            using (var sqLiteCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Deletion goes by RowID alone; a RowID that matches no row deletes nothing and
                // the method returns 0.
                sqLiteCommand.CommandText =
                        "DELETE FROM AdditionalValidArticles WHERE rowid=:rowid";
                sqLiteCommand.Parameters.Add("rowid", System.Data.DbType.Int32).Value = smartObject.RowID;

                rowCount = sqLiteCommand.ExecuteNonQuery();
            }
            return rowCount;
        }
    }
} 
