/*
 * Maps rows of the CanSensorTemplates table to CanSensorTemplate objects and writes them back as a
 * SmartFactory subclass. The constructor stores the select text for the base class, and
 * NewSmartProduct builds one template from the reader's current record. UpdateData, AddData and
 * DeleteData each create their own command on the CONFIG_GLOBAL connection, bind the template's
 * values and return the row count from ExecuteNonQuery. Each template carries four calibration
 * pairs, each an Int32 raw reading with a double physical value, plus a hysteresis value and a
 * selectable flag.
 */
using System;
using System.Data;

using System.Data.SQLite;

using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
  /// <summary>
  /// Object factory responsible for handling <see cref="CanSensorTemplate"/> objects.
  /// </summary>
  public class CanSensorTemplateFactory : SmartFactory
  {
    /// <summary>
    /// Create a new instance of a CanSensorTemplateFactory
    /// </summary>
    public CanSensorTemplateFactory() : base()
	  {
      // NewSmartProduct reads each field by its column name, so the table must keep every name it
      // lists.
      this.sqlSelectText = "SELECT * FROM CanSensorTemplates";
    }

    /// <summary>
    /// Create a new <see cref="CanSensorTemplate"/> instance from the active record in the SQLite data reader.
    /// </summary>
    /// <param name="moduleNr">Defines the machine module number.</param>
    /// <param name="sQLiteDataReader">Provides the record read from the database.</param>
    /// <returns>A <see cref="CanSensorTemplate"/> object instance.</returns>
    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
      // The moduleNr argument is not used, so every module gets the same template for a given row.
      // The calibration points arrive as four pairs in fixed order: CALPOINT1RAW with
      // CALPOINT1PHYS through CALPOINT4RAW with CALPOINT4PHYS.
      CanSensorTemplate myCanSensorTemplate = new CanSensorTemplate()
      {
        Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
        Type = GetInt32FieldValue(sQLiteDataReader, "TYPE"),
        Name = GetStringFieldValue(sQLiteDataReader, "NAME"),
        Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
        Unit = GetStringFieldValue(sQLiteDataReader, "UNIT"),
        Format = GetInt32FieldValue(sQLiteDataReader, "FORMAT"),
        CalPoint1Raw = GetInt32FieldValue(sQLiteDataReader, "CALPOINT1RAW"),
        CalPoint1Phys = GetDoubleFieldValue(sQLiteDataReader, "CALPOINT1PHYS"),
        CalPoint2Raw = GetInt32FieldValue(sQLiteDataReader, "CALPOINT2RAW"),
        CalPoint2Phys = GetDoubleFieldValue(sQLiteDataReader, "CALPOINT2PHYS"),
        CalPoint3Raw = GetInt32FieldValue(sQLiteDataReader, "CALPOINT3RAW"),
        CalPoint3Phys = GetDoubleFieldValue(sQLiteDataReader, "CALPOINT3PHYS"),
        CalPoint4Raw = GetInt32FieldValue(sQLiteDataReader, "CALPOINT4RAW"),
        CalPoint4Phys = GetDoubleFieldValue(sQLiteDataReader, "CALPOINT4PHYS"),
        Hysteresis = GetDoubleFieldValue(sQLiteDataReader, "HYSTERESIS"),
		    Selectable = GetBooleanFieldValue(sQLiteDataReader, "SELECTABLE")
      };
      return myCanSensorTemplate;
    }

    /// <summary>
    /// Update the existing record in the database.
    /// </summary>
    /// <param name="smartProduct">The <see cref="CanSensorTemplate"/> instance holding the record values.</param>
    /// <param name="dbKey">The DataKey identifying the record key.</param>
    /// <returns>The number of rows.</returns>
    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
      // The -1 start value holds only until ExecuteNonQuery replaces it with the affected row
      // count. If anything inside the using block throws, the exception leaves the method and
      // nothing is returned.
      int myResult = -1;
      // The cast throws InvalidCastException for any product that is not a CanSensorTemplate, so
      // callers must pass this factory's own product type.
      CanSensorTemplate myCanSensorTemplate = (CanSensorTemplate)smartProduct;
      // Only the command is owned by the using block and disposed. The connection returned by
      // GetConnection for CONFIG_GLOBAL is not disposed here.
      using (SQLiteCommand myCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
      {
        // Update the base row.
        SqlCommandGenerator myCommandGenerator = new SqlCommandGenerator(myCommand, "CanSensorTemplates", false);
        // The row key is the template's own Id, and dbKey is never read in this method. id is the
        // only parameter added with true as the last argument; every column after it passes false.
        myCommandGenerator.AddParameterInt32("id", myCanSensorTemplate.Id, true);
        myCommandGenerator.AddParameterInt32("type", myCanSensorTemplate.Type, false);
        myCommandGenerator.AddParameterString("name", myCanSensorTemplate.Name, false);
        myCommandGenerator.AddParameterString("description", myCanSensorTemplate.Description, false);
        myCommandGenerator.AddParameterString("unit", myCanSensorTemplate.Unit, false);
        myCommandGenerator.AddParameterInt32("format", myCanSensorTemplate.Format, false);
        myCommandGenerator.AddParameterInt32("calPoint1Raw", myCanSensorTemplate.CalPoint1Raw, false);
        myCommandGenerator.AddParameterDouble("calPoint1Phys", myCanSensorTemplate.CalPoint1Phys, false);
        myCommandGenerator.AddParameterInt32("calPoint2Raw", myCanSensorTemplate.CalPoint2Raw, false);
        myCommandGenerator.AddParameterDouble("calPoint2Phys", myCanSensorTemplate.CalPoint2Phys, false);
        myCommandGenerator.AddParameterInt32("calPoint3Raw", myCanSensorTemplate.CalPoint3Raw, false);
        myCommandGenerator.AddParameterDouble("calPoint3Phys", myCanSensorTemplate.CalPoint3Phys, false);
        myCommandGenerator.AddParameterInt32("calPoint4Raw", myCanSensorTemplate.CalPoint4Raw, false);
        myCommandGenerator.AddParameterDouble("calPoint4Phys", myCanSensorTemplate.CalPoint4Phys, false);
        myCommandGenerator.AddParameterDouble("hysteresis", myCanSensorTemplate.Hysteresis, false);
        myCommandGenerator.AddParameterBoolean("selectable", myCanSensorTemplate.Selectable, false);
        myResult = myCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
      }
      return myResult;
    }

    /// <summary>
    /// Add the new data into a new database record.
    /// </summary>
    /// <param name="smartProduct">The <see cref="CanSensorTemplate"/> instance holding the record values.</param>
    /// <returns>The number of rows.</returns>
    internal override int AddData(SmartProduct smartProduct)
    {
      int myResult = -1;
      CanSensorTemplate myCanSensorTemplate = (CanSensorTemplate)smartProduct;
      using (SQLiteCommand myCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
      {
        // The id column is not in the insert list, and the template's Id is not written back
        // afterwards. Each colon placeholder is bound by name to a parameter added below, so every
        // Add name must match one placeholder exactly.
        myCommand.CommandText = "INSERT INTO CanSensorTemplates (type, name, description, unit, format, calPoint1Raw, calPoint1Phys, calPoint2Raw, calPoint2Phys, calPoint3Raw, calPoint3Phys, calPoint4Raw, calPoint4Phys, hysteresis, selectable) VALUES (:type, :name, :description, :unit, :format, :calPoint1Raw, :calPoint1Phys, :calPoint2Raw, :calPoint2Phys, :calPoint3Raw, :calPoint3Phys, :calPoint4Raw, :calPoint4Phys, :hysteresis, :selectable)";
        myCommand.Parameters.Add("type", DbType.Int32).Value = myCanSensorTemplate.Type;
        myCommand.Parameters.Add("name", DbType.String).Value = myCanSensorTemplate.Name;
        myCommand.Parameters.Add("description", DbType.String).Value = myCanSensorTemplate.Description;
        myCommand.Parameters.Add("unit", DbType.String).Value = myCanSensorTemplate.Unit;
        myCommand.Parameters.Add("format", DbType.Int32).Value = myCanSensorTemplate.Format;
        myCommand.Parameters.Add("calPoint1Raw", DbType.Int32).Value = myCanSensorTemplate.CalPoint1Raw;
        myCommand.Parameters.Add("calPoint1Phys", DbType.Single).Value = myCanSensorTemplate.CalPoint1Phys;
        myCommand.Parameters.Add("calPoint2Raw", DbType.Int32).Value = myCanSensorTemplate.CalPoint2Raw;
        myCommand.Parameters.Add("calPoint2Phys", DbType.Single).Value = myCanSensorTemplate.CalPoint2Phys;
        myCommand.Parameters.Add("calPoint3Raw", DbType.Int32).Value = myCanSensorTemplate.CalPoint3Raw;
        myCommand.Parameters.Add("calPoint3Phys", DbType.Single).Value = myCanSensorTemplate.CalPoint3Phys;
        myCommand.Parameters.Add("calPoint4Raw", DbType.Int32).Value = myCanSensorTemplate.CalPoint4Raw;
        myCommand.Parameters.Add("calPoint4Phys", DbType.Single).Value = myCanSensorTemplate.CalPoint4Phys;
        myCommand.Parameters.Add("hysteresis", DbType.Single).Value = myCanSensorTemplate.Hysteresis;
        myCommand.Parameters.Add("selectable", DbType.Boolean).Value = myCanSensorTemplate.Selectable;
        // ExecuteNonQuery returns the number of inserted rows, which becomes the method's result.
        myResult = myCommand.ExecuteNonQuery();
      }
      return myResult;
    }

    /// <summary>
    /// Delete the database record corresponding to the <see cref="CanSensorTemplate"/> instance.
    /// </summary>
    /// <param name="smartProduct">The <see cref="CanSensorTemplate"/> instance holding the record values.</param>
    /// <returns>The number of rows.</returns>
    internal override int DeleteData(SmartProduct smartProduct)
    {
      int myResult = -1;
      CanSensorTemplate myCanSensorTemplate = (CanSensorTemplate)smartProduct;
      using (SQLiteCommand myCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
      {
        // The delete matches on id alone. A template whose Id has no row deletes nothing, and
        // ExecuteNonQuery then returns 0.
        myCommand.CommandText = "DELETE FROM CanSensorTemplates WHERE id=:id";
        myCommand.Parameters.Add("id", DbType.Int32).Value = myCanSensorTemplate.Id;
        myResult = myCommand.ExecuteNonQuery();
      }
      return myResult;
    }
  }
}
