/*
 * Reads TapLayouts rows into TapLayout objects, loading each referenced flow counter, valve, empty
 * indicator and tap pool as a full object, and writes layouts back storing only those objects'
 * keys. Reading therefore calls DBUtilities.CreateSmartProduct once for each reference column that
 * is not Int32.MinValue, always with the layout's own moduleNr. Updates target the row named by
 * the caller's DBKey, inserts fetch the new id back into the layout, and deletes use the layout's
 * Id.
 */
using ObsaTra.Model.Data;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// TapLayoutFactory_65 derives from this class and gets its table name and SELECT text from
    /// this constructor.
    /// </summary>
    public class TapLayoutFactory : SmartFactory
    {
        public TapLayoutFactory()
        {
            sqlTableName = "TapLayouts";
            sqlSelectText = "SELECT * FROM TapLayouts";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            TapLayout tapLayout = new TapLayout(moduleNr);
            tapLayout.ModuleNr = moduleNr;

            tapLayout.ModuleNr = moduleNr;
            tapLayout.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
            // TYPE is checked with Enum.IsDefined before the cast, so a stored number that names
            // no TapLayoutTypeEnum member, such as 99 when no member has that value, becomes
            // INVALD instead of an unnamed enum value.
            if (Enum.IsDefined(typeof(TapLayoutTypeEnum), GetInt32FieldValue(sQLiteDataReader, "TYPE")))
            {
                tapLayout.Type = (TapLayoutTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE");
            }
            else
            {
                tapLayout.Type = TapLayoutTypeEnum.INVALD;
            }
            // MixValveGroupId and EmptyCorrectionMl are copied as read, with no Int32.MinValue
            // check, so an absent value stays whatever GetInt32FieldValue returned.
            tapLayout.MixValveGroupId = GetInt32FieldValue(sQLiteDataReader, "MIXVALVEGROUPID");
            tapLayout.EmptyCorrectionMl = GetInt32FieldValue(sQLiteDataReader, "EMPTYCORRECTIONML");
            // A reference column equal to Int32.MinValue means no linked object and sets the
            // reference to null; any other value is wrapped in a DBKey with this moduleNr and
            // loaded whole, and the cast throws at read time if CreateSmartProduct returns another
            // type.
            if (GetInt32FieldValue(sQLiteDataReader, "FLOWCOUNTERID") != Int32.MinValue)
            {
                tapLayout.SetFlowCounter((FlowCounter)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "FLOWCOUNTERID")), typeof(FlowCounter)));
            }
            else
            {
                tapLayout.SetFlowCounter(null);
            }
            if (GetInt32FieldValue(sQLiteDataReader, "VALVEID") != Int32.MinValue)
            {
                tapLayout.SetValve((Valve)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "VALVEID")), typeof(Valve)));
            }
            else
            {
                tapLayout.SetValve(null);
            }
            if (GetInt32FieldValue(sQLiteDataReader, "EMPTYINDICATORID") != Int32.MinValue)
            {
                tapLayout.SetEmptyIndicator((EmptyIndicator)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "EMPTYINDICATORID")), typeof(EmptyIndicator)));
            }
            else
            {
                tapLayout.SetEmptyIndicator(null);
            }
            if (GetInt32FieldValue(sQLiteDataReader, "TAPPOOLID") != Int32.MinValue)
            {
                tapLayout.SetTapPool((TapPool)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "TAPPOOLID")), typeof(TapPool)));
            }
            else
            {
                tapLayout.SetTapPool(null);
            }

            return tapLayout;
        }

        /// <summary>
        /// Rewrites the row whose id is dbKey.Key1; each linked object is reduced by
        /// GetIntOrNullKey1 to its key, so swapping a layout's valve changes only the stored valve
        /// id, never the valve row.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;

            TapLayout tapLayout = (TapLayout)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // UPDATE "TapLayouts" SET  "Id" = :id, "type" = :type, "FlowCounterId" = :flowCounterId, "EmptyIndicatorId" = :emptyIndicatorId, "ValveId" = :valveId, "TapPoolId" = :tapPoolId WHERE "Id" = :Id;
                SqlCommandGenerator generator = new SqlCommandGenerator(command, sqlTableName, false);

                generator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                generator.AddParameterInt32("type", (int)tapLayout.Type, false);
                generator.AddParameterInt32("flowCounterId", DBUtilities.GetIntOrNullKey1(tapLayout.FlowCounter), false);
                generator.AddParameterInt32("emptyIndicatorId", DBUtilities.GetIntOrNullKey1(tapLayout.EmptyIndicator), false);
                generator.AddParameterInt32("valveId", DBUtilities.GetIntOrNullKey1(tapLayout.Valve), false);
                generator.AddParameterInt32("tapPoolId", DBUtilities.GetIntOrNullKey1(tapLayout.TapPool), false);
                // These two plain integers are passed to the generator unchanged, whereas AddData
                // routes the same values through GetIntOrNull.
                generator.AddParameterInt32("mixValveGroupId", tapLayout.MixValveGroupId, false);
                generator.AddParameterInt32("emptyCorrectionMl", tapLayout.EmptyCorrectionMl, false);

                result = generator.GetUpdateCommand().ExecuteNonQuery();
            }
            return result;
        }

        /// <summary>
        /// Inserts the layout without an id, writing linked objects through GetIntOrNullKey1 and
        /// plain integers through GetIntOrNull; when the result is not -1 it looks the id up with
        /// GetIndexOfRow and stores it, together with the module number, in the layout.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;

            TapLayout tapLayout = (TapLayout)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "INSERT INTO " + sqlTableName + " (type, flowCounterId, emptyIndicatorId, valveId, tapPoolId, mixValveGroupId, emptyCorrectionMl) VALUES (:type, :flowCounterId, :emptyIndicatorId, :valveId, :tapPoolId, :mixValveGroupId, :emptyCorrectionMl)";

                command.Parameters.Add("type", DbType.Int32).Value = (int)tapLayout.Type;
                command.Parameters.Add("flowCounterId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapLayout.FlowCounter);
                command.Parameters.Add("emptyIndicatorId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapLayout.EmptyIndicator);
                command.Parameters.Add("valveId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapLayout.Valve);
                command.Parameters.Add("tapPoolId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapLayout.TapPool);
                command.Parameters.Add("mixValveGroupId", DbType.Int32).Value = DBUtilities.GetIntOrNull(tapLayout.MixValveGroupId);
                command.Parameters.Add("emptyCorrectionMl", DbType.Int32).Value = DBUtilities.GetIntOrNull(tapLayout.EmptyCorrectionMl);
                result = command.ExecuteNonQuery();

                if (result != -1)
                {
                    tapLayout.ModuleNr = smartProduct.ModuleNr;
                    tapLayout.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "TapLayouts", "id");
                }
            }
            return result;
        }

        /// <summary>
        /// Removes only the TapLayouts row; the flow counter, valve, empty indicator and tap pool
        /// rows it refers to are left as they are.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;

            TapLayout tapLayout = (TapLayout)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "DELETE FROM " + sqlTableName + " WHERE id=:id";
                command.Parameters.Add("id", DbType.Int32).Value = tapLayout.Id;
                result = command.ExecuteNonQuery();
            }
            return result;
        }
    }
}
