/*
 * Holds one Start/End number range per module, keyed by an Id that the setter also writes into the
 * inherited _dBKey. Clone copies Start and End through Update and then sets Id. Equals and
 * GetHashCode both use Id, Start and End.
 */
using System.ComponentModel;

namespace ObsaTra.Model.Data
{

    [System.Serializable]
    public class AllowedTableRange : SmartProduct, System.IEquatable<AllowedTableRange>
    {
        private int _id;

        [Browsable(false)]
        public int Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
                // Keeps the base DBKey in step with Id, so the Id assignment in Clone also gives
                // the copy the source key.
                _dBKey.Key1.KeyInt32 = value;
            }
        }

        public int Start { get; set; }
        public int End { get; set; }

        // Nur für JSON
        [System.Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public AllowedTableRange()
        {
            // The JSON constructor starts with the range 0 to 1, while the moduleNr constructor
            // leaves Start, End and Id at 0.
            Start = 0;
            End = 1;
            ModuleNr = short.MinValue;
        }

        public AllowedTableRange(short moduleNr)
        {
            ModuleNr = moduleNr;
        }

        public static AllowedTableRange Clone(AllowedTableRange item)
        {
            if (item == null) return null;
            AllowedTableRange newAllowedTableRange = new(item.ModuleNr);
            newAllowedTableRange.Update(item);
            // Id is set after Update because Update copies only Start and End.
            newAllowedTableRange.Id = item.Id;
            newAllowedTableRange.ModuleNr = item.ModuleNr;
            return newAllowedTableRange;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AllowedTableRange);
        }

        public bool Equals(AllowedTableRange other)
        {
            return other != null &&
                   Id == other.Id &&
                   Start == other.Start &&
                   End == other.End;
        }

        public override int GetHashCode()
        {
            int hashCode = 2009146748;
            hashCode = (hashCode * -1521134295) + Id.GetHashCode();
            hashCode = (hashCode * -1521134295) + Start.GetHashCode();
            return (hashCode * -1521134295) + End.GetHashCode();
        }

        internal void Update(AllowedTableRange allowedTableRanges)
        {
            Start = allowedTableRanges.Start;
            End = allowedTableRanges.End;
        }

        internal override string GetTechnicalDescription()
        {
            // Only the Id appears, so two ranges with the same Id but different bounds read alike
            // here.
            return "AllowedTableRange " + Id;
        }
    }
}
