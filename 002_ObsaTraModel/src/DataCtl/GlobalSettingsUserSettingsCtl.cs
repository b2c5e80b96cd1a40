/*
 * Works on the same reservoir and factory objects as the GlobalSettingsCtl it is built from, so
 * both controllers see the same settings records; only Alter is routed through AlterByIndex.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class GlobalSettingsUserSettingsCtl : SmartProductCtl
    {
        public GlobalSettingsUserSettingsCtl(GlobalSettingsCtl globalSettingsCtl)
        {
            this.SetReservoir(globalSettingsCtl.GetReservoir());
            this.SetFactory(globalSettingsCtl.GetFactory());
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return this.AlterByIndex(smartProduct);
        }

        internal GlobalSettingsReservoir GetReservoir()
        {
            return this.smartReservoir as GlobalSettingsReservoir;
        }
    }
}
