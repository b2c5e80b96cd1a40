/*
 * Maps rows of the DrinkArticles table to DrinkArticle objects and writes them back, all on the
 * CONFIG_GLOBAL connection. NewSmartProduct turns one reader row into an article, UpdateData
 * rewrites the row addressed by a DBKey, and AddData inserts a new row and then copies the
 * database id back onto the article. The short names and the global article reference pass through
 * helper conversions in both directions, so reading and writing must stay matched. Linked groups
 * and global articles are created here holding only their ids.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class DrinkArticleFactory_65 : DrinkArticleFactory
    {
        public DrinkArticleFactory_65()
            : base()
        {
            // NewSmartProduct reads columns by name, so this SELECT * must return every column
            // read there.
            sqlSelectText = "SELECT * FROM DrinkArticles";
        }

        /// <summary>
        /// Builds one DrinkArticle from the current reader row; the caller owns advancing the
        /// reader, and this method only reads fields of the row it is given.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            DrinkArticle drinkArticle = new DrinkArticle();
            drinkArticle.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
            drinkArticle.Name = GetStringFieldValue(sQLiteDataReader, "NAME");
            drinkArticle.Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION");
            // The single SHORTNAME column carries both short names: SetShortName applies it to the
            // article here, and BuildShortName joins ShortName1 and ShortName2 when saving, so the
            // two helpers must stay in step.
            SetShortName(drinkArticle, GetStringFieldValue(sQLiteDataReader, "SHORTNAME"));
            drinkArticle.Plu = GetInt32FieldValue(sQLiteDataReader, "PLU");
            // TYPE is stored as an integer and cast to the enum with no range check, so any stored
            // number becomes an enum value even if it matches no named member.
            drinkArticle.SetType((DrinkArticleTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE"));
            // The raw id goes through GetGlobalArticle, so sentinel ids become the shared
            // placeholder and are not wrapped as real global articles.
            drinkArticle.GlobalArticle = GetGlobalArticle(GetInt32FieldValue(sQLiteDataReader, "GLOBALARTICLEID"));
            drinkArticle.PluRange = GetInt32FieldValue(sQLiteDataReader, "PLURANGE");
            drinkArticle.CashArticleName = GetStringFieldValue(sQLiteDataReader, "CASHARTICLENAME");
            drinkArticle.DefaultAmount = GetInt32FieldValue(sQLiteDataReader, "DEFAULTAMOUNT");
            drinkArticle.ImageId = GetInt32FieldValue(sQLiteDataReader, "IMAGEID");
            // The four prices are whole cents, so a price of 2.50 is stored and read as 250.
            drinkArticle.Price1InCent = GetInt32FieldValue(sQLiteDataReader, "PRICE1INCENT");
            drinkArticle.Price2InCent = GetInt32FieldValue(sQLiteDataReader, "PRICE2INCENT");
            drinkArticle.Price3InCent = GetInt32FieldValue(sQLiteDataReader, "PRICE3INCENT");
            drinkArticle.Price4InCent = GetInt32FieldValue(sQLiteDataReader, "PRICE4INCENT");
            // Only the group id is set on this new DrinkArticleGroup; its other fields are not
            // loaded here.
            drinkArticle.DrinkArticleGroup = new DrinkArticleGroup(GetInt32FieldValue(sQLiteDataReader, "DRINKARTICLEGROUPID"));
            return drinkArticle;
        }

        /// <summary>
        /// Treats -1, int.MinValue and 0 as "no global article" and returns
        /// SysPlaceholder.NoGlobalArticle for them; any other id, for example 17, gives new
        /// GlobalArticle(17).
        /// </summary>
        private GlobalArticle GetGlobalArticle(int globalArticleId)
        {
            if (globalArticleId == -1 || globalArticleId == int.MinValue || globalArticleId == 0)
            {
                return SysPlaceholder.NoGlobalArticle;
            }
            else
            {
                return new GlobalArticle(globalArticleId);
            }
        }

        /// <summary>
        /// The row to change is chosen by dbKey.Key1, not by drinkArticle.Id, so the caller's key
        /// decides which row is overwritten; the id parameter is the only one passed with true.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int retVal = -1; // no success
            DrinkArticle drinkArticle = (DrinkArticle)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(connectionCommand, "DrinkArticles", false);
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterString("name", drinkArticle.Name, false);
                sqlCommandGenerator.AddParameterString("description", drinkArticle.Description, false);
                // Writes the combined short-name string, the form that SetShortName receives on
                // the next load.
                sqlCommandGenerator.AddParameterString("shortName", BuildShortName(drinkArticle.ShortName1, drinkArticle.ShortName2), false);
                sqlCommandGenerator.AddParameterInt32("plu", drinkArticle.Plu, false);
                sqlCommandGenerator.AddParameterInt32("type", (int)drinkArticle.Type, false);
                sqlCommandGenerator.AddParameterInt32("drinkArticleGroupId", drinkArticle.DrinkArticleGroup.Id, false);
                sqlCommandGenerator.AddParameterInt32("globalArticleId", drinkArticle.GlobalArticle.Id, false);
                sqlCommandGenerator.AddParameterInt32("pluRange", drinkArticle.PluRange, false);
                sqlCommandGenerator.AddParameterString("cashArticleName", drinkArticle.CashArticleName, false);
                sqlCommandGenerator.AddParameterInt32("defaultAmount", drinkArticle.DefaultAmount, false);
                sqlCommandGenerator.AddParameterInt32("imageId", drinkArticle.ImageId, false);
                sqlCommandGenerator.AddParameterInt32("price1InCent", drinkArticle.Price1InCent, false);
                sqlCommandGenerator.AddParameterInt32("price2InCent", drinkArticle.Price2InCent, false);
                sqlCommandGenerator.AddParameterInt32("price3InCent", drinkArticle.Price3InCent, false);
                sqlCommandGenerator.AddParameterInt32("price4InCent", drinkArticle.Price4InCent, false);
                // Returns the ExecuteNonQuery row count, so 0 means no row had the given id; -1
                // stays only if an exception leaves the method.
                retVal = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return retVal;
        }

        /// <summary>
        /// Inserts without an id column, so the database assigns it; the article's Id is set only
        /// after a successful insert.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int retVal = -1; // no success
            DrinkArticle drinkArticle = (DrinkArticle)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // The INSERT column list and the parameters below must match by name; the
                // statement's colon-prefixed names bind to parameters added without the colon.
                connectionCommand.CommandText = @"INSERT INTO DrinkArticles (name, description, shortName, plu, type, drinkArticleGroupId, pluRange, cashArticleName, defaultAmount, globalArticleId, imageId, price1InCent, price2InCent, price3InCent, price4InCent) VALUES " +
                                                                           "(:name, :description, :shortName, :plu, :type, :drinkArticleGroupId, :pluRange, :cashArticleName, :defaultAmount, :globalArticleId, :imageId, :price1InCent, :price2InCent, :price3InCent, :price4InCent)";

                connectionCommand.Parameters.Add("name", System.Data.DbType.String).Value = drinkArticle.Name;
                connectionCommand.Parameters.Add("description", System.Data.DbType.String).Value = drinkArticle.Description;
                connectionCommand.Parameters.Add("shortName", System.Data.DbType.String).Value = BuildShortName(drinkArticle.ShortName1, drinkArticle.ShortName2);
                // Plu and ImageId pass through DBUtilities.GetIntOrNull before binding, unlike the
                // other integer fields, which are bound as they are.
                connectionCommand.Parameters.Add("plu", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(drinkArticle.Plu);
                connectionCommand.Parameters.Add("type", System.Data.DbType.Int32).Value = drinkArticle.Type;
                connectionCommand.Parameters.Add("drinkArticleGroupId", System.Data.DbType.Int32).Value = drinkArticle.DrinkArticleGroup.Id;
                connectionCommand.Parameters.Add("globalArticleId", System.Data.DbType.Int32).Value = drinkArticle.GlobalArticle.Id;
                connectionCommand.Parameters.Add("pluRange", System.Data.DbType.Int32).Value = drinkArticle.PluRange;
                connectionCommand.Parameters.Add("cashArticleName", System.Data.DbType.String).Value = drinkArticle.CashArticleName;
                connectionCommand.Parameters.Add("defaultAmount", System.Data.DbType.Int32).Value = drinkArticle.DefaultAmount;
                connectionCommand.Parameters.Add("imageId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(drinkArticle.ImageId);
                connectionCommand.Parameters.Add("price1InCent", System.Data.DbType.Int32).Value = drinkArticle.Price1InCent;
                connectionCommand.Parameters.Add("price2InCent", System.Data.DbType.Int32).Value = drinkArticle.Price2InCent;
                connectionCommand.Parameters.Add("price3InCent", System.Data.DbType.Int32).Value = drinkArticle.Price3InCent;
                connectionCommand.Parameters.Add("price4InCent", System.Data.DbType.Int32).Value = drinkArticle.Price4InCent;

                retVal = connectionCommand.ExecuteNonQuery();
                // Reads the new id back only when the insert reported a result other than -1;
                // otherwise Id keeps its earlier value.
                if (retVal != -1)
                {
                    // GetIndexOfRow is called on the same command scope right after the insert, so
                    // the id lookup follows the write it belongs to.
                    drinkArticle.Id = GetIndexOfRow(DbId.CONFIG_GLOBAL, smartProduct.ModuleNr, "DrinkArticles", "id");
                }
            }
            return retVal;
        }
    }
}
