/*
 * Serves as the base for factories that turn SQLite rows into SmartProduct objects. LoadData runs
 * sqlSelectText on one or several module connections, and the subclass's NewSmartProduct builds a
 * product from each row. The product is handed to SmartProductCtl, and log messages collected
 * while building it are attached to it. Subclasses read columns through the typed Get...FieldValue
 * helpers, which resolve a column name to its index case-insensitively through the cached
 * fieldOrder map. GetConnection returns the connection set by SetFixConnection if there is one;
 * otherwise it returns the connection DataLoaderFactory gives for the database id and module.
 */
using System.Data;
using System.Data.SQLite;
using ObsaTra.DataManager;

namespace ObsaTra.Model
{
    public abstract partial class SmartFactory
    {
        /// <summary>
        /// Maps each upper-cased column name to its ordinal for the reader last seen. It is null
        /// until the first lookup and is shared by every read this factory makes.
        /// </summary>
        Dictionary<string, int> fieldOrder;
        protected string sqlTableName = "Table";
        /// <summary>
        /// Subclasses overwrite this; LoadData runs it unchanged against every connection.
        /// </summary>
        protected string sqlSelectText = "SELECT * FROM Table";
        /// <summary>
        /// Once set, it is returned by both GetConnection overloads, whatever database id or module
        /// is asked for.
        /// </summary>
        protected SQLiteTaltanorConnection FixSQLiteTaltanorConnection;


        internal abstract int AddData(SmartProduct smartProduct);
        internal abstract int UpdateData(SmartProduct smartProduct, DBKey dbKey);
        internal abstract int DeleteData(SmartProduct smartProduct);

        /// <summary>
        /// Builds one product from the current row of the reader; LoadData calls it for every row.
        /// A factory whose products are not read from a table (CircuitBoardFactory) keeps this one.
        /// </summary>
        protected virtual SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // Reached only if LoadData runs on a factory that does not override this method.
            throw new NotSupportedException(GetType().Name + " liest keine Daten aus einer Tabelle.");
        }
        public bool ThrowError { get; set; }


        public SmartFactory()
        {
            // Missing columns throw by default; with ThrowError false, a lookup returns index -1
            // instead.
            ThrowError = true;
            FixSQLiteTaltanorConnection = null;
        }

