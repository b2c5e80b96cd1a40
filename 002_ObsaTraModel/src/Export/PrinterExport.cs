/*
 * Table export for printers: the constructor copies the given printers into the inherited product
 * list and sets the name and count, and the overrides supply a two-column layout.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;

namespace ObsaTra.Model.Export
{
    public class PrinterExport : SmartProductExport
    {
        public PrinterExport(List<Printer> argSmartProducts)
        {
            foreach (Printer value in argSmartProducts)
            {
                this.smartProducts.Add(value);
            }

            this.name = Ausgabetexte.FormConnectorEnum_PRINTER;
            this.count = argSmartProducts.Count;
        }

        internal override string[] GetHeader()
        {
            return new string[2]
            {
                Ausgabetexte.Description,
                Ausgabetexte.Schnittstelle
            };
        }

        /// <summary>
        /// Relative widths: the description column is twice as wide as the interface column.
        /// </summary>
        internal override float[] GetHeaderWidths()
        {
            return new float[2]
            {
                2f,
                1f
            };
        }

        /// <summary>
        /// Expects a Printer, as stored by the constructor; the second cell is the description of
        /// its Interface value.
        /// </summary>
        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            Printer printer = smartProduct as Printer;
            string description = printer.Interface.GetDescription();
            return new string[2]
            {
                printer.Description,
                description
            };
        }
    }
}
