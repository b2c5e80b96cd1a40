/*
 * Builds a table export of global timing settings from a list of GlobalSettings. Each settings
 * object becomes one flat run of label/value cells that fills the two-column
 * "Einstellungen"/"Wert" layout, three rows per object. The count is set to int.MinValue rather
 * than a list size, unlike the per-item exports.
 */
using System.Collections.Generic;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Export
{
    public class AccountingPeriodsExport : SmartProductExport
    {
        public AccountingPeriodsExport(List<GlobalSettings> argSmartProducts)
        {
            foreach (GlobalSettings globalSettings in argSmartProducts)
            {
                smartProducts.Add(globalSettings);
            }
            name = Ausgabetexte.FormConnectorEnum_ACCOUNTING_PERIODS;
            count = int.MinValue;
        }

        internal override string[] GetHeader()
        {
            return new string[] {  "Einstellungen", "Wert" };
        }

        /// <summary>
        /// The relative widths 1:2 give the value column twice the width of the label column.
        /// </summary>
        internal override float[] GetHeaderWidths()
        {
            return new float[] { 1, 2 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            GlobalSettings globalSettings = smartProduct as GlobalSettings;
            // The result of this MuxMinusCreditDelete lookup does not appear in the returned row
            // data.
            string MinusCreditDeleteDisable = GetString(MuxMinusCreditDelete.IsGlobalActive(globalSettings.MinusCreditDeleteMinutes));

            // Label and value cells alternate to fit the two-column header, so three settings give
            // six cells. Each value is the minute count followed by a space and the localized
            // minutes word.
            return new string[] { Ausgabetexte.PoolSettleTime, GetString(globalSettings.PoolSettleMinutes) + " " + Ausgabetexte.Minutes,
                                  Ausgabetexte.ValveSettleTime, GetString(globalSettings.ValveSettleMinutes) + " " + Ausgabetexte.Minutes,
                                  Ausgabetexte.ArticleSettleTime, GetString(globalSettings.ArticleSettleMinutes) + " " + Ausgabetexte.Minutes};
        }
    }
}
