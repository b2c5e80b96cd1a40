/*
 * Builds a table that lists, for one module, each lock with its scale doors and each door with its
 * scales. Each item becomes its own row, with the lock, door or scale name in the first, second or
 * third column. For example, lock L with door D1 holding scales S1 and S2 yields the rows L, D1,
 * S1, S2, an empty row after the door and another after the lock. Columns Feld04 to Feld06 are
 * never filled here.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export
{
    /// <summary>
    /// Inside this class, ScaleExport means the nested row type below, not the public ScaleExport
    /// export class of the same namespace.
    /// </summary>
    public class PrintScales : SmartProductExport
    {
        public PrintScales(short moduleNr)
        {
            ScaleCollector scaleCollector = new ScaleCollector(moduleNr);
            foreach (LockDisplayLock lockDisplayLock in scaleCollector.GetLockDisplayLocks())
            {
                ScaleExport scaleExport = new ScaleExport();
                scaleExport.Feld01 = lockDisplayLock.DrpDisplayMember;
                smartProducts.Add(scaleExport);
                foreach (ScaleDoor scaleDoor in scaleCollector.GetScaleDoors(lockDisplayLock))
                {
                    ScaleExport scaleExport2 = new ScaleExport();
                    scaleExport2.Feld02 = scaleDoor.DisplayMember;
                    smartProducts.Add(scaleExport2);
                    foreach (Scale scale in scaleCollector.GetScales(scaleDoor))
                    {
                        ScaleExport scaleExport3 = new ScaleExport();
                        scaleExport3.Feld03 = scale.DisplayMember;
                        smartProducts.Add(scaleExport3);
                    }
                    smartProducts.Add(new ScaleExport());
                }
                smartProducts.Add(new ScaleExport());
            }
            name = Ausgabetexte.FormConnectorEnum_SCALES;
            // The row count is set to int.MinValue instead of counting smartProducts.
            count = int.MinValue;
        }

        private class ScaleExport : SmartProduct
        {
            public string Feld01 { get; set; }
            public string Feld02 { get; set; }
            public string Feld03 { get; set; }
            public string Feld04 { get; set; }
            public string Feld05 { get; set; }
            public string Feld06 { get; set; }
        }

        internal override string[] GetHeader()
        {
            return new string[] { "Feld01", "Feld02", "Feld03", "Feld04", "Feld05", "Feld06" };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 1, 1, 1, 1, 1, 1 };
        }

        /// <summary>
        /// Expects only nested ScaleExport rows; any other SmartProduct makes the cast null, and
        /// reading its fields throws.
        /// </summary>
        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            ScaleExport t_BaseBeverage = smartProduct as ScaleExport;
            return new string[]
            {
                t_BaseBeverage.Feld01,
                t_BaseBeverage.Feld02,
                t_BaseBeverage.Feld03,
                t_BaseBeverage.Feld04,
                t_BaseBeverage.Feld05,
                t_BaseBeverage.Feld06
            };
        }
    }
}
