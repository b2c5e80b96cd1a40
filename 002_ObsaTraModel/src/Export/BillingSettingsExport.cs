/*
 * Exports billing settings as sixteen label/value pairs in a two-column table at 60 percent width
 * with equal column widths. Most values go through GetString or Util.EnumTranslate. Two values are
 * prepared first: the shift times are turned into one string, and an unset automatic billing group
 * is turned into an empty cell.
 */
using System.Collections.Generic;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Export
{
    public class BillingSettingsExport : SmartProductExport
    {
        public BillingSettingsExport(List<BillingSetting> argSmartProducts)
        {
            foreach (BillingSetting billingSetting in argSmartProducts)
            {
                smartProducts.Add(billingSetting);
            }
            name = Ausgabetexte.FormConnectorEnum_BILLING_SETTINGS;
            count = int.MinValue;
            SetWidthPercentage(60);
        }

        internal override string[] GetHeader()
        {

            return new string[] { "Einstellungen", "Wert" };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 1, 1 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            BillingSetting billingSetting = smartProduct as BillingSetting;

            string shiftDayTimeString = "";
            // Each shift time in seconds is converted by Util.SecondsToTimeStamp and followed by
            // one space, so two shift times give two stamps with a trailing space. No shift times
            // give an empty cell.
            foreach (int shiftTime in billingSetting.GetShiftDayTimeSeconds())
            {
                shiftDayTimeString = shiftDayTimeString + Util.SecondsToTimeStamp(shiftTime) + " ";
            }

            string autoBillingGroupStr = "";

            // int.MinValue means no automatic billing group, so the cell is left empty instead of
            // printing that number.
            if (billingSetting.AutomaticBillingGroup != int.MinValue)
            {
                autoBillingGroupStr = billingSetting.AutomaticBillingGroup.ToString();
            }

            // The tap-activity and unused-credits values are cast to UnauthDrawingsEnum before
            // translation, so they are shown with the same texts as the unauthorized-drawing mode.
            // The sixteen pairs give 32 cells.
            return new string[] { Ausgabetexte.AutoBilling, GetString(billingSetting.AutoBilling),
                                  Ausgabetexte.AutomaticBillingGroup, autoBillingGroupStr,
                                  Ausgabetexte.AllowedForUsers, GetString(billingSetting.UserStartDisabled),
                                  Ausgabetexte.Credit, Util.EnumTranslate(billingSetting.ListCredits ),
                                  Ausgabetexte.TapPoolsSeparate, GetString(billingSetting.ListPools),
                                  Ausgabetexte.TapPoolsDetailed, GetString(billingSetting.PoolsDetailed),
                                  Ausgabetexte.UnauthorizedDrawing, Util.EnumTranslate(billingSetting.ListModeUnauthDrawings),
                                  Ausgabetexte.UnauthorizedTapActivity, Util.EnumTranslate((UnauthDrawingsEnum)billingSetting.ListModeUnauthTapActivities),
                                  Ausgabetexte.UnusedCredits, Util.EnumTranslate((UnauthDrawingsEnum)billingSetting.ListModeUnusedCredits),
                                  Ausgabetexte.Error, GetString(billingSetting.ListErrors),
                                  Ausgabetexte.LogEvents, GetString(billingSetting.ListLogEvents),
                                  Ausgabetexte.FlowCounterValues, GetString(billingSetting.ListFlowCounterValues),
                                  Ausgabetexte.EmailVersand, Util.EnumTranslate(billingSetting.EmailSettings),
                                  Ausgabetexte.SummarizeUser, Util.EnumTranslate(billingSetting.SummarizedUserView),
                                  Ausgabetexte.ShiftTimes, shiftDayTimeString,
                                  Ausgabetexte.ShiftReport, GetString(billingSetting.ShiftReport)
                                };
        }
    }
}
