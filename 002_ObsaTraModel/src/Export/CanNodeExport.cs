/*
 * Turns CAN node circuit boards into table rows for an export, one row per board in sort-key
 * order. GetHeader and GetHeaderWidths define nine columns, and GetExportData fills them for a
 * single board. The smartProducts list, name, count and the GetString helpers come from the
 * SmartProductExport base.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.Components;
using ObsaTra.DataManager;

namespace ObsaTra.Model.Export;

public class CanNodeExport:SmartProductExport
{
    public CanNodeExport(List<CircuitBoard> argSmartProducts){
       // Boards are stored in GetSortKey order. count is the length of the input list, which
       // matches the number of boards stored.
       foreach (CircuitBoard x in argSmartProducts.OrderBy(x => x.GetSortKey()))
       {
          smartProducts.Add(x);
       }
       name = Ausgabetexte.FormConnectorEnum_CAN_NODE_NO_DISPLAY;
       count = argSmartProducts.Count;
    }
    internal override string[] GetHeader()
    {
       return new string[] { Ausgabetexte.Address, Ausgabetexte.Description, "Schl.", "Term.", "Rein.", "Typ", "Prod.-Code", "FW-Version", "Serien Nr." };
    }

    /// <summary>
    /// Holds one relative width per header column. These nine entries must stay in step with
    /// GetHeader and with the nine values from GetExportData.
    /// </summary>
    internal override float[] GetHeaderWidths()
    {
       return new float[] { 2, 5, 1, 1, 1, 4, 2, 2, 2 };
    }

    internal override string[] GetExportData(SmartProduct smartProduct)
    {
       CircuitBoard circuitBoard = smartProduct as CircuitBoard;
       string busKey = "?";

       // A board without a CanNode still produces a full nine-cell row, so the table layout holds.
       if (circuitBoard.CanNode == null)
       {
          string[] res = new string[] { "?", "Error: No CanNode", "", "", "", "", "", "", "" };
          return res;
       }
       bool terminated = DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl().IsTerminated(circuitBoard);
       String terminationString = GetString(terminated);
       // A terminated board whose module allows planning shows the in-planning text instead of the
       // plain termination value.
       if (terminated && DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().PlanningPossible(circuitBoard.ModuleNr))
       {
          terminationString = Ausgabetexte.InPlanning;
       }

       CanNode canNode = circuitBoard.CanNode;

       // The key column stays "?" when no lock display is attached.
       if (canNode.LockDisplayLock != null)
       {
          busKey = canNode.LockDisplayLock.GetShortDescription();
       }

       string[] ret = new string[] {
           GetString(canNode.BusId),
           canNode.Description,
           busKey,
           terminationString,
           GetString(canNode.AutoCleaning),
           Util.EnumTranslate(circuitBoard.CircuitBoardEnum),

           canNode.ProductCode.StringValue,
           canNode.RevisionNumber.StringValue,
           canNode.SerialNumber.StringValue

       };

       return ret;
    }
}
