/*
 * Extends CanSensorFactory_65 with a DISABLED flag on each sensor row. Reading reuses the base
 * mapping and then adds the flag. The update and insert paths repeat the base code in full with
 * the disabled column added, so a column change in one class needs the same change in the other.
 * The base GetIntOrNullValveKey1 is private, so this class has its own copy of it.
 */
namespace ObsaTra.Model.DataFactory;

using System.Data;
using System.Data.SQLite;
using ObsaTra.Model.Data;


public class CanSensorFactory_66: CanSensorFactory_65
{
  /// <summary>
  /// Calls the base mapping first, which fills every other field, then reads DISABLED; the base
  /// returns SmartProduct, so the result is cast back to CanSensor before the flag is set.
  /// </summary>
  protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
  {
      var myCanSensor = (CanSensor)base.NewSmartProduct(moduleNr, sQLiteDataReader);
      myCanSensor.Disabled = GetBooleanFieldValue(sQLiteDataReader, "DISABLED");
      return myCanSensor;
  }



  #region ADD / UPDATE / REMOVE

  /// <summary>
  /// Replaces the base UpdateData completely instead of calling it, because its private overload
  /// below adds the disabled parameter; like the base, it opens and disposes its own command on the
  /// module's configuration database.
  /// </summary>
  internal override int UpdateData(SmartProduct smartProduct, DBKey? dbKey)
  {
    int rowCount = -1;
    CanSensor myCanSensors = (CanSensor)smartProduct;

    using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
      rowCount = UpdateData(dbKey, myCanSensors, command);

    return rowCount;
  }

  /// <summary>
  /// Builds the same parameter set as the base overload, including the id parameter with the true
  /// argument, and adds disabled at the end.
  /// </summary>
  private int UpdateData(DBKey dbKey, CanSensor myCanSensors, SQLiteCommand command)
  {
    SqlCommandGenerator commandGenerator = new(command, sqlTableName, false);
    commandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);

    // Subscribers write null for canNodeId and number; other sensors write their node id, or null
    // if none is attached.
    if(myCanSensors.IsSubscriber)
    {
      commandGenerator.AddParameterInt32("canNodeId", null);
      commandGenerator.AddParameterInt32("number", null);
    }
    else
    {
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

    // The share settings go through ShareCodec.ToDbString, matching the Apply call in the base
    // reader.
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
    // Valve ids use this class's GetIntOrNullValveKey1, so a missing valve and the placeholder
    // both give null.
    commandGenerator.AddParameterInt32("warnSignValveId",GetIntOrNullValveKey1(myCanSensors.WarnSignValve));
    commandGenerator.AddParameterInt32("errorSignValveId",GetIntOrNullValveKey1(myCanSensors.ErrorSignValve));

    // This is the only column this update writes beyond the base set; it is read back as DISABLED
    // in NewSmartProduct.
    commandGenerator.AddParameterBoolean("disabled", myCanSensors.Disabled);

    return commandGenerator.GetUpdateCommand().ExecuteNonQuery();
  }


  /// <summary>
  /// Inserts with the same columns as the base AddData plus disabled. The column list and the
  /// VALUES list must stay in the same order as each other, while the parameters below are bound by
  /// name.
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
        $" hysteresis, warnSignValveId, errorSignValveId, disabled)" +
        $" VALUES(:canNodeId, :number, :text, :info, :displayIds, :repeatIntervalSeconds, :share, :type," +
        $" :format, :unit, :calPoint1Raw, :calPoint1Phys, :calPoint2Raw, :calPoint2Phys, :calPoint3Raw, :calPoint3Phys, :calPoint4Raw, :calPoint4Phys," +
        $" :offsetUnits, :factor, :limitWarnLower, :limitWarnHigher, :limitWarnDelaySeconds, :limitErrorLower, :limitErrorHigher, :limitErrorDelaySeconds," +
        $" :hysteresis, :warnSignValveId, :errorSignValveId, :disabled)";

      if(myCanSensors.IsSubscriber)
      {
        // Subscribers get null for both canNodeId and number, as on the update path.
        command.Parameters.Add("canNodeId", DbType.Int32).Value = null;
        command.Parameters.Add("number", DbType.Int32).Value = null;
      }
      else
      {
        // CanNode?.Id gives null when no node is attached.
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
      // For the insert, the limit values pass through DBUtilities.GetDoubleOrNull, as in the base
      // insert.
      command.Parameters.Add("limitWarnLower", DbType.Double).Value = DBUtilities.GetDoubleOrNull(myCanSensors.LimitWarnLower);
      command.Parameters.Add("limitWarnHigher", DbType.Double).Value = DBUtilities.GetDoubleOrNull(myCanSensors.LimitWarnHigher);
      command.Parameters.Add("limitWarnDelaySeconds", DbType.Int32).Value = myCanSensors.LimitWarnDelaySeconds;
      command.Parameters.Add("limitErrorLower", DbType.Double).Value = DBUtilities.GetDoubleOrNull(myCanSensors.LimitErrorLower);
      command.Parameters.Add("limitErrorHigher", DbType.Double).Value = DBUtilities.GetDoubleOrNull(myCanSensors.LimitErrorHigher);
      command.Parameters.Add("limitErrorDelaySeconds", DbType.Int32).Value = myCanSensors.LimitErrorDelaySeconds;
      command.Parameters.Add("hysteresis", DbType.Double).Value = myCanSensors.Hysteresis;
      command.Parameters.Add("warnSignValveId", DbType.Int32).Value = GetIntOrNullValveKey1(myCanSensors.WarnSignValve);
      command.Parameters.Add("errorSignValveId", DbType.Int32).Value =GetIntOrNullValveKey1( myCanSensors.ErrorSignValve);

      // The flag is bound as DbType.Boolean for the disabled column that this class adds.
      command.Parameters.Add("disabled", DbType.Boolean).Value = myCanSensors.Disabled;

      rowCount = command.ExecuteNonQuery();

      // When the row count is not -1, the new row's id is read through GetIndexOfRow and stored on
      // the sensor, so that later updates can use it as the key.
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
  /// Copy of the base helper, needed because the base one is private: null or the NoSignalOutput
  /// placeholder give a null id, and any other valve gives its Id.
  /// </summary>
  private int? GetIntOrNullValveKey1(Valve valve)
  {
    if(valve==null || valve.Equals(SysPlaceholder.NoSignalOutput))
      return null;

    return valve.Id;
  }


  #endregion ADD / UPDATE / REMOVE
}
