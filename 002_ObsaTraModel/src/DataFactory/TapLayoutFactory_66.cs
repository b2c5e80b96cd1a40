/*
 * Extends TapLayoutFactory_65 so tap layout rows also carry two integer columns, lineLengthMm and
 * lineDiameterMm10. Reading lets the base factory build the TapLayout from the other columns and
 * then fills in the two extra ones. UpdateData and AddData do not call the base versions; each
 * writes the whole column set itself. Both use the CONFIG_MODULE connection of the product's
 * ModuleNr.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Net.Sockets;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    public class TapLayoutFactory_66 : TapLayoutFactory_65
    {
        /// <summary>
        /// The base builds the object from the current reader row, and this method then reads the
        /// two extra columns from that same row. The cast needs the base to return a TapLayout; any
        /// other SmartProduct type throws InvalidCastException.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            TapLayout tapLayout = (TapLayout)base.NewSmartProduct(moduleNr, sQLiteDataReader);
            tapLayout.LineLengthMm = GetInt32FieldValue(sQLiteDataReader, "lineLengthMm");
            tapLayout.LineDiameterMm10 = GetInt32FieldValue(sQLiteDataReader, "lineDiameterMm10");
            return tapLayout;
        }

        /// <summary>
        /// Builds an UPDATE through SqlCommandGenerator and returns the ExecuteNonQuery count. The
        /// target row comes from dbKey.Key1, flagged usedAsWhere, and not from the product's own
        /// Id.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int num = -1;
            TapLayout tapLayout = (TapLayout)smartProduct;
            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLiteCommand, sqlTableName);
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, usedAsWhere: true);
                sqlCommandGenerator.AddParameterInt32("type", (int)tapLayout.Type);
                // Linked objects (flow counter, empty indicator, valve, tap pool, mix article) are
                // written as their key through GetIntOrNullKey1. mixValveGroupId and the numeric
                // settings below are passed as plain ints.
                sqlCommandGenerator.AddParameterInt32("flowCounterId", DBUtilities.GetIntOrNullKey1(tapLayout.FlowCounter));
                sqlCommandGenerator.AddParameterInt32("emptyIndicatorId", DBUtilities.GetIntOrNullKey1(tapLayout.EmptyIndicator));
                sqlCommandGenerator.AddParameterInt32("valveId", DBUtilities.GetIntOrNullKey1(tapLayout.Valve));
                sqlCommandGenerator.AddParameterInt32("tapPoolId", DBUtilities.GetIntOrNullKey1(tapLayout.TapPool));
                sqlCommandGenerator.AddParameterInt32("mixArticleId", DBUtilities.GetIntOrNullKey1(tapLayout.MixArticle));
                sqlCommandGenerator.AddParameterInt32("mixValveGroupId", tapLayout.MixValveGroupId);
                sqlCommandGenerator.AddParameterInt32("emptyCorrectionMl", tapLayout.EmptyCorrectionMl);
                sqlCommandGenerator.AddParameterInt32("lineLengthMm", tapLayout.LineLengthMm);
                sqlCommandGenerator.AddParameterInt32("lineDiameterMm10", tapLayout.LineDiameterMm10);
                num = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return num;
        }

        /// <summary>
        /// Inserts one row with a hand-written INSERT whose :name placeholders match the parameter
        /// names added below. id is not in the column list; the new id is read back after the
        /// insert.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int num = -1;
            TapLayout tapLayout = (TapLayout)smartProduct;
            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sQLiteCommand.CommandText = "INSERT INTO " + sqlTableName + " (type, flowCounterId, emptyIndicatorId, valveId, tapPoolId, mixValveGroupId, mixArticleId, emptyCorrectionMl, lineLengthMm, lineDiameterMm10) VALUES (:type, :flowCounterId, :emptyIndicatorId, :valveId, :tapPoolId, :mixValveGroupId, :mixArticleId, :emptyCorrectionMl, :lineLengthMm, :lineDiameterMm10)";
                sQLiteCommand.Parameters.Add("type", DbType.Int32).Value = (int)tapLayout.Type;
                sQLiteCommand.Parameters.Add("flowCounterId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapLayout.FlowCounter);
                sQLiteCommand.Parameters.Add("emptyIndicatorId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapLayout.EmptyIndicator);
                sQLiteCommand.Parameters.Add("valveId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapLayout.Valve);
                sQLiteCommand.Parameters.Add("tapPoolId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapLayout.TapPool);
                sQLiteCommand.Parameters.Add("mixArticleId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(tapLayout.MixArticle);
                // Here the plain integer fields pass through GetIntOrNull before binding, while
                // UpdateData hands the same fields to the generator directly.
                sQLiteCommand.Parameters.Add("mixValveGroupId", DbType.Int32).Value = DBUtilities.GetIntOrNull(tapLayout.MixValveGroupId);
                sQLiteCommand.Parameters.Add("emptyCorrectionMl", DbType.Int32).Value = DBUtilities.GetIntOrNull(tapLayout.EmptyCorrectionMl);
                sQLiteCommand.Parameters.Add("lineLengthMm", DbType.Int32).Value = DBUtilities.GetIntOrNull(tapLayout.LineLengthMm);
                sQLiteCommand.Parameters.Add("lineDiameterMm10", DbType.Int32).Value = DBUtilities.GetIntOrNull(tapLayout.LineDiameterMm10);
                num = sQLiteCommand.ExecuteNonQuery();
                // Only when ExecuteNonQuery did not report -1 does the object get its ModuleNr and
                // the id read back with GetIndexOfRow from the id column of TapLayouts, so it can
                // refer to the new row.
                if (num != -1)
                {
                    tapLayout.ModuleNr = smartProduct.ModuleNr;
                    tapLayout.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "TapLayouts", "id");
                }
            }
            return num;
        }
    }
}
