/*
 * Connects billing settings to their factory and reservoir and sends every alter through the base
 * controller's AlterByIndex.
 */
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;

namespace ObsaTra.Model.DataCtl
{
    public class BillingSettingCtl : SmartProductCtl
    {

        #region Constructor

        public BillingSettingCtl(BillingSettingFactory smartFactory, BillingSettingReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        #endregion
        internal BillingSettingReservoir GetReservoir()
        {
            return smartReservoir as BillingSettingReservoir;
        }

        /// <summary>
        /// Overrides the base alter so that billing settings are saved by index.
        /// </summary>
        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }

    }
}
