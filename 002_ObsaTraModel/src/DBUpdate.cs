/*
 * Brings the SQLite configuration databases in the temp folder up to a newer schema version by
 * running SQL script files. Update(scriptPath, start, end) walks the ordered table from
 * GetVersionsList and, for every entry after the start version, runs that entry's scripts: first
 * the module script on every module database, then the global script on ConfigGlobal.sqlite
 * together with writing the new version into KeyValueStore, then an optional images script. The
 * Ensure helpers make single schema changes idempotent by checking for a table or column first.
 * UpdateSqlScript runs a given script file or text directly. Failures are logged through
 * LogWriter; the version path returns false, while the direct script paths rethrow.
 */
using ObsaTra.DataManager;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace ObsaTra.Model
{
    public class DBUpdate
    { 
        public List<string> GetAvalableUpdateVersions(int maxSupportedMainDBVersion)
        {
            List<string> avalableUpdateVersions = new List<string>();
            string actVersion = DataLoaderFactory.Instance.GetVersion(false);

            foreach (KeyValuePair<string, string> item in GetVersionsList())
            {
                // Wildcards become zeros and the check is a plain string comparison. For example,
                // current "45.1.0" against "46.0.0" gives -1, so "46.x.x" is offered, while
                // "45.x.x" becomes "45.0.0", compares lower and is left out; entries above the
                // caller's supported system version are skipped too.
                if(actVersion.CompareTo(item.Key.Replace("x.x","0.0")) == -1
                    && DBUtilities.GetSystemVersion(item.Key) <= maxSupportedMainDBVersion)
                {
                    avalableUpdateVersions.Add(item.Key);
                }
            }
            return avalableUpdateVersions;
        }

        /// <summary>
        /// Returns entries of sourceFolder, files and subfolders alike, whose name with underscores
        /// turned into dots maps to a supported system version; for example, "45_1_0" is read as
        /// "45.1.0".
        /// </summary>
        public List<string> GetAvalableDBFiles(string sourceFolder, int maxSupportedMainDBVersion)
        {
            List<string> avalableDBFiles = new List<string>();
            try
            {
                var dirs = Directory.GetFileSystemEntries(sourceFolder);

                // The loop runs backwards, so the result lists the entries in reverse of the order
                // GetFileSystemEntries returned them.
                for (int i = dirs.Length - 1; i >= 0; i--)
                {
                    if (DBUtilities.GetSystemVersion(Path.GetFileName(dirs[i]).Replace("_",".")) <= maxSupportedMainDBVersion)
                        avalableDBFiles.Add(dirs[i]);
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a missing folder, is logged and the list gathered so far
                // is returned.
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, e.Message);
            }
            return avalableDBFiles;
        }

        /// <summary>
        /// Returns the script file of the first table entry whose key matches the version, or an
        /// empty string when none matches.
        /// </summary>
        private string GetUpdateFile(string version)
        {
            string script = string.Empty;
            foreach (KeyValuePair<string, string> item in GetVersionsList())
            {
                if (VersionEqual(version, item.Key))
                {
                    return item.Value;
                }
            }
            return script;
        }

        internal bool Update(string scriptPath, string startVersion, string endVersion)
        {
            // Identical version strings need no update and count as success.
            if (startVersion.CompareTo(endVersion) == 0) return true;

            bool ok = true;
            string minimalVersion = "";
            bool found = false;
            bool foundtarget = false;

            foreach (KeyValuePair<string, string> item in GetVersionsList())
            {
                // The first table entry is kept only for the error message, as the oldest version
                // from which updating is possible.
                if (string.IsNullOrEmpty(minimalVersion)) minimalVersion = item.Key;
                if (VersionEqual(startVersion, item.Key)) found = true;
                if (VersionEqual(endVersion, item.Key)) foundtarget = true;
                // The entry that matches the start version is skipped, and each later entry
                // applies its own script, so entries sharing a script file run it again. For
                // example, start "26.1.0" and end "28.0.0": "27.x.x" runs script_1, "28.x.x" runs
                // script_2, then the loop stops.
                if (found && !VersionEqual(startVersion, item.Key))
                {
                    ok = ok && Update(scriptPath, item.Key);
                }
                if (!ok)
                {
                    LogWriter.Instance.Log(MessageType.ERROR, "Update für eine Version fehlgeschlagen. Abbruch des Update-Prozesses.");
                    return false;
                }
                // The target entry has just been applied, so the walk ends here. If the end
                // version matches no entry, every entry after the start is applied. If the end
                // entry comes before the start entry, the loop stops with nothing applied and
                // found still false.
                if (foundtarget) break;
            }
            // An unknown start version applies nothing, is logged and returns false.
            if (!found) LogWriter.Instance.Log(MessageType.ERROR, "Update fehlgeschlagen. Die Datenbank muss mindestens die Version " + minimalVersion + " haben.");
            return ok && found;
        }

        /// <summary>
        /// Applies one table entry: finds its global script in scriptPath and derives the sibling
        /// module and images script paths from it.
        /// </summary>
        private bool Update(string scriptPath, string newVersion)
        {
            bool ok = true;
            try
            {
                string scriptFile = GetUpdateFile(newVersion);
                LogWriter.Instance.Log(MessageType.INFO, $"Im Verzeichnis {scriptPath} wird nach der Datei {scriptFile} gesucht.");
                var upDateFile = Directory.GetFiles(scriptPath, scriptFile);
                if (upDateFile.Length == 0)
                {
                    string text = $"Kein Script {scriptFile} im Verzeichnis {scriptPath} gefunden.";
                    LogWriter.Instance.Log(MessageType.ERROR, text);
                    return false;
                }
                foreach (string item in upDateFile)
                {
                    // Only a file whose name equals the entry's script file exactly is processed.
                    if (Path.GetFileName(item).Equals(scriptFile))
                    {
                        string scriptGlobal = File.ReadAllText(item).Replace("`", "");
                        // The module script path comes from text replacement in the full path;
                        // when that file is missing, the module step receives null.
                        var tmp = item.Replace("ConfigGlobal_update", "ConfigModule_update");
                        var scriptModule = File.Exists(tmp) ? File.ReadAllText(tmp).Replace("`", "") : null;

                        LogWriter.Instance.Log(MessageType.INFO, "DBUpdate " + item);
                        LogWriter.Instance.Log(MessageType.INFO, "DBUpdate scriptGlobal: " + scriptGlobal);
                        LogWriter.Instance.Log(MessageType.INFO, "DBUpdate scriptModule: " + scriptModule);

                        // Modules are updated before the global database, so a module failure
                        // stops the entry before the version stored in ConfigGlobal is advanced.
                        ok = ok && UpdateModuleScript(scriptModule);
                        if (!ok)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR, "DBUpdate für ein Modul fehlgeschlagen. Abbruch des Update-Prozesses.");
                            return false;
                        }
                        else
                        {
                            LogWriter.Instance.Log(MessageType.INFO, "DBUpdate für alle Module abgeschlossen.");
                        }

                        ok = ok && UpdateGlobalScript(newVersion, scriptGlobal);
                        if (!ok)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR, "DBUpdate für Global fehlgeschlagen. Abbruch des Update-Prozesses.");
                            return false;
                        }
                        else
                        {
                            LogWriter.Instance.Log(MessageType.INFO, "DBUpdate Global abgeschlossen.");
                        }

                        // The images script is optional and its outcome is not checked, but an
                        // exception from it reaches the catch below and makes the result false.
                        var tmpImage = item.Replace("ConfigGlobal_update", "ConfigImages_update");
                        if (File.Exists(tmpImage))
                        {
                            string scriptImages = File.ReadAllText(tmpImage).Replace("`", "");
                            UpdateImagesScript(scriptImages);
                            LogWriter.Instance.Log(MessageType.INFO, "DBUpdate Images abgeschlossen.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler im Update-Prozess: " + e.Message);
                ok = false;
            }
            return ok;
        }

        private void UpdateImagesScript(string scriptImages)
        {
            // Runs the images script on ConfigImages.sqlite in the temp folder, opened under
            // module number 0.
            string sqliteFilePath = Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), "ConfigImages.sqlite");

            var sQLiteConnection = DBUtilities.OpenFinalizers(sqliteFilePath, 0).SQLiteConnection;
            LogWriter.Instance.Log(MessageType.INFO, "DBUpdate: " + scriptImages);
            using (SQLiteCommand cmd = new SQLiteCommand(sQLiteConnection))
            {
                cmd.CommandText = scriptImages;
                cmd.ExecuteNonQuery();
            }
            DBUtilities.CloseFinalizers(sQLiteConnection);
        }

        internal void VacuumConfigGlobal()
        {
            // Compacts ConfigGlobal.sqlite in the temp folder through DBUtilities.Vacuum, opening
            // and closing its own connection.
            string sqliteFilePath = Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), "ConfigGlobal.sqlite");

            var sQLiteConnection = DBUtilities.OpenFinalizers(sqliteFilePath, 0).SQLiteConnection;
            DBUtilities.Vacuum(sQLiteConnection);
            DBUtilities.CloseFinalizers(sQLiteConnection);
        }

        // Generic: ADD COLUMN when missing — no-op if present
        internal bool EnsureColumn(DbScope scope, string table, string column, string alterScript)
        {
            if (ColumnExists(scope, table, column))
                return true;
            // For the module scope, the existence check reads only the active module's file, while
            // RunScript applies the script to every module database.
            return RunScript(scope, alterScript);
        }

        // Generic: DROP COLUMN when present — no-op if absent
        internal bool EnsureColumnRemoved(DbScope scope, string table, string column, string alterScript)
        {
            if (!ColumnExists(scope, table, column))
                return true;
            return RunScript(scope, alterScript);
        }

        // Generic: CREATE TABLE when missing — no-op if present
        internal bool EnsureTable(DbScope scope, string table, string createScript)
        {
            if (TableExists(scope, table))
                return true;
            return RunScript(scope, createScript);
        }

        internal bool ColumnExists(DbScope scope, string table, string column)
            => DBUtilities.FieldExist(DbFileOf(scope), table, column, DbIdOf(scope), DataLoaderFactory.Instance.GetTempFolder());

        internal bool TableExists(DbScope scope, string table)
            => DBUtilities.TableExists(DbFileOf(scope), table, DbIdOf(scope), DataLoaderFactory.Instance.GetTempFolder());

        private bool RunScript(DbScope scope, string script)
        {
            // Global scripts run without touching the stored version, and module scripts run on
            // every module database. Only success is announced to the user, because failures were
            // already logged by the called method.
            bool ok = scope == DbScope.Global
                ? UpdateGlobalScript(script)
                : UpdateModuleScript(script);
            if (ok)
                LogWriter.Instance.LogUserNotification(MessageType.INFO, script + " wurde durchgeführt!");
            return ok;
        }

        /// <summary>
        /// Maps the scope to the database id and file name used by the existence checks.
        /// </summary>
        private static DbId DbIdOf(DbScope scope) => scope == DbScope.Global ? DbId.CONFIG_GLOBAL : DbId.CONFIG_MODULE;

        /// <summary>
        /// The module file name embeds the active module number; for example, module 3 gives
        /// "ConfigModule.3.sqlite".
        /// </summary>
        private static string DbFileOf(DbScope scope)
            => scope == DbScope.Global
                ? "ConfigGlobal.sqlite"
                : "ConfigModule.??.sqlite".Replace("??", DataLoaderFactory.Instance.GetActiveModuleNr().ToString());


        /// <summary>
        /// Runs a script on ConfigGlobal.sqlite without recording a version. The inner catch logs
        /// the SQL error and rethrows, the outer catch logs again and turns it into false, and the
        /// using block disposes the connection either way.
        /// </summary>
        private bool UpdateGlobalScript(string scriptGlobal)
        {
            // Verwenden Sie GetTempFolder, um den Pfad zur sqlite-Datei zu erhalten
            string sqliteFilePath = Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), "ConfigGlobal.sqlite");

            try
            {
                using (var sQLiteConnection = DBUtilities.OpenFinalizers(sqliteFilePath, 0).SQLiteConnection)
                {
                    LogWriter.Instance.Log(MessageType.INFO, "DBUpdate: " + scriptGlobal);

                    try
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(sQLiteConnection))
                        {
                            cmd.CommandText = scriptGlobal;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, "Fehler beim Ausführen des SQL-Befehls: " + ex.Message);
                        throw; // Re-throw die Ausnahme, um sie im äußeren Catch-Block zu behandeln
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler beim UpdateGlobalScript: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the entry's global script and then, on the same connection, stores newVersion under
        /// obsaTraVersion. An exception from the script skips the version write and returns false.
        /// </summary>
        private bool UpdateGlobalScript(string newVersion, string scriptGlobal)
        {
            bool ok = true;

            try
            {
                // Verwenden Sie GetTempFolder, um den Pfad zur sqlite-Datei zu erhalten
                string sqliteFilePath = Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), "ConfigGlobal.sqlite");

                using (var sQLiteConnection = DBUtilities.OpenFinalizers(sqliteFilePath, 0).SQLiteConnection)
                {
                    LogWriter.Instance.Log(MessageType.INFO, "DBUpdate: " + scriptGlobal);
                    using (SQLiteCommand cmd = new SQLiteCommand(sQLiteConnection))
                    {
                        cmd.CommandText = scriptGlobal;
                        cmd.ExecuteNonQuery();
                    }

                    UpdateKeyValueStore(sQLiteConnection, "obsaTraVersion", newVersion);
                }
            }
            catch (Exception e)
            {
                ok = false;
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler beim UpdateGlobalScript: " + e.Message);
            }

            return ok;
        }

        private void UpdateKeyValueStore(SQLiteConnection connection, string key, string value)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(connection))
            {
                // Builds and runs an update on the KeyValueStore table from the key and value
                // parameters.
                SqlCommandGenerator generator = new SqlCommandGenerator(cmd, "KeyValueStore", writeLog:false);
                generator.AddParameterString("key", key, true);
                generator.AddParameterString("value", value, false);
                generator.GetUpdateCommand().ExecuteNonQuery();
            }
        }

        private bool UpdateModuleScript(string scriptModule)
        {
            bool ok = true;
            // With no modules registered the step fails, so a version update cannot proceed
            // without module databases.
            if (DataLoaderFactory.Instance.GetModuls().Count == 0) return false;
            foreach (ObsaTraModule item in DataLoaderFactory.Instance.GetModuls())
            {
                LogWriter.Instance.Log(MessageType.INFO, "DBUpdate von " + item.FileName);
                // Each module database is opened with its own file name and module number.
                using (var sQLiteConnection = DBUtilities.OpenFinalizers(Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), item.FileName), item.Number).SQLiteConnection)
                {
                    try
                    {
                        LogWriter.Instance.Log(MessageType.INFO, "DBUpdate: "+ scriptModule);
                        using (SQLiteCommand cmd = new SQLiteCommand(sQLiteConnection))
                        {
                            cmd.CommandText = scriptModule;
                            cmd.ExecuteNonQuery();
                        }

                        continue;
                    }
                    catch (System.Exception e)
                    {
                        // A failing module is reported to the user and the remaining modules are
                        // still updated, but the overall result becomes false.
                        LogWriter.Instance.LogUserNotification(MessageType.ERROR_SERIOUS, "Fehler in Updatescript: " + e.Message);

                        ok = false;
                        continue;
                    }
                }
            }
            if (ok)
            {
                LogWriter.Instance.Log(MessageType.INFO, "Alle Updates erfolgreich abgeschlossen.");
            }
            else
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Einige Updates sind fehlgeschlagen.");
            }
            return ok;
        }

        internal void UpdateSqlScript(string updateScriptFileName)
        {
            try
            {
                // The file name decides the target: names containing "ConfigModule" run against
                // every module, otherwise names containing "ConfigGlobal" run against the global
                // database, and any other name does nothing. The module script is read once and
                // reused for each module.
                if (updateScriptFileName.Contains("ConfigModule"))
                {
                    //Modulspezifische Datenbank
                    ////Script von Datei einlesen
                    string script = File.ReadAllText(updateScriptFileName);

                    //Update für Alle Module durchführen
                    foreach (ObsaTraModule item in DataLoaderFactory.Instance.GetModuls())
                    {
                        string moduleFileName = item.FileName;
                        // Builds a new connection for each module, which UpdateSqlScript opens and
                        // closes.
                        SQLiteTaltanorConnection msscConn = new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DataLoaderFactory.Instance.GetTempFolder(), moduleFileName), item.Number);
                        UpdateSqlScript(script, msscConn.SQLiteConnection);
                        LogWriter.Instance.Log(MessageType.INFO, "DBUpdate aus " + updateScriptFileName + " abgeschlossen.");
                    }
                }
                else if(updateScriptFileName.Contains("ConfigGlobal"))
                {
                    //Script für die Globale Datenbank
                    SQLiteTaltanorConnection gsscConn = new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DataLoaderFactory.Instance.GetTempFolder(), "ConfigGlobal.sqlite"), 0);
                    ////Script von Datei einlesen
                    string script = File.ReadAllText(updateScriptFileName);
                    UpdateSqlScript(script, gsscConn.SQLiteConnection);
                    LogWriter.Instance.Log(MessageType.INFO, "DBUpdate aus " + updateScriptFileName + " abgeschlossen.");
                }
            }
            catch (Exception e)
            {
                // Errors are logged and rethrown, unlike in the version path, so the caller must
                // handle them.
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, e.ToString());
                throw;
            }
        }

        public void UpdateScriptConfigurator(string updateScriptFileName, string dataBaseFolder)
        {
            try
            {
                // Only names containing Configurator_update_script are run, against
                // Configurator.sqlite in dataBaseFolder rather than in the temp folder; any other
                // name is ignored.
                if (updateScriptFileName.Contains("Configurator_update_script"))
                {
                    SQLiteTaltanorConnection gsscConn = new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(dataBaseFolder, "Configurator.sqlite"), 0);
                    ////Script von Datei einlesen
                    string script = File.ReadAllText(updateScriptFileName);
                    UpdateSqlScript(script, gsscConn.SQLiteConnection);
                    LogWriter.Instance.Log(MessageType.INFO, "DBUpdate aus " + updateScriptFileName + " abgeschlossen.");
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Opens the given connection itself and closes it in finally whether the script succeeds
        /// or throws; errors are rethrown after logging.
        /// </summary>
        public void UpdateSqlScript(string sqliteScript, SQLiteConnection sQLiteConnection)
        {
            LogWriter.Instance.Log(MessageType.INFO, "DBUpdate Script:  " + sqliteScript);
            try
            {
                sQLiteConnection.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sQLiteConnection))
                {
                    cmd.CommandText = sqliteScript;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (System.Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, ex.ToString());
                throw;
            }
            finally
            {
                DBUtilities.CloseFinalizers(sQLiteConnection);
            }
        }

        /// <summary>
        /// Ordered oldest to newest, and Update relies on this order to apply entries in sequence.
        /// Each key matches by major number with x as a wildcard for the other two parts, several
        /// majors share one script file, and a new list is built on every call.
        /// </summary>
        internal List<KeyValuePair<string,string>> GetVersionsList()
        {
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string,string>("26.x.x","ConfigGlobal_update_script_1.sql"),
                new KeyValuePair<string,string>("27.x.x","ConfigGlobal_update_script_1.sql"),
                new KeyValuePair<string,string>("28.x.x","ConfigGlobal_update_script_2.sql"),
                new KeyValuePair<string,string>("29.x.x","ConfigGlobal_update_script_2.sql"),
                new KeyValuePair<string,string>("30.x.x","ConfigGlobal_update_script_2.sql"),
                new KeyValuePair<string,string>("31.x.x","ConfigGlobal_update_script_3.sql"),
                new KeyValuePair<string,string>("32.x.x","ConfigGlobal_update_script_4.sql"),
                new KeyValuePair<string,string>("40.x.x","ConfigGlobal_update_script_5.sql"),
                new KeyValuePair<string,string>("41.x.x","ConfigGlobal_update_script_6.sql"),
                new KeyValuePair<string,string>("42.x.x","ConfigGlobal_update_script_7.sql"),
                new KeyValuePair<string,string>("43.x.x","ConfigGlobal_update_script_8.sql"),
                new KeyValuePair<string,string>("44.x.x","ConfigGlobal_update_script_9.sql"),
                new KeyValuePair<string,string>("45.x.x","ConfigGlobal_update_script_10.sql"),
                new KeyValuePair<string,string>("46.x.x","ConfigGlobal_update_script_11.sql"),
                new KeyValuePair<string,string>("47.x.x","ConfigGlobal_update_script_12.sql"),
                new KeyValuePair<string,string>("48.x.x","ConfigGlobal_update_script_13.sql"),
                new KeyValuePair<string,string>("49.x.x","ConfigGlobal_update_script_14.sql"),
                new KeyValuePair<string,string>("50.x.x","ConfigGlobal_update_script_15.sql"),
                new KeyValuePair<string,string>("51.x.x","ConfigGlobal_update_script_16.sql"),
                new KeyValuePair<string,string>("52.x.x","ConfigGlobal_update_script_17.sql"),
                new KeyValuePair<string,string>("60.x.x","ConfigGlobal_update_script_18.sql"),
                new KeyValuePair<string,string>("61.x.x","ConfigGlobal_update_script_19.sql"),
                new KeyValuePair<string,string>("62.x.x","ConfigGlobal_update_script_20.sql"),
                new KeyValuePair<string,string>("63.x.x","ConfigGlobal_update_script_21.sql"),
                new KeyValuePair<string,string>("64.x.x","ConfigGlobal_update_script_22.sql"),
                new KeyValuePair<string,string>("65.x.x","ConfigGlobal_update_script_23.sql"),
                new KeyValuePair<string,string>("66.x.x","ConfigGlobal_update_script_24.sql")
            };
        }

        /// <summary>
        /// Major parts must match exactly, while the second and third parts of compareStr match
        /// anything when they are x and must otherwise equal the source's. Wildcards count only in
        /// compareStr; for example, "45.2.1" against "45.x.x" is true and against "46.x.x" false.
        /// </summary>
        private bool VersionEqual(string sourceStr, string compareStr)
        {
            if (!GetMajorVersion(compareStr).Equals(GetMajorVersion(sourceStr)))
            {
                return false;
            }

            if (!GetSpecialVersion(compareStr).Equals("x") && !GetSpecialVersion(compareStr).Equals(GetSpecialVersion(sourceStr)))
            {
                return false;
            }

            if (!GetMinorVersion(compareStr).Equals("x") && !GetMinorVersion(compareStr).Equals(GetMinorVersion(sourceStr)))
            {
                return false;
            }

            return true;
        }

        private string GetMajorVersion(string version)
        {
            string[] stringArray = version.Split('.');
            if (stringArray.Length >= 0)
            {
                return stringArray[0];
            }
            else
            {
                return "?";
            }
        }

        /// <summary>
        /// A missing part comes back as "?", so a source such as "45" still matches "45.x.x"
        /// through the wildcards.
        /// </summary>
        private string GetSpecialVersion(string version)
        {
            string[] stringArray = version.Split('.');
            if (stringArray.Length > 1)
            {
                return stringArray[1];
            }
            else
            {
                return "?";
            }
        }

        private string GetMinorVersion(string version)
        {
            string[] stringArray = version.Split('.');
            if (stringArray.Length > 2)
            {
                return stringArray[2];
            }
            else
            {
                return "?";
            }
        }

    }
}
