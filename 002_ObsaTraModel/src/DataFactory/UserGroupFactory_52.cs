/*
 * UserGroup mapping for a UserGroups table that also stores three lock-group flags. It replaces
 * the base reader, update and insert to include lockGroup1 to lockGroup3 as booleans. It keeps the
 * base select query and DeleteData, so deletes are still by id in the global database.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    // ReSharper disable once UnusedType.Global
    public class UserGroupFactory_52 : UserGroupFactory
    {
        /// <summary>
        /// The base constructor still runs first, so sqlSelectText is inherited as "SELECT * FROM
        /// UserGroups".
        /// </summary>
        public UserGroupFactory_52()
        {
        }

        protected override SmartProduct? NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // The three lock flags are read through GetBooleanFieldValue, while the time columns
            // stay Int32 as in the base class.
            return new UserGroup()
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                TimeEnabled = GetInt32FieldValue(sQLiteDataReader, "TIMEENABLED"),
                TimeDisabled = GetInt32FieldValue(sQLiteDataReader, "TIMEDISABLED"),
                LockGroup1 = GetBooleanFieldValue(sQLiteDataReader, "LOCKGROUP1"),
                LockGroup2 = GetBooleanFieldValue(sQLiteDataReader, "LOCKGROUP2"),
                LockGroup3 = GetBooleanFieldValue(sQLiteDataReader, "LOCKGROUP3"),
            };
        }

        /// <summary>
        /// The update follows the base path with dbKey selecting the row, and adds the three flags
        /// to the written columns.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            DbCommand dbCommand;

            int rowCount = -1;
            var smartObject = (UserGroup)smartProduct;

            using (var sqLiteConnection = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
            {
                var sqlCommandGenerator = new SqlCommandGenerator(sqLiteConnection, "UserGroups", false);

                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);

                sqlCommandGenerator.AddParameterInt32("timeEnabled", smartObject.TimeEnabled);
                sqlCommandGenerator.AddParameterInt32("timeDisabled", smartObject.TimeDisabled);
                // The lock flags go through AddParameterBoolean, not the Int32 path used for the
                // time values.
                sqlCommandGenerator.AddParameterBoolean("lockGroup1", smartObject.LockGroup1);
                sqlCommandGenerator.AddParameterBoolean("lockGroup2", smartObject.LockGroup2);
                sqlCommandGenerator.AddParameterBoolean("lockGroup3", smartObject.LockGroup3);

                dbCommand = sqlCommandGenerator.GetUpdateCommand();
                rowCount = dbCommand.ExecuteNonQuery();
            }

            return rowCount;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int rowCount = -1;
            var smartObject = (UserGroup)smartProduct;

            using (var sqLiteCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // id is still left to the database, so the follow-up lookup below is what gives
                // the new group its Id.
                sqLiteCommand.CommandText =
                        "INSERT INTO UserGroups (timeEnabled, timeDisabled, lockGroup1, lockGroup2, lockGroup3) VALUES (:timeEnabled, :timeDisabled, :lockGroup1, :lockGroup2, :lockGroup3)";
                sqLiteCommand.Parameters.Add("timeEnabled", System.Data.DbType.Int32).Value = smartObject.TimeEnabled;
                sqLiteCommand.Parameters.Add("timeDisabled", System.Data.DbType.Int32).Value = smartObject.TimeDisabled;
                // The three flags are bound as DbType.Boolean to match how NewSmartProduct reads
                // them back.
                sqLiteCommand.Parameters.Add("lockGroup1", System.Data.DbType.Boolean).Value = smartObject.LockGroup1;
                sqLiteCommand.Parameters.Add("lockGroup2", System.Data.DbType.Boolean).Value = smartObject.LockGroup2;
                sqLiteCommand.Parameters.Add("lockGroup3", System.Data.DbType.Boolean).Value = smartObject.LockGroup3;

                rowCount = sqLiteCommand.ExecuteNonQuery();
                if (rowCount != -1)
                {
                    // As in the base class, the id is looked up in the global database after a
                    // returned row count, with the object's ModuleNr passed along.
                    smartObject.Id = GetIndexOfRow(DbId.CONFIG_GLOBAL, smartProduct.ModuleNr, "UserGroups", "id");
                }
            }
            return rowCount;
        }
        private int? GetLockGroupId(LockGroup lockGroup)
        {
            if (lockGroup == null)
            {
                return null;
            }
            return DBUtilities.GetIntOrNull(lockGroup.LockGroupId);
        }
    }
}
