/*
 * Exports scale doors, sorted by their sort key, as a table of description, lock, valve, sensor
 * and mode. A missing lock, valve or sensor gives an empty cell instead of failing.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using System.Linq;

namespace ObsaTra.Model.Export
{
    public class ScaleDoorExport : SmartProductExport
    {
        public ScaleDoorExport(System.Collections.Generic.List<ScaleDoor> argSmartProducts)
        {
            foreach (ScaleDoor scaleDoor in argSmartProducts.OrderBy((ScaleDoor x) => x.GetSortKey()))
            {
                smartProducts.Add(scaleDoor);
            }
            name = Ausgabetexte.FormConnectorEnum_SCALE_DOORS;
            // The count is taken from the input list, which holds the same items that were added
            // in sorted order.
            count = argSmartProducts.Count;
        }

        internal override string[] GetHeader()
        {
            return new string[]
            {
                Ausgabetexte.Description,
                Ausgabetexte.Lock,
                Ausgabetexte.Valve,
                Ausgabetexte.Sensor,
                Ausgabetexte.Mode,
            };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 3, 2, 3f, 1f, 2f };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            ScaleDoor scaleDoor = smartProduct as ScaleDoor;
            string lockText = "";
            if (scaleDoor.LockDisplayLock != null)
            {
                lockText = scaleDoor.LockDisplayLock.DisplayMember;
            }

            string valveText = "";
            if (scaleDoor.Valve != null)
            {
                valveText = scaleDoor.Valve.DisplayMember;
            }

            string sensorText = "";
            if (scaleDoor.ScaleDoorSensor != null)
            {
                sensorText = scaleDoor.ScaleDoorSensor.DisplayMember;
            }

            return new string[]
            {
                scaleDoor.Description,
                lockText, 
                valveText,
                sensorText,
                Util.EnumTranslate(scaleDoor.Mode)
            };
        }
    }
}
