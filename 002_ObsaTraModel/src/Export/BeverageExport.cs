/*
 * Exports beverage lines as a seven-column table. Each TapLayout is wrapped in a BeverageLine
 * whose descriptive properties fill the cells. The table title gains a CAN domain suffix when the
 * data loader's domain manager reports that the first layout's module uses a domain. The
 * per-column alignments centre the module, type and valve-group columns and left-align the
 * descriptive text.
 */
using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.Data;
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Export
{
    public class BeverageExport : SmartProductExport
    {
        public BeverageExport(List<TapLayout> argSmartProducts)
        {
            // The OrderBy on GetSortKey only fixes the order in which the wrappers are added. The
            // final order comes from the Sort call below.
            foreach (TapLayout tapLayout in argSmartProducts.OrderBy(x => x.GetSortKey()))
            {
                smartProducts.Add(new BeverageLine(tapLayout));
            }
            // The Count check guards the index on an empty list. Only the first layout's ModuleNr
            // decides whether a domain suffix is added and which domain number is shown.
            if (argSmartProducts.Count > 0 && DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().UseDomain(argSmartProducts[0].ModuleNr))
            {
                name = Ausgabetexte.FormConnectorEnum_BEVERAGE_LINES + " " + Ausgabetexte.Domain + ": " + DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().GetDomain(argSmartProducts[0].ModuleNr).ToString();
            }
            else
            {
                name = Ausgabetexte.FormConnectorEnum_BEVERAGE_LINES;
            }
            // List.Sort with no comparer uses the default comparer of the stored BeverageLine
            // objects, so their comparison decides the row order.
            smartProducts.Sort();
            count = int.MinValue;
        }

        internal override string[] GetHeader()
        {
            return new string[] { Ausgabetexte.Modul, Ausgabetexte.Description, Ausgabetexte.Typ,
                                  "V-Gruppe", Ausgabetexte.Valve, Ausgabetexte.FlowCounter, Ausgabetexte.EmptyIndicator };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 1, 3, 3, 1.5f, 3, 3, 3 };
        }

        /// <summary>
        /// The seven alignments match the seven header labels position by position.
        /// </summary>
        internal override ExportAlignment[] GetHeaderAligment()
        {
            return new ExportAlignment[] { ExportAlignment.CENTER, ExportAlignment.LEFT, ExportAlignment.CENTER, ExportAlignment.CENTER, ExportAlignment.LEFT, ExportAlignment.LEFT, ExportAlignment.LEFT };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            BeverageLine beverageLine = smartProduct as BeverageLine;

            return new string[] { GetString(beverageLine.ModuleNr), beverageLine.GetName(),
                                  beverageLine.TypeDescription, beverageLine.ValveGroupDescription,
                                  beverageLine.ValveDescription, beverageLine.FlowCounterDescription,
                                  beverageLine.EmptyIndicatorDescription};
        }
    }
}
