using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Group of drink articles (a tap pool group or a product group, see Type) with its number,
    /// name and whether the user may delete it.
    /// </summary>
    [Serializable]
    public class DrinkArticleGroup : SmartProduct, IEquatable<DrinkArticleGroup>
    {
        private int _id;

        public int Id
        {
            get => _id;
            set
            {
                _id = value;
                // Keeps the first DB key element equal to Id.
                _dBKey.Key1.KeyInt32 = value;
            }
        }

        public DrinkArticleGroupTypeEnum Type { get; set; }
        public string Name { get; set; }
        public int Number { get; set; }
        public bool Deleteable { get; set; }

        public DrinkArticleGroup()
        {
            // Int32.MinValue marks a group that has no id yet.
            Id = Int32.MinValue;
        }

        public DrinkArticleGroup(int id)
        {
            Id = id;
        }

        public static DrinkArticleGroup Clone(DrinkArticleGroup item)
        {
            if (item == null) { return null; }
            var clone = new DrinkArticleGroup(item.Id) { ModuleNr = item.ModuleNr };
            clone.Update(item);
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as DrinkArticleGroup);

        public bool Equals(DrinkArticleGroup other)
        {
            return other != null &&
                   Id == other.Id &&
                   Type == other.Type &&
                   Name == other.Name &&
                   Number == other.Number &&
                   Deleteable == other.Deleteable;
        }

        public override int GetHashCode()
        {
            int hashCode = 1507232261;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + Number.GetHashCode();
            hashCode = hashCode * -1521134295 + Deleteable.GetHashCode();
            return hashCode;
        }

        internal void Update(DrinkArticleGroup other)
        {
            Type = other.Type;
            Name = other.Name;
            Number = other.Number;
            Deleteable = other.Deleteable;
        }

        internal override string GetTechnicalDescription()
        {
            return "DrinkArticleGroup " + Number.ToString() + " " + Name;
        }

        internal override string GetTopInfo()
        {
            return Number.ToString();
        }

        internal override string GetMiddleInfo()
        {
            return Name;
        }
    }
}
