/*
 * Records which drink article is used in which module, with one DrinkArticlesInUse entry per
 * article and module number. The insert, alter and delete helpers build a fresh entry from the
 * article and module with SetDrinkArticle and pass it to the base methods. Matching therefore
 * relies on the key that new entry gets, not on a stored instance. Queries scan the reservoir list
 * and skip entries without an article; some match by article Id, others by DBKey.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    public class DrinkArticlesInUseCtl : SmartProductCtl
    {
        public DrinkArticlesInUseCtl(DrinkArticlesInUseFactory smartFactory, DrinkArticlesInUseReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal DrinkArticlesInUseReservoir GetReservoir()
        {
            return this.smartReservoir as DrinkArticlesInUseReservoir;
        }

        internal List<DrinkArticlesInUse> GetDrinkArticlesInUse(int drinkArticleId)
        {
            // An id of int.MinValue returns a new empty list without searching the reservoir.
            if (drinkArticleId == int.MinValue)
            {
                return new List<DrinkArticlesInUse>();
            }
            return this.GetReservoir().GetSmartProducts().FindAll(x => x.DrinkArticle != null && x.DrinkArticle.Id.Equals(drinkArticleId));
        }

        /// <summary>
        /// Returns the one entry for this article and module, compared by DBKey, or null for a null
        /// article or when nothing matches.
        /// </summary>
        internal DrinkArticlesInUse GetDrinkArticlesInUse(DrinkArticle drinkArticle, int moduleId)
        {
            if (drinkArticle == null)
            {
                return null;
            }
            return this.GetReservoir().GetSmartProducts().Find(x => x.DrinkArticle != null && x.DrinkArticle.DBKey.Equals(drinkArticle.DBKey) && x.ModuleId == moduleId);
        }

        /// <summary>
        /// Lists every module number the article is used in, in reservoir order; an article without
        /// any usage gives an empty list.
        /// </summary>
        internal List<int> GetUsedModule(DrinkArticle drinkArticle)
        {
            List<int> modules = new List<int>();
            foreach (DrinkArticlesInUse usage in this.GetReservoir().GetSmartProducts().Where(x => x.DrinkArticle != null && x.DrinkArticle.DBKey.Equals(drinkArticle.DBKey)).ToList())
            {
                modules.Add(usage.ModuleId);
            }
            return modules;
        }

        internal void InsertDrinkArticle(DrinkArticle drinkArticle, int moduleId)
        {
            DrinkArticlesInUse drinkArticlesInUse = new DrinkArticlesInUse();
            drinkArticlesInUse.SetDrinkArticle(drinkArticle, moduleId);
            this.Insert(drinkArticlesInUse);
        }

        internal void AlterDrinkArticle(DrinkArticle drinkArticle, int moduleId)
        {
            DrinkArticlesInUse drinkArticlesInUse = new DrinkArticlesInUse();
            drinkArticlesInUse.SetDrinkArticle(drinkArticle, moduleId);
            this.Alter(drinkArticlesInUse);
        }

        internal void DeleteDrinkArticle(DrinkArticle drinkArticle, int moduleId)
        {
            DrinkArticlesInUse drinkArticlesInUse = new DrinkArticlesInUse();
            drinkArticlesInUse.SetDrinkArticle(drinkArticle, moduleId);
            this.Delete(drinkArticlesInUse);
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            return base.Delete(smartProduct, preReporting);
        }

        /// <summary>
        /// prüft, ob ein bestimmter DrinkArticle in einem Modul verwendet wird.
        /// </summary>
        internal bool IsUsedInAnyModule(DrinkArticle drinkArticle)
        {
            // Matches by article Id, whereas GetUsedModule matches by DBKey.
            return this.GetReservoir().GetSmartProducts().Exists(x => x.DrinkArticle != null && x.DrinkArticle.Id == drinkArticle.Id);
        }

        /// <summary>
        /// Brings the stored usage in line with usedInModuleNr. When used, an entry is inserted if
        /// none exists under the new record's DBKey and updated otherwise. When not used, an
        /// existing entry is deleted and a missing one is left alone.
        /// </summary>
        internal void AlterArticleInUse(short moduleNr, DrinkArticle drinkArticle, bool usedInModuleNr)
        {
            DrinkArticlesInUse articleNowInUse = new DrinkArticlesInUse();
            articleNowInUse.SetDrinkArticle(drinkArticle, moduleNr);
            if (usedInModuleNr)
            {
                if (this.GetReservoir().GetSmartProduct(articleNowInUse.DBKey, false) == null)
                {
                    this.Insert(articleNowInUse);
                }
                else
                {
                    this.Update(articleNowInUse, articleNowInUse.DBKey);
                }
            }
            else
            {
                if (this.GetReservoir().GetSmartProduct(articleNowInUse.DBKey, false) != null)
                {
                    this.Delete(articleNowInUse);
                }
            }
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return this.AlterByIndex(smartProduct);
        }

        internal void DeleteModule(ObsaTraModule obsaTraModule)
        {
            DrinkArticleCtl drinkArticleCtl = this.GetDataLoader().GetDrinkArticleCtl();
            // The entries are copied into a list first because each one is deleted inside the
            // loop. After an entry is deleted, DrinkArticleCtl.UpdateArticleTypeAndUse is called
            // with the module number and that entry's article.
            foreach (DrinkArticlesInUse articleInUse in this.GetReservoir().GetSmartProducts().Where(x => x.ModuleId == obsaTraModule.Number).ToList())
            {
                this.Delete(articleInUse);
                drinkArticleCtl.UpdateArticleTypeAndUse(obsaTraModule.Number, articleInUse.DrinkArticle);
            }
        }
    }
}
