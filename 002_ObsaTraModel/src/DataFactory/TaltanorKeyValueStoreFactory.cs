/*
 * Moves ObsaTraConfigEnum-keyed settings between KeyValueStore rows and TaltanorKeyValueStore
 * objects, running every write on the configurator database connection for the product's module
 * number. Reading turns the numeric ID back into the enum and copies the key and both values.
 * UpdateData addresses the row through the caller's DBKey, AddData derives id and key from the
 * enum itself, and DeleteData uses the product's own DBKey.
 */
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Reads and writes the KeyValueStore table in the configurator database, where the id of each
    /// row is the numeric value of a ObsaTraConfigEnum member.
    /// </summary>
    public class TaltanorKeyValueStoreFactory : SmartFactory
    {
        public TaltanorKeyValueStoreFactory() : base()
        {
            // sqlTableName feeds the select text and every command below, so the table name is set
            // in this one place.
            this.sqlTableName = "KeyValueStore";
            this.sqlSelectText = "SELECT * FROM " + this.sqlTableName;
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // The row's ID becomes the product's ObsaTraConfigEnum through a plain cast, and KEY
            // is then copied as stored rather than rebuilt from the enum.
            Data.TaltanorKeyValueStore tmpObject = new Data.TaltanorKeyValueStore((ObsaTraConfigEnum)GetInt32FieldValue(sQLiteDataReader, "ID"));
            tmpObject.Key = GetStringFieldValue(sQLiteDataReader, "KEY");
            tmpObject.ValueStr = GetStringFieldValue(sQLiteDataReader, "VALUESTR");
            tmpObject.ValueInt = GetInt32FieldValue(sQLiteDataReader, "VALUEINT");
            return tmpObject;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            var returnCode = -1;
            Data.TaltanorKeyValueStore tmpObject = (Data.TaltanorKeyValueStore)smartProduct;

            using (SQLiteCommand sQLCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIGURATOR, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLCommand, this.sqlTableName, false);
                // The id comes from dbKey rather than from the product and is marked with the true
                // flag, so the row addressed is the one the caller's key names, while key,
                // valueStr and valueInt are written from the product.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterString("key", tmpObject.Key);
                sqlCommandGenerator.AddParameterString("valueStr", tmpObject.ValueStr);
                sqlCommandGenerator.AddParameterInt32("valueInt", tmpObject.ValueInt);

                returnCode = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            tmpObject.ObsaTraConfigEnum = tmpObject.ObsaTraConfigEnum;  // Refresh Key for internal dictionary

            return returnCode;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            var returnCode = -1;

            Data.TaltanorKeyValueStore tmpObject = (Data.TaltanorKeyValueStore)smartProduct;

            using (SQLiteCommand sQLCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIGURATOR, smartProduct.ModuleNr)))
            {
                sQLCommand.CommandText = "INSERT INTO " + this.sqlTableName + " (id, key, valueStr, valueInt) " +
                                         "VALUES (:id, :key, :valueStr, :valueInt)";

                // Unlike UpdateData, id and key are both derived from the enum: a member with
                // value 5 is stored with id 5 and its member name as key, and tmpObject.Key is not
                // used.
                sQLCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = (int)tmpObject.ObsaTraConfigEnum;
                sQLCommand.Parameters.Add("key", System.Data.DbType.String).Value = tmpObject.ObsaTraConfigEnum.ToString();
                sQLCommand.Parameters.Add("valueStr", System.Data.DbType.String).Value = tmpObject.ValueStr;
                sQLCommand.Parameters.Add("valueInt", System.Data.DbType.Int32).Value = tmpObject.ValueInt;

                returnCode = sQLCommand.ExecuteNonQuery();
            }

            return returnCode;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            var returnCode = -1;
            Data.TaltanorKeyValueStore tmpObject = (Data.TaltanorKeyValueStore)smartProduct;

            using (SQLiteCommand sQLCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIGURATOR, smartProduct.ModuleNr)))
            {
                sQLCommand.CommandText = "DELETE FROM " + this.sqlTableName + " WHERE id=:id";
                // The row to delete is chosen by the product's DBKey rather than by its enum
                // value.
                sQLCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = tmpObject.DBKey.Key1.KeyInt32;
                returnCode = sQLCommand.ExecuteNonQuery();
            }

            return returnCode;
        }
    }
}
