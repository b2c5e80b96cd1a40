/*
 * Repairs the SQLite configuration databases before they are loaded. The two global passes each
 * open the global configuration database and collect module numbers from one of two sources: the
 * CanDomains table, or the Eeprom keys of the KeyValueStore. When a module's database file is
 * missing from the loader's temp folder, they delete that module's rows. FixModule works on one
 * module database: it normalizes a boolean column and, when key ids at or above the threshold
 * exist, folds them below it in every table that refers to keys and resets the AUTOINCREMENT
 * counters. Each pass opens and closes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

using ObsaTra.DataManager;
using ObsaTra.Model;



namespace ObsaTra
{
    public class DBCheckBeforeLoading
    {
        /// <summary>
        /// Key ids at or above this value are folded back with id % KeyIdChangeTreshold, so 1000042
        /// becomes 42; the same constant drives the detection query in FixModule and every UPDATE
        /// in FixKeyId.
        /// </summary>
        private const int KeyIdChangeTreshold = 1000000;

        //nur hier absolut zu verwenden
        internal static void FixMissingDomainModules(string configFilePath)
        {
            // This one connection is opened here and handed to every helper in the loop, and it is
            // closed only after the loop ends.
            SQLiteConnection sQLiteConnectionGlobalTm = new SQLiteConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_GLOBAL, configFilePath, null));
            sQLiteConnectionGlobalTm.Open();

            // GetModulesOfDomains reads every row into a list first, so the deletions below do not
            // change the set being iterated; a module id listed twice is checked twice.
            foreach (int dbModuleId in GetModulesOfDomains(sQLiteConnectionGlobalTm))
            {
                // Module ids are read as integers but the module-name helper and the log text work
                // with a short.
                short moduleId = (short)dbModuleId;

                // A module counts as missing when no file with its module name exists in the temp
                // folder; only then are its entries removed.
                if (!File.Exists(Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), DBUtilities.GetModuleName(moduleId))))
                {
                    LogWriter.Instance.Log(MessageType.WARNING, Ausgabetexte.RemoveMissingDomainModule.Replace("{0}", moduleId.ToString()));
                    // Both the CanDomains rows and all GlobalLocks rows of the module are deleted,
                    // so no lock stays behind for a module without a domain entry.
                    RemoveModuleEntry(sQLiteConnectionGlobalTm, moduleId);
                    RemoveGlobalLocks(sQLiteConnectionGlobalTm, moduleId);
                }
            }
            sQLiteConnectionGlobalTm.Close();
        }

        //nur hier absolut zu verwenden
        internal static void FixMissingModulesKeyValueStore(string configFilePath)
        {
            SQLiteConnection sQLiteConnectionGlobalTm = new SQLiteConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_GLOBAL, configFilePath, null));
            sQLiteConnectionGlobalTm.Open();

            // Module numbers come from keys of the form Eeprom:<number>:ConnectionMode; keys whose
            // middle part is not a number never reach this loop.
            foreach (int dbModuleId in GetModulesOfKeyValueStore(sQLiteConnectionGlobalTm))
            {
                short moduleId = (short)dbModuleId;
                if (!File.Exists(Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), DBUtilities.GetModuleName(moduleId))))
                {
                    // Removes every KeyValueStore key of the missing module, not only its
                    // ConnectionMode key; the warning is logged inside FixKeyValueStore.
                    FixKeyValueStore(sQLiteConnectionGlobalTm, moduleId);
                }
            }
            sQLiteConnectionGlobalTm.Close();
        }

        //nur hier absolut zu verwenden
        internal static void FixModule(string configFilePath, string configModuleFileName)
        {

            LogWriter.Instance.Log(MessageType.INFO, " SQL#s für Korrekturen der Datenbank ausführen...");

            try
            {
                SQLiteConnection connection = new SQLiteConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_MODULE, configFilePath, configModuleFileName));
                connection.Open();

                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    // Rows whose canManualTerminated holds the text false are rewritten to the
                    // integer 0; rows with any other value are left as they are.
                    command.CommandText = "UPDATE CanNodes SET canManualTerminated=0 WHERE canManualTerminated=\"false\"";
                    LogWriter.Instance.Log(MessageType.INFO, command.CommandText);
                    int countRows = command.ExecuteNonQuery();
                    LogWriter.Instance.Log(MessageType.INFO, "UPDATE CanNodes wurde für " + countRows.ToString() + " durchgeführt.");

                    // Counting first means FixKeyId, with its user notifications and table
                    // rewrites, runs only for databases that really contain a key id of 1000000 or
                    // more; COUNT returns a 64-bit value, hence Convert.ToInt32.
                    command.CommandText = "SELECT COUNT(*) FROM Keys WHERE id >= " + KeyIdChangeTreshold;
                    int hasHighKeyIds = Convert.ToInt32(command.ExecuteScalar());
                    if (hasHighKeyIds > 0)
                    {
                        FixKeyId(connection);
                    }
                }
                connection.Close();
            }
            catch (Exception ex)
            {
                // Any failure, including a missing table or an error inside FixKeyId, is reported
                // to the user as a serious error instead of being thrown; statements already
                // executed stay applied because no transaction wraps them.
                LogWriter.Instance.LogUserNotification(MessageType.ERROR_SERIOUS, " Error at FixModule " + ex.Message);
            }
            // This runs whether or not an exception was caught, so finalizers of SQLite objects
            // that are no longer referenced have run before the method returns. One such object is
            // a connection whose Close was skipped by an exception.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Folds all key ids of the open module connection below KeyIdChangeTreshold. The same
        /// modulo is applied to every column that refers to a key id, so references keep pointing
        /// at the same key: a Keys row 1000042 and a TapKeys.keyId of 1000042 both become 42. Only
        /// values at or above the threshold are touched.
        /// </summary>
        private static void FixKeyId(SQLiteConnection connection)
        {
            LogWriter.Instance.LogUserNotification(MessageType.WARNING, "Die Datenbank wird nun überarbeitet, da sie Keys enthält, welche größer als 1.000.000 sind.");

            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                command.CommandText = "UPDATE Keys SET id = id % " + KeyIdChangeTreshold + " WHERE id >= " + KeyIdChangeTreshold;
                LogWriter.Instance.Log(MessageType.INFO, command.CommandText);
                command.ExecuteNonQuery();

                command.CommandText = "UPDATE DedicatedArticles SET keyId = keyId % " + KeyIdChangeTreshold + " WHERE keyId >= " + KeyIdChangeTreshold;
                LogWriter.Instance.Log(MessageType.INFO, command.CommandText);
                command.ExecuteNonQuery();

                command.CommandText = "UPDATE TapKeys SET keyId = keyId % " + KeyIdChangeTreshold + " WHERE keyId >= " + KeyIdChangeTreshold;
                LogWriter.Instance.Log(MessageType.INFO, command.CommandText);
                command.ExecuteNonQuery();
                command.CommandText = "UPDATE TapKeys SET startKeyId = StartKeyId % " + KeyIdChangeTreshold + " WHERE StartKeyId >= " + KeyIdChangeTreshold;
                LogWriter.Instance.Log(MessageType.INFO, command.CommandText);
                command.ExecuteNonQuery();

                command.CommandText = "UPDATE AdditionalValidArticles SET keyId = keyId % " + KeyIdChangeTreshold + " WHERE keyId >= " + KeyIdChangeTreshold;
                LogWriter.Instance.Log(MessageType.INFO, command.CommandText);
                command.ExecuteNonQuery();
                //relevante Sequal Felder 
                command.CommandText = "UPDATE ContainerScalePools SET billableKeyId = billableKeyId % " + KeyIdChangeTreshold + " WHERE billableKeyId >= " + KeyIdChangeTreshold;
                LogWriter.Instance.Log(MessageType.INFO, command.CommandText);
                command.ExecuteNonQuery();

                command.CommandText = "UPDATE TapPools SET billableKeyId = billableKeyId % " + KeyIdChangeTreshold + " WHERE billableKeyId >= " + KeyIdChangeTreshold;
                LogWriter.Instance.Log(MessageType.INFO, command.CommandText);
                command.ExecuteNonQuery();

                command.CommandText = "UPDATE MixSequences SET keyId = keyId % " + KeyIdChangeTreshold + " WHERE keyId >= " + KeyIdChangeTreshold;
                LogWriter.Instance.Log(MessageType.INFO, command.CommandText);
                command.ExecuteNonQuery();
                //Ende relevante Sequal Felder 
                command.CommandText = "SELECT MAX(id) AS highest_id FROM Keys";
                LogWriter.Instance.Log(MessageType.INFO, command.CommandText);
                // Keys is not empty here, since FixKeyId only runs after the count found rows, so
                // MAX(id) is never NULL.
                int maxKeysId1 = Convert.ToInt32(command.ExecuteScalar());
                // Setting the Keys entry of sqlite_sequence, SQLite's AUTOINCREMENT counter, to
                // the new maximum makes inserts continue right after it: with a highest remaining
                // id of 1500 the next key gets 1501 instead of an id above 1000000.
                command.CommandText = "UPDATE sqlite_sequence SET seq = " + maxKeysId1 + " WHERE name = 'Keys'";
                LogWriter.Instance.Log(MessageType.INFO, command.CommandText);
                command.ExecuteNonQuery();

                command.CommandText = "SELECT MAX(keyId) AS highest_id FROM TapKeys";
                LogWriter.Instance.Log(MessageType.INFO, command.CommandText);
                object maxKeysId2Result = command.ExecuteScalar();
                // TapKeys may be empty; MAX then yields NULL, which arrives as DBNull, and the
                // counter is set to 0.
                int maxKeysId2 = maxKeysId2Result is DBNull ? 0 : Convert.ToInt32(maxKeysId2Result);
                command.CommandText = "UPDATE sqlite_sequence SET seq = " + maxKeysId2 + " WHERE name = 'TapKeys'";
                LogWriter.Instance.Log(MessageType.INFO, command.CommandText);
                command.ExecuteNonQuery();

            }
            // Only the module database of this connection has been rewritten; the other module
            // databases change only when FixModule runs for them.
            LogWriter.Instance.LogUserNotification(MessageType.INFO, "Überarbeitung Abgeschlossen! " + Environment.NewLine + Environment.NewLine + "Wechseln Sie bitte auch in die anderen Module, damit auch dort - wenn nötig - die Überarbeitung erfolgt.");
        }

        #region Missing Modules
        /// <summary>
        /// Collects the moduleId of every CanDomains row, duplicates included, into a list that is
        /// complete before the caller deletes anything.
        /// </summary>
        private static List<int> GetModulesOfDomains(SQLiteConnection sQLiteConnectionGlobalTm)
        {
            List<int> dbModulIds = new List<int>();
            using (SQLiteCommand command = new SQLiteCommand(sQLiteConnectionGlobalTm))
            {
                command.CommandText = "SELECT moduleId FROM CanDomains";

                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    dbModulIds.Add(DBUtilities.GetInt32FieldValue(reader, 0));
                }
            }

            return dbModulIds;
        }

        private static List<int> GetModulesOfKeyValueStore(SQLiteConnection sQLiteConnectionGlobalTmp)
        {
            List<int> dbModulIds = new List<int>();
            using (SQLiteCommand command = new SQLiteCommand(sQLiteConnectionGlobalTmp))
            {
                // LIKE treats % as any run of characters, and SQLite's LIKE ignores ASCII case
                // while the Replace calls below do not, so a key in other casing keeps its text
                // and then fails to parse.
                command.CommandText = "SELECT key FROM KeyValueStore Where  key LIKE :searchString";
                command.Parameters.Add("searchString", DbType.String).Value = "Eeprom:%:ConnectionMode";

                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    string keyString = DBUtilities.GetStringFieldValue(reader, 0);
                    // For example, Eeprom:12:ConnectionMode becomes 12.
                    keyString = keyString.Replace("Eeprom:", "").Replace(":ConnectionMode", "");
                    try
                    {
                        // A middle part that is not a valid integer makes Convert.ToInt32 throw;
                        // that key is skipped without a log entry.
                        dbModulIds.Add(Convert.ToInt32(keyString));
                    }
                    catch (Exception)
                    {
                        //wir machen nichts!
                    }
                }
            }

            return dbModulIds;
        }

        private static void RemoveModuleEntry(SQLiteConnection sQLiteConnectionGlobalTmp, int moduleId)
        {
            using (SQLiteCommand command = new SQLiteCommand(sQLiteConnectionGlobalTmp))
            {
                command.CommandText = "DELETE FROM CanDomains WHERE moduleId=:moduleId";
                // The id is bound as a parameter, and all CanDomains rows of the module are
                // deleted, not just one.
                command.Parameters.Add("moduleId", DbType.Int32).Value = moduleId;
                command.ExecuteNonQuery();
            }
        }

        private static void RemoveGlobalLocks(SQLiteConnection sQLiteConnectionGlobalTmp, int moduleId)
        {
            using (SQLiteCommand command = new SQLiteCommand(sQLiteConnectionGlobalTmp))
            {
                command.CommandText = "DELETE FROM GlobalLocks WHERE moduleId=:moduleId";
                command.Parameters.Add("moduleId", DbType.Int32).Value = moduleId;
                command.ExecuteNonQuery();
            }
        }

        private static void FixKeyValueStore(SQLiteConnection sQLiteConnectionGlobalTmp, int moduleId)
        {
            LogWriter.Instance.Log(MessageType.WARNING, "Das Modul mit der Nummer " + moduleId + " existiert nicht mehr und wird aus der KeyValueStore entfernt!");

            using (SQLiteCommand command = new SQLiteCommand(sQLiteConnectionGlobalTmp))
            {
                command.CommandText = "DELETE FROM KeyValueStore WHERE key LIKE :searchString";
                // The trailing colon limits the match to this module: for moduleId 12 the pattern
                // %Eeprom:12:% matches Eeprom:12:ConnectionMode but not Eeprom:123:ConnectionMode.
                // The leading % also matches keys that have any text before Eeprom.
                command.Parameters.Add("searchString", DbType.String).Value = "%Eeprom:" + moduleId + ":%";
                command.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
