/*
 * Converts a module's RCD articles to and from a semicolon-separated table. GenerateExport loads
 * the module's RCD articles and writes a header row. It then writes, for each article, an RCD row,
 * a key row per product key (optionally followed by that key's follow-loan rows) and a transponder
 * row per code. GenerateImport reads a CSV/XLS table in row order: each RCD row starts a new
 * article, and the key, follow-loan and transponder rows after it attach to that article. Existing
 * keys and drink articles are reused where they match; unmatched ones are created with
 * int.MinValue ids. Both Generate methods reload actRcdArticles, which the import helpers read,
 * and DoImort saves an imported list.
 */
using ExcelDataReader;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ObsaTra.Model.Components
{
    internal class RcdImportExport
    {
        private readonly RcdArticleCtl rcdArticleCtl;
        private readonly DedicatedArticleCtl dedicatedArticleCtl;
        private readonly DrinkArticleCtl drinkArticleCtl;
        private readonly KeyCtl keyCtl;
        /// <summary>
        /// Snapshot of the module's stored RCD articles, reloaded at the start of each Generate
        /// call; RebuildRcdArticle and GetRcdDrinkArticleByTransponder search it.
        /// </summary>
        private List<RcdArticle> actRcdArticles;

        /// <summary>
        /// c_RCD is both the header text and the row marker that GenerateImport checks, and it has
        /// the same value as type_rcd, so exported RCD rows are recognised on import.
        /// </summary>
        private const string c_RCD = "RCD";
        private const string c_RCD_Article_ID = "RCD_Article_ID";
        private const string c_RCD_Article_Name = "RCD_Article_Name";
        private const string c_RCD_BeverageGroup = "Getränkegruppe";

        private const string c_Key_Id = "Key_Id";

        private const string c_Artikel_ID = "Artikel_ID";
        private const string c_Artikel_PLU = "Artikel_PLU";
        private const string c_Artikel_Name = "Artikel_Name";

        private const string c_Amount = "Amount";
        private const string c_Price = "Price";

        /// <summary>
        /// Row markers written to column 0; GenerateImport picks its branch from this column.
        /// </summary>
        private const string type_rcd = "RCD";
        private const string type_key = "Taste";
        private const string type_transponder = "Transponder";
        private const string type_followloan = "Folgekredit";

        public RcdImportExport()
        {

            // All four controllers come from the same data loader and are fetched once, at
            // construction.
            rcdArticleCtl = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetRcdArticleCtl();
            dedicatedArticleCtl = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDedicatedArticleCtl();
            drinkArticleCtl = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl();
            keyCtl = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl();
        }

        /// <summary>
        /// Returns the lines without line terminators. RCD rows fill only the first four columns;
        /// key, follow-loan and transponder rows fill all ten.
        /// </summary>
        internal List<string> GenerateExport(short moduleNr, bool incFollowLoans)
        {
            List<string> lines = new List<string>();
            actRcdArticles = rcdArticleCtl.LoadRcdArticles(moduleNr);

            string seperator = ";";
            // The ten header columns are in the order that GenerateImport reads by index (0 to 9).
            lines.Add(String.Join(seperator, new string[] { "Info", c_RCD_Article_ID, c_RCD_Article_Name, c_RCD_BeverageGroup, c_Key_Id, c_Artikel_ID, c_Artikel_PLU, c_Artikel_Name, c_Amount, c_Price }));
            foreach (RcdArticle rcdArticle in actRcdArticles)
            {
                lines.Add(string.Join(seperator, new []{ type_rcd, rcdArticle.DrinkArticle.Id.ToString(), Util.EscapeForExport(rcdArticle.DrinkArticle.Name), rcdArticle.DrinkArticle.DrinkArticleGroup.Id.ToString() }));
                foreach (RcdProductKey key in rcdArticle.RctProductKeys)
                {
                    // Each key row repeats the parent article's id, name and group, so it still
                    // identifies its article when read on its own.
                    lines.Add(string.Join(seperator, new[] {type_key, rcdArticle.DrinkArticle.Id.ToString(), Util.EscapeForExport(rcdArticle.DrinkArticle.Name), rcdArticle.DrinkArticle.DrinkArticleGroup.Id.ToString(), key.Key.Id.ToString(), key.Key.DrinkArticle.Id.ToString(), key.Key.DrinkArticle.Plu.ToString(), Util.EscapeForExport(key.Key.DrinkArticle.Name), key.Key.Amount.ToString(), key.Key.GetPrice().ToString() }));

                    if (incFollowLoans) 
                    {
                        // Follow loans are queried per key only when requested. The price column
                        // stays empty and the loan's Pieces go into the Amount column, which is
                        // where the import reads them back.
                        List<DedicatedArticle> followLoands = dedicatedArticleCtl.GetFollowLoans(key.Key);
                        foreach (DedicatedArticle followLoan in followLoands)
                        {
                            lines.Add(string.Join(seperator, new[] { type_followloan, rcdArticle.DrinkArticle.Id.ToString(), Util.EscapeForExport(rcdArticle.DrinkArticle.Name), rcdArticle.DrinkArticle.DrinkArticleGroup.Id.ToString(), followLoan.Key.Id.ToString(), followLoan.DrinkArticle.Id.ToString(), followLoan.DrinkArticle.Plu.ToString(), Util.EscapeForExport(followLoan.DrinkArticle.Name), followLoan.Pieces.ToString(), "" }));
                        }
                    }
                }

                foreach (string transponderCode in rcdArticle.TransponderCodes)
                {
                    // The transponder code goes into the name column (index 2); GenerateImport
                    // reads it back from that column.
                    lines.Add(string.Join(seperator, new[] {type_transponder, rcdArticle.DrinkArticle.Id.ToString(), Util.EscapeForExport(transponderCode), rcdArticle.DrinkArticle.DrinkArticleGroup.Id.ToString(), "", "", "", "", "", "" }));
                }
            }

            return lines;
        }

        /// <summary>
        /// Builds the objects in memory only; nothing is saved until DoImort. Returns an empty list
        /// when the file name is null or empty or the table cannot be read.
        /// </summary>
        internal List<RcdArticle> GenerateImport(short moduleNr, string fileName, bool importFollowLoans)
        {
            List<RcdArticle> rcdArticles = new List<RcdArticle>();
            List<RcdProductKey> rcdProductKeys = new List<RcdProductKey>();
            actRcdArticles = rcdArticleCtl.LoadRcdArticles(moduleNr);

            if (string.IsNullOrEmpty(fileName))
            {
                return rcdArticles;
            }

            DataTable dt = ImportExport.ReadCsvXls(fileName);
            if (dt == null)
            {
                return rcdArticles;
            }
            // State carried across rows: the current article, and in rcdProductKeys the keys
            // collected for it, until the next RCD row or the end of the table.
            RcdArticle rcdArticle = null;
            Key key=null;
            RcdProductKey rcdProductKey = null;

            foreach (DataRow row in dt.Rows)
            {
                // Empty or non-numeric cells become int.MinValue. The header row has "Info" in
                // column 0, matches none of the branches, and is skipped.
                var info = GetStringOrEmpty(row[0]);
                var rcdArticleId = GetIniOrMinValue(row[1]);
                var rcdArticleName = GetStringOrEmpty(row[2]);
                var beverageGroup = GetIniOrMinValue(row[3]);
                var keyId = GetIniOrMinValue(row[4]);
                var drinkArticleId = GetIniOrMinValue(row[5]);
                var plu = GetIniOrMinValue(row[6]);
                var articleName = GetStringOrEmpty(row[7]);
                var amount = GetIniOrMinValue(row[8]);
                var price = GetIniOrMinValue(row[9]);

                // An RCD row closes the previous article. AddRange in RebuildRcdArticle copies the
                // key references into the article, so clearing the shared list afterwards does not
                // remove them.
                if (info.Equals(c_RCD))
                {
                    if (rcdArticle!=null) 
                    {
                        rcdArticles.Add(RebuildRcdArticle(rcdArticle, rcdProductKeys));
                        rcdProductKeys.Clear();
                    }


                    // Matches an existing POURER drink article by id and by case-insensitive name;
                    // otherwise a new one with id int.MinValue is used.
                    rcdArticle = new RcdArticle(GetOrCreateRcdDrinkArticle(DrinkArticleTypeEnum.POURER, rcdArticleId, rcdArticleName));

                    // The beverage group from column 3 is looked up as a POOL group, and only when
                    // a groups controller exists.
                    if (DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleGroupsCtl() != null)
                    {
                        rcdArticle.DrinkArticle.DrinkArticleGroup = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleGroupsCtl().GetDrinkArticleGroup(DrinkArticleGroupTypeEnum.POOL, beverageGroup);
                    }
                }
                // A plain if, not else if, but the RCD and key markers differ, so each row enters
                // at most one branch.
                if (info.Equals(type_key))
                {
                    DrinkArticle existingDrinkArticle = GetOrCreateDrinkArticle(plu, drinkArticleId, articleName, rcdArticles);
                    // For a drink article that is not yet stored, reuse one already created for an
                    // earlier key row of the current article with the same PLU. Then two rows with
                    // the same PLU share one new object. GetOrCreateDrinkArticle only searches
                    // articles that are already finished.
                    if (existingDrinkArticle.Id == int.MinValue)
                    {
                        existingDrinkArticle = rcdProductKeys.Select(k => k.DrinkArticle).FirstOrDefault(d => d != null && d.Plu.Equals(plu)) ?? existingDrinkArticle;
                    }
                    // If the key that comes back has id int.MinValue, a fresh RcdProductKey with
                    // default portioning settings is built, and its own Key replaces the one
                    // GetOrCreateKey made.
                    key = GetOrCreateKey(keyId, existingDrinkArticle);
                    if (key.Id == int.MinValue)
                    {
                        rcdProductKey = new RcdProductKey(moduleNr);
                        key = rcdProductKey.Key;
                        key.SetDrinkArticle(existingDrinkArticle);
                    }
                    else
                    {
                        rcdProductKey = new RcdProductKey(key);
                    }
                    // Price and amount from the row overwrite the values even on a reused stored
                    // key; an empty cell writes int.MinValue.
                    key.Price_Obsolte = price;
                    key.Amount = amount;
                    rcdProductKey.SetDrinkArticle(existingDrinkArticle);
                    // IsNew is true only when the key has no stored id.
                    rcdProductKey.IsNew = key.Id.Equals(int.MinValue);
                    rcdProductKeys.Add(rcdProductKey);
                }
                else if (info.Equals(type_followloan) & importFollowLoans)
                {
                    // The follow loan is attached to the RcdProductKey of the most recent key row;
                    // the Amount column carries its pieces.
                    DrinkArticle existingDrinkArticle = GetOrCreateDrinkArticle(plu, drinkArticleId, articleName, rcdArticles);
                    rcdProductKey.AddFollowCredit(existingDrinkArticle, amount);
                }
                else if (info.Equals(type_transponder))
                {
                    // Transponder codes arrive in the name column, which is why rcdArticleName is
                    // passed.
                    rcdArticle.AddTransponderCodes(rcdArticleName);
                }
            }
            // The last article has no following RCD row to close it, so it is flushed here.
            if (rcdArticle != null) 
            {
                rcdArticles.Add(RebuildRcdArticle(rcdArticle, rcdProductKeys));
            }
            return rcdArticles;
        }

        /// <summary>
        /// Saves every article in list order through the controller, passing null as the second
        /// argument, with no filtering.
        /// </summary>
        internal void DoImort(List<RcdArticle> rcdArticles)
        {
            foreach (RcdArticle rcdArticle in rcdArticles)
            {
                rcdArticleCtl.Update(rcdArticle, null);
            }
        }

        /// <summary>
        /// If any transponder code matches a stored article, the imported article takes over that
        /// stored drink article. Keys whose drink article already exists on the stored article are
        /// then dropped, so a re-import does not duplicate them. Example: stored keys on A and B,
        /// imported keys on A and C; only C is added.
        /// </summary>
        private RcdArticle RebuildRcdArticle(RcdArticle rcdArticle, List<RcdProductKey> rcdProductKeys) 
        {
            if (rcdArticle != null)
            {
                DrinkArticle existingRcdArticle = GetRcdDrinkArticleByTransponder(rcdArticle.TransponderCodes);
                if (existingRcdArticle != null)
                {
                    rcdArticle.SetDrinkArticle(existingRcdArticle);
                    RcdArticle existingRcd = actRcdArticles.FirstOrDefault(x => x.DrinkArticle.DBKey.Equals(existingRcdArticle.DBKey));
                    if (existingRcd != null)
                    {
                        HashSet<DBKey> existingKeys = existingRcd.RctProductKeys.Where(k => k.DrinkArticle != null).Select(k => k.DrinkArticle.DBKey).ToHashSet();
                        // Reassigns only the local parameter; the caller's list keeps all its
                        // keys.
                        rcdProductKeys = rcdProductKeys.Where(k => !existingKeys.Contains(k.DrinkArticle.DBKey)).ToList();
                    }
                }

                rcdArticle.RctProductKeys.AddRange(rcdProductKeys);
            }

            return rcdArticle;
        }

        /// <summary>
        /// Uses the factory's active module number, not the module passed to GenerateImport. Among
        /// POURER keys, the first that matches both key id and drink article id is returned;
        /// otherwise an unsaved POURER key is created.
        /// </summary>
        private Key GetOrCreateKey(int keyId, DrinkArticle drinkArticle)
        {
            short moduleNr = DataManager.DataLoaderFactory.Instance.GetActiveModuleNr();

            List<Key> keys = keyCtl.GetReservoir().GetSmartProducts(moduleNr).Where(x => x.Type == KeyTypeEnum.POURER).ToList();
            foreach (Key item in keys)
            {
                if (item.Id == keyId && item.DrinkArticle.Id==drinkArticle.Id)
                {
                    return item;
                }
            }
            Key key = new Key(moduleNr);
            key.SetDrinkArticle(drinkArticle);
            key.Type = KeyTypeEnum.POURER;
            return key;
        }

        private DrinkArticle GetOrCreateRcdDrinkArticle(DrinkArticleTypeEnum DrinkArticleTypeEnum, int articleId, string articleName)
        {
            // Requires the id and the case-insensitive name to both match; the first match wins.
            List<DrinkArticle> items = drinkArticleCtl.GetReservoir().GetSmartProducts().Where(x => x.Type == DrinkArticleTypeEnum).ToList();
            foreach (DrinkArticle item in items)
            {
                if (item.Id == articleId && item.Name.ToLower().Equals(articleName.ToLower()))
                {
                    return item;
                }
            }

            DrinkArticle newDrinkArticle = new DrinkArticle();
            newDrinkArticle.SetType(DrinkArticleTypeEnum);
            newDrinkArticle.Name = articleName;
            newDrinkArticle.Id = int.MinValue;
            return newDrinkArticle;
        }

        /// <summary>
        /// Returns the drink article of the first stored article that shares any code with the
        /// given list, so the order of actRcdArticles decides ties. Returns null when nothing
        /// matches.
        /// </summary>
        private DrinkArticle GetRcdDrinkArticleByTransponder(List<string> transponderCodes)
        {
            foreach (RcdArticle actRcdArticle in actRcdArticles)
            {
                foreach (string actcode in actRcdArticle.TransponderCodes)
                {
                    if (transponderCodes.Contains(actcode))
                    {
                        return actRcdArticle.DrinkArticle;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Search order: stored drink articles with equal PLU and at least 90% name similarity;
        /// then drink articles on keys of articles already finished in this import, matched on PLU
        /// only; otherwise a new KNOWN article with id int.MinValue and the given PLU.
        /// </summary>
        private DrinkArticle GetOrCreateDrinkArticle(int articlePlu, int articleId, string articleName, List<RcdArticle>newRcdArticles)
        {
            List<DrinkArticle> items = drinkArticleCtl.GetDrinkArticles();
            foreach (DrinkArticle item in items)
            {
                if (item.Plu == articlePlu && LevEQCheck(item.Name, articleName, 90))
                {
                    return item;
                }
            }
            foreach (RcdArticle rcdArticle in newRcdArticles)
            {
                if (rcdArticle.RctProductKeys != null)
                {
                    foreach (RcdProductKey key in rcdArticle.RctProductKeys)
                    {
                        if (key.DrinkArticle != null && key.DrinkArticle.Plu.Equals(articlePlu))
                        {
                            return key.DrinkArticle;
                        }
                    }
                }
            }
            //keiner gefunden also neu anlegen
            DrinkArticle newDrinkArticle = new DrinkArticle();
            newDrinkArticle.SetType(DrinkArticleTypeEnum.KNOWN);
            newDrinkArticle.Name = articleName;
            newDrinkArticle.Id = int.MinValue;
            newDrinkArticle.Plu = articlePlu;
            return newDrinkArticle;
        }

        /// <summary>
        /// similarity = (1 - distance / longer length) * 100. Example: a one-edit difference
        /// between 10-character names gives 90, which passes; "Cola" vs "Colo" gives 75, which
        /// fails. For two empty names the division is 0/0, which is NaN, so the check fails.
        /// </summary>
        private bool LevEQCheck(string text01, string text02, int threshold) 
        {
            int distance = LevenshteinDistance(text01.ToLower(), text02.ToLower());
            int maxLength = Math.Max(text01.Length, text02.Length);
            double similarity = (1.0 - (double)distance / maxLength) * 100;
            if (similarity >= threshold)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Classic dynamic-programming edit distance: dp[i,j] is the cost of turning the first i
        /// characters of a into the first j of b, where insertion, deletion and substitution each
        /// cost 1. For example, "kitten" to "sitting" gives 3.
        /// </summary>
        private int LevenshteinDistance(string a, string b)
        {
            if (string.IsNullOrEmpty(a)) return b.Length;
            if (string.IsNullOrEmpty(b)) return a.Length;

            int[,] dp = new int[a.Length + 1, b.Length + 1];

            for (int i = 0; i <= a.Length; i++) dp[i, 0] = i;
            for (int j = 0; j <= b.Length; j++) dp[0, j] = j;

            for (int i = 1; i <= a.Length; i++)
            {
                for (int j = 1; j <= b.Length; j++)
                {
                    int cost = (a[i - 1] == b[j - 1]) ? 0 : 1;
                    dp[i, j] = Math.Min(Math.Min(dp[i - 1, j] + 1, dp[i, j - 1] + 1), dp[i - 1, j - 1] + cost);
                }
            }
            return dp[a.Length, b.Length];
        }

        /// <summary>
        /// Null or non-integer text such as "" or "12.5" yields int.MinValue, which this class
        /// treats as "missing" or "not yet stored".
        /// </summary>
        private int GetIniOrMinValue(object input)
        {
            if (input == null)
            {
                return int.MinValue;
            }
            if (!int.TryParse(input.ToString(), out int parsedInt))
            {
                parsedInt = int.MinValue;
            }
            return parsedInt;
        }

        private string GetStringOrEmpty(object input)
        {
            if (input == null)
            {
                return string.Empty;
            }
            // DataTable cells hold DBNull.Value rather than null for empty cells, and its
            // ToString() is empty, so empty cells also give an empty string.
            return input.ToString();
        }
    }
}
