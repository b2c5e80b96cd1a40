/*
 * Models one step of a mix sequence for a module: the step's tap layout and key references, its
 * order number and type, and its amounts, ratio, pump power, pause and foam timing. Instances are
 * built with a module number, filled through the internal setters and Update, and copied with
 * Clone, which gives the copy its own layout and key. There are two equality views. Equals and
 * GetHashCode compare layout and key only by database key, while EqualsDeep uses their full
 * equality. PauseMs and PumpPowerPercent use int.MinValue as a no-value marker, which
 * GetPauseSeconds and GetEffectivePumpPowerPercent check for.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable()]
    public class MixSequence : SmartProduct, IEquatable<MixSequence>
    {
        /// <summary>
        /// Backing field for Id. The Id setter also writes the value into the inherited database
        /// key, so the two match only when Id is set through the property.
        /// </summary>
        private int _id;

        public int Id
        {
            get { return _id; }
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }
        public TapLayout TapLayout
        {
            get;
            private set;
        }

        public Key Key
        {
            get;
            private set;
        }

        public int SequenceNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// Set directly or derived from a tap layout type, and used by DisplayMemberOutput to pick
        /// the text it shows.
        /// </summary>
        public MixSequenceTypeEnum Type { get; private set; }


        public int StepAmountMl { get; set; }

        public int RinseAmountMl { get; set; }

        public double AdditionRatio { get; set; }


        public int ValvePulsingAmountMl { get; set; }

        public int PumpPowerPercent { get; set; }

        public int PauseMs { get; set; }

        public int FoamIntervalMs { get; set; }


        /// <summary>
        /// Shows the valve's own display text. If a link in the chain is missing, it shows a
        /// message naming the first gap, checking TapLayout, then Key, then Valve in that order.
        /// The property is computed, so it is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public string DisplayMember
        {
            get
            {
                if (TapLayout == null)
                {
                    return "Missing TapLayout in MixSequence " + GetTechnicalDescription();
                }
                else if (Key == null)
                {
                    return "Missing Key in MixSequence " + GetTechnicalDescription();
                }
                else if (TapLayout.Valve == null)
                {
                    return "Missing Valve " + GetTechnicalDescription();
                }
                return TapLayout.Valve.DisplayMember;
            }
        }

        [JsonIgnore]
        public string DisplayMemberOutput
        {

            get
            {
                // For an admixture step with AdditionRatio 2.5 this gives "2.5 : 1", though
                // double.ToString follows the current culture, so the separator may differ. A
                // main-product step with 300 ml gives "300". Any other type gives "T:" followed by
                // the enum name and the amount.
                if (Type == MixSequenceTypeEnum.PAUSE)
                {
                    return "";
                }
                else if (Type == MixSequenceTypeEnum.ADMIXTURE_NOT_LIMITED)
                {
                    return AdditionRatio.ToString() + " : 1";
                }
                else if (Type == MixSequenceTypeEnum.ADMIXTURE_LIMITED)
                {
                    return AdditionRatio.ToString() + " : 1";
                }
                else if (Type == MixSequenceTypeEnum.MAIN_PRODUCT)
                {
                    return StepAmountMl.ToString();
                }
                else
                {
                    return "T:" + Type.ToString() + " " + StepAmountMl.ToString();
                }
            }
        }


        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public MixSequence()
        {
        }

        /// <summary>
        /// Sets only the module number. Id, TapLayout and Key stay unset until Clone, Update or the
        /// internal setters fill them.
        /// </summary>
        public MixSequence(short moduleNr)
        {
            this.ModuleNr = moduleNr;
            this.SequenceNumber = -1; // nur ein initialwert
        }

        /// <summary>
        /// Returns null for null input. Update runs first and copies the values and the Key
        /// reference. Id is set afterwards because Update does not copy it, and setting it also
        /// fills the clone's database key. Finally TapLayout and Key are replaced by their own
        /// clones, so the copy shares neither reference with the original.
        /// </summary>
        public static MixSequence Clone(MixSequence item)
        {
            if (item == null) { return null; }
            var clone = new MixSequence(item.ModuleNr);
            clone.Update(item);
            clone.Id = item.Id;
            clone.TapLayout = TapLayout.Clone(item.TapLayout);
            clone.Key = Key.Clone(item.Key);
            return clone;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MixSequence);
        }

        /// <summary>
        /// TapLayout and Key count as equal when their database keys match, even if their other
        /// contents differ. ModuleNr is not compared.
        /// </summary>
        public bool Equals(MixSequence other)
        {
            return other != null &&
                   Id == other.Id &&
                   DBUtilities.DBKeyEquals(TapLayout, other.TapLayout) &&
                   DBUtilities.DBKeyEquals(Key, other.Key) &&
                   SequenceNumber == other.SequenceNumber &&
                   Type == other.Type &&
                   StepAmountMl == other.StepAmountMl &&
                   RinseAmountMl == other.RinseAmountMl &&
                   AdditionRatio == other.AdditionRatio &&
                   ValvePulsingAmountMl == other.ValvePulsingAmountMl &&
                   PumpPowerPercent == other.PumpPowerPercent &&
                   PauseMs == other.PauseMs &&
                   FoamIntervalMs == other.FoamIntervalMs;
        }

        /// <summary>
        /// Like Equals, but TapLayout and Key are compared with their own Equals through the
        /// default comparer, so a change inside either referenced object makes the result false.
        /// </summary>
        public bool EqualsDeep(MixSequence other)
        {
            return other != null &&
                   Id == other.Id &&
                   EqualityComparer<TapLayout>.Default.Equals(TapLayout, other.TapLayout) &&
                   EqualityComparer<Key>.Default.Equals(Key, other.Key) &&
                   SequenceNumber == other.SequenceNumber &&
                   Type == other.Type &&
                   StepAmountMl == other.StepAmountMl &&
                   RinseAmountMl == other.RinseAmountMl &&
                   AdditionRatio == other.AdditionRatio &&
                   ValvePulsingAmountMl == other.ValvePulsingAmountMl &&
                   PumpPowerPercent == other.PumpPowerPercent &&
                   PauseMs == other.PauseMs &&
                   FoamIntervalMs == other.FoamIntervalMs;
        }

        /// <summary>
        /// Hashes the same fields as Equals, with TapLayout and Key hashed by database key, so
        /// objects that are equal under Equals get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 263402511;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(TapLayout);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(Key);
            hashCode = hashCode * -1521134295 + SequenceNumber.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + StepAmountMl.GetHashCode();
            hashCode = hashCode * -1521134295 + RinseAmountMl.GetHashCode();
            hashCode = hashCode * -1521134295 + AdditionRatio.GetHashCode();
            hashCode = hashCode * -1521134295 + ValvePulsingAmountMl.GetHashCode();
            hashCode = hashCode * -1521134295 + PumpPowerPercent.GetHashCode();
            hashCode = hashCode * -1521134295 + PauseMs.GetHashCode();
            hashCode = hashCode * -1521134295 + FoamIntervalMs.GetHashCode();
            return hashCode;
        }


        /// <summary>
        /// Copies every value except Id, TapLayout and ModuleNr. Key is taken by reference, so both
        /// objects share one Key until one of them replaces it.
        /// </summary>
        internal void Update(MixSequence mixSequences)
        {
            Key = mixSequences.Key;
            SetSequenceNumber(mixSequences.SequenceNumber);
            Type = mixSequences.Type;
            StepAmountMl = mixSequences.StepAmountMl;
            RinseAmountMl = mixSequences.RinseAmountMl;
            AdditionRatio = mixSequences.AdditionRatio;
            ValvePulsingAmountMl = mixSequences.ValvePulsingAmountMl;
            PumpPowerPercent = mixSequences.PumpPowerPercent;
            PauseMs = mixSequences.PauseMs;
            FoamIntervalMs = mixSequences.FoamIntervalMs;
        }

        internal void SetTapLayout(TapLayout tapLayout)
        {
            TapLayout = tapLayout;
        }

        internal void SetKey(Key key)
        {
            Key = key;
        }

        internal void SetSequenceNumber(int number)
        {
            SequenceNumber = number;
        }

        /// <summary>
        /// A PauseMs of int.MinValue means no pause and gives 0. Otherwise the value is divided by
        /// 1000, so 1500 ms gives 1.5 s.
        /// </summary>
        internal double GetPauseSeconds()
        {
            if (PauseMs != int.MinValue)
            {
                return PauseMs / 1000.0;
            }
            return 0;
        }

        internal void SetPauseSeconds(double seconds)
        {
            PauseMs = PauseSecondsToMs(seconds);
        }

        /// <summary>
        /// Converts with Convert.ToInt32, which rounds to the nearest whole millisecond, so 2.5 s
        /// gives 2500 ms. A result outside the int range throws OverflowException.
        /// </summary>
        internal static int PauseSecondsToMs(double seconds)
        {
            return Convert.ToInt32( seconds * 1000.0 );
        }

        public Valve GetValve()
        {
            if (TapLayout != null)
            {
                return TapLayout.Valve;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Three cases apply in order. No valve gives int.MinValue. An own PumpPowerPercent other
        /// than int.MinValue wins. Otherwise the valve default is used, so PumpPowerPercent
        /// int.MinValue with a valve default of 80 gives 80.
        /// </summary>
        internal int GetEffectivePumpPowerPercent()
        {
            Valve valve = GetValve();
            if (valve == null)
            {
                return int.MinValue;
            }
            if (PumpPowerPercent != int.MinValue)
            {
                return PumpPowerPercent;
            }
            return valve.DefaultPowerPercent;
        }

        /// <summary>
        /// Returns the valve default regardless of the step's own value, or int.MinValue when there
        /// is no tap layout or no valve.
        /// </summary>
        internal int GetDefaultPumpPowerPercent()
        {
            Valve valve = GetValve();
            if (valve != null)
            {
                return valve.DefaultPowerPercent;
            }
            return int.MinValue;
        }

        override internal string GetTechnicalDescription()
        {
            return "MixSequence " + Id;
        }

        internal void SetMixSequenceType(MixSequenceTypeEnum mixSequenceTypeEnum)
        {
            Type = mixSequenceTypeEnum;
        }

        /// <summary>
        /// Passes the layout type and the current Type to MuxMixSequence.GetTypeFromTapLayoutType
        /// and stores what it returns.
        /// </summary>
        internal void SetMixSequenceType(TapLayoutTypeEnum tapLayoutTypeEnum)
        {
            Type = MuxMixSequence.GetTypeFromTapLayoutType(tapLayoutTypeEnum, Type);
        }
    }

    /// <summary>
    /// Equality comparer for collections that defers to MixSequence.Equals and GetHashCode. A null
    /// on either side counts as unequal, and two nulls do as well.
    /// </summary>
    internal class MixSequenceComparer : IEqualityComparer<MixSequence>
    {
        public bool Equals(MixSequence x, MixSequence y)
        {
            if (x == null || y == null) return false;
            return x.Equals(y);
        }

        public int GetHashCode(MixSequence obj)
        {
            return obj.GetHashCode();
        }
    }
}
