/*
 * Stores a lock record with a module id and three lock-group numbers; its integer Id is mirrored
 * into the inherited database key. Clone creates the copy with the source Id and lets Update copy
 * the other four values. Equals and GetHashCode cover all five fields, so equal instances also
 * hash equal.
 */
using System;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class GlobalLock : SmartProduct, IEquatable<GlobalLock>
    {
        private int _id;

        /// <summary>
        /// Int32.MinValue marker for a lock-group slot that holds no group; the constructors leave
        /// LockGroup1 to LockGroup3 at 0, so callers must assign this value themselves.
        /// </summary>
        public const int NoLockGroup = Int32.MinValue;


        public int Id
        {
            get => _id;
            set
            {
                _id = value;
                this._dBKey.Key1.KeyInt32 = value;
            }
        }

        /// <summary>
        /// Gehört zu einer bestimmten Produktionsstätte. Das Modul ist der entsprechende Vertriebsweg, z.B. Mux, Itm...
        /// </summary>
        public int ModuleId { get; set; }
        public int LockGroup1 { get; set; }
        public int LockGroup2 { get; set; }
        public int LockGroup3 { get; set; }


        public string DisplayMember => Id.ToString();

        /// <summary>
        /// Leaves Id at 0 and leaves the key slot untouched, because the Id setter never runs here.
        /// </summary>
        public GlobalLock()
        {
        }

        public GlobalLock(Int32 id)
        {
            Id = id;
        }

        public static GlobalLock Clone(GlobalLock item)
        {
            if (item == null)
            {
                return null;
            }
            var clone = new GlobalLock(item.Id);
            clone.Update(item);
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as GlobalLock);

        public bool Equals(GlobalLock other)
        {
            return other != null &&
                   Id == other.Id &&
                   ModuleId == other.ModuleId &&
                   LockGroup1 == other.LockGroup1 &&
                   LockGroup2 == other.LockGroup2 &&
                   LockGroup3 == other.LockGroup3;
        }

        public override int GetHashCode()
        {
            int hashCode = -1046341356;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + ModuleId.GetHashCode();
            hashCode = hashCode * -1521134295 + LockGroup1.GetHashCode();
            hashCode = hashCode * -1521134295 + LockGroup2.GetHashCode();
            hashCode = hashCode * -1521134295 + LockGroup3.GetHashCode();
            return hashCode;
        }

        internal void Update(GlobalLock globalLock)
        {
            // Id is not copied: Clone already passes it to the constructor, and an existing
            // instance keeps its own identity.
            ModuleId    = globalLock.ModuleId;
            LockGroup1  = globalLock.LockGroup1;
            LockGroup2  = globalLock.LockGroup2;
            LockGroup3  = globalLock.LockGroup3;
        }
    }
}
