/*
 * Describes a lock group with a name and a description; its integer LockGroupId is mirrored into
 * the inherited database key. A default instance has Int32.MinValue as its id, which DisplayMember
 * shows as the not-assigned text. Clone copies id, name and description, and Equals and
 * GetHashCode cover the same three values. The info methods and the sort key are built from the
 * id, the name and the inherited module number.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class LockGroup : SmartProduct,  IEquatable<LockGroup>
    {
        private int _lockGroupId;

        /// <summary>
        /// repräsentiert die Sperr-Gruppe. Diese Nummer liegt im Bereich 1-255 wie im CashDrawer selbst gewählt
        /// </summary>
        public int LockGroupId
        {
            get => _lockGroupId;
            set
            {
                // Every id assignment also writes Key1.KeyInt32, so the key always matches the id.
                _lockGroupId = value;
                this._dBKey.Key1.KeyInt32 = value;
            }
        }
        /// <summary>
        /// Bezeichnung der LockGroup
        /// z.B. "Hauptkasse"
        /// </summary>
        public string Name { get; set; }
        public string Description { get; set; }


        public string DisplayMember
        {
            get
            {
                // Int32.MinValue comes from the parameterless constructor. Any other id shows as
                // "id, name": 3 with "Bar" gives "3, Bar".
                if (LockGroupId == Int32.MinValue)
                {
                    return Ausgabetexte.NotAssigned;
                }
                return LockGroupId.ToString() + ", " + Name;
            }
        }

        public LockGroup(int lockGroupId)
        {
            LockGroupId = lockGroupId;
        }

        public LockGroup(DBKey dBKey)
        {
            LockGroupId = dBKey.Key1.KeyInt32;
        }

        public LockGroup()
        {
            LockGroupId = Int32.MinValue;
        }

        public static LockGroup Clone(LockGroup item)
        {
            if (item == null)
            {
                return null;
            }
            var clone = new LockGroup(item.LockGroupId);
            clone.Update(item);
            return clone;
        }


        public override bool Equals(object obj) => Equals(obj as LockGroup);

        public bool Equals(LockGroup other)
        {
            return other != null &&
                   LockGroupId == other.LockGroupId &&
                   Name == other.Name &&
                   Description == other.Description;
        }

        public override int GetHashCode()
        {
            int hashCode = 1540187194;
            hashCode = hashCode * -1521134295 + LockGroupId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            return hashCode;
        }

        /// <summary>
        /// The id is not copied, so the target keeps its own identity.
        /// </summary>
        internal void Update(LockGroup lockGroups)
        {
            Name        = lockGroups.Name;
            Description = lockGroups.Description;
        }

        internal override string GetTechnicalDescription()
        {
            return $"LockGroup {LockGroupId}";
        }

        internal override string GetTopInfo()
        {
            return LockGroupId.ToString();
        }

        internal override string GetButtonInfo()
        {
            // Returns null until Name is assigned, because no constructor sets it.
            return Name;
        }

        internal override DBKey GetSortKey()
        {
            // Builds the key from the inherited ModuleNr followed by LockGroupId.
            return new DBKey(ModuleNr, LockGroupId);
        }
    }
}
