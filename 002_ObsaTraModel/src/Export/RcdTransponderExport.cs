/*
 * Lists drink articles in a two-column table that shows each article's name and the ids of the
 * pouring transponders assigned to it. For each row, GetExportData filters the whole transponder
 * reservoir by the article's id.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.Export
{
    public class RcdTransponderExport : SmartProductExport
    {
        public RcdTransponderExport(List<DrinkArticle> argSmartProducts)
        {
            foreach (DrinkArticle rcdProduct in argSmartProducts)
            {
                smartProducts.Add(rcdProduct);
            }
            name = Ausgabetexte.PouringTransponders;
            count = argSmartProducts.Count;
            // Passes 60 to SetWidthPercentage; RcdProductsExport does not call it.
            SetWidthPercentage(60);
        }

        internal override string[] GetHeader()
        {
            return new string[]
            {
                Ausgabetexte.Description,
                Ausgabetexte.Pourer,
            };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 1, 1 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            DrinkArticle drinkArticle = smartProduct as DrinkArticle;
            // Scans every pouring transponder per row and keeps only those whose drink article has
            // this article's id; transponders without an article are skipped.
            List<PouringTransponder> smartProducts = GetDataLoader().GetPouringTransponderCtl().GetReservoir().GetSmartProducts()
                .Where(x => (x.DrinkArticle != null && x.DrinkArticle.Id == drinkArticle.Id)).ToList();
            string pourerNrText = "";

            // Ids are joined with line breaks, and an article with no transponders gets an empty
            // cell.
            foreach (PouringTransponder pouringTransponder in smartProducts)
            {
                if (!string.IsNullOrEmpty(pourerNrText))
                {
                    pourerNrText += System.Environment.NewLine;
                }
                pourerNrText += pouringTransponder.Id;
            }

            return new string[]
            {
                drinkArticle.Name,
                pourerNrText
            };
        }
    }
}
