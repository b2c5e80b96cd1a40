/*
 * Keeps the additional-valid-article records held in the reservoir linked to the drink-article and
 * key objects of other reservoirs, and finds records by key, by article or by both.
 * SetDrinkarticle and SetKey swap each record's reference for the reservoir instance with the same
 * DBKey, so lookups that compare DBKeys work once they have run. Insert, Update and Delete each
 * hand the record's module and drink article to DrinkArticleCtl.UpdateArticleTypeAndUse, so the
 * article's type follows every change to these records.
 */
namespace ObsaTra.Model.DataCtl;

using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

public class AdditionalValidArticleCtl : SmartProductCtl
{
    public AdditionalValidArticleCtl(AdditionalValidArticleFactory smartFactory, AdditionalValidArticleReservoir smartReservoir)
    {
        SetReservoir(smartReservoir);
        SetFactory(smartFactory);
    }

    internal AdditionalValidArticleReservoir GetReservoir() => smartReservoir as AdditionalValidArticleReservoir;

    internal void SetDrinkarticle(DrinkArticleReservoir drinkArticleReservoir)
    {
        // All modules are walked, so records of every module are relinked in one call.
        foreach (var moduleNr in GetReservoir().GetModuleNumbers())
        {
            foreach (var additionalValidArticle in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (additionalValidArticle.DrinkArticle != null)
                {
                    // The DBKey of the current reference is looked up in the drink-article
                    // reservoir, and the record is switched to the instance found there.
                    DrinkArticle drinkArticle = drinkArticleReservoir.GetSmartProduct(additionalValidArticle.DrinkArticle.DBKey, true);
                    if (drinkArticle != null)
                    {
                        additionalValidArticle.SetDrinkArticle(drinkArticle);
                    }
                    else
                    {
                        // On a miss the record keeps its current reference, and a serious error is
                        // logged with a DELETE statement for the orphaned row as the suggested
                        // solution, aimed at the global config database of module 0.
                        LogWriter.Instance.LogErrorAndSolution(
                            MessageType.ERROR_SERIOUS,
                            "Article für AdditionalValidArticle konnte nicht geladen werden.",
                            "DELETE FROM AdditionalValidArticles WHERE keyId = " + additionalValidArticle.Key.Id + " AND articleId = " + additionalValidArticle.DrinkArticle.Id,
                            smartFactory.GetConnectionString((short)0, DbId.CONFIG_GLOBAL));
                    }
                }
            }
        }
    }

    internal void SetKey(KeyReservoir keyReservoir)
    {
        foreach (short moduleNr in GetReservoir().GetModuleNumbers())
        {
            foreach (var additionalValidArticle in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (additionalValidArticle.Key != null)
                {
                    // The key is resolved by DBKey in the same way as the drink article in
                    // SetDrinkarticle.
                    Data.Key key = keyReservoir.GetSmartProduct(additionalValidArticle.Key.DBKey, true);
                    if (key != null)
                    {
                        additionalValidArticle.SetKey(key);
                    }
                    else
                    {
                        // Unlike SetDrinkarticle, the suggested DELETE here targets the module
                        // config database of the record's own module.
                        LogWriter.Instance.LogErrorAndSolution(
                            MessageType.ERROR_SERIOUS,
                            "Article für AdditionalValidArticle konnte nicht geladen werden.",
                            "DELETE FROM AdditionalValidArticles WHERE keyId = " + additionalValidArticle.Key.Id + " AND articleId = " + additionalValidArticle.DrinkArticle.Id,
                            smartFactory.GetConnectionString(additionalValidArticle.ModuleNr, DbId.CONFIG_MODULE));
                    }
                }
            }
        }
    }

    internal AdditionalValidArticle GetAdditionalValidArticle(Data.Key key, DrinkArticle drinkArticle)
    {
        // Without both parts no pair can match, so null is returned at once.
        if (key == null || drinkArticle == null)
        {
            return null;
        }

        // Only the key's module is searched, and both DBKeys must match; records with a null key
        // or article are skipped, so no Equals call is made on them.
        List<AdditionalValidArticle> additionalValidArticles = GetReservoir().GetSmartProducts(key.ModuleNr)
            .Where(x => x.DrinkArticle != null && x.Key != null
                && x.DrinkArticle.DBKey.Equals(drinkArticle.DBKey)
                && x.Key.DBKey.Equals(key.DBKey)).ToList();

        if (additionalValidArticles.Count == 0)
        {
            return null;
        }

        // If more than one record matches, the first in reservoir order wins.
        return additionalValidArticles[0];
    }

    internal List<AdditionalValidArticle> GetAdditionalValidArticles(short moduleNr, DrinkArticle drinkArticle)
    {
        if (drinkArticle == null)
        {
            // A new empty list comes back instead of null, so callers can iterate the result
            // straight away.
            return [];
        }

        // Every record of the given module whose drink article has the same DBKey is returned,
        // whatever its key.
        return GetReservoir().GetSmartProducts(moduleNr).FindAll(
            x => x.DrinkArticle != null
            && x.DrinkArticle.DBKey.Equals(drinkArticle.DBKey));
    }

    internal List<AdditionalValidArticle> GetAdditionalValidArticles(Data.Key key)
    {
        if (key == null)
        {
            return [];
        }

        // The module is taken from the key itself, so only that module's records are searched.
        return GetReservoir().GetSmartProducts(key.ModuleNr).FindAll(
          x => x.Key != null
          && x.Key.DBKey.Equals(key.DBKey));
    }

    internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
    {
        LogWriter.Instance.Log(MessageType.BASIC, "Start Update AdditionalValidArticle ", smartProduct);
        // The article type is refreshed even when UpdateBase reports failure, and the base result
        // is what gets returned.
        bool val = UpdateBase(smartProduct, dbKey);
        UpdateDrinkArticleType(smartProduct);
        return val;
    }

    internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
    {
        LogWriter.Instance.Log(MessageType.BASIC, "Start löschen AdditionalValidArticle ", smartProduct);
        bool val = base.Delete(smartProduct, preReporting);
        // When a ReportQueue is passed, the article type is not refreshed here.
        if (preReporting == null)
        {
            UpdateDrinkArticleType(smartProduct);
        }

        return val;
    }

    internal override bool Insert(SmartProduct smartProduct)
    {
        LogWriter.Instance.Log(MessageType.BASIC, "Start Insert AdditionalValidArticle ", smartProduct);
        bool val = base.Insert(smartProduct);
        UpdateDrinkArticleType(smartProduct);
        return val;
    }

    private void UpdateDrinkArticleType(SmartProduct smartProduct)
    {
        // The cast throws InvalidCastException for any other SmartProduct type.
        AdditionalValidArticle additionalValidArticle = (AdditionalValidArticle)smartProduct;
        GetDataLoader().GetDrinkArticleCtl().UpdateArticleTypeAndUse(additionalValidArticle.ModuleNr, additionalValidArticle.DrinkArticle);
    }

    internal override bool Alter(SmartProduct smartProduct)
    {
        // Alter is handed on whole to AlterByIndex.
        return AlterByIndex(smartProduct);
    }
}
