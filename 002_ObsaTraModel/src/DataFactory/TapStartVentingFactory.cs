/*
 * Maps rows of the TapStartVenting table to TapStartVenting objects. Each row holds venting,
 * post-venting and water-flushing timings plus three optional links, to an empty indicator and two
 * valves. The constructor fixes the table name that every statement here is built from.
 * NewSmartProduct turns one reader row into an object, resolving each linked id into a product in
 * the same module or into null. UpdateData, AddData and DeleteData write back to the same table
 * through the module's configuration connection. An absent water-flushing valve is stored as -1
 * through GetValueOrMinusOne, and the reader treats both -1 and int.MinValue as no valve, so an
 * unset valve survives a save and reload.
 */
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class TapStartVentingFactory : SmartFactory
    {
        /// <summary>
        /// sqlTableName has to be set here, before any other method runs, because every SQL string
        /// in the class concatenates it.
        /// </summary>
        public TapStartVentingFactory()
          : base()
        {
            this.sqlTableName = "TapStartVenting";
            this.sqlSelectText = "SELECT * FROM " + this.sqlTableName;
        }

        protected override SmartProduct NewSmartProduct(
          short moduleNr,
          SQLiteDataReader sQLiteDataReader)
        {
            // Scalar columns are copied one to one. The three links are handled separately below
            // because each may be absent.
            TapStartVenting tapStartVenting = new TapStartVenting(moduleNr)
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
                VentingMaxNumber = GetInt32FieldValue(sQLiteDataReader, "VENTINGMAXNUMBER"),
                VentingTimeMsec = GetInt32FieldValue(sQLiteDataReader, "VENTINGTIMEMSEC"),
                VentingPauseMsec = GetInt32FieldValue(sQLiteDataReader, "VENTINGPAUSEMSEC"),
                PostVentingNumber = GetInt32FieldValue(sQLiteDataReader, "POSTVENTINGNUMBER"),
                PostVentingTimeMsec = GetInt32FieldValue(sQLiteDataReader, "POSTVENTINGTIMEMSEC"),
                PostVentingPauseMsec = GetInt32FieldValue(sQLiteDataReader, "POSTVENTINGPAUSEMSEC"),
                WaterFlushingTimeMsec = GetInt32FieldValue(sQLiteDataReader, "WATERFLUSHINGTIMEMSEC"),
                WaterFlushingDelayMsec = GetInt32FieldValue(sQLiteDataReader, "WATERFLUSHINGDELAYMSEC")
            };
            // An EMPTYINDICATORID of int.MinValue means no link and yields a null empty indicator.
            // Any other id is resolved through DBUtilities.CreateSmartProduct with a DBKey in the
            // same module.
            if (GetInt32FieldValue(sQLiteDataReader, "EMPTYINDICATORID") != int.MinValue)
                tapStartVenting.SetEmptyIndicator((EmptyIndicator)DBUtilities.CreateSmartProduct(new DBKey(moduleNr,
                  GetInt32FieldValue(sQLiteDataReader, "EMPTYINDICATORID")), typeof(EmptyIndicator)));
            else
                tapStartVenting.SetEmptyIndicator((EmptyIndicator)null);
            // The venting valve follows the same rule: int.MinValue gives null, and any other id
            // is looked up as a Valve.
            if (GetInt32FieldValue(sQLiteDataReader, "VENTINGVALVEID") != int.MinValue)
                tapStartVenting.SetVentingValve((Valve)DBUtilities.CreateSmartProduct(new DBKey(moduleNr,
                  GetInt32FieldValue(sQLiteDataReader, "VENTINGVALVEID")), typeof(Valve)));
            else
                tapStartVenting.SetVentingValve((Valve)null);
            // Unlike the two links above, -1 also counts as empty here, matching the -1 that
            // GetValueOrMinusOne writes. For example, a stored -1 yields a null valve instead of a
            // lookup of valve id -1.
            int fieldValue = GetInt32FieldValue(sQLiteDataReader, "WATERFLUSHINGVALVEID");
            if (fieldValue != int.MinValue && fieldValue != -1)
                tapStartVenting.SetWaterFlushingValve((Valve)DBUtilities.CreateSmartProduct(new DBKey(moduleNr,
                  GetInt32FieldValue(sQLiteDataReader, "WATERFLUSHINGVALVEID")), typeof(Valve)));
            else
                tapStartVenting.SetWaterFlushingValve((Valve)null);
            return (SmartProduct)tapStartVenting;
        }

        /// <summary>
        /// Overwrites every column of the row selected by dbKey.Key1 and returns the affected-row
        /// count.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int num = -1;
            TapStartVenting tapStartVenting = (TapStartVenting)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, this.sqlTableName, false);
                sqlCommandGenerator.AddParameterInt32("id", new int?(dbKey.Key1.KeyInt32), true);
                sqlCommandGenerator.AddParameterString("description", tapStartVenting.Description);
                // The empty indicator and venting valve go through GetIntOrNullKey1 as they are.
                // The water-flushing valve is further folded into -1, so it never reaches the
                // table as null.
                sqlCommandGenerator.AddParameterInt32("emptyIndicatorId", DBUtilities.GetIntOrNullKey1(tapStartVenting.EmptyIndicator));
                sqlCommandGenerator.AddParameterInt32("ventingValveId", DBUtilities.GetIntOrNullKey1(tapStartVenting.VentingValve));
                sqlCommandGenerator.AddParameterInt32("waterFlushingValveId", new int?(GetValueOrMinusOne(DBUtilities.GetIntOrNullKey1(tapStartVenting.WaterFlushingValve))));
                sqlCommandGenerator.AddParameterInt32("ventingMaxNumber", new int?(tapStartVenting.VentingMaxNumber));
                sqlCommandGenerator.AddParameterInt32("ventingTimeMsec", new int?(tapStartVenting.VentingTimeMsec));
                sqlCommandGenerator.AddParameterInt32("ventingPauseMsec", new int?(tapStartVenting.VentingPauseMsec));
                sqlCommandGenerator.AddParameterInt32("postVentingNumber", new int?(tapStartVenting.PostVentingNumber));
                sqlCommandGenerator.AddParameterInt32("postVentingTimeMsec", new int?(tapStartVenting.PostVentingTimeMsec));
                sqlCommandGenerator.AddParameterInt32("postVentingPauseMsec", new int?(tapStartVenting.PostVentingPauseMsec));
                sqlCommandGenerator.AddParameterInt32("waterFlushingTimeMsec", new int?(tapStartVenting.WaterFlushingTimeMsec));
                sqlCommandGenerator.AddParameterInt32("waterFlushingDelayMsec", new int?(tapStartVenting.WaterFlushingDelayMsec));
                num = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return num;
        }

        /// <summary>
        /// Folds both "no value" forms into -1: null gives -1, int.MinValue gives -1, and 12 gives
        /// 12.
        /// </summary>
        private int GetValueOrMinusOne(int? waterFlushingValveId)
        {
            int? nullable = waterFlushingValveId;
            int minValue = int.MinValue;

            // Together, the GetValueOrDefault comparison and HasValue are true only when a value
            // is present and equals int.MinValue; a null input falls through to the next check.
            if (nullable.GetValueOrDefault() == minValue & nullable.HasValue)
            {
                return -1;
            }

            if (waterFlushingValveId == null)
            {
                return -1;
            }

            return waterFlushingValveId.Value;
        }

        /// <summary>
        /// Inserts without an id column and returns the affected-row count. Unless ExecuteNonQuery
        /// reports -1, the object's Id is then read from GetIndexOfRow on the table's id column.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int num = -1;
            TapStartVenting tapStartVenting = (TapStartVenting)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "INSERT INTO " + this.sqlTableName + " (description, emptyIndicatorId, ventingValveId, waterFlushingValveId, ventingMaxNumber, ventingTimeMsec, ventingPauseMsec, postVentingNumber, postVentingTimeMsec, postVentingPauseMsec, waterFlushingTimeMsec, waterFlushingDelayMsec) VALUES(:description, :emptyIndicatorId, :ventingValveId, :waterFlushingValveId,:ventingMaxNumber,:ventingTimeMsec,:ventingPauseMsec,:postVentingNumber,:postVentingTimeMsec,:postVentingPauseMsec,:waterFlushingTimeMsec,:waterFlushingDelayMsec)";
                command.Parameters.Add("description", System.Data.DbType.String).Value = tapStartVenting.Description;
                command.Parameters.Add("emptyIndicatorId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapStartVenting.EmptyIndicator);
                command.Parameters.Add("ventingValveId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapStartVenting.VentingValve);
                // Same folding as in UpdateData, so an unset valve is inserted as -1, which
                // NewSmartProduct later reads back as no valve.
                command.Parameters.Add("waterFlushingValveId", System.Data.DbType.Int32).Value = GetValueOrMinusOne(DBUtilities.GetIntOrNullKey1(tapStartVenting.WaterFlushingValve));
                command.Parameters.Add("ventingMaxNumber", System.Data.DbType.Int32).Value = tapStartVenting.VentingMaxNumber;
                command.Parameters.Add("ventingTimeMsec", System.Data.DbType.Int32).Value = tapStartVenting.VentingTimeMsec;
                command.Parameters.Add("ventingPauseMsec", System.Data.DbType.Int32).Value = tapStartVenting.VentingPauseMsec;
                command.Parameters.Add("postVentingNumber", System.Data.DbType.Int32).Value = tapStartVenting.PostVentingNumber;
                command.Parameters.Add("postVentingTimeMsec", System.Data.DbType.Int32).Value = tapStartVenting.PostVentingTimeMsec;
                command.Parameters.Add("postVentingPauseMsec", System.Data.DbType.Int32).Value = tapStartVenting.PostVentingPauseMsec;
                command.Parameters.Add("waterFlushingTimeMsec", System.Data.DbType.Int32).Value = tapStartVenting.WaterFlushingTimeMsec;
                command.Parameters.Add("waterFlushingDelayMsec", System.Data.DbType.Int32).Value = tapStartVenting.WaterFlushingDelayMsec;
                num = command.ExecuteNonQuery();
                if (num != -1)
                    tapStartVenting.Id = GetIndexOfRow(DbId.CONFIG_MODULE, tapStartVenting.ModuleNr, this.sqlTableName, "id");
            }
            return num;
        }

        /// <summary>
        /// Deletes by the object's own Id rather than by a DBKey as UpdateData does. Returns the
        /// number of deleted rows, which is 0 when no row has that id.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int num = -1;
            TapStartVenting tapStartVenting = (TapStartVenting)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "DELETE FROM " + this.sqlTableName + " WHERE id=:id";
                command.Parameters.Add("id", System.Data.DbType.Int32).Value = tapStartVenting.Id;
                num = command.ExecuteNonQuery();
            }
            return num;
        }
    }
}
