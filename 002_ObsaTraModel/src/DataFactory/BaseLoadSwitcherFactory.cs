/*
 * Maps BaseLoadSwitcher objects to rows of the BaseLoadSwitchers table in the per-module
 * configuration database. Rows selected with sqlSelectText become objects through NewSmartProduct.
 * Changes go back through UpdateData, AddData and DeleteData, and each of these opens a command on
 * the CONFIG_MODULE connection for the product's ModuleNr. The integer id column is the row key.
 * Inserts leave it out so the database assigns it, then read it back onto the object. Updates and
 * deletes use the object's Id to find the row.
 */
using ObsaTra.Model.Data;
using System;
using System.Data.Common;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class BaseLoadSwitcherFactory : SmartFactory
    {
        /// <summary>
        /// The table name is set first because the select text is built from it, which keeps the
        /// two in step.
        /// </summary>
        public BaseLoadSwitcherFactory()
        {
            sqlTableName = "BaseLoadSwitchers";
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }
        /// <summary>
        /// Builds one BaseLoadSwitcher from the current reader row. moduleNr comes from the caller,
        /// not from the row, and is given to both the switcher and its CAN node.
        /// </summary>
        protected override SmartProduct NewSmartProduct(Int16 moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            BaseLoadSwitcher baseLoadSwitcher = new BaseLoadSwitcher(moduleNr, GetInt32FieldValue(sQLiteDataReader, "id"));
            // The CAN node is created only as a key holder from canNodeId. CreateDbKeyNullable
            // here pairs with GetIntOrNullKey1 in UpdateData and AddData, so the key read in is
            // written back through the matching helper.
            baseLoadSwitcher.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "canNodeId"))));
            baseLoadSwitcher.BaseLoadNumber = GetInt32FieldValue(sQLiteDataReader, "baseLoadNumber");
            baseLoadSwitcher.MaxAllowedActive = GetInt32FieldValue(sQLiteDataReader, "maxAllowedActive");
            baseLoadSwitcher.PressureSensorSwitchingThreshold = GetInt32FieldValue(sQLiteDataReader, "pressureSensorSwitchingThreshold");
            baseLoadSwitcher.WaitFirstSwitchingSeconds = GetInt32FieldValue(sQLiteDataReader, "waitFirstSwitchingSeconds");
            baseLoadSwitcher.WaitFurtherSwitchingSeconds = GetInt32FieldValue(sQLiteDataReader, "waitFurtherSwitchingSeconds");
            baseLoadSwitcher.EmergencySetPressurePercent = GetInt32FieldValue(sQLiteDataReader, "emergencySetPressurePercent");
            baseLoadSwitcher.DrainTimeSeconds10 = GetInt32FieldValue(sQLiteDataReader, "drainTimeSeconds10");
            return baseLoadSwitcher;
        }

        /// <summary>
        /// Writes every value column of the switcher back to its row. The dbKey argument is not
        /// read here; id, the only parameter passed with the flag set to true, is taken from
        /// baseLoadSwitcher.Id, the same value DeleteData uses to pick the row. Returns the
        /// ExecuteNonQuery result, the number of rows changed, so 0 means no row had that id.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int ret = -1;

            BaseLoadSwitcher baseLoadSwitcher = (BaseLoadSwitcher)smartProduct;

            // The using block disposes the command once the statement has run, whether it succeeds
            // or throws.
            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLiteCommand, sqlTableName);

                sqlCommandGenerator.AddParameterInt32("id", baseLoadSwitcher.Id, true);
                sqlCommandGenerator.AddParameterInt32("canNodeId", DBUtilities.GetIntOrNullKey1(baseLoadSwitcher.CanNode), false);
                sqlCommandGenerator.AddParameterInt32("baseLoadNumber", baseLoadSwitcher.BaseLoadNumber, false);
                sqlCommandGenerator.AddParameterInt32("maxAllowedActive", baseLoadSwitcher.MaxAllowedActive, false);
                sqlCommandGenerator.AddParameterInt32("pressureSensorSwitchingThreshold", baseLoadSwitcher.PressureSensorSwitchingThreshold, false);
                sqlCommandGenerator.AddParameterInt32("waitFirstSwitchingSeconds", baseLoadSwitcher.WaitFirstSwitchingSeconds, false);
                sqlCommandGenerator.AddParameterInt32("waitFurtherSwitchingSeconds", baseLoadSwitcher.WaitFurtherSwitchingSeconds, false);
                sqlCommandGenerator.AddParameterInt32("emergencySetPressurePercent", baseLoadSwitcher.EmergencySetPressurePercent, false);
                sqlCommandGenerator.AddParameterInt32("drainTimeSeconds10", baseLoadSwitcher.DrainTimeSeconds10, false);


                ret = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return ret;
        }

        /// <summary>
        /// Inserts a new row and then gives the object its database id. The column list omits id so
        /// SQLite assigns it. Each :name placeholder in the text must match a name passed to
        /// Parameters.Add, because parameters are bound by name.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int ret = -1;

            BaseLoadSwitcher baseLoadSwitcher = (BaseLoadSwitcher)smartProduct;


            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sQLiteCommand.CommandText = "INSERT INTO " + sqlTableName + " (canNodeId, baseLoadNumber, maxAllowedActive, pressureSensorSwitchingThreshold, waitFirstSwitchingSeconds, waitFurtherSwitchingSeconds, emergencySetPressurePercent, drainTimeSeconds10)" +
                                                  " VALUES (:canNodeId, :baseLoadNumber, :maxAllowedActive, :pressureSensorSwitchingThreshold, :waitFirstSwitchingSeconds, :waitFurtherSwitchingSeconds, :emergencySetPressurePercent, :drainTimeSeconds10)";
                sQLiteCommand.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(baseLoadSwitcher.CanNode);
                sQLiteCommand.Parameters.Add("baseLoadNumber", System.Data.DbType.Int32).Value = baseLoadSwitcher.BaseLoadNumber;
                sQLiteCommand.Parameters.Add("maxAllowedActive", System.Data.DbType.Int32).Value = baseLoadSwitcher.MaxAllowedActive;
                sQLiteCommand.Parameters.Add("pressureSensorSwitchingThreshold", System.Data.DbType.Int32).Value = baseLoadSwitcher.PressureSensorSwitchingThreshold;
                sQLiteCommand.Parameters.Add("waitFirstSwitchingSeconds", System.Data.DbType.Int32).Value = baseLoadSwitcher.WaitFirstSwitchingSeconds;
                sQLiteCommand.Parameters.Add("waitFurtherSwitchingSeconds", System.Data.DbType.Int32).Value = baseLoadSwitcher.WaitFurtherSwitchingSeconds;
                sQLiteCommand.Parameters.Add("emergencySetPressurePercent", System.Data.DbType.Int32).Value = baseLoadSwitcher.EmergencySetPressurePercent;
                sQLiteCommand.Parameters.Add("drainTimeSeconds10", System.Data.DbType.Int32).Value = baseLoadSwitcher.DrainTimeSeconds10;

                ret = sQLiteCommand.ExecuteNonQuery();
                // The new id is fetched only when ExecuteNonQuery did not return -1, via
                // GetIndexOfRow on this table's id column. Later UpdateData and DeleteData calls
                // on the same object then address the inserted row.
                if(ret != -1)
                {
                    baseLoadSwitcher.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }
            return ret;
        }

        /// <summary>
        /// Removes the row whose id equals the object's Id. Returns the number of rows deleted,
        /// which is 0 if no row has that Id.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int ret = -1;
            BaseLoadSwitcher baseLoadSwitcher = (BaseLoadSwitcher)smartProduct;
            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sQLiteCommand.CommandText = "DELETE FROM " + sqlTableName + " WHERE id=:id";
                sQLiteCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = baseLoadSwitcher.Id;
                ret = sQLiteCommand.ExecuteNonQuery();
            }
            return ret;
        }

    }
}
