/*
 * Maps rows of the CanSensors table in a module's configuration database to CanSensor objects, and
 * writes those objects back. NewSmartProduct reads one row by column name and fills every sensor
 * field. Stored valve ids become Valve objects through GetSignalValve, or the shared
 * NoSignalOutput placeholder. UpdateData and AddData go the other way, turning valves back into
 * nullable ids through GetIntOrNullValveKey1. Subscriber sensors get null node and number columns
 * on both write paths. After an insert, the new row's id is read back onto the sensor so that
 * later updates can address that row.
 */
namespace ObsaTra.Model.DataFactory;

using System.Data;
using System.Data.SQLite;
using ObsaTra.Model.Data;

/// <summary>
/// Factory for the CanSensors table; the constructor sets the table name and the select statement
/// used when rows are loaded.
/// </summary>
public class CanSensorFactory_65: CanSensorFactory
{
  public CanSensorFactory_65()
  {
    sqlTableName = "CanSensors";
    // sqlSelectText is built from sqlTableName, so the table name has to be assigned first; the
    // select returns every column and NewSmartProduct picks the ones it needs by name.
    sqlSelectText = "SELECT * FROM " + sqlTableName;
  }


  /// <summary>
  /// Builds one CanSensor from the reader's current row. Columns are read by name, so their
  /// position in the table does not matter.
  /// </summary>
  protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
  {
    // The module number goes into the constructor with the ID column, and the initializer sets it
    // on ModuleNr as well.
    CanSensor myCanSensor = new(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ID"))
    {
      ModuleNr = moduleNr
    };
    // The node is only a reference made from the module number and a key;
    // DBUtilities.CreateDbKeyNullable builds that key from the CANNODEID column, and the node's
    // other data is not loaded here.
    myCanSensor.SetCanNode(
      new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CANNODEID")))
    );
    myCanSensor.Number = GetInt32FieldValue(sQLiteDataReader, "NUMBER");
    myCanSensor.Text = GetStringFieldValue(sQLiteDataReader, "TEXT");
    // INFO is read with an explicit default of string.Empty, unlike TEXT, DISPLAYIDS and UNIT,
    // which are read without one.
    myCanSensor.Info = GetStringFieldValue(sQLiteDataReader, "INFO",string.Empty);
    // TYPE is stored as an integer and cast straight to SensorTypeEnum; a C# enum cast does not
    // check that the number is a defined member.
    myCanSensor.SensorTypeEnum = (SensorTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE");
    myCanSensor.DisplayIds = GetStringFieldValue(sQLiteDataReader, "DISPLAYIDS");
    myCanSensor.RepeatIntervalSeconds = GetInt32FieldValue(sQLiteDataReader, "REPEATINTERVALSECONDS");
    myCanSensor.OffsetUnits = GetDoubleFieldValue(sQLiteDataReader, "OFFSETUNITS");
    myCanSensor.Factor = GetDoubleFieldValue(sQLiteDataReader, "FACTOR");
    myCanSensor.LimitWarnHigher = GetDoubleFieldValue(sQLiteDataReader, "LIMITWARNHIGHER");
    myCanSensor.LimitWarnLower = GetDoubleFieldValue(sQLiteDataReader, "LIMITWARNLOWER");
    myCanSensor.LimitErrorHigher = GetDoubleFieldValue(sQLiteDataReader, "LIMITERRORHIGHER");
    myCanSensor.LimitErrorLower = GetDoubleFieldValue(sQLiteDataReader, "LIMITERRORLOWER");

    // SHARE holds one encoded string that ShareCodec.Apply unpacks onto the sensor; both write
    // paths produce it with ShareCodec.ToDbString, so the two calls must keep the same format.
    ShareCodec.Apply(myCanSensor, GetStringFieldValue(sQLiteDataReader, "SHARE"));

    myCanSensor.Unit = GetStringFieldValue(sQLiteDataReader, "UNIT");
    myCanSensor.Format = GetInt32FieldValue(sQLiteDataReader, "FORMAT");

    // Four calibration pairs follow, each an integer raw value matched with a double physical
    // value.
    myCanSensor.CalPoint1Raw = GetInt32FieldValue(sQLiteDataReader, "CALPOINT1RAW");
    myCanSensor.CalPoint1Phys = GetDoubleFieldValue(sQLiteDataReader, "CALPOINT1PHYS");

    myCanSensor.CalPoint2Raw = GetInt32FieldValue(sQLiteDataReader, "CALPOINT2RAW");
    myCanSensor.CalPoint2Phys = GetDoubleFieldValue(sQLiteDataReader, "CALPOINT2PHYS");

    myCanSensor.CalPoint3Raw = GetInt32FieldValue(sQLiteDataReader, "CALPOINT3RAW");
    myCanSensor.CalPoint3Phys = GetDoubleFieldValue(sQLiteDataReader, "CALPOINT3PHYS");

    myCanSensor.CalPoint4Raw = GetInt32FieldValue(sQLiteDataReader, "CALPOINT4RAW");
    myCanSensor.CalPoint4Phys = GetDoubleFieldValue(sQLiteDataReader, "CALPOINT4PHYS");

    myCanSensor.LimitWarnDelaySeconds = GetInt32FieldValue(sQLiteDataReader,"LIMITWARNDELAYSECONDS");
    myCanSensor.LimitErrorDelaySeconds = GetInt32FieldValue(sQLiteDataReader,"LIMITERRORDELAYSECONDS");
    myCanSensor.Hysteresis = GetDoubleFieldValue(sQLiteDataReader,"Hysteresis");

    // Warn and error outputs are stored as valve ids; GetSignalValve turns each id into a Valve in
    // the same module, or into the placeholder when the id means no output.
    myCanSensor.SetWarnSignValve(GetSignalValve(moduleNr,GetInt32FieldValue(sQLiteDataReader, "warnSignValveId")));
    myCanSensor.SetErrorSignValve(GetSignalValve(moduleNr,GetInt32FieldValue(sQLiteDataReader, "errorSignValveId")));

    return myCanSensor;
  }


  #region ADD / UPDATE / REMOVE

  /// <summary>
  /// Opens a command on the module's configuration database, hands it to the private overload, and
  /// disposes the command once the update has run; the result is that overload's affected-row
  /// count.
  /// </summary>
  internal override int UpdateData(SmartProduct smartProduct, DBKey? dbKey)
  {
    int rowCount = -1;
    CanSensor myCanSensors = (CanSensor)smartProduct;

    using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
      rowCount = UpdateData(dbKey, myCanSensors, command);

    return rowCount;
  }

  private int UpdateData(DBKey dbKey, CanSensor myCanSensors, SQLiteCommand command)
  {
    // SqlCommandGenerator collects named parameters for the UPDATE on sqlTableName; only the id
    // parameter is added with the extra true argument.
    SqlCommandGenerator commandGenerator = new(command, sqlTableName, false);
    commandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);

    // A subscriber sensor stores no node and no number, so both columns are written as null.
    if(myCanSensors.IsSubscriber)
    {
      commandGenerator.AddParameterInt32("canNodeId", null);
      commandGenerator.AddParameterInt32("number", null);
    }
    else
    {
      // A sensor with no node attached writes null for canNodeId instead of a node id.
      if(myCanSensors.CanNode != null)
        commandGenerator.AddParameterInt32("canNodeId", myCanSensors.CanNode.Id);
      else
        commandGenerator.AddParameterInt32("canNodeId", null);

      commandGenerator.AddParameterInt32("number", myCanSensors.Number);
    }

    commandGenerator.AddParameterInt32("type", (int)myCanSensors.SensorTypeEnum);
    commandGenerator.AddParameterString("text", myCanSensors.Text);
    commandGenerator.AddParameterString("info", myCanSensors.Info);
    commandGenerator.AddParameterString("displayIds", myCanSensors.DisplayIds);
    commandGenerator.AddParameterInt32("repeatIntervalSeconds", myCanSensors.RepeatIntervalSeconds);
    commandGenerator.AddParameterDouble("offsetUnits", myCanSensors.OffsetUnits);
    commandGenerator.AddParameterDouble("factor", myCanSensors.Factor);
    commandGenerator.AddParameterDouble("LimitWarnLower", myCanSensors.LimitWarnLower);
    commandGenerator.AddParameterDouble("limitWarnHigher", myCanSensors.LimitWarnHigher);
    commandGenerator.AddParameterDouble("LimitErrorLower", myCanSensors.LimitErrorLower);
    commandGenerator.AddParameterDouble("limitErrorHigher", myCanSensors.LimitErrorHigher);
    commandGenerator.AddParameterString("displayIds", myCanSensors.DisplayIds);

    // The share settings are packed into one string, the counterpart of the ShareCodec.Apply call
    // made when reading.
    commandGenerator.AddParameterString("share", ShareCodec.ToDbString(myCanSensors));

    commandGenerator.AddParameterInt32("type", (int)myCanSensors.SensorTypeEnum);
    commandGenerator.AddParameterInt32("format", myCanSensors.Format);
    commandGenerator.AddParameterString("unit", myCanSensors.Unit);
    commandGenerator.AddParameterInt32("calPoint1Raw", myCanSensors.CalPoint1Raw);
    commandGenerator.AddParameterDouble("calPoint1Phys", myCanSensors.CalPoint1Phys);
    commandGenerator.AddParameterInt32("calPoint2Raw", myCanSensors.CalPoint2Raw);
    commandGenerator.AddParameterDouble("calPoint2Phys", myCanSensors.CalPoint2Phys);
    commandGenerator.AddParameterInt32("calPoint3Raw", myCanSensors.CalPoint3Raw);
    commandGenerator.AddParameterDouble("calPoint3Phys", myCanSensors.CalPoint3Phys);
    commandGenerator.AddParameterInt32("calPoint4Raw", myCanSensors.CalPoint4Raw);
    commandGenerator.AddParameterDouble("calPoint4Phys", myCanSensors.CalPoint4Phys);
    commandGenerator.AddParameterDouble("offsetUnits", myCanSensors.OffsetUnits);
    commandGenerator.AddParameterDouble("factor", myCanSensors.Factor);
    commandGenerator.AddParameterDouble("LimitWarnLower", myCanSensors.LimitWarnLower);
    commandGenerator.AddParameterDouble("limitWarnHigher", myCanSensors.LimitWarnHigher);
    commandGenerator.AddParameterInt32("limitWarnDelaySeconds", myCanSensors.LimitWarnDelaySeconds);
    commandGenerator.AddParameterDouble("LimitErrorLower", myCanSensors.LimitErrorLower);
    commandGenerator.AddParameterDouble("limitErrorHigher", myCanSensors.LimitErrorHigher);
    commandGenerator.AddParameterInt32("limitErrorDelaySeconds", myCanSensors.LimitErrorDelaySeconds);
    commandGenerator.AddParameterInt32("limitErrorDelaySeconds", myCanSensors.LimitErrorDelaySeconds);
    commandGenerator.AddParameterDouble("hysteresis", myCanSensors.Hysteresis);
    // Each valve is written as its id, with null for a missing valve or the NoSignalOutput
    // placeholder.
    commandGenerator.AddParameterInt32("warnSignValveId",GetIntOrNullValveKey1(myCanSensors.WarnSignValve));
    commandGenerator.AddParameterInt32("errorSignValveId",GetIntOrNullValveKey1(myCanSensors.ErrorSignValve));

    // The generator builds the UPDATE command, which runs at once; its affected-row count is
    // returned.
    return commandGenerator.GetUpdateCommand().ExecuteNonQuery();
  }


/// <summary>
/// Inserts the sensor as a new row and then stores the new row's id on the object. The SQL uses
/// colon-prefixed named placeholders and binds each one by name, so the order of the Add calls
/// below does not have to match the column list.
/// </summary>
internal override int AddData(SmartProduct smartProduct)
  {
    int rowCount = -1;
    CanSensor myCanSensors = (CanSensor)smartProduct;

    using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, myCanSensors.ModuleNr)))
    {
      command.CommandText =
        $"INSERT INTO {sqlTableName} " +
        $" (canNodeId, number, text, info, displayIds, repeatIntervalSeconds, share, type," +
        $" format, unit, calPoint1Raw, calPoint1Phys, calPoint2Raw, calPoint2Phys, calPoint3Raw, calPoint3Phys, calPoint4Raw, calPoint4Phys," +
        $" offsetUnits, factor, limitWarnLower, limitWarnHigher, limitWarnDelaySeconds, limitErrorLower, limitErrorHigher, limitErrorDelaySeconds," +
        $" hysteresis, warnSignValveId, errorSignValveId)" +
        $" VALUES(:canNodeId, :number, :text, :info, :displayIds, :repeatIntervalSeconds, :share, :type," +
        $" :format, :unit, :calPoint1Raw, :calPoint1Phys, :calPoint2Raw, :calPoint2Phys, :calPoint3Raw, :calPoint3Phys, :calPoint4Raw, :calPoint4Phys," +
        $" :offsetUnits, :factor, :limitWarnLower, :limitWarnHigher, :limitWarnDelaySeconds, :limitErrorLower, :limitErrorHigher, :limitErrorDelaySeconds," +
        $" :hysteresis, :warnSignValveId, :errorSignValveId)";

      // Subscribers get null for canNodeId and number, the same as in UpdateData.
      if(myCanSensors.IsSubscriber)
      {
        command.Parameters.Add("canNodeId", DbType.Int32).Value = null;
        command.Parameters.Add("number", DbType.Int32).Value = null;
      }
      else
      {
        // CanNode?.Id gives null when no node is attached, and that null is bound as the column
        // value.
        command.Parameters.Add("canNodeId", DbType.Int32).Value = myCanSensors.CanNode?.Id;
        command.Parameters.Add("number", DbType.Int32).Value = myCanSensors.Number;
      }

      command.Parameters.Add("text", DbType.String).Value = myCanSensors.Text;
      command.Parameters.Add("displayIds", DbType.String).Value = myCanSensors.DisplayIds;
      command.Parameters.Add("repeatIntervalSeconds", DbType.Int32).Value = myCanSensors.RepeatIntervalSeconds;
      command.Parameters.Add("share", DbType.String).Value = ShareCodec.ToDbString(myCanSensors);

      command.Parameters.Add("type", DbType.Int32).Value = (int)myCanSensors.SensorTypeEnum;
      command.Parameters.Add("format", DbType.Int32).Value = myCanSensors.Format;
      command.Parameters.Add("unit", DbType.String).Value = myCanSensors.Unit;
      command.Parameters.Add("info", DbType.String).Value = myCanSensors.Info;
      command.Parameters.Add("calPoint1Raw", DbType.Int32).Value = myCanSensors.CalPoint1Raw;
      command.Parameters.Add("calPoint1Phys", DbType.Double).Value = myCanSensors.CalPoint1Phys;
      command.Parameters.Add("calPoint2Raw", DbType.Int32).Value = myCanSensors.CalPoint2Raw;
      command.Parameters.Add("calPoint2Phys", DbType.Double).Value = myCanSensors.CalPoint2Phys;
      command.Parameters.Add("calPoint3Raw", DbType.Int32).Value = myCanSensors.CalPoint3Raw;
      command.Parameters.Add("calPoint3Phys", DbType.Double).Value = myCanSensors.CalPoint3Phys;
      command.Parameters.Add("calPoint4Raw", DbType.Int32).Value = myCanSensors.CalPoint4Raw;
      command.Parameters.Add("calPoint4Phys", DbType.Double).Value = myCanSensors.CalPoint4Phys;

      command.Parameters.Add("offsetUnits", DbType.Double).Value = myCanSensors.OffsetUnits;
      command.Parameters.Add("factor", DbType.Double).Value = myCanSensors.Factor;
      // For the insert, the four limit values pass through DBUtilities.GetDoubleOrNull before
      // binding, while UpdateData binds them as plain doubles.
      command.Parameters.Add("limitWarnLower", DbType.Double).Value = DBUtilities.GetDoubleOrNull(myCanSensors.LimitWarnLower);
      command.Parameters.Add("limitWarnHigher", DbType.Double).Value = DBUtilities.GetDoubleOrNull(myCanSensors.LimitWarnHigher);
      command.Parameters.Add("limitWarnDelaySeconds", DbType.Int32).Value = myCanSensors.LimitWarnDelaySeconds;
      command.Parameters.Add("limitErrorLower", DbType.Double).Value = DBUtilities.GetDoubleOrNull(myCanSensors.LimitErrorLower);
      command.Parameters.Add("limitErrorHigher", DbType.Double).Value = DBUtilities.GetDoubleOrNull(myCanSensors.LimitErrorHigher);
      command.Parameters.Add("limitErrorDelaySeconds", DbType.Int32).Value = myCanSensors.LimitErrorDelaySeconds;
      command.Parameters.Add("hysteresis", DbType.Double).Value = myCanSensors.Hysteresis;
      // Valve ids go through the same helper as in UpdateData, so a missing valve and the
      // placeholder both give null.
      command.Parameters.Add("warnSignValveId", DbType.Int32).Value = GetIntOrNullValveKey1(myCanSensors.WarnSignValve);
      command.Parameters.Add("errorSignValveId", DbType.Int32).Value =GetIntOrNullValveKey1( myCanSensors.ErrorSignValve);

      // ExecuteNonQuery returns the number of rows inserted, and that number becomes this method's
      // result.
      rowCount = command.ExecuteNonQuery();

      // When the row count is not -1, GetIndexOfRow reads the id of the new row from CanSensors
      // and assigns it to Id, so that later UpdateData calls can use it as the key.
      if(rowCount!=-1)
      {
        myCanSensors.ModuleNr = myCanSensors.ModuleNr;
        myCanSensors.Id = GetIndexOfRow
          (DbId.CONFIG_MODULE, myCanSensors.ModuleNr, "CanSensors", "id");
      }
    }


    return rowCount;
  }




  /// <summary>
  /// Maps a stored valve id to a Valve. Both -1 and Int32.MinValue mean no output and return the
  /// shared SysPlaceholder.NoSignalOutput instance. Any other id becomes a new Valve reference in
  /// the given module; for example, id 7 in module 2 gives new Valve(2, 7).
  /// </summary>
  private Valve GetSignalValve(short moduleNr,int valveId)
  {
    if(valveId == -1 || valveId == Int32.MinValue)
      return SysPlaceholder.NoSignalOutput;

    return new Valve(moduleNr,valveId);
  }

  /// <summary>
  /// Reverse of GetSignalValve for writing: null and the NoSignalOutput placeholder both become a
  /// null id, and any other valve gives its Id.
  /// </summary>
  private int? GetIntOrNullValveKey1(Valve valve)
  {
    if(valve==null || valve.Equals(SysPlaceholder.NoSignalOutput))
      return null;

    return valve.Id;
  }


  #endregion ADD / UPDATE / REMOVE
}
