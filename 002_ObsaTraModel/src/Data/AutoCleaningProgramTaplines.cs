/*
 * Holds the per-tap-line cleaning settings that link one auto cleaning program to one tap layout.
 * Most of the members are integer settings, and one derived value turns the layout volume and the
 * lye settings into a maximum lye amount in liters. The two links change only through the internal
 * setters, Clone or Update. Update copies the links and every setting but never ModuleNr or Id, so
 * Clone passes those to the constructor first. Equals and GetHashCode compare the linked objects
 * by database key through DBUtilities, not by reference, and they cover the same fields in the
 * same order.
 */
using System;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class
        AutoCleaningProgramTaplines : SmartProduct, IEquatable<AutoCleaningProgramTaplines>
    {
        private int _id;

        /// <summary>
        /// The setter also writes the value into the first element of the inherited database key,
        /// so the key and Id never drift apart.
        /// </summary>
        public int Id { get { return _id; } set { _id = value; _dBKey.Key1.KeyInt32 = value; } }

        /// <summary>
        /// Both links start null and can be changed only by SetAutoCleaningProgram, SetTapLayout,
        /// Clone or Update.
        /// </summary>
        public AutoCleaningProgram AutoCleaningProgram { get; private set; } = null;

        public TapLayout TapLayout { get; private set; } = null;

        public int WaterPreFlushMultiplicator10 { get; set; }
        public int LyePreFlushMultiplicator10 { get; set; }
        public int LyePushingAmountMl { get; set; }
        public int LyePushingPauseSeconds { get; set; }
        public int LyePushingMaxRepeat { get; set; }
        public int LyeCleaningTimeSeconds { get; set; }
        public int FlushMultiplicator10 { get; set; }
        public int Co2CleaningMultiplicator10 { get; set; }
        public int DisinfectPreFlushMultiplicator10 { get; set; }
        public int DisinfectPushingAmountMl { get; set; }
        public int DisinfectPushingPauseSeconds { get; set; }
        public int DisinfectPushingMaxRepeat { get; set; }
        public int DisinfectCleaningTimeSeconds { get; set; }
        public int RinseMultiplicator10 { get; set; }
        public int VentValveOpenTimeSeconds10 { get; set; }

        /// <summary>
        /// Yields 0.0 while no tap layout is linked, and then MaxLyeAmountLiter keeps only its
        /// pushing term.
        /// </summary>
        public double VolumeLiter => TapLayout?.VolumeLiter ?? 0.0;

        /// <summary>
        /// The pre-flush factor is held in tenths. Example: volume 2.0 l,
        /// LyePreFlushMultiplicator10 15, 200 ml pushed up to 5 times gives 2.0 * 1.5 + 1000 / 1000
        /// = 4.0 l.
        /// </summary>
        public double MaxLyeAmountLiter =>
            VolumeLiter * (LyePreFlushMultiplicator10 / (double)10) +
            ((double)LyePushingAmountMl * LyePushingMaxRepeat) / (double)1000;

        /// <summary>
        /// Leaves ModuleNr, Id and both links at their defaults; the Obsolete mark keeps ordinary
        /// code on the other constructors.
        /// </summary>
        [System.Obsolete("Nur für JSON-Deserialisierung verwenden")]
        public AutoCleaningProgramTaplines()
        {
        }

        public AutoCleaningProgramTaplines(short moduleNr)
        {
            this.ModuleNr = moduleNr;
            // Int32.MinValue is the value this class uses for "none"; GetTechnicalDescription
            // shows the same value for a missing program.
            this.Id = Int32.MinValue;
        }

        public AutoCleaningProgramTaplines(short moduleNr, int id)
        {
            this.ModuleNr = moduleNr;
            this.Id = id;
        }


        internal void SetTapLayout(TapLayout tapLayout)
        {
            this.TapLayout = tapLayout;
        }

        internal void SetAutoCleaningProgram(AutoCleaningProgram program)
        {
            this.AutoCleaningProgram = program;
        }



        /// <summary>
        /// Returns "?" when either the tap layout or its valve is missing, so callers always get a
        /// string.
        /// </summary>
        internal string GetValveAddress()
        {
            if (this.TapLayout == null)
            {
                return "?";
            }

            if (this.TapLayout.Valve == null)
            {
                return "?";
            }

            return this.TapLayout.Valve.GetAddress();
        }

        /// <summary>
        /// Module number and valve address joined by a colon, for example "3:" plus the address.
        /// Every item in module 3 without a valve gets the same key, "3:?".
        /// </summary>
        internal string GetModuleValveKey()
        {
            return ModuleNr.ToString() + ":" + GetValveAddress();
        }


        /// <summary>
        /// A shallow copy: the clone shares the source's program and tap layout objects, and Update
        /// then copies the settings (it sets the links again too).
        /// </summary>
        public static AutoCleaningProgramTaplines Clone(AutoCleaningProgramTaplines item)
        {
            if (item is null) return null;
            AutoCleaningProgramTaplines result =
                new AutoCleaningProgramTaplines(item.ModuleNr, item.Id)
                {
                    AutoCleaningProgram = item.AutoCleaningProgram,
                    TapLayout = item.TapLayout,
                };
            result.Update(item);
            return result;
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as AutoCleaningProgramTaplines);
        }

        /// <summary>
        /// Id and ModuleNr take part, so two items with equal settings but different ids are not
        /// equal.
        /// </summary>
        public bool Equals(AutoCleaningProgramTaplines other)
        {
            return other != null &&
                   ModuleNr == other.ModuleNr &&
                   Id == other.Id &&
                   DBUtilities.DBKeyEquals(this.AutoCleaningProgram, other.AutoCleaningProgram) &&
                   DBUtilities.DBKeyEquals(this.TapLayout, other.TapLayout) &&
                   WaterPreFlushMultiplicator10 == other.WaterPreFlushMultiplicator10 &&
                   LyePreFlushMultiplicator10 == other.LyePreFlushMultiplicator10 &&
                   LyePushingAmountMl == other.LyePushingAmountMl &&
                   LyePushingPauseSeconds == other.LyePushingPauseSeconds &&
                   LyePushingMaxRepeat == other.LyePushingMaxRepeat &&
                   LyeCleaningTimeSeconds == other.LyeCleaningTimeSeconds &&
                   FlushMultiplicator10 == other.FlushMultiplicator10 &&
                   Co2CleaningMultiplicator10 == other.Co2CleaningMultiplicator10 &&
                   DisinfectPreFlushMultiplicator10 == other.DisinfectPreFlushMultiplicator10 &&
                   DisinfectPushingAmountMl == other.DisinfectPushingAmountMl &&
                   DisinfectPushingPauseSeconds == other.DisinfectPushingPauseSeconds &&
                   DisinfectPushingMaxRepeat == other.DisinfectPushingMaxRepeat &&
                   DisinfectCleaningTimeSeconds == other.DisinfectCleaningTimeSeconds &&
                   RinseMultiplicator10 == other.RinseMultiplicator10 &&
                   VentValveOpenTimeSeconds10 == other.VentValveOpenTimeSeconds10;
        }

        /// <summary>
        /// Any field added to Equals must be added here too. The unchecked block lets the repeated
        /// multiplication wrap around on overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = -1521134295 * -1521134295 + ModuleNr.GetHashCode();
                hashCode = hashCode * -1521134295 + Id.GetHashCode();
                hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.AutoCleaningProgram);
                hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.TapLayout);
                hashCode = hashCode * -1521134295 + WaterPreFlushMultiplicator10.GetHashCode();
                hashCode = hashCode * -1521134295 + LyePreFlushMultiplicator10.GetHashCode();
                hashCode = hashCode * -1521134295 + LyePushingAmountMl.GetHashCode();
                hashCode = hashCode * -1521134295 + LyePushingPauseSeconds.GetHashCode();
                hashCode = hashCode * -1521134295 + LyePushingMaxRepeat.GetHashCode();
                hashCode = hashCode * -1521134295 + LyeCleaningTimeSeconds.GetHashCode();
                hashCode = hashCode * -1521134295 + FlushMultiplicator10.GetHashCode();
                hashCode = hashCode * -1521134295 + Co2CleaningMultiplicator10.GetHashCode();
                hashCode = hashCode * -1521134295 + DisinfectPreFlushMultiplicator10.GetHashCode();
                hashCode = hashCode * -1521134295 + DisinfectPushingAmountMl.GetHashCode();
                hashCode = hashCode * -1521134295 + DisinfectPushingPauseSeconds.GetHashCode();
                hashCode = hashCode * -1521134295 + DisinfectPushingMaxRepeat.GetHashCode();
                hashCode = hashCode * -1521134295 + DisinfectCleaningTimeSeconds.GetHashCode();
                hashCode = hashCode * -1521134295 + RinseMultiplicator10.GetHashCode();
                hashCode = hashCode * -1521134295 + VentValveOpenTimeSeconds10.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Copies both links and all fifteen settings; ModuleNr and Id stay as they are. A null
        /// argument throws NullReferenceException at the first line.
        /// </summary>
        internal void Update(AutoCleaningProgramTaplines other)
        {
            this.AutoCleaningProgram = other.AutoCleaningProgram;
            this.TapLayout = other.TapLayout;

            WaterPreFlushMultiplicator10 = other.WaterPreFlushMultiplicator10;
            LyePreFlushMultiplicator10 = other.LyePreFlushMultiplicator10;
            LyePushingAmountMl = other.LyePushingAmountMl;
            LyePushingPauseSeconds = other.LyePushingPauseSeconds;
            LyePushingMaxRepeat = other.LyePushingMaxRepeat;
            LyeCleaningTimeSeconds = other.LyeCleaningTimeSeconds;
            FlushMultiplicator10 = other.FlushMultiplicator10;
            Co2CleaningMultiplicator10 = other.Co2CleaningMultiplicator10;
            DisinfectPreFlushMultiplicator10 = other.DisinfectPreFlushMultiplicator10;
            DisinfectPushingAmountMl = other.DisinfectPushingAmountMl;
            DisinfectPushingPauseSeconds = other.DisinfectPushingPauseSeconds;
            DisinfectPushingMaxRepeat = other.DisinfectPushingMaxRepeat;
            DisinfectCleaningTimeSeconds = other.DisinfectCleaningTimeSeconds;
            RinseMultiplicator10 = other.RinseMultiplicator10;
            VentValveOpenTimeSeconds10 = other.VentValveOpenTimeSeconds10;
        }

        internal override string GetTechnicalDescription()
        {
            // Falls back to Int32.MinValue when no program is linked.
            int idCAP = this.AutoCleaningProgram?.Id ?? Int32.MinValue;
            return $"AutoCleaningProgramTaplines ID {this.Id} (Program {idCAP})";
        }

        internal override string GetTopInfo()
        {
            // Empty string when no tap layout is linked.
            return this.TapLayout?.DisplayMember ?? string.Empty;
        }
    }
}
