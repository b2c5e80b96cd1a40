/*
 * Exports a module's bon-print settings as label/value pairs in a two-column table. The cut and
 * enabled flags are always listed. The prolonged and duplicate flags are added only when the
 * module's bon-print data reports support for them. The count is set to int.MinValue, as in the
 * other settings exports.
 */
using System.Collections.Generic;
using ObsaTra.Model.Data;
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Export
{
    public class BonPrintExport : SmartProductExport
    {
        public BonPrintExport(List<Module> argSmartProducts)
        {
            foreach (Module module in argSmartProducts)
            {
                smartProducts.Add(module);
            }
            name = Ausgabetexte.FormConnectorEnum_BON_PRINT;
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
            Module module = smartProduct as Module;
            // A module with that support gets four rows. Any other module gets only the first two,
            // so the row count depends on the module.
            if (module.ModuleBonPrint.SupportsProlongedAndDuplicate)
            {
                return new string[] { Ausgabetexte.BonPrint_Cut, GetString(module.ModuleBonPrint.Cut),
                                      Ausgabetexte.BonPrint_On, GetString(module.ModuleBonPrint.Enabled),
                                      Ausgabetexte.BonPrint_Prolonged, GetString(module.ModuleBonPrint.Prolonged),
                                      Ausgabetexte.BonPrint_Duplicate, GetString(module.ModuleBonPrint.Duplicate)
               };
            }
            else
            {
                return new string[] { Ausgabetexte.BonPrint_Cut, GetString(module.ModuleBonPrint.Cut),
                                      Ausgabetexte.BonPrint_On, GetString(module.ModuleBonPrint.Enabled) };
            }
        }
    }
}
