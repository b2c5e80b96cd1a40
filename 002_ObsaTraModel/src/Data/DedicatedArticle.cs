/*
 * Links a key to a drink article with an amount and a piece count, and offers a grid wrapper for
 * editing these links. DedicatedArticle keeps RowID in step with the inherited database key. Its
 * public constructor starts with placeholder Key and DrinkArticle objects carrying the error id,
 * and with Pieces set to 1. GridDedicatedArticle wraps one DedicatedArticle, tracks new and
 * deleted marks and flattens key and article details into strings with fallbacks. It shows Pieces
 * shifted down by one, and every edit through it changes the wrapped object directly.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    #region SmartProduct
    [Serializable]
    public class DedicatedArticle : SmartProduct, IEquatable<DedicatedArticle>
    {
        /// <summary>
        /// Backing field for RowID; the setter also writes the value into the inherited key's first
        /// element.
        /// </summary>
        private int _rowID;
        public int RowID
        {
            get { return _rowID; }
            set
            {
                _rowID = value;
                _dBKey.Key1.KeyInt32 = value;
            }
        }
        public Key Key { get; private set; }
        public DrinkArticle DrinkArticle { get; private set; }
        public int Amount { get; set; }
        public int Pieces { get; set; }

        /// <summary>
        /// Leaves Key and DrinkArticle null and Pieces 0, unlike the public constructor, which
        /// creates placeholders and sets Pieces to 1.
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public DedicatedArticle()
        {
            this.ModuleNr = NumberStatic.CONSTANT_INT16_ERROR;
            this.RowID = NumberStatic.CONSTANT_INT32_ERROR;
            this.Key = null;
            this.DrinkArticle = null;
        }
        /// <summary>
        /// Placeholder Key and DrinkArticle with the error id give DisplayMember and the grid
        /// properties non-null objects to read. Pieces starts at 1, which the grid wrapper shows as
        /// 0.
        /// </summary>
        public DedicatedArticle(short moduleNr)
        {
            this.ModuleNr = moduleNr;
            this.RowID = NumberStatic.CONSTANT_INT32_ERROR;
            this.Key = new Key(moduleNr, NumberStatic.CONSTANT_INT32_ERROR);
            this.DrinkArticle = new DrinkArticle(NumberStatic.CONSTANT_INT32_ERROR);
            this.Pieces = 1;
        }
        /// <summary>
        /// Update already copies RowID, Amount and Pieces. After each reference is cloned, its Id
        /// is assigned again from the source, which reads item.Key.Id and item.DrinkArticle.Id, so
        /// the source needs both references set.
        /// </summary>
        public static DedicatedArticle Clone(DedicatedArticle item)
        {
            if (item == null)
            {
                return null;
            }

            DedicatedArticle clone = new DedicatedArticle(item.ModuleNr);
            clone.Update(item);
            clone.Key = Key.Clone(item.Key);
            clone.Key.Id = item.Key.Id;
            clone.DrinkArticle = DrinkArticle.Clone(item.DrinkArticle);
            clone.DrinkArticle.Id = item.DrinkArticle.Id;
            return clone;
        }
        #endregion
        /// <summary>
        /// Shows the article's own DisplayMember, or a fixed error text when no article is set.
        /// </summary>
        public string DisplayMember
        {
            get
            {
                if (this.DrinkArticle != null)
                    return this.DrinkArticle.DisplayMember;
                return "Error: no DrinkArticle";
            }
        }
        /// <summary>
        /// Unlike the sibling types' Update, this copies RowID as well, and the RowID setter moves
        /// the database key with it; the references are left unchanged.
        /// </summary>
        internal void Update(DedicatedArticle dedicatedArticles)
        {
            this.RowID = dedicatedArticles.RowID;
            this.Amount = dedicatedArticles.Amount;
            this.Pieces = dedicatedArticles.Pieces;
        }
        internal void SetDrinkArticle(DrinkArticle drinkArticle)
        {
            this.DrinkArticle = drinkArticle;
        }
        internal void SetKey(Key key)
        {
            this.Key = key;
        }
        public override bool Equals(object obj)
        {
            DedicatedArticle dedicatedArticle = obj as DedicatedArticle;
            return dedicatedArticle != null &&
                   this.Equals(dedicatedArticle);
        }
        /// <summary>
        /// Compares Key and DrinkArticle with their own equality and also compares the inherited
        /// DeleteMeFlag; the body matches EqualsDeep field for field.
        /// </summary>
        public bool Equals(DedicatedArticle other)
        {
            return other != null &&
                   this.RowID == other.RowID &&
                   EqualityComparer<Key>.Default.Equals(this.Key, other.Key) &&
                 EqualityComparer<DrinkArticle>.Default.Equals(this.DrinkArticle, other.DrinkArticle) &&
                   this.Amount == other.Amount &&
                   this.Pieces == other.Pieces &&
                   this.DeleteMeFlag == other.DeleteMeFlag;
        }
        public bool EqualsDeep(DedicatedArticle other)
        {
            return other != null &&
                   this.RowID == other.RowID &&
                   EqualityComparer<Key>.Default.Equals(this.Key, other.Key) &&
                 EqualityComparer<DrinkArticle>.Default.Equals(this.DrinkArticle, other.DrinkArticle) &&
                   this.Amount == other.Amount &&
                   this.Pieces == other.Pieces &&
                   this.DeleteMeFlag == other.DeleteMeFlag;
        }
        /// <summary>
        /// Mixes RowID, Amount, Pieces and the two references, the latter through
        /// DBUtilities.GetHashCodeDBKey; DeleteMeFlag does not enter the hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 246247169;
            hashCode = hashCode * -1521134295 + this.RowID.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.Key);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.DrinkArticle);
            hashCode = hashCode * -1521134295 + this.Amount.GetHashCode();
            hashCode = hashCode * -1521134295 + this.Pieces.GetHashCode();
            return hashCode;
        }
        #region Abstracts
        /// <summary>
        /// Traced with RowID 5, Key.Id 7, DrinkArticle.Id 9 and display name "Cola", the result is
        /// "DedicatedArticle Cola Row:5 [ Key.Id:7]  DrinkArticle.Id:9] "; a missing reference
        /// simply drops its part.
        /// </summary>
        internal override string GetTechnicalDescription()
        {
            string info = " Row:" + this.RowID.ToString() + " [";
            if (this.Key != null)
            {
                info += " Key.Id:" + this.Key.Id.ToString() + "] ";
            }
            if (this.DrinkArticle != null)
            {
                info += " DrinkArticle.Id:" + this.DrinkArticle.Id.ToString() + "] ";
            }
            return "DedicatedArticle " + this.DisplayMember + info;
        }
        #endregion
        /// <summary>
        /// True only when an article is set and its Type is KNOWN; a null article gives false.
        /// </summary>
        public bool IsDedicated
        {
            get
            {
                if (this.DrinkArticle != null && this.DrinkArticle.Type == DrinkArticleTypeEnum.KNOWN)
                {
                    return true;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Edit row around one DedicatedArticle: it carries IsNew and IsDeleted marks and flattens the
    /// wrapped data into display values, while setters write straight through to the wrapped
    /// object.
    /// </summary>
    public class GridDedicatedArticle
    {
        readonly private DedicatedArticle myDedicatedArticle;
        /// <summary>
        /// The wrapped object is readonly and never replaced; both marks start false.
        /// </summary>
        internal GridDedicatedArticle(DedicatedArticle dedicatedArticle)
        {
            this.myDedicatedArticle = dedicatedArticle;
            this.IsDeleted = false;
            this.IsNew = false;
        }
        public DedicatedArticle GetDedicatedArticle()
        {
            return this.myDedicatedArticle;
        }
        public bool IsDeleted { get; set; }
        public bool IsNew { get; set; }
        /// <summary>
        /// Null when either the wrapped object or its article is missing.
        /// </summary>
        public DrinkArticle DrinkArticle
        {
            get
            {
                if (this.myDedicatedArticle != null && this.myDedicatedArticle.DrinkArticle != null)
                {
                    return this.myDedicatedArticle.DrinkArticle;
                }
                return null;
            }
        }
        /// <summary>
        /// Empty text when the wrapped object or its article is missing.
        /// </summary>
        public string DrinkArticle_Name
        {
            get
            {
                if (this.myDedicatedArticle != null && this.myDedicatedArticle.DrinkArticle != null)
                {
                    return this.myDedicatedArticle.DrinkArticle.Name;
                }
                return "";
            }
        }
        /// <summary>
        /// Shows "??" instead of an id when the wrapped object or its article is missing.
        /// </summary>
        public string DrinkArticle_Id
        {
            get
            {
                if (this.myDedicatedArticle != null && this.myDedicatedArticle.DrinkArticle != null)
                {
                    return this.myDedicatedArticle.DrinkArticle.Id.ToString();
                }
                return "??";
            }
        }
        /// <summary>
        /// Replaces the article on the wrapped object; a null wrapped object throws.
        /// </summary>
        internal void SetNewDrinkArticle(DrinkArticle drinkArticle)
        {
            this.myDedicatedArticle.SetDrinkArticle(drinkArticle);
        }
        /// <summary>
        /// Writes go through SetKey on the wrapped object, replacing its Key reference.
        /// </summary>
        public Key Key
        {
            get { return this.myDedicatedArticle.Key; }
            set { this.myDedicatedArticle.SetKey(value); }
        }
        /// <summary>
        /// Reads without null checks, so it requires both the wrapped object and its Key.
        /// </summary>
        public int Key_Id
        {
            get { return this.myDedicatedArticle.Key.Id; }
        }
        /// <summary>
        /// Joins PLU and name with a space, e.g. PLU 12 and "Cola" give "12 Cola"; unlike
        /// Key_Art_PLU, the PLU error constant is not filtered out here.
        /// </summary>
        public string Key_Art_PLU_Name
        {
            get
            {
                if (this.myDedicatedArticle.Key != null && this.myDedicatedArticle.Key.DrinkArticle != null)
                {
                    return this.myDedicatedArticle.Key.DrinkArticle.Plu.ToString() + " " + this.myDedicatedArticle.Key.DrinkArticle.Name;
                }
                return "No Key!";
            }
        }
        /// <summary>
        /// Empty when the key, its article or a valid PLU is missing; the PLU error constant counts
        /// as missing.
        /// </summary>
        public string Key_Art_PLU
        {
            get
            {
                if (this.myDedicatedArticle.Key != null && this.myDedicatedArticle.Key.DrinkArticle != null
                    && this.myDedicatedArticle.Key.DrinkArticle.Plu != NumberStatic.CONSTANT_INT32_ERROR)
                {
                    return this.myDedicatedArticle.Key.DrinkArticle.Plu.ToString();
                }
                return "";
            }
        }
        public string Key_Art_Name
        {
            get
            {
                if (this.myDedicatedArticle.Key != null && this.myDedicatedArticle.Key.DrinkArticle != null)
                {
                    return this.myDedicatedArticle.Key.DrinkArticle.Name;
                }
                return "";
            }
        }
        /// <summary>
        /// Translated name of the key's type via Util.EnumTranslate, or "No Key!" without a key.
        /// </summary>
        public string Key_Type
        {
            get
            {
                if (this.myDedicatedArticle.Key != null)
                {
                    return Util.EnumTranslate(this.myDedicatedArticle.Key.Type);
                }
                return "No Key!";
            }
        }
        /// <summary>
        /// Bus id text from the key itself, or "No Key!" without a key.
        /// </summary>
        public string Key_Module
        {
            get
            {
                if (this.myDedicatedArticle.Key != null)
                {
                    return this.Key.GetBusIdDisplayText();
                }
                return "No Key!";
            }
        }
        public string Key_SequenceNummer
        {
            get
            {
                if (this.myDedicatedArticle.Key != null)
                {
                    return this.Key.SequenceNumber.ToString();
                }
                return "No Key!";
            }
        }
        /// <summary>
        /// Shows one less than the stored count and adds one back on write: stored 1 shows 0, and
        /// entering 2 stores 3.
        /// </summary>
        public int Pieces
        {
            get
            {
                return this.myDedicatedArticle.Pieces - 1;
            }
            set
            {
                this.myDedicatedArticle.Pieces = value + 1;
            }
        }
        public int Amount
        {
            get { return this.myDedicatedArticle.Amount; }
            set { this.myDedicatedArticle.Amount = value; }
        }
    }
}
