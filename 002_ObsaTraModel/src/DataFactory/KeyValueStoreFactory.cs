/*
 * Reads and writes string key/value pairs in the KeyValueStore table of the global configuration
 * database, where the key column identifies a row. UpdateData changes only the value, finding the
 * row by the string key in the DBKey. DeleteData and AddData use the object's own Key.
 * RemoveModule deletes every entry whose key carries a given module's Eeprom marker.
 */
using System;
using System.Data.SQLite;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory;

public class KeyValueStoreFactory : SmartFactory
{
    public KeyValueStoreFactory()
    {
        sqlTableName = "KeyValueStore";
        sqlSelectText = "SELECT * FROM " + sqlTableName;
    }

    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
        // The constructor argument is overwritten right away, because the initializer then sets
        // Key from the KEY column.
        return new KeyValueStore("unknown")
        {
            Key = GetStringFieldValue(sQLiteDataReader, "KEY"),
            Value = GetStringFieldValue(sQLiteDataReader, "VALUE")
        };
    }

    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
        int result = -1;
        KeyValueStore keyValueStore = (KeyValueStore)smartProduct;
        using (SQLiteCommand value = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
        {
            SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(value, sqlTableName, false);
            // The key is used only in the WHERE clause and never set, so an update cannot rename
            // an entry.
            sqlCommandGenerator.AddParameterString("key", dbKey.Key1.KeyString, usedAsWhere: true);
            sqlCommandGenerator.AddParameterString("value", keyValueStore.Value, usedAsWhere: false);
            result = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
        }
        keyValueStore.Key = keyValueStore.Key;
        return result;
    }

    internal override int AddData(SmartProduct smartProduct)
    {
        int result = -1;
        KeyValueStore keyValueStore = (KeyValueStore)smartProduct;
        using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
        {
            sQLiteCommand.CommandText = "INSERT INTO KeyValueStore (key, value) VALUES (:key, :value)";
            sQLiteCommand.Parameters.Add("key", System.Data.DbType.String).Value = keyValueStore.Key;
            sQLiteCommand.Parameters.Add("value", System.Data.DbType.String).Value = keyValueStore.Value;
            result = sQLiteCommand.ExecuteNonQuery();
        }
        return result;
    }

    internal override int DeleteData(SmartProduct smartProduct)
    {
        int result = -1;
        KeyValueStore keyValueStore = (KeyValueStore)smartProduct;
        using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
        {
            sQLiteCommand.CommandText = "DELETE FROM KeyValueStore WHERE key=:key";
            sQLiteCommand.Parameters.Add("key", System.Data.DbType.String).Value = keyValueStore.Key;
            result = sQLiteCommand.ExecuteNonQuery();
        }
        return result;
    }

    internal int RemoveModule(ObsaTraModule obsaTraModule)
    {
        int result = -1;
        // Unlike the other methods here, the module number is passed to GetConnection along with
        // the global id.
        using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL, obsaTraModule.Number)))
        {
            sQLiteCommand.CommandText = "DELETE FROM KeyValueStore WHERE key LIKE :searchString";
            // For module 3 the pattern is "%Eeprom:3:%", which matches any key containing
            // "Eeprom:3:"; the colon after the number keeps keys of module 31 from matching.
            sQLiteCommand.Parameters.Add("searchString", System.Data.DbType.String).Value = "%Eeprom:" + obsaTraModule.Number + ":%";
            result = sQLiteCommand.ExecuteNonQuery();
        }
        return result;
    }
}
