/*
 * Chooses user groups from the reservoir by asking MuxUserGroup whether each group's enum value
 * qualifies, and finds the default group or a group by enum value. It builds the list of users
 * that may be locked from the lock-capable groups, and ApplyLockGroupToAll sets one lock-group
 * flag on every group and saves each group.
 */
namespace ObsaTra.Model.DataCtl;

using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;

public class UserGroupCtl : SmartProductCtl
{
    public UserGroupCtl(UserGroupFactory smartFactory, UserGroupReservoir smartReservoir)
    {
        SetReservoir(smartReservoir);
        SetFactory(smartFactory);
    }

    internal UserGroupReservoir GetReservoir() => smartReservoir as UserGroupReservoir;

    internal List<UserGroup> GetUserGroup12567813()
    {
        return GetReservoir()
            .GetSmartProducts()
            .Where(x => MuxUserGroup.IsUserGroup12567813(x.UserGroupEnum))
            .ToList();
    }

    internal List<UserGroup> GetUserGroupDisplayable()
    {
        return GetReservoir()
            .GetSmartProducts()
            .Where(x => MuxUserGroup.IsDisplayable(x.UserGroupEnum))
            .ToList();
    }

    internal List<UserGroup> GetUserGroup(bool availableForTime)
    {
        // Groups are kept when the predicate equals the flag, so false returns the groups that are
        // not available for time.
        return GetReservoir().GetSmartProducts().Where(x => MuxUserGroup.IsAvailableForTime(x.UserGroupEnum) == availableForTime).ToList();
    }

    internal List<UserGroup> GetUserGroupAvailableForDebit() =>
      GetReservoir().GetSmartProducts().Where(x => MuxUserGroup.IsAvailableForDebit(x.UserGroupEnum)).ToList();

    internal List<UserGroup> GetUserGroupAvailableForLock() =>
      GetReservoir().GetSmartProducts().Where(x => MuxUserGroup.IsAvailableForLock(x.UserGroupEnum)).ToList();

    internal bool IsAvailableForLock(User user)
    {
        if (user == null)
        {
            return false;
        }

        // The user returned by UserCtl.GetNoUserUsed always counts as lockable, even though it is
        // not taken from GetUserAvailableForLock.
        return user.Equals(GetDataLoader().GetUserCtl().GetNoUserUsed()) || GetUserAvailableForLock().Contains(user);
    }

    internal List<User> GetUserAvailableForLock()
    {
        List<User> users = [];
        List<UserGroup> groups = GetDataLoader().GetUserGroupCtl().GetUserGroupAvailableForLock();
        foreach (User user in GetDataLoader().GetUserCtl().GetReservoir().GetSmartProducts())
        {
            // A user needs a lock-capable group and must not have id 993, 994, 995 or 997.
            if (groups.Contains(user.UserGroup) && user.Id != 993
                && user.Id != 994
                && user.Id != 995
                && user.Id != 997)
            {
                users.Add(user);
            }
        }

        // The result is sorted by Id, whatever the reservoir order.
        return users.OrderBy(x => x.Id).ToList();
    }

    internal UserGroup GetDefaultUserGroup()
    {
        // The default group is read under DBKey(0, 1), meaning module 0 and id 1.
        UserGroup group = GetReservoir().GetSmartProduct(new DBKey(0, 1), true);
        if (group == null)
        {
            // If it is not found, a new UserGroup(0) is returned, and it is not added to the
            // reservoir.
            group = new UserGroup(0);
        }

        return group;
    }

    internal UserGroup GetUserGroup(UserGroupEnum userGroupEnum) =>
        GetReservoir().GetSmartProduct(new DBKey(0, (int)userGroupEnum), true);

    internal void ApplyLockGroupToAll(int lockGrpIndex, bool value)
    {
        foreach (var item in GetReservoir().GetSmartProducts())
        {
            item.SetLockGroup(lockGrpIndex, value);
            // Each group is saved on its own, and failed updates are not reported back to the
            // caller.
            this.Update(item, item.DBKey);
        }
    }
}
