/*
 * Reads and writes the AllowedTableRanges table of a module's configuration database, where each
 * row is an id plus a Start and End number. NewSmartProduct turns one reader row into an
 * AllowedTableRange. UpdateData, AddData and DeleteData each open a fresh command on the
 * CONFIG_MODULE connection chosen by the object's ModuleNr. New rows get their id from the
 * database, and AddData copies it back onto the object.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    // ReSharper disable once UnusedType.Global
    public class AllowedTableRangeFactory : SmartFactory
    {
        public AllowedTableRangeFactory()
        {
            sqlTableName = "AllowedTableRanges";
            // The table has its own ID column, so unlike the rowid-based factories a plain SELECT
            // * is enough.
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        protected override SmartProduct? NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // ModuleNr is not stored in the row; it comes from the caller through the constructor
            // argument.
            return  new AllowedTableRange(moduleNr)
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Start = GetInt32FieldValue(sQLiteDataReader, "START"),
                End = GetInt32FieldValue(sQLiteDataReader, "END")
            };
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            DbCommand dbCommand;

            int rowCount = -1;
            var smartObject = (AllowedTableRange)smartProduct;

            using (var sqLiteConnection = new SQLiteCommand(this.GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                var sqlCommandGenerator = new SqlCommandGenerator(sqLiteConnection, "AllowedTableRanges", false);

                // The id used to find the row comes from dbKey; only start and end are written as
                // new values, so an update never changes a range's id.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);

                sqlCommandGenerator.AddParameterInt32("start", smartObject.Start);
                sqlCommandGenerator.AddParameterInt32("end", smartObject.End);

                dbCommand = sqlCommandGenerator.GetUpdateCommand();
                rowCount = dbCommand.ExecuteNonQuery();
            }

            return rowCount;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int rowCount = -1;
            var smartObject = (AllowedTableRange)smartProduct;

            using (var sqLiteCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // id is left out of the INSERT, so the database picks it and the object's Id is
                // stale until the lookup below replaces it.
                sqLiteCommand.CommandText =
                        "INSERT INTO AllowedTableRanges (start, end) VALUES (:start, :end)";
                sqLiteCommand.Parameters.Add("start", System.Data.DbType.Int32).Value = smartObject.Start;
                sqLiteCommand.Parameters.Add("end", System.Data.DbType.Int32).Value = smartObject.End;

                rowCount = sqLiteCommand.ExecuteNonQuery();
                if (rowCount != -1)
                {
                    // GetIndexOfRow is asked for the id column of AllowedTableRanges in this
                    // module's database, and its result becomes the object's Id so DeleteData and
                    // UpdateData can address the new row.
                    smartObject.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "AllowedTableRanges", "id");
                }
            }
            return rowCount;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int rowCount = -1;
            var smartObject = (AllowedTableRange)smartProduct;

            using (var sqLiteCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // A range is deleted by Id only; Start and End play no part in which row goes.
                sqLiteCommand.CommandText =
                        "DELETE FROM AllowedTableRanges WHERE id=:id";
                sqLiteCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = smartObject.Id;

                rowCount = sqLiteCommand.ExecuteNonQuery();
            }
            return rowCount;
        }
    }
}
