/*
 * Maps rows of the TemplateDispencerData table in the CONFIGURATOR database to
 * TemplateDispencerData objects and writes them back. The base class runs the select text set in
 * the constructor and builds one object per row through NewSmartProduct. Updates, inserts and
 * deletes each open a command on the connection for the product's module. Enum properties are
 * stored as their integer values and cast back when read.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Template;

namespace ObsaTra.Model.DataFactory
{
  /// <summary>
  /// Factory for data access of TemplateDispencerData.
  /// </summary>
  public class TemplateDispencerDataFactory : SmartFactory
  {


    /// <summary>
    /// Creates the object for table TemplateDispencerData.
    /// </summary>
    public TemplateDispencerDataFactory()
    {
      sqlTableName = "TemplateDispencerData";
      // The base class presumably runs this query when loading, so it returns every row and column
      // of the table.
      sqlSelectText = "SELECT * FROM " + sqlTableName;
    }


    /// <summary>
    /// Create a new SmartProduct from reader.
    /// </summary>
    /// <param name="moduleNr">Id of ObsaTra module</param>
    /// <param name="reader">SQLiteDataReader to read data</param>
    /// <returns>Resulting TemplateDispencerData</returns>
    protected override SmartProduct NewSmartProduct(Int16 moduleNr, SQLiteDataReader reader)
    {
      // Each enum column is read as Int32 and cast directly, so an integer with no matching enum
      // member still yields a value rather than failing.
      TemplateDispencerData tmp = new TemplateDispencerData(GetInt32FieldValue(reader, "ID"))
      {
        TemplateDispencerId = GetInt32FieldValue(reader, "TEMPLATEDISPENCERID"),
        Description = GetStringFieldValue(reader, "DESCRIPTION"),
        ValveId = GetInt32FieldValue(reader, "VALVEID"),
        ValveTypeEnum = (ValveTypeEnum)GetInt32FieldValue(reader, "VALVETYPEENUM"),
        ValveMixPartnerId = GetInt32FieldValue(reader, "VALVEMIXPARTNERID"),
        FlowCounterId = GetInt32FieldValue(reader, "FLOWCOUNTERID"),
        FlowCounterTemplateID = GetInt32FieldValue(reader, "FLOWCOUNTERTEMPLATEID"),
        EmptyIndicatorId = GetInt32FieldValue(reader, "EMPTYINDICATORID"),
        EmptyIndicatorType = (EmptyIndicatorType)GetInt32FieldValue(reader, "EMPTYINDICATORTYPE"),
        EmptyIndicatorMode = (EmptyIndicatorMode)GetInt32FieldValue(reader, "EMPTYINDICATORMODE"),
        TapPoolId = GetInt32FieldValue(reader, "TAPPOOLID"),
        TapLayoutTypeEnum = (TapLayoutTypeEnum)GetInt32FieldValue(reader, "TAPLAYOUTTYPEENUM")

      };
      return tmp;
    }


    /// <summary>
    /// Update a TemplateDispencerData entry in database.
    /// </summary>
    /// <param name="smartProduct">TemplateDispencerData</param>
    /// <param name="dbKey">Key for update</param>
    /// <returns>Number of rows, updated. Shoild be 1.</returns>
    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
      TemplateDispencerData tmp = (TemplateDispencerData)smartProduct;
      int res;

      // The connection is chosen by the product's ModuleNr, so each module's configurator database
      // is written separately.
      using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIGURATOR, tmp.ModuleNr)))
      {
        SqlCommandGenerator generator = new SqlCommandGenerator(cmd, sqlTableName);
        // The id is taken from the dbKey argument, not from tmp.Id, and it is the only parameter
        // added with the flag set to true.
        generator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
        generator.AddParameterInt32("templateDispencerId", tmp.TemplateDispencerId);
        generator.AddParameterString("description", tmp.Description);
        generator.AddParameterInt32("valveId", tmp.ValveId);
        generator.AddParameterInt32("valveTypeEnum", (int)tmp.ValveTypeEnum);
        generator.AddParameterInt32("valveMixPartnerId", tmp.ValveMixPartnerId);
        generator.AddParameterInt32("flowCounterId", tmp.FlowCounterId);
        generator.AddParameterInt32("flowCounterTemplateID", tmp.FlowCounterTemplateID);
        generator.AddParameterInt32("emptyIndicatorId", tmp.EmptyIndicatorId);
        generator.AddParameterInt32("emptyIndicatorType", (int)tmp.EmptyIndicatorType);
        generator.AddParameterInt32("emptyIndicatorMode", (int)tmp.EmptyIndicatorMode);
        generator.AddParameterInt32("tapPoolId", tmp.TapPoolId);
        // Enums are cast to int so they match the integer columns that NewSmartProduct reads back.
        generator.AddParameterInt32("tapLayoutTypeEnum", (int)tmp.TapLayoutTypeEnum);
        // Returns the affected row count; 0 means no row carried that id.
        res = generator.GetUpdateCommand().ExecuteNonQuery();
      }
      return res;
    }

   
    internal override int AddData(SmartProduct smartProduct)
    {
      TemplateDispencerData tmp = (TemplateDispencerData)smartProduct;
      int res = -1;

      using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIGURATOR, tmp.ModuleNr)))
      {
        // The id column is left out, so the database assigns it. The :name placeholders bind to
        // the parameters added below.
        cmd.CommandText =
          "INSERT INTO " + sqlTableName +
          "(templateDispencerId, description," +
          "valveId, valveTypeEnum, valveMixPartnerId, flowCounterId, flowCounterTemplateID, " +
          "emptyIndicatorId, emptyIndicatorType, emptyIndicatorMode, tapPoolId, tapLayoutTypeEnum) VALUES " +
          "(:templateDispencerId, :description," +
          ":valveId, :valveTypeEnum, :valveMixPartnerId, :flowCounterId, :flowCounterTemplateID, " +
          ":emptyIndicatorId, :emptyIndicatorType, :emptyIndicatorMode, :tapPoolId, :tapLayoutTypeEnum)";
        cmd.Parameters.Add("templateDispencerId", DbType.Int32).Value = tmp.TemplateDispencerId;
        cmd.Parameters.Add("description", DbType.String).Value = tmp.Description;
        cmd.Parameters.Add("valveId", DbType.Int32).Value = tmp.ValveId;
        // The enum values are assigned without a cast, and the DbType.Int32 setting governs how
        // they are written.
        cmd.Parameters.Add("valveTypeEnum", DbType.Int32).Value = tmp.ValveTypeEnum;
        cmd.Parameters.Add("valveMixPartnerId", DbType.Int32).Value = tmp.ValveMixPartnerId;
        cmd.Parameters.Add("flowCounterId", DbType.Int32).Value = tmp.FlowCounterId;
        cmd.Parameters.Add("flowCounterTemplateID", DbType.Int32).Value = tmp.FlowCounterTemplateID;
        cmd.Parameters.Add("emptyIndicatorId", DbType.Int32).Value = tmp.EmptyIndicatorId;
        cmd.Parameters.Add("emptyIndicatorType", DbType.Int32).Value = tmp.EmptyIndicatorType;
        cmd.Parameters.Add("emptyIndicatorMode", DbType.Int32).Value = tmp.EmptyIndicatorMode;
        cmd.Parameters.Add("tapPoolId", DbType.Int32).Value = tmp.TapPoolId;
        cmd.Parameters.Add("tapLayoutTypeEnum", DbType.Int32).Value = tmp.TapLayoutTypeEnum;

        res = cmd.ExecuteNonQuery();
        // Only when the insert did not return -1 is the new row's id read back through
        // GetIndexOfRow and stored in tmp.Id.
        if (res != -1)
        {
          tmp.Id = GetIndexOfRow(DbId.CONFIGURATOR, smartProduct.ModuleNr, sqlTableName, "id");
        }
      }
      return res;
    }

    internal override int DeleteData(SmartProduct smartProduct)
    {
      TemplateDispencerData tmp = (TemplateDispencerData)smartProduct;
      int res;
      using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIGURATOR, tmp.ModuleNr)))
      {
        cmd.CommandText = "DELETE FROM " + sqlTableName + " WHERE id = :id";
        // Deletes by the product's own Id, unlike UpdateData, which uses the key passed in.
        cmd.Parameters.Add("id", DbType.Int32).Value = tmp.Id;


        res = cmd.ExecuteNonQuery();
      }
      return res;
    }
  }
}
