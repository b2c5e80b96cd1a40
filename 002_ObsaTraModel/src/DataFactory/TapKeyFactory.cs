/*
 * Loads and stores TapKeys rows, each linking a key id to an optional start key and a start/stop
 * behaviour value. NewSmartProduct turns one row into a TapKey, and the write methods address rows
 * by keyId rather than by a separate id column, with UpdateData able to change the keyId itself.
 */
using ObsaTra.Model.Data;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class TapKeyFactory : SmartFactory
    {
        public TapKeyFactory()
        {
            sqlTableName = "TapKeys";
            sqlSelectText = "SELECT * FROM TapKeys";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            TapKey tapKey = new TapKey(moduleNr);

            tapKey.SetKey(new Key(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "KEYID"))));

            // A STARTKEYID of Int32.MinValue is taken as no start key and becomes null; UpdateData
            // and AddData turn a null start key, or one whose Id is Int32.MinValue, back into a
            // null parameter, so the absent case survives a round trip.
            int startKeyId = GetInt32FieldValue(sQLiteDataReader, "STARTKEYID");
            if (startKeyId != Int32.MinValue)
            {
                tapKey.SetStartKey(new Key(moduleNr, startKeyId));
            }
            else
            {
                tapKey.SetStartKey(null);
            }
            // The integer is cast straight to StartStopBehaviourEnum; C# accepts any int in such a
            // cast, so a stored value with no matching member passes through unchanged.
            tapKey.StartStopBehaviour = (StartStopBehaviourEnum)GetInt32FieldValue(sQLiteDataReader, "STARTSTOPBEHAVIOUR");

            return tapKey;
        }



        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;

            TapKey tapKey = (TapKey)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // keyId is both the WHERE key, taken from dbKey, and a SET column, taken from the
                // product: with dbKey 5 and tapKey.Key.Id 7, the row for key 5 becomes the row for
                // key 7.
                command.CommandText = "UPDATE TapKeys SET keyId=:newKeyId, startStopBehaviour=:startStopBehaviour, startKeyId=:startKeyId WHERE keyId=:keyId";

                command.Parameters.Add("newKeyId", DbType.Int32).Value = tapKey.Key.Id;
                command.Parameters.Add("keyId", DbType.Int32).Value = dbKey.Key1.KeyInt32;
                command.Parameters.Add("startStopBehaviour", DbType.Int32).Value = (int)tapKey.StartStopBehaviour;
                if (tapKey.StartKey != null && tapKey.StartKey.Id != Int32.MinValue)
                {
                    command.Parameters.Add("startKeyId", DbType.Int32).Value = tapKey.StartKey.Id;
                }
                else
                {
                    command.Parameters.Add("startKeyId", DbType.Int32).Value = null;
                }

                result = command.ExecuteNonQuery();
            }
            return result;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;

            TapKey tapKey = (TapKey)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "INSERT INTO TapKeys (keyId, startStopBehaviour, startKeyId) VALUES (:keyId, :startStopBehaviour, :startKeyId)";

                command.Parameters.Add("keyId", DbType.Int32).Value = tapKey.Key.Id;
                command.Parameters.Add("startStopBehaviour", DbType.Int32).Value = (int)tapKey.StartStopBehaviour;
                if (tapKey.StartKey != null && tapKey.StartKey.Id != Int32.MinValue)
                {
                    command.Parameters.Add("startKeyId", DbType.Int32).Value = (tapKey.StartKey.Id);
                }
                else
                {
                    command.Parameters.Add("startKeyId", DbType.Int32).Value = null;
                }

                result = command.ExecuteNonQuery();
            }
            // SetKey is called again with the key already held, after the command is disposed and
            // whatever the insert returned.
            tapKey.SetKey(tapKey.Key);

            return result;
        }

        /// <summary>
        /// Deletes by the product's current Key.Id, so after an UpdateData that changed the key the
        /// product must hold the new id.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;

            TapKey tapKey = (TapKey)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "DELETE FROM TapKeys WHERE keyId=:keyId";
                command.Parameters.Add("keyId", DbType.Int32).Value = tapKey.Key.Id;
                result = command.ExecuteNonQuery();
            }
            return result;
        }
    }
}
