/*
 * Turns the older CAN temperature sensors into table rows, in the order given. It is built like
 * the CAN sensor table, but has eight columns and uses degree-based offset and limit fields. It
 * has no type column, and warning and error each have a single limit instead of a lower and an
 * upper one.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export;

[Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
public class CanTempSensorExport:SmartProductExport
{
    public CanTempSensorExport(List<CanTempSensor> argSmartProducts){
       foreach (CanTempSensor x in argSmartProducts)
       {
          smartProducts.Add(x);
       }
       name = Ausgabetexte.FormConnectorEnum_CAN_NODE_TEMP_SENSOR;
       count = argSmartProducts.Count;
    }
    internal override string[] GetHeader()
    {
       return new string[] { "CAN-Adresse", Ausgabetexte.Description, Ausgabetexte.Repeat, Ausgabetexte.OffsetDegrees, Ausgabetexte.Factor, Ausgabetexte.LimitWarnDegrees, Ausgabetexte.LimitErrorDegrees, Ausgabetexte.EmptyMessageDisplays};
    }

    internal override float[] GetHeaderWidths()
    {
       // Holds eight equal widths, one for each header column and row value.
       return new float[] { 1, 1, 1, 1, 1, 1, 1, 1 };
    }

    internal override string[] GetExportData(SmartProduct smartProduct)
    {
       CanTempSensor tempSensor = smartProduct as CanTempSensor;
       string displays = Ausgabetexte.All;
      // Uses the same display rule as the CAN sensor table: the all-displays text unless the set
      // is partial, in which case the raw DisplayIds string is shown.
      if (!tempSensor.GetDisplayIdSet().IsAll)
      {
         displays = tempSensor.DisplayIds;
      }

       string[] ret = new string[] {
           GetString(tempSensor.BusId) + "." + GetString(tempSensor.Number),
           tempSensor.Text,
           GetString(tempSensor.RepeatIntervalSeconds),
           GetString(tempSensor.OffsetDegrees),
           GetString(tempSensor.Factor),
           GetString(tempSensor.LimitWarnDegrees),
           GetString(tempSensor.LimitErrorDegrees),
           displays
       };

       return ret;
    }
}
