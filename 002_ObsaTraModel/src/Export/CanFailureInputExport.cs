/*
 * Exports CAN failure inputs as a six-column table with equal column widths. Each row holds the
 * CAN address, text, repeat interval, translated severity, translated lock flag and the displays
 * that show the empty message. The row count is the number of inputs passed in.
 */
using System.Collections.Generic;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export
{
    public class CanFailureInputExport : SmartProductExport
    {
        public CanFailureInputExport(List<CanFailureInputs> argSmartProducts)
        {
            foreach (CanFailureInputs tempSensor in argSmartProducts)
            {
                smartProducts.Add(tempSensor);
            }
            // The table title comes from the CAN temperature-sensor text even though the rows are
            // CanFailureInputs.
            name = Ausgabetexte.FormConnectorEnum_CAN_NODE_TEMP_SENSOR;
            count = argSmartProducts.Count;
        }

        internal override string[] GetHeader()
        {
            return new string[] { "CAN-Adresse", Ausgabetexte.Description,
                                  Ausgabetexte.Repeat,
                                  Ausgabetexte.Severity,
                                  Ausgabetexte.LockWhenActive,
                                  Ausgabetexte.EmptyMessageDisplays
                                };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 1, 1, 1, 1, 1, 1 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            CanFailureInputs tempSensor = smartProduct as CanFailureInputs;
            // The localized "all" text replaces the raw DisplayIds string whenever the display-id
            // set reports IsAll. Otherwise the stored string is shown unchanged.
            string displayIdString = Ausgabetexte.All;
            if (!tempSensor.GetDisplayIdSet().IsAll)
            {
                displayIdString = tempSensor.DisplayIds;
            }
            // The address joins bus id and number with a dot, so bus 2 and input 5 give "2.5".
            return new string[] { GetString(tempSensor.BusId) + "." + GetString(tempSensor.Number),
                                  tempSensor.Text,
                                  GetString(tempSensor.RepeatIntervalSeconds),
                                  Util.EnumTranslate(tempSensor.Severity),
                                  Util.EnumTranslate(tempSensor.LockWhenActive),
                                  displayIdString
                                };
        }
    }
}
