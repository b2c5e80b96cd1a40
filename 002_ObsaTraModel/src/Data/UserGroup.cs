/*
 * Represents one user group whose Id doubles as a UserGroupEnum value, with enabled and disabled
 * time values and three lock-group flags. The Id setter writes into the inherited _dBKey, and both
 * constructors start with only the first lock group set. GetLockGroup and SetLockGroup reach the
 * three flags by a 1-based index and log an error for any other index.
 */
using System;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class UserGroup : SmartProduct, IEquatable<UserGroup>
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
        public UserGroupEnum UserGroupEnum
        {
            get
            {
                // The cast accepts any Id, so an Id with no matching member yields an unnamed enum
                // value, which DisplayMember then handles.
                return (UserGroupEnum)Id;
            }
        }
        public int TimeEnabled { get; set; }
        public int TimeDisabled { get; set; }
        public bool LockGroup1 { get; set; }
        public bool LockGroup2 { get; set; }
        public bool LockGroup3 { get; set; }
        public string DisplayMember
        {
            get
            {
                string res = Util.EnumTranslate(UserGroupEnum);
                // When the translation is null or empty, the raw Id is shown, e.g. "UserGroup:42".
                if (string.IsNullOrEmpty(res)) return "UserGroup:" + Id.ToString();
                return res;
            }
        }

        public UserGroup()
        {
            // LockGroup1 on and LockGroup2 and LockGroup3 off is the starting state for every new
            // group.
            LockGroup1 = true;
            LockGroup2 = false;
            LockGroup3 = false;
        }

        public UserGroup(int id)
        {
            Id = id;
            LockGroup1 = true;
            LockGroup2 = false;
            LockGroup3 = false;
        }

        public static UserGroup Clone(UserGroup item)
        {
            if (item == null) return null;
            UserGroup newUserGroup = new UserGroup(item.Id);
            newUserGroup.Update(item);
            return newUserGroup;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UserGroup);
        }

        public bool Equals(UserGroup other)
        {
            // Id is compared here, though GetHashCode does not include it.
            return other != null &&
                   Id == other.Id &&
                   TimeEnabled == other.TimeEnabled &&
                   TimeDisabled == other.TimeDisabled &&
                   LockGroup1 == other.LockGroup1 &&
                   LockGroup2 == other.LockGroup2 &&
                   LockGroup3 == other.LockGroup3;
        }

        public override int GetHashCode()
        {
            // Id is not mixed in, so groups that differ only in Id share a hash; Equals still
            // tells them apart.
            int hashCode = 828253340;
            hashCode = hashCode * -1521134295 + TimeEnabled.GetHashCode();
            hashCode = hashCode * -1521134295 + TimeDisabled.GetHashCode();
            hashCode = hashCode * -1521134295 + LockGroup1.GetHashCode();
            hashCode = hashCode * -1521134295 + LockGroup2.GetHashCode();
            hashCode = hashCode * -1521134295 + LockGroup3.GetHashCode();
            return hashCode;
        }

        internal bool GetLockGroup(int lockGrpIndex)
        {
            // Indexes run from 1 to 3; 0 or 4 logs an error and reads as false.
            switch (lockGrpIndex)
            {
                case 1:
                    return LockGroup1;
                case 2:
                    return LockGroup2;
                case 3:
                    return LockGroup3;
                default:
                    LogWriter.Instance.Log(MessageType.ERROR, "Unbekannte Schlossgruppenspalte " + lockGrpIndex + " abgefragt.");
                    return false;
            }
        }

        internal void SetLockGroup(int lockGrpIndex, bool value)
        {
            switch (lockGrpIndex)
            {
                case 1:
                    LockGroup1 = value;
                    break;
                case 2:
                    LockGroup2 = value;
                    break;
                case 3:
                    LockGroup3 = value;
                    break;
                default:
                    // An unknown index is logged and the call otherwise has no effect.
                    LogWriter.Instance.Log(MessageType.ERROR, "Unbekannte Schlossgruppenspalte " + lockGrpIndex + " sollte gesetzt werden.");
                    break;
            }
        }

        internal void Update(UserGroup userGroups)
        {
            // Every field except Id is copied; Clone sets Id through the constructor first.
            TimeEnabled = userGroups.TimeEnabled;
            TimeDisabled = userGroups.TimeDisabled;
            LockGroup1 =userGroups.LockGroup1;
            LockGroup2 = userGroups.LockGroup2;
            LockGroup3 = userGroups.LockGroup3;
        }

        internal override string GetTopInfo()
        {
            return DisplayMember;
        }

        internal override string GetButtonInfo()
        {
            // Shows the raw numeric Id, not the translated name.
            return Id.ToString();
        }

        internal override DBKey GetSortKey()
        {
            return new DBKey(0, Id);
        }
    }
}
