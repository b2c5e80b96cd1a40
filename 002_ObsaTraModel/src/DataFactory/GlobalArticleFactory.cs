/*
 * Maps rows of the GlobalArticles table to GlobalArticle objects and writes them back with update,
 * insert and delete commands. Every command runs on the connection that GetConnection returns for
 * DbId.CONFIG_GLOBAL. The SmartFactory base class holds the select text set in the constructor. It
 * also supplies the field readers, the connection and the row-index lookup used here. Each write
 * method casts its SmartProduct to GlobalArticle, so any other product type throws
 * InvalidCastException.
 */
using System;
using ObsaTra.Model.Data;
using System.Data.SQLite;
using ObsaTra.Model.DataFactory;

namespace ObsaTra.Model.DataFactory
{
    public class GlobalArticleFactory : SmartFactory
    {
        public GlobalArticleFactory()
        {
            // The query takes every column, and NewSmartProduct reads only ID, NUMBER,
            // MANUFACTURER and SUPPLIER by name, so any other column in the table is ignored.
            sqlSelectText = "SELECT * FROM GlobalArticles";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            var smartGlobalArticle = new GlobalArticle
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Number = GetInt32FieldValue(sQLiteDataReader, "NUMBER"),
                Manufacturer = GetInt32FieldValue(sQLiteDataReader, "MANUFACTURER"),
                Supplier = GetInt32FieldValue(sQLiteDataReader, "SUPPLIER")
            };
            return smartGlobalArticle;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int sqlResult = -1;

            var smartGlobalArticle = (GlobalArticle)smartProduct;

            //SQL-UPDATE
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, "GlobalArticles", false);
                // The row key comes from dbKey, not from the article's own Id, and it is the only
                // parameter passed with true. The other three columns carry the values to write.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("number", smartGlobalArticle.Number, false);
                sqlCommandGenerator.AddParameterInt32("manufacturer", smartGlobalArticle.Manufacturer, false);
                sqlCommandGenerator.AddParameterInt32("supplier", smartGlobalArticle.Supplier, false);

                sqlResult = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return sqlResult;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int sqlResult = -1;

            var smartGlobalArticle = (GlobalArticle)smartProduct;

            //SQL-INSERT
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // The id column is left out of the insert, so the database assigns it, and the new
                // value is read back below.
                command.CommandText = "INSERT INTO GlobalArticles (number, manufacturer, supplier) VALUES (:number, :manufacturer, :supplier)";
                command.Parameters.Add("number", System.Data.DbType.Int32).Value = smartGlobalArticle.Number;
                command.Parameters.Add("manufacturer", System.Data.DbType.Int32).Value = smartGlobalArticle.Manufacturer;
                command.Parameters.Add("supplier", System.Data.DbType.Int32).Value = smartGlobalArticle.Supplier;

                sqlResult = command.ExecuteNonQuery();

                // GetIndexOfRow runs only when ExecuteNonQuery did not return -1. The article then
                // carries the id that DeleteData later matches on.
                if (sqlResult != -1)
                {
                    smartGlobalArticle.Id = GetIndexOfRow(DbId.CONFIG_GLOBAL, smartProduct.ModuleNr, "GlobalArticles", "id");
                }
            }

            return sqlResult;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int sqlResult = -1;

            var smartGlobalArticle = (GlobalArticle)smartProduct;

            //SQL-DELETE
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                command.CommandText = "DELETE FROM GlobalArticles WHERE id=:id";
                command.Parameters.Add("id", System.Data.DbType.Int32).Value = smartGlobalArticle.Id;

                sqlResult = command.ExecuteNonQuery();
            }

            return sqlResult;
        }
    }
}
