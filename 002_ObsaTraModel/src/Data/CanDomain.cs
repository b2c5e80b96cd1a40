using System;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Assigns a module to a CAN bus domain. Its key is the module id: a module is in one domain.
    /// </summary>
    [Serializable]
    public class CanDomain : SmartProduct, IEquatable<CanDomain>
    {
        private short _moduleId;

        public short ModuleId
        {
            get => _moduleId;
            set
            {
                _moduleId = value;
                // The module id is the row key.
                _dBKey.Key1.KeyInt32 = value;
            }
        }

        public int BusDomain { get; set; }

        public CanDomain()
        {
        }

        /// <summary>
        /// The assignment of the module with this number; the record itself stays in module 0,
        /// where the global table is kept.
        /// </summary>
        public CanDomain(short moduleId)
        {
            ModuleId = moduleId;
        }

        public static CanDomain Clone(CanDomain item)
        {
            if (item == null) { return null; }
            var clone = new CanDomain() { ModuleNr = item.ModuleNr };
            clone.Update(item);
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as CanDomain);

        public bool Equals(CanDomain other)
        {
            return other != null &&
                   ModuleId == other.ModuleId &&
                   BusDomain == other.BusDomain;
        }

        public override int GetHashCode()
        {
            int hashCode = -1180452351;
            hashCode = hashCode * -1521134295 + ModuleId.GetHashCode();
            hashCode = hashCode * -1521134295 + BusDomain.GetHashCode();
            return hashCode;
        }

        internal void Update(CanDomain other)
        {
            ModuleId = other.ModuleId;
            BusDomain = other.BusDomain;
        }
    }
}
