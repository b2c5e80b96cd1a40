using System;
using System.Data;

using System.Data.SQLite;

using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
  /// <summary>
  /// Object factory responsible for handling <see cref="ChangeLog"/> objects.
  /// </summary>
  public class ChangeLogGlobalFactory : SmartFactory
  {
    /// <summary>
    /// Create a new instance of a ChangeLogFactory
    /// </summary>
    public ChangeLogGlobalFactory() : base()
	  {
      // Change log rows are keyed by version, one row per applied script.
      this.sqlSelectText = "SELECT * FROM ChangeLog";
    }

    /// <summary>
    /// Create a new <see cref="ChangeLog"/> instance from the active record in the SQLite data reader.
    /// </summary>
    /// <param name="moduleNr">Defines the machine module number.</param>
    /// <param name="sQLiteDataReader">Provides the record read from the database.</param>
    /// <returns>A <see cref="ChangeLog"/> object instance.</returns>
    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
      // The applied time is read as a DateTime and written back with DbType.DateTime, so both
      // sides use the same SQLite date format.
      ChangeLog myChangeLog = new ChangeLog()
      {
        Version = GetInt32FieldValue(sQLiteDataReader, "VERSION"),
        ScriptName = GetStringFieldValue(sQLiteDataReader, "SCRIPTNAME"),
        Applied = GetDateTimeFieldValue(sQLiteDataReader, "APPLIED")
      };
      return myChangeLog;
    }

    /// <summary>
    /// Update the existing record in the database.
    /// </summary>
    /// <param name="smartProduct">The <see cref="ChangeLog"/> instance holding the record values.</param>
    /// <param name="dbKey">The DataKey identifying the record key.</param>
    /// <returns>The number of rows.</returns>
    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
      int myResult = -1;
      ChangeLog myChangeLog = (ChangeLog)smartProduct;
      using (SQLiteCommand myCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
      {
        // Update the base row.
        SqlCommandGenerator myCommandGenerator = new SqlCommandGenerator(myCommand, "ChangeLog", false);
        // The key comes from dbKey, not from the object, so a changed Version on the object does
        // not move the row; the version column itself is never rewritten.
        myCommandGenerator.AddParameterInt32("version", dbKey.Key1.KeyInt32, true);
        myCommandGenerator.AddParameterString("scriptName", myChangeLog.ScriptName, false);
        myCommandGenerator.AddParameterDateTime("applied", myChangeLog.Applied, false);
        myResult = myCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
      }
      return myResult;
    }

    /// <summary>
    /// Add the new data into a new database record.
    /// </summary>
    /// <param name="smartProduct">The <see cref="ChangeLog"/> instance holding the record values.</param>
    /// <returns>The number of rows.</returns>
    internal override int AddData(SmartProduct smartProduct)
    {
      int myResult = -1;
      ChangeLog myChangeLog = (ChangeLog)smartProduct;
      using (SQLiteCommand myCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
      {
        // The version is supplied by the caller, so inserting a version that already exists
        // depends on the table constraints.
        myCommand.CommandText = "INSERT INTO ChangeLog (version, scriptName, applied) VALUES (:version, :scriptName, :applied)";
        myCommand.Parameters.Add("version", DbType.Int32).Value = myChangeLog.Version;
        myCommand.Parameters.Add("scriptName", DbType.String).Value = myChangeLog.ScriptName;
        myCommand.Parameters.Add("applied", DbType.DateTime).Value = myChangeLog.Applied;
        myResult = myCommand.ExecuteNonQuery();
      }
      return myResult;
    }

    /// <summary>
    /// Delete the database record corresponding to the <see cref="ChangeLog"/> instance.
    /// </summary>
    /// <param name="smartProduct">The <see cref="ChangeLog"/> instance holding the record values.</param>
    /// <returns>The number of rows.</returns>
    internal override int DeleteData(SmartProduct smartProduct)
    {
      int myResult = -1;
      ChangeLog myChangeLog = (ChangeLog)smartProduct;
      using (SQLiteCommand myCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
      {
        // Delete uses the object's Version, unlike update which uses dbKey.
        myCommand.CommandText = "DELETE FROM ChangeLog WHERE version=:version";
        myCommand.Parameters.Add("version", DbType.Int32).Value = myChangeLog.Version;
        myResult = myCommand.ExecuteNonQuery();
      }
      return myResult;
    }
  }
}
