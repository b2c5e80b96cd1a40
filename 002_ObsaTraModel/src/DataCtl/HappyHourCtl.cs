/*
 * Holds happy hour entries tied to user groups. A sync replaces a group's entries, and a separate
 * pass relinks each entry to the user group reservoir.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System.Collections.Generic;

namespace ObsaTra.Model.DataCtl
{
    public class HappyHourCtl : SmartProductCtl
    {
        public HappyHourCtl(HappyHourFactory smartFactory, HappyHourReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal HappyHourReservoir GetReservoir()
        {
            return this.smartReservoir as HappyHourReservoir;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return this.AlterByIndex(smartProduct);
        }

        /// <summary>
        /// Deletes every entry of oldList, then inserts every entry of newList, so an entry found
        /// in both lists is removed and added again. All calls run even after a failure, and the
        /// result is false if any of them failed.
        /// </summary>
        internal bool SyncForUserGroup(List<HappyHour> newList, List<HappyHour> oldList)
        {
            bool result  = true;
            foreach (HappyHour happyHour in oldList)
            {
                result &= this.Delete(happyHour);
            }
            foreach (HappyHour happyHour in newList)
            {
                result &= this.Insert(happyHour);
            }
            return result;
        }

        /// <summary>
        /// Replaces each entry's user group with the reservoir instance that has the same DBKey,
        /// and logs a serious error for any entry left without a group.
        /// </summary>
        internal void SetUserGroups(UserGroupReservoir userGroupReservoir)
        {
            foreach (HappyHour happyHour in this.GetReservoir().GetSmartProducts())
            {
                if (happyHour.UserGroup != null)
                {
                    happyHour.SetUserGroup(userGroupReservoir.GetSmartProduct(happyHour.UserGroup.DBKey, true));
                }
                if (happyHour.UserGroup == null)
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "HappyHourCtl.SetUserGroups: Daten konnte nicht geladen werden", happyHour);
                }
            }
        }
    }
}
