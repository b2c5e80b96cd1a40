/*
 * Maps rows of the SerialInterfaces table to SerialInterface objects that hold the type, port,
 * baud, bits, parity and stop settings. The table is read through SQLite's rowid, and that rowid
 * keys updates and deletes. AddData takes the new rowid from the connection's LastInsertRowId, so
 * the insert and that read must both go through the connection returned by GetConnection for the
 * same module.
 */
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{

    public class SerialInterfaceFactory : SmartFactory
    {

        public SerialInterfaceFactory()
        {
            sqlTableName = "SerialInterfaces";
            // rowid is selected explicitly because SELECT * does not return it, and
            // NewSmartProduct reads it as ROWID.
            sqlSelectText = "SELECT rowid, * FROM SerialInterfaces";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {

            SerialInterface sInface = new SerialInterface(moduleNr)
            {
                RowID = GetInt32FieldValue(sQLiteDataReader, "ROWID")
            };

            // 2025-05-23 Problem mit MBUS Up - > USB oder CP2012 
            // The column holds the port in its database form already, so it is taken as it is.
            sInface.InterfaceBaseType = (InterfaceBaseTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE");
            sInface.Port = GetInt32FieldValue(sQLiteDataReader, "PORT");


            sInface.Baud = GetInt32FieldValue(sQLiteDataReader, "BAUD");
            sInface.Bits = GetInt32FieldValue(sQLiteDataReader, "BITS");
            sInface.Parity = GetStringFieldValue(sQLiteDataReader, "PARITY");
            sInface.Stop = GetInt32FieldValue(sQLiteDataReader, "STOP");

            return sInface;


        }

        /// <summary>
        /// The rowid from dbKey.Key1 is added with true and the six settings with false. Every
        /// column is written each time, with no missing-value checks as in the self-service
        /// factories.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int nRet = -1;
            SerialInterface sInface = (SerialInterface)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {

                // WHERE
                SqlCommandGenerator scg = new SqlCommandGenerator(cmd, "SerialInterfaces", false);
                scg.AddParameterInt32("rowid", dbKey.Key1.KeyInt32, true);

                // COL
                scg.AddParameterInt32("type", (int)sInface.InterfaceBaseType, false);
                scg.AddParameterInt32("port", sInface.Port, false);
                scg.AddParameterInt32("baud", sInface.Baud, false);
                scg.AddParameterInt32("bits", sInface.Bits, false);
                scg.AddParameterString("parity", sInface.Parity.ToString(), false);
                scg.AddParameterInt32("stop", sInface.Stop, false);

                nRet = scg.GetUpdateCommand().ExecuteNonQuery();
            }
            return nRet;
        }

        /// <summary>
        /// The insert lists no rowid, so SQLite assigns the next one for the new row.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int nRet = -1;
            SerialInterface sInface = (SerialInterface)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                cmd.CommandText =
                    "INSERT INTO SerialInterfaces " +
                    "(type, port, baud, bits, parity, stop) " +
                    "VALUES (:type, :port, :baud, :bits, :parity, :stop)"
                    ;

                cmd.Parameters.Add("type", System.Data.DbType.Int32).Value = sInface.InterfaceBaseType;
                cmd.Parameters.Add("port", System.Data.DbType.Int32).Value = sInface.Port;
                cmd.Parameters.Add("baud", System.Data.DbType.Int32).Value = sInface.Baud;
                cmd.Parameters.Add("bits", System.Data.DbType.Int32).Value = sInface.Bits;
                cmd.Parameters.Add("parity", System.Data.DbType.String).Value = sInface.Parity;
                cmd.Parameters.Add("stop", System.Data.DbType.Int32).Value = sInface.Stop;

                nRet = cmd.ExecuteNonQuery();

                if (nRet != -1)
                {
                    // LastInsertRowId belongs to the connection and is a long, so the cast narrows
                    // it to int for RowID.
                    sInface.RowID = (int)GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr).LastInsertRowId;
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
            SerialInterface sInface = (SerialInterface)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                cmd.CommandText =
                    "DELETE FROM SerialInterfaces WHERE rowid=:rowid"
                    ;

                cmd.Parameters.Add("rowid", System.Data.DbType.Int32).Value = sInface.RowID;
                nRet = cmd.ExecuteNonQuery();
            }
            return nRet;

        }

    }
}
