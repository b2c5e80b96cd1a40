/*
 * Turns code cap devices into two equal columns, in the order given: the device description and
 * its technical description.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export;

public class CodeCapExport:SmartProductExport
{
    public CodeCapExport(List<CodeCapDevice> argSmartProducts){
       foreach (CodeCapDevice x in argSmartProducts)
       {
          smartProducts.Add(x);
       }
       name = Ausgabetexte.FormConnectorEnum_CODE_CAP;
       count = argSmartProducts.Count;
    }
    internal override string[] GetHeader()
    {
       return new string[] { Ausgabetexte.Name, Ausgabetexte.AdditionalText };
    }

    internal override float[] GetHeaderWidths()
    {
       return new float[] { 1, 1 };
    }

    internal override string[] GetExportData(SmartProduct smartProduct)
    {
        // The cast result is used without a check, so every stored product must be a
        // CodeCapDevice.
        CodeCapDevice cashlink = smartProduct as CodeCapDevice;

        string[] ret = new string[] {
                          cashlink.Description,
                          cashlink.GetTechnicalDescription()
                          };

       return ret;
    }
}
