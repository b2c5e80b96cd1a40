using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.BitField;

#nullable enable

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Packs the pool mode flags into 10 bits. Mode uses bits 0–1, SecurityStop bit 8 and
    /// EnableImmediately bit 9; bits 2–7 are not mapped.
    /// </summary>
    [Serializable]
    [BitFieldNumberOfBits(bitFieldSize: 10)]
    struct ModeBitField : IBitField
    {
        [BitFieldInfo(bitOffset: 0, numberOfBits: 2)]
        public int Mode { get; set; }
        [BitFieldInfo(bitOffset: 8, numberOfBits: 1)]
        public bool SecurityStop { get; set; }
        [BitFieldInfo(bitOffset: 9, numberOfBits: 1)]
        public bool EnableImmediately { get; set; }
    }

    /// <summary>
    /// A tap pool: portion, tolerance, timing and credit rules shared by tap positions. Its name
    /// comes from the linked drink article.
    /// </summary>
    [Serializable]
    public class TapPool : SmartProduct, IEquatable<TapPool>
    {
        #region fields
        private short _module;
        private int _id;

        /// <summary>
        /// Mode and both flags live only in this packed value. ModeFlags reads and writes it as a
        /// whole, for storage in a single int.
        /// </summary>
        private ModeBitField modeBitField;
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the dispensemodule number.
        /// </summary>
        public new short ModuleNr
        {
            get => _module;
            set
            {
                _module = value;
                _dBKey.ModuleNr = value;
                base.ModuleNr = value;
            }
        }
        /// <summary>
        /// Gets or sets the Kielachsen id.
        /// </summary>
        public int Id
        {
            get => _id;
            set
            {
                _id = value;
                _dBKey.Key1.KeyInt32 = value;
            }
        }
        /// <summary>
        /// Still copied, compared and hashed, so changing it still makes two pools unequal.
        /// </summary>
        public double Price_Obsolete { get; set; }
        /// <summary>
        /// Gets or sets the Min Amount in ml.
        /// </summary>
        public int MinAmountMl { get; set; }
        /// <summary>
        /// Gets or sets if the prefill is allowed.
        /// </summary>
        public bool PreDrawAllowed { get; set; }
        /// <summary>
        /// Gets or sets the Draw Pause in (dreissigstel) seconds
        /// </summary>
        public int DrawPauseSeconds { get; set; }
        /// <summary>
        /// Gets or sets the Draw Break in (dreissigstel) seconds
        /// </summary>
        public int DrawBreakSeconds { get; set; }
        /// <summary>
        /// Gets or sets the SinglePortionDelay in 1 / 1000 seconds
        /// </summary>
        public int SinglePortionDelayMs { get; set; }
        /// <summary>
        /// Gets or sets the Over Tolerance in pulses of the flow counter.
        /// </summary>
        public int OverToleranceMl { get; set; }
        /// <summary>
        /// Gets or sets the Over Tolerance Max in pulses of the flow counter.
        /// </summary>
        public int OverToleranceMaxMl { get; set; }
        /// <summary>
        /// Gets or sets the Over Tolerance Range in percent.
        /// </summary>
        public int OverToleranceRangePercent { get; set; }
        /// <summary>
        /// Gets or sets the Low Tolerance in percent.
        /// </summary>
        public int LowTolerancePercent { get; set; }
        /// <summary>
        /// Gets or sets the Minus Credit Delete time in minutes.
        /// </summary>
        public int MinusCreditDeleteMinutes { get; set; }
        /// <summary>
        /// Gets or sets the pool settle time in minutes.
        /// </summary>
        public int PoolSettleMinutes { get; set; }
        /// <summary>
        /// Gets or sets the pool debit conversion time in minutes.
        /// </summary>
        public int PoolDebitConversionMinutes { get; set; }
        /// <summary>
        /// Gets or sets if the global settings are used or the specific settings.
        /// </summary>
        public bool UseGlobalSettings { get; set; }
        /// <summary>
        /// Gets or sets if draws from this pool by crew members are allowed.
        /// </summary>
        public bool StaffAllowed { get; set; }
        /// <summary>
        /// Gets or sets if draws from this pool for breakfast are allowed.
        /// </summary>
        public bool BreakfastAllowed { get; set; }
        /// <summary>
        /// Gets or sets the AmountPercent in percent.
        /// </summary>
        public int OutputPercentage { get; set; }
        /// <summary>
        /// Gets the DisplayLock of this tap pool.
        /// </summary>
        public LockDisplayLock? LockDisplayLock { get; private set; }
        /// <summary>
        /// Gets or sets the DrinkArticle of this tap pool.
        /// </summary>
        public DrinkArticle? DrinkArticle { get; set; }
        /// <summary>
        /// Gets the Billable of this tap pool.
        /// </summary>
        public Key? BillableKey { get; private set; }
        /// <summary>
        /// Gets or sets the tap pool flags as int in packed representation.
        /// </summary>
        public int ModeFlags
        {
            // The packed value fits in 10 bits, so the cast to int does not lose data.
            get => (int)modeBitField.ToUInt64();

            // Replaces all flags at once. Bits outside the mapped fields are not kept by the bit
            // field.
            set => modeBitField = ((ulong)value).CreateBitField<ModeBitField>();
        }
        public TapPoolModeEnum Mode
        {
            // Only values 0–3 fit in the 2-bit field.
            get => (TapPoolModeEnum)(int)modeBitField.Mode;

            set => modeBitField.Mode = (int)value;
        }
        public bool SecurityStop
        {
            get => (bool)modeBitField.SecurityStop;

            set => modeBitField.SecurityStop = value;
        }
        public bool EnableImmediately
        {
            get => (bool)modeBitField.EnableImmediately;

            set => modeBitField.EnableImmediately = value;
        }
        public string DisplayMember
        {
            get
            {
                if (DrinkArticle != null)
                    return DrinkArticle.Name;
                else
                    return "UNKNOWN " + Ausgabetexte.TapPool;
            }
        }
        /// <summary>
        /// Gets or sets the name of the tap pool.
        /// </summary>
        public string Name
        {
            get
            {
                if (DrinkArticle != null)
                    return DrinkArticle.Name;
                else
                    return "UNKNOWN " + Ausgabetexte.TapPool;
            }

            set
            {
                // Setting the name writes to the shared drink article. Without an article this
                // throws instead of silently dropping the name.
                if (DrinkArticle != null)
                    DrinkArticle.Name = value;
                else
                    throw new Exception("TapPool has no DrinkArticle!");
            }
        }
        #endregion

        #region constructors
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public TapPool()
        {
            // -32768 is short.MinValue and serves as the "no module" sentinel. The first key part
            // is first set to the module number and then overwritten by the Id setter.
            ModuleNr = -32768;
            DBKey.Key1.KeyInt32 = ModuleNr;
            Id = int.MinValue;

            // Default values for new pools. SecurityStop is on by default and the output is at 100
            // %.
            SecurityStop = true;
            Price_Obsolete = 0.0d;
            LowTolerancePercent = 10;
            MinusCreditDeleteMinutes = Mux.MuxMinusCreditDelete.TapPoolDefault;
            PoolSettleMinutes = 0;
            PoolDebitConversionMinutes = 3;
            UseGlobalSettings = true;
            StaffAllowed = false;
            BreakfastAllowed = false;
            OutputPercentage = 100;
        }

        public TapPool(short moduleNr)
        {
            ModuleNr = moduleNr;
            // This write to the first key part is overwritten by the next line, because the Id
            // setter writes the same key part.
            DBKey.Key1.KeyInt32 = ModuleNr;
            Id = int.MinValue;

            SecurityStop = true;
            Price_Obsolete = 0.0d;
            LowTolerancePercent = 10;
            MinusCreditDeleteMinutes = Mux.MuxMinusCreditDelete.TapPoolDefault;
            PoolSettleMinutes = 0;
            PoolDebitConversionMinutes = 3;
            UseGlobalSettings = true;
            StaffAllowed = false;
            BreakfastAllowed = false;
            OutputPercentage = 100;
        }

        public TapPool(short moduleNr, int id)
        {
            ModuleNr = moduleNr;
            DBKey.Key1.KeyInt32 = moduleNr;
            Id = id;

            SecurityStop = true;
            Price_Obsolete = 0.0d;
            LowTolerancePercent = 10;

            DrawPauseSeconds = 0;
            MinusCreditDeleteMinutes = Mux.MuxMinusCreditDelete.TapPoolDefault;
            PoolSettleMinutes = 0;
            PoolDebitConversionMinutes = 3;
            UseGlobalSettings = true;
            StaffAllowed = false;
            BreakfastAllowed = false;
            OutputPercentage = 100;
        }

        public TapPool(DBKey dBKey)
        {
            // Unlike the other constructors, this one sets no defaults. Everything except the key
            // stays at the language default (zero or false, SecurityStop off).
            ModuleNr = dBKey.ModuleNr;
            Id = dBKey.Key1.KeyInt32;
        }

        /// <summary>
        /// Clones a TapPool.
        /// </summary>
        /// <param name="item">The object to clone</param>
        /// <returns>A new object with the same value.</returns>
        public static TapPool Clone(TapPool item)
        {
            if(item == null)
                return null;

            // Unlike TapLayout.Clone, the referenced display lock, drink article and billable key
            // are cloned here. Editing the clone's article name does not change the original.
            TapPool tapPool = new TapPool(item.ModuleNr, item.Id);
            tapPool.Update(item);
            tapPool.LockDisplayLock = LockDisplayLock.Clone(item.LockDisplayLock);
            tapPool.DrinkArticle = DrinkArticle.Clone(item.DrinkArticle);
            tapPool.BillableKey = Key.Clone(item.BillableKey);

            return tapPool;
        }
        #endregion

        #region IEquatable

        /// <summary>
        /// object.Equals override using IEquatable implementation.
        /// </summary>
        /// <param name="obj">The other object.</param>
        /// <returns>true if the objects are equal, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as TapPool);
        }

        /// <summary>
        /// IEquatable implementation.
        /// </summary>
        /// <param name="other">The other object.</param>
        /// <returns>true if the objects are equal, otherwise false.</returns>
        public bool Equals(TapPool other)
        {
            // References are compared by database key only. EqualsDeep compares the referenced
            // objects fully.
            return other != null &&
                   ModuleNr == other.ModuleNr &&
                   Id == other.Id &&
                   Mode == other.Mode &&
                   SecurityStop == other.SecurityStop &&
                   EnableImmediately == other.EnableImmediately &&
                   Price_Obsolete == other.Price_Obsolete &&
                   MinAmountMl == other.MinAmountMl &&
                   PreDrawAllowed == other.PreDrawAllowed &&
                   DrawPauseSeconds == other.DrawPauseSeconds &&
                   DrawBreakSeconds == other.DrawBreakSeconds &&
                   SinglePortionDelayMs == other.SinglePortionDelayMs &&
                   OverToleranceMl == other.OverToleranceMl &&
                   OverToleranceMaxMl == other.OverToleranceMaxMl &&
                   OverToleranceRangePercent == other.OverToleranceRangePercent &&
                   LowTolerancePercent == other.LowTolerancePercent &&
                   MinusCreditDeleteMinutes == other.MinusCreditDeleteMinutes &&
                   OutputPercentage == other.OutputPercentage &&
                   PoolSettleMinutes == other.PoolSettleMinutes &&
                   PoolDebitConversionMinutes == other.PoolDebitConversionMinutes &&
                   UseGlobalSettings == other.UseGlobalSettings &&
                   StaffAllowed == other.StaffAllowed &&
                   BreakfastAllowed == other.BreakfastAllowed &&
                   DBUtilities.DBKeyEquals(DrinkArticle, other.DrinkArticle) &&
                   DBUtilities.DBKeyEquals(LockDisplayLock, other.LockDisplayLock) &&
                   DBUtilities.DBKeyEquals(BillableKey, other.BillableKey);
        }

        /// <summary>
        /// Deep equality comparison.
        /// </summary>
        /// <param name="other">The other object.</param>
        /// <returns>true if the objects are equal, otherwise false.</returns>
        public bool EqualsDeep(TapPool other)
        {
            return other != null &&
                   ModuleNr == other.ModuleNr &&
                   Id == other.Id &&
                   Mode == other.Mode &&
                   SecurityStop == other.SecurityStop &&
                   EnableImmediately == other.EnableImmediately &&
                   Price_Obsolete == other.Price_Obsolete &&
                   MinAmountMl == other.MinAmountMl &&
                   PreDrawAllowed == other.PreDrawAllowed &&
                   DrawPauseSeconds == other.DrawPauseSeconds &&
                   DrawBreakSeconds == other.DrawBreakSeconds &&
                   SinglePortionDelayMs == other.SinglePortionDelayMs &&
                   OverToleranceMl == other.OverToleranceMl &&
                   OverToleranceMaxMl == other.OverToleranceMaxMl &&
                   OverToleranceRangePercent == other.OverToleranceRangePercent &&
                   LowTolerancePercent == other.LowTolerancePercent &&
                   MinusCreditDeleteMinutes == other.MinusCreditDeleteMinutes &&
                   OutputPercentage == other.OutputPercentage &&
                   PoolSettleMinutes == other.PoolSettleMinutes &&
                   PoolDebitConversionMinutes == other.PoolDebitConversionMinutes &&
                   UseGlobalSettings == other.UseGlobalSettings &&
                   BreakfastAllowed == other.BreakfastAllowed &&
                   StaffAllowed == other.StaffAllowed &&
                   EqualityComparer<DrinkArticle>.Default
                        .Equals(DrinkArticle, other.DrinkArticle) &&
                   EqualityComparer<LockDisplayLock>.Default
                        .Equals(LockDisplayLock, other.LockDisplayLock) &&
                   EqualityComparer<Key>.Default
                        .Equals(BillableKey, other.BillableKey);
        }

        /// <summary>
        /// object.GetHashCode override.
        /// </summary>
        /// <returns>Returns the hash code value for this object.</returns>
        public override int GetHashCode()
        {
            int hashCode = 506663022;
            hashCode = hashCode * -1521134295 + ModuleNr.GetHashCode();
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + Mode.GetHashCode();
            hashCode = hashCode * -1521134295 + SecurityStop.GetHashCode();
            hashCode = hashCode * -1521134295 + EnableImmediately.GetHashCode();
            hashCode = hashCode * -1521134295 + Price_Obsolete.GetHashCode();
            hashCode = hashCode * -1521134295 + MinAmountMl.GetHashCode();
            hashCode = hashCode * -1521134295 + PreDrawAllowed.GetHashCode();
            hashCode = hashCode * -1521134295 + DrawPauseSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + DrawBreakSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + SinglePortionDelayMs.GetHashCode();
            hashCode = hashCode * -1521134295 + OverToleranceMl.GetHashCode();
            hashCode = hashCode * -1521134295 + OverToleranceMaxMl.GetHashCode();
            hashCode = hashCode * -1521134295 + OverToleranceRangePercent.GetHashCode();
            hashCode = hashCode * -1521134295 + LowTolerancePercent.GetHashCode();
            hashCode = hashCode * -1521134295 + MinusCreditDeleteMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + OutputPercentage.GetHashCode();
            hashCode = hashCode * -1521134295 + PoolSettleMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + PoolDebitConversionMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + UseGlobalSettings.GetHashCode();
            hashCode = hashCode * -1521134295 + StaffAllowed.GetHashCode();
            hashCode = hashCode * -1521134295 + BreakfastAllowed.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(BillableKey);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(DrinkArticle);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(LockDisplayLock);
            return hashCode;
        }
        #endregion
        internal void Update(TapPool tapPool)
        {
            // Mode is set before the two flags. Each one writes only its own bits of the packed
            // field, so the order does not matter.
            Mode = tapPool.Mode;
            SecurityStop = tapPool.SecurityStop;
            EnableImmediately = tapPool.EnableImmediately;
            Price_Obsolete = tapPool.Price_Obsolete;
            MinAmountMl = tapPool.MinAmountMl;
            PreDrawAllowed = tapPool.PreDrawAllowed;
            DrawPauseSeconds = tapPool.DrawPauseSeconds;
            DrawBreakSeconds = tapPool.DrawBreakSeconds;
            SinglePortionDelayMs = tapPool.SinglePortionDelayMs;
            OverToleranceMl = tapPool.OverToleranceMl;
            OverToleranceMaxMl = tapPool.OverToleranceMaxMl;
            OverToleranceRangePercent = tapPool.OverToleranceRangePercent;
            LowTolerancePercent = tapPool.LowTolerancePercent;
            MinusCreditDeleteMinutes = tapPool.MinusCreditDeleteMinutes;
            OutputPercentage = tapPool.OutputPercentage;
            PoolSettleMinutes = tapPool.PoolSettleMinutes;
            PoolDebitConversionMinutes = tapPool.PoolDebitConversionMinutes;
            UseGlobalSettings = tapPool.UseGlobalSettings;
            StaffAllowed = tapPool.StaffAllowed;
            BreakfastAllowed = tapPool.BreakfastAllowed;
        }

        /// <summary>
        /// Builds a new lock object, which replaces any earlier one. The lock passed in is not
        /// shared.
        /// </summary>
        internal void SetLockDisplayLock(short moduleNr, LockTypeEnum type, int index)
        {
            LockDisplayLock = new LockDisplayLock(moduleNr, type, index);
        }

        internal void SetLockDisplayLock(LockDisplayLock lockDisplayLock)
        {
            LockDisplayLock = lockDisplayLock;
        }

        internal void SetLockDisplayLock(Lock argLock)
        {
            LockDisplayLock = new LockDisplayLock(argLock);
        }

        internal void SetDrinkArticle(DrinkArticle drinkArticle)
        {
            DrinkArticle = drinkArticle;
        }

        internal void SetBillableKey(Key? billableKey)
        {
            BillableKey = billableKey;
        }

        internal override string GetTechnicalDescription()
        {
            return "TapPool " + DisplayMember;
        }

        internal override string GetTopInfo()
        {
            if (DrinkArticle != null)
                return DrinkArticle.Name;
            else
                return "???";
        }
    }
}
