/*
 * Persists AutoCleaningProgramTaplines rows, each linking an auto-cleaning program and a tap
 * layout to a set of integer cleaning parameters. NewSmartProduct turns one reader row into an
 * object, loading the tap layout through DBUtilities but building the program from its id alone.
 * Rows are identified by an integer id that is left out of the INSERT. After inserting, AddData
 * writes that id back onto the object, and UpdateData and DeleteData match on it.
 * UpdateProgramNumber works on raw program numbers rather than an object and moves rows from one
 * program id to another.
 */
namespace ObsaTra.Model.DataFactory
{
    using ObsaTra.Model.Data;
    using System;
    using System.Data.SQLite;

    public class AutoCleaningProgramTaplinesFactory : SmartFactory
    {
        /// <summary>
        /// The table name must be assigned before sqlSelectText, because the SELECT text is
        /// interpolated from it at this moment.
        /// </summary>
        public AutoCleaningProgramTaplinesFactory()
        {
            this.sqlTableName = "AutoCleaningProgramTaplines";
            sqlSelectText = $"SELECT * FROM {this.sqlTableName}";
        }

        protected override SmartProduct NewSmartProduct(Int16 moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // Id comes from the id column, the value UpdateData and DeleteData later use to find
            // this row again.
            AutoCleaningProgramTaplines taplinesCfg = new AutoCleaningProgramTaplines(moduleNr, GetInt32FieldValue(sQLiteDataReader, "id"));

            // The program object receives only the id from the row. The tap layout below, by
            // contrast, goes through CreateSmartProduct as a product of this module.
            AutoCleaningProgram autoCleaningProgram = new AutoCleaningProgram(GetInt32FieldValue(sQLiteDataReader, "autoCleaningProgramId"));
            taplinesCfg.SetAutoCleaningProgram(autoCleaningProgram);

            // The tap layout key pairs the module number with tapLayoutId. The result is cast to
            // TapLayout, so CreateSmartProduct must return that type for typeof(TapLayout).
            taplinesCfg.SetTapLayout(
                (TapLayout)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "tapLayoutId"))
                , typeof(TapLayout)));

            // Columns with the suffix 10 are read here and written below as the same raw integers.
            // This factory applies no scaling to them in either direction.
            taplinesCfg.WaterPreFlushMultiplicator10 = GetInt32FieldValue(sQLiteDataReader, "waterPreFlushMultiplicator10");
            taplinesCfg.LyePreFlushMultiplicator10 = GetInt32FieldValue(sQLiteDataReader, "lyePreFlushMultiplicator10");
            taplinesCfg.LyePushingAmountMl = GetInt32FieldValue(sQLiteDataReader, "lyePushingAmountMl");
            taplinesCfg.LyePushingPauseSeconds = GetInt32FieldValue(sQLiteDataReader, "lyePushingPauseSeconds");
            taplinesCfg.LyePushingMaxRepeat = GetInt32FieldValue(sQLiteDataReader, "lyePushingMaxRepeat");
            taplinesCfg.LyeCleaningTimeSeconds = GetInt32FieldValue(sQLiteDataReader, "lyeCleaningTimeSeconds");
            taplinesCfg.FlushMultiplicator10 = GetInt32FieldValue(sQLiteDataReader, "flushMultiplicator10");
            taplinesCfg.Co2CleaningMultiplicator10 = GetInt32FieldValue(sQLiteDataReader, "co2CleaningMultiplicator10");
            taplinesCfg.DisinfectPreFlushMultiplicator10 = GetInt32FieldValue(sQLiteDataReader, "disinfectPreFlushMultiplicator10");
            taplinesCfg.DisinfectPushingAmountMl = GetInt32FieldValue(sQLiteDataReader, "disinfectPushingAmountMl");
            taplinesCfg.DisinfectPushingPauseSeconds = GetInt32FieldValue(sQLiteDataReader, "disinfectPushingPauseSeconds");
            taplinesCfg.DisinfectPushingMaxRepeat = GetInt32FieldValue(sQLiteDataReader, "disinfectPushingMaxRepeat");
            taplinesCfg.DisinfectCleaningTimeSeconds = GetInt32FieldValue(sQLiteDataReader, "disinfectCleaningTimeSeconds");
            taplinesCfg.RinseMultiplicator10 = GetInt32FieldValue(sQLiteDataReader, "rinseMultiplicator10");
            taplinesCfg.VentValveOpenTimeSeconds10 = GetInt32FieldValue(sQLiteDataReader, "ventValveOpenTimeSeconds10");

            return taplinesCfg;
        }

        /// <summary>
        /// The row is found by taplinesCfg.Id, the only parameter flagged true, and dbKey is not
        /// read. Both foreign keys are written through GetIntOrNullKey1 of the attached objects, so
        /// assigning a different program or tap layout object changes the stored ids.
        /// </summary>
        internal override Int32 UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            Int32 smartProductsModified = -1;
            AutoCleaningProgramTaplines taplinesCfg = (AutoCleaningProgramTaplines)smartProduct;

            using (var command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator gen = new SqlCommandGenerator(command, sqlTableName, false);
                gen.AddParameterInt32("id", taplinesCfg.Id, true);
                gen.AddParameterInt32("autoCleaningProgramId", DBUtilities.GetIntOrNullKey1(taplinesCfg.AutoCleaningProgram), false);
                gen.AddParameterInt32("tapLayoutId", DBUtilities.GetIntOrNullKey1(taplinesCfg.TapLayout), false);
                gen.AddParameterInt32("waterPreFlushMultiplicator10", taplinesCfg.WaterPreFlushMultiplicator10, false);
                gen.AddParameterInt32("lyePreFlushMultiplicator10", taplinesCfg.LyePreFlushMultiplicator10, false);
                gen.AddParameterInt32("lyePushingAmountMl", taplinesCfg.LyePushingAmountMl, false);
                gen.AddParameterInt32("lyePushingPauseSeconds", taplinesCfg.LyePushingPauseSeconds, false);
                gen.AddParameterInt32("lyePushingMaxRepeat", taplinesCfg.LyePushingMaxRepeat, false);
                gen.AddParameterInt32("lyeCleaningTimeSeconds", taplinesCfg.LyeCleaningTimeSeconds, false);
                gen.AddParameterInt32("flushMultiplicator10", taplinesCfg.FlushMultiplicator10, false);
                gen.AddParameterInt32("co2CleaningMultiplicator10", taplinesCfg.Co2CleaningMultiplicator10, false);
                gen.AddParameterInt32("disinfectPreFlushMultiplicator10", taplinesCfg.DisinfectPreFlushMultiplicator10, false);
                gen.AddParameterInt32("disinfectPushingAmountMl", taplinesCfg.DisinfectPushingAmountMl, false);
                gen.AddParameterInt32("disinfectPushingPauseSeconds", taplinesCfg.DisinfectPushingPauseSeconds, false);
                gen.AddParameterInt32("disinfectPushingMaxRepeat", taplinesCfg.DisinfectPushingMaxRepeat, false);
                gen.AddParameterInt32("disinfectCleaningTimeSeconds", taplinesCfg.DisinfectCleaningTimeSeconds, false);
                gen.AddParameterInt32("rinseMultiplicator10", taplinesCfg.RinseMultiplicator10, false);
                gen.AddParameterInt32("ventValveOpenTimeSeconds10", taplinesCfg.VentValveOpenTimeSeconds10, false);
                smartProductsModified = gen.GetUpdateCommand().ExecuteNonQuery();
            }

            return smartProductsModified;
        }

        /// <summary>
        /// id is absent from the column list and the parameters, so the table supplies it. The
        /// object only learns the value from the lookup after the insert.
        /// </summary>
        internal override Int32 AddData(SmartProduct smartProduct)
        {
            Int32 smartProductsAdded = -1;
            AutoCleaningProgramTaplines taplinesCfg = (AutoCleaningProgramTaplines)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // The column list and the VALUES placeholders must stay in the same order. Every
                // placeholder needs a parameter of the same name added below, or that value is not
                // bound.
                sqlCommand.CommandText =
                    $"INSERT INTO {sqlTableName} "
                    + "(autoCleaningProgramId, tapLayoutId, waterPreFlushMultiplicator10, lyePreFlushMultiplicator10, lyePushingAmountMl, lyePushingPauseSeconds, lyePushingMaxRepeat, " +
                    "lyeCleaningTimeSeconds, flushMultiplicator10, co2CleaningMultiplicator10, disinfectPreFlushMultiplicator10, disinfectPushingAmountMl, disinfectPushingPauseSeconds, " +
                    "disinfectPushingMaxRepeat, disinfectCleaningTimeSeconds, rinseMultiplicator10, ventValveOpenTimeSeconds10) " +
                    "VALUES (:autoCleaningProgramId, :tapLayoutId, :waterPreFlushMultiplicator10, :lyePreFlushMultiplicator10, :lyePushingAmountMl, :lyePushingPauseSeconds, :lyePushingMaxRepeat, :lyeCleaningTimeSeconds, " +
                    ":flushMultiplicator10, :co2CleaningMultiplicator10, :disinfectPreFlushMultiplicator10, :disinfectPushingAmountMl, :disinfectPushingPauseSeconds, :disinfectPushingMaxRepeat, :disinfectCleaningTimeSeconds, :rinseMultiplicator10, :ventValveOpenTimeSeconds10)";

                sqlCommand.Parameters.Add("autoCleaningProgramId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(taplinesCfg.AutoCleaningProgram);
                sqlCommand.Parameters.Add("tapLayoutId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(taplinesCfg.TapLayout);
                sqlCommand.Parameters.Add("waterPreFlushMultiplicator10", System.Data.DbType.Int32).Value = taplinesCfg.WaterPreFlushMultiplicator10;
                sqlCommand.Parameters.Add("lyePreFlushMultiplicator10", System.Data.DbType.Int32).Value = taplinesCfg.LyePreFlushMultiplicator10;
                sqlCommand.Parameters.Add("lyePushingAmountMl", System.Data.DbType.Int32).Value = taplinesCfg.LyePushingAmountMl;
                sqlCommand.Parameters.Add("lyePushingPauseSeconds", System.Data.DbType.Int32).Value = taplinesCfg.LyePushingPauseSeconds;
                sqlCommand.Parameters.Add("lyePushingMaxRepeat", System.Data.DbType.Int32).Value = taplinesCfg.LyePushingMaxRepeat;
                sqlCommand.Parameters.Add("lyeCleaningTimeSeconds", System.Data.DbType.Int32).Value = taplinesCfg.LyeCleaningTimeSeconds;
                sqlCommand.Parameters.Add("flushMultiplicator10", System.Data.DbType.Int32).Value = taplinesCfg.FlushMultiplicator10;
                sqlCommand.Parameters.Add("co2CleaningMultiplicator10", System.Data.DbType.Int32).Value = taplinesCfg.Co2CleaningMultiplicator10;
                sqlCommand.Parameters.Add("disinfectPreFlushMultiplicator10", System.Data.DbType.Int32).Value = taplinesCfg.DisinfectPreFlushMultiplicator10;
                sqlCommand.Parameters.Add("disinfectPushingAmountMl", System.Data.DbType.Int32).Value = taplinesCfg.DisinfectPushingAmountMl;
                sqlCommand.Parameters.Add("disinfectPushingPauseSeconds", System.Data.DbType.Int32).Value = taplinesCfg.DisinfectPushingPauseSeconds;
                sqlCommand.Parameters.Add("disinfectPushingMaxRepeat", System.Data.DbType.Int32).Value = taplinesCfg.DisinfectPushingMaxRepeat;
                sqlCommand.Parameters.Add("disinfectCleaningTimeSeconds", System.Data.DbType.Int32).Value = taplinesCfg.DisinfectCleaningTimeSeconds;
                sqlCommand.Parameters.Add("rinseMultiplicator10", System.Data.DbType.Int32).Value = taplinesCfg.RinseMultiplicator10;
                sqlCommand.Parameters.Add("ventValveOpenTimeSeconds10", System.Data.DbType.Int32).Value = taplinesCfg.VentValveOpenTimeSeconds10;

                smartProductsAdded = sqlCommand.ExecuteNonQuery();

                // After the insert, the object's Id is refreshed from GetIndexOfRow on the id
                // column of this module's CONFIG_MODULE database. This lets a later UpdateData or
                // DeleteData on the same object match the new row.
                if(smartProductsAdded != -1)
                {
                    taplinesCfg.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }

            return smartProductsAdded;
        }

        /// <summary>
        /// Every row whose autoCleaningProgramId equals oldProgramNumber is moved to
        /// newProgramNumber, and the count of changed rows is returned, 0 when none matched. For
        /// example, with old 3 and new 5, rows holding 3 become 5 and rows holding 4 stay.
        /// </summary>
        internal Int32 UpdateProgramNumber(Int16 moduleNr, Int32 oldProgramNumber, Int32 newProgramNumber)
        {
            Int32 smartProductsModified = -1;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, moduleNr)))
            {
                // Rows already holding newProgramNumber are not touched. After the update they
                // share that number with the moved rows and can no longer be told apart by this
                // column.
                sqlCommand.CommandText = $"UPDATE {sqlTableName} SET autoCleaningProgramId=:newProgramNumber WHERE autoCleaningProgramId=:oldProgramNumber";
                sqlCommand.Parameters.Add("newProgramNumber", System.Data.DbType.Int32).Value = newProgramNumber;
                sqlCommand.Parameters.Add("oldProgramNumber", System.Data.DbType.Int32).Value = oldProgramNumber;

                smartProductsModified = sqlCommand.ExecuteNonQuery();
            }

            return smartProductsModified;
        }

        /// <summary>
        /// Deletes by id only, so the object must carry the id set by NewSmartProduct or AddData.
        /// Other rows for the same program or tap layout remain.
        /// </summary>
        internal override Int32 DeleteData(SmartProduct smartProduct)
        {
            Int32 smartProductsDeleted = -1;
            AutoCleaningProgramTaplines taplinesCfg = (AutoCleaningProgramTaplines)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sqlCommand.CommandText = $"DELETE FROM {sqlTableName} WHERE id=:id";
                sqlCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = taplinesCfg.Id;

                smartProductsDeleted = sqlCommand.ExecuteNonQuery();
            }

            return smartProductsDeleted;
        }
    }
}
