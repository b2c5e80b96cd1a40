/*
 * Controller for the global change log: it passes a ChangeLogReservoir and ChangeLogGlobalFactory
 * to the SmartProductCtl base and alters entries through the base's index-based alteration.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class ChangeLogGlobalCtl : SmartProductCtl
    {
        public ChangeLogGlobalCtl( ChangeLogGlobalFactory smartFactory, ChangeLogReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal ChangeLogReservoir GetReservoir()
        {
            return smartReservoir as ChangeLogReservoir;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }
    }
}
