/*
 * Holds one named set of global settings, keyed by a description string that is mirrored into the
 * inherited database key. The values cover the day change time, credit limits, several deletion
 * and settle delays in minutes, the cloud synchronisation mode, currency texts and cash-related
 * flags. Clone builds a copy through the description constructor and Update, then swaps the copied
 * user reference for a cloned user. The day change time is stored as seconds after midnight, and
 * three helpers convert it to and from a TimeSpan and display text.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class GlobalSettings : SmartProduct, IEquatable<GlobalSettings>
    {
        private string _description;
        /// <summary>
        /// Seconds after midnight, the same unit as DayChangeTime: 4 × 3600 = 14400.
        /// </summary>
        internal const int RecommendedDayChangeTime = 14400; //04:00

        public string Description
        {
            get => _description;
            set
            {
                // Setting Description also sets Key1.KeyString, so the description is the record's
                // key and renaming it changes the key.
                _description = value;
                this._dBKey.Key1.KeyString = value;
            }
        }

        /// <summary>
        /// Seconds after midnight; read and write it through GetDayChangeTimeOfDay and
        /// SetDayChangeTime.
        /// </summary>
        public int DayChangeTime { get; set; }
        public int CreditMaxAmount { get; set; }
        public int CreditPluValidation { get; set; }
        public int CreditDeleteMinutes { get; set; }
        public int MinusCreditDeleteMinutes { get; set; }
        public int HeelDeleteMinutes { get; set; }
        public int LowerDeleteMinutes { get; set; }
        public int PoolSettleMinutes { get; set; }
        public int PoolDebitConversionMinutes { get; set; }
        public int ValveSettleMinutes { get; set; }
        public int ArticleSettleMinutes { get; set; }
        public CloudSynchronisationEnum CloudSynchronisation { get; set; }
        public string CurrencySymbol { get; set; }
        public string CurrencyText { get; set; }
        public bool AllDebitToCash { get; set; }
        public bool FreeDrawingsToCash { get; set; }
        public bool CashSpecialsDisabled { get; set; }
        public bool CashShowWarnings { get; set; }
        public bool SelfserviceToCash { get; set; }
        /// <summary>
        /// Can only be set inside the class, through Update, Clone or SetUnusedCreditsUser_Old.
        /// </summary>
        public User UnusedCreditsUser_Obsolete { get; private set; }

        /// <summary>
        /// This is the only constructor, so every instance needs a description; numbers start at 0,
        /// flags at false, and strings and the user at null.
        /// </summary>
        public GlobalSettings(string description)
        {
            this.Description = description;

        }



        public static GlobalSettings Clone(GlobalSettings item)
        {
            if (item == null)
            {
                return null;
            }
            // Construct with the description so the key is set, copy every value, then overwrite
            // the user reference that Update copied with a copy from User.Clone; swapping the last
            // two steps would leave the clone pointing at the source's user object.
            var clone = new GlobalSettings(item.Description);
            clone.Update(item);
            clone.UnusedCreditsUser_Obsolete = User.Clone(item.UnusedCreditsUser_Obsolete);

            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as GlobalSettings);

        public bool Equals(GlobalSettings other)
        {
            // Compares every settings value; EqualityComparer<User>.Default treats two null users
            // as equal and otherwise calls User's Equals.
            return other != null &&
                   Description == other.Description &&
                   DayChangeTime == other.DayChangeTime &&
                   CreditMaxAmount == other.CreditMaxAmount &&
                   CreditPluValidation == other.CreditPluValidation &&
                   CreditDeleteMinutes == other.CreditDeleteMinutes &&
                   MinusCreditDeleteMinutes == other.MinusCreditDeleteMinutes &&
                   HeelDeleteMinutes == other.HeelDeleteMinutes &&
                   LowerDeleteMinutes == other.LowerDeleteMinutes &&
                   PoolSettleMinutes == other.PoolSettleMinutes &&
                   PoolDebitConversionMinutes == other.PoolDebitConversionMinutes &&
                   ValveSettleMinutes == other.ValveSettleMinutes &&
                   ArticleSettleMinutes == other.ArticleSettleMinutes &&
                   CloudSynchronisation == other.CloudSynchronisation &&
                   CurrencySymbol == other.CurrencySymbol &&
                   CurrencyText == other.CurrencyText &&
                   AllDebitToCash == other.AllDebitToCash &&
                   FreeDrawingsToCash == other.FreeDrawingsToCash &&
                   CashSpecialsDisabled == other.CashSpecialsDisabled &&
                   CashShowWarnings == other.CashShowWarnings &&
                   SelfserviceToCash == other.SelfserviceToCash &&
                   EqualityComparer<User>.Default.Equals(UnusedCreditsUser_Obsolete, other.UnusedCreditsUser_Obsolete);
        }

        public override int GetHashCode()
        {
            int hashCode = -533639013;
            // EqualityComparer<string>.Default returns 0 for a null string, so null descriptions
            // and currency texts hash without throwing.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + DayChangeTime.GetHashCode();
            hashCode = hashCode * -1521134295 + CreditMaxAmount.GetHashCode();
            hashCode = hashCode * -1521134295 + CreditPluValidation.GetHashCode();
            hashCode = hashCode * -1521134295 + CreditDeleteMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + MinusCreditDeleteMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + HeelDeleteMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + LowerDeleteMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + PoolSettleMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + PoolDebitConversionMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + ValveSettleMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + ArticleSettleMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + CloudSynchronisation.GetHashCode();
            // The user enters the hash through DBUtilities.GetHashCodeDBKey rather than through
            // its own GetHashCode.
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(UnusedCreditsUser_Obsolete);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CurrencySymbol);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CurrencyText);
            hashCode = hashCode * -1521134295 + AllDebitToCash.GetHashCode();
            hashCode = hashCode * -1521134295 + FreeDrawingsToCash.GetHashCode();
            hashCode = hashCode * -1521134295 + CashSpecialsDisabled.GetHashCode();
            hashCode = hashCode * -1521134295 + CashShowWarnings.GetHashCode();
            hashCode = hashCode * -1521134295 + SelfserviceToCash.GetHashCode();
            return hashCode;
        }

        internal void Update(GlobalSettings globalSettings)
        {
            // Copies every property, Description included, so the target's key changes too; the
            // user is copied as a shared reference, not cloned.
            Description                 = globalSettings.Description;
            DayChangeTime               = globalSettings.DayChangeTime;
            CreditMaxAmount             = globalSettings.CreditMaxAmount;
            CreditPluValidation         = globalSettings.CreditPluValidation;
            CreditDeleteMinutes         = globalSettings.CreditDeleteMinutes;
            MinusCreditDeleteMinutes    = globalSettings.MinusCreditDeleteMinutes;
            HeelDeleteMinutes           = globalSettings.HeelDeleteMinutes;
            LowerDeleteMinutes          = globalSettings.LowerDeleteMinutes;
            PoolSettleMinutes           = globalSettings.PoolSettleMinutes;
            PoolDebitConversionMinutes  = globalSettings.PoolDebitConversionMinutes;
            ValveSettleMinutes          = globalSettings.ValveSettleMinutes;
            ArticleSettleMinutes        = globalSettings.ArticleSettleMinutes;
            CloudSynchronisation        = globalSettings.CloudSynchronisation;
            CurrencySymbol              = globalSettings.CurrencySymbol;
            CurrencyText                = globalSettings.CurrencyText;
            AllDebitToCash              = globalSettings.AllDebitToCash;
            FreeDrawingsToCash          = globalSettings.FreeDrawingsToCash;
            CashSpecialsDisabled        = globalSettings.CashSpecialsDisabled;
            CashShowWarnings            = globalSettings.CashShowWarnings;
            SelfserviceToCash           = globalSettings.SelfserviceToCash;
            UnusedCreditsUser_Obsolete  = globalSettings.UnusedCreditsUser_Obsolete;
        }

        internal void SetUnusedCreditsUser_Old(User unusedCreditsUser)
        {
            // Stores the given reference directly, without cloning it.
            this.UnusedCreditsUser_Obsolete = unusedCreditsUser;
        }



        internal TimeSpan GetDayChangeTimeOfDay()
        {
            // Example: a DayChangeTime of 14400 gives a TimeSpan of 04:00:00.
            return TimeSpan.FromSeconds(DayChangeTime);
        }

        internal void SetDayChangeTime(TimeSpan timeOfDay)
        {
            // Convert.ToInt32 rounds fractional seconds to the nearest whole second, with halves
            // going to the even number: 14400.5 becomes 14400 and 14401.5 becomes 14402.
            DayChangeTime = Convert.ToInt32(timeOfDay.TotalSeconds);
        }


        /// <summary>
        /// gibt nur den display-Text für UI aus.
        /// </summary>
        /// <returns></returns>
        internal string GetDayChangeTimeText()
        {
            // Only the time part of the result is used, so the base date does not matter; a value
            // of 90000 seconds rolls onto the next day and shows as 01:00:00.
            DateTime dt = new DateTime(1970, 1, 1);
            dt = dt.Add(GetDayChangeTimeOfDay());
            // "T" is the current culture's long time pattern, so 14400 prints as 04:00:00 or
            // 4:00:00 AM depending on the culture.
            return dt.ToString("T");
        }





    }
}
