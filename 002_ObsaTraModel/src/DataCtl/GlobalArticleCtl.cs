/*
 * Wires the global article factory and reservoir into the SmartProductCtl base and routes Alter
 * through AlterByIndex; all other behaviour comes from the base class.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class GlobalArticleCtl : SmartProductCtl
    {
        public GlobalArticleCtl(GlobalArticleFactory smartFactory, GlobalArticleReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal GlobalArticleReservoir GetReservoir()
        {
            return this.smartReservoir as GlobalArticleReservoir;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return this.AlterByIndex(smartProduct);
        }
    }
}
