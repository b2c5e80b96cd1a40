/*
 * RcdProductKey presents a Key, a portioning DedicatedArticle and a list of follow credits as one
 * flat object for binding. Most properties forward to Key. The portioning time is kept in
 * RcdPortioningArticle.Amount, in milliseconds, and the portioning drink article in its
 * DrinkArticle. The constructors build a new key with defaults for a module, wrap a copy of an
 * existing key, or assemble stored parts. Equals compares the key, the portioning time and the
 * follow credits in order, and setting DeleteMeFlag cascades to every follow credit.
 */
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.Components
{
    [Serializable]
    public class RcdProductKey : SmartProduct, IEquatable<RcdProductKey>
    {

        /// <summary>
        /// Clone writes this field directly, bypassing the cascading setter, so the cloned follow
        /// credits keep their own flags.
        /// </summary>
        private bool _DeleteMeFlag = false;

        /// <summary>
        /// The module constructor sets this to true and the Key-based constructors to false; the
        /// importer overwrites it.
        /// </summary>
        public bool IsNew { get; set;  }


        public DedicatedArticle RcdPortioningArticle { get; set; } 
        public Key Key { get; }

        /// <summary>
        /// Folgekredit beim KeyPortioningArtikel
        /// </summary>
        public List<FollowCredit> FollowCredits { get; }

        /// <summary>
        /// zeit die verschackt werden soll
        /// </summary>
        public string DedicatedArticle_Amount_Str
        {
            // Converts milliseconds to seconds with an invariant format: 1900 becomes "1.9".
            get
            {
                decimal time_sek = ((decimal)GetPortioningTime()) / (1000);
                return time_sek.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                // "2.5" gives 2500 ms, "1.2345" is truncated to 1234, and unparsable text,
                // including a comma decimal such as "1,9", sets 0.
                if (Decimal.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out decimal dout))
                {
                    SetPortioningTime((int)(dout * 1000));
                }
                else
                {
                    SetPortioningTime(0);
                }

            }
        }

        public int Amount
        {
            get
            {
                return Key.Amount;
            }
            set
            {
                Key.Amount = value;
            }
        }

        /// <summary>
        /// Setting the flag also sets it on every follow credit; reading returns only this object's
        /// own flag.
        /// </summary>
        public bool DeleteMeFlag
        {
            get { return _DeleteMeFlag; }
            set
            {

                _DeleteMeFlag = value;
                //cascade
                foreach (FollowCredit fc in FollowCredits)
                {
                    fc.DeleteMeFlag = value;
                }
            }
        }

        /// <summary>
        /// um in der Combobox die nur min Permintnz zu zeigen/verstecken
        /// </summary>
        public int GetPortDefaults
        {
            // Maps (Amount, time in ms) pairs to preset indexes: 0 = (20, 1900), 1 = (40, 3600), 2
            // = (100, 4000); any other pair gives 3.
            get
            {
                if (Amount == 20 && GetPortioningTime() == 1900)
                {
                    return 0;
                }
                else if (Amount == 40 && GetPortioningTime() == 3600)
                {
                    return 1;
                }
                else if (Amount == 100 && GetPortioningTime() == 4000)
                {
                    return 2;
                }
                else
                {
                    return 3;
                }
            }
            set
            {
                // Values other than 0, 1 or 2 change nothing, so choosing 3 keeps the current
                // amount and time.
                if (value == 0)
                {
                    Amount = 20;
                    SetPortioningTime(1900);
                }
                if (value == 1)
                {
                    Amount = 40;
                    SetPortioningTime(3600);
                }
                if (value == 2)
                {
                    Amount = 100;
                    SetPortioningTime(4000);
                }
            }
        }

        public int CountAdditionalArticles
        {
            get;
            set;
        }

        #region Key Methods
        /// <summary>
        /// These forwarders do not check Key for null, unlike the DrinkArticle_* getters below.
        /// </summary>
        public int Id
        {
            get { return Key.Id; }

            set { Key.Id = value; }
        }

        public CanNode CanNode
        {
            get { return Key.CanNode; }
            // Always passes int.MinValue as the second argument of SetCanNode.
            set { Key.SetCanNode(value, int.MinValue); }
        }

        public KeyTypeEnum Type
        {
            get { return Key.Type; }
            set { Key.Type = value; }
        }

        public int SequenceNumber
        {
            get { return Key.SequenceNumber; }
            set { Key.SequenceNumber = value; }
        }

        public int PriceGroup
        {
            get { return Key.PriceGroup; }
            set { Key.PriceGroup = value; }
        }

        public string Price
        {
            // Shows the key's price in cents as a currency string; the setter parses it back and
            // also passes the current price to the conversion.
            get { return Util.CentToCurrencyString(Key.GetPrice(), true); }
            set { Key.Price_Obsolte = Util.CurrencyStringToCent(value, Key.GetPrice()); }
        }

        public string Description
        {
            get { return Key.Description; }
            set { Key.Description = value; }
        }

        public bool TimeLimitationActive
        {
            get { return Key.TimeLimitationActive; }
            set { Key.TimeLimitationActive = value; }
        }

        public string TimeEnabled
        {
            get { return Key.TimeEnabled; }
            set { Key.TimeEnabled = value; }
        }

        public string TimeDisabled
        {
            get { return Key.TimeDisabled; }
            set { Key.TimeDisabled = value; }
        }

        public bool BreakfastAllowed
        {
            get { return Key.BreakfastAllowed; }
            set { Key.BreakfastAllowed = value; }
        }

        public bool StaffAllowed
        {
            get { return Key.StaffAllowed; }
            set { Key.StaffAllowed = value; }
        }

        public int Restrictions
        {
            get { return (int)Key.Restrictions; }
            set { Key.Restrictions = (TastenfreigabeEnum)value; }
        }

        public bool Automode
        {
            get
            {
                // The enum is read as an int, so any non-zero value reads as true; the setter
                // stores true as 1 and false as 0.
                return Convert.ToBoolean((int)Key.CreditAutomode);
            }
            set
            {
                Key.CreditAutomode = (CreditAutomodeEnum)Convert.ToInt32(value);
            }
        }
        #endregion

        #region DrinkArticle Methods

        public DrinkArticle DrinkArticle
        {
            get { return Key.DrinkArticle; }
            // Private setter; SetDrinkArticle is the way in from outside the class.
            private set { Key.SetDrinkArticle(value); }
        }

        public string DrinkArticle_Name_PLU
        {
            get 
            {
                if (Key != null && Key.DrinkArticle != null)
                {
                    // Example: name "Cola" with PLU 12 gives "Cola   PLU ( 12) ".
                    return Key.DrinkArticle.Name + "   PLU ( " + Key.DrinkArticle.Plu.ToString() + ") ";
                }
                return "";
            }
        }

        public string DrinkArticle_Name
        {
            get
            {
                if (Key != null && Key.DrinkArticle != null)
                {
                    return Key.DrinkArticle.Name;
                }
                return "";
            }
        }


        public string DrinkArticle_ShortName
        {
            get
            {
                if (Key != null && Key.DrinkArticle != null)
                {
                    return BuildShortName(Key.DrinkArticle.ShortName1, Key.DrinkArticle.ShortName2);
                }
                return "";
            }
        }

        public string DrinkArticle_Id
        {
            get
            {
                if (Key != null && Key.DrinkArticle != null)
                {
                    return Key.DrinkArticle.Id.ToString();
                }
                // "??" and int.MinValue below are the fallbacks when there is no drink article.
                return "??";
            }
        }

        public int DrinkArticle_Plu
        {
            get
            {
                if (Key != null && Key.DrinkArticle != null)
                {
                    return Key.DrinkArticle.Plu;
                }
                return int.MinValue;
            }
        }

        #endregion DrinkArticle Methods

        /// <summary>
        /// The defaults match preset 0 of GetPortDefaults (amount 20, 1900 ms). The key is enabled
        /// from 00:00:00 to 23:59:59, in automode, for one piece. RcdPortioningArticle and Key must
        /// exist before SetPortioningTime and Amount write into them.
        /// </summary>
        public RcdProductKey(short moduleNr) : base()
        {
            FollowCredits = new List<FollowCredit>();
            RcdPortioningArticle = new DedicatedArticle(moduleNr);
            Key = new Key(moduleNr);
            Key.Type = KeyTypeEnum.POURER;
            Key.SetCanNode(new CanNode(moduleNr), int.MinValue);
            Key.CreditAutomode = CreditAutomodeEnum.ACTIVE;
            Key.Pieces = 1;
            Key.TimeEnabled = "00:00:00";
            Key.TimeDisabled = "23:59:59";
            SetPortioningTime(1900);

            ModuleNr = moduleNr;
            Amount = 20;
            IsNew = true;
            DeleteMeFlag = false;
        }

        public RcdProductKey(Key key) : base()
        {
            FollowCredits = new List<FollowCredit>();
            RcdPortioningArticle = new DedicatedArticle(key.ModuleNr);
            // A new Key is built from the source's DBKey and then filled by UpdateKey, so this
            // wrapper does not hold the passed instance. The portioning time is left as the new
            // DedicatedArticle holds it.
            Key = new Key(key.DBKey);
            UpdateKey(key);

            ModuleNr = key.ModuleNr;
            IsNew = false;
            DeleteMeFlag = false;
        }


        /// <summary>
        /// Keeps the passed Key and portioning article as the same instances. Only the
        /// follow-credit list is new; its elements are the passed ones.
        /// </summary>
        public RcdProductKey(Key key, DedicatedArticle rcdPortioningArticle, List<FollowCredit> followCredits)
        {
            FollowCredits = new List<FollowCredit>();
            Key = key;
            ModuleNr = key.ModuleNr;
            IsNew = false;
            DeleteMeFlag = false;
            FollowCredits.AddRange(followCredits);
            RcdPortioningArticle = rcdPortioningArticle;
            SetPortioningArticle(RcdPortioningArticle.DrinkArticle);
            SetPortioningTime(RcdPortioningArticle.Amount);
        }

        internal void SetPortioningTime(int time)
        {
            RcdPortioningArticle.Amount = time;
        }

        internal int GetPortioningTime()
        {
            return RcdPortioningArticle.Amount;
        }

        internal void SetPortioningArticle(DrinkArticle drinkArticle)
        {
            RcdPortioningArticle.SetDrinkArticle(drinkArticle);
        }

        internal DrinkArticle GetPortioningArticle()
        {
            return RcdPortioningArticle.DrinkArticle;
        }


        private string BuildShortName(string shortName1, string shortName2)
        {
            // Joins the two lines with a newline and strips a trailing "\r" and then "\n", so
            // ("Cola", "") gives "Cola".
            return (shortName1 + "\n" + shortName2).TrimEnd('\r').TrimEnd('\n'); ;
        }

        override internal string GetTechnicalDescription()
        {
            if (Key != null)
            {
                return this.GetType().Name + " Key:" + Key.GetTechnicalDescription();
            }
            return this.GetType().Name + " Key:" + this.DBKey.Description;

        }



        /// <summary>
        /// Returns null for null. Otherwise the key, the portioning drink article and each follow
        /// credit are cloned through their own Clone methods, and IsNew and the delete flag are
        /// copied over.
        /// </summary>
        public static RcdProductKey Clone(RcdProductKey item)
        {
            if (item == null)
            {
                return null;
            }

            RcdProductKey newItem = new RcdProductKey(Key.Clone(item.Key));
            newItem.SetPortioningArticle(DrinkArticle.Clone(item.GetPortioningArticle()));
            newItem.SetPortioningTime(item.GetPortioningTime());
            foreach (FollowCredit fc in item.FollowCredits)
            {
                newItem.FollowCredits.Add(FollowCredit.Clone(fc));
            }

            newItem.IsNew = item.IsNew;
            newItem._DeleteMeFlag = item._DeleteMeFlag;

            return newItem;
        }

        internal void UpdateKey(Key key)
        {
            // Key.Update is followed by an explicit Id assignment, so the id always comes from the
            // source key.
            Key.Update(key);
            Key.Id = key.Id;
        }

        internal void SetDrinkArticle(DrinkArticle drinkArticle)
        {
            DrinkArticle = drinkArticle;
        }

        public bool HasFollowCredit(DrinkArticle drinkArticle)
        {
            // Matches by drink article Id; a null argument gives false.
            return (drinkArticle != null && FollowCredits.Any(x => x.DrinkArticle != null && x.DrinkArticle.Id==drinkArticle.Id));
        }

        public FollowCredit AddFollowCredit(DrinkArticle drinkArticle) 
        {
            return AddFollowCredit(drinkArticle, 1);
        }

        /// <summary>
        /// Does not check for duplicates: adding the same drink article twice gives two entries.
        /// Each new credit is marked new and not deleted.
        /// </summary>
        public FollowCredit AddFollowCredit(DrinkArticle drinkArticle, int pieces)
        {
            FollowCredit followCredit = new FollowCredit();
            followCredit.DrinkArticle = drinkArticle;
            followCredit.Pieces = pieces;
            followCredit.IsNew = true;
            followCredit.DeleteMeFlag = false;
            FollowCredits.Add(followCredit);
            return followCredit;
        }

        /// <summary>
        /// Merges by drink article DBKey. A credit that already exists keeps its pieces and only
        /// takes the delete flag; a missing one is added with the given pieces. Credits not named
        /// in the list are left as they are.
        /// </summary>
        public void SettFollowCredits(List<DedicatedArticle> dedicatedArticles)
        {
            foreach (DedicatedArticle dedicatedArticle in dedicatedArticles)
            {
                FollowCredit followCredit = FollowCredits.FirstOrDefault(x=>x.DrinkArticle != null && x.DrinkArticle.DBKey.Equals(dedicatedArticle.DrinkArticle.DBKey))  ?? AddFollowCredit(dedicatedArticle.DrinkArticle, dedicatedArticle.Pieces);
                followCredit.DeleteMeFlag = dedicatedArticle.DeleteMeFlag;
            }
        }

        public override bool Equals(object obj) => Equals(obj as RcdProductKey);

        /// <summary>
        /// Follow credits are compared by position, so the same credits in a different order make
        /// the objects unequal.
        /// </summary>
        public bool Equals(RcdProductKey other)
        {
            bool otherNotNull = other != null;
            bool keyEuals = false;
            bool followCreditCountEquals = false;
            bool followCreditDataEquals = false;
            bool portionningTimeEquals = false;
            if (otherNotNull)
            {
                keyEuals = EqualityComparer<Key>.Default.Equals(Key, other.Key);
                portionningTimeEquals = GetPortioningTime().Equals(other.GetPortioningTime());
                followCreditCountEquals = FollowCredits.Count == other.FollowCredits.Count;
                if (followCreditCountEquals)
                {
                    followCreditDataEquals = true;
                    for (int i = 0; i < FollowCredits.Count; i++)
                    {
                        if (!FollowCredits[i].Equals(other.FollowCredits[i]))
                        {
                            followCreditDataEquals = false;
                            break;
                        }
                    }
                }
            }

            return otherNotNull && keyEuals && followCreditCountEquals && followCreditDataEquals && portionningTimeEquals;
        }

        /// <summary>
        /// Hashes the number of follow credits and the portioning time, both value-based.
        /// </summary>
        public override int GetHashCode()
        {
            // Equal objects always share the count and the portioning time, so they get the same
            // hash.
            int hashCode = 893626178;
            hashCode = hashCode * -1521134123 + FollowCredits.Count.GetHashCode();
            hashCode = hashCode * -1521134123 + GetPortioningTime().GetHashCode();
            return hashCode;
        }
    }
}
