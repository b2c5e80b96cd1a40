/*
 * Stores the DSPI-specific settings of a device, its address and billing flag, in the DspiDevices
 * table, one row per device id. NewSmartProduct wraps the DEVICEID column in a Device tagged with
 * DeviceProtocolEnum.DSPI. A loaded DspiDevice therefore carries that id and protocol, while its
 * other Device fields are not read from this table. Rows are keyed by deviceId: updates take it
 * from dbKey, while inserts and deletes take it from the attached Device.
 */
using ObsaTra.Model.Data;
using System.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class DspiDeviceFactory : SmartFactory
    {
        public DspiDeviceFactory()
            : base()
        {
            sqlTableName = "DspiDevices";
            // * is enough here because the row's key is the DEVICEID column, not rowid.
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            DspiDevice myDspiDevice = new DspiDevice(moduleNr);
            myDspiDevice.SetDevice(new Device(
                    moduleNr,
                    GetInt32FieldValue(sQLiteDataReader, "DEVICEID"),
                    DeviceProtocolEnum.DSPI
                ));

            myDspiDevice.Address = GetInt32FieldValue(sQLiteDataReader, "ADDRESS");
            myDspiDevice.BillingActive = GetBooleanFieldValue(sQLiteDataReader, "BILLINGACTIVE");

            return myDspiDevice;
        }

        #region SmartSqlProcesser

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;

            DspiDevice myDspiDevice = (DspiDevice)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCmd = new SqlCommandGenerator(command, sqlTableName, false);

                // deviceId comes from dbKey and is the only parameter added with the flag set to
                // true. address and billingActive are written from the product.
                sqlCmd.AddParameterInt32("deviceId", dbKey.Key1.KeyInt32, true);
                sqlCmd.AddParameterInt32("address", myDspiDevice.Address, false);
                sqlCmd.AddParameterBoolean("billingActive", myDspiDevice.BillingActive, false);
                result = sqlCmd.GetUpdateCommand().ExecuteNonQuery();
            }
            return result;
        }

        /// <summary>
        /// Nothing is read back after the insert, because the key deviceId is supplied through
        /// Device.Id, which must already be set.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;

            DspiDevice myDspiDevice = (DspiDevice)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "INSERT INTO DspiDevices " +
                            "(deviceId, address, billingActive) VALUES " +
                            "(:deviceId, :address, :billingActive)";
                command.Parameters.Add("deviceId", DbType.Int32).Value = myDspiDevice.Device.Id;
                command.Parameters.Add("address", DbType.Int32).Value = myDspiDevice.Address;
                command.Parameters.Add("billingActive", DbType.Boolean).Value = myDspiDevice.BillingActive;

                result = command.ExecuteNonQuery();
            }
            return result;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;

            DspiDevice myDspiDevice = (DspiDevice)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "DELETE FROM DspiDevices WHERE deviceId=:deviceId";
                // Removes the row of the attached device's id and returns the number of rows
                // removed, which is 0 if none matched.
                command.Parameters.Add("deviceId", DbType.Int32).Value = myDspiDevice.Device.Id;

                result = command.ExecuteNonQuery();
            }
            return result;
        }

        #endregion
    }
}
