using System;
using System.Data.SQLite;
using System.Data;

using ObsaTra.Model;

namespace ObsaTra.DataManager
{
    public class SQLiteTaltanorConnection
    {

        /// <summary>
        /// Die SQL Connection welche vom Objekt verwaltet wird
        /// </summary>
        public SQLiteConnection SQLiteConnection { get; set; }

        /// <summary>
        /// Die Modulnummer dieser Connection
        /// </summary>
        public Int16 ModuleId { get; set; }

        public ConnectionState State
        {
            get { return SQLiteConnection.State; }
        }

        public Int64 LastInsertRowId
        {
            get { return SQLiteConnection.LastInsertRowId; }
        }

        public string ConnectionString
        {
            get {  return SQLiteConnection.ConnectionString;  }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="connectionString">Damit wird die verwedete DB angegeben</param>
        /// <param name="moduleId">Wenn keine Angabe, dann ist es die Global.sqlite</param>
        public SQLiteTaltanorConnection(string connectionString, Int16 moduleId = 0)
        {
            // Fails early on a null string and logs it as a serious error, so a missing database
            // path surfaces here rather than at first use.
            if (connectionString == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SQLiteTaltanorConnection.cs -->  connectionString is null");
                throw new InvalidOperationException("SQLiteTaltanorConnection.cs -->  connectionString is null");
            }

            this.SQLiteConnection = new SQLiteConnection(connectionString);
            this.ModuleId = moduleId;

        }
        
        /// <summary>
        /// Öffnet die SQL Connection
        /// </summary>
        public void Open()
        {
            // Open and Close act only on Closed and Open states, so repeated calls are harmless
            // and connections in other states are left alone.
            if (SQLiteConnection != null && SQLiteConnection.State == ConnectionState.Closed)
            {
                SQLiteConnection.Open();
            }
        }

        /// <summary>
        /// Schliest die SQL Connection
        /// </summary>
        public void Close()
        {
            if (SQLiteConnection != null && SQLiteConnection.State == ConnectionState.Open)
            {
                SQLiteConnection.Close();
                // Forced collection and waiting for finalizers after Close let released SQLite
                // handles be finalized, so the database file is no longer held once Close returns.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
    }
}
