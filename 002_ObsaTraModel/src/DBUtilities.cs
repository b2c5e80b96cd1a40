using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ObsaTra.DataManager;

namespace ObsaTra.Model
{
    /// <summary>
    /// Helpers around the SQLite module files: connection strings and file names, reading fields
    /// of a reader, the placeholders for "no value" (int.MinValue, double.MinValue, an empty key)
    /// and their mapping to NULL, key comparison and version strings such as "46.0.10".
    /// </summary>
    public static class DBUtilities
    {
        #region connections and files

        /// <summary>
        /// File name of a database in the module folder; a module database takes its given name.
        /// </summary>
        internal static string GetDatabaseFileName(DbId dbId, string moduleFileName)
        {
            switch (dbId)
            {
                case DbId.CONFIG_MODULE: return moduleFileName;
                case DbId.CONFIG_GLOBAL: return "ConfigGlobal.sqlite";
                case DbId.CONFIG_IMAGES: return "ConfigImages.sqlite";
                case DbId.SYSTEM_JOURNAL: return "SystemJournal.sqlite";
                case DbId.TRANSACTION_JOURNAL: return "TransactionJournal.sqlite";
                case DbId.CONFIGURATOR: return "Configurator.sqlite";
                default: return moduleFileName;
            }
        }

        public static string CrtConnectionString(string folder, string fileName)
        {
            return new SQLiteConnectionStringBuilder { DataSource = Path.Combine(folder ?? string.Empty, fileName ?? string.Empty) }.ConnectionString;
        }

        public static string CrtConnectionString(DbId dbId, string folder, string moduleFileName = null)
        {
            return CrtConnectionString(folder, GetDatabaseFileName(dbId, moduleFileName));
        }

        /// <summary>
        /// File name of a module database, e.g. "ConfigModule.3.sqlite".
        /// </summary>
        public static string GetModuleName(short moduleNr)
        {
            return "ConfigModule.??.sqlite".Replace("??", moduleNr.ToString());
        }

        /// <summary>
        /// Opens a connection on the file; CloseFinalizers closes it and lets SQLite release the file.
        /// </summary>
        public static SQLiteTaltanorConnection OpenFinalizers(string filePath, short moduleNr = 0)
        {
            SQLiteTaltanorConnection connection = new SQLiteTaltanorConnection(new SQLiteConnectionStringBuilder { DataSource = filePath }.ConnectionString, moduleNr);
            connection.Open();
            return connection;
        }

        public static void CloseFinalizers(SQLiteConnection sQLiteConnection)
        {
            sQLiteConnection?.Close();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public static void Vacuum(SQLiteConnection sQLiteConnection)
        {
            using (SQLiteCommand command = new SQLiteCommand("VACUUM", sQLiteConnection))
            {
                command.ExecuteNonQuery();
            }
        }

        public static bool TableExists(string databaseName, string tableName, DbId dbId, string folder)
        {
            string path = Path.Combine(folder ?? string.Empty, GetDatabaseFileName(dbId, databaseName));
            if (!File.Exists(path)) return false;
            using (SQLiteConnection connection = new SQLiteConnection(CrtConnectionString(dbId, folder, databaseName)))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=:name", connection))
                {
                    command.Parameters.Add("name", DbType.String).Value = tableName;
                    bool exists = Convert.ToInt64(command.ExecuteScalar()) > 0;
                    connection.Close();
                    return exists;
                }
            }
        }

        public static bool FieldExist(string databaseName, string tableName, string fieldName, DbId dbId, string folder)
        {
            if (!TableExists(databaseName, tableName, dbId, folder)) return false;
            using (SQLiteConnection connection = new SQLiteConnection(CrtConnectionString(dbId, folder, databaseName)))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM pragma_table_info(:table) WHERE name=:name COLLATE NOCASE", connection))
                {
                    command.Parameters.Add("table", DbType.String).Value = tableName;
                    command.Parameters.Add("name", DbType.String).Value = fieldName;
                    bool exists = Convert.ToInt64(command.ExecuteScalar()) > 0;
                    connection.Close();
                    return exists;
                }
            }
        }

