/*
 * Binds the side-up key factory and reservoir to the shared SmartProductCtl base, and logs the
 * start of each delete before handing the delete to the base class; it adds no other behaviour.
 */
using ObsaTra.Model.DataFactory;

using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Data;
using ObsaTra.Model.Validater;

namespace ObsaTra.Model.DataCtl
{
    public class SideUpKeyCtl : SmartProductCtl
    {
        public SideUpKeyCtl(SideUpKeyFactory smartFactory, SideUpKeyReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal SideUpKeyReservoir GetReservoir()
        {
            return smartReservoir as SideUpKeyReservoir;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen SideUpKeysCtl ", smartProduct);
            // Passing any other product type makes this cast throw InvalidCastException.
            SideUpKey sideupkey = (SideUpKey)smartProduct;
            return base.Delete(sideupkey, preReporting);
        }
    }
}
