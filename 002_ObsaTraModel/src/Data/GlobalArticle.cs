/*
 * Holds an article record with number, manufacturer and supplier codes; its integer Id is mirrored
 * into the first slot of the inherited database key. Clone builds the copy from the source's key
 * and then copies all four values through Update. Equals and GetHashCode use the same four fields,
 * so two instances that compare equal also hash equal. The overridden info methods return text
 * built from these fields, and GetSortKey puts manufacturer, supplier and number into a key.
 */
using System;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class GlobalArticle : SmartProduct, IEquatable<GlobalArticle>
    {
        private int _id;

        public int Id
        {
            get => _id;
            // Writing Id also writes Key1.KeyInt32, which keeps the key and the property in step;
            // assign Id rather than _id.
            set
            {
                _id = value;
                this._dBKey.Key1.KeyInt32 = value;
            }
        }

        public int Number { get; set; }
        public int Manufacturer { get; set; }
        public int Supplier { get; set; }

        public string DisplayMember => $"#{Number}";

        public GlobalArticle()
        {
            // Int32.MinValue is the value this model uses for a record that has no assigned id.
            Id = Int32.MinValue;
        }

        public GlobalArticle(int id)
        {
            Id = id;
        }

        public GlobalArticle(DBKey dBKey)
        {
            Id = dBKey.Key1.KeyInt32;
        }

        public static GlobalArticle Clone(GlobalArticle item)
        {
            if (item == null)
            {
                return null;
            }
            // The key constructor reads the Id from Key1.KeyInt32, and Update then copies Id again
            // along with the other three fields.
            var clone = new GlobalArticle(item.DBKey);
            clone.Update(item);
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as GlobalArticle);

        public bool Equals(GlobalArticle other)
        {
            return other != null &&
                   Id == other.Id &&
                   Number == other.Number &&
                   Manufacturer == other.Manufacturer &&
                   Supplier == other.Supplier;
        }

        internal void Update(GlobalArticle other)
        {
            Id              = other.Id;
            Number          = other.Number;
            Manufacturer    = other.Manufacturer;
            Supplier        = other.Supplier;
        }

        public override int GetHashCode()
        {
            int hashCode = -852936386;
            // Each field is folded in with the multiplier -1521134295, and overflow wraps under
            // C#'s default unchecked arithmetic.
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + Number.GetHashCode();
            hashCode = hashCode * -1521134295 + Manufacturer.GetHashCode();
            hashCode = hashCode * -1521134295 + Supplier.GetHashCode();
            return hashCode;
        }

        internal override string GetTechnicalDescription()
        {
            return $"GlobalArticle #{Number} Manufacturer={Manufacturer} Supplier={Supplier}";
        }

        internal override string GetTopInfo()
        {
            return Number.ToString();
        }

        internal override string GetMiddleInfo()
        {
            return $"Manufacturer: {Manufacturer}, Supplier: {Supplier}";
        }

        internal override string GetButtonInfo()
        {
            return $"Article {Number}";
        }

        /// <summary>
        /// The key holds a leading 0, then Manufacturer, Supplier and Number, in that order.
        /// </summary>
        internal override DBKey GetSortKey()
        {
            return new DBKey(0, Manufacturer, Supplier, Number);
        }
    }
}
