/*
 * Reads and writes DrinkArticles rows that include poolGroupId, globalArticleId and imageId
 * columns. It overrides DrinkArticleFactory's reader, update and insert, and keeps that class's
 * delete, short-name helpers and constructor settings. Short names go through SetShortName when
 * read and BuildShortName when written. The pool group id from the row becomes a new
 * DrinkArticleGroup, and every write stores -1 as globalArticleId. After an insert whose count is
 * not -1, the article's Id is filled from GetIndexOfRow.
 */
using System;

using System.Data.SQLite;

using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
  /// <summary>
  /// Object factory responsible for handling version _52 of the <see cref="DrinkArticle"/> objects.
  /// </summary>
  public class DrinkArticleFactory_52 : DrinkArticleFactory
  {
    /// <summary>
    /// Create a new instance of a DrinkArticleFactory
    /// </summary>
    public DrinkArticleFactory_52()
      : base()
    {
      // Repeats the select text the base constructor already set. base() has also set
      // FixSQLiteTaltanorConnection to null, and that setting stays in effect here.
      this.sqlSelectText = "SELECT * FROM DrinkArticles";
    }

    /// <summary>
    /// Create a new <see cref="DrinkArticle"/> instance from the active record in the SQLite data reader.
    /// </summary>
    /// <param name="moduleNr">Defines the machine module number.</param>
    /// <param name="sQLiteDataReader">Provides the record read from the database.</param>
    /// <returns>A <see cref="DrinkArticle"/> object instance.</returns>
    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
      // moduleNr is not used. GlobalArticle is always set to SysPlaceholder.NoGlobalArticle and is
      // not read from the globalArticleId column.
      DrinkArticle myDrinkArticle = new DrinkArticle();
      myDrinkArticle.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
      myDrinkArticle.Name = GetStringFieldValue(sQLiteDataReader, "NAME");
      // SetShortName splits the stored text at '\n', so "Cola\nZero" gives ShortName1 "Cola" and
      // ShortName2 "Zero". Null or empty text gives two empty strings, and any part after the
      // second is dropped.
      SetShortName(myDrinkArticle, GetStringFieldValue(sQLiteDataReader, "SHORTNAME"));
      myDrinkArticle.Plu = GetInt32FieldValue(sQLiteDataReader, "PLU");
      // Casting an int to the enum does not check the value, so an unknown STATE number reaches
      // SetType unchanged.
      myDrinkArticle.SetType((DrinkArticleTypeEnum)GetInt32FieldValue(sQLiteDataReader, "STATE"));
      myDrinkArticle.ProductGroupId__obsolete = GetInt32FieldValue(sQLiteDataReader, "PRODUCTGROUPID");
      myDrinkArticle.DrinkArticleGroup = new DrinkArticleGroup(GetInt32FieldValue(sQLiteDataReader, "POOLGROUPID"));
      myDrinkArticle.GlobalArticle = SysPlaceholder.NoGlobalArticle;
      myDrinkArticle.PluRange = GetInt32FieldValue(sQLiteDataReader, "PLURANGE");
      myDrinkArticle.CashArticleName = GetStringFieldValue(sQLiteDataReader, "CASHARTICLENAME");
      myDrinkArticle.DefaultAmount = GetInt32FieldValue(sQLiteDataReader, "DEFAULTAMOUNT");
      myDrinkArticle.ImageId = GetInt32FieldValue(sQLiteDataReader, "IMAGEID");
      myDrinkArticle.DrinkArticleGroup = new DrinkArticleGroup(GetInt32FieldValue(sQLiteDataReader, "POOLGROUPID"));
      return myDrinkArticle;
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
      // The cast throws InvalidCastException unless the product is a DrinkArticle.
      DrinkArticle myDrinkArtile = (DrinkArticle)smartProduct;
      using (SQLiteCommand myCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
      {
        // Update the base row.
        SqlCommandGenerator myCommandGenerator = new SqlCommandGenerator(myCommand, "DrinkArticles", false);
        // The key comes from dbKey, not from the article's Id, so the row updated is the one dbKey
        // names even when the two differ.
        myCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
        myCommandGenerator.AddParameterString("name", myDrinkArtile.Name, false);
        // BuildShortName joins the parts with '\n', then trims trailing '\r' and trailing '\n'.
        // For example, ("Cola", "") gives "Cola\n" and then "Cola", so a missing second part
        // leaves no separator.
        myCommandGenerator.AddParameterString("shortName", BuildShortName(myDrinkArtile.ShortName1, myDrinkArtile.ShortName2), false);
        myCommandGenerator.AddParameterInt32("plu", myDrinkArtile.Plu, false);
        myCommandGenerator.AddParameterInt32("state", (int)myDrinkArtile.Type, false);
        myCommandGenerator.AddParameterInt32("productGroupId", myDrinkArtile.ProductGroupId__obsolete, false);
        // DrinkArticleGroup must be non-null here, or reading its Id throws
        // NullReferenceException.
        myCommandGenerator.AddParameterInt32("poolGroupId", myDrinkArtile.DrinkArticleGroup.Id, false);
        // globalArticleId is written as -1 on every update, whatever GlobalArticle holds.
        myCommandGenerator.AddParameterInt32("globalArticleId", -1, false);
        myCommandGenerator.AddParameterInt32("pluRange", myDrinkArtile.PluRange, false);
        myCommandGenerator.AddParameterString("cashArticleName", myDrinkArtile.CashArticleName, false);
        myCommandGenerator.AddParameterInt32("defaultAmount", myDrinkArtile.DefaultAmount, false);
        myCommandGenerator.AddParameterInt32("imageId", myDrinkArtile.ImageId, false);
        myResult = myCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
      }
      return myResult;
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
        // The id column is not listed. Each of the eleven colon placeholders is bound by name to
        // one parameter added below.
        myCommand.CommandText = "INSERT INTO DrinkArticles (name, shortName, plu, state, productGroupId, poolGroupId, pluRange, cashArticleName, defaultAmount, globalArticleId, imageId) VALUES (:name, :shortName, :plu, :state, :productGroupId, :poolGroupId, :pluRange, :cashArticleName, :defaultAmount, :globalArticleId, :imageId)";
        myCommand.Parameters.Add("name", System.Data.DbType.String).Value = myDrinkArtile.Name;
        myCommand.Parameters.Add("shortName", System.Data.DbType.String).Value = BuildShortName(myDrinkArtile.ShortName1, myDrinkArtile.ShortName2);
        // Plu, ProductGroupId__obsolete and ImageId go through DBUtilities.GetIntOrNull before
        // binding. poolGroupId, pluRange and defaultAmount are bound as they are.
        myCommand.Parameters.Add("plu", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(myDrinkArtile.Plu);
        myCommand.Parameters.Add("state", System.Data.DbType.Int32).Value = myDrinkArtile.Type;
        myCommand.Parameters.Add("productGroupId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(myDrinkArtile.ProductGroupId__obsolete);
        myCommand.Parameters.Add("poolGroupId", System.Data.DbType.Int32).Value = myDrinkArtile.DrinkArticleGroup.Id;
        myCommand.Parameters.Add("globalArticleId", System.Data.DbType.Int32).Value = -1;
        myCommand.Parameters.Add("pluRange", System.Data.DbType.Int32).Value = myDrinkArtile.PluRange;
        myCommand.Parameters.Add("cashArticleName", System.Data.DbType.String).Value = myDrinkArtile.CashArticleName;
        myCommand.Parameters.Add("defaultAmount", System.Data.DbType.Int32).Value = myDrinkArtile.DefaultAmount;
        myCommand.Parameters.Add("imageId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(myDrinkArtile.ImageId);
        myResult = myCommand.ExecuteNonQuery();
        // The Id is set only when ExecuteNonQuery did not return -1. GetIndexOfRow is asked for
        // the id column of DrinkArticles on CONFIG_GLOBAL, using the article's ModuleNr.
        if (myResult != -1)
        {
          myDrinkArtile.Id = GetIndexOfRow(DbId.CONFIG_GLOBAL, smartProduct.ModuleNr, "DrinkArticles", "id");
        }
      }
      return myResult;
    }
  }
}
