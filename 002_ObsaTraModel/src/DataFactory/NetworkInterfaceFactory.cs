/*
 * Maps rows of the NetworkInterfaces table in a module's CONFIG_MODULE database to
 * NetworkInterface objects, and writes them back. The constructor fills the table name and select
 * text held by the SmartFactory base. NewSmartProduct turns one reader row into an object.
 * UpdateData, AddData and DeleteData each open a command on the connection chosen by the product's
 * ModuleNr. The id column is the key: updates take it from the DBKey, deletes take it from the
 * object, and inserts leave it out and read it back afterwards.
 */
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    public class NetworkInterfaceFactory : SmartFactory
    {
        public NetworkInterfaceFactory()
        {
            sqlTableName = "NetworkInterfaces";
            sqlSelectText = "SELECT * FROM NetworkInterfaces";
        }

        /// <summary>
        /// Field names are read in upper case. PROTOCOL is stored as an integer and cast straight
        /// to NetworkProtocolEnum, so a stored 2 becomes the enum member whose value is 2.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            return new NetworkInterface(moduleNr)
            {
                ModuleNr = moduleNr,
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Ip = GetInt64FieldValue(sQLiteDataReader, "IP"),
                Port = GetInt32FieldValue(sQLiteDataReader, "PORT"),
                Protocol = (NetworkProtocolEnum)GetInt32FieldValue(sQLiteDataReader, "PROTOCOL")
            };
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int affectedRows = -1;
            NetworkInterface networkInterface = (NetworkInterface)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sqlCommand, "NetworkInterfaces", false);
                
                // Only the id parameter is flagged true. Its value comes from dbKey rather than
                // networkInterface.Id, so the caller's key, not the object's own Id, is what is
                // sent for id.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt64("ip", networkInterface.Ip);
                sqlCommandGenerator.AddParameterInt32("port", networkInterface.Port);
                sqlCommandGenerator.AddParameterInt32("protocol", (int)networkInterface.Protocol);
                
                affectedRows = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return affectedRows;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int affectedRows = -1;
            NetworkInterface networkInterface = (NetworkInterface)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // The names given to Parameters.Add must match the :ip, :port and :protocol
                // placeholders. id is left out of the column list and is read back after the
                // insert.
                sqlCommand.CommandText = "INSERT INTO NetworkInterfaces (ip, port, protocol) VALUES (:ip, :port, :protocol)";
                sqlCommand.Parameters.Add("ip", System.Data.DbType.Int64).Value = networkInterface.Ip;
                sqlCommand.Parameters.Add("port", System.Data.DbType.Int32).Value = networkInterface.Port;
                sqlCommand.Parameters.Add("protocol", System.Data.DbType.Int32).Value = networkInterface.Protocol;

                affectedRows = sqlCommand.ExecuteNonQuery();
                // Id is refreshed from GetIndexOfRow on this table's id column only when
                // ExecuteNonQuery returned something other than -1. Callers can then read the new
                // object's Id once AddData returns.
                if (affectedRows != -1)
                {
                    networkInterface.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }

            return affectedRows;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int affectedRows = -1;
            NetworkInterface networkInterface = (NetworkInterface)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sqlCommand.CommandText = "DELETE FROM NetworkInterfaces WHERE id=:id";
                // The row to delete is chosen by the object's own Id, which is either read from
                // the ID column or assigned by AddData.
                sqlCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = networkInterface.Id;

                affectedRows = sqlCommand.ExecuteNonQuery();
            }

            return affectedRows;
        }
    }
}
