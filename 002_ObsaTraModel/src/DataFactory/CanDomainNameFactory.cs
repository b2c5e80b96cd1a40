/*
 * Reads and writes the CanDomainNames table of the global configuration database, which holds a
 * name and a description for each bus domain number. It provides the SmartFactory row mappings:
 * building a CanDomainName from a reader row, updating, inserting, and deleting by bus domain.
 * Each statement runs on its own command over GetConnection(DbId.CONFIG_GLOBAL).
 */
using ObsaTra.Model.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class CanDomainNameFactory : SmartFactory
    {
        public CanDomainNameFactory()
        {
            sqlSelectText = "SELECT * FROM CanDomainNames";
        }

        /// <summary>
        /// Maps the reader's current row to a CanDomainName; the reader must already be on a row.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            return new CanDomainName
            {
                BusDomain = GetInt32FieldValue(sQLiteDataReader, "BUSDOMAIN"),
                Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
                Name = GetStringFieldValue(sQLiteDataReader, "NAME"),
            };
        }

        /// <summary>
        /// busDomain is passed to the generator twice. The first value is dbKey.Key1.KeyInt32 with
        /// the true flag, the second is the object's BusDomain with false, and Name and Description
        /// from the object follow.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int rowsAffected = -1;
            CanDomainName canDomainName = (CanDomainName)smartProduct;

            using (System.Data.SQLite.SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLiteCommand, "CanDomainNames", false);

                sqlCommandGenerator.AddParameterInt32("busDomain", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("busDomain", canDomainName.BusDomain, false);
                sqlCommandGenerator.AddParameterString("name", canDomainName.Name, false);
                sqlCommandGenerator.AddParameterString("description", canDomainName.Description, false);
                rowsAffected = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return rowsAffected;
        }

        /// <summary>
        /// Inserts one row from BusDomain, Name and Description and returns 1 on success.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int rowsAffected = -1;
            CanDomainName canDomainName = (CanDomainName)smartProduct;

            using (System.Data.SQLite.SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                sQLiteCommand.CommandText =
                    "INSERT INTO CanDomainNames" +
                    " (busDomain, name, description)" +
                    " VALUES" +
                    " (:busDomain, :name, :description)";

                sQLiteCommand.Parameters.Add("busDomain", System.Data.DbType.Int32).Value = canDomainName.BusDomain;
                sQLiteCommand.Parameters.Add("name", System.Data.DbType.String).Value = canDomainName.Name;
                sQLiteCommand.Parameters.Add("description", System.Data.DbType.String).Value = canDomainName.Description;
                rowsAffected = sQLiteCommand.ExecuteNonQuery();
            }
            return rowsAffected;
        }

        /// <summary>
        /// Removes every row whose busDomain equals the object's BusDomain; Name and Description
        /// play no part. Returns the count removed, which is 0 when none matched.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int rowsAffected = -1;
            CanDomainName canDomainName = (CanDomainName)smartProduct;

            using (System.Data.SQLite.SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                sQLiteCommand.CommandText = "DELETE FROM CanDomainNames WHERE busDomain=:busDomain";
                sQLiteCommand.Parameters.Add("busDomain", System.Data.DbType.Int32).Value = canDomainName.BusDomain;
                rowsAffected = sQLiteCommand.ExecuteNonQuery();
            }
            return rowsAffected;
        }
    }
}
