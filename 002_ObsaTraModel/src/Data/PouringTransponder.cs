/*
 * Links a transponder, identified by a string Id mirrored into the inherited database key, to a
 * drink article. Equals compares the article only through its database key, while EqualsDeep uses
 * the article's own equality, so two transponders can be equal without being deep-equal. Clone
 * copies the id, the module number and the article reference. After construction, SetDrinkArticle
 * is the only way to change the article.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    /*
     * In SQLite entsprechende Tabelle
     * CREATE TABLE "PouringTransponders" (
            "Id"	TEXT NOT NULL,
            "Mode"	INTEGER NOT NULL,
            "DrinkArticle"	INTEGER NOT NULL,
            PRIMARY KEY("Id")
        );
    */
    [Serializable]
    public class PouringTransponder : SmartProduct,  IEquatable<PouringTransponder>
    {
        private string _id;

        public string Id
        {
            get => _id;
            set
            {
                _id = value;
                // Each Id assignment also rewrites Key1.KeyString, which the hash and equality
                // build on through Id.
                this._dBKey.Key1.KeyString = value;
            }
        }
        public DrinkArticle DrinkArticle { get; private set; }

        public override bool Equals(object obj) => Equals(obj as PouringTransponder);

        public bool Equals(PouringTransponder other)
        {
            // ModuleNr is left out of both equality and the hash code.
            return other != null &&
                   Id == other.Id &&
                   DBUtilities.DBKeyEquals(this.DrinkArticle, other.DrinkArticle);
        }

        public bool EqualsDeep(PouringTransponder other)
        {
            return other != null &&
                   Id == other.Id &&
                   EqualityComparer<DrinkArticle>.Default.Equals(this.DrinkArticle, other.DrinkArticle);
        }

        /// <summary>
        /// Der HashCode besteht aus der Id und aus dem Proxy-DBKey von this.DrinkArticle
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -251370753;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.DrinkArticle);
            return hashCode;
        }

        public static PouringTransponder Clone(PouringTransponder item)
        {
            if (item == null)
            {
                return null;
            }

            // The clone and the source share one DrinkArticle object; nothing is copied below it.
            var clone = new PouringTransponder()
            {
                Id              = item.Id,
                ModuleNr        = item.ModuleNr,
                DrinkArticle    = item.DrinkArticle // Proxy-Kopie
            };
            return clone;
        }

        /// <summary>
        /// Copies nothing, so an update from another transponder leaves the article unchanged; use
        /// SetDrinkArticle to change it.
        /// </summary>
        internal void Update(PouringTransponder pouringTransponders)
        {
            // nichts
        }

        internal void SetDrinkArticle(DrinkArticle drinkArticle)
        {
            this.DrinkArticle = drinkArticle;
        }
    }
}
