/*
 * Persists CanFailureInputs, the failure input definitions held in the CanFailureInputs table of a
 * module's configuration database. NewSmartProduct turns a row into an object: it converts the
 * SEVERITY and LOCKWHENACTIVE integers to ServertyEnum and LockWhenActiveEnum values and attaches
 * a CanNode built from CANNODEID. UpdateData, AddData and DeleteData write the object back using
 * an integer id assigned by the database. AddData fetches that id after inserting, so later calls
 * on the same object find its row. CanFailureInputFactory_63 derives from this class and overrides
 * reading, updating and adding.
 */
using ObsaTra.Model.Data;
using System;
using System.Data.Common;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class CanFailureInputFactory : SmartFactory
    {
        public CanFailureInputFactory()
        {
            sqlTableName = "CanFailureInputs";
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }
        /// <summary>
        /// Casting the stored integers to the enums does not check them, so a value with no named
        /// member is kept as that bare number.
        /// </summary>
        protected override SmartProduct NewSmartProduct(Int16 moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            CanFailureInputs canFailureInputs = new CanFailureInputs(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ID"))
            {
                ModuleNr = moduleNr,
                Number = GetInt32FieldValue(sQLiteDataReader, "NUMBER"),
                Severity = (ServertyEnum)GetInt32FieldValue(sQLiteDataReader, "SEVERITY"),
                Text = GetStringFieldValue(sQLiteDataReader, "TEXT"),
                DisplayIds = GetStringFieldValue(sQLiteDataReader, "DISPLAYIDS"),
                RepeatIntervalSeconds = GetInt32FieldValue(sQLiteDataReader, "REPEATINTERVALSECONDS"),
                LockWhenActive = (LockWhenActiveEnum)GetInt32FieldValue(sQLiteDataReader, "LOCKWHENACTIVE")
            };
            // The CAN node is attached after the initializer. It is keyed from CANNODEID through
            // CreateDbKeyNullable.
            canFailureInputs.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CANNODEID"))));

            return canFailureInputs;
        }

        /// <summary>
        /// Rewrites all columns except id, taking the row id from dbKey.Key1 rather than from the
        /// object's Id. The enum fields are cast back to int, so they are stored as the same
        /// numbers that NewSmartProduct reads.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int ret = -1;

            CanFailureInputs canFailureInputs = (CanFailureInputs)smartProduct;

            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLiteCommand, "CanFailureInputs");
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("canNodeId", canFailureInputs.CanNode.Id);
                sqlCommandGenerator.AddParameterInt32("number", canFailureInputs.Number);
                sqlCommandGenerator.AddParameterInt32("severity", (int)canFailureInputs.Severity);
                sqlCommandGenerator.AddParameterString("text", canFailureInputs.Text);
                sqlCommandGenerator.AddParameterString("displayIds", canFailureInputs.DisplayIds);
                sqlCommandGenerator.AddParameterInt32("repeatIntervalSeconds", canFailureInputs.RepeatIntervalSeconds);
                sqlCommandGenerator.AddParameterInt32("lockWhenActive", (int)(canFailureInputs.LockWhenActive));

                ret = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return ret;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int ret = -1;

            CanFailureInputs canFailureInputs = (CanFailureInputs)smartProduct;


            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // id is left out of the column list so that SQLite assigns it.
                sQLiteCommand.CommandText = "INSERT INTO CanFailureInputs (canNodeId, number, severity, text, displayIds, repeatIntervalSeconds, lockWhenActive) VALUES (:canNodeId, :number, :severity, :text, :displayIds, :repeatIntervalSeconds, :lockWhenActive)";
                sQLiteCommand.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = canFailureInputs.CanNode.Id;
                sQLiteCommand.Parameters.Add("number", System.Data.DbType.Int32).Value = canFailureInputs.Number;
                sQLiteCommand.Parameters.Add("severity", System.Data.DbType.Int32).Value = canFailureInputs.Severity;
                sQLiteCommand.Parameters.Add("text", System.Data.DbType.String).Value = canFailureInputs.Text;
                sQLiteCommand.Parameters.Add("displayIds", System.Data.DbType.String).Value = canFailureInputs.DisplayIds;
                sQLiteCommand.Parameters.Add("repeatIntervalSeconds", System.Data.DbType.Int32).Value = canFailureInputs.RepeatIntervalSeconds;
                sQLiteCommand.Parameters.Add("lockWhenActive", System.Data.DbType.Int32).Value = canFailureInputs.LockWhenActive;

                ret = sQLiteCommand.ExecuteNonQuery();
                // After an insert that did not return -1, ModuleNr is set to the module the row
                // was written to, and Id is read back with GetIndexOfRow. DeleteData later uses
                // that Id to find the row.
                if(ret != -1)
                {
                    canFailureInputs.ModuleNr = smartProduct.ModuleNr;
                    canFailureInputs.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "CanFailureInputs", "id");
                }
            }
            return ret;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int ret = -1;
            CanFailureInputs canFailureInputs = (CanFailureInputs)smartProduct;
            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Deletes by the object's Id. CanFailureInputFactory_63 inherits this method
                // unchanged.
                sQLiteCommand.CommandText = "DELETE FROM CanFailureInputs WHERE id=:id";
                sQLiteCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = canFailureInputs.Id;
                ret = sQLiteCommand.ExecuteNonQuery();
            }
            return ret;
        }
    }
}
