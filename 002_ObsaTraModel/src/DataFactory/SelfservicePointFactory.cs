/*
 * Maps rows of the SelfservicePoints table to SelfservicePoint objects and writes them back
 * through the SmartFactory hooks. NewSmartProduct builds one point per reader row and attaches a
 * lock, a single scanner and a remote point to it. UpdateData, AddData and DeleteData each open a
 * command on the CONFIG_MODULE connection of the product's ModuleNr and return the ExecuteNonQuery
 * result. Rows are keyed by the id column, and AddData copies the new id back into the point after
 * inserting. SelfservicePointFactory_63 and _66 override the read and write methods for other
 * table layouts and depend on this constructor for the table name and select text.
 */
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{

    public class SelfservicePointFactory : SmartFactory
    {

        public SelfservicePointFactory()
        {
            // sqlTableName is reused below by UpdateData's SqlCommandGenerator and by the
            // GetIndexOfRow lookup in AddData, so those also target this table.
            sqlTableName = "SelfservicePoints";
            sqlSelectText = "SELECT * FROM SelfservicePoints";
        }

        /// <summary>
        /// Called once per reader row with the module number the row belongs to. The lock type is
        /// cast straight from the stored integer, and C# accepts an integer with no matching
        /// LockTypeEnum member in that cast.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            SelfservicePoint ssPoint = new SelfservicePoint(moduleNr)
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID")
            };

            // Jede zelbedienungsstation hat mindestens einen Schliesszylinder (1:1)
            ssPoint.SetLockDisplayLock(new LockDisplayLock(
                moduleNr,
                (LockTypeEnum)GetInt32FieldValue(sQLiteDataReader, "LOCKTYPE"),
                GetInt32FieldValue(sQLiteDataReader, "LOCKINDEX")
            ));

            // HINWEIS: Zukünftig können mehrere Scanner an einem Point vorliegen (1:n)
            ssPoint.SetScanner(new Scanner(
                moduleNr,
                GetInt32FieldValue(sQLiteDataReader, "SCANNERID")));


            // Only the remote point's id comes from the row; its module number is this row's
            // moduleNr and its kind is always SA_PRE_ORDER_LOCAL.
            ssPoint.SetSelfserviceRemotePoint(new SelfserviceRemotePoint(
                moduleNr,
                GetInt32FieldValue(sQLiteDataReader, "REMOTESELFSERVICEPOINT"), 
                SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL                                                    // Attention Zukunft
                ));

            return ssPoint;
        }

        /// <summary>
        /// The id from dbKey.Key1 is added with the flag true, and every column value with false. A
        /// missing lock, scanner or remote point adds no parameter for its columns and only logs an
        /// error, and the command is executed regardless.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int nRet = -1;
            SelfservicePoint ssPoint = (SelfservicePoint)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {

                // WHERE
                SqlCommandGenerator scg = new SqlCommandGenerator(cmd, sqlTableName, false);
                scg.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);

                // COL
                if (ssPoint.LockDisplayLock != null)
                {
                    scg.AddParameterInt32("lockType", (int)ssPoint.LockDisplayLock.Type, false);
                    scg.AddParameterInt32("lockIndex", ssPoint.LockDisplayLock.Index, false);
                }
                else
                {
                    LogWriter.Instance.Log(MessageType.ERROR, "Achtung: Dem SelfservicePoint ist kein Lock zugeordnet?");
                    LogWriter.Instance.Log(MessageType.ERROR, "SelfservicePoint: ", ssPoint);
                }

                if (ssPoint.Scanner != null)
                {
                    scg.AddParameterInt32("scannerId", ssPoint.Scanner.Id, false);
                }
                else
                {
                    LogWriter.Instance.Log(MessageType.ERROR, "Achtung: Dem SelfservicePoint ist kein Scanner zugeordnet?");
                    LogWriter.Instance.Log(MessageType.ERROR, "SelfservicePoint: ", ssPoint);
                }

                if (ssPoint.SelfserviceRemotePoint != null)
                {
                    scg.AddParameterInt32("remoteSelfservicePoint", ssPoint.SelfserviceRemotePoint.Id, false);
                }
                else
                {
                    LogWriter.Instance.Log(MessageType.ERROR, "Achtung: Dem SelfservicePoint ist kein RemoteSelfservicePoint zugeordnet?");
                    LogWriter.Instance.Log(MessageType.ERROR, "SelfservicePoint: ", ssPoint);
                }
                nRet = scg.GetUpdateCommand().ExecuteNonQuery();
            }
            return nRet;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int nRet = -1;
            SelfservicePoint ssPoint = (SelfservicePoint)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                cmd.CommandText =
                    "INSERT INTO SelfservicePoints " +
                    "(lockType, lockIndex, remoteSelfservicePoint, scannerId) " +
                    "VALUES (:lockType, :lockIndex, :remoteSelfservicePoint, :scannerId)"
                    ;

                if (ssPoint.LockDisplayLock != null)
                {
                    cmd.Parameters.Add("lockType", System.Data.DbType.Int32).Value = ssPoint.LockDisplayLock.Type;
                    cmd.Parameters.Add("lockIndex", System.Data.DbType.Int32).Value = ssPoint.LockDisplayLock.Index;
                }
                else
                {
                    cmd.Parameters.Add("lockType", System.Data.DbType.Int32).Value = null;
                    cmd.Parameters.Add("lockIndex", System.Data.DbType.Int32).Value = null;
                }

                if (ssPoint.Scanner != null)
                {
                    cmd.Parameters.Add("scannerId", System.Data.DbType.Int32).Value = ssPoint.Scanner.Id;
                }
                else
                {
                    cmd.Parameters.Add("scannerId", System.Data.DbType.Int32).Value = -1;
                }

                if (ssPoint.SelfserviceRemotePoint != null)
                {
                    cmd.Parameters.Add("remoteSelfservicePoint", System.Data.DbType.Int32).Value = ssPoint.SelfserviceRemotePoint.Id;
                }
                else
                {
                    cmd.Parameters.Add("remoteSelfservicePoint", System.Data.DbType.Int32).Value = null;
                }

                nRet = cmd.ExecuteNonQuery();

                // ExecuteNonQuery returns the number of affected rows, which is 1 for this
                // single-row insert, so the id lookup follows a normal insert.
                if (nRet != -1)
                {
                    ssPoint.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }
            return nRet;
        }

        /// <summary>
        /// Deletes by the point's own Id rather than by a DBKey; it returns 0 when no row has that
        /// id.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int nRet = -1;
            SelfservicePoint ssPoint = (SelfservicePoint)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                cmd.CommandText =
                    "DELETE FROM SelfservicePoints WHERE id=:id"
                    ;

                cmd.Parameters.Add("id", System.Data.DbType.Int32).Value = ssPoint.Id;
                nRet = cmd.ExecuteNonQuery();
            }
            return nRet;
        }

    }
}
