using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Name and description of a CAN bus domain. Its key is the bus domain number.
    /// </summary>
    [Serializable]
    public class CanDomainName : SmartProduct, IEquatable<CanDomainName>
    {
        private int _busDomain;

        public int BusDomain
        {
            get => _busDomain;
            set
            {
                _busDomain = value;
                // The bus domain is the row key.
                _dBKey.Key1.KeyInt32 = value;
            }
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string DisplayMember => Name;

        public static CanDomainName Clone(CanDomainName item)
        {
            if (item == null) { return null; }
            var clone = new CanDomainName() { ModuleNr = item.ModuleNr };
            clone.Update(item);
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as CanDomainName);

        public bool Equals(CanDomainName other)
        {
            return other != null &&
                   BusDomain == other.BusDomain &&
                   Name == other.Name &&
                   Description == other.Description;
        }

        public override int GetHashCode()
        {
            int hashCode = 1718239455;
            hashCode = hashCode * -1521134295 + BusDomain.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            return hashCode;
        }

        internal void Update(CanDomainName other)
        {
            BusDomain = other.BusDomain;
            Name = other.Name;
            Description = other.Description;
        }

        internal override string GetTopInfo()
        {
            return Name;
        }
    }
}
