/*
 * Exports scanners, sorted by their sort key, as a three-column table of translated type,
 * description and interface description, and passes 70 to SetWidthPercentage.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using System.Linq;

namespace ObsaTra.Model.Export
{
    public class ScannerExport : SmartProductExport
    {
        public ScannerExport(System.Collections.Generic.List<Scanner> argSmartProducts)
        {
            foreach (Scanner scanner in argSmartProducts.OrderBy((Scanner x) => x.GetSortKey()))
            {
                smartProducts.Add(scanner);
            }
            name = Ausgabetexte.FormConnectorEnum_SCANNER;
            count = argSmartProducts.Count;
            SetWidthPercentage(70);
        }

        internal override string[] GetHeader()
        {
            return new string[]
            {
                Ausgabetexte.Typ,
                Ausgabetexte.Description,
                Ausgabetexte.Interface
            };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 1, 1, 2 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            Scanner scanner = smartProduct as Scanner;
            // Reads the interface description directly, so every scanner must have an Interface
            // set.
            string interfaceText = scanner.Interface.GetDescription();
            return new string[]
            {
                Util.EnumTranslate(scanner.Type),
                scanner.Description, interfaceText
            };
        }
    }
}