        /// <summary>
        /// Runs the repair SQL of an error entry on the given connection, else on one opened from
        /// its connection string, and marks the entry fixed.
        /// </summary>
        public static void PerformErrorAndSolution(TaltanorErrorAndSolution errorAndSolution, SQLiteConnection sQLiteConnection = null)
        {
            LogWriter.Instance.Log(MessageType.INFO, "Fehlerbehebung: " + errorAndSolution.SqlString);
            if (sQLiteConnection != null)
            {
                using (SQLiteCommand command = new SQLiteCommand(errorAndSolution.SqlString, sQLiteConnection))
                {
                    command.ExecuteNonQuery();
                }
            }
            else
            {
                using (SQLiteConnection connection = new SQLiteConnection(errorAndSolution.SqlConnection))
                {
                    connection.Open();
                    using (SQLiteCommand command = new SQLiteCommand(errorAndSolution.SqlString, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                    connection.Close();
                }
            }
            errorAndSolution.Isfixed = true;
        }

        #endregion

        #region versions

        /// <summary>
        /// The highest database version this program reads: the newest versioned DataLoader.
        /// </summary>
        public static int GetMaxSupportedMainDBVersion()
        {
            return DataLoaderFactory.DataLoaderMap.Keys.Max();
        }

        /// <summary>
        /// The main version, the number before the first dot ("46.0.10" gives 46); int.MinValue
        /// where there is none.
        /// </summary>
        public static int GetSystemVersion(string version)
        {
            if (string.IsNullOrEmpty(version)) return int.MinValue;
            return int.TryParse(version.Split('.')[0].Trim(), out int result) ? result : int.MinValue;
        }

        /// <summary>
        /// The third number of the version ("48.0.9" gives 9), else the fallback.
        /// </summary>
        public static int GetMinorVersion(string version, int fallback)
        {
            if (string.IsNullOrEmpty(version)) return fallback;
            string[] parts = version.Split('.');
            if (parts.Length < 3) return fallback;
            return int.TryParse(parts[2].Trim(), out int result) ? result : fallback;
        }

        /// <summary>
        /// Compares two versions number by number; a missing or unreadable part counts as 0.
        /// </summary>
        public static int CompareVersion(string version1, string version2)
        {
            string[] parts1 = (version1 ?? string.Empty).Split('.');
            string[] parts2 = (version2 ?? string.Empty).Split('.');
            for (int i = 0; i < Math.Max(parts1.Length, parts2.Length); i++)
            {
                int value1 = i < parts1.Length && int.TryParse(parts1[i], out int v1) ? v1 : 0;
                int value2 = i < parts2.Length && int.TryParse(parts2[i], out int v2) ? v2 : 0;
                if (value1 != value2) return value1.CompareTo(value2);
            }
            return 0;
        }

        #endregion

        #region time

        public static long ToUnixTimeUTC(this DateTime dateTime)
        {
            return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
        }

        public static DateTime FromUnixTimeUTC(long unixTime)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTime).UtcDateTime;
        }

        #endregion

        #region reading fields (a missing column or NULL gives the "no value" placeholder)

        private static bool NoValue(SQLiteDataReader reader, int index)
        {
            return index < 0 || reader.IsDBNull(index);
        }

        public static short GetInt16FieldValue(SQLiteDataReader reader, int index)
        {
            return NoValue(reader, index) ? short.MinValue : Convert.ToInt16(reader.GetValue(index));
        }

        public static int GetInt32FieldValue(SQLiteDataReader reader, int index)
        {
            return NoValue(reader, index) ? int.MinValue : Convert.ToInt32(reader.GetValue(index));
        }

        public static long GetInt64FieldValue(SQLiteDataReader reader, int index)
        {
            return NoValue(reader, index) ? long.MinValue : Convert.ToInt64(reader.GetValue(index));
        }

        public static double GetDoubleFieldValue(SQLiteDataReader reader, int index)
        {
            return NoValue(reader, index) ? double.MinValue : Convert.ToDouble(reader.GetValue(index));
        }

