/*
 * Turns CAN sensors into table rows, one row per sensor in the order given, across eleven columns.
 * The address is the bus id and the sensor number joined by a dot. The type name comes from the
 * sensor template controller, and the limits and factor are formatted through GetString.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export;

public class CanSensorExport:SmartProductExport
{
    public CanSensorExport(List<CanSensor> argSmartProducts){
       // Keeps the input order; unlike the CAN node table, there is no sorting here.
       foreach (CanSensor x in argSmartProducts)
       {
          smartProducts.Add(x);
       }
       name = Ausgabetexte.FormConnectorEnum_CAN_NODE_SENSOR;
       count = argSmartProducts.Count;
    }
    internal override string[] GetHeader()
    {
       return new string[] { "CAN-Adresse", Ausgabetexte.Typ, Ausgabetexte.Description, Ausgabetexte.Repeat, Ausgabetexte.OffsetDegrees, Ausgabetexte.Factor, Ausgabetexte.Warning + " " + Ausgabetexte.lower, Ausgabetexte.Warning + " " + Ausgabetexte.greater, Ausgabetexte.Error + " " + Ausgabetexte.lower, Ausgabetexte.Error + " " + Ausgabetexte.greater, Ausgabetexte.EmptyMessageDisplays};
    }

    internal override float[] GetHeaderWidths()
    {
       // Holds eleven widths that match the eleven header columns and row values. The description
       // column gets double width.
       return new float[] { 1, 1, 2 , 1, 1, 1, 1, 1, 1, 1, 1};
    }

    internal override string[] GetExportData(SmartProduct smartProduct)
    {
       CanSensor sensor = smartProduct as CanSensor;
       // The displays column shows the all-displays text when the sensor's display set covers all
       // displays. Otherwise it shows the stored DisplayIds string as it is.
       string displays = Ausgabetexte.All;
      if (!sensor.GetDisplayIdSet().IsAll)
      {
         displays = sensor.DisplayIds;
      }

       string[] ret = new string[] {
           GetString(sensor.BusId) + "." + GetString(sensor.Number),
           GetDataLoader().GetCanSensorTemplateCtl().GetSensorTypeName(sensor.SensorTypeEnum),
           sensor.Text,
           GetString(sensor.RepeatIntervalSeconds),
           GetString(sensor.OffsetUnits),
           GetString(sensor.Factor),
           GetString(sensor.LimitWarnLower),
           GetString(sensor.LimitWarnHigher),
           GetString(sensor.LimitErrorLower),
           GetString(sensor.LimitErrorHigher),
           displays
       };

       return ret;
    }
}
