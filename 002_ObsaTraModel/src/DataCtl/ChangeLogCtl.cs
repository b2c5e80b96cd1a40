/*
 * Keeps change log records in a reservoir and deletes them through the base class after logging,
 * with no dependent records touched.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{


    public class ChangeLogCtl : SmartProductCtl
    {


        public ChangeLogCtl(ChangeLogFactory smartFactory, ChangeLogReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal ChangeLogReservoir GetReservoir()
        {
            return smartReservoir as ChangeLogReservoir;
        }




        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen ChangeLog ", smartProduct);
            // The cast requires a ChangeLog; any other product type throws InvalidCastException.
            ChangeLog changeLog = (ChangeLog)smartProduct;
            return base.Delete(changeLog, preReporting);
        }
    }
}
