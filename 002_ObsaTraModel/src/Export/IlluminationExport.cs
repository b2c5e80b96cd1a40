/*
 * Shows a module's three illumination percentages under a two-column settings-and-value header.
 * Each row is built from label and value pairs taken from the module, and count is set to
 * int.MinValue instead of a list size.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export
{
    public class IlluminationExport : SmartProductExport
    {
        public IlluminationExport(List<ObsaTra.Model.Data.Module> argSmartProducts)
        {
            foreach (var module in argSmartProducts)
            {
                this.smartProducts.Add(module);
            }
            this.name = Ausgabetexte.FormConnectorEnum_ILLUMINATION;
            this.count = int.MinValue;
        }

        internal override string[] GetHeader()
        {
            return new string[] {
                "Einstellungen",
                "Wert",
            };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 1, 2 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            // The array holds three label and value pairs one after another, which is six cells
            // against two header columns. Each value gets a percent sign.
            var actModule = smartProduct as ObsaTra.Model.Data.Module;
            return new string[] {
                Ausgabetexte.IlluminationHighPercent,
                SmartProductExport.GetString(actModule.IlluminationHighPercent) + "%",
                Ausgabetexte.IlluminationPowersavePercent,
                SmartProductExport.GetString(actModule.IlluminationPowersavePercent) + "%",
                Ausgabetexte.IlluminationLowPercent,
                SmartProductExport.GetString(actModule.IlluminationLowPercent) + "%" };
        }
    }
}
