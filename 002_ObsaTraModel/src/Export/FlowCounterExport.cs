/*
 * Turns flow counters into ten-column table rows for the export tables. The counters are stored
 * sorted by their sort key. Each row is built by looking up the counter's tap layouts and its
 * flow-counter mode from the data loader. A counter with several layouts therefore gets multi-line
 * cells whose lines line up across the columns.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export
{
    public class FlowCounterExport : SmartProductExport
    {
        public FlowCounterExport(List<ObsaTra.Model.Data.FlowCounter> argSmartProducts)
        {
            foreach (var flowCounter in argSmartProducts.OrderBy(x => x.GetSortKey()))
            {
                this.smartProducts.Add(flowCounter);
            }
            this.name = Ausgabetexte.FormConnectorEnum_FLOW_COUNTER;
            // count is the number of counters passed in.
            this.count = argSmartProducts.Count;
        }

        internal override string[] GetHeader()
        {
            return new string[]{
                    Ausgabetexte.Nr,
                    Ausgabetexte.Description,
                    "Typ",
                    "Imp./L",
                    Ausgabetexte.Aktiv,
                    "LM",
                    "Sch./Stop",
                    "Funkt",
                    "Zuordnung",
                    Ausgabetexte.Valve,
            };
        }

        internal override float[] GetHeaderWidths()
        {
            // Relative column weights, one per header entry and in the same order.
            return new float[] { 1, 3, 4, 1, 1, 1, 1.5f, 1, 4, 1 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            var actFlowCounter = smartProduct as FlowCounter;
            var tapLayouts = this.GetDataLoader().GetTapLayoutCtl().GetTapLayouts(actFlowCounter);
            // The type cell shows "Error" when the counter has no template.
            string typeString = "Error";
            var executionType = this.GetDataLoader().GetTapLayoutCtl().GetFlowCounterMode(actFlowCounter);
            if (actFlowCounter.FlowCounterTemplate != null)
            {
                typeString = actFlowCounter.FlowCounterTemplate.Name;
            }
            string emptyIndicator = "";
            string valveADC = "";
            string tapPoolValveArt = "";
            string tapPoolValveMode = "";
            bool first = true;

            // Each layout adds one line to each of the four per-layout cells, and the newline goes
            // before every layout except the first. Example with two layouts that both have
            // valves: the valve cell reads the first address plus a space, a newline, then the
            // second address plus a space.
            foreach (var tapLayout in tapLayouts)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    emptyIndicator += Environment.NewLine;
                    valveADC += Environment.NewLine;
                    tapPoolValveArt += Environment.NewLine;
                    tapPoolValveMode += Environment.NewLine;
                }
                if (tapLayout.EmptyIndicator != null)
                {
                    emptyIndicator += tapLayout.EmptyIndicator.GetAddress() + " ";
                }
                if (tapLayout.Valve != null)
                {
                    valveADC += tapLayout.Valve.GetAdresse() + " ";
                }
                // The mode decides the function and assignment cells. Valve mode writes "ZV" and
                // the valve's display text; pool mode writes "Pool" and the tap pool's display
                // text; each writes an error text when that part is missing. Any other mode leaves
                // these lines empty.
                if (tapLayout != null && executionType == FlowCounterModeEnum.VALVE)
                {
                    tapPoolValveMode += "ZV";
                    if (tapLayout.Valve == null)
                    {
                        tapPoolValveArt += "Error: NO VALVE";
                    }
                    else
                    {
                        tapPoolValveArt += tapLayout.Valve.DisplayMember;
                    }
                }
                if (tapLayout != null && executionType == FlowCounterModeEnum.TAPPOOL)
                {
                    tapPoolValveMode += "Pool";
                    if (tapLayout.TapPool == null)
                    {
                        tapPoolValveArt += "Error: NO TAPPOOL";
                    }
                    else
                    {
                        tapPoolValveArt += tapLayout.TapPool.DisplayMember;
                    }
                }
            }
            // The order matches GetHeader. The state is shown as a boolean, and the seventh column
            // joins the low threshold and the stop correction with " / ".
            return new string[] {
                actFlowCounter.GetAdresse(),
                actFlowCounter.Name,
                typeString,
                SmartProductExport.GetString(actFlowCounter.ImpulsesPerLiter),
                SmartProductExport.GetString(Convert.ToBoolean(actFlowCounter.State)),
                emptyIndicator,
                SmartProductExport.GetString(actFlowCounter.ThresholdLowImpPerSec) + " / " + SmartProductExport.GetString(actFlowCounter.StopCorrectionImpulses),
                tapPoolValveMode,
                tapPoolValveArt,
                valveADC,
            };
        }
    }
}
