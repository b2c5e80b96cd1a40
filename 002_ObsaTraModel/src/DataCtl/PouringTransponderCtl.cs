/*
 * Manages pouring transponders, each of which may reference a drink article. SetDrinkArticle
 * replaces each transponder's article reference with the instance held in a given
 * DrinkArticleReservoir, found by the old reference's DBKey. It logs each article it cannot find.
 * GetTransponders filters the reservoir's transponders by article id. Changes are written through
 * AlterByIndex.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System.Collections.Generic;

namespace ObsaTra.Model.DataCtl
{
    public class PouringTransponderCtl: SmartProductCtl
    {
        public PouringTransponderCtl(PouringTransponderFactory smartFactory, PouringTransponderReservoir smartReservoir)
            : base()
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal PouringTransponderReservoir GetReservoir()
        {
            return smartReservoir as PouringTransponderReservoir;
        }

        internal void SetDrinkArticle(DrinkArticleReservoir drinkArticleReservoir)
        {
            foreach (PouringTransponder pouringTransponder in GetReservoir().GetSmartProducts())
            {
                // Transponders without an article are skipped.
                if (pouringTransponder.DrinkArticle != null)
                {
                    DrinkArticle drinkArticle = drinkArticleReservoir.GetSmartProduct(pouringTransponder.DrinkArticle.DBKey, true);
                    if (drinkArticle != null)
                        pouringTransponder.SetDrinkArticle(drinkArticle);
                    else
                    {
                        // The unresolved transponder keeps its old reference. The log entry
                        // carries a DELETE statement for that article id, together with the global
                        // config connection string, as its solution text.
                        LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS, "Article für PouringTransponder konnte nicht geladen werden.","DELETE FROM PouringTransponders WHERE articleId=" + pouringTransponder.DrinkArticle.Id, smartFactory.GetConnectionString(0,DbId.CONFIG_GLOBAL));
                    }
                }
            }
        }

        // Standard Pur Functions -----------------------------------------------------------------
        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }


        /// <summary>
        /// Matches on article Id with Equals rather than on reference, so transponders match
        /// whether or not SetDrinkArticle has re-linked them. The list is new on each call and
        /// empty when nothing matches.
        /// </summary>
        internal List<PouringTransponder> GetTransponders(DrinkArticle drinkArticle)
        {
            List<PouringTransponder> list = new List<PouringTransponder>();
            foreach (PouringTransponder tr in this.GetReservoir().GetSmartProducts())
            {
                if (tr.DrinkArticle.Id.Equals(drinkArticle.Id))
                {
                    list.Add(tr);
                }
            }
            return list;
        }
    }
}
