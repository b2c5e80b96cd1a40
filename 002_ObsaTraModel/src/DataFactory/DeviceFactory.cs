/*
 * Persists Device records in the Devices table, which is keyed by an explicit id column rather
 * than rowid. NewSmartProduct builds a Device from one reader row and sets its flag bits with
 * SetFlag. It then attaches a LockDisplayLock from the LOCKTYPE and LOCKINDEX columns, and a
 * serial interface stub that InterfaceColumns decodes from the same row. InterfaceColumns is also
 * used for writing, both with the update generator and with the raw insert command, so the
 * interface columns are mapped in one place. Inserts read the new id back with GetIndexOfRow, and
 * deletes use the product's Id.
 */
using ObsaTra.Model.Data;
using System.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class DeviceFactory : SmartFactory
    {
        public DeviceFactory()
            : base()
        {
            sqlTableName = "Devices";
            // No rowid is selected, because the key is the ID column that NewSmartProduct reads.
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // The enum columns are cast from int without range checks, and the boolean columns go
            // through GetBooleanFieldValue.
            Device myDevice = new Device( moduleNr)
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
                Protocol = (DeviceProtocolEnum)GetInt32FieldValue(sQLiteDataReader, "PROTOCOL"),
                TimeoutMs = GetInt32FieldValue(sQLiteDataReader, "TIMEOUTMS"),
                Mode = (DeviceEntryOperatingModeEnum)GetInt32FieldValue(sQLiteDataReader, "MODE"),
                PreDraw = GetBooleanFieldValue(sQLiteDataReader, "PREDRAW"),
                OfflineNotification = GetBooleanFieldValue(sQLiteDataReader, "OFFLINENOTIFICATION"),
                PollingIntervalMs = GetInt32FieldValue(sQLiteDataReader, "POLLINGINTERVALMS")
            };
            // Flags are applied through SetFlag rather than the initializer. UpdateData and
            // AddData write them back from the Flags property.
            myDevice.SetFlag(GetInt32FieldValue(sQLiteDataReader, "FLAGS"));

            // Technische Abhängigkeiten
            myDevice.SetLockDisplayLock(new LockDisplayLock(
                    moduleNr,
                    (LockTypeEnum)GetInt32FieldValue(sQLiteDataReader, "LOCKTYPE"),
                    GetInt32FieldValue(sQLiteDataReader, "LOCKINDEX"))
            );

            // InterfaceColumns.Read decodes the interface columns of this row using this factory's
            // field readers. NewSerialInterfaceStub then turns them into the interface object for
            // this module.
            myDevice.SetSerialInterface(InterfaceColumns.Read(this, sQLiteDataReader)
                .NewSerialInterfaceStub(moduleNr));

            return myDevice;
        }

        #region SmartSqlProcesser

        /// <summary>
        /// Updates the row whose id is dbKey.Key1; the product's own Id is not used to pick it.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;

            Device myDevice = (Device)smartProduct;

            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCmd = new SqlCommandGenerator(command, sqlTableName, false);

                sqlCmd.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                // InterfaceColumns adds its own parameters to the generator, just as AddData has
                // it add them to the raw command.
                InterfaceColumns.ForDevice(myDevice).AddTo(sqlCmd);
                sqlCmd.AddParameterString("description", myDevice.Description, false);
                sqlCmd.AddParameterInt32("protocol", (int)myDevice.Protocol, false);
                sqlCmd.AddParameterInt32("flags", myDevice.Flags, false);
                sqlCmd.AddParameterInt32("timeoutMs", myDevice.TimeoutMs, false);
                sqlCmd.AddParameterInt32("mode", (int)myDevice.Mode, false);
                sqlCmd.AddParameterBoolean("preDraw", myDevice.PreDraw, false);

                // Without a lock, lockType and lockIndex are not passed to the generator and an
                // error is logged together with the device, but the update still runs. AddData
                // instead stores null for both.
                if (myDevice.LockDisplayLock != null)
                {
                    sqlCmd.AddParameterInt32("lockType", (int)myDevice.LockDisplayLock.Type, false);
                    sqlCmd.AddParameterInt32("lockIndex", myDevice.LockDisplayLock.Index, false);
                }
                else
                {
                    LogWriter.Instance.Log(MessageType.ERROR, "Achtung: Dem Device ist kein Lock zugeordnet?");
                    LogWriter.Instance.Log(MessageType.ERROR, "Device: ", myDevice);
                }
                sqlCmd.AddParameterBoolean("offlineNotification", myDevice.OfflineNotification, false);
                sqlCmd.AddParameterInt32("pollingIntervalMs", myDevice.PollingIntervalMs, false);
                result = sqlCmd.GetUpdateCommand().ExecuteNonQuery();
            }
            return result;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;

            Device myDevice = (Device)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // interfaceType and interfaceId are not bound by name below.
                // InterfaceColumns.AddTo must supply both of those placeholders.
                command.CommandText = "INSERT INTO Devices " +
                            "(interfaceType, interfaceId, description, protocol, flags, timeoutMs, mode, preDraw, lockType, lockIndex, offlineNotification, pollingIntervalMs) VALUES " +
                            "(:interfaceType, :interfaceId, :description, :protocol, :flags, :timeoutMs, :mode, :preDraw, :lockType, :lockIndex, :offlineNotification, :pollingIntervalMs)";
                InterfaceColumns.ForDevice(myDevice).AddTo(command);
                command.Parameters.Add("description", DbType.String).Value = myDevice.Description;
                command.Parameters.Add("protocol", DbType.Int32).Value = myDevice.Protocol;
                command.Parameters.Add("flags", DbType.Int32).Value = myDevice.Flags;
                command.Parameters.Add("timeoutMs", DbType.Int32).Value = myDevice.TimeoutMs;
                command.Parameters.Add("mode", DbType.Int32).Value = myDevice.Mode;
                command.Parameters.Add("preDraw", DbType.Boolean).Value = myDevice.PreDraw;
                if (myDevice.LockDisplayLock != null)
                {
                    command.Parameters.Add("lockType", DbType.Int32).Value = myDevice.LockDisplayLock.Type;
                    command.Parameters.Add("lockIndex", DbType.Int32).Value = myDevice.LockDisplayLock.Index;
                }
                else
                {
                    command.Parameters.Add("lockType", DbType.Int32).Value = null;
                    command.Parameters.Add("lockIndex", DbType.Int32).Value = null;
                }
                command.Parameters.Add("offlineNotification", DbType.Boolean).Value = myDevice.OfflineNotification;
                // On insert, PollingIntervalMs goes through DBUtilities.GetIntOrNull, while
                // UpdateData passes the value unchanged.
                command.Parameters.Add("pollingIntervalMs", DbType.Int32).Value = DBUtilities.GetIntOrNull(myDevice.PollingIntervalMs);

                result = command.ExecuteNonQuery();
                if (result != -1)
                {
                    // The new id is fetched from the id column with GetIndexOfRow instead of from
                    // LastInsertRowId.
                    myDevice.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr,"Devices", "id");
                }
            }
            return result;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;

            Device myDevice = (Device)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Deletes by the product's Id and returns the number of rows removed, which is 0
                // when none matched.
                command.CommandText = "DELETE FROM Devices WHERE id=:id";
                command.Parameters.Add("id", DbType.Int32).Value = myDevice.Id;

                result = command.ExecuteNonQuery();
            }
            return result;
        }

        #endregion
    }
}
