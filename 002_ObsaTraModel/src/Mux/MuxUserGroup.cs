/*
 * Answers yes/no questions about a user group by comparing it with fixed sets of UserGroupEnum
 * values. Some methods list the groups that qualify, so any group not named returns false; the
 * others list the groups that do not qualify, so any group not named returns true. The sets differ
 * in small ways: SELF_SERVICE is not displayable but is available for time and lock, while ADMIN
 * is displayable but not available for time.
 */
namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Availability and responsibility rules keyed off the <see cref="UserGroupEnum">user group</see> enum.
    /// </summary>
    internal static class MuxUserGroup
    {
        /// <summary>
        /// True for exactly seven groups; MANAGER, ADMIN and every group not listed return false.
        /// </summary>
        internal static bool IsUserGroup12567813(UserGroupEnum userGroupEnum)
        {
            return userGroupEnum == UserGroupEnum.USER
                || userGroupEnum == UserGroupEnum.CREDIT_WAITER
                || userGroupEnum == UserGroupEnum.PREDRAW_WAITER
                || userGroupEnum == UserGroupEnum.DEBIT_WAITER
                || userGroupEnum == UserGroupEnum.BREAKFAST
                || userGroupEnum == UserGroupEnum.STAFF
                || userGroupEnum == UserGroupEnum.SELF_SERVICE;
        }

        internal static bool IsDisplayable(UserGroupEnum userGroupEnum)
        {
            return userGroupEnum != UserGroupEnum.AUTOMATIC
                && userGroupEnum != UserGroupEnum.READONLY
                && userGroupEnum != UserGroupEnum.PAYMENT
                && userGroupEnum != UserGroupEnum.SELF_SERVICE
                && userGroupEnum != UserGroupEnum.REMOTE_ACCESS;
        }

        internal static bool IsAvailableForTime(UserGroupEnum userGroupEnum)
        {
            return userGroupEnum != UserGroupEnum.ADMIN
                && userGroupEnum != UserGroupEnum.AUTOMATIC
                && userGroupEnum != UserGroupEnum.READONLY
                && userGroupEnum != UserGroupEnum.PAYMENT
                && userGroupEnum != UserGroupEnum.REMOTE_ACCESS;
        }

        /// <summary>
        /// CREDIT_WAITER and SELF_SERVICE return false here although IsAvailableForLock accepts
        /// both.
        /// </summary>
        internal static bool IsAvailableForDebit(UserGroupEnum userGroupEnum)
        {
            return userGroupEnum == UserGroupEnum.USER
                || userGroupEnum == UserGroupEnum.MANAGER
                || userGroupEnum == UserGroupEnum.PREDRAW_WAITER
                || userGroupEnum == UserGroupEnum.DEBIT_WAITER
                || userGroupEnum == UserGroupEnum.STAFF
                || userGroupEnum == UserGroupEnum.BREAKFAST;
        }

        /// <summary>
        /// READONLY is accepted here although IsDisplayable and IsAvailableForTime both reject it.
        /// </summary>
        internal static bool IsAvailableForLock(UserGroupEnum userGroupEnum)
        {
            return userGroupEnum == UserGroupEnum.USER
                || userGroupEnum == UserGroupEnum.CREDIT_WAITER
                || userGroupEnum == UserGroupEnum.DEBIT_WAITER
                || userGroupEnum == UserGroupEnum.MANAGER
                || userGroupEnum == UserGroupEnum.PREDRAW_WAITER
                || userGroupEnum == UserGroupEnum.SELF_SERVICE
                || userGroupEnum == UserGroupEnum.BREAKFAST
                || userGroupEnum == UserGroupEnum.READONLY;
        }
    }
}
