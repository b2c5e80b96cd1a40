using System;
using System.Collections.Generic;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Article that a key, tap pool, scale or cash register books: its PLU (with an optional range
    /// of following PLUs), names, prices, group and type. Type tells real drink articles (see
    /// IsDrinkArticle) from the system articles of tap pools, pourers, scales, code caps and mix
    /// drinks.
    /// </summary>
    [Serializable]
    public class DrinkArticle : SmartProduct, IEquatable<DrinkArticle>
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

        public string Name { get; set; }
        public string Description { get; set; }
        public string ShortName1 { get; set; }
        public string ShortName2 { get; set; }
        public int Plu { get; set; }

        /// <summary>
        /// Number of PLUs after Plu that also belong to this article (0: Plu alone).
        /// </summary>
        public int PluRange { get; set; }

        public DrinkArticleTypeEnum Type { get; private set; }

        /// <summary>
        /// Group column of the layout before version 49.
        /// </summary>
        public int GroupId_obsolete { get; set; }

        /// <summary>
        /// Product group id of the layouts before version 65.
        /// </summary>
        public int ProductGroupId__obsolete { get; set; }

        public DrinkArticleGroup DrinkArticleGroup { get; set; }
        public GlobalArticle GlobalArticle { get; set; }
        public string CashArticleName { get; set; }
        public int DefaultAmount { get; set; }
        public int ImageId { get; set; }
        public int Price1InCent { get; set; }
        public int Price2InCent { get; set; }
        public int Price3InCent { get; set; }
        public int Price4InCent { get; set; }

        public bool HasPluRange => PluRange > 0;

        /// <summary>
        /// Assigned to a beverage (pool) group; the placeholder group has Id -1.
        /// </summary>
        public bool HasBeverageGroup() => DrinkArticleGroup != null && DrinkArticleGroup.Id != -1;

        /// <summary>
        /// Assigned to a product group of the old layouts; -1, 0 and int.MinValue mean none.
        /// </summary>
        public bool HasProductGroup_obsolete() => ProductGroupId__obsolete > 0;

        /// <summary>
        /// The PLU, or the PLU range as "first-last", e.g. "100-103" for Plu 100 and PluRange 3.
        /// </summary>
        public string PluDescriptionShort => HasPluRange ? Plu.ToString() + "-" + (Plu + PluRange).ToString() : Plu.ToString();

        public string PluDescription => "PLU " + PluDescriptionShort;

        /// <summary>
        /// PLU and name, or the name alone when no PLU is assigned.
        /// </summary>
        public string DisplayMember => MuxDrinkArticle.IsPluAssigned(Plu) ? PluDescriptionShort + " " + Name : Name;

        public DrinkArticle()
        {
            // Int32.MinValue marks an article that has no id yet, and no image.
            Id = Int32.MinValue;
            ImageId = Int32.MinValue;
            DrinkArticleGroup = SysPlaceholder.NoDrinkArticleGroup;
            GlobalArticle = SysPlaceholder.NoGlobalArticle;
        }

        public DrinkArticle(int id) : this()
        {
            Id = id;
        }

        /// <summary>
        /// Only the id is taken: articles belong to the global configuration and stay in module 0,
        /// where the article reservoir finds them, whichever module the key comes from.
        /// </summary>
        public DrinkArticle(DBKey dBKey) : this()
        {
            Id = dBKey.Key1.KeyInt32;
        }

        /// <summary>
        /// A new article without an id, for a key or list entry whose article is chosen later.
        /// </summary>
        public static DrinkArticle CreateNewArticlePlaceholder()
        {
            DrinkArticle drinkArticle = new DrinkArticle();
            drinkArticle.SetType(DrinkArticleTypeEnum.NOT_ASSIGNED);
            return drinkArticle;
        }

        public void SetType(DrinkArticleTypeEnum drinkArticleTypeEnum)
        {
            Type = drinkArticleTypeEnum;
        }

        /// <summary>
        /// True for the articles of the article master data (known, unknown, ignored and not
        /// assigned); false for the system articles of tap pools, pourers, scales, code caps, mix
        /// drinks and errors.
        /// </summary>
        public bool IsDrinkArticle()
        {
            return Type == DrinkArticleTypeEnum.KNOWN
                || Type == DrinkArticleTypeEnum.UNKNOWN
                || Type == DrinkArticleTypeEnum.IGNORED
                || Type == DrinkArticleTypeEnum.NOT_ASSIGNED;
        }

        /// <summary>
        /// The clone shares the group and the global article with the original.
        /// </summary>
        public static DrinkArticle Clone(DrinkArticle item)
        {
            if (item == null) { return null; }
            var clone = new DrinkArticle(item.DBKey);
            clone.Update(item);
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as DrinkArticle);

        /// <summary>
        /// Group and global article are compared by their keys.
        /// </summary>
        public bool Equals(DrinkArticle other)
        {
            return other != null &&
                   Id == other.Id &&
                   Name == other.Name &&
                   Description == other.Description &&
                   ShortName1 == other.ShortName1 &&
                   ShortName2 == other.ShortName2 &&
                   Plu == other.Plu &&
                   PluRange == other.PluRange &&
                   Type == other.Type &&
                   GroupId_obsolete == other.GroupId_obsolete &&
                   ProductGroupId__obsolete == other.ProductGroupId__obsolete &&
                   DBUtilities.DBKeyEquals(DrinkArticleGroup, other.DrinkArticleGroup) &&
                   DBUtilities.DBKeyEquals(GlobalArticle, other.GlobalArticle) &&
                   CashArticleName == other.CashArticleName &&
                   DefaultAmount == other.DefaultAmount &&
                   ImageId == other.ImageId &&
                   Price1InCent == other.Price1InCent &&
                   Price2InCent == other.Price2InCent &&
                   Price3InCent == other.Price3InCent &&
                   Price4InCent == other.Price4InCent;
        }

        public override int GetHashCode()
        {
            int hashCode = -1341468309;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ShortName1);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ShortName2);
            hashCode = hashCode * -1521134295 + Plu.GetHashCode();
            hashCode = hashCode * -1521134295 + PluRange.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + GroupId_obsolete.GetHashCode();
            hashCode = hashCode * -1521134295 + ProductGroupId__obsolete.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(DrinkArticleGroup);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(GlobalArticle);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CashArticleName);
            hashCode = hashCode * -1521134295 + DefaultAmount.GetHashCode();
            hashCode = hashCode * -1521134295 + ImageId.GetHashCode();
            hashCode = hashCode * -1521134295 + Price1InCent.GetHashCode();
            hashCode = hashCode * -1521134295 + Price2InCent.GetHashCode();
            hashCode = hashCode * -1521134295 + Price3InCent.GetHashCode();
            hashCode = hashCode * -1521134295 + Price4InCent.GetHashCode();
            return hashCode;
        }

        internal void Update(DrinkArticle other)
        {
            Name = other.Name;
            Description = other.Description;
            ShortName1 = other.ShortName1;
            ShortName2 = other.ShortName2;
            Plu = other.Plu;
            PluRange = other.PluRange;
            Type = other.Type;
            GroupId_obsolete = other.GroupId_obsolete;
            ProductGroupId__obsolete = other.ProductGroupId__obsolete;
            DrinkArticleGroup = other.DrinkArticleGroup;
            GlobalArticle = other.GlobalArticle;
            CashArticleName = other.CashArticleName;
            DefaultAmount = other.DefaultAmount;
            ImageId = other.ImageId;
            Price1InCent = other.Price1InCent;
            Price2InCent = other.Price2InCent;
            Price3InCent = other.Price3InCent;
            Price4InCent = other.Price4InCent;
        }

        internal override string GetTechnicalDescription()
        {
            return "DrinkArticle " + PluDescription + " " + Name + " (" + Type.ToString() + ")";
        }

        internal override string GetTopInfo()
        {
            return PluDescriptionShort;
        }

        internal override string GetMiddleInfo()
        {
            return Name;
        }

        internal override string GetButtonInfo()
        {
            return ShortName1;
        }
    }
}
