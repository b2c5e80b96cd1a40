/*
 * Represents one login user with its group, team, billing and price groups, keyed by an Id that
 * the setter also writes into the inherited _dBKey. Display text depends on the Id: one id gives a
 * not-assigned text, a set of special ids get fixed or group-based suffixes, and all others show
 * the translated group name. Equals compares UserGroup through DBUtilities, while EqualsDeep uses
 * the group's own Equals. Clone copies scalar fields through Update and then replaces the group
 * reference with a cloned group.
 */
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [System.Serializable]
    public class User : SmartProduct, System.IEquatable<User>, System.IEquatable<DBKey>
    {
        private int _id;

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                _dBKey.Key1.KeyInt32 = value;
            }
        }

        public string CustomName { get; set; }
        public UserGroup UserGroup { get; private set; }
        public int Team { get; set; }
        public int Deletable { get; set; }
        public bool IsDeletable
        {
            get
            {
                // Any nonzero value counts as deletable, so both 1 and -1 give true.
                return Deletable != 0;
            }
        }
        public int BillingGroup { get; set; }
        public string DisplayMember
        {
            get
            {
                return BuildDisplay(true);
            }
        }

        public string DisplayMemberTopInfo
        {
            get
            {
                return BuildDisplay(false);
            }
        }

        public int PriceGroup { get; set; }

        public User()
        {
            // New users start in the BAR price group; the DBKey constructor does not set this and
            // leaves PriceGroup at 0.
            PriceGroup = (int)PriceGroupEnum.BAR;
        }

        public User(int id)
        {
            Id = id;
            PriceGroup = (int)PriceGroupEnum.BAR;
        }

        private string BuildDisplay(bool includeGroupName)
        {
            // The NOTHING id returns before any group lookup, so no id number is shown for it.
            if (Id == (int)UserEnum.NOTHING)
            {
                return Ausgabetexte.NotAssigned;
            }
            // A missing group is shown as "?" instead of causing an exception.
            string groupName = UserGroup != null ? Util.EnumTranslate(UserGroup.UserGroupEnum) : "?";
            var suffix = GetSuffix(groupName, includeGroupName);

            // Only the default case with includeGroupName false yields null, which leaves the Id
            // alone, e.g. "17".
            if (suffix == null)
            {
                return $"{Id}";
            }

            return $"{Id}, {suffix}";
        }

        private string GetSuffix(string groupName, bool includeGroupName)
        {
            // In the default case DisplayMember gives "Id, group" and the top info just "Id"; for
            // CASH_COUNTER with a group translated as G, DisplayMember gives "Id, G Kredite" and
            // the top info "Id, Kredite".
            switch (Id)
            {
                case (int)UserEnum.RESTART_KEY:
                    return "SB Tastenvorwahl";
                case (int)UserEnum.SECOND_TIME_STAMP:
                    return "SB-Anmeldung";
                case (int)UserEnum.CASH_COUNTER:
                    return includeGroupName ? $"{groupName} Kredite" : "Kredite";
                case (int)UserEnum.DEBIT_LOGIN:
                    return includeGroupName ? $"{groupName} Debit" : "Debit";
                case (int)UserEnum.HOTEL_LOGIN:
                    return includeGroupName ? $"{groupName} Hotel" : "Hotel";
                case (int)UserEnum.CARD_LOGIN:
                    return includeGroupName ? $"{groupName} Karte" : "Karte";
                case (int)UserEnum.ZVT_CARD_LOGIN:
                    return "ZVT Zahlart";
                case (int)UserEnum.SCREENSAVER:
                    return "Info Bildschirmsperre";
                case (int)UserEnum.BREAKFAST_CARD_LOGIN:
                    return "SB-Frühstücks";
                case (int)UserEnum.SYSTEM:
                    return "System";
                default:
                    return includeGroupName ? groupName : null;
            }
        }

        public bool HideUserCode()
        {
            ObsaTraConfig cfg = ObsaTraConfig.Instance;
            // Only the self-service user at the customer (self-service) login level hides its code.
            if (Id == (int)UserEnum.SELFSERVICE && cfg.GetLoginLevel() == TaltanorUserLevel.CUSTOMER) return true;
            return false;
        }

        public User(DBKey dBKey)
        {
            // Only Id is set; PriceGroup stays 0 instead of BAR, and UserGroup stays null until
            // Update or SetUserGroup.
            Id = dBKey.Key1.KeyInt32;
        }

        public static User Clone(User item)
        {
            if (item == null) return null;
            User newUser = new(item.Id);
            // Update assigns the source's UserGroup by reference; this line replaces it with a new
            // UserGroup from UserGroup.Clone, so the copy holds its own instance.
            newUser.Update(item);
            newUser.UserGroup = UserGroup.Clone(item.UserGroup);
            return newUser;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as User);
        }

        public bool Equals(User other)
        {
            // UserGroup is compared through DBUtilities.DBKeyEquals, whereas EqualsDeep below
            // calls UserGroup.Equals, which also checks times and lock flags.
            return other != null &&
                   Id == other.Id &&
                   CustomName == other.CustomName &&
                   DBUtilities.DBKeyEquals(UserGroup, other.UserGroup) &&
                   Team == other.Team &&
                   Deletable == other.Deletable &&
                   BillingGroup == other.BillingGroup &&
                   PriceGroup == other.PriceGroup;
        }

        public bool Equals(DBKey other)
        {
            // Compares only the inherited DBKey with the given key.
            return other != null && DBKey.Equals(other);
        }

        public bool EqualsDeep(User other)
        {
            return other != null &&
                   Id == other.Id &&
                   CustomName == other.CustomName &&
                   EqualityComparer<UserGroup>.Default.Equals(UserGroup, other.UserGroup) &&
                   Team == other.Team &&
                   Deletable == other.Deletable &&
                   BillingGroup == other.BillingGroup &&
                   PriceGroup == other.PriceGroup;
        }

        public override int GetHashCode()
        {
            // Hashes the same fields as Equals, with the group hashed through DBUtilities to match
            // DBKeyEquals.
            int hashCode = 1540187194;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CustomName);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(UserGroup);
            hashCode = hashCode * -1521134295 + Team.GetHashCode();
            hashCode = hashCode * -1521134295 + Deletable.GetHashCode();
            hashCode = hashCode * -1521134295 + BillingGroup.GetHashCode();
            hashCode = hashCode * -1521134295 + PriceGroup.GetHashCode();
            return hashCode;
        }

        public string GetDescription()
        {
            return DisplayMember;
        }

        internal void Update(User user)
        {
            // The group is assigned by reference, not cloned.
            UserGroup = user.UserGroup;
            Team = user.Team;
            Deletable = user.Deletable;
            BillingGroup = user.BillingGroup;
            CustomName = user.CustomName;
            PriceGroup = user.PriceGroup;
        }

        internal void SetUserGroup(UserGroup userGroup)
        {
            UserGroup = userGroup;
        }

        internal override DBKey GetSortKey()
        {
            return new DBKey(0, Id);
        }

        internal override string GetTopInfo()
        {
            return DisplayMemberTopInfo;
        }

        internal override string GetMiddleInfo()
        {
            return "";
        }

        internal override string GetButtonInfo()
        {
            // Falls back to fixed text when no group is set.
            return UserGroup != null ? UserGroup.DisplayMember : "no UserGroup";
        }
    }
}
