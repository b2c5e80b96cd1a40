/*
 * Reads and writes rows of the TemplateDispencer table in the CONFIGURATOR database. Each row
 * holds an id plus four text fields: type, description, second description and image. The base
 * class loads all rows with the constructor's select, and the update, insert and delete overrides
 * each build a command on the product module's connection. Each of the three returns the affected
 * row count.
 */
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Template;

namespace ObsaTra.Model.DataFactory
{
  /// <summary>
  /// Factory for data access of TemplateDispencer.
  /// </summary>
  public class TemplateDispencerFactory : SmartFactory
  {


    /// <summary>
    /// Creates the object for table TemplateDispencer.
    /// </summary>
    public TemplateDispencerFactory()
    {
      sqlTableName = "TemplateDispencer";
      sqlSelectText = "SELECT * FROM " + sqlTableName;
    }


    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
      // All four text columns are read with GetStringFieldValue, and the ID column is passed to
      // the constructor.
      TemplateDispencer tmp = new TemplateDispencer(GetInt32FieldValue(sQLiteDataReader, "ID"))
      {
        Type = GetStringFieldValue(sQLiteDataReader, "TYPE"),
        Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
        Description2 = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION2"),
        Image = GetStringFieldValue(sQLiteDataReader, "IMAGE"),

      };
      return tmp;
    }

    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
      int res = -1;
      TemplateDispencer tmp = (TemplateDispencer)smartProduct;
      using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIGURATOR, smartProduct.ModuleNr)))
      {
        SqlCommandGenerator generator = new SqlCommandGenerator(cmd, sqlTableName);
        // The row is matched on the dbKey passed in; only the id parameter carries the true flag.
        generator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
        generator.AddParameterString("type", tmp.Type);
        generator.AddParameterString("description", tmp.Description);
        generator.AddParameterString("description2", tmp.Description2);
        generator.AddParameterString("image", tmp.Image);

        res = generator.GetUpdateCommand().ExecuteNonQuery();
      }
      return res;
    }
    internal override int AddData(SmartProduct smartProduct)
    {
      int res = -1;
      TemplateDispencer tmp = (TemplateDispencer)smartProduct;

      using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIGURATOR, smartProduct.ModuleNr)))
      {
        // The id is not listed, so the database assigns it and it is read back after the insert.
        cmd.CommandText = "INSERT INTO " + sqlTableName + "(type, description, description2, image) VALUES " +
          "(:type, :description, :description2, :image)";
        cmd.Parameters.Add("type", DbType.String).Value = tmp.Type;
        cmd.Parameters.Add("description", DbType.String).Value = tmp.Description;
        cmd.Parameters.Add("description2", DbType.String).Value = tmp.Description2;
        cmd.Parameters.Add("image", DbType.String).Value = tmp.Image;

        res = cmd.ExecuteNonQuery();
        // Stores the generated id on the product only when the insert did not report -1.
        if (res != -1)
        {
          tmp.Id = GetIndexOfRow(DbId.CONFIGURATOR, smartProduct.ModuleNr, sqlTableName, "id");
        }
      }
      return res;
    }

    internal override int DeleteData(SmartProduct smartProduct)
    {
      int res = -1;
      TemplateDispencer tmp = (TemplateDispencer)smartProduct;
      using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIGURATOR, smartProduct.ModuleNr)))
      {
        cmd.CommandText = "DELETE FROM " + sqlTableName + " WHERE id=:id";
        // Matches the row by the product's Id, not by a key argument.
        cmd.Parameters.Add("id", DbType.Int32).Value = tmp.Id;
        res = cmd.ExecuteNonQuery();
      }
      return res;

    }
  }
}
