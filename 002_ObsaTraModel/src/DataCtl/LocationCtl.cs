/*
 * Binds a LocationFactory and a LocationReservoir to the shared SmartProductCtl base and gives
 * typed access to the reservoir. Its only behaviour of its own is routing Alter to AlterByIndex.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class LocationCtl: SmartProductCtl
    {
        public LocationCtl(LocationFactory smartFactory, LocationReservoir smartReservoir)
            : base()
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal LocationReservoir GetReservoir()
        {
            // The "as" cast yields null if the base reservoir is of another type.
            return smartReservoir as LocationReservoir;
        }

        // Standard Pur Functions -----------------------------------------------------------------
        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }
    }
}