        public static string GetStringFieldValue(SQLiteDataReader reader, int index)
        {
            return NoValue(reader, index) ? null : Convert.ToString(reader.GetValue(index));
        }

        public static bool GetBooleanFieldValue(SQLiteDataReader reader, int index)
        {
            return !NoValue(reader, index) && Convert.ToBoolean(reader.GetValue(index));
        }

        public static DateTime GetDateTimeFieldValue(SQLiteDataReader reader, int index)
        {
            if (NoValue(reader, index)) return DateTime.MinValue;
            object value = reader.GetValue(index);
            if (value is long || value is int) return FromUnixTimeUTC(Convert.ToInt64(value));
            return Convert.ToDateTime(value);
        }

        #endregion

        #region parameters (the "no value" placeholder is written as NULL)

        public static int? GetIntOrNull(int value)
        {
            return value == int.MinValue ? null : value;
        }

        public static double? GetDoubleOrNull(double value)
        {
            return value == double.MinValue ? null : value;
        }

        /// <summary>
        /// The id of a referenced product, or NULL where there is none.
        /// </summary>
        public static int? GetIntOrNullKey1(SmartProduct smartProduct)
        {
            if (smartProduct == null || smartProduct.DBKey == null) return null;
            return GetIntOrNull(smartProduct.DBKey.Key1.KeyInt32);
        }

        #endregion

        #region keys

        public static bool IsNullOrEmpty(DBKey dBKey)
        {
            return dBKey == null || dBKey.IsEmpty;
        }

        /// <summary>
        /// A key of the module whose first element is the id; int.MinValue (NULL) leaves it empty.
        /// </summary>
        public static DBKey CreateDbKeyNullable(short moduleNr, int id)
        {
            return new DBKey(moduleNr, id);
        }

        /// <summary>
        /// A placeholder product of the type that holds only its key, to be replaced by the loaded
        /// one; an empty key gives null.
        /// </summary>
        public static SmartProduct CreateSmartProduct(DBKey dBKey, Type type)
        {
            if (IsNullOrEmpty(dBKey)) return null;
            return (SmartProduct)Activator.CreateInstance(type, dBKey);
        }

        /// <summary>
        /// Two references are equal when both are null or their keys are equal.
        /// </summary>
        public static bool DBKeyEquals(SmartProduct smartProduct1, SmartProduct smartProduct2)
        {
            if (smartProduct1 == null || smartProduct2 == null) return smartProduct1 == null && smartProduct2 == null;
            if (smartProduct1.DBKey == null) return smartProduct2.DBKey == null;
            return smartProduct1.DBKey.Equals(smartProduct2.DBKey);
        }

        public static int GetHashCodeDBKey(SmartProduct smartProduct)
        {
            return smartProduct?.DBKey == null ? 0 : smartProduct.DBKey.GetHashCode();
        }

        #endregion

        /// <summary>
        /// Lists the public properties whose values differ between the two objects as
        /// "Name: old -> new"; with compact set, the pairs are joined on one line.
        /// </summary>
        public static string DeltaString(object oldObject, object newObject, bool compact = false)
        {
            if (oldObject == null || newObject == null)
            {
                return oldObject == newObject ? string.Empty : (oldObject == null ? "neu" : "gelöscht");
            }
            List<string> deltas = new List<string>();
            foreach (PropertyInfo property in newObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length != 0 || !property.CanRead) continue;
                PropertyInfo oldProperty = oldObject.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                if (oldProperty == null || oldProperty.GetIndexParameters().Length != 0) continue;
                object oldValue = oldProperty.GetValue(oldObject);
                object newValue = property.GetValue(newObject);
                if (oldValue is SmartProduct || newValue is SmartProduct)
                {
                    if (DBKeyEquals(oldValue as SmartProduct, newValue as SmartProduct)) continue;
                }
                else if (Equals(oldValue, newValue) || oldValue is System.Collections.ICollection || newValue is System.Collections.ICollection)
                {
                    continue;
                }
                deltas.Add(property.Name + ": " + (oldValue ?? "") + " -> " + (newValue ?? ""));
            }
            return string.Join(compact ? ", " : Environment.NewLine, deltas);
        }
    }
}