        internal void LoadData(SmartProductCtl smartProductCtl, SQLiteTaltanorConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection.SQLiteConnection))
            {
                command.CommandText = sqlSelectText;
                SQLiteDataReader sQLiteDataReader = command.ExecuteReader();

                while (sQLiteDataReader.Read())
                {
                    // The product's module number is the connection's ModuleId.
                    SmartProduct smartProduct = NewSmartProduct(connection.ModuleId, sQLiteDataReader);
                    smartProductCtl.AddSmartProductToListe(smartProduct);

                    // Runs once per row, right after the product is built, so the messages
                    // collected meanwhile go to that product.
                    AddMessageCollector(smartProduct);
                }
            }
        }





        /// <summary>
        /// Works like the single-connection load, except that each product's module number comes
        /// from the pair's key rather than from ModuleId.
        /// </summary>
        internal void LoadData(SmartProductCtl smartProductCtl, List<KeyValuePair<short, SQLiteTaltanorConnection>> connections)
        {
            foreach (KeyValuePair<short, SQLiteTaltanorConnection> connection in connections)
            {
                // The cache check below compares only column counts, so clearing here makes each
                // connection's reader rebuild the map. Without it, a table with the same count but
                // a different column order would reuse stale ordinals.
                fieldOrder?.Clear();
                using (SQLiteCommand command = new SQLiteCommand(connection.Value.SQLiteConnection))
                {
                    command.CommandText = sqlSelectText;
                    SQLiteDataReader sQLiteDataReader = command.ExecuteReader();

                    while (sQLiteDataReader.Read())
                    {
                        SmartProduct smartProduct = NewSmartProduct(connection.Key, sQLiteDataReader);
                        smartProductCtl.AddSmartProductToListe(smartProduct);

                        AddMessageCollector(smartProduct);
                    }
                }
            }
        }

        private void AddMessageCollector(SmartProduct smartProduct)
        {
            // Only a product with collected messages gets a new container, replacing any it had;
            // other products keep theirs.
            List<TaltanorMessage> taltanorMessages = LogWriter.Instance.TakeMessageCollector();
            if (taltanorMessages.Count != 0)
            {
                smartProduct.TaltanorMessageContainer=new TaltanorMessageContainer("");
                foreach (var item in taltanorMessages)
                {
                    smartProduct.TaltanorMessageContainer.Add(item.MessageType, item.MessageText);
                }
            }
        }

        internal void SetFixConnection(SQLiteTaltanorConnection tmpGlobalConnection)
        {
            FixSQLiteTaltanorConnection = tmpGlobalConnection;
            LogWriter.Instance.Log(MessageType.INFO, "Fixe SQLiteTaltanorConnection wurde für die Factory " + GetType().ToString() + " gesetzt:" + tmpGlobalConnection.ConnectionString);
        }

        protected SQLiteConnection GetConnection(DbId dbId)
        {
            // The one-argument overload asks for module 0.
            if (FixSQLiteTaltanorConnection == null)
            {
                return DataLoaderFactory.Instance.GetConnection(dbId, 0).SQLiteConnection;
            }
            else
            {
                return FixSQLiteTaltanorConnection.SQLiteConnection;
            }
        }


        protected SQLiteConnection GetConnection(DbId dbId, short modulNr)
        {
            if (FixSQLiteTaltanorConnection == null)
            {
                return DataLoaderFactory.Instance.GetConnection(dbId, modulNr).SQLiteConnection;
            }
            else
            {
                return FixSQLiteTaltanorConnection.SQLiteConnection;
            }
        }


        // Liest anhand des Namens den Index aus einem SQLiteReader Result aus INT kann auch -1 sein 
        // Per default wird ein Errorlog wider Abbruch in diesem Fall geworfen.. kann abgestellt werden. 
        private int GetIndexDataField(SQLiteDataReader sQLiteDataReader, string fieldName)
        {
            // Rebuilt when no map exists or the column count differs. A reader with the same count
            // reuses the old map.
            if (fieldOrder == null || fieldOrder.Count != sQLiteDataReader.FieldCount)
            {
                fieldOrder = new Dictionary<string, int>();
                // Two column names that differ only in case make Dictionary.Add throw
                // ArgumentException.
                for (int i = 0; i < sQLiteDataReader.FieldCount; ++i)
                {
                    fieldOrder.Add(sQLiteDataReader.GetName(i).ToUpper(), i); // Feldnamen immer Großgeschreiben übergeben, weil in der Db die Großschreibung nicht durchgeheten ist.
                }
            }
            int index = -1;
            try
            {
                // An unknown name throws KeyNotFoundException, which the catch below handles.
                index = fieldOrder[fieldName.ToUpper()]; // Feldnamen immer Großgeschreiben übergeben, weil in der Db die Großschreibung nicht durchgeheten ist.
            }
            catch (Exception)
            {
                // With ThrowError false, the -1 is returned and passed on to the DBUtilities
                // getter as the index.
                if (ThrowError)
                {
                    LogWriter.Instance.Log(MessageType.ERROR, " Fehler beim Einlesen der Daten aus einer Tabelle.");
                    // The message lists the current row's values, not the column names.
                    string errorMessage = "Datenbankfeld " + fieldName + " ist nicht in der Tabelle: " + sQLiteDataReader.GetTableName(0) + ".\n\r\n\rVerfügbare Daten aus dem Reader:";
                    foreach (object tmp in sQLiteDataReader.GetValues())
                    {
                        errorMessage += tmp.ToString() + " ";
                    }
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, errorMessage);
                    throw new DataException(errorMessage);
                }
            }
            return index;
        }

        internal string GetConnectionString(short moduleNr, DbId dbId)
        {
            SQLiteConnection sQLiteConnection = GetConnection(dbId, moduleNr);
            // Yields an empty string when GetConnection returns null.
            return GetConnectionString(sQLiteConnection);
        }
        private string GetConnectionString(SQLiteConnection sQLiteConnection)
        {
            if (sQLiteConnection != null)
            {
                return sQLiteConnection.ConnectionString;
            }
            return "";
        }

        internal short GetInt16FieldValue(SQLiteDataReader sQLiteDataReader, string fieldName)
        {
            return DBUtilities.GetInt16FieldValue(sQLiteDataReader, GetIndexDataField(sQLiteDataReader, fieldName));
        }

        internal Int32 GetInt32FieldValue(SQLiteDataReader sQLiteDataReader, string fieldName)
        {
            return DBUtilities.GetInt32FieldValue(sQLiteDataReader, GetIndexDataField(sQLiteDataReader, fieldName));
        }

        internal Int32 GetInt32FieldValue(SQLiteDataReader sQLiteDataReader, string fieldName, int fallback)
        {
            int intValue = DBUtilities.GetInt32FieldValue(sQLiteDataReader, GetIndexDataField(sQLiteDataReader, fieldName));
            // int.MinValue from DBUtilities is taken as no value; for example,
            // GetInt32FieldValue(reader, "X", 0) then returns 0.
            if (intValue == int.MinValue)
            {
                return fallback;
            }
            return intValue;
        }

        internal Int64 GetInt64FieldValue(SQLiteDataReader sQLiteDataReader, string fieldName)
        {
            return DBUtilities.GetInt64FieldValue(sQLiteDataReader, GetIndexDataField(sQLiteDataReader, fieldName));
        }

        internal DateTime GetDateTimeFieldValue(SQLiteDataReader sQLiteDataReader, string fieldName)
        {
            return DBUtilities.GetDateTimeFieldValue(sQLiteDataReader, GetIndexDataField(sQLiteDataReader, fieldName));
        }

        internal string GetStringFieldValue(SQLiteDataReader sQLiteDataReader, string fieldName)
        {
            return DBUtilities.GetStringFieldValue(sQLiteDataReader, GetIndexDataField(sQLiteDataReader, fieldName));
        }

        internal string GetStringFieldValue(SQLiteDataReader sQLiteDataReader, string fieldName, string fallback)
        {
            string stringValue = DBUtilities.GetStringFieldValue(sQLiteDataReader, GetIndexDataField(sQLiteDataReader, fieldName));
            // A null string is replaced by the fallback.
            if (stringValue == null)
            {
                return fallback;
            }
            return stringValue;

        }

        internal bool GetBooleanFieldValue(SQLiteDataReader sQLiteDataReader, string fieldName)
        {
            return DBUtilities.GetBooleanFieldValue(sQLiteDataReader, GetIndexDataField(sQLiteDataReader, fieldName));

        }

        internal int GetIndexOfRow(DbId dbId, short moduleNr, string tableName, string fieldName)
        {
            SQLiteConnection sQLiteConnection = GetConnection(dbId, moduleNr);

            // Takes the rowid of the last insert on this connection, so it must run right after
            // the insert on the same connection. Convert.ToInt32 throws OverflowException for a
            // rowid beyond the Int32 range.
            int rowId = Convert.ToInt32(sQLiteConnection.LastInsertRowId);

            // Stays int.MinValue when no row has that rowid.
            int primaryKeyIdx = int.MinValue;

            using (SQLiteCommand command = new SQLiteCommand(sQLiteConnection))
            {
                // Names are quoted as identifiers, while the rowid is bound as a parameter.
                command.CommandText = "SELECT " + QuoteIdentifier(fieldName) + " FROM " + QuoteIdentifier(tableName) + " WHERE rowid=:rowId";
                command.Parameters.Add("rowId", DbType.Int32).Value = rowId;
                SQLiteDataReader sQLiteDataReader = command.ExecuteReader();
                while (sQLiteDataReader.Read())
                {
                    // For this one-column reader, the count check makes GetIndexDataField replace
                    // fieldOrder with a one-entry map.
                    primaryKeyIdx = GetInt32FieldValue(sQLiteDataReader, fieldName.ToUpper());

                }
            }
            return primaryKeyIdx;
        }

        private static string QuoteIdentifier(string identifier)
        {
            // Wraps the name in double quotes and doubles any quote inside it, so a"b becomes
            // "a""b". A null name becomes an empty quoted identifier.
            return "\"" + (identifier ?? "").Replace("\"", "\"\"") + "\"";
        }

        internal double GetDoubleFieldValue(SQLiteDataReader sQLiteDataReader, string fieldName)
        {
            return DBUtilities.GetDoubleFieldValue(sQLiteDataReader, GetIndexDataField(sQLiteDataReader, fieldName));
        }
    }
}
