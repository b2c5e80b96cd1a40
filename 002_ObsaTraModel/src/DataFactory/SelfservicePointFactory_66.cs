/*
 * Reads and writes self-service points for the layout with a separate pointType integer column
 * next to parameters. PointType is read from POINTTYPE, and Parameters is kept exactly as stored.
 * Both write methods pass Parameters through StripPointType and bind (int)PointType to its own
 * column. A missing lock is written as lockType 0 and lockIndex 0 rather than being logged or
 * bound to null. The scanner and remote point handling and the remote point's module number 0 are
 * the same as in SelfservicePointFactory_63, and the constructor and DeleteData come from
 * SelfservicePointFactory.
 */
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{

    // 66 11.09.2025 Das Attribut POINTTYPE hinzugefügt
    public class SelfservicePointFactory_66 : SelfservicePointFactory_63
    {

        /// <summary>
        /// Unlike SelfservicePointFactory_63, this method does not pass Parameters through
        /// StripPointType on load; the strip happens only on the write paths.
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


            // Module number 0 is used for the remote point, as in SelfservicePointFactory_63.
            ssPoint.SetSelfserviceRemotePoint(new SelfserviceRemotePoint(
                0,    // Hier muss sicher gestellt sein, dass diese Id nicht irgendwo verwendet wird.
                GetInt32FieldValue(sQLiteDataReader, "REMOTESELFSERVICEPOINT"),
                SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL                   // Attention Zukunft
                ));

            // 3. Nachtrag 20.05.2024
            ssPoint.Parameters = GetStringFieldValue(sQLiteDataReader, "PARAMETERS");

            // 4. Nachtrag 11.09.2025
            ssPoint.PointType = (ServicePointType )GetInt32FieldValue(sQLiteDataReader, "POINTTYPE");

            return ssPoint;
        }

        /// <summary>
        /// Update for this schema: the lock columns take the point's lock, or 0 when it has none.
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
                scg.AddParameterInt32("lockType", (int)(ssPoint.LockDisplayLock?.Type ?? 0), false);
                // With no lock, both ?. chains yield null and ?? turns them into 0, so the row
                // gets lockType 0 and lockIndex 0. A lock with index 5 writes its Type as an
                // integer and 5.
                scg.AddParameterInt32("lockIndex", ssPoint.LockDisplayLock?.Index ?? 0, false);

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

                 // Parameters was loaded without stripping, so this is the point where any
                 // embedded point type is removed. The type then goes only to the pointType column
                 // on the line after next.
                 string parameters = SelfservicePointParameter.StripPointType(ssPoint.Parameters);
                scg.AddParameterString("parameters", parameters, false);
                scg.AddParameterInt32("pointType", (int)ssPoint.PointType, false);

                nRet = scg.GetUpdateCommand().ExecuteNonQuery();
            }
            return nRet;
        }


        /// <summary>
        /// Insert for this schema; the lock columns get the point's lock (0 without one), and
        /// parameters is stored without a point type tag.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int nRet = -1;
            SelfservicePoint ssPoint = (SelfservicePoint)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                cmd.CommandText =
                    "INSERT INTO SelfservicePoints " +
                    "(lockType, lockIndex, remoteSelfservicePoint, scannerId, parameters, pointType) " +
                    "VALUES (:lockType, :lockIndex, :remoteSelfservicePoint, :scannerId, :parameters, :pointType)"
                    ;


                // The (int) cast applies to the whole ?? result, so a missing lock gives 0 and an
                // existing lock gives its Type as an integer.
                cmd.Parameters.Add("lockType", System.Data.DbType.Int32).Value = (int)(ssPoint.LockDisplayLock?.Type ?? 0);
                cmd.Parameters.Add("lockIndex", System.Data.DbType.Int32).Value = ssPoint.LockDisplayLock?.Index ?? 0;


                if (ssPoint.Scanner != null)
                {
                    cmd.Parameters.Add("scannerId", System.Data.DbType.Int32).Value = ssPoint.Scanner.Id;
                }
                else
                {
                    // The lock is written as 0 when missing, but a missing scanner is still stored
                    // as -1 and a missing remote point as null.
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

                string parameters = SelfservicePointParameter.StripPointType(ssPoint.Parameters);
                cmd.Parameters.Add("parameters", System.Data.DbType.String).Value = parameters;

                cmd.Parameters.Add("pointType", System.Data.DbType.Int32).Value = (int)ssPoint.PointType;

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
