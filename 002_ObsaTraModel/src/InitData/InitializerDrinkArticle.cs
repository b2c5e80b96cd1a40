/*
 * Prepares DrinkArticle objects for creation. FirstInit gives a blank article placeholder values
 * and the next free PLU. NextInit builds a new article from a remembered template article,
 * InitUpdate copies a newer template into a stored one, and Clone copies one article. PLU numbers
 * and the drink article group come from the DrinkArticle controller of the current data loader.
 */
using System;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Model.InitData
{
    internal class InitializerDrinkArticle : RememberingInitializer
    {
        internal override Type TargetType
        {
            get
            {
                return typeof(DrinkArticle);
            }
        }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            DrinkArticle drinkArticle = smartProduct as DrinkArticle;
            drinkArticle.SetType(DrinkArticleTypeEnum.NOT_ASSIGNED);
            drinkArticle.PluRange = 0;
            drinkArticle.DrinkArticleGroup = SysPlaceholder.NoDrinkArticleGroup;
            drinkArticle.ProductGroupId__obsolete = -1;
            drinkArticle.Name = "New";
            // The next PLU is requested relative to the article's current Plu, so the result
            // depends on whatever Plu the new object already carries.
            drinkArticle.Plu = DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl().GetNextPlu(drinkArticle.Plu);
            drinkArticle.PluRange = 0;
            DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl().ForecastDrinkArticleGroup(drinkArticle);
        }

        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            DrinkArticle workingData = smartProduct as DrinkArticle;
            DrinkArticle initDrinkArticle = initData as DrinkArticle;

            workingData.SetType(DrinkArticleTypeEnum.NOT_ASSIGNED);
            workingData.Name = "New";
            workingData.ShortName1 = "";
            workingData.ShortName2 = "";
            workingData.CashArticleName = "";

            // The type was just set to NOT_ASSIGNED, so template values are copied only when the
            // template article has that same type. Otherwise the new article keeps the reset names
            // and type.
            if (initDrinkArticle.Type == workingData.Type)
            {
                workingData.Update(initDrinkArticle);
            }
            if (SupportsPLU(workingData))
            {
                workingData.Plu = DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl().GetNextPlu(workingData.Plu);
                workingData.PluRange = 0;
            }
        }

        /// <summary>
        /// True for the four types KNOWN, UNKNOWN, IGNORED and NOT_ASSIGNED. For any other type,
        /// NextInit leaves Plu and PluRange as they came.
        /// </summary>
        private bool SupportsPLU(DrinkArticle drinkArticle)
        {
            if (drinkArticle.Type == DrinkArticleTypeEnum.KNOWN
                || drinkArticle.Type == DrinkArticleTypeEnum.UNKNOWN
                || drinkArticle.Type == DrinkArticleTypeEnum.IGNORED
                || drinkArticle.Type == DrinkArticleTypeEnum.NOT_ASSIGNED)
            {
                return true;
            }
            return false;
        }

        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            DrinkArticle oldDrinkArticle = oldInit as DrinkArticle;
            DrinkArticle newDrinkArticle = newInit as DrinkArticle;
            oldDrinkArticle.Update(newDrinkArticle);
        }

        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return DrinkArticle.Clone(smartProduct as DrinkArticle);
        }
    }
}
