/*
 * Manages CAN domain name records by handing a CanDomainNameReservoir and CanDomainNameFactory to
 * the SmartProductCtl base, which the other members then reach through GetReservoir. It hands out
 * the next free bus domain number and renames a stored domain found by its bus id.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    public class CanDomainNameCtl : SmartProductCtl
    {
        public CanDomainNameCtl(CanDomainNameFactory smartFactory, CanDomainNameReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal CanDomainNameReservoir GetReservoir()
        {
            return smartReservoir as CanDomainNameReservoir;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }

        /// <summary>
        /// Returns 1 when the reservoir is empty and otherwise one above the highest BusDomain, so
        /// gaps are not reused: with domains 1, 2 and 5 it returns 6.
        /// </summary>
        public int GetNextBusDomain()
        {
            if (GetReservoir().GetSmartProducts().Count==0)
                return 1;
            else
                return GetReservoir().GetSmartProducts().Max(x => x.BusDomain) + 1;
        }

        /// <summary>
        /// Does nothing when no domain matches key (0, busId); otherwise it changes the stored
        /// object in place and then saves it under its own key.
        /// </summary>
        internal void UpdateNameAndDescription(int busId, string name, string description)
        {
            CanDomainName smartProduct = GetReservoir().GetSmartProduct(new DBKey(0, busId), true);
            if(smartProduct != null)
            {
                smartProduct.Description = description;
                smartProduct.Name = name;
                Update(smartProduct,smartProduct.DBKey);
            }
        }
    }
}
