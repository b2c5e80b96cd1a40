/*
 * Reads and writes the same KegSwitchers table as KegSwitcherFactory, with ten further integer
 * columns from kegLineLengthMm through waterFlushVentPresent. No constructor is declared, so the
 * base constructor supplies the table name and select text, and DeleteData is inherited unchanged
 * because it only needs id. NewSmartProduct, UpdateData and AddData are replaced in full rather
 * than calling the base versions, so the sixteen mappings shared with the base (canNodeId plus
 * fifteen settings) are duplicated here. A change to a shared column must therefore be made in
 * both files, and a new column here must be added to the reader, the update parameters, the INSERT
 * column list, its placeholders and its parameters.
 */
using ObsaTra.Model.Data;
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// The implicit constructor runs KegSwitcherFactory(), which sets sqlTableName to
    /// "KegSwitchers" and sqlSelectText to "SELECT * FROM KegSwitchers".
    /// </summary>
    public class KegSwitcherFactory_66 : KegSwitcherFactory
    {
        /// <summary>
        /// Reads id, canNodeId and the fifteen settings exactly as the base does, then the ten
        /// extra columns, so one row fills 25 settings in all.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // The row's id stays on the object for the inherited DeleteData and for UpdateData
            // below.
            KegSwitcher kegSwitcher = new KegSwitcher(moduleNr, GetInt32FieldValue(sQLiteDataReader, "id"));

            // As in the base, canNodeId becomes a nullable key for this module wrapped in a
            // CanNode, and is turned back into a column value by GetIntOrNullKey1 on write.
            kegSwitcher.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "canNodeId"))));
            // These fifteen lines must stay identical to the base mapping; a shared column renamed
            // only in one file would be read differently by the two factories.
            kegSwitcher.FeedLines = GetInt32FieldValue(sQLiteDataReader, "feedLines");
            kegSwitcher.MaxAllowedActiveKegs = GetInt32FieldValue(sQLiteDataReader, "maxAllowedActiveKegs");
            kegSwitcher.PressureSensorSwitchingThreshold = GetInt32FieldValue(sQLiteDataReader, "pressureSensorSwitchingThreshold");
            kegSwitcher.PressureBuildUpMaxWaitTimeSeconds10 = GetInt32FieldValue(sQLiteDataReader, "pressureBuildUpMaxWaitTimeSeconds10");
            kegSwitcher.WaitAfterEmptySeconds10 = GetInt32FieldValue(sQLiteDataReader, "waitAfterEmptySeconds10");
            kegSwitcher.MaxVentAttempts = GetInt32FieldValue(sQLiteDataReader, "maxVentAttempts");
            kegSwitcher.MaxVentTimeSeconds10 = GetInt32FieldValue(sQLiteDataReader, "maxVentTimeSeconds10");
            kegSwitcher.VentAttemptPauseSeconds10 = GetInt32FieldValue(sQLiteDataReader, "ventAttemptPauseSeconds10");
            kegSwitcher.VentTimeReductionSecondsPerHour = GetInt32FieldValue(sQLiteDataReader, "ventTimeReductionSecondsPerHour");
            kegSwitcher.AutomaticPostVents = GetInt32FieldValue(sQLiteDataReader, "automaticPostVents");
            kegSwitcher.PostVentTimeSeconds10 = GetInt32FieldValue(sQLiteDataReader, "postVentTimeSeconds10");
            kegSwitcher.PostVentPauseSeconds10 = GetInt32FieldValue(sQLiteDataReader, "postVentPauseSeconds10");
            kegSwitcher.WaterRinseDurationSeconds = GetInt32FieldValue(sQLiteDataReader, "waterRinseDurationSeconds");
            kegSwitcher.WaterRinseWaitTimeSeconds = GetInt32FieldValue(sQLiteDataReader, "waterRinseWaitTimeSeconds");
            kegSwitcher.AdditionalValvesFunction = GetInt32FieldValue(sQLiteDataReader, "additionalValvesFunction");
            // The ten columns from here on are read only by this factory; the base NewSmartProduct
            // leaves these properties untouched.
            kegSwitcher.KegLineLengthMm = GetInt32FieldValue(sQLiteDataReader, "kegLineLengthMm");
            kegSwitcher.KegLineDiameterMm10 = GetInt32FieldValue(sQLiteDataReader, "kegLineDiameterMm10");
            kegSwitcher.KegLineVentOpenTimeSeconds10 = GetInt32FieldValue(sQLiteDataReader, "kegLineVentOpenTimeSeconds10");
            kegSwitcher.TubeLengthMm = GetInt32FieldValue(sQLiteDataReader, "tubeLengthMm");
            kegSwitcher.TubeDiameterMm10 = GetInt32FieldValue(sQLiteDataReader, "tubeDiameterMm10");
            kegSwitcher.VentLineLengthMm = GetInt32FieldValue(sQLiteDataReader, "ventLineLengthMm");
            kegSwitcher.VentLineDiameterMm10 = GetInt32FieldValue(sQLiteDataReader, "ventLineDiameterMm10");
            kegSwitcher.TubeVentMode = GetInt32FieldValue(sQLiteDataReader, "tubeVentMode");
            kegSwitcher.TubeVentOpenTimeSeconds10 = GetInt32FieldValue(sQLiteDataReader, "tubeVentOpenTimeSeconds10");
            // Like every other setting, this is copied as the stored integer with no check of its
            // value.
            kegSwitcher.WaterFlushVentPresent = GetInt32FieldValue(sQLiteDataReader, "waterFlushVentPresent");

            // The object returned carries all 25 settings, so an UpdateData call from this factory
            // writes every one of them back.
            return kegSwitcher;
        }

        /// <summary>
        /// Update data.
        /// </summary>
        /// <param name="smartProduct">Smart product</param>
        /// <param name="dbKey">DB key</param>
        /// <returns>Command result</returns>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int commandResult = -1;
            // A product of another type throws InvalidCastException here, before the command is
            // created.
            KegSwitcher kegSwitcher = (KegSwitcher)smartProduct;

            // Same connection choice as the base: DbId.CONFIG_MODULE with the product's ModuleNr.
            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Every parameter must be added before GetUpdateCommand builds the command below.
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(cmd, sqlTableName, false);
                // As in the base, id is the only parameter added with the last argument true.
                sqlCommandGenerator.AddParameterInt32("id", kegSwitcher.Id, true);
                // The node key goes through the same helper as AddData, so update and insert write
                // it in the same form.
                sqlCommandGenerator.AddParameterInt32("canNodeId", DBUtilities.GetIntOrNullKey1(kegSwitcher.CanNode), false);
                // The fifteen shared columns repeat the base UpdateData in the same order.
                sqlCommandGenerator.AddParameterInt32("feedLines", kegSwitcher.FeedLines, false);
                sqlCommandGenerator.AddParameterInt32("maxAllowedActiveKegs", kegSwitcher.MaxAllowedActiveKegs, false);
                sqlCommandGenerator.AddParameterInt32("pressureSensorSwitchingThreshold", kegSwitcher.PressureSensorSwitchingThreshold, false);
                sqlCommandGenerator.AddParameterInt32("pressureBuildUpMaxWaitTimeSeconds10", kegSwitcher.PressureBuildUpMaxWaitTimeSeconds10, false);
                sqlCommandGenerator.AddParameterInt32("waitAfterEmptySeconds10", kegSwitcher.WaitAfterEmptySeconds10, false);
                sqlCommandGenerator.AddParameterInt32("maxVentAttempts", kegSwitcher.MaxVentAttempts, false);
                sqlCommandGenerator.AddParameterInt32("maxVentTimeSeconds10", kegSwitcher.MaxVentTimeSeconds10, false);
                sqlCommandGenerator.AddParameterInt32("ventAttemptPauseSeconds10", kegSwitcher.VentAttemptPauseSeconds10, false);
                sqlCommandGenerator.AddParameterInt32("ventTimeReductionSecondsPerHour", kegSwitcher.VentTimeReductionSecondsPerHour, false);
                sqlCommandGenerator.AddParameterInt32("automaticPostVents", kegSwitcher.AutomaticPostVents, false);
                sqlCommandGenerator.AddParameterInt32("postVentTimeSeconds10", kegSwitcher.PostVentTimeSeconds10, false);
                sqlCommandGenerator.AddParameterInt32("postVentPauseSeconds10", kegSwitcher.PostVentPauseSeconds10, false);
                sqlCommandGenerator.AddParameterInt32("waterRinseDurationSeconds", kegSwitcher.WaterRinseDurationSeconds, false);
                sqlCommandGenerator.AddParameterInt32("waterRinseWaitTimeSeconds", kegSwitcher.WaterRinseWaitTimeSeconds, false);
                sqlCommandGenerator.AddParameterInt32("additionalValvesFunction", kegSwitcher.AdditionalValvesFunction, false);
                // These ten parameters are what set this update apart from the base one; a column
                // left out here is not passed to the update even though NewSmartProduct reads it.
                sqlCommandGenerator.AddParameterInt32("kegLineLengthMm", kegSwitcher.KegLineLengthMm, false);
                sqlCommandGenerator.AddParameterInt32("kegLineDiameterMm10", kegSwitcher.KegLineDiameterMm10, false);
                sqlCommandGenerator.AddParameterInt32("kegLineVentOpenTimeSeconds10", kegSwitcher.KegLineVentOpenTimeSeconds10, false);
                sqlCommandGenerator.AddParameterInt32("tubeLengthMm", kegSwitcher.TubeLengthMm, false);
                sqlCommandGenerator.AddParameterInt32("tubeDiameterMm10", kegSwitcher.TubeDiameterMm10, false);
                sqlCommandGenerator.AddParameterInt32("ventLineLengthMm", kegSwitcher.VentLineLengthMm, false);
                sqlCommandGenerator.AddParameterInt32("ventLineDiameterMm10", kegSwitcher.VentLineDiameterMm10, false);
                sqlCommandGenerator.AddParameterInt32("tubeVentMode", kegSwitcher.TubeVentMode, false);
                sqlCommandGenerator.AddParameterInt32("tubeVentOpenTimeSeconds10", kegSwitcher.TubeVentOpenTimeSeconds10, false);
                sqlCommandGenerator.AddParameterInt32("waterFlushVentPresent", kegSwitcher.WaterFlushVentPresent, false);
                // ExecuteNonQuery gives the number of rows changed; 0 means no row matched.
                commandResult = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            // The result goes straight back to the caller with no retry or check.
            return commandResult;
        }

        /// <summary>
        /// Add data.
        /// </summary>
        /// <param name="smartProduct">Smart product</param>
        /// <returns>Command result</returns>
        internal override int AddData(SmartProduct smartProduct)
        {
            int commandResult = -1;
            // The cast comes before any database work, so a wrong product type writes nothing.
            KegSwitcher kegSwitcher = (KegSwitcher)smartProduct;

            // Uses the same module connection as UpdateData, so a row added here is the one that
            // update and delete later address.
            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // The column list and the placeholder list each hold 26 entries in the same order
                // (canNodeId and 25 settings); id is absent and is read back after the insert.
                cmd.CommandText = "INSERT INTO " + sqlTableName
                                        + " (canNodeId, "
                                        + "feedLines, "
                                        + "maxAllowedActiveKegs, "
                                        + "pressureSensorSwitchingThreshold, "
                                        + "pressureBuildUpMaxWaitTimeSeconds10, "
                                        + "waitAfterEmptySeconds10, "
                                        + "maxVentAttempts, "
                                        + "maxVentTimeSeconds10, "
                                        + "ventAttemptPauseSeconds10, "
                                        + "ventTimeReductionSecondsPerHour, "
                                        + "automaticPostVents, "
                                        + "postVentTimeSeconds10, "
                                        + "postVentPauseSeconds10, "
                                        + "waterRinseDurationSeconds, "
                                        + "waterRinseWaitTimeSeconds, "
                                        + "additionalValvesFunction, "
                                        + "kegLineLengthMm, "
                                        + "kegLineDiameterMm10, "
                                        + "kegLineVentOpenTimeSeconds10, "
                                        + "tubeLengthMm, "
                                        + "tubeDiameterMm10, "
                                        + "ventLineLengthMm, "
                                        + "ventLineDiameterMm10, "
                                        + "tubeVentMode, "
                                        + "tubeVentOpenTimeSeconds10, "
                                        + "waterFlushVentPresent)"
                                        + " VALUES ("
                                            + ":canNodeId, "
                                            + ":feedLines, "
                                            + ":maxAllowedActiveKegs, "
                                            + ":pressureSensorSwitchingThreshold, "
                                            + ":pressureBuildUpMaxWaitTimeSeconds10, "
                                            + ":waitAfterEmptySeconds10, "
                                            + ":maxVentAttempts, "
                                            + ":maxVentTimeSeconds10, "
                                            + ":ventAttemptPauseSeconds10, "
                                            + ":ventTimeReductionSecondsPerHour, "
                                            + ":automaticPostVents, "
                                            + ":postVentTimeSeconds10, "
                                            + ":postVentPauseSeconds10, "
                                            + ":waterRinseDurationSeconds, "
                                            + ":waterRinseWaitTimeSeconds, "
                                            + ":additionalValvesFunction, "
                                            + ":kegLineLengthMm, "
                                            + ":kegLineDiameterMm10, "
                                            + ":kegLineVentOpenTimeSeconds10, "
                                            + ":tubeLengthMm, "
                                            + ":tubeDiameterMm10, "
                                            + ":ventLineLengthMm, "
                                            + ":ventLineDiameterMm10, "
                                            + ":tubeVentMode, "
                                            + ":tubeVentOpenTimeSeconds10, "
                                            + ":waterFlushVentPresent)";

                // Insert node id
                cmd.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(kegSwitcher.CanNode);
                // Parameters are bound by name, so each placeholder above needs a parameter of
                // exactly that name here, whatever the order.
                cmd.Parameters.Add("feedLines", System.Data.DbType.Int32).Value = kegSwitcher.FeedLines;
                cmd.Parameters.Add("maxAllowedActiveKegs", System.Data.DbType.Int32).Value = kegSwitcher.MaxAllowedActiveKegs;
                cmd.Parameters.Add("pressureSensorSwitchingThreshold", System.Data.DbType.Int32).Value = kegSwitcher.PressureSensorSwitchingThreshold;
                cmd.Parameters.Add("pressureBuildUpMaxWaitTimeSeconds10", System.Data.DbType.Int32).Value = kegSwitcher.PressureBuildUpMaxWaitTimeSeconds10;
                cmd.Parameters.Add("waitAfterEmptySeconds10", System.Data.DbType.Int32).Value = kegSwitcher.WaitAfterEmptySeconds10;
                cmd.Parameters.Add("maxVentAttempts", System.Data.DbType.Int32).Value = kegSwitcher.MaxVentAttempts;
                cmd.Parameters.Add("maxVentTimeSeconds10", System.Data.DbType.Int32).Value = kegSwitcher.MaxVentTimeSeconds10;
                cmd.Parameters.Add("ventAttemptPauseSeconds10", System.Data.DbType.Int32).Value = kegSwitcher.VentAttemptPauseSeconds10;
                cmd.Parameters.Add("ventTimeReductionSecondsPerHour", System.Data.DbType.Int32).Value = kegSwitcher.VentTimeReductionSecondsPerHour;
                cmd.Parameters.Add("automaticPostVents", System.Data.DbType.Int32).Value = kegSwitcher.AutomaticPostVents;
                cmd.Parameters.Add("postVentTimeSeconds10", System.Data.DbType.Int32).Value = kegSwitcher.PostVentTimeSeconds10;
                cmd.Parameters.Add("postVentPauseSeconds10", System.Data.DbType.Int32).Value = kegSwitcher.PostVentPauseSeconds10;
                cmd.Parameters.Add("waterRinseDurationSeconds", System.Data.DbType.Int32).Value = kegSwitcher.WaterRinseDurationSeconds;
                cmd.Parameters.Add("waterRinseWaitTimeSeconds", System.Data.DbType.Int32).Value = kegSwitcher.WaterRinseWaitTimeSeconds;
                cmd.Parameters.Add("additionalValvesFunction", System.Data.DbType.Int32).Value = kegSwitcher.AdditionalValvesFunction;
                // The ten parameters from here cover the extra columns; each must also appear in
                // the column and placeholder lists above.
                cmd.Parameters.Add("kegLineLengthMm", System.Data.DbType.Int32).Value = kegSwitcher.KegLineLengthMm;
                cmd.Parameters.Add("kegLineDiameterMm10", System.Data.DbType.Int32).Value = kegSwitcher.KegLineDiameterMm10;
                cmd.Parameters.Add("kegLineVentOpenTimeSeconds10", System.Data.DbType.Int32).Value = kegSwitcher.KegLineVentOpenTimeSeconds10;
                cmd.Parameters.Add("tubeLengthMm", System.Data.DbType.Int32).Value = kegSwitcher.TubeLengthMm;
                cmd.Parameters.Add("tubeDiameterMm10", System.Data.DbType.Int32).Value = kegSwitcher.TubeDiameterMm10;
                cmd.Parameters.Add("ventLineLengthMm", System.Data.DbType.Int32).Value = kegSwitcher.VentLineLengthMm;
                cmd.Parameters.Add("ventLineDiameterMm10", System.Data.DbType.Int32).Value = kegSwitcher.VentLineDiameterMm10;
                cmd.Parameters.Add("tubeVentMode", System.Data.DbType.Int32).Value = kegSwitcher.TubeVentMode;
                cmd.Parameters.Add("tubeVentOpenTimeSeconds10", System.Data.DbType.Int32).Value = kegSwitcher.TubeVentOpenTimeSeconds10;
                cmd.Parameters.Add("waterFlushVentPresent", System.Data.DbType.Int32).Value = kegSwitcher.WaterFlushVentPresent;
                // A single-row INSERT returns 1 when it succeeds.
                commandResult = cmd.ExecuteNonQuery();

                // Get the last inserted id
                if (commandResult != -1)
                    kegSwitcher.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
            }

            // After a successful insert, the passed KegSwitcher holds the id read back by
            // GetIndexOfRow, so the inherited DeleteData and UpdateData can address the new row.
            return commandResult;
        }

    }

}
