/*
 * Keeps the Templates table in step with TaltanorTemplate objects through the configurator
 * database connection for the product's module number. Reading builds each template from its ID
 * and copies type, owner, description and image. Updating addresses the row by the caller's DBKey,
 * and deleting by the product's Id. Inserting leaves the id out of the statement and afterwards
 * writes the value from GetIndexOfRow back into the product, so a new template learns its id
 * through AddData.
 */
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class TaltanorTemplateFactory : SmartFactory
    {
        public TaltanorTemplateFactory() : base()
        {
            this.sqlTableName = "Templates";
            this.sqlSelectText = "SELECT * FROM " + this.sqlTableName;
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            Data.TaltanorTemplate tmpObject = new Data.TaltanorTemplate(GetInt32FieldValue(sQLiteDataReader, "ID"));
            // TYPE and OWNER are stored as integers and cast back into the TemplateType and
            // TemplateOwner enums.
            tmpObject.Type = (Data.TemplateType)GetInt32FieldValue(sQLiteDataReader, "TYPE");
            tmpObject.Owner = (Data.TemplateOwner)GetInt32FieldValue(sQLiteDataReader, "OWNER");
            tmpObject.Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION");
            tmpObject.Image = GetStringFieldValue(sQLiteDataReader, "IMAGE");

            return tmpObject;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            var returnCode = -1;

            Data.TaltanorTemplate tmpObject = (Data.TaltanorTemplate)smartProduct;

            using (SQLiteCommand sQLCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIGURATOR, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLCommand, this.sqlTableName, false);
                // The id comes from dbKey.Key1 and is flagged true like type and owner, while
                // description and image are passed without the flag.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("type", (int)tmpObject.Type, true);
                sqlCommandGenerator.AddParameterInt32("owner", (int)tmpObject.Owner, true);
                sqlCommandGenerator.AddParameterString("description", tmpObject.Description);
                sqlCommandGenerator.AddParameterString("image", tmpObject.Image);


                returnCode = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return returnCode;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            var returnCode = -1;
            Data.TaltanorTemplate tmpObject = (Data.TaltanorTemplate)smartProduct;

            using (SQLiteCommand sQLCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIGURATOR, smartProduct.ModuleNr)))
            {
                // No id column is listed, so any id set on the product beforehand is not written;
                // the value used afterwards is whatever GetIndexOfRow returns.
                sQLCommand.CommandText = "INSERT INTO " + this.sqlTableName + "(type, owner, description, image) " +
                                         "VALUES (:type, :owner, :description, :image)";

                sQLCommand.Parameters.Add("type", System.Data.DbType.Int32).Value = (int)tmpObject.Type;
                sQLCommand.Parameters.Add("owner", System.Data.DbType.Int32).Value = (int)tmpObject.Owner;
                sQLCommand.Parameters.Add("description", System.Data.DbType.String).Value = tmpObject.Description;
                sQLCommand.Parameters.Add("image", System.Data.DbType.String).Value = tmpObject.Image;

                returnCode = sQLCommand.ExecuteNonQuery();

                if (returnCode != -1)
                {
                    // The follow-up query runs on the id column of the same table and module
                    // database while the insert command is still inside its using block. Its
                    // result overwrites tmpObject.Id, which is the same object the caller passed
                    // in.
                    tmpObject.Id = this.GetIndexOfRow(DbId.CONFIGURATOR, smartProduct.ModuleNr, this.sqlTableName, "id"); // Last inserted id
                }
            }

            return returnCode;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            var returnCode = -1;
            Data.TaltanorTemplate tmpObject = (Data.TaltanorTemplate)smartProduct;

            using (SQLiteCommand sQLCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIGURATOR, smartProduct.ModuleNr)))
            {
                sQLCommand.CommandText = "DELETE FROM " + this.sqlTableName + " WHERE id=:id";
                // Deletion uses the product's Id, so a product that was neither loaded nor added
                // through AddData needs its Id set first.
                sQLCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = tmpObject.Id;
                returnCode = sQLCommand.ExecuteNonQuery();
            }

            return returnCode;
        }
    }
}
