/*
 * Holds a happy hour rule: a user group, a price group and a start time, plus a row id kept in the
 * first database key part. Clone builds a new instance and copies the three values through Update.
 * Equality and hashing use those three values; the user group is compared by reference. GetSortKey
 * orders rules by user group id, price group and start time, and GetTechnicalDescription covers a
 * missing user group.
 */
using Newtonsoft.Json;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class HappyHour : SmartProduct, IEquatable<HappyHour>
    {
        private int _rowID;
        public int RowID
        {
            get { return _rowID; }
            set
            {
                _rowID = value;
                // Mirrors the row id into the first database key part, so DBKey always reflects
                // RowID.
                _dBKey.Key1.KeyInt32 = value;
            }
        }
        public UserGroup UserGroup { get; private set; }
        public int PriceGroup { get; set; }
        public int TimeStart { get; set; }

        public HappyHour() : base() 
        {
            // The row id starts at int.MinValue as the "not yet stored" sentinel.
            RowID = int.MinValue;
        }
        /// <summary>
        /// WARNING: Die RowID wird nicht übernommen.
        /// </summary>
        public static HappyHour? Clone(HappyHour? item)
        {
            if (item == null)
            {
                return null;
            }
            // Only the values that Update copies are carried over; ModuleNr also stays at the new
            // instance's default.
            HappyHour cloned = new HappyHour();
            cloned.Update(item);
            return cloned;
        }

        internal void Update(HappyHour argHappyHour)
        {
            // The user group is copied by reference, not cloned, so source and copy share it.
            this.UserGroup = argHappyHour.UserGroup;
            this.PriceGroup = argHappyHour.PriceGroup;
            this.TimeStart = argHappyHour.TimeStart;
        }

        #region [Overrides]
        public override bool Equals(object? obj)
        {
            return Equals(obj as HappyHour);
        }
        public bool Equals(HappyHour? other)
        {
            // UserGroup is compared by reference, so two separately loaded but equal groups make
            // the rules unequal; RowID is not compared.
            return other != null &&
                   (object?)UserGroup == (object?)other.UserGroup &&
                   PriceGroup == other.PriceGroup &&
                   TimeStart == other.TimeStart;
        }
        #endregion [Overrides]

        internal void SetUserGroup(UserGroup userGroup)
        {
            this.UserGroup = userGroup;
        }

        /// <summary>
        /// Uses the same members as Equals, so a clone with the same data hashes the same;
        /// a missing UserGroup is allowed.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1900273784;
            // A missing UserGroup contributes 0.
            hashCode = hashCode * -1522234295 + (this.UserGroup?.GetHashCode() ?? 0);
            hashCode = hashCode * -1522234295 + PriceGroup.GetHashCode();
            hashCode = hashCode * -1522234295 + TimeStart.GetHashCode();
            return hashCode;
        }

        internal override string GetTechnicalDescription()
        {
            if (this.UserGroup == null)
            {
                return "HappyHour: no UserGroup";
            }
            return "HappyHour: " + this.UserGroup.GetTechnicalDescription();
        }

        /// <summary>
        /// Liefert den Sortier-Key in der DB-Repräsentation.
        /// Ist keine UserGroup gesetzt, wird als UserGroup-Id -1 verwendet.
        /// </summary>
        internal override DBKey GetSortKey()
        {
            if (this.UserGroup == null)
            {
                // Example: user group id 4, price group 2 and start time 1700 give (0, 4, 2,
                // 1700); without a group the id part is -1. The module part is always 0.
                return new DBKey(0, -1, this.PriceGroup, this.TimeStart);
            }
            return new DBKey(0, this.UserGroup.Id, this.PriceGroup, this.TimeStart);
        }
    }
}
