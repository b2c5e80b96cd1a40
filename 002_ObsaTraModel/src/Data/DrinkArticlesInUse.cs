using System;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Marks a drink article as used by a module. Its key is the article id and the module id,
    /// both set by SetDrinkArticle.
    /// </summary>
    [Serializable]
    public class DrinkArticlesInUse : SmartProduct, IEquatable<DrinkArticlesInUse>
    {
        public DrinkArticle DrinkArticle { get; private set; }

        public int ModuleId { get; private set; }

        /// <summary>
        /// The article id becomes the first part of the key and the module id the second, so an
        /// article has at most one entry a module.
        /// </summary>
        public void SetDrinkArticle(DrinkArticle drinkArticle, int moduleId)
        {
            DrinkArticle = drinkArticle;
            ModuleId = moduleId;
            _dBKey.Key1.KeyInt32 = drinkArticle == null ? Int32.MinValue : drinkArticle.Id;
            _dBKey.Key2.KeyInt32 = moduleId;
        }

        public static DrinkArticlesInUse Clone(DrinkArticlesInUse item)
        {
            if (item == null) { return null; }
            var clone = new DrinkArticlesInUse() { ModuleNr = item.ModuleNr };
            clone.Update(item);
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as DrinkArticlesInUse);

        /// <summary>
        /// The article is compared by its key.
        /// </summary>
        public bool Equals(DrinkArticlesInUse other)
        {
            return other != null &&
                   ModuleId == other.ModuleId &&
                   DBUtilities.DBKeyEquals(DrinkArticle, other.DrinkArticle);
        }

        public override int GetHashCode()
        {
            int hashCode = -2086343101;
            hashCode = hashCode * -1521134295 + ModuleId.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(DrinkArticle);
            return hashCode;
        }

        internal void Update(DrinkArticlesInUse other)
        {
            SetDrinkArticle(other.DrinkArticle, other.ModuleId);
        }

        internal override string GetTechnicalDescription()
        {
            return "DrinkArticlesInUse Module " + ModuleId.ToString() + " Article " + (DrinkArticle == null ? "-" : DrinkArticle.Id.ToString());
        }
    }
}
