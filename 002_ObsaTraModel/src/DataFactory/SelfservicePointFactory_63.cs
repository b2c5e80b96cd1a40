/*
 * Reads and writes self-service points for the table layout that adds a parameters text column, in
 * which the point type is stored as a tag inside the string. On load, ReadPointType takes that tag
 * into PointType, and StripPointType then removes it, so the in-memory Parameters does not carry
 * it. UpdateData and AddData put the tag back with EmbedPointType before binding the column. The
 * lock, scanner and null handling match SelfservicePointFactory. The constructor and DeleteData
 * come from that class.
 */
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{

    public class SelfservicePointFactory_63 : SelfservicePointFactory
    {

        /// <summary>
        /// The lock and scanner mapping is the same as in the base class. This override differs in
        /// the remote point's module number and in how parameters is handled.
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


            // Here the remote point gets module number 0 instead of the row's moduleNr, so its
            // module does not follow the point's.
            ssPoint.SetSelfserviceRemotePoint(new SelfserviceRemotePoint(
                0,    // Hier muss sicher gestellt sein, dass diese Id nicht irgendwo verwendet wird.
                GetInt32FieldValue(sQLiteDataReader, "REMOTESELFSERVICEPOINT"),
                SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL                   // Attention Zukunft
                ));

            // 3. Nachtrag 20.05.2024
            ssPoint.Parameters = GetStringFieldValue(sQLiteDataReader, "PARAMETERS");
            // ReadPointType has to see the untouched string, so it must run before StripPointType
            // overwrites Parameters on the next line. Swapping the two lines would read the type
            // from an already stripped string.
            ssPoint.PointType = SelfservicePointParameter.ReadPointType(ssPoint.Parameters);
            ssPoint.Parameters = SelfservicePointParameter.StripPointType(ssPoint.Parameters);

            return ssPoint;
        }

        /// <summary>
        /// The column handling and the error logging for a missing lock, scanner or remote point
        /// are the same as in the base UpdateData; this version also writes the parameters column.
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
                // In this layout the point type exists only inside the parameters string, so it is
                // merged back in here. Writing Parameters as loaded would store the string without
                // the tag, and the next load would lose the type.
                string parameters = SelfservicePointParameter.EmbedPointType(ssPoint.Parameters, ssPoint.PointType);
                scg.AddParameterString("parameters", parameters, false);

                nRet = scg.GetUpdateCommand().ExecuteNonQuery();
            }
            return nRet;
        }


        /// <summary>
        /// The binding rules match the base AddData: null lock columns, scannerId -1 and a null
        /// remote point when those parts are missing. This version also writes the parameters
        /// string with the point type embedded in it.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int nRet = -1;
            SelfservicePoint ssPoint = (SelfservicePoint)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                cmd.CommandText =
                    "INSERT INTO SelfservicePoints " +
                    "(lockType, lockIndex, remoteSelfservicePoint, scannerId, parameters) " +
                    "VALUES (:lockType, :lockIndex, :remoteSelfservicePoint, :scannerId, :parameters)"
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

                // Hinweis das ist vorerst notwendig, answonsten wird das PointType Tag in BD entfernt
                string parameters = SelfservicePointParameter.EmbedPointType(ssPoint.Parameters, ssPoint.PointType);
                cmd.Parameters.Add("parameters", System.Data.DbType.String).Value = parameters;

                nRet = cmd.ExecuteNonQuery();

                if (nRet != -1)
                {
                    ssPoint.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }
            return nRet;
        }



    }
}
