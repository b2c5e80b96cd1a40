/*
 * Loads and stores DefaultUsers rows, each tying a lock type and lock index to a user and a time
 * setting. NewSmartProduct turns one reader row into a DefaultUser and resolves the USERID column
 * into a User through DBUtilities.CreateSmartProduct. UpdateData, AddData and DeleteData write
 * back through the CONFIG_MODULE connection of the product's module, keyed by SQLite's implicit
 * rowid. A DefaultUser without a User is written with a null userId on both update and insert.
 */
using ObsaTra.Model.Data;
using System.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class DefaultUserFactory : SmartFactory
    {
        public DefaultUserFactory()
            : base()
        {
            sqlTableName = "DefaultUsers";
            // rowid is listed explicitly because * does not include it, and NewSmartProduct reads
            // it as ROWID.
            sqlSelectText = "SELECT rowid, * FROM DefaultUsers";
        }
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            DefaultUser myDefaultUser = new DefaultUser(moduleNr);
            myDefaultUser.ModuleNr = moduleNr;
            myDefaultUser.RowID = GetInt32FieldValue(sQLiteDataReader, "ROWID");
            // The stored integer is cast straight to LockTypeEnum, so a value outside the enum
            // still yields an enum value without any error.
            myDefaultUser.Type = (LockTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE");
            myDefaultUser.LockIndex = GetInt32FieldValue(sQLiteDataReader, "LOCKINDEX");
            myDefaultUser.TimeEnabled = GetInt32FieldValue(sQLiteDataReader, "TIMEENABLED");

            // The user is produced by the generic product creator from a DBKey of this module and
            // the USERID value, then cast. That creator must therefore return a User when asked
            // for typeof(User).
            myDefaultUser.SetDefaultUser((User)DBUtilities.CreateSmartProduct(new DBKey(
                            moduleNr,
                            GetInt32FieldValue(sQLiteDataReader, "USERID")),
                                typeof(User)));

            return myDefaultUser;
        }

        #region SmartSqlProcesser

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;

            DefaultUser myDefaultUser = (DefaultUser)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCmd = new SqlCommandGenerator(command, sqlTableName, false);

                // The rowid to update comes from dbKey, not from the product's RowID, and it is
                // the only parameter added with the flag set to true.
                sqlCmd.AddParameterInt32("rowid", dbKey.Key1.KeyInt32, true);
                sqlCmd.AddParameterInt32("type", (int)myDefaultUser.Type, false);
                sqlCmd.AddParameterInt32("lockIndex", myDefaultUser.LockIndex, false);
                // When no User is attached, userId is passed as null instead of dereferencing a
                // missing User.
                if (myDefaultUser.User == null)
                {
                    sqlCmd.AddParameterInt32("userId", null, false);
                }
                else
                {
                    sqlCmd.AddParameterInt32("userId", myDefaultUser.User.Id, false);
                }
                sqlCmd.AddParameterInt32("timeEnabled", myDefaultUser.TimeEnabled, false);
                result = sqlCmd.GetUpdateCommand().ExecuteNonQuery();
            }
            return result;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;

            DefaultUser myDefaultUser = (DefaultUser)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "INSERT INTO DefaultUsers " +
                            "(type, lockIndex, userId, timeEnabled) VALUES " +
                            "(:type, :lockIndex, :userId, :timeEnabled)";
                command.Parameters.Add("type", DbType.Int32).Value = myDefaultUser.Type;
                command.Parameters.Add("lockIndex", DbType.Int32).Value = myDefaultUser.LockIndex;
                if (myDefaultUser.User == null)
                {
                    command.Parameters.Add("userId", DbType.Int32).Value = null;
                }
                else
                {
                    command.Parameters.Add("userId", DbType.Int32).Value = myDefaultUser.User.Id;
                }
                command.Parameters.Add("timeEnabled", DbType.Int32).Value = myDefaultUser.TimeEnabled;

                // On any count other than -1, the rowid SQLite just assigned is copied into the
                // product. It is read from the connection, so it must be fetched before anything
                // else inserts on it.
                result = command.ExecuteNonQuery();
                if (result != -1)
                {
                    myDefaultUser.RowID = (int)GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr).LastInsertRowId;
                }
            }
            return result;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;

            DefaultUser myDefaultUser = (DefaultUser)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Removes by the product's own RowID rather than by a DBKey, and returns the
                // number of rows deleted, which is 0 when none matched.
                command.CommandText = "DELETE FROM " + sqlTableName + " WHERE rowid=:rowid";
                command.Parameters.Add("rowid", DbType.Int32).Value = myDefaultUser.RowID;

                result = command.ExecuteNonQuery();
            }
            return result;
        }
        #endregion
    }
}
