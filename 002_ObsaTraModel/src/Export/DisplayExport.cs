/*
 * Turns CAN node circuit boards that carry a display into table rows sorted by sort key. It uses
 * the same nine columns and widths as the CAN node table. The only difference is that termination
 * is shown directly, with no planning check.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.Components;
using ObsaTra.DataManager;

namespace ObsaTra.Model.Export;

public class DisplayExport:SmartProductExport
{
    public DisplayExport(List<CircuitBoard> argSmartProducts){
       foreach (CircuitBoard x in argSmartProducts.OrderBy(x => x.GetSortKey()))
       {
          smartProducts.Add(x);
       }
       name = Ausgabetexte.FormConnectorEnum_CAN_NODE_ONLY_DISPLAY;
       count = argSmartProducts.Count;
    }
    internal override string[] GetHeader()
    {
       return new string[] { Ausgabetexte.Address, Ausgabetexte.Description, "Schl.", "Term.", "Rein.", "Typ", "Prod.-Code", "FW-Version", "Serien Nr."};
    }

    internal override float[] GetHeaderWidths()
    {
       // Holds nine widths, one for each header column and each value returned by GetExportData.
       return new float[] { 2, 5, 1, 1, 1, 4, 2, 2, 2 };
    }

    internal override string[] GetExportData(SmartProduct smartProduct)
    {
       CircuitBoard circuitBoard = smartProduct as CircuitBoard;
       string busKey = "?";

       // A board without a CanNode still yields nine cells, so the row matches the header.
       if (circuitBoard.CanNode == null)
       {
          string[] res = new string[] { "?", "Error: No CanNode", "", "", "", "", "", "", "" };
          return res;
       }
       CanNode canNode = circuitBoard.CanNode;
       // The termination column shows the formatted flag directly. Unlike the CAN node table,
       // there is no in-planning substitution here.
       bool terminated = DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl().IsTerminated(circuitBoard);

       // The key column keeps "?" when there is no lock display.
       if (canNode.LockDisplayLock != null)
       {
          busKey = canNode.LockDisplayLock.GetShortDescription();
       }

       string[] ret = new string[] {
           GetString(canNode.BusId),
           canNode.Description,
           busKey,
           GetString(terminated),
           GetString(canNode.AutoCleaning),
           Util.EnumTranslate(circuitBoard.CircuitBoardEnum),

           canNode.ProductCode.StringValue,
           canNode.RevisionNumber.StringValue,
           canNode.SerialNumber.StringValue

       };

       return ret;
    }
}
