/*
 * Stores the steps of templates in the TemplatesData table, where a row is identified by the pair
 * of id and step. Reading builds each TaltanorTemplateData from that pair and copies the JSON text
 * and template type. Updating addresses the row through both parts of the caller's DBKey,
 * inserting supplies id and step itself, and deleting matches the product's own Id and Step. All
 * writes use the configurator database connection for the product's module number.
 */
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class TaltanorTemplateDataFactory : SmartFactory
    {
        public TaltanorTemplateDataFactory() : base()
        {
            this.sqlTableName = "TemplatesData";
            this.sqlSelectText = "SELECT * FROM " + this.sqlTableName;
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {

            Data.TaltanorTemplateData tmpObject = new Data.TaltanorTemplateData(GetInt32FieldValue(sQLiteDataReader, "ID"), GetInt32FieldValue(sQLiteDataReader, "STEP"));
            tmpObject.JsonStr = GetStringFieldValue(sQLiteDataReader, "JSONSTR");
            tmpObject.TemplateType = (Data.TemplateDataType)GetInt32FieldValue(sQLiteDataReader, "TEMPLATETYPE");

            return tmpObject;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            var returnCode = -1;
            Data.TaltanorTemplateData tmpObject = (Data.TaltanorTemplateData)smartProduct;

            using (SQLiteCommand sQLCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIGURATOR, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLCommand, this.sqlTableName, false);
                // Key1 and Key2 of dbKey give id and step, so the pair the caller passes, not the
                // product's current Id and Step, selects the row; templateType is passed with the
                // same true flag as these two.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("step", dbKey.Key2.KeyInt32, true);
                sqlCommandGenerator.AddParameterString("jsonStr", tmpObject.JsonStr);
                sqlCommandGenerator.AddParameterInt32("templateType", (int)tmpObject.TemplateType, true);

                returnCode = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return returnCode;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            var returnCode = -1;
            Data.TaltanorTemplateData tmpObject = (Data.TaltanorTemplateData)smartProduct;

            // int.MinValue is the marker for an unset integer, the same value ValveFactory_63
            // compares MIXPARTNER against. Here it is replaced by 0 on the product itself before
            // the insert, so the caller sees step 0 even if the insert then fails.
            if (tmpObject.Step == int.MinValue)
            {
                // Step wurde nicht gesetzt
                tmpObject.Step = 0;
            }

            using (SQLiteCommand sQLCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIGURATOR, smartProduct.ModuleNr)))
            {
                // Both id and step come from the product, so the caller must set Id beforehand;
                // nothing is read back after the insert.
                sQLCommand.CommandText = "INSERT INTO " + this.sqlTableName + "(id, step, jsonStr, templateType) " +
                                         "VALUES (:id, :step, :jsonStr, :templateType)";

                sQLCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = tmpObject.Id;
                sQLCommand.Parameters.Add("step", System.Data.DbType.Int32).Value = tmpObject.Step;
                sQLCommand.Parameters.Add("jsonStr", System.Data.DbType.String).Value = tmpObject.JsonStr;
                sQLCommand.Parameters.Add("templateType", System.Data.DbType.Int32).Value = tmpObject.TemplateType;

                returnCode = sQLCommand.ExecuteNonQuery();
            }

            return returnCode;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            var returnCode = -1;
            Data.TaltanorTemplateData tmpObject = (Data.TaltanorTemplateData)smartProduct;

            using (SQLiteCommand sQLCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIGURATOR, smartProduct.ModuleNr)))
            {
                sQLCommand.CommandText = "DELETE FROM " + this.sqlTableName + " WHERE id=:id AND step=:step";
                sQLCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = tmpObject.Id;
                sQLCommand.Parameters.Add("step", System.Data.DbType.Int32).Value = tmpObject.Step;
                returnCode = sQLCommand.ExecuteNonQuery();
            }

            return returnCode;
        }
    }
}
