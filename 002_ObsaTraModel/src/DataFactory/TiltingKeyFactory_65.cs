/*
 * Reads and writes the TiltingKeys table, whose rows tie a key id to a tilting station along with
 * deactivation and descent settings. Rows are identified by keyId rather than a generated id.
 * After a successful update or insert, both write methods copy Key.Id into the object's DBKey,
 * which keeps the in-memory key equal to the stored one.
 */
using ObsaTra.Model.Data;
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class TiltingKeyFactory_65 : TiltingKeyFactory
    {
        public TiltingKeyFactory_65()
        {
            this.sqlTableName = "TiltingKeys";
            this.sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        /// <summary>
        /// Builds the object around KEYID, which serves both as its own key and as a new Key. Key
        /// and TiltingStation are constructed from their ids alone, not loaded with their other
        /// data.
        /// </summary>
        protected override SmartProduct NewSmartProduct(
          short moduleNr,
          SQLiteDataReader sQLiteDataReader)
        {
            return (SmartProduct)new TiltingKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "KEYID"))
            {
                Key = new ObsaTra.Model.Data.Key(moduleNr, GetInt32FieldValue(sQLiteDataReader, "KEYID")),
                TiltingStation = new TiltingStation(moduleNr, GetInt32FieldValue(sQLiteDataReader, "STATIONID")),
                DeactivationMl = GetInt32FieldValue(sQLiteDataReader, "DEACTIVATIONML"),
                DescentPauseMs = GetInt32FieldValue(sQLiteDataReader, "DescentPauseMs"),
                DescentTimeMs = GetInt32FieldValue(sQLiteDataReader, "DescentTimeMs")
            };
        }

        /// <summary>
        /// Matches the row on dbKey, like the base class, so a changed Key.Id is written into the
        /// stored row; adds the descent timings.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int num = -1;
            TiltingKey tiltingKey = (TiltingKey)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, this.sqlTableName, false);
                // For example, a dbKey of 5 with Key.Id 8 matches the row whose keyId is 5 and
                // sets that keyId to 8.
                sqlCommandGenerator.AddParameterInt32("keyId", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("keyId", new int?(tiltingKey.Key.Id));
                sqlCommandGenerator.AddParameterInt32("stationId", new int?(tiltingKey.TiltingStation.Id));
                sqlCommandGenerator.AddParameterInt32("deactivationMl", DBUtilities.GetIntOrNull(tiltingKey.DeactivationMl));
                sqlCommandGenerator.AddParameterInt32("descentPauseMs", tiltingKey.DescentPauseMs);
                sqlCommandGenerator.AddParameterInt32("descentTimeMs", tiltingKey.DescentTimeMs);
                num = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
                // The key is synced only when exactly one row changed. With 0 rows the DBKey keeps
                // its old value, staying 5 in the example above.
                if (num == 1)
                {
                    tiltingKey.ModuleNr = tiltingKey.ModuleNr;
                    // Without this, DBKey would still hold 5 while the stored row holds 8.
                    tiltingKey.DBKey.Key1.KeyInt32 = tiltingKey.Key.Id;
                }
            }
            return num;
        }

        /// <summary>
        /// Inserts a row keyed by the caller's Key.Id, so no id lookup follows. When one row is
        /// inserted, DBKey takes that Key.Id.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int num = -1;
            TiltingKey tiltingKey = (TiltingKey)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "INSERT INTO " + this.sqlTableName + " (keyId, stationId, deactivationMl, descentPauseMs, descentTimeMs) VALUES (:keyId, :stationId, :deactivationMl, :descentPauseMs, :descentTimeMs)";
                command.Parameters.Add("keyId", System.Data.DbType.Int32).Value = tiltingKey.Key.Id;
                command.Parameters.Add("stationId", System.Data.DbType.Int32).Value = tiltingKey.TiltingStation.Id;
                command.Parameters.Add("deactivationMl", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(tiltingKey.DeactivationMl);
                command.Parameters.Add("descentPauseMs", System.Data.DbType.Int32).Value = tiltingKey.DescentPauseMs;
                command.Parameters.Add("descentTimeMs", System.Data.DbType.Int32).Value = tiltingKey.DescentTimeMs;
                num = command.ExecuteNonQuery();
                if (num == 1)
                {
                    tiltingKey.ModuleNr = tiltingKey.ModuleNr;
                    tiltingKey.DBKey.Key1.KeyInt32 = tiltingKey.Key.Id;
                }
            }
            return num;
        }
    }
}
