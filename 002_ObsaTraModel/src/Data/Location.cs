/*
 * Holds a location record with name, second name, address, zip, city and country strings; it is
 * keyed by its description, which is mirrored into the inherited database key. Clone creates the
 * copy through the description constructor and lets Update copy the six address fields. Equals and
 * GetHashCode cover all seven strings.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class Location : SmartProduct, IEquatable<Location>
    {
        private string _description;

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                // Every Description assignment also rewrites Key1.KeyString.
                this._dBKey.Key1.KeyString = value;
            }
        }

        public string Name { get; set; }
        public string Name2 { get; set; }
        public string Address { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string Country { get; set; }

        public Location()
        {
            // Only the description is set and the six address strings stay null, while the other
            // constructor sets them to empty strings. So a default instance does not equal one
            // built with "unknown", because null == "" is false.
            Description = "unknown";
        }

        public Location(string description)
        {
            Description = description;
            Name = "";
            Name2 = "";
            Address = "";
            Zip = "";
            City = "";
            Country = "";
        }

        public static Location Clone(Location item)
        {
            if (item == null) { return null; }
            var clone = new Location(item.Description);
            clone.Update(item);
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as Location);

        public bool Equals(Location other)
        {
            // String == compares ordinally and case-sensitively, and null equals only null.
            return other != null &&
                   Description == other.Description &&
                   Name == other.Name &&
                   Name2 == other.Name2 &&
                   Address == other.Address &&
                   Zip == other.Zip &&
                   City == other.City &&
                   Country == other.Country;
        }

        public override int GetHashCode()
        {
            int hashCode = -354324755;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name2);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Address);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Zip);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(City);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Country);
            return hashCode;
        }

        internal void Update(Location locations)
        {
            // Description is not copied because it is the record's key, which Clone already passes
            // to the constructor.
            Name    = locations.Name;
            Name2   = locations.Name2;
            Address = locations.Address;
            Zip     = locations.Zip;
            City    = locations.City;
            Country = locations.Country;
        }
    }
}
