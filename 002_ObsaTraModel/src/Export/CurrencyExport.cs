/*
 * Exports the currency symbol and currency text from the global settings as label and value pairs
 * under a two-column header.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export;
public class CurrencyExport:SmartProductExport
{
   public CurrencyExport(List<GlobalSettings> argSmartProducts){
      foreach (GlobalSettings x in argSmartProducts)
      {
         smartProducts.Add(x);
      }
      name = Ausgabetexte.FormConnectorEnum_CURRENCY;
      count = int.MinValue;
      // Limits this table to 40 percent width. The other settings tables shown set no width.
      SetWidthPercentage(40);
	}
	internal override string[] GetHeader()
	{
		return new string[] { "Einstellungen", "Wert" };
	}

	internal override float[] GetHeaderWidths()
	{
		return new float[] { 1, 1 };
	}

	internal override string[] GetExportData(SmartProduct smartProduct)
	{
        GlobalSettings settings = smartProduct as GlobalSettings;
        // Pairs come in this order: symbol first, then text. The trailing comma adds no element.
        string[] ret = new string[] {
            Ausgabetexte.Symbol, settings.CurrencySymbol,
            Ausgabetexte.Text, settings.CurrencyText,

        };
	   return ret;
	}
}
