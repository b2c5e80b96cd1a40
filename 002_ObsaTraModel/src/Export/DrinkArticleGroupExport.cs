/*
 * Exports every drink article group in the reservoir, sorted by type. Each row shows the type,
 * number, name and the number of articles in the group. Unlike the other exports, the constructor
 * takes no list and loads the groups itself.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export;

public class DrinkArticleGroupExport:SmartProductExport
{
    public DrinkArticleGroupExport(){
       foreach (DrinkArticleGroup x in GetDataLoader().GetDrinkArticleGroupsCtl().GetReservoir().GetSmartProducts().OrderBy(x => x.Type))
       {
          smartProducts.Add(x);
       }
       name = Ausgabetexte.FormConnectorEnum_DRINK_ARTICLE_GROUP;
       // count is the number of groups loaded.
       count = smartProducts.Count;
    }
    internal override string[] GetHeader()
    {
       return new string[] { Ausgabetexte.Typ, Ausgabetexte.Number, Ausgabetexte.Description, Ausgabetexte.Count + " " + Ausgabetexte.Article   };
    }

    internal override float[] GetHeaderWidths()
    {
       return new float[] { 1, 1, 2, 1};
    }

    internal override string[] GetExportData(SmartProduct smartProduct)
    {
        DrinkArticleGroup drinkArticleGroup = smartProduct as DrinkArticleGroup;
        // Group types other than POOL and PRODUCT show "?" as their count.
        string count = "?";
        if (drinkArticleGroup.Type == DrinkArticleGroupTypeEnum.POOL)
        {
            // Pool groups count the articles whose DrinkArticleGroup equals this group, which
            // requires every article to have a group. Each row walks the whole article list again.
            count = GetString(GetDataLoader().GetDrinkArticleCtl().GetReservoir().GetSmartProducts().Count(x => x.DrinkArticleGroup.Equals(drinkArticleGroup)));
        }
        else if (drinkArticleGroup.Type == DrinkArticleGroupTypeEnum.PRODUCT)
        {
            // Product groups are counted by matching ProductGroupId__obsolete against the group's
            // Id instead.
            count = GetString(GetDataLoader().GetDrinkArticleCtl().GetReservoir().GetSmartProducts().Count(x => x.ProductGroupId__obsolete == drinkArticleGroup.Id));
        }


        string[] ret = new string[] {
                          Util.EnumTranslate(drinkArticleGroup.Type),
                          GetString(drinkArticleGroup.Number),
                          drinkArticleGroup.Name,
                          count
                          };

       return ret;
    }
}
