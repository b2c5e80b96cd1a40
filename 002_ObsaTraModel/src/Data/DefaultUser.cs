/*
 * Assigns a User to a lock slot, identified by a LockTypeEnum type and a lock index within a
 * module, along with a TimeEnabled value. Type and index classify the entry: type value 0 with
 * index 0 is the main default user, type 0 with another index a side default user, and the CAN
 * display lock type a display default user. GetDefaultUserNumber turns this classification into a
 * number that goes into the sort key. Clone rebuilds from the module number and database key,
 * copies the settings with Update and then clones the User separately.
 */
using System;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class DefaultUser : SmartProduct, IEquatable<DefaultUser>
    {
        /// <summary>
        /// Backing field for RowID; the setter mirrors the value into the inherited key's first
        /// element.
        /// </summary>
        private int _rowID;
        public int RowID
        {
            get { return _rowID; }
            set
            {
                _rowID = value;
                _dBKey.Key1.KeyInt32 = value;
            }
        }
        public LockTypeEnum Type { get; set; }
        public int LockIndex { get; set; }
        public User User { get; private set; }
        public int TimeEnabled { get; set; }

        /// <summary>
        /// Only RowID gets the error constant; ModuleNr keeps its default.
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public DefaultUser()
        {
            this.RowID = NumberStatic.CONSTANT_INT32_ERROR;
        }
        public DefaultUser(short moduleNr)
        {
            this.ModuleNr = moduleNr;
            this.RowID = NumberStatic.CONSTANT_INT32_ERROR;
        }
        /// <summary>
        /// Takes RowID from the given key's first element, which the setter then writes into this
        /// object's own key.
        /// </summary>
        public DefaultUser(short moduleNr, DBKey dBKey)
        {
            this.ModuleNr = moduleNr;
            this.RowID = dBKey.Key1.KeyInt32;
        }
        /// <summary>
        /// Creates an entry for one lock slot with no User and TimeEnabled 0; RowID stays at the
        /// error constant until set.
        /// </summary>
        public DefaultUser(short moduleNr, LockTypeEnum type, int lockIndex)
        {
            this.RowID = NumberStatic.CONSTANT_INT32_ERROR;
            this.ModuleNr = moduleNr;
            this.Type = type;
            this.LockIndex = lockIndex;
            this.TimeEnabled = 0;
            this.User = null;
        }
        public static DefaultUser Clone(DefaultUser item)
        {
            if (item == null)
            {
                return null;
            }
            // Update assigns the source's User reference itself, and the next line replaces it
            // with the result of User.Clone.
            DefaultUser clone = new DefaultUser(item.ModuleNr, item.DBKey);
            clone.Update(item);
            clone.User = User.Clone(item.User);
            return clone;
        }

        /// <summary>
        /// Compares Type against enum value 0 together with index 0.
        /// </summary>
        public bool IsMainDefaultUser()
        {
            if (this.Type == 0 && this.LockIndex == 0)
            {
                return true;
            }
            return false;
        }
        public bool IsDisplayDefaultUser()
        {
            if (this.Type == LockTypeEnum.LOCK_TYPE_CAN_DISPLAY)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Type 0 with any index other than 0.
        /// </summary>
        public bool IsSideDefaultUser()
        {
            if (this.Type == 0 && this.LockIndex != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Side entries are shifted up by one: main index 0 gives 0, side index 1 gives 2 and side
        /// index 3 gives 4. Every other entry, display ones included, returns LockIndex unchanged.
        /// </summary>
        public int GetDefaultUserNumber()
        {
            if (this.IsSideDefaultUser())
            {
                return this.LockIndex + 1;
            }
            return this.LockIndex;
        }

        /// <summary>
        /// Copies the User reference as it is, not a clone; RowID and ModuleNr stay unchanged.
        /// </summary>
        internal void Update(DefaultUser argDefaultUser)
        {
            this.Type = argDefaultUser.Type;
            this.LockIndex = argDefaultUser.LockIndex;
            this.User = argDefaultUser.User;
            this.TimeEnabled = argDefaultUser.TimeEnabled;
        }

        internal void SetDefaultUser(User user)
        {
            this.User = user;
        }

        #region IEquatable        

        public override bool Equals(object obj)
        {
            return this.Equals(obj as DefaultUser);
        }
        /// <summary>
        /// The User is compared through DBUtilities.DBKeyEquals, while RowID, Type, LockIndex and
        /// TimeEnabled are compared by value.
        /// </summary>
        public bool Equals(DefaultUser other)
        {
            return other != null && this.RowID == other.RowID &&
                   this.Type == other.Type && this.LockIndex == other.LockIndex &&
                   DBUtilities.DBKeyEquals(this.User, other.User) &&
                   this.TimeEnabled == other.TimeEnabled;
        }
        public bool EqualsDeep(DefaultUser other)
        {
            return other != null && this.RowID == other.RowID &&
                   this.Type == other.Type && this.LockIndex == other.LockIndex &&
                   System.Collections.Generic.EqualityComparer<User>.Default.Equals(this.User, other.User) &&
                   this.TimeEnabled == other.TimeEnabled;
        }
        public override int GetHashCode()
        {
            int hashCode = -1900273784;
            hashCode = hashCode * -1521134295 + RowID.GetHashCode();
            hashCode = hashCode * -1521134295 + this.Type.GetHashCode();
            hashCode = hashCode * -1521134295 + this.LockIndex.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.User);
            hashCode = hashCode * -1521134295 + this.TimeEnabled.GetHashCode();
            return hashCode;
        }
        #endregion

        #region Abstracts
        internal override string GetTechnicalDescription()
        {
            if (this.User == null)
            {
                return "DefaultUser: no User";
            }
            return "DefaultUser: " + this.User.GetTechnicalDescription();
        }
        /// <summary>
        /// Uses module, default-user number and type; e.g. a type-0 side entry at index 2 in module
        /// 3 gives DBKey(3, 3, 0).
        /// </summary>
        internal override DBKey GetSortKey()
        {
            return new DBKey(this.ModuleNr, this.GetDefaultUserNumber(), (int)this.Type);
        }
        #endregion
    }
}
