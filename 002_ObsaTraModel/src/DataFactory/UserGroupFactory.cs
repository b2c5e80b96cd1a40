/*
 * Maps the UserGroups table of the global configuration database to UserGroup objects with
 * TimeEnabled and TimeDisabled values. NewSmartProduct builds a group from one reader row.
 * UpdateData, AddData and DeleteData each open a command on the CONFIG_GLOBAL connection. Group
 * ids are assigned by the database on insert and read back into the object. UserGroupFactory_52
 * derives from this class and reuses its constructor and DeleteData.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    // ReSharper disable once UnusedType.Global
    public class UserGroupFactory : SmartFactory
    {
        public UserGroupFactory()
        {
            // This query is also what UserGroupFactory_52 uses, because its constructor leaves
            // sqlSelectText as set here.
            sqlSelectText = "SELECT * FROM UserGroups";
        }

        protected override SmartProduct? NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // Only the three columns of this schema are read; lock-group flags are not mapped
            // here.
            return new UserGroup
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                TimeEnabled = GetInt32FieldValue(sQLiteDataReader, "TIMEENABLED"),
                TimeDisabled = GetInt32FieldValue(sQLiteDataReader, "TIMEDISABLED")
            };
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            DbCommand dbCommand;

            int rowCount = -1;
            var smartObject = (UserGroup)smartProduct;

            // Groups are global, so no module number is passed when choosing the connection.
            using (var sqLiteConnection = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
            {
                var sqlCommandGenerator = new SqlCommandGenerator(sqLiteConnection, "UserGroups", false);

                // dbKey supplies the id that selects the row; the group's id itself is never
                // rewritten, only its two time values.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);

                sqlCommandGenerator.AddParameterInt32("timeEnabled", smartObject.TimeEnabled);
                sqlCommandGenerator.AddParameterInt32("timeDisabled", smartObject.TimeDisabled);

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
                // id is omitted so the database assigns it; the object's Id is then refreshed by
                // the lookup below.
                sqLiteCommand.CommandText =
                        "INSERT INTO UserGroups (timeEnabled, timeDisabled) VALUES (:timeEnabled, :timeDisabled)";
                sqLiteCommand.Parameters.Add("timeEnabled", System.Data.DbType.Int32).Value = smartObject.TimeEnabled;
                sqLiteCommand.Parameters.Add("timeDisabled", System.Data.DbType.Int32).Value = smartObject.TimeDisabled;

                rowCount = sqLiteCommand.ExecuteNonQuery();
                if (rowCount != -1)
                {
                    // GetIndexOfRow is called for CONFIG_GLOBAL, but the object's ModuleNr is
                    // still passed along with it.
                    smartObject.Id = GetIndexOfRow(DbId.CONFIG_GLOBAL, smartProduct.ModuleNr, "UserGroups", "id");
                }
            }
            return rowCount;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int rowCount = -1;
            var smartObject = (UserGroup)smartProduct;

            using (var sqLiteCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // Groups are deleted by Id only; a missing id deletes nothing and yields 0.
                sqLiteCommand.CommandText =
                        "DELETE FROM UserGroups WHERE id=:id";
                sqLiteCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = smartObject.Id;

                rowCount = sqLiteCommand.ExecuteNonQuery();
            }
            return rowCount;
        }
    }
}
