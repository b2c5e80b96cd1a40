/*
 * Extends TapLayoutFactory for a TapLayouts table that also has a MIXARTICLEID column linking a
 * layout to a DrinkArticle. The table name and SELECT text come from the inherited base
 * constructor, and all four operations are overridden, repeating the base logic with the mix
 * article added. Reading loads the article as a full object, while updating and inserting store
 * only its key through GetIntOrNullKey1. Deletion works exactly as in the base class.
 */
using ObsaTra.Model.Data;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class TapLayoutFactory_65 : TapLayoutFactory
    {
        /// <summary>
        /// Reads every column the base reader does, in the same way, and then MIXARTICLEID; this
        /// override does not call the base method, so a change to the base mapping has to be
        /// repeated here.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            TapLayout tapLayout = new TapLayout(moduleNr);
            tapLayout.ModuleNr = moduleNr;

            tapLayout.ModuleNr = moduleNr;
            tapLayout.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
            // An undefined TYPE value becomes INVALD rather than an unnamed enum value.
            if (Enum.IsDefined(typeof(TapLayoutTypeEnum), GetInt32FieldValue(sQLiteDataReader, "TYPE")))
            {
                tapLayout.Type = (TapLayoutTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE");
            }
            else
            {
                tapLayout.Type = TapLayoutTypeEnum.INVALD;
            }
            tapLayout.MixValveGroupId = GetInt32FieldValue(sQLiteDataReader, "MIXVALVEGROUPID");
            tapLayout.EmptyCorrectionMl = GetInt32FieldValue(sQLiteDataReader, "EMPTYCORRECTIONML");
            // Int32.MinValue in a reference column means no linked object; any other value is
            // loaded as a full object with this layout's moduleNr.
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

            // Unlike the other references, the mix article is looked up with module number 0
            // instead of moduleNr: a layout of module 3 with MIXARTICLEID 12 loads the article for
            // DBKey(0, 12).
            if (GetInt32FieldValue(sQLiteDataReader, "MIXARTICLEID") != Int32.MinValue)
            {
                tapLayout.SetMixArticle((DrinkArticle)DBUtilities.CreateSmartProduct(new DBKey((short)0, GetInt32FieldValue(sQLiteDataReader, "MIXARTICLEID")), typeof(DrinkArticle)));
            }
            else
            {
                tapLayout.SetMixArticle(null);
            }

            return tapLayout;
        }

        /// <summary>
        /// Same as the base update with mixArticleId added as one more SET column; the row is still
        /// chosen by dbKey.Key1, not by the layout's Id.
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
                // The mixArticleId column holds a single integer, and on the next read the module
                // number 0 is supplied again rather than taken from the row.
                generator.AddParameterInt32("mixArticleId", DBUtilities.GetIntOrNullKey1(tapLayout.MixArticle), false);
                generator.AddParameterInt32("mixValveGroupId", tapLayout.MixValveGroupId, false);
                generator.AddParameterInt32("emptyCorrectionMl", tapLayout.EmptyCorrectionMl, false);

                result = generator.GetUpdateCommand().ExecuteNonQuery();
            }
            return result;
        }

        /// <summary>
        /// Inserts with the extra mixArticleId column; the eight column names and eight
        /// placeholders in the split string must stay aligned, while the parameters below are bound
        /// by name.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;

            TapLayout tapLayout = (TapLayout)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "INSERT INTO " + sqlTableName + " (type, flowCounterId, emptyIndicatorId, valveId, tapPoolId, mixValveGroupId, " +
                    "mixArticleId, emptyCorrectionMl) VALUES (:type, :flowCounterId, :emptyIndicatorId, :valveId, :tapPoolId, :mixValveGroupId, :mixArticleId, " +
                    ":emptyCorrectionMl)";

                command.Parameters.Add("type", DbType.Int32).Value = (int)tapLayout.Type;
                command.Parameters.Add("flowCounterId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapLayout.FlowCounter);
                command.Parameters.Add("emptyIndicatorId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapLayout.EmptyIndicator);
                command.Parameters.Add("valveId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapLayout.Valve);
                command.Parameters.Add("tapPoolId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapLayout.TapPool);
                command.Parameters.Add("mixArticleId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapLayout.MixArticle);
                command.Parameters.Add("mixValveGroupId", DbType.Int32).Value = DBUtilities.GetIntOrNull(tapLayout.MixValveGroupId);
                command.Parameters.Add("emptyCorrectionMl", DbType.Int32).Value = DBUtilities.GetIntOrNull(tapLayout.EmptyCorrectionMl);
                result = command.ExecuteNonQuery();

                // When the insert does not return -1, the id is looked up in TapLayouts and stored
                // with the module number in the layout, so DeleteData can address the new row.
                if (result != -1)
                {
                    tapLayout.ModuleNr = smartProduct.ModuleNr;
                    tapLayout.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "TapLayouts", "id");
                }
            }
            return result;
        }

        /// <summary>
        /// Identical to the base DeleteData; the linked mix article row is not deleted.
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
