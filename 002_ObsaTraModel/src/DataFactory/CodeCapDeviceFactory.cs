/*
 * Maps rows of the CodeCapDevices table in the module's configuration database to CodeCapDevice
 * objects and writes them back. The base SmartFactory uses the SELECT text set in the constructor
 * and NewSmartProduct builds one object per row. UpdateData, AddData and DeleteData each run one
 * command on the connection GetConnection returns for DbId.CONFIG_MODULE and the product's
 * ModuleNr. The scanner, valve and lock are rebuilt from the IDs and values stored in the row, and
 * only those IDs and values are written back.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    public class CodeCapDeviceFactory : SmartFactory
    {
        public CodeCapDeviceFactory()
        {
            // sqlTableName and sqlSelectText are base-class fields. The SELECT reads every column,
            // and NewSmartProduct picks fields by their upper-case column names, so column order
            // does not matter.
            sqlTableName = "CodeCapDevices";
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, System.Data.SQLite.SQLiteDataReader sQLiteDataReader)
        {
            CodeCapDevice codeCapDevice = new CodeCapDevice(moduleNr);
            codeCapDevice.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
            codeCapDevice.Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION");

            // Scanner, Valve and LockDisplayLock are new objects built only from the stored IDs
            // and values, and nothing here loads their own rows. The valve ID goes through
            // CreateDbKeyNullable, while the scanner ID is passed directly.
            codeCapDevice.SetScanner(new Scanner(moduleNr, GetInt32FieldValue(sQLiteDataReader, "SCANNERID")));
            codeCapDevice.SetValve(new Valve(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "VALVEID"))));
            // LOCKTYPE is cast straight to LockTypeEnum, so a stored integer that matches no
            // member still gives an enum value without an error.
            codeCapDevice.SetLockDisplayLock(new LockDisplayLock(moduleNr, (LockTypeEnum)GetInt32FieldValue(sQLiteDataReader, "LOCKTYPE"), GetInt32FieldValue(sQLiteDataReader, "LOCKINDEX")));

            codeCapDevice.OnIntervalMs = GetInt32FieldValue(sQLiteDataReader, "ONINTERVALMS");
            codeCapDevice.OffIntervalMs = GetInt32FieldValue(sQLiteDataReader, "OFFINTERVALMS");
            return codeCapDevice;
        }

        /// <summary>
        /// The row to overwrite comes from dbKey.Key1.KeyInt32, not from codeCapDevice.Id, so the
        /// caller picks the target row. The start value of -1 is always replaced by the
        /// ExecuteNonQuery count before return, and if the command throws, the exception leaves the
        /// method instead.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int numberOfAffectedRows = -1;
            CodeCapDevice codeCapDevice = (CodeCapDevice)smartProduct;
            // The using block disposes only the command; the connection from GetConnection is not
            // closed here.
            using (System.Data.SQLite.SQLiteCommand sqlAddCommand = new System.Data.SQLite.SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                var sqlCommandGenerator = new SqlCommandGenerator(sqlAddCommand, "CodeCapDevices", false);
                // Only id is added with the true flag, and the other columns are added as plain
                // values. GetUpdateCommand then builds the statement from everything added.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("scannerId",codeCapDevice.Scanner.Id);
                sqlCommandGenerator.AddParameterInt32("valveId", codeCapDevice.Valve.Id);
                sqlCommandGenerator.AddParameterString("description", codeCapDevice.Description);
                sqlCommandGenerator.AddParameterInt32("lockIndex", codeCapDevice.LockDisplayLock.Index);
                sqlCommandGenerator.AddParameterInt32("lockType", (int)codeCapDevice.LockDisplayLock.Type);
                sqlCommandGenerator.AddParameterInt32("onIntervalMs", codeCapDevice.OnIntervalMs);
                sqlCommandGenerator.AddParameterInt32("offIntervalMs", codeCapDevice.OffIntervalMs);

                numberOfAffectedRows = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return numberOfAffectedRows;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int numberOfAffectedRows = -1;
            CodeCapDevice codeCapDevice = (CodeCapDevice)smartProduct;
            using (System.Data.SQLite.SQLiteCommand sqlAddCommand = new System.Data.SQLite.SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // id is left out of the column list, so the value comes from the table definition.
                // Parameters are matched to the :name placeholders by name, so the Add order below
                // (lockIndex before lockType) need not follow the column order.
                sqlAddCommand.CommandText
                    = "INSERT INTO CodeCapDevices (scannerId, valveId, description, lockType, lockIndex, onIntervalMs, offIntervalMs) VALUES (:scannerId, :valveId, :description, :lockType, :lockIndex, :onIntervalMs, :offIntervalMs)";
                sqlAddCommand.Parameters.Add("scannerId", System.Data.DbType.Int32).Value = codeCapDevice.Scanner.Id;
                sqlAddCommand.Parameters.Add("valveId", System.Data.DbType.Int32).Value = codeCapDevice.Valve.Id;
                sqlAddCommand.Parameters.Add("description", System.Data.DbType.String).Value = codeCapDevice.Description;
                sqlAddCommand.Parameters.Add("lockIndex", System.Data.DbType.Int32).Value = codeCapDevice.LockDisplayLock.Index;
                sqlAddCommand.Parameters.Add("lockType", System.Data.DbType.Int32).Value = codeCapDevice.LockDisplayLock.Type;
                sqlAddCommand.Parameters.Add("onIntervalMs", System.Data.DbType.Int32).Value = codeCapDevice.OnIntervalMs;
                sqlAddCommand.Parameters.Add("offIntervalMs", System.Data.DbType.Int32).Value = codeCapDevice.OffIntervalMs;
                numberOfAffectedRows = sqlAddCommand.ExecuteNonQuery();

                // After the insert, GetIndexOfRow reads the new id back and stores it on the
                // product. DeleteData matches on that Id.
                if (numberOfAffectedRows != -1)
                {
                    // Read last added ID
                    codeCapDevice.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "CodeCapDevices", "id");
                }
            }

            return numberOfAffectedRows;
        }

        /// <summary>
        /// Deletes by the product's own Id, so the product must have been loaded or added first. An
        /// Id that matches no row gives 0, not an error.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int numberOfAffectedRows = -1;
            CodeCapDevice codeCapDevice = (CodeCapDevice)smartProduct;
            using (System.Data.SQLite.SQLiteCommand sqlDeleteCommand = new System.Data.SQLite.SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sqlDeleteCommand.CommandText
                    = "DELETE FROM CodeCapDevices WHERE id=:id";
                sqlDeleteCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = codeCapDevice.Id;

                numberOfAffectedRows = sqlDeleteCommand.ExecuteNonQuery();

            }

            return numberOfAffectedRows;
        }
    }
}
