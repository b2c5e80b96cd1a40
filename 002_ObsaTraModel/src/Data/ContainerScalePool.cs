/*
 * Describes a container scale pool: its drink article, a billable key, over and low tolerance
 * limits, minute-based timing and flags for pre-drawing, staff and breakfast use. Its display text
 * comes from the drink article's name. Its sort key is built from the article's group number and
 * the top-info text. Clone, Equals and GetHashCode follow the pattern of the sibling data types:
 * Update copies the scalar settings, while the two references are cloned or compared separately.
 * The CrtConstructionDependencies overloads record each pool's drink article and billable key as
 * children and chain several pools as siblings.
 */
using System;
using System.Collections.Generic;
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class ContainerScalePool : SmartProduct, IEquatable<ContainerScalePool>
    {
        /// <summary>
        /// The setter mirrors Id into the first element of the inherited database key, keeping the
        /// key in step with the Id.
        /// </summary>
        private int _id;
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                _dBKey.Key1.KeyInt32 = value;
            }
        }
        public DrinkArticle DrinkArticle { get; private set; }
        public Key BillableKey { get; private set; }
        public int OverToleranceMl { get; set; }
        public int OverToleranceMaxMl { get; set; }
        public int OverToleranceRangePercent { get; set; }
        public int LowTolerancePercent { get; set; }
        public int DrawPauseSeconds_Obsolete { get; set; }
        public bool PreDrawAllowed { get; set; }
        public double Price_Obsolete { get; set; }
        public int MinusCreditDeleteMinutes { get; set; }
        public int PoolSettleMinutes { get; set; }
        public int PoolDebitConversionMinutes { get; set; }
        public bool UseGlobalSettings { get; set; }
        public bool StaffAllowed { get; set; }
        public bool BreakfastAllowed { get; set; }
        /// <summary>
        /// Derived, not stored: it returns the drink article's name, or a fixed error text when no
        /// article is set.
        /// </summary>
        public string Description
        {
            get
            {
                if (this.DrinkArticle != null)
                {
                    return this.DrinkArticle.Name;
                }
                return "?? Error in ContainerScalePool ??";
            }
        }
        /// <summary>
        /// Left out of JSON serialization; it returns the same text as Description.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string DisplayMember
        {
            get
            {
                return this.Description;
            }
        }
        /// <summary>
        /// Only ModuleNr and Id get the error constants; the other ints stay 0, the bools false and
        /// the references null.
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public ContainerScalePool()
        {
            this.ModuleNr = NumberStatic.CONSTANT_INT16_ERROR;
            this.Id = NumberStatic.CONSTANT_INT32_ERROR;
        }
        public ContainerScalePool(short moduleNr, int id)
        {
            this.ModuleNr = moduleNr;
            this.Id = id;
        }
        /// <summary>
        /// The constructor receives Id, so only the scalar settings need Update. Update copies
        /// thirteen of them, and DrinkArticle and BillableKey are passed through their own static
        /// Clone methods.
        /// </summary>
        public static ContainerScalePool Clone(ContainerScalePool item)
        {
            if (item == null)
            {
                return null;
            }

            ContainerScalePool clone = new ContainerScalePool(item.ModuleNr, item.Id);
            clone.Update(item);
            clone.DrinkArticle = DrinkArticle.Clone(item.DrinkArticle);
            clone.BillableKey = Key.Clone(item.BillableKey);
            return clone;
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ContainerScalePool);
        }
        /// <summary>
        /// The two references are compared through DBUtilities.DBKeyEquals, and every scalar
        /// setting, including the obsolete pause and price values, is compared by value.
        /// </summary>
        public bool Equals(ContainerScalePool other)
        {
            return other != null &&
                this.Id == other.Id &&
                DBUtilities.DBKeyEquals(this.DrinkArticle, other.DrinkArticle) &&
                DBUtilities.DBKeyEquals(this.BillableKey, other.BillableKey) &&
                this.OverToleranceMl == other.OverToleranceMl &&
                this.OverToleranceMaxMl == other.OverToleranceMaxMl &&
                this.OverToleranceRangePercent == other.OverToleranceRangePercent &&
                this.LowTolerancePercent == other.LowTolerancePercent &&
                this.DrawPauseSeconds_Obsolete == other.DrawPauseSeconds_Obsolete &&
                this.PreDrawAllowed == other.PreDrawAllowed &&
                this.Price_Obsolete == other.Price_Obsolete &
                this.MinusCreditDeleteMinutes == other.MinusCreditDeleteMinutes &&
                this.PoolSettleMinutes == other.PoolSettleMinutes &&
                this.PoolDebitConversionMinutes == other.PoolDebitConversionMinutes &&
                this.UseGlobalSettings == other.UseGlobalSettings &&
                this.StaffAllowed == other.StaffAllowed &&
                this.BreakfastAllowed == other.BreakfastAllowed;
        }
        /// <summary>
        /// Same fields as Equals, but DrinkArticle and BillableKey are compared with
        /// EqualityComparer.Default, so their own Equals decides and differences inside them count.
        /// </summary>
        public bool EqualsDeep(ContainerScalePool other)
        {
            return other != null &&
                this.Id == other.Id &&
                EqualityComparer<DrinkArticle>.Default.Equals(this.DrinkArticle, other.DrinkArticle) &&
                EqualityComparer<Key>.Default.Equals(this.BillableKey, other.BillableKey) &&
                this.OverToleranceMl == other.OverToleranceMl &&
                this.OverToleranceMaxMl == other.OverToleranceMaxMl &&
                this.OverToleranceRangePercent == other.OverToleranceRangePercent &&
                this.LowTolerancePercent == other.LowTolerancePercent &&
                this.DrawPauseSeconds_Obsolete == other.DrawPauseSeconds_Obsolete &&
                this.PreDrawAllowed == other.PreDrawAllowed &&
                this.Price_Obsolete == other.Price_Obsolete &
                this.MinusCreditDeleteMinutes == other.MinusCreditDeleteMinutes &&
                this.PoolSettleMinutes == other.PoolSettleMinutes &&
                                this.PoolDebitConversionMinutes == other.PoolDebitConversionMinutes &&
                this.UseGlobalSettings == other.UseGlobalSettings &&
                this.BreakfastAllowed == other.BreakfastAllowed &&
                this.StaffAllowed == other.StaffAllowed;
        }
        /// <summary>
        /// Folds Id, both reference keys and every scalar setting into one value by repeated
        /// multiply-and-add; the references contribute through DBUtilities.GetHashCodeDBKey.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -115722604;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.DrinkArticle);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.BillableKey);
            hashCode = hashCode * -1521134295 + OverToleranceMl.GetHashCode();
            hashCode = hashCode * -1521134295 + OverToleranceMaxMl.GetHashCode();
            hashCode = hashCode * -1521134295 + OverToleranceRangePercent.GetHashCode();
            hashCode = hashCode * -1521134295 + LowTolerancePercent.GetHashCode();
            hashCode = hashCode * -1521134295 + DrawPauseSeconds_Obsolete.GetHashCode();
            hashCode = hashCode * -1521134295 + PreDrawAllowed.GetHashCode();
            hashCode = hashCode * -1521134295 + Price_Obsolete.GetHashCode();
            hashCode = hashCode * -1521134295 + MinusCreditDeleteMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + PoolSettleMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + PoolDebitConversionMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + UseGlobalSettings.GetHashCode();
            hashCode = hashCode * -1521134295 + StaffAllowed.GetHashCode();
            hashCode = hashCode * -1521134295 + BreakfastAllowed.GetHashCode();
            return hashCode;
        }
        /// <summary>
        /// Copies every scalar setting but leaves Id, ModuleNr, DrinkArticle and BillableKey
        /// untouched; those come from the constructor and the Set methods. A null argument throws.
        /// </summary>
        internal void Update(ContainerScalePool containerScalePool)
        {
            OverToleranceMl = containerScalePool.OverToleranceMl;
            OverToleranceMaxMl = containerScalePool.OverToleranceMaxMl;
            OverToleranceRangePercent = containerScalePool.OverToleranceRangePercent;
            LowTolerancePercent = containerScalePool.LowTolerancePercent;
            DrawPauseSeconds_Obsolete = containerScalePool.DrawPauseSeconds_Obsolete;
            PreDrawAllowed = containerScalePool.PreDrawAllowed;
            Price_Obsolete = containerScalePool.Price_Obsolete;
            MinusCreditDeleteMinutes = containerScalePool.MinusCreditDeleteMinutes;
            PoolSettleMinutes = containerScalePool.PoolSettleMinutes;
            PoolDebitConversionMinutes = containerScalePool.PoolDebitConversionMinutes;
            UseGlobalSettings = containerScalePool.UseGlobalSettings;
            StaffAllowed = containerScalePool.StaffAllowed;
            BreakfastAllowed = containerScalePool.BreakfastAllowed;
        }
        /// <summary>
        /// Internal setter for the article, whose public property has a private setter;
        /// Description, GetTopInfo, GetMiddleInfo and GetSortKey all read from it.
        /// </summary>
        internal void SetDrinkArticle(DrinkArticle drinkArticle)
        {
            this.DrinkArticle = drinkArticle;
        }
        /// <summary>
        /// Internal setter for the billable key, which Equals, the hash and the dependency list
        /// also read.
        /// </summary>
        internal void SetBillableKey(Key key)
        {
            this.BillableKey = key;
        }
        #region Abstracts
        internal override string GetTechnicalDescription()
        {
            return "ContainerScalePool " + this.Description;
        }
        /// <summary>
        /// Same source as Description but with the shorter placeholder "???" when no article is
        /// set.
        /// </summary>
        internal override string GetTopInfo()
        {
            if (this.DrinkArticle != null)
            {
                return this.DrinkArticle.Name;
            }
            return "???";
        }
        /// <summary>
        /// Returns the article's group number as text. This requires DrinkArticleGroup to be
        /// non-null whenever DrinkArticle is set; without an article the result is empty.
        /// </summary>
        internal override string GetMiddleInfo()
        {
            if (this.DrinkArticle != null)
            {
                return this.DrinkArticle.DrinkArticleGroup.Number.ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Starts from a key holding the module number and 0. With an article, element one becomes
        /// the group number. Element two always becomes the top-info text, e.g. group 4 and article
        /// "Wine" give group 4 and "Wine", or "???" without an article.
        /// </summary>
        internal override DBKey GetSortKey()
        {
            DBKey dbKey = new DBKey(this.ModuleNr, 0);
            if (this.DrinkArticle != null)
            {
                dbKey.SetKey1(new KeyElement(this.DrinkArticle.DrinkArticleGroup.Number));
            }
            dbKey.SetKey2(new KeyElement(this.GetTopInfo()));
            return dbKey;
        }
        /// <summary>
        /// Creates a dependency node for the pool with its drink article and billable key added as
        /// children; null input yields null.
        /// </summary>
        internal static ConstructionDependencies CrtConstructionDependencies(ContainerScalePool containerScalePool)
        {
            if (containerScalePool == null)
            {
                return null;
            }
            ConstructionDependencies dependencies = new ConstructionDependencies(containerScalePool);
            dependencies.AddChild(containerScalePool.DrinkArticle);
            dependencies.AddChild(containerScalePool.BillableKey);
            return dependencies;
        }
        /// <summary>
        /// The first pool's node becomes the head and each later pool's node is added to it with
        /// AddSibling. For pools A, B and C, the result is A's node with B's and C's as siblings.
        /// An empty list returns null and a null list throws in foreach. A null entry yields a null
        /// node; if it comes first, the next pool's node becomes the head.
        /// </summary>
        internal static ConstructionDependencies CrtConstructionDependencies(List<ContainerScalePool> containerScalePools){
            ConstructionDependencies dependencies = null;
            foreach (ContainerScalePool containerScalePool in containerScalePools)
            {
                if (dependencies == null)
                {
                    dependencies = CrtConstructionDependencies(containerScalePool);
                }else{
                    dependencies.AddSibling(CrtConstructionDependencies(containerScalePool));
                }
            }
            return dependencies;
        }
        
        #endregion
    }
}
