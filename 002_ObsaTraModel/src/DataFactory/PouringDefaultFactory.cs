/*
 * Reads and writes the PouringDefaults table, where each row pairs a milliliter amount with a
 * duration in milliseconds, for each module in the CONFIG_MODULE database. The table is keyed by
 * milliliters rather than by an id column: UpdateData matches the DBKey against milliliters, and
 * DeleteData matches the object's Milliliters. Nothing is read back after an insert, since the key
 * is already on the object.
 */
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    public class PouringDefaultFactory : SmartFactory
    {
        public PouringDefaultFactory()
        {
            sqlTableName = "PouringDefaults";
            sqlSelectText = "SELECT * FROM PouringDefaults";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // ModuleNr is passed only through the constructor here, and just the two columns are
            // copied from the reader.
            return new PouringDefault(moduleNr)
            {
                Milliliters = GetInt32FieldValue(sQLiteDataReader, "MILLILITERS"),
                Milliseconds = GetInt32FieldValue(sQLiteDataReader, "MILLISECONDS")
            };
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int affectedRows = -1;
            PouringDefault pouringDefault = (PouringDefault)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sqlCommand, "PouringDefaults", false);
                // The milliliters parameter is the one flagged true, and it takes its value from
                // dbKey. pouringDefault.Milliliters is not sent, so only milliseconds comes from
                // the object. For example, a key of 250 and Milliseconds of 1200 pair those two
                // values.
                sqlCommandGenerator.AddParameterInt32("milliliters", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("milliseconds", pouringDefault.Milliseconds);
                affectedRows = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return affectedRows;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int affectedRows = -1;
            PouringDefault pouringDefault = (PouringDefault)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sqlCommand.CommandText = "INSERT INTO PouringDefaults (milliliters, milliseconds) VALUES (:milliliters, :milliseconds)";
                sqlCommand.Parameters.Add("milliliters", System.Data.DbType.Int32).Value = pouringDefault.Milliliters;
                sqlCommand.Parameters.Add("milliseconds", System.Data.DbType.Int32).Value = pouringDefault.Milliseconds;
                // The insert sends the object's own Milliliters, which then serves as its key for
                // later updates and deletes.
                affectedRows = sqlCommand.ExecuteNonQuery();
            }

            return affectedRows;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int affectedRows = -1;
            PouringDefault pouringDefault = (PouringDefault)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Deleting by Milliliters removes every row with that amount, for example all rows
                // where milliliters = 250.
                sqlCommand.CommandText = "DELETE FROM PouringDefaults WHERE milliliters=:milliliters";
                sqlCommand.Parameters.Add("milliliters", System.Data.DbType.Int32).Value = pouringDefault.Milliliters;
                affectedRows = sqlCommand.ExecuteNonQuery();
            }

            return affectedRows;
        }
    }
}
