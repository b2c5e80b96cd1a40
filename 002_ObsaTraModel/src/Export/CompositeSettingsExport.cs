/*
 * Exports a module's CAN settings as label and value pairs under a two-column header: whether
 * cleaning via CAN is enabled and whether CAN termination is set.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export;

public class CompositeSettingsExport:SmartProductExport
{
    public CompositeSettingsExport(List<Module> argSmartProducts){
       foreach (Module x in argSmartProducts)
       {
          smartProducts.Add(x);
       }
       name = Ausgabetexte.FormConnectorEnum_COMPOSITE_SETTINGS;
       // count is int.MinValue here rather than a list size, the same value the other settings
       // tables use.
       count = int.MinValue;
	}
	internal override string[] GetHeader()
	{
		return new string[] { "Einstellungen", "Wert" };
	}

	internal override float[] GetHeaderWidths()
	{
		return new float[] { 1, 2 };
	}

	internal override string[] GetExportData(SmartProduct smartProduct)
	{
		Module settings = smartProduct as Module;

		// Returns labels and values alternately, four strings against a two-column header.
		string[] ret = new string[] {
		    "Reinigung per CAN aktivieren",
            GetString(settings.CanNodeEnablesCleaner),
		    "CAN-Terminierung gesetzt",
            GetString(settings.CanTermination)
		};

	   return ret;
	}
}
