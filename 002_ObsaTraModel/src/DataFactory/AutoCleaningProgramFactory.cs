/*
 * Reads and writes auto-cleaning programs in the AutoCleaningPrograms table of the CONFIG_GLOBAL
 * database. NewSmartProduct turns one reader row into an AutoCleaningProgram and converts the two
 * medium columns from integers to CleaningMediumEnum. AddData and UpdateData cast them back to
 * int. AddData sends an unset id (int.MinValue) as NULL and then copies the connection's
 * LastInsertRowId into the object, and DeleteData later uses that id to find the row. Each write
 * method returns the affected row count from ExecuteNonQuery, with -1 only as its starting value.
 */
using System;
using System.Data;
using System.Data.SQLite;

using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.DataManager;
using System.Data.Common;

namespace ObsaTra.Model.DataFactory
{
    public class AutoCleaningProgramFactory : SmartFactory
    {
        public AutoCleaningProgramFactory()
        {
            // The table name is kept in sqlTableName and reused by the select text and by every
            // command below except the delete text, which also builds on it, so the name is set
            // only here.
            sqlTableName = "AutoCleaningPrograms";
            sqlSelectText = $"SELECT * FROM {sqlTableName}";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            return new AutoCleaningProgram(GetInt32FieldValue(sQLiteDataReader, "id"))
            {
                Name = GetStringFieldValue(sQLiteDataReader, "name"),
                Description = GetStringFieldValue(sQLiteDataReader, "description"),
                WaitTimeSec = GetInt32FieldValue(sQLiteDataReader, "waitTimeSec"),
                CleaningMasterModuleId = GetInt32FieldValue(sQLiteDataReader, "cleaningMasterModuleId"),
                FlushMedium = (CleaningMediumEnum)GetInt32FieldValue(sQLiteDataReader, "flushMedium"),
                RinseMedium = (CleaningMediumEnum)GetInt32FieldValue(sQLiteDataReader, "rinseMedium"),
            };
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;
            AutoCleaningProgram autoCleaningProgram = (AutoCleaningProgram)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                SqlCommandGenerator sqlCommand = new SqlCommandGenerator(cmd, sqlTableName, false);

                // The id sent with the true flag comes from dbKey, so the caller's key picks the
                // row, separate from the program's own field values added after it.
                sqlCommand.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);

                sqlCommand.AddParameterInt32("id", autoCleaningProgram.Id);
                sqlCommand.AddParameterString("name", autoCleaningProgram.Name);
                sqlCommand.AddParameterString("description", autoCleaningProgram.Description);
                sqlCommand.AddParameterInt32("waitTimeSec", autoCleaningProgram.WaitTimeSec);
                sqlCommand.AddParameterInt32("cleaningMasterModuleId", autoCleaningProgram.CleaningMasterModuleId);
                sqlCommand.AddParameterInt32("flushMedium", (int)autoCleaningProgram.FlushMedium);
                sqlCommand.AddParameterInt32("rinseMedium", (int)autoCleaningProgram.RinseMedium);

                result = sqlCommand.GetUpdateCommand().ExecuteNonQuery();
            }

            return result;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;
            AutoCleaningProgram autoCleaningProgram = (AutoCleaningProgram)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // 1. Create Command
                cmd.CommandText = $"INSERT INTO {sqlTableName} (id, name, description, waitTimeSec, cleaningMasterModuleId, flushMedium, rinseMedium) VALUES (:id, :name, :description, :waitTimeSec, :cleaningMasterModuleId, :flushMedium, :rinseMedium)";

                // 2. Create parameters for the values
                cmd.Parameters.Add("id", DbType.Int32).Value = autoCleaningProgram.Id == int.MinValue ? DBNull.Value : (object)autoCleaningProgram.Id;
                cmd.Parameters.Add("name", DbType.String).Value = autoCleaningProgram.Name;
                // A null description is stored as DBNull; Name has no such substitution and is
                // passed as it is.
                cmd.Parameters.Add("description", DbType.String).Value = autoCleaningProgram.Description ?? (object) DBNull.Value;
                cmd.Parameters.Add("waitTimeSec", DbType.Int32).Value = autoCleaningProgram.WaitTimeSec;
                cmd.Parameters.Add("cleaningMasterModuleId", DbType.Int32).Value = autoCleaningProgram.CleaningMasterModuleId;
                cmd.Parameters.Add("flushMedium", DbType.Int32).Value = (int)autoCleaningProgram.FlushMedium;
                cmd.Parameters.Add("rinseMedium", DbType.Int32).Value = (int)autoCleaningProgram.RinseMedium;

                // 3. Execute the command
                result = cmd.ExecuteNonQuery();

                if (result != -1)
                {
                    // Refresh all the fields in the object that are set automatically by the database (AUTOKEYS)
                    autoCleaningProgram.Id = (int)GetConnection(DbId.CONFIG_GLOBAL).LastInsertRowId;
                }
            }

            return result;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;
            AutoCleaningProgram autoCleaningProgram = (AutoCleaningProgram)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // 1. Create Command
                cmd.CommandText = $"DELETE FROM {sqlTableName} WHERE id=:id";

                // 2. Set Parameters
                cmd.Parameters.Add("id", DbType.Int32).Value = autoCleaningProgram.Id;

                result = cmd.ExecuteNonQuery();
            }

            return result;
        }

    }
}
