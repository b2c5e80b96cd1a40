/*
 * Validates the RCD articles of a module, which are loaded through the RCD article control rather
 * than taken from a reservoir. Each article is checked against its drink article, and each of its
 * product keys is then checked with RcdProductKeyValidater. Every message goes into one container
 * per module.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;

namespace ObsaTra.Model.Validater
{
    internal class RcdValidater : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);

            var RcdArticles = DataLoaderFactory.Instance.GetDataLoader().GetRcdArticleCtl().LoadRcdArticles(moduleNr);
            foreach (RcdArticle rcdArticle in RcdArticles)
            {
                Validate(rcdArticle, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            RcdArticle cloneDrinkArticle = smartProduct as RcdArticle;

            if (cloneDrinkArticle == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}","RCD DrinkArticle"), "");
                return;
            }
            // An RCD article whose DBKey differs from its drink article's DBKey is reported as a
            // serious error.
            if(!cloneDrinkArticle.DBKey.Equals(cloneDrinkArticle.DrinkArticle.DBKey))
            {
                taltanorMessageContainer.Add(MessageType.ERROR_SERIOUS, smartProduct.GetTechnicalDescription(), " RcdArtikel Fehlerhaft!", "");
            }
            // An article with no product keys gets only an informational message, which states the
            // count, here 0.
            if(cloneDrinkArticle.RctProductKeys.Count == 0)
            {
                taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), Ausgabetexte.RCDProduct + " : " + Ausgabetexte.Count + " " + Ausgabetexte.Article +" "+ cloneDrinkArticle.RctProductKeys.Count, "");
            }

            // The key checks write into the same container, so their messages appear together with
            // this article's messages.
            var rcdProductKeyValidator = new RcdProductKeyValidater();
            foreach(RcdProductKey rcdProductKey in cloneDrinkArticle.RctProductKeys)
            {
                rcdProductKeyValidator.Validate(rcdProductKey, taltanorMessageContainer);
            }

            return;
        }
           
    }
}
