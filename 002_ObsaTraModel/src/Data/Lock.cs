/*
 * Models a lock of a module, identified by type and index, with a row id, lock group, announce
 * address, inversion flag and default user. Its predicates (main, side, display) and GetLockNumber
 * drive the display texts, short codes and sort key. RowID is mirrored into the first element of
 * the inherited database key. Equals and GetHashCode use the same fields and treat a default user
 * with Id -1 as no user, so change detection counts such locks as equal; EqualsDeep compares the
 * user by the user's own equality instead.
 */
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;
using ObsaTra.DataManager;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class Lock : SmartProduct, IEquatable<Lock>
    {

        /// <summary>
        /// Starts at NoLockGroup; each constructor also assigns RowID through the property, so the
        /// database key gets the same value.
        /// </summary>
        private int _rowID = NoLockGroup;

        /// <summary>
        /// Keeps _dBKey.Key1 in step with the row id, so assigning RowID also changes the key used
        /// for storage and lookup.
        /// </summary>
        public int RowID { get { return _rowID; } set { _rowID = value; _dBKey.Key1.KeyInt32 = value; } }

        public LockTypeEnum Type { get; set; }

        public int LockIndex { get; set; }

        public User DefaultUser { get; private set; }

        public const Int32 NoLockGroup = Int32.MinValue;

        public int LockGroup { get; set; }

        public string AnnounceToIp { get; set; }

        public bool ShowInverted { get; set; }

        private string _displayMember = null;

        public string DisplayMember
        {
            get
            {
                // An explicitly set text wins; otherwise the main lock gets its own label and
                // related display locks get a fixed marker text.
                if (_displayMember != null) { return _displayMember; }
                else if (IsMainLock()) { return Ausgabetexte.MainLock; }
                else if (Type == LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY) { return "This has not to be displayed!"; }
                // Used for any type that is neither a display lock nor a side lock. For example,
                // an ONBOARD lock with index 2 is a side lock and shows the onboard text followed
                // by 3.
                string retString = "Zapfpool-Zuweisung";
                if (IsDisplayLock()) { retString = Ausgabetexte.LockTypeEnum_LOCK_TYPE_CAN_DISPLAY; }
                if (IsSideLock()) { retString = Ausgabetexte.LockTypeEnum_LOCK_TYPE_ONBOARD; }
                return retString + " " + GetLockNumber().ToString();
            }
            set
            {
                _displayMember = value;
            }
        }

        public string GetShortDescription()
        {
            if (this.IsMainLock()) { return "S0"; }
            if (this.IsSideLock()) { return "S " + this.GetLockNumber().ToString(); }
            if (this.IsDisplayLock()) { return "D " + this.GetLockNumber().ToString(); }
            // ONBOARD with index 1 gives "S 2"; locks that match none of the checks get the prefix
            // "X".
            return "X " + this.GetLockNumber().ToString();
        }
        #region Constructors

        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public Lock() : base()
        {   // nut for JSON desearilization, but DO NOT USE !          
            RowID = NoLockGroup;
            DefaultUser = null;
        }

        public Lock(short moduleNr) : base(moduleNr)
        {
            RowID = NoLockGroup;
            ModuleNr = moduleNr;
            DefaultUser = null;
        }

        public Lock(short moduleNr, DBKey dBKey) : base(moduleNr, dBKey)
        {
            // Takes the row id from the given key's first element instead of NoLockGroup, which
            // matches what the RowID setter writes back.
            RowID = dBKey.Key1.KeyInt32;
            ModuleNr = moduleNr;
            DefaultUser = null;
        }

        public Lock(short moduleNr, LockTypeEnum type, int lockIndex) : base(moduleNr)
        {
            RowID = NoLockGroup;
            ModuleNr = moduleNr;

            DefaultUser = null;

            this.Type = type;
            this.LockIndex = lockIndex;
            this.LockGroup = Lock.NoLockGroup;
            this.AnnounceToIp = null;
            this.ShowInverted = false;
        }

        #endregion

        public static Lock Clone(Lock item)
        {
            if (item == null) { return null; }
            Lock ret = new Lock(item.ModuleNr, item.DBKey);
            // Update copies the DefaultUser reference, so the next line replaces it with a clone
            // to keep the copy's user apart from the source's.
            ret.Update(item);
            ret.DefaultUser = ObsaTra.Model.Data.User.Clone(item.DefaultUser);
            return ret;
        }

        internal void Update(Lock argLock)
        {
            Type = argLock.Type;
            LockIndex = argLock.LockIndex;
            this.LockGroup = argLock.LockGroup;
            this.AnnounceToIp = argLock.AnnounceToIp;
            this.ShowInverted = argLock.ShowInverted;
            this.DefaultUser = argLock.DefaultUser;
        }

        internal void SetDefaultUser(User user)
        {
            // The default user may only be assigned here up to major version 62; newer data
            // versions throw.
            if (DataManager.DataLoaderFactory.Instance.GetMajorVersion() > 62)
            {
                throw new Exception("Interner Fehler: Ab Version 63 darf der User nicht mehr in Lock.cs gesetzt werden!");

            }

            this.DefaultUser = user;
        }

        public bool IsMainLock()
        {
            return MuxLock.IsMainLock(this.Type, this.LockIndex);
        }

        public bool IsDisplayLock()
        {
            if (this.Type == LockTypeEnum.LOCK_TYPE_CAN_DISPLAY) { return true; }
            return false;
        }

        public bool IsSideLock()
        {
            // An ONBOARD lock with index 0 is never a side lock; whether it is the main lock is
            // decided by MuxLock.IsMainLock.
            if ((this.Type == LockTypeEnum.LOCK_TYPE_ONBOARD) && (this.LockIndex != 0)) { return true; }
            return false;
        }

        // Index: Side 1, 2, 3 (+Kuehlvs), Main
        public int GetLockNumber()
        {
            // Side locks add one to the index, so index 1 is numbered 2; every other lock uses its
            // index unchanged.
            if (this.IsSideLock()) { return this.LockIndex + 1; }
            return this.LockIndex;
        }

        // Nur Hashcode und Equals überschrieben, damit der Vergleich in Mux richtig funktioniert.
        // Das muss auf den VScheme abgestimmt sein
        #region Methods for recognizing changes (Hashcode and Equals)
        public override bool Equals(object obj)
        {
            return Equals(obj as Lock);
        }

        public bool Equals(Lock other)
        {

            if (other == null) { return false; }
            if ((RowID != other.RowID)
                || (Type != other.Type)
                || (LockIndex != other.LockIndex)
                || (LockGroup != other.LockGroup)
                || (AnnounceToIp != other.AnnounceToIp)
                || (ShowInverted != other.ShowInverted)
               )
            {
                return false;
            }

            // A user with Id -1 counts as no user, so a lock holding one equals a lock with a null
            // DefaultUser. Users are then compared by database key only.
            User user1 = ObsaTra.Model.Data.User.Clone(DefaultUser);
            if (user1 != null)
            {
                if (user1.Id == -1) { user1 = null; }
            }
            User user2 = ObsaTra.Model.Data.User.Clone(other.DefaultUser);
            if (user2 != null)
            {
                if (user2.Id == -1) { user2 = null; }
            }
            if (!DBUtilities.DBKeyEquals(user1, user2)) { return false; }

            return true;
        }

        public bool EqualsDeep(Lock other)
        {
            if (other == null) { return false; }

            if (!EqualityComparer<int>.Default.Equals(RowID, other.RowID)) { return false; }
            if (!EqualityComparer<LockTypeEnum>.Default.Equals(Type, other.Type)) { return false; }
            if (!EqualityComparer<int>.Default.Equals(LockIndex, other.LockIndex)) { return false; }
            // Unlike Equals, this uses the default equality of User, so a user with Id -1 is not
            // treated as null.
            if (!EqualityComparer<User>.Default.Equals(DefaultUser, other.DefaultUser)) { return false; }
            if (!EqualityComparer<int>.Default.Equals(LockGroup, other.LockGroup)) { return false; }
            if (!EqualityComparer<string>.Default.Equals(AnnounceToIp, other.AnnounceToIp)) { return false; }
            if (!EqualityComparer<bool>.Default.Equals(ShowInverted, other.ShowInverted)) { return false; }


            return true;
        }

        override public int GetHashCode()
        {
            int hashCode = -1900273784;
            hashCode = hashCode * -1521134295 + RowID.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + LockIndex.GetHashCode();
            // Mirrors Equals by hashing a user with Id -1 as null, so locks that Equals finds
            // equal get the same hash.
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey((DefaultUser != null && DefaultUser.Id == -1) ? null : DefaultUser);
            hashCode = hashCode * -1521134295 + LockGroup.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AnnounceToIp);
            hashCode = hashCode * -1521134295 + ShowInverted.GetHashCode();
            return hashCode;
        }
        #endregion

        internal override string GetTechnicalDescription()
        {
            return "Lock " + DisplayMember;
        }

        internal override string GetTopInfo()
        {
            return this.DisplayMember;
        }

        internal override DBKey GetSortKey()
        {
            // Sorts by module, then by lock number, then by type.
            return new DBKey(this.ModuleNr, GetLockNumber(), (int)this.Type);
        }

    }
}
