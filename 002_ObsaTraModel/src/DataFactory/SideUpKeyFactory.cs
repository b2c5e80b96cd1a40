/*
 * Maps rows of the SideUpKeys table, each pairing a key id with a station id, to SideUpKey objects
 * and writes them back. Like SerialInterfaceFactory, it keys rows by SQLite's rowid. The select
 * names rowid explicitly, updates and deletes filter on it, and AddData reads LastInsertRowId from
 * the module's connection after inserting.
 */
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{

    public class SideUpKeyFactory : SmartFactory
    {

        public SideUpKeyFactory()
        {
            sqlTableName = "SideUpKeys";
            sqlSelectText = "SELECT rowid, * FROM " + sqlTableName;
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // ModuleNr is passed to the constructor and then assigned again in the initializer,
            // with the same value both times.
            SideUpKey sUpKey = new SideUpKey(moduleNr)
            {
                ModuleNr = moduleNr,
                RowID = GetInt32FieldValue(sQLiteDataReader, "ROWID")
            };

            // Only the key id is read from the row. DBUtilities.CreateDbKeyNullable pairs it with
            // the module number before the Key is built.
            sUpKey.SetKey(new Key(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "KEYID"))));
            sUpKey.StationId = GetInt32FieldValue(sQLiteDataReader, "STATIONID");
            
            return sUpKey;
        }

        /// <summary>
        /// sUpKey.Key must be set because its Id is read without a null check; without a Key, a
        /// NullReferenceException is thrown before the command executes.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int nRet = -1;
            SideUpKey sUpKey = (SideUpKey)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {

                // WHERE
                SqlCommandGenerator scg = new SqlCommandGenerator(cmd, sqlTableName, false);
                scg.AddParameterInt32("rowid", dbKey.Key1.KeyInt32, true);

                // COL
                scg.AddParameterInt32("keyId", sUpKey.Key.Id, false);
                scg.AddParameterInt32("stationId", sUpKey.StationId, false);
                
                nRet = scg.GetUpdateCommand().ExecuteNonQuery();
            }
            return nRet;
        }

        /// <summary>
        /// The Key has the same requirement as in UpdateData. After a successful insert, the rowid
        /// SQLite assigned is stored in RowID, which later updates and deletes depend on.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int nRet = -1;
            SideUpKey sUpKey = (SideUpKey)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                cmd.CommandText =
                    "INSERT INTO SideUpKeys " +
                    "(keyId, stationId) " +                    
                    "VALUES (:keyId, :stationId)"
                    ;

                cmd.Parameters.Add("keyId", System.Data.DbType.Int32).Value = sUpKey.Key.Id;
                cmd.Parameters.Add("stationId", System.Data.DbType.Int32).Value = sUpKey.StationId;
                
                nRet = cmd.ExecuteNonQuery();

                if (nRet != -1)
                {
                    sUpKey.RowID = (int)GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr).LastInsertRowId;
                }
            }
            return nRet;
        }

        /// <summary>
        /// Deletes by RowID; it returns 0 when no row has that rowid.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int nRet = -1;
            SideUpKey sUpKey = (SideUpKey)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                cmd.CommandText =
                    "DELETE FROM SideUpKeys WHERE rowid=:rowid"
                    ;

                cmd.Parameters.Add("rowid", System.Data.DbType.Int32).Value = sUpKey.RowID;
                nRet = cmd.ExecuteNonQuery();
            }
            return nRet;
        }

    }
}
