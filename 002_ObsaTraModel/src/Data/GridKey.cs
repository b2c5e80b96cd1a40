/*
 * Wraps a Key so it can be shown and edited as a grid row. Most properties read and write straight
 * through to the wrapped key. Others turn its values into display strings, such as the amount in
 * ml or seconds, the price, and the article name and PLU, and parse input back. IsDeleted, IsNew,
 * IsFollowloan, DedicatedArticle_Amount, DedicatedArticles, AdditionalInfo and
 * CountAdditionalArticles live on the wrapper only and are never written to the key. The internal
 * constructor, GetKey and SetKey let model code create the wrapper, reach the key behind it and
 * swap it, after which every forwarding property reflects the new key.
 */
using ObsaTra.Model;
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    public class GridKey
    {

        /// <summary>
        /// Key that all forwarding properties read and write; it is set in the constructor and can
        /// be replaced through SetKey.
        /// </summary>
        private Key myKey;

        public bool IsDeleted { get; set; }

        public bool IsNew { get; set; }

        /// <summary>
        /// Wrapper-only flag; when true, AmountStr shows " -- " and Key_Type shows the follow-loan
        /// text instead of the key type.
        /// </summary>
        public bool IsFollowloan { get; set; }

        /// <summary>
        /// Held on the wrapper, not in the key; GetPortDefaults pairs it with Amount to pick or
        /// apply a preset.
        /// </summary>
        public int DedicatedArticle_Amount { get; set; }

        public int Amount { get { return myKey.Amount; } set { myKey.Amount = value; } }

        public string AmountStr
        {
            get
            {
                // Modules and follow loans show a placeholder instead of a number; otherwise an
                // Amount of 250 gives "250 ml".
                if (Type == KeyTypeEnum.MODULE || IsFollowloan == true)
                {
                    return " -- ";
                }
                else
                {
                    return myKey.Amount.ToString() + " ml";
                }
            }

        }

        public string AmountTimeStr
        {
            get
            {
                // Amount is read as thousandths here, so 1234 is shown as "1.234 s". The decimal
                // separator comes from the current culture because no format provider is passed.
                decimal seconds = (decimal)myKey.Amount / (decimal)1000.0;
                return string.Format("{0:0.000}", seconds) + " s";
            }
            set
            {
                // Every "s" is removed before parsing so that "1.5 s" can be typed back in; a
                // parsed 1.5 is stored as 1500, with halves rounded away from zero.
                if (Util.TryParseInput((value ?? string.Empty).Replace("s", ""), out double seconds) == true)
                {
                    myKey.Amount = (int)Math.Round(seconds * 1000.0, MidpointRounding.AwayFromZero);
                }
                else
                {
                    // Input that does not parse, including null, sets Amount to 1000, which this
                    // property shows as "1.000 s".
                    myKey.Amount = 1000;
                }
            }
        }

        public int GetPortDefaults
        {
            get
            {
                // Maps the current Amount and DedicatedArticle_Amount pair to a preset index:
                // 20/1900 gives 0, 40/3600 gives 1, 100/4000 gives 2, and any other combination
                // gives 3.
                if ((Amount == 20) && (DedicatedArticle_Amount == 1900))
                {
                    return 0;
                }

                if ((Amount == 40) && (DedicatedArticle_Amount == 3600))
                {
                    return 1;
                }

                if ((Amount == 100) && (DedicatedArticle_Amount == 4000))
                {
                    return 2;
                }
                return 3;
            }
            set
            {
                // Writes both values for presets 0 to 2. A value of 3, or any other value, leaves
                // Amount and DedicatedArticle_Amount unchanged, so the getter keeps returning
                // whatever the current pair maps to.
                if (value == 0)
                {

                    this.Amount = 20;
                    this.DedicatedArticle_Amount = 1900;
                }
                if (value == 1)
                {

                    this.Amount = 40;
                    this.DedicatedArticle_Amount = 3600;
                }
                if (value == 2)
                {

                    this.Amount = 100;
                    this.DedicatedArticle_Amount = 4000;
                }
            }
        }

        public List<DedicatedArticle> DedicatedArticles { get; set; }

        public string AdditionalInfo { get; set; }

        public int CountAdditionalArticles { get; set; }

        public int Id { get { return myKey.Id; } set { myKey.Id = value; } }

        public DBKey DBKey { get { return myKey.DBKey; } }

        public CanNode CanNode
        {
            get
            {
                return myKey.CanNode;
            }
            set
            {
                myKey.SetCanNode(value, int.MinValue);
            }
        }

        public KeyTypeEnum Type { get { return myKey.Type; } set { myKey.Type = value; } }

        public int SequenceNumber
        {
            get
            {
                return myKey.SequenceNumber;
            }
            set
            {
                myKey.SequenceNumber = value;
            }
        }

        /// <summary>
        /// The getter formats the cent value from GetPrice() through Util.CentToCurrencyString. The
        /// setter converts the text to cents, passing the current GetPrice() value as the second
        /// argument, and stores the result in Price_Obsolte, so reads and writes go through
        /// different members of the key.
        /// </summary>
        public string Price { get { return Util.CentToCurrencyString(myKey.GetPrice(), true); } set { myKey.Price_Obsolte = Util.CurrencyStringToCent(value, myKey.GetPrice()); } }

        public int PriceGroup { get { return myKey.PriceGroup; } set { myKey.PriceGroup = value; } }

        public string Description { get { return myKey.Description; } set { myKey.Description = value; } }

        public bool TimeLimitationActive
        {
            get
            {
                return myKey.TimeLimitationActive;
            }
            set
            {
                myKey.TimeLimitationActive = value;
            }
        }

        public string TimeEnabled { get { return myKey.TimeEnabled; } set { myKey.TimeEnabled = value; } }

        public int TimeEnabledRaw { get { return myKey.GetTimeEnabled(); } set { myKey.SetTimeEnabled(value); } }

        public string TimeDisabled { get { return myKey.TimeDisabled; } set { myKey.TimeDisabled = value; } }

        public int TimeDisabledRaw { get { return myKey.GetTimeDisabled(); } set { myKey.SetTimeDisabled(value); } }

        public bool BreakfastAllowed
        {
            get
            {
                return myKey.BreakfastAllowed;
            }
            set
            {
                myKey.BreakfastAllowed = value;
            }
        }

        public bool VariableAmountAllowed
        {
            get
            {
                return myKey.VariableAmountAllowed;
            }
            set
            {
                myKey.VariableAmountAllowed = value;
            }
        }

        public bool UseTiltingStationX
        {
            get
            {
                return myKey.UseTilitiongStation;
            }
            set
            {
                myKey.UseTilitiongStation = value;
            }
        }

        public bool DuplicateToCredit
        {
            get
            {
                return myKey.DuplicateToCredit;
            }
            set
            {
                myKey.DuplicateToCredit = value;
            }
        }

        public bool UserDisallowed
        {
            get
            {
                return myKey.UserDisallowed;
            }
            set
            {
                myKey.UserDisallowed = value;
            }
        }

        public bool ManagerDisallowed
        {
            get
            {
                return myKey.ManagerDisallowed;
            }
            set
            {
                myKey.ManagerDisallowed = value;
            }
        }

        public bool CleaningDisallowed
        {
            get
            {
                return myKey.CleaningDisallowed;
            }
            set
            {
                myKey.CleaningDisallowed = value;
            }
        }

        public bool PredrawWaiterDisallowed
        {
            get
            {
                return myKey.PredrawWaiterDisallowed;
            }
            set
            {
                myKey.PredrawWaiterDisallowed = value;
            }
        }

        public bool DebitWaiterDisallowed
        {
            get
            {
                return myKey.DebitWaiterDisallowed;
            }
            set
            {
                myKey.DebitWaiterDisallowed = value;
            }
        }

        public bool SelfServiceDefaultDisallowed
        {
            get
            {
                return myKey.SelfServiceDefaultDisallowed;
            }
            set
            {
                myKey.SelfServiceDefaultDisallowed = value;
            }
        }

        public bool SelfServiceNotDefaultDisallowed
        {
            get
            {
                return myKey.SelfServiceNotDefaultDisallowed;
            }
            set
            {
                myKey.SelfServiceNotDefaultDisallowed = value;
            }
        }

        public bool BreakfastMode
        {
            get
            {
                return myKey.BreakfastMode;
            }
            set
            {
                myKey.BreakfastMode = value;
            }
        }

        public bool StaffAllowed
        {
            get
            {
                return myKey.StaffAllowed;
            }
            set
            {
                myKey.StaffAllowed = value;
            }
        }

        public int Restrictions
        {
            get
            {
                return (int)myKey.Restrictions;
            }
            set
            {
                // Casting an int to an enum does not check that the value is defined, so any
                // number reaches the key unchanged; CreditAutomode below works the same way.
                myKey.Restrictions = (TastenfreigabeEnum)value;
            }
        }

        public int CreditAutomode
        {
            get
            {
                return (int)myKey.CreditAutomode;
            }
            set
            {
                myKey.CreditAutomode = (CreditAutomodeEnum)value;
            }
        }

        public DrinkArticle DrinkArticle
        {
            get
            {
                return myKey.DrinkArticle;
            }
            set
            {
                myKey.SetDrinkArticle(value);
            }
        }

        public int CmbxPieces
        {
            get
            {
                // Zero-based combo box index for the one-based piece count: Pieces 1 is index 0,
                // and selecting index 2 stores 3 pieces.
                return myKey.Pieces - 1;
            }
            set
            {
                myKey.Pieces = value + 1;
            }
        }

        public int Pieces
        {
            get
            {
                return myKey.Pieces;
            }

        }

        public string DrinkArticle_Name_PLU
        {
            get
            {
                if (myKey.DrinkArticle != null)
                {
                    // A PLU of int.MinValue leaves only the name; a name "X" with PLU 12 gives "X
                    // PLU ( 12) ".
                    if (myKey.DrinkArticle.Plu != int.MinValue)
                    {
                        return myKey.DrinkArticle.Name + "   PLU ( " + myKey.DrinkArticle.Plu.ToString() + ") ";
                    }

                    return myKey.DrinkArticle.Name;
                }
                else
                {
                    return "";
                }
            }

        }

        public string DrinkArticle_Name
        {
            get
            {
                if (myKey.DrinkArticle != null)
                {
                    return myKey.DrinkArticle.Name;
                }
                else
                {
                    return "";
                }
            }
        }

        public string DrinkArticle_Id
        {
            get
            {
                if (myKey.DrinkArticle != null)
                {
                    return myKey.DrinkArticle.Id.ToString();
                }

                // Without an article this returns "??", whereas the name and PLU properties return
                // an empty string.
                return "??";
            }
        }

        public string DrinkArticle_Plu
        {
            get
            {
                if (myKey.DrinkArticle != null)
                {
                    // Unlike DrinkArticle_Name_PLU, this does not treat int.MinValue specially and
                    // prints it as a number.
                    return myKey.DrinkArticle.Plu.ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        public string Key_BusId { get { return myKey.GetBusIdDisplayText(); } }

        public string Key_ModuleNr { get { return myKey.ModuleNr.ToString(); } }

        public string Key_Type
        {
            get
            {
                // A follow loan's label replaces the translated key type.
                if (IsFollowloan == true)
                {
                    return Ausgabetexte.FollowLoans;
                }

                return Util.EnumTranslate(myKey.Type);
            }
        }

        internal GridKey(Key key)
        {
            // Only the key is stored here. The three flags start false, DedicatedArticles stays
            // null, and the other wrapper-only values keep their defaults until the caller sets
            // them.
            myKey = key;

            IsDeleted = false;
            IsNew = false;
            IsFollowloan = false;
        }

        /// <summary>
        /// Returns the key that the forwarding properties act on.
        /// </summary>
        internal Key GetKey()
        {
            return myKey;
        }

        internal void SetKey(Key key)
        {
            // Replaces the wrapped key; wrapper-only flags and values such as IsDeleted or
            // DedicatedArticles keep their current state.
            myKey = key;
        }


    }
}
