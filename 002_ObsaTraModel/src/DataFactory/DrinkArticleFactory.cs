using System;
using System.Data;

using System.Data.SQLite;

using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
  /// <summary>
  /// Object factory responsible for handling version _48 of the <see cref="DrinkArticle"/> objects.
  /// </summary>
  public class DrinkArticleFactory : SmartFactory
  {
    /// <summary>
    /// Create a new instance of a DrinkArticleFactory
    /// </summary>
    public DrinkArticleFactory() : base()
	  {
      // The column layout read here is the version 48 one, with groupId instead of poolGroupId.
      this.sqlSelectText = "SELECT * FROM DrinkArticles";
      // Note: This is forced, as the base class will also look in to the SETTING table of the machine
      // configuration DB for information about the image table. The general approach is, that an application
      // general database (e.g. the DefaultDatabase) contains this table independent of any worker database.
      // Accessing the settings is done via the current worker database. To overcome this it forces
      // the application default connection here which is the DefaultDatabase.
      this.FixSQLiteTaltanorConnection = null;
    }

    /// <summary>
    /// Create a new <see cref="DrinkArticle"/> instance from the active record in the SQLite data reader.
    /// </summary>
    /// <param name="moduleNr">Defines the machine module number.</param>
    /// <param name="sQLiteDataReader">Provides the record read from the database.</param>
    /// <returns>A <see cref="DrinkArticle"/> object instance.</returns>
    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
      DrinkArticle myDrinkArticle = new DrinkArticle();
      myDrinkArticle.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
      myDrinkArticle.Name = GetStringFieldValue(sQLiteDataReader, "NAME");
      SetShortName(myDrinkArticle, GetStringFieldValue(sQLiteDataReader, "SHORTNAME"));
      myDrinkArticle.Plu = GetInt32FieldValue(sQLiteDataReader, "PLU");
      myDrinkArticle.SetType((DrinkArticleTypeEnum)GetInt32FieldValue(sQLiteDataReader, "STATE"));
      myDrinkArticle.GroupId_obsolete = GetInt32FieldValue(sQLiteDataReader, "GROUPID");
      myDrinkArticle.ProductGroupId__obsolete = GetInt32FieldValue(sQLiteDataReader, "PRODUCTGROUPID");
      myDrinkArticle.GlobalArticle = SysPlaceholder.NoGlobalArticle;
      myDrinkArticle.PluRange = GetInt32FieldValue(sQLiteDataReader, "PLURANGE");
      myDrinkArticle.CashArticleName = GetStringFieldValue(sQLiteDataReader, "CASHARTICLENAME");
      myDrinkArticle.DefaultAmount = GetInt32FieldValue(sQLiteDataReader, "DEFAULTAMOUNT");
      // In this layout the article group comes from the groupId column, the same value stored in
      // GroupId_obsolete.
      myDrinkArticle.DrinkArticleGroup = new DrinkArticleGroup(GetInt32FieldValue(sQLiteDataReader, "GROUPID"));
      return myDrinkArticle;
    }

    /// <summary>
    /// Splits the stored short name at newlines into two lines; further lines are dropped and null
    /// or empty gives two empty lines. Example: "Cola\nZero" gives "Cola" and "Zero".
    /// </summary>
    internal void SetShortName(DrinkArticle myDrinkArticles, string shortName)
    {
      myDrinkArticles.ShortName1 = string.Empty;
      myDrinkArticles.ShortName2 = string.Empty;
      if (!string.IsNullOrEmpty(shortName))
      {
        // A trailing carriage return from a CRLF text stays on the first line.
        string[] myShortNameParts = shortName.Split(new char[] { '\n' });
        if (myShortNameParts.Length > 0)
        {
          myDrinkArticles.ShortName1 = myShortNameParts[0];
          if (myShortNameParts.Length > 1)
          {
            myDrinkArticles.ShortName2 = myShortNameParts[1];
          }
        }
      }
    }

    /// <summary>
    /// Update the existing record in the database.
    /// </summary>
    /// <param name="smartProduct">The <see cref="DrinkArticle"/> instance holding the record values.</param>
    /// <param name="dbKey">The DataKey identifying the record key.</param>
    /// <returns>The number of rows.</returns>
    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
      int myResult = -1;
      DrinkArticle myDrinkArtile = (DrinkArticle)smartProduct;
      using (SQLiteCommand myCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
      {
        // Update the base row.
        SqlCommandGenerator myCommandGenerator = new SqlCommandGenerator(myCommand, "DrinkArticles", false);
        myCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
        myCommandGenerator.AddParameterString("name", myDrinkArtile.Name, false);
        myCommandGenerator.AddParameterString("shortName", BuildShortName(myDrinkArtile.ShortName1, myDrinkArtile.ShortName2), false);
        myCommandGenerator.AddParameterInt32("plu", myDrinkArtile.Plu, false);
        myCommandGenerator.AddParameterInt32("state", (int)myDrinkArtile.Type, false);
        myCommandGenerator.AddParameterInt32("groupId", myDrinkArtile.GroupId_obsolete, false);
        myCommandGenerator.AddParameterInt32("productGroupId", myDrinkArtile.ProductGroupId__obsolete, false);
        myCommandGenerator.AddParameterInt32("pluRange", myDrinkArtile.PluRange, false);
        myCommandGenerator.AddParameterString("cashArticleName", myDrinkArtile.CashArticleName, false);
        myCommandGenerator.AddParameterInt32("defaultAmount", myDrinkArtile.DefaultAmount, false);
        myResult = myCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
      }
      return myResult;
    }

    /// <summary>
    /// Joins the two lines with a newline and strips a trailing newline, so "Cola" and "" give
    /// "Cola", which SetShortName reads back unchanged.
    /// </summary>
    internal string BuildShortName(string shortName1, string shortName2)
    {
      // The carriage return is trimmed before the newline, so only a CR that is the very last
      // character after trailing newlines are removed is left; a line ending in "\r\n" loses only
      // the final newline.
      return (shortName1 + "\n" + shortName2).TrimEnd('\r').TrimEnd('\n');
    }

    /// <summary>
    /// Add the new data into a new database record.
    /// </summary>
    /// <param name="smartProduct">The <see cref="DrinkArticle"/> instance holding the record values.</param>
    /// <returns>The number of rows.</returns>
    internal override int AddData(SmartProduct smartProduct)
    {
      int myResult = -1;
      DrinkArticle myDrinkArtile = (DrinkArticle)smartProduct;
      using (SQLiteCommand myCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
      {
        // The group is written to the groupId column, which is where NewSmartProduct reads the
        // group back from.
        myCommand.CommandText = "INSERT INTO DrinkArticles (name, shortName, plu, state, groupId, productGroupId, pluRange, cashArticleName, defaultAmount) VALUES (:name, :shortName, :plu, :state, :groupId, :productGroupId, :pluRange, :cashArticleName, :defaultAmount)";
        myCommand.Parameters.Add("name", System.Data.DbType.String).Value = myDrinkArtile.Name;
        myCommand.Parameters.Add("shortName", System.Data.DbType.String).Value = BuildShortName(myDrinkArtile.ShortName1, myDrinkArtile.ShortName2);
        myCommand.Parameters.Add("plu", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(myDrinkArtile.Plu);
        myCommand.Parameters.Add("state", System.Data.DbType.Int32).Value = myDrinkArtile.Type;
        myCommand.Parameters.Add("groupId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(myDrinkArtile.GroupId_obsolete);
        myCommand.Parameters.Add("productGroupId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(myDrinkArtile.ProductGroupId__obsolete);
        myCommand.Parameters.Add("pluRange", System.Data.DbType.Int32).Value = myDrinkArtile.PluRange;
        myCommand.Parameters.Add("cashArticleName", System.Data.DbType.String).Value = myDrinkArtile.CashArticleName;
        myCommand.Parameters.Add("defaultAmount", System.Data.DbType.Int32).Value = myDrinkArtile.DefaultAmount;
        myResult = myCommand.ExecuteNonQuery();
        if (myResult != -1)
        {
          // GetIndexOfRow is asked for the id after the insert; its result becomes the article's
          // key for later updates and deletes.
          myDrinkArtile.Id = GetIndexOfRow(DbId.CONFIG_GLOBAL, smartProduct.ModuleNr, "DrinkArticles", "id");
        }
      }
      return myResult;
    }

    /// <summary>
    /// Delete the database record corresponding to the <see cref="DrinkArticle"/> instance.
    /// </summary>
    /// <param name="smartProduct">The <see cref="DrinkArticle"/> instance holding the record values.</param>
    /// <returns>The number of rows.</returns>
    internal override int DeleteData(SmartProduct smartProduct)
    {
      int myResult = -1;
      DrinkArticle myDrinkArtile = (DrinkArticle)smartProduct;
      using (SQLiteCommand myCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
      {
        // Shared by all versions, since the id column exists in every layout.
        myCommand.CommandText = "DELETE FROM DrinkArticles WHERE id=:id";
        myCommand.Parameters.Add("id", DbType.Int32).Value = myDrinkArtile.Id;
        myResult = myCommand.ExecuteNonQuery();
      }
      return myResult;
    }
  }
}
