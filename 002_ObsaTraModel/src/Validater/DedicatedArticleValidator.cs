/*
 * Validates dedicated articles, one module at a time or one article at a time. An article without
 * a drink article gets an error. One whose drink article type is NOT_ASSIGNED or UNKNOWN gets a
 * warning that includes the PLU description and the translated type. The article's piece count is
 * always checked against the PiecesDedicatedArticle range from SysParams.
 */
using System;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Model.Validater;

internal class DedicatedArticleValidator : TaltanorValidator
{
    internal override TaltanorMessageContainer Validate(short moduleNr)
    {
        var taltanorMessageContainer = new TaltanorMessageContainer(Name);
        var dedicatedArticles = GetDataLoader().GetDedicatedArticleCtl().GetReservoir().GetSmartProducts(moduleNr);

        foreach (var dedicatedArticle in dedicatedArticles)
        {
            Validate(dedicatedArticle, taltanorMessageContainer);
        }

        return taltanorMessageContainer;
    }

    internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
    {
        if (!(smartProduct is DedicatedArticle))
        {
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}",
                    "DedicatedArticle"));
            return;
        }

        var dedicatedArticle = smartProduct as DedicatedArticle;

        // The null case and the bad-type case exclude each other, so at most one of these two
        // messages is added. The piece range check below runs in either case.
        if (dedicatedArticle.DrinkArticle == null)
        {
            taltanorMessageContainer.Add(MessageType.ERROR, dedicatedArticle.GetTechnicalDescription(),
                Ausgabetexte.NoXYZ.Replace("{0}",Ausgabetexte.DrinkArticle));
        }
        else if (dedicatedArticle.DrinkArticle.Type == DrinkArticleTypeEnum.NOT_ASSIGNED || dedicatedArticle.DrinkArticle.Type == DrinkArticleTypeEnum.UNKNOWN)
        {
            taltanorMessageContainer.Add(MessageType.WARNING, dedicatedArticle.DrinkArticle.GetTechnicalDescription(),Ausgabetexte.NoValidFollowLoan.Replace("{0}",dedicatedArticle.DrinkArticle.PluDescription).Replace("{1}",Util.EnumTranslate(dedicatedArticle.DrinkArticle.Type)));
        }

        // Pieces is checked against the PiecesDedicatedArticle range from SysParams, and an
        // out-of-range value is reported at ERROR level.
        var piecesDedicatedArticle = new RangeValue(SysParams.GetRange<Range>("PiecesDedicatedArticle"),
            dedicatedArticle.Pieces);
        piecesDedicatedArticle.Validate(taltanorMessageContainer, MessageType.ERROR);
    }
}
