/*
 * Manages lock groups held in a LockGroupReservoir. It reports the highest id, checks whether an
 * id exists, protects the standard group from deletion and builds a placeholder group for "not
 * assigned".
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    public class LockGroupCtl: SmartProductCtl
    {
        /// <summary>
        /// IsProtectedFromDelete guards the group with this id.
        /// </summary>
        public const int StandardLockGroupId = 1;

        public LockGroupCtl(LockGroupFactory smartFactory, LockGroupReservoir smartReservoir)
            : base()
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal LockGroupReservoir GetReservoir()
        {
            return smartReservoir as LockGroupReservoir;
        }

        // Standard Pur Functions -----------------------------------------------------------------
        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }

        public int GetMaxLockGroup()
        {
            // The count check makes an empty reservoir return 0, because Max throws on an empty
            // sequence. Ids 1, 4 and 2 give 4.
            if (this.GetReservoir().GetSmartProducts().Count > 0)
            {
                return this.GetReservoir().GetSmartProducts().Max(x => x.LockGroupId);
            }
            return 0;
        }

        public bool IsProtectedFromDelete(LockGroup lockGroup)
        {
            return (lockGroup != null && lockGroup.LockGroupId == StandardLockGroupId);
        }

        internal bool Exists(int lockGroupId)
        {
            // Looks the group up by a DBKey whose first part is 0 and whose second part is the id.
            return GetReservoir().GetSmartProduct(new DBKey(0, lockGroupId), true) != null;
        }

        public LockGroup GetLockGroupNotAssigned()
        {
            // The placeholder has int.MinValue as its id and is not stored in the reservoir. A new
            // instance is built on each call.
            return new LockGroup(int.MinValue) { Name = Ausgabetexte.NotAssigned, Description = string.Empty };
        }
    }


}
