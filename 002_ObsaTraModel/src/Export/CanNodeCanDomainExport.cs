/*
 * Exports pre-built ExportLine rows for one CAN domain as a seven-column table. The lines are
 * added as given, with no sorting. Each of the seven fields maps to one header column with its own
 * width and alignment. The title stays a fixed placeholder until SetName supplies the domain, so
 * callers must call SetName before the title is used.
 */
using System.Collections.Generic;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export
{
    public class CanNodeCanDomainExport : SmartProductExport
    {
        public CanNodeCanDomainExport(List<ExportLine> argSmartProducts)
        {
            name = "Missing Domain Name";
            // AddRange keeps the caller's row order, so any sorting has to be done before the list
            // is passed in.
            smartProducts.AddRange(argSmartProducts);
            count = int.MinValue;
        }

        /// <summary>
        /// This replaces the placeholder title with the localized domain label and the domain's
        /// DisplayMember.
        /// </summary>
        public void SetName(CanDomainName canDomainName)
        {
            name = Ausgabetexte.Domain + ": " + canDomainName.DisplayMember;
        }

        internal override string[] GetHeader()
        {
            // "Terminierung" appears twice: once after the module name columns and once after the
            // CAN node columns.
            return new string[] { "Module-Nr", "Config-Module", "Modulename", "Terminierung", "CAN-Adresse", "CAN-Teilnehmer-Bezeichnung", "Terminierung" };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 1, 1, 3, 1.5f, 1, 3, 1.5f };
        }

        internal override ExportAlignment[] GetHeaderAligment()
        {
            return new ExportAlignment[] { ExportAlignment.CENTER, ExportAlignment.CENTER, ExportAlignment.LEFT, ExportAlignment.CENTER, ExportAlignment.CENTER, ExportAlignment.LEFT, ExportAlignment.CENTER };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            ExportLine exportLine = smartProduct as ExportLine;
    
            return new string[] { exportLine.Field01, exportLine.Field02, 
                                  exportLine.Field03, exportLine.Field04, 
                                  exportLine.Field05, exportLine.Field06, 
                                  exportLine.Field07};
        }
    }
}
