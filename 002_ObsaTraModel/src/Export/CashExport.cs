/*
 * Turns cash entries into table rows, keeping the given order, with three columns: translated
 * protocol, description and interface text.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export;

public class CashExport:SmartProductExport
{
    public CashExport(List<Cash> argSmartProducts){
       foreach (Cash x in argSmartProducts)
       {
          smartProducts.Add(x);
       }
       name = Ausgabetexte.FormConnectorEnum_CASHES;
       count = argSmartProducts.Count;
    }
    internal override string[] GetHeader()
    {
       return new string[] { Ausgabetexte.Protokocol, Ausgabetexte.Discription, Ausgabetexte.Schnittstelle };
    }

    internal override float[] GetHeaderWidths()
    {
       return new float[] { 1, 1, 1 };
    }

    internal override string[] GetExportData(SmartProduct smartProduct)
    {
        Cash cash = smartProduct as Cash;
        string protocol = Util.EnumTranslate(cash.Protocol);
        // The interface text is built in steps. An HTTP protocol sets "HTTP", a network interface
        // replaces that text, and a serial interface description is added after whatever is
        // already there. With none of these, the text stays empty.
        string interfaceText = "";
        if (cash.Protocol == CashEntryProtocolEnum.HTTP)
        {
            interfaceText = "HTTP";
        }
        if (cash.NetworkInterface != null)
        {
            // This is an assignment, not an append, so a network interface overwrites "HTTP".
            interfaceText = cash.NetworkInterface.GetDescription();
        }
        if (cash.SerialInterface != null)
        {
            // Appended with no separator, so a network description and a serial description run
            // together.
            interfaceText += cash.SerialInterface.GetDescription();
        }

        string[] ret = new string[] {
                          protocol,
                          cash.Description,
                          interfaceText
                          };

       return ret;
    }
}
