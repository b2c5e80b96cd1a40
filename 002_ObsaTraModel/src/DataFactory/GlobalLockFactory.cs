/*
 * Loads and stores GlobalLock records in the GlobalLocks table of the DbId.CONFIG_GLOBAL database,
 * each holding a module id and three lock group numbers. NewSmartProduct builds a lock from the
 * reader's current row. UpdateData rewrites the row named by a DBKey. AddData inserts a new row
 * and copies the assigned id back into the object, and DeleteData removes the row matching the
 * object's Id. Every write casts its argument to GlobalLock first, so another product type throws
 * InvalidCastException.
 */
using System;
using ObsaTra.Model.Data;
using System.Data.SQLite;
using ObsaTra.Model.DataFactory;

namespace ObsaTra.Model.DataFactory
{
    public class GlobalLockFactory : SmartFactory
    {
        public GlobalLockFactory()
        {
            sqlSelectText = "SELECT * FROM GlobalLocks";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            var globalLock = new GlobalLock
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                ModuleId = GetInt32FieldValue(sQLiteDataReader, "MODULEID"),
                LockGroup1 = GetInt32FieldValue(sQLiteDataReader, "LOCKGROUP1"),
                LockGroup2 = GetInt32FieldValue(sQLiteDataReader, "LOCKGROUP2"),
                LockGroup3 = GetInt32FieldValue(sQLiteDataReader, "LOCKGROUP3")
            };
            return globalLock;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int sqlResult = -1;

            var globalLock = (GlobalLock)smartProduct;

            //SQL-UPDATE
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, "GlobalLocks", false);
                // The WHERE key is dbKey.Key1.KeyInt32, not globalLock.Id, so the caller decides
                // which row is rewritten.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("moduleId", globalLock.ModuleId, false);
                // Only the three lock groups go through DBUtilities.GetIntOrNull, while ModuleId
                // is written unchanged. AddData converts them the same way, so both paths store
                // lock groups alike.
                sqlCommandGenerator.AddParameterInt32("lockGroup1", DBUtilities.GetIntOrNull(globalLock.LockGroup1), false);
                sqlCommandGenerator.AddParameterInt32("lockGroup2", DBUtilities.GetIntOrNull(globalLock.LockGroup2), false);
                sqlCommandGenerator.AddParameterInt32("lockGroup3", DBUtilities.GetIntOrNull(globalLock.LockGroup3), false);

                sqlResult = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery(); ;
            }

            return sqlResult;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int sqlResult = -1;

            var globalLock = (GlobalLock)smartProduct;

            //SQL-INSERT
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // id is omitted from the column list and filled in by the database; AddData
                // fetches it afterwards through GetIndexOfRow.
                command.CommandText = "INSERT INTO GlobalLocks (moduleId, lockGroup1, lockGroup2, lockGroup3) VALUES (:moduleId, :lockGroup1, :lockGroup2, :lockGroup3)";
                command.Parameters.Add("moduleId", System.Data.DbType.Int32).Value = globalLock.ModuleId;
                command.Parameters.Add("lockGroup1", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(globalLock.LockGroup1);
                command.Parameters.Add("lockGroup2", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(globalLock.LockGroup2);
                command.Parameters.Add("lockGroup3", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(globalLock.LockGroup3);

                sqlResult = command.ExecuteNonQuery();

                // The id lookup is skipped when ExecuteNonQuery returns -1, which leaves
                // globalLock.Id as it was.
                if (sqlResult != -1)
                {
                    globalLock.Id = GetIndexOfRow(DbId.CONFIG_GLOBAL, smartProduct.ModuleNr, "GlobalLocks", "id");
                }
            }

            return sqlResult;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int sqlResult = -1;

            var globalLock = (GlobalLock)smartProduct;

            //SQL-DELETE
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // Deletes by the object's Id. If no row has that id, no row is affected and
                // ExecuteNonQuery returns 0.
                command.CommandText = "DELETE FROM GlobalLocks WHERE id=:id";
                command.Parameters.Add("id", System.Data.DbType.Int32).Value = globalLock.Id;

                sqlResult = command.ExecuteNonQuery();
            }

            return sqlResult;
        }
    }
};
