/*
 * Keeps the DrinkArticlesInUse table, which pairs an article id with a module id, on the
 * CONFIG_GLOBAL connection. Loading resolves each article id against the DrinkArticleCtl
 * reservoir, so drink articles must already be in that reservoir before these rows are read. Rows
 * whose article cannot be found give no object and are reported together with a DELETE statement
 * for the row. Updates, inserts and deletes address rows by the article and module pair, and
 * DeletMissingModule removes rows for modules no longer in the loaded module list.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class DrinkArticlesInUseFactory : SmartFactory
    {
        public DrinkArticlesInUseFactory()
            : base()
        {
            sqlSelectText = "SELECT * FROM DrinkArticlesInUse";
        }

        /// <summary>
        /// Returns null, not an object, whenever the referenced article is missing from the
        /// reservoir.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            DrinkArticlesInUse drinkArticlesInUse = new DrinkArticlesInUse();
            DrinkArticleCtl drinkArticleCtl = DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl();
            // The lookup key combines the module number being loaded with the row's ARTICLEID,
            // while MODULEID from the row is kept apart and stored on the result.
            DBKey key = new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ARTICLEID"));
            int moduleId = GetInt32FieldValue(sQLiteDataReader, "MODULEID");

            DrinkArticle drinkArticle = drinkArticleCtl.GetReservoir().GetSmartProduct(key, false);
            if (drinkArticle == null)
            {
                // An article id of 0 goes to DBUtilities.PerformErrorAndSolution together with the
                // connection; any other missing id is only logged, each case with a matching
                // DELETE statement.
                if(key.Key1.KeyInt32 == 0)
                {
                    // The suggested statement deletes just the row with articleId 0 for this
                    // module, for example moduleId 3 gives DELETE ... WHERE articleId=0 AND
                    // moduleId=3.
                    DBUtilities.PerformErrorAndSolution(new TaltanorErrorAndSolution(MessageType.ERROR_SERIOUS,
                        $"Fehler in DrinkArticlesInUse: Der Eintrag mit Artikel ID = 0, Module:{moduleId.ToString()} sollte gelöscht werden.",
                        $"DELETE FROM DrinkArticlesInUse WHERE articleId=0 AND moduleId={moduleId.ToString()}",
                        GetConnectionString(0, DbId.CONFIG_GLOBAL)), GetConnection(DbId.CONFIG_GLOBAL));
                    return null;
                }
                // The logged solution names the exact article and module pair, so article 12 in
                // module 3 gives WHERE articleId=12 AND moduleId=3.
                LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS,
                    $"Fehler in DrinkArticlesInUse: Der Artikel ID:{ key.Key1.KeyInt32.ToString()}, Module:{moduleId.ToString()} konnte nicht geladen werden",
                    $"DELETE FROM DrinkArticlesInUse WHERE articleId={key.Key1.KeyInt32.ToString()} AND moduleId={moduleId.ToString()}",
                    GetConnectionString(0, DbId.CONFIG_GLOBAL));
                return null;
            }
            drinkArticlesInUse.SetDrinkArticle(drinkArticle, moduleId);
            return drinkArticlesInUse;
        }

        /// <summary>
        /// The old pair comes from dbKey (Key1 article, Key2 module, both passed with true) and the
        /// new pair from the object (passed with false), so a row can be moved to another article
        /// or module.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int retVal = -1; // no success
            DrinkArticlesInUse drinkArticlesInUse = (DrinkArticlesInUse)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(connectionCommand, "DrinkArticlesInUse", false);
                sqlCommandGenerator.AddParameterInt32("articleId", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("moduleId", dbKey.Key2.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("articleId", drinkArticlesInUse.DrinkArticle.Id, false);
                sqlCommandGenerator.AddParameterInt32("moduleId", drinkArticlesInUse.ModuleId, false);
                retVal = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return retVal;
        }

        /// <summary>
        /// No id is read back after the insert, because the table is addressed by the article and
        /// module pair.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int retVal = -1; // no success
            DrinkArticlesInUse drinkArticlesInUse = (DrinkArticlesInUse)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                connectionCommand.CommandText = @"INSERT INTO DrinkArticlesInUse (articleId, moduleId) VALUES " +
                                                                           "(:articleId, :moduleId)";

                connectionCommand.Parameters.Add("articleId", System.Data.DbType.Int32).Value = drinkArticlesInUse.DrinkArticle.Id;
                connectionCommand.Parameters.Add("moduleId", System.Data.DbType.Int32).Value = drinkArticlesInUse.ModuleId;

                retVal = connectionCommand.ExecuteNonQuery();
            }
            return retVal;
        }

        /// <summary>
        /// Deletes by the pair held on the object, so it must still carry the same DrinkArticle and
        /// ModuleId it was loaded or inserted with.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int retVal = -1; // no success
            DrinkArticlesInUse drinkArticlesInUse = (DrinkArticlesInUse)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                connectionCommand.CommandText = "DELETE FROM DrinkArticlesInUse WHERE articleId=:articleId AND moduleId=:moduleId";
                connectionCommand.Parameters.Add("articleId", System.Data.DbType.Int32).Value = drinkArticlesInUse.DrinkArticle.Id;
                connectionCommand.Parameters.Add("moduleId", System.Data.DbType.Int32).Value = drinkArticlesInUse.ModuleId;

                retVal = connectionCommand.ExecuteNonQuery();
            }
            return retVal;
        }

        /// <summary>
        /// Builds an SQL list of the current module numbers and deletes every row whose moduleId is
        /// not in it; rows with a NULL moduleId are kept by the IS NOT NULL test.
        /// </summary>
        internal int DeletMissingModule()
        {
            int retVal = -1; // no success
            string moduleIdsInUse = "";

            // The first number opens the list and later ones append with a comma, so modules 1 and
            // 3 give ('1', '3').
            foreach (short moduleId in DataLoaderFactory.Instance.ModuleNumbers)
            {
                if (string.IsNullOrEmpty(moduleIdsInUse))
                {
                    moduleIdsInUse = $"('{moduleId.ToString()}'";
                }
                else
                {
                    moduleIdsInUse += $", '{moduleId.ToString()}'";
                }
            }
            // The closing bracket is appended after the loop whatever the number of modules.
            moduleIdsInUse += ")";

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                connectionCommand.CommandText = $"DELETE FROM DrinkArticlesInUse WHERE moduleId IS NOT NULL AND moduleId NOT IN{moduleIdsInUse}; ";

                retVal = connectionCommand.ExecuteNonQuery();
            }
            return retVal;
        }
    }
}
