/*
 * Maps rows of the KegSwitchers table in a module's configuration database to KegSwitcher objects
 * and writes them back. The constructor fixes the table name and the SELECT text used for loading,
 * and NewSmartProduct turns one reader row into a KegSwitcher. UpdateData, AddData and DeleteData
 * each cast the product, open a command on the connection that GetConnection returns for
 * DbId.CONFIG_MODULE and the product's ModuleNr, and return the ExecuteNonQuery result. Each
 * column name appears in five places (the reader calls, the update parameters, the INSERT column
 * list, the INSERT placeholders and the INSERT parameters), and all five must change together when
 * a column is added or renamed.
 */
using ObsaTra.Model.Data;
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// KegSwitcherFactory_66 derives from this class and keeps its constructor and DeleteData,
    /// replacing the other three methods.
    /// </summary>
    public class KegSwitcherFactory : SmartFactory
    {
        /// <summary>
        /// base() runs before the body, so the two assignments below replace any table name or
        /// select text the base constructor sets.
        /// </summary>
        public KegSwitcherFactory() : base()
        {
            sqlTableName = "KegSwitchers";
            // The select text is built once from sqlTableName here, so assigning sqlTableName
            // later would not change it.
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        /// <summary>
        /// Builds one KegSwitcher from the current reader row; the moduleNr argument goes to the
        /// KegSwitcher, the DB key and the CanNode, so all three carry the same module.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // The row's id is kept on the object; UpdateData and DeleteData later find the row by
            // this value.
            KegSwitcher kegSwitcher = new KegSwitcher(moduleNr, GetInt32FieldValue(sQLiteDataReader, "id"));

            // canNodeId is wrapped in a nullable DB key for this module and then in a CanNode;
            // UpdateData and AddData turn it back into a column value with
            // DBUtilities.GetIntOrNullKey1 on the CanNode.
            kegSwitcher.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "canNodeId"))));
            // The fifteen settings from here on are copied as the stored integers, with no range
            // check or unit conversion.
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

            // No row data other than the columns read above reaches the object.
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
            // The cast throws InvalidCastException when the product is not a KegSwitcher, before
            // any connection or command is created.
            KegSwitcher kegSwitcher = (KegSwitcher)smartProduct;

            // The connection is picked by DbId.CONFIG_MODULE and the product's own ModuleNr, so
            // the product must carry the module it was loaded from; only the command is placed in
            // the using block.
            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Parameters are collected on the generator and turned into a command by
                // GetUpdateCommand below, so every column must be added before that call.
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(cmd, sqlTableName, false);
                // id is the only parameter added with the last argument true; every other column
                // passes false.
                sqlCommandGenerator.AddParameterInt32("id", kegSwitcher.Id, true);
                // Uses the same helper as AddData, so an update writes the node key in the same
                // form as an insert.
                sqlCommandGenerator.AddParameterInt32("canNodeId", DBUtilities.GetIntOrNullKey1(kegSwitcher.CanNode), false);
                // The columns below mirror NewSmartProduct one for one; a column read there but
                // left out here is not passed to the update.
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
                // ExecuteNonQuery returns the number of rows changed, so 0 means the update
                // matched no row.
                commandResult = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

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
            // As in UpdateData, a product of another type throws here before the database is
            // touched.
            KegSwitcher kegSwitcher = (KegSwitcher)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // id is left out of the column list and read back after the insert; placeholders
                // carry the ':' prefix, while the parameters below are added by bare name.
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
                                        + "additionalValvesFunction)"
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
                                            + ":additionalValvesFunction)";

                // Insert node id
                cmd.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(kegSwitcher.CanNode);
                // Parameters are bound by name, so their order here need not match the placeholder
                // order, but each placeholder needs a parameter of the same name.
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
                // A single-row INSERT returns 1 here when it succeeds.
                commandResult = cmd.ExecuteNonQuery();

                // Get the last inserted id
                if (commandResult != -1)
                    kegSwitcher.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
            }

            // After a successful insert, the caller's KegSwitcher carries the id read back by
            // GetIndexOfRow, so it can be passed straight to UpdateData or DeleteData.
            return commandResult;
        }

        /// <summary>
        /// Delete data.
        /// </summary>
        /// <param name="smartProduct">Smart product</param>
        /// <returns>Command result</returns>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int commandResult = -1;
            // Only Id is read from the product; its settings and CanNode play no part in the
            // delete.
            KegSwitcher kegSwitcher = (KegSwitcher)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // The row is chosen by id alone, and no other table is touched here.
                cmd.CommandText = "DELETE FROM " + sqlTableName + " WHERE " + "id=:id";
                cmd.Parameters.Add("id", System.Data.DbType.Int32).Value = kegSwitcher.Id;
                // Returns 0 when no row has this id, for example for a KegSwitcher that was never
                // added and so never got an id back.
                commandResult = cmd.ExecuteNonQuery();
            }

            return commandResult;
        }

    }

}
