/*
 * Reads the transaction journal, which is read-only through this factory, since all three write
 * overrides return -1 without touching the database. The constructor presets a query limited to
 * the last day in UTC. LoadData replaces that query with a chosen time range and a fixed set of
 * columns, which are the same columns NewSmartProduct maps. GetDates and
 * GetDatesWithSeparateQueries open the journal file in the temp folder directly to find the
 * earliest and latest TimeCreated. Each returns the current time for a bound it could not read.
 */
using System;
using System.Data.SQLite;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
  /// <summary>
  /// Factory for TransactionTable
  /// </summary>
  public class TransactionTableFactory : SmartFactory
  {

    public bool Lt_RC41 { get; set; }
    /// <summary>
    /// Creates the factory for TransactionTable
    /// CAUTION: a transactiontable can get very big, be careful with memory allocations. 
    /// Do never omit the sql query. 
    /// </summary> 
    public TransactionTableFactory()
    {
      Lt_RC41 = true;
      // Times are stored as Unix seconds, so both bounds are converted from UTC DateTime to int
      // before being built into the SQL text.
      int timeLimitFrom = Convert.ToInt32(DBUtilities.ToUnixTimeUTC(DateTime.UtcNow.AddDays(-1)));
      int timeLimitTo = Convert.ToInt32(DBUtilities.ToUnixTimeUTC(DateTime.UtcNow));

      sqlSelectText = "SELECT * FROM TransactionTable " +
        "WHERE TimeCreated BETWEEN " + timeLimitFrom.ToString() + " AND " + timeLimitTo.ToString();

      // With ThrowError set to false, the base class is told not to throw on load errors.
      ThrowError = false;
    }

    /// <summary>
    /// Load data from database for given time range into data list.
    /// Use it carefully. A transaction log can get very big.
    /// </summary>
    /// <param name="smartProductCtl">Product cController that contain data</param>
    /// <param name="startDate">Start of time range</param>
    /// <param name="endDate">End of time range</param>
    internal void LoadData(SmartProductCtl smartProductCtl, DateTime startDate, DateTime endDate)
    {
      int timeLimitFrom = Convert.ToInt32(DBUtilities.ToUnixTimeUTC(startDate));
      int timeLimitTo = Convert.ToInt32(DBUtilities.ToUnixTimeUTC(endDate));

      // This permanently replaces the select text from the constructor, so later loads through
      // this instance use the last range given. BETWEEN includes both bounds.
      sqlSelectText = "SELECT CreditID, CashPLU, KeyUsed,TimeCreated, ProductID, ArticleName, WorkingMode  " +
        "FROM TransactionTable " +
        "WHERE TimeCreated BETWEEN " + timeLimitFrom.ToString() + " AND " + timeLimitTo.ToString();

      // Uses the shared TRANSACTION_JOURNAL connection from DataLoaderFactory rather than a
      // per-module connection.
      base.LoadData(smartProductCtl, DataLoaderFactory.Instance.GetConnection(DbId.TRANSACTION_JOURNAL));
    }

    
    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
      TransactionTable tmp = new TransactionTable()
      {
        CreditID = GetInt32FieldValue(sQLiteDataReader, "CREDITID"),
        CashPLU = GetInt32FieldValue(sQLiteDataReader, "CASHPLU"),
        KeyUsed = GetInt32FieldValue(sQLiteDataReader, "KEYUSED"),
        TimeCreated = GetInt32FieldValue(sQLiteDataReader, "TIMECREATED"),
        ProductID = GetInt32FieldValue(sQLiteDataReader, "PRODUCTID"),
        ArticleName = GetStringFieldValue(sQLiteDataReader, "ARTICLENAME"),
        WorkingMode = GetInt32FieldValue(sQLiteDataReader, "WORKINGMODE")
      };
      return tmp;
    }

    public Tuple<DateTime, DateTime> GetDates()
    {
      string fullDatabaseName = DBUtilities.CrtConnectionString(DataLoaderFactory.Instance.GetTempFolder(), "TransactionJournal.sqlite");
      // These stay DateTime.Now when the query returns no row or throws.
      DateTime minDate = DateTime.Now;
      DateTime maxDate = DateTime.Now;
      try
      {
        // min und max fetchen
        using (SQLiteConnection baseConnection = new SQLiteConnection(fullDatabaseName))
        {
          baseConnection.Open();
          using (SQLiteCommand readCmd = new SQLiteCommand(baseConnection))
          {
            // One query returns both bounds, aliased so they can be read as MMIN and MMAX.
            readCmd.CommandText = "SELECT MIN(TimeCreated) as mmin, MAX(TimeCreated) as mmax FROM TransactionTable";
            SQLiteDataReader reader = readCmd.ExecuteReader();
            while (reader.Read())
            {
              minDate = DBUtilities.FromUnixTimeUTC(GetInt32FieldValue(reader, "MMIN"));
              maxDate = DBUtilities.FromUnixTimeUTC(GetInt32FieldValue(reader, "MMAX"));
            }
          }
          baseConnection.Close();
        }
      }
      catch (Exception exception)
      {
        // Any failure is only logged as a warning, and the current-time defaults are returned.
        LogWriter.Instance.Log(MessageType.WARNING, "TransactionTable kann nicht geladen werden: " + exception.Message);
      }

      GC.Collect();
      GC.WaitForPendingFinalizers();
      return new Tuple<DateTime, DateTime>(minDate, maxDate);
    }


    /// <summary>
    /// Produces the same result as GetDates, but runs MIN and MAX as two queries on two separate
    /// connections.
    /// </summary>
    public Tuple<DateTime, DateTime> GetDatesWithSeparateQueries()
    {
      string fullDatabaseName = DBUtilities.CrtConnectionString(DataLoaderFactory.Instance.GetTempFolder(), "TransactionJournal.sqlite");
      DateTime minDate = DateTime.Now;
      DateTime maxDate = DateTime.Now;
      try
      {

        // min fetchen
        using (SQLiteConnection baseConnection = new SQLiteConnection(fullDatabaseName))
        {
          baseConnection.Open();
          using (SQLiteCommand readCmd = new SQLiteCommand(baseConnection))
          {
            readCmd.CommandText = "SELECT MIN(TimeCreated) as mmin FROM TransactionTable";
            SQLiteDataReader reader = readCmd.ExecuteReader();
            while (reader.Read())
            {
              minDate = DBUtilities.FromUnixTimeUTC(GetInt32FieldValue(reader, "MMIN"));
            }
            readCmd.Reset();
          }
          baseConnection.Close();
        }

        // max fetchen
        using (SQLiteConnection baseConnection = new SQLiteConnection(fullDatabaseName))
        {
          baseConnection.Open();
          using (SQLiteCommand readCmd = new SQLiteCommand(baseConnection))
          {
            readCmd.CommandText = "SELECT MAX(TimeCreated) as mmax FROM TransactionTable";
            SQLiteDataReader reader = readCmd.ExecuteReader();
            while (reader.Read())
            {
              maxDate = DBUtilities.FromUnixTimeUTC(GetInt32FieldValue(reader, "MMAX"));
            }

          }
          baseConnection.Close();
        }
      }
      catch (Exception exception)
      {
        LogWriter.Instance.Log(MessageType.WARNING, "TransactionTable kann nicht geladen werden: " + exception.Message);
      }

      GC.Collect();
      GC.WaitForPendingFinalizers();
      return new Tuple<DateTime, DateTime>(minDate, maxDate);
    }



    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
      // Every write override returns -1 without executing SQL, so the journal cannot be changed
      // through this factory.
      return -1;
    }

    internal override int AddData(SmartProduct smartProduct)
    {
      return -1;
    }

    internal override int DeleteData(SmartProduct smartProduct)
    {
      return -1;
    }
  }
}
