/*
 * Exports drink articles as a five-column table ordered by PLU. For each article it counts the
 * keys and dedicated articles across all modules in the dedicated-article reservoir. For KNOWN
 * articles it also lists the module ids where the article is in use. The row count is the number
 * of articles passed in.
 */
using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.Data;
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Export
{
    public class ArticleExport : SmartProductExport
    {
        public ArticleExport(List<DrinkArticle> argSmartProducts)
        {
            // The articles are sorted by Plu before they are added, so rows appear in ascending
            // PLU order whatever order the caller supplied.
            foreach (DrinkArticle drinkArticle in argSmartProducts.OrderBy(x => x.Plu))
            {
                smartProducts.Add(drinkArticle);
            }
            name = Ausgabetexte.FormConnectorEnum_ARTICLE_TABLE;
            count = argSmartProducts.Count;
            // The table is set to 80 percent width. Unlike the settings exports, count carries the
            // real article total.
            SetWidthPercentage(80);
        }

        internal override string[] GetHeader()
        {
            return new string[] { Ausgabetexte.Plu, Ausgabetexte.Name, Ausgabetexte.State,
                                  Ausgabetexte.ModulNr, Ausgabetexte.Tasten
                                };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 1, 4, 3, 1, 1 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            DrinkArticle drinkArticle = smartProduct as DrinkArticle;
            int keys = 0;
            // Both key sources are summed over every module number in the reservoir. For example,
            // module 1 with 2 keys and 1 dedicated article plus module 2 with none gives keys = 3.
            foreach (short moduleNumber in GetDataLoader().GetDedicatedArticleCtl().GetReservoir().GetModuleNumbers())
            {
                keys = keys +
                GetDataLoader().GetKeyCtl().GetKeys(moduleNumber, drinkArticle).Count +
                GetDataLoader().GetDedicatedArticleCtl().GetDedicatedArticles(moduleNumber, drinkArticle,
                             GetDataLoader().GetDedicatedArticleCtl().GetReservoir()).Count;
            }
            // A zero total is replaced by int.MinValue, the same value the settings exports assign
            // to count, so a zero is never passed to GetString.
            if (keys == 0)
            {
                keys = int.MinValue;
            }
            string moduleNr = "";
            // Module numbers are collected only for KNOWN articles, so every other type gets an
            // empty module cell.
            if (drinkArticle.Type == DrinkArticleTypeEnum.KNOWN)
            {
                List<DrinkArticlesInUse> drinkArticlesInUses =
                    GetDataLoader().GetDrinkArticlesInUseCtl().GetDrinkArticlesInUse(drinkArticle.Id);
                foreach (DrinkArticlesInUse drinkArticlesInUse in drinkArticlesInUses)
                {
                    // The first id is taken as is and each later id is appended with ", ", so
                    // modules 3 and 7 give "3, 7".
                    if (string.IsNullOrEmpty(moduleNr))
                    {
                        moduleNr = drinkArticlesInUse.ModuleId.ToString();
                    }
                    else
                    {
                        moduleNr = moduleNr + ", " + drinkArticlesInUse.ModuleId.ToString();
                    }
                }
            }
            // The five cells line up with the five header labels: PLU, name, translated type,
            // module list and key count.
            return new string[] { GetString(drinkArticle.Plu), drinkArticle.Name,
                                  Util.EnumTranslate(drinkArticle.Type), moduleNr, GetString(keys) };
        }
    }
}
