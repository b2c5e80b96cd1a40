/*
 * Pairs a Key with a DrinkArticle and a piece count as a module-scoped product record, and wraps
 * such records for grid editing. The RowID setter mirrors every assignment into the inherited
 * _dBKey, so the key seen by DBUtilities and lookups stays in step with the row id. Clone rebuilds
 * from the source's DBKey, copies Pieces through Update, and passes Key and DrinkArticle through
 * their own Clone methods. GridAdditionalValidArticle holds a reference to one record and adds
 * IsNew and IsDeleted flags. Its display properties fall back to empty text when no DrinkArticle
 * is attached.
 */
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [System.Serializable]
    public class AdditionalValidArticle : SmartProduct, System.IEquatable<AdditionalValidArticle>
    {
        private int _rowID;
        public int RowID
        {
            get
            {
                return _rowID;
            }

            set
            {
                _rowID = value;

                // Writes the id into the base class key as well, so a RowID set by any constructor
                // or by JSON also changes DBKey.
                _dBKey.Key1.KeyInt32 = value;
            }
        }
        public Key Key { get; private set; }
        public int Pieces { get; set; }
        public DrinkArticle DrinkArticle { get; private set; }

        public string DisplayMember
        {
            get
            {
                if (DrinkArticle != null)
                    return DrinkArticle.DisplayMember;

                // Returned instead of throwing when no DrinkArticle has been attached through
                // SetDrinkArticle or Clone.
                return "Error AdditionalValidArticle";
            }
        }

        // Nur für JSON
        [System.Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public AdditionalValidArticle()
        {
            // RowID int.MinValue and ModuleNr short.MinValue are the starting values here; Pieces
            // is left at 0, unlike the moduleNr constructor, which starts it at 1.
            RowID = int.MinValue;
            ModuleNr = short.MinValue;
        }

        public AdditionalValidArticle(short moduleNr)
        {
            RowID = int.MinValue;
            ModuleNr = moduleNr;
            Pieces = 1;
        }

        public AdditionalValidArticle(short moduleNr, DBKey dBKey)
        {
            ModuleNr = moduleNr;
            // RowID comes from the first key element, so the record's DBKey matches the given one;
            // Pieces stays 0 until Update or the setter fills it.
            RowID = dBKey.Key1.KeyInt32;
        }

        public static AdditionalValidArticle Clone(AdditionalValidArticle item)
        {
            if (item == null) return null;
            // Built from item.DBKey, so the copy gets the same RowID before Update copies Pieces.
            AdditionalValidArticle newAdditionalValidArticles = new AdditionalValidArticle(item.ModuleNr, item.DBKey);
            newAdditionalValidArticles.Update(item);
            // Key and DrinkArticle go through their own Clone methods instead of being assigned by
            // reference.
            newAdditionalValidArticles.DrinkArticle = DrinkArticle.Clone(item.DrinkArticle);
            newAdditionalValidArticles.ModuleNr = item.ModuleNr;
            newAdditionalValidArticles.Key = Key.Clone(item.Key);
            return newAdditionalValidArticles;
        }

        internal void Update(AdditionalValidArticle additionalValidArticles)
        {
            Pieces = additionalValidArticles.Pieces;
        }

        internal void SetKey(Key key)
        {
            Key = key;
        }

        internal void SetDrinkArticle(DrinkArticle drinkArticle)
        {
            DrinkArticle = drinkArticle;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AdditionalValidArticle);
        }

        public bool Equals(AdditionalValidArticle other)
        {
            // Key and DrinkArticle are compared through DBUtilities.DBKeyEquals, not their own
            // Equals; EqualsDeep below uses EqualityComparer<T>.Default, which calls the types'
            // own Equals.
            return other != null &&
                   RowID == other.RowID &&
                   DBUtilities.DBKeyEquals(Key, other.Key) &&
                   DBUtilities.DBKeyEquals(DrinkArticle, other.DrinkArticle) &&
                   Pieces == other.Pieces;
        }

        public bool EqualsDeep(AdditionalValidArticle other)
        {
            return other != null &&
                   RowID == other.RowID &&
                   EqualityComparer<Key>.Default.Equals(Key, other.Key) &&
                   EqualityComparer<DrinkArticle>.Default.Equals(DrinkArticle, other.DrinkArticle) &&
                   Pieces == other.Pieces;
        }

        public override int GetHashCode()
        {
            // Hashes the same four values that Equals compares, using the DBUtilities key hash for
            // Key and DrinkArticle to match DBKeyEquals; the multiply-add wraps on overflow in the
            // default unchecked context.
            int hashCode = 1051394944;
            hashCode = hashCode * -1521134295 + RowID.GetHashCode();
            hashCode = hashCode * -1521134295 + Pieces.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(Key);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(DrinkArticle);
            return hashCode;
        }

        internal override string GetTechnicalDescription()
        {
            // Missing parts show as "?", so a record with no DrinkArticle gives "Pair of
            // Key/Article [<key text> ?]".
            string keyDescr = Key is not null ? Key.GetTechnicalDescription() : "?";
            string prodDescr = DrinkArticle is not null ? DrinkArticle.GetTechnicalDescription() : "?";
            return $"Pair of Key/Article [{keyDescr} {prodDescr}]";
        }
    }

    public class GridAdditionalValidArticle
    {
        /// <summary>
        /// The wrapped record is held by reference, so grid edits to KeyId, Pieces or the drink
        /// article change it directly.
        /// </summary>
        private readonly AdditionalValidArticle myAdditionalValidArticle;

        internal GridAdditionalValidArticle(AdditionalValidArticle additionalValidArticles)
        {
            myAdditionalValidArticle = additionalValidArticles;
            IsDeleted = false;
            IsNew = false;
        }

        public AdditionalValidArticle GetAdditionalArticle()
        {
            return myAdditionalValidArticle;
        }

        public int RowID
        {
            get { return myAdditionalValidArticle.RowID; }
        }

        public bool IsDeleted { get; set; }
        public bool IsNew { get; set; }

        public DrinkArticle DrinkArticle
        {
            get
            {
                if (myAdditionalValidArticle is not null && myAdditionalValidArticle.DrinkArticle is not null)
                    return myAdditionalValidArticle.DrinkArticle;

                return null;
            }
        }

        public string DrinkArticle_Name
        {
            get
            {
                if (myAdditionalValidArticle is not null && myAdditionalValidArticle.DrinkArticle is not null)
                    return myAdditionalValidArticle.DrinkArticle.Name;

                return "";
            }
        }

        public string DrinkArticle_Plu
        {
            get
            {
                // A Plu of int.MinValue is treated as no PLU and shown as an empty cell, as is a
                // missing DrinkArticle.
                if (myAdditionalValidArticle is not null && myAdditionalValidArticle.DrinkArticle is not null && myAdditionalValidArticle.DrinkArticle.Plu != int.MinValue)
                    return myAdditionalValidArticle.DrinkArticle.Plu.ToString();

                return "";
            }
        }

        internal void SetNewDrinkArticle(DrinkArticle drinkArticle)
        {
            myAdditionalValidArticle.SetDrinkArticle(drinkArticle);
        }

        public int KeyId
        {
            // Requires the record's Key to be set; with a null Key both accessors throw
            // NullReferenceException.
            get { return myAdditionalValidArticle.Key.Id; }
            set { myAdditionalValidArticle.Key.Id = value; }
        }

        public int Pieces
        {
            // The grid shows one less than the stored count and adds one back on write: a stored 1
            // shows as 0, and entering 2 stores 3.
            get { return myAdditionalValidArticle.Pieces - 1; }
            set { myAdditionalValidArticle.Pieces = value + 1; }
        }
    }
}
