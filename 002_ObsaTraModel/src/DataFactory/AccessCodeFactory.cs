/*
 * Maps rows of the AccessCodes table in the CONFIG_GLOBAL database to AccessCode objects and
 * writes them back. NewSmartProduct builds one object from the current reader row. AddData,
 * UpdateData and DeleteData each run one command on the CONFIG_GLOBAL connection and return the
 * row count from ExecuteNonQuery. Add and update first require a code of at least four characters
 * and return -1 without touching the database otherwise; delete has no such check.
 */
using System;
using System.Data;
using System.Data.SQLite;

using ObsaTra.Model.Data;
using ObsaTra.DataManager;
using System.Data.Common;

namespace ObsaTra.Model.DataFactory
{
    public class AccessCodeFactory : SmartFactory
    {
        public AccessCodeFactory()
        {
            // The table name comes from the TableName enum, the same name UpdateData passes to
            // SqlCommandGenerator, so the select text and the update target stay in step.
            sqlTableName = TableName.AccessCodes.ToString();
            sqlSelectText = $"SELECT * FROM {sqlTableName}";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            AccessCode accessCode = new AccessCode()
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Code = GetStringFieldValue(sQLiteDataReader, "CODE")
            };

            // Only the id read from USERID is handed to the User constructor; the user row itself
            // is not read here.
            accessCode.SetUser(new User(GetInt32FieldValue(sQLiteDataReader, "USERID")));

            return accessCode;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;
            AccessCode accessCode = (AccessCode)smartProduct;

            // A null or short code is rejected: "123" fails Length >= 4 and the method returns -1
            // with no command run, while "1234" goes on to the update.
            if (!string.IsNullOrEmpty(accessCode.Code) && accessCode.Code.Length >= 4)
            {
                using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
                {
                    SqlCommandGenerator sqlCommand = new SqlCommandGenerator(cmd, TableName.AccessCodes.ToString(), false);

                    // The id sent with the true flag comes from dbKey, not from accessCode.Id, so
                    // the caller's key decides which stored row is meant.
                    sqlCommand.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);

                    sqlCommand.AddParameterInt32("userId", accessCode.User.Id);
                    sqlCommand.AddParameterString("code", accessCode.Code);

                    result = sqlCommand.GetUpdateCommand().ExecuteNonQuery();
                }
            }
            else
            {
                return -1;
            }
            return result;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;
            AccessCode accessCode = (AccessCode)smartProduct;
            if (!string.IsNullOrEmpty(accessCode.Code) && accessCode.Code.Length >= 4)
            {
                using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
                {
                    // 1. Create Command
                    cmd.CommandText = "INSERT INTO AccessCodes (userId, code) VALUES (:userId, :code)";

                    // 2. Create parameters for the values
                    cmd.Parameters.Add("userId", DbType.Int32).Value = accessCode.User.Id;
                    cmd.Parameters.Add("code", DbType.String).Value = accessCode.Code;

                    // 3. Execute the command
                    result = cmd.ExecuteNonQuery();

                    // After the insert the new id is looked up with GetIndexOfRow and written into
                    // the object, because DeleteData later finds the row by accessCode.Id alone.
                    if (result != -1)
                    {
                        // Refresh all the fields in the object that are set automatically by the database (AUTOKEYS)
                        accessCode.Id = GetIndexOfRow(DbId.CONFIG_GLOBAL, smartProduct.ModuleNr, TableName.AccessCodes.ToString(), "id");
                    }
                }
            }
            else
            {
                return -1;
            }
            return result;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;
            AccessCode accessCode = (AccessCode)smartProduct;

            // Deletes by accessCode.Id only; the code-length rule does not apply, and when no row
            // has that id the result is 0.
            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // 1. Create Command
                cmd.CommandText = "DELETE FROM AccessCodes WHERE id=:id";

                // 2. Set Parameters
                cmd.Parameters.Add("id", DbType.Int32).Value = accessCode.Id;

                result = cmd.ExecuteNonQuery();
            }
            return result;
        }

    }
}
