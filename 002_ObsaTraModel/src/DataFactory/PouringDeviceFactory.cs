/*
 * Maps rows of the PouringDevices table in a module's CONFIG_MODULE database to PouringDevice
 * objects, each tied to a device owned by the device controller. Reading goes through
 * DataLoaderFactory's data loader. A row's DEVICEID is combined with the module number into a
 * DBKey and looked up in the device controller's reservoir. The row therefore stores only the
 * device's id, while the object holds the device itself. The deviceId column is the key for
 * update, insert and delete, and no separate id is read back after an insert.
 */
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    public class PouringDeviceFactory : SmartFactory
    {
        public PouringDeviceFactory()
        {
            sqlTableName = "PouringDevices";
            sqlSelectText = "SELECT * FROM PouringDevices";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            PouringDevice pouringDevice = new PouringDevice(moduleNr);
            // The device is fetched from the reservoir of the device controller, so the devices
            // must be loaded first.
            pouringDevice.SetDevice(DataLoaderFactory.Instance.GetDataLoader().GetDeviceCtl().GetReservoir().GetSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "DEVICEID")), logError: true));
            // The three timing values are whole milliseconds, and AERATION is read as a boolean
            // column.
            pouringDevice.PauseMs = GetInt32FieldValue(sQLiteDataReader, "PAUSEMS");
            pouringDevice.StartDelayMs = GetInt32FieldValue(sQLiteDataReader, "STARTDELAYMS");
            pouringDevice.HeelCorrectionMs = GetInt32FieldValue(sQLiteDataReader, "HEELCORRECTIONMS");
            pouringDevice.Aeration = GetBooleanFieldValue(sQLiteDataReader, "AERATION");

            return pouringDevice;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int affectedRows = -1;
            PouringDevice pouringDevice = (PouringDevice)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sqlCommand, "PouringDevices", false);
                // The key comes from dbKey.Key1 rather than pouringDevice.Device.Id, and it is the
                // only parameter flagged true.
                sqlCommandGenerator.AddParameterInt32("deviceId", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("pauseMs", pouringDevice.PauseMs);
                sqlCommandGenerator.AddParameterInt32("startDelayMs", pouringDevice.StartDelayMs);
                sqlCommandGenerator.AddParameterInt32("heelCorrectionMs", pouringDevice.HeelCorrectionMs);
                // Aeration goes through AddParameterBoolean, matching the DbType.Boolean used on
                // insert.
                sqlCommandGenerator.AddParameterBoolean("aeration", pouringDevice.Aeration);

                affectedRows = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return affectedRows;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int affectedRows = -1;
            PouringDevice pouringDevice = (PouringDevice)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sqlCommand.CommandText = "INSERT INTO PouringDevices " +
                                         "(deviceId, pauseMs, startDelayMs, heelCorrectionMs, aeration) " +
                                         "VALUES " +
                                         "(:deviceId, :pauseMs, :startDelayMs, :heelCorrectionMs, :aeration)";
                // pouringDevice.Device must be set before this call, because its Id supplies the
                // key column. The five parameter names must match the five placeholders above.
                sqlCommand.Parameters.Add("deviceId", System.Data.DbType.Int32).Value = pouringDevice.Device.Id;
                sqlCommand.Parameters.Add("pauseMs", System.Data.DbType.Int32).Value = pouringDevice.PauseMs;
                sqlCommand.Parameters.Add("startDelayMs", System.Data.DbType.Int32).Value = pouringDevice.StartDelayMs;
                sqlCommand.Parameters.Add("heelCorrectionMs", System.Data.DbType.Int32).Value = pouringDevice.HeelCorrectionMs;
                sqlCommand.Parameters.Add("aeration", System.Data.DbType.Boolean).Value = pouringDevice.Aeration;

                affectedRows  = sqlCommand.ExecuteNonQuery();
            }

            return affectedRows;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int affectedRows = -1;
            PouringDevice pouringDevice = (PouringDevice)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sqlCommand.CommandText = "DELETE FROM PouringDevices WHERE deviceId=:deviceId";
                // As on insert, the row is found through Device.Id. If a different device is set
                // on the object, a different row is deleted.
                sqlCommand.Parameters.Add("deviceId", System.Data.DbType.Int32).Value = pouringDevice.Device.Id;

                affectedRows = sqlCommand.ExecuteNonQuery();
            }

            return affectedRows;
        }
    }
}
