/*
 * Lists the product keys of each device rather than the devices themselves. The constructor walks
 * the devices in sort-key order and stores every key the key controller returns, so the rows come
 * grouped by device. Each row shows the device, the key number, the article, its PLU and the piece
 * count.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export;

public class DeviceKeyExport:SmartProductExport
{
    public DeviceKeyExport(List<Device> argSmartProducts){
       foreach (Device x in argSmartProducts.OrderBy(x => x.GetSortKey()))
       {
          smartProducts.AddRange(GetDataLoader().GetKeyCtl().GetKeys(x));
       }
       name = Ausgabetexte.FormConnectorEnum_DEVICES + " " + Ausgabetexte.ProductKeys;
       // count comes from the stored keys, not from the device list. Two devices with three keys
       // each give 6.
       count = smartProducts.Count;
    }
    internal override string[] GetHeader()
    {
       return new string[] { Ausgabetexte.Device, Ausgabetexte.ProductKeys, Ausgabetexte.Article, "PLU", Ausgabetexte.Pieces };
    }

    internal override float[] GetHeaderWidths()
    {
       return new float[] { 1, 1, 1, 1, 1 };
    }

    internal override string[] GetExportData(SmartProduct smartProduct)
    {
       Key key = smartProduct as Key;
       // The device column shows the error text for a key that has no device.
       String device = Ausgabetexte.Error;
       if (key.Device != null)
       {
          device = key.Device.DisplayMember;
       }

       // The article column shows "?" and the PLU stays empty when the key has no drink article.
       string article = "?";
       string plu = "";
       DrinkArticle drinkArticle = key.DrinkArticle;
       if (drinkArticle != null)
       {
          article = drinkArticle.Name;
          plu = GetString(drinkArticle.Plu);
       }

       string[] ret = new string[] {
                          device,
                          GetString(key.ParentId) + "-" + GetString(key.SequenceNumber),
                          article,
                          plu,
                          GetString(key.Pieces)
                          };

       return ret;
    }
}
