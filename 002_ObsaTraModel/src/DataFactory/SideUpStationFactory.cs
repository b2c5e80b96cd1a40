/*
 * Maps rows of the SideUpStation table in a module's configuration database to SideUpStation
 * objects and writes them back. The base SmartFactory uses the SELECT text set in the constructor
 * and calls NewSmartProduct to build an object from the current reader row. UpdateData, AddData
 * and DeleteData each open a command on the CONFIG_MODULE connection chosen by the product's
 * ModuleNr. The id column links the three write operations: updates take it from the supplied
 * DBKey, inserts read it back into the product afterwards, and deletes take it from the product.
 */
using ObsaTra.Model.Data;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Holds one Description column and a set of Int32 columns, the valve, empty, timeout and
    /// turn-off-delay indexes suffixed S1 to S4 or V1 to V4 plus LedNodeId, each read and written
    /// under the same name.
    /// </summary>
    public class SideUpStationFactory : SmartFactory
    {
        public SideUpStationFactory()
        {
            // sqlTableName feeds the SELECT text, the INSERT and DELETE text, the update generator
            // and the GetIndexOfRow lookup, so changing it here changes all of them together.
            sqlTableName = "SideUpStation";
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        /// <summary>
        /// moduleNr is passed to the SideUpStation constructor rather than read from a column; the
        /// write methods later pick their connection by the product's ModuleNr.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // Every column goes through the base GetInt32FieldValue or GetStringFieldValue
            // helpers, so what an empty or NULL cell turns into is decided there and not in this
            // initializer.
            return new SideUpStation(moduleNr)
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
                ValveIndexS1 = GetInt32FieldValue(sQLiteDataReader, "VALVEINDEXS1"),
                ValveIndexV1 = GetInt32FieldValue(sQLiteDataReader, "VALVEINDEXV1"),
                EmptyIndexS2 = GetInt32FieldValue(sQLiteDataReader, "EMPTYINDEXS2"),
                ValveIndexV2 = GetInt32FieldValue(sQLiteDataReader, "VALVEINDEXV2"),
                TimeoutS2 = GetInt32FieldValue(sQLiteDataReader, "TIMEOUTS2"),
                EmptyIndexS3 = GetInt32FieldValue(sQLiteDataReader, "EMPTYINDEXS3"),
                ValveIndexV3 = GetInt32FieldValue(sQLiteDataReader, "VALVEINDEXV3"),
                TimeoutS3 = GetInt32FieldValue(sQLiteDataReader, "TIMEOUTS3"),
                TurnOffDelayS3 = GetInt32FieldValue(sQLiteDataReader, "TURNOFFDELAYS3"),
                EmptyIndexS4 = GetInt32FieldValue(sQLiteDataReader, "EMPTYINDEXS4"),
                ValveIndexV4 = GetInt32FieldValue(sQLiteDataReader, "VALVEINDEXV4"),
                TimeoutS4 = GetInt32FieldValue(sQLiteDataReader, "TIMEOUTS4"),
                TurnOffDelayS4 = GetInt32FieldValue(sQLiteDataReader, "TURNOFFDELAYS4"),
                LedNodeId = GetInt32FieldValue(sQLiteDataReader, "LEDNODEID"),
                EmptyIndexS1 = GetInt32FieldValue(sQLiteDataReader, "EMPTYINDEXS1")
            };
        }

        /// <summary>
        /// Overwrites the row whose id equals dbKey.Key1, not the product's own Id, so the caller
        /// decides which row changes; the result is the ExecuteNonQuery row count, 0 when no row
        /// has that id.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;
            SideUpStation sideUpStation = (SideUpStation)smartProduct;
            // Only the command is disposed at the end of this block; the connection returned by
            // GetConnection is not.
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // UPDATE "sideUpStation" SET
                //  "description" = :description,
                //  "ValveIndexS1" = :valveIndexS1,
                //  "ValveIndexV1" = :valveIndexV1,
                //  "EmptyIndexS2" = :emptyIndexS2,
                //  "ValveIndexV2" = :valveIndexV2,
                //  "TimeoutS2" = :timeoutS2,
                //  "EmptyIndexS3" = :emptyIndexS3,
                //  "ValveIndexV3" = :valveIndexV3,
                //  "TimeoutS3" = :timeoutS3,
                //  "TurnOffDelayS3" = :turnOffDelayS3,
                //  "EmptyIndexS4" = :emptyIndexS4,
                //  "ValveIndexV4" = :valveIndexV4,
                //  "TimeoutS4" = :timeoutS4,
                //  "TurnOffDelayS4" = :turnOffDelayS4,
                //  "LedNodeId" = :ledNodeId,
                //  "EmptyIndexS1" = :emptyIndexS1
                // WHERE "ID" = :id;
                SqlCommandGenerator generator = new SqlCommandGenerator(command, sqlTableName, false);

                // id is the only parameter added with true as the last argument and comes from
                // dbKey; the sixteen calls after it supply the columns to set, one per station
                // property.
                generator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                generator.AddParameterString("description", sideUpStation.Description, false);
                generator.AddParameterInt32("valveIndexS1", sideUpStation.ValveIndexS1, false);
                generator.AddParameterInt32("valveIndexV1", sideUpStation.ValveIndexV1, false);
                generator.AddParameterInt32("emptyIndexS2", sideUpStation.EmptyIndexS2, false);
                generator.AddParameterInt32("valveIndexV2", sideUpStation.ValveIndexV2, false);
                generator.AddParameterInt32("timeoutS2", sideUpStation.TimeoutS2, false);
                generator.AddParameterInt32("emptyIndexS3", sideUpStation.EmptyIndexS3, false);
                generator.AddParameterInt32("valveIndexV3", sideUpStation.ValveIndexV3, false);
                generator.AddParameterInt32("timeoutS3", sideUpStation.TimeoutS3, false);
                generator.AddParameterInt32("turnOffDelayS3", sideUpStation.TurnOffDelayS3, false);
                generator.AddParameterInt32("emptyIndexS4", sideUpStation.EmptyIndexS4, false);
                generator.AddParameterInt32("valveIndexV4", sideUpStation.ValveIndexV4, false);
                generator.AddParameterInt32("timeoutS4", sideUpStation.TimeoutS4, false);
                generator.AddParameterInt32("turnOffDelayS4", sideUpStation.TurnOffDelayS4, false);
                generator.AddParameterInt32("ledNodeId", sideUpStation.LedNodeId, false);
                generator.AddParameterInt32("emptyIndexS1", sideUpStation.EmptyIndexS1, false);

                // GetUpdateCommand builds the statement from the parameters collected above, so
                // every AddParameter call has to come before it.
                result = generator.GetUpdateCommand().ExecuteNonQuery();
            }
            return result;
        }

        /// <summary>
        /// Leaves the id column out of the INSERT and afterwards stores the value GetIndexOfRow
        /// returns into the product's Id, which DeleteData then uses to address the row.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;

            SideUpStation sideUpStation = (SideUpStation)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // The sixteen column names and the sixteen :name placeholders must stay aligned in
                // count and order; the parameters below are bound by name, so their own order does
                // not matter.
                command.CommandText = "INSERT INTO " + sqlTableName +
                    " (description, valveIndexS1, valveIndexV1, emptyIndexS2, valveIndexV2, timeoutS2, emptyIndexS3, valveIndexV3, timeoutS3, turnOffDelayS3," +
                    " emptyIndexS4, valveIndexV4, timeoutS4, turnOffDelayS4, ledNodeId, emptyIndexS1)" +
                    " VALUES(:description, :valveIndexS1, :valveIndexV1, :emptyIndexS2, :valveIndexV2, :timeoutS2, :emptyIndexS3, :valveIndexV3, :timeoutS3," +
                    " :turnOffDelayS3, :emptyIndexS4, :valveIndexV4, :timeoutS4, :turnOffDelayS4, :ledNodeId, :emptyIndexS1)";

                command.Parameters.Add("description", DbType.String).Value = sideUpStation.Description;
                command.Parameters.Add("valveIndexS1", DbType.Int32).Value = sideUpStation.ValveIndexS1;
                command.Parameters.Add("valveIndexV1", DbType.Int32).Value = sideUpStation.ValveIndexV1;
                command.Parameters.Add("emptyIndexS2", DbType.Int32).Value = sideUpStation.EmptyIndexS2;
                command.Parameters.Add("valveIndexV2", DbType.Int32).Value = sideUpStation.ValveIndexV2;
                command.Parameters.Add("timeoutS2", DbType.Int32).Value = sideUpStation.TimeoutS2;
                command.Parameters.Add("emptyIndexS3", DbType.Int32).Value = sideUpStation.EmptyIndexS3;
                command.Parameters.Add("valveIndexV3", DbType.Int32).Value = sideUpStation.ValveIndexV3;
                command.Parameters.Add("timeoutS3", DbType.Int32).Value = sideUpStation.TimeoutS3;
                command.Parameters.Add("turnOffDelayS3", DbType.Int32).Value = sideUpStation.TurnOffDelayS3;
                command.Parameters.Add("emptyIndexS4", DbType.Int32).Value = sideUpStation.EmptyIndexS4;
                command.Parameters.Add("valveIndexV4", DbType.Int32).Value = sideUpStation.ValveIndexV4;
                command.Parameters.Add("timeoutS4", DbType.Int32).Value = sideUpStation.TimeoutS4;
                command.Parameters.Add("turnOffDelayS4", DbType.Int32).Value = sideUpStation.TurnOffDelayS4;
                command.Parameters.Add("ledNodeId", DbType.Int32).Value = sideUpStation.LedNodeId;
                command.Parameters.Add("emptyIndexS1", DbType.Int32).Value = sideUpStation.EmptyIndexS1;

                result = command.ExecuteNonQuery();

                if (result != -1)
                {
                    // The Id held by the product before the insert is replaced by the value looked
                    // up in this table's id column on the same module.
                    sideUpStation.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes by the product's own Id, so the product needs an Id read from the table or set
        /// by AddData; returns the deleted-row count, 0 when nothing matches.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;

            SideUpStation sideUpStation = (SideUpStation)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "DELETE FROM " + sqlTableName + " WHERE id=:id";
                command.Parameters.Add("id", DbType.Int32).Value = sideUpStation.Id;
                result = command.ExecuteNonQuery();
            }
            return result;
        }
    }
}
