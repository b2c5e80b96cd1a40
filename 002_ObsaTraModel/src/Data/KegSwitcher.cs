/*
 * KegSwitcher holds the settings of one module reached by a CAN address, along with that module's
 * ModuleNr, Id, CanNode, Number and domain state. Both usable constructors fill every setting
 * through InitDefaults and then attach a new ModuleDomainState. Clone builds a fresh instance and
 * then overlays the source's CanNode, domain state, Number and settings. Equals and GetHashCode
 * cover the same identity fields and every setting, so they agree with each other.
 * KeyChangedEventArgs turns a change-type string into one boolean flag per known operation.
 */
using System;
using ObsaTra.Model.Domain;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class KegSwitcher : SmartCanAddress, IEquatable<KegSwitcher>
    {
        /// <summary>
        /// Backing store for Id, kept separate so the setter can also update the inherited key.
        /// </summary>
        private int _id;

        public int Id
        {
            get { return _id; }
            // The Id is mirrored into the first element of the inherited _dBKey on every
            // assignment; writing _id directly would leave that key holding the old value.
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }

        // Feed Config
        public int FeedLines { get; set; }

        // Primary Controls
        public int MaxAllowedActiveKegs { get; set; }
        public int PressureSensorSwitchingThreshold { get; set; }

        // Pressure Build-up
        public int PressureBuildUpMaxWaitTimeSeconds10 { get; set; }
        public int WaitAfterEmptySeconds10 { get; set; }

        // Keg Venting
        public int MaxVentAttempts { get; set; }
        public int MaxVentTimeSeconds10 { get; set; }
        public int VentAttemptPauseSeconds10 { get; set; }
        public int VentTimeReductionSecondsPerHour { get; set; }
        public int AutomaticPostVents { get; set; }
        public int PostVentTimeSeconds10 { get; set; }
        public int PostVentPauseSeconds10 { get; set; }

        // Water Flush
        public int WaterRinseDurationSeconds { get; set; }
        public int WaterRinseWaitTimeSeconds { get; set; }
        public int AdditionalValvesFunction { get; set; }

        // Parameter Configuration
        public int KegLineLengthMm { get; set; }
        public int KegLineDiameterMm10 { get; set; }
        public int KegLineVentOpenTimeSeconds10 { get; set; }
        public int TubeLengthMm { get; set; }
        public int TubeDiameterMm10 { get; set; }
        public int VentLineLengthMm { get; set; }
        public int VentLineDiameterMm10 { get; set; }
        public int TubeVentMode { get; set; }
        public int TubeVentOpenTimeSeconds10 { get; set; }
        public int WaterFlushVentPresent { get; set; }

        /// <summary>
        /// The obsolete flag is set to false, so using this constructor only raises a compiler
        /// warning, not an error. It skips InitDefaults and the domain state setup, so every
        /// setting stays 0, for example MaxAllowedActiveKegs is 0 here instead of 5.
        /// </summary>
        [Obsolete("Nur für JSON-Deserialisierung verwenden", false)]
        public KegSwitcher() { }

        /// <summary>
        /// ModuleNr is assigned before the ModuleDomainState is built, because that state is
        /// constructed from ModuleNr. Setting Id through the property keeps the inherited key in
        /// step.
        /// </summary>
        public KegSwitcher(short moduleNr, int id) : base()
        {
            ModuleNr = moduleNr;
            this.Id = id;
            InitDefaults();
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilityMulti();
        }

        /// <summary>
        /// ModuleNr is taken from the given CanNode. The CanNode is attached before the defaults
        /// and the domain state are set up.
        /// </summary>
        public KegSwitcher(CanNode canNode) : base()
        {
            ModuleNr = canNode.ModuleNr;
            this.Id = int.MinValue; // Nicht definiert zu Beginn
            SetCanNode(canNode);
            InitDefaults();
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilityMulti();
        }

        /// <summary>
        /// Only the first eleven settings get nonzero defaults. The rest start at 0, including
        /// WaterRinseWaitTimeSeconds, AdditionalValvesFunction and all line, tube and vent geometry
        /// fields.
        /// </summary>
        private void InitDefaults()
        {
            FeedLines = 0;
            MaxAllowedActiveKegs = 5;
            PressureSensorSwitchingThreshold = 0;
            PressureBuildUpMaxWaitTimeSeconds10 = 50;
            WaitAfterEmptySeconds10 = 10;
            MaxVentAttempts = 5;
            MaxVentTimeSeconds10 = 80;
            VentAttemptPauseSeconds10 = 100;
            VentTimeReductionSecondsPerHour = 120;
            AutomaticPostVents = 2;
            PostVentTimeSeconds10 = 15;
            PostVentPauseSeconds10 = 25;
            WaterRinseDurationSeconds = 10;
            WaterRinseWaitTimeSeconds = 0;
            AdditionalValvesFunction = 0;
            KegLineLengthMm = 0;
            KegLineDiameterMm10 = 0;
            KegLineVentOpenTimeSeconds10 = 0;
            TubeLengthMm = 0;
            TubeDiameterMm10 = 0;
            VentLineLengthMm = 0;
            VentLineDiameterMm10 = 0;
            TubeVentMode = 0;
            TubeVentOpenTimeSeconds10 = 0;
            WaterFlushVentPresent = 0;
        }

        /// <summary>
        /// A null argument yields null. The constructor call already gives the result defaults and
        /// a new domain state, but the following lines replace the CanNode and domain state with
        /// clones of the source's.
        /// </summary>
        public static KegSwitcher? Clone(KegSwitcher item)
        {
            if (item == null) return null;
            var result = new KegSwitcher(item.ModuleNr, item.Id);
            result.SetCanNode(CanNode.Clone(item.CanNode));
            result.SetModuleDomainState(ModuleDomainState.Clone(item.GetModuleDomainState()));
            result.Number = item.Number;
            // Passing false copies only the settings, so the cloned CanNode and Number set just
            // above stay in place.
            result.Update(item, false);
            return result;
        }

        /// <summary>
        /// An argument that is not a KegSwitcher becomes null through the as-cast, so the typed
        /// overload returns false.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return Equals(obj as KegSwitcher);
        }

        /// <summary>
        /// The CanNode is compared through DBUtilities.DBKeyEquals rather than by reference. The
        /// module domain state is not part of the comparison.
        /// </summary>
        public bool Equals(KegSwitcher? other)
        {
            return other != null &&
                   ModuleNr == other.ModuleNr &&
                   Id == other.Id &&
                   DBUtilities.DBKeyEquals(CanNode, other.CanNode) &&
                   Number == other.Number &&
                   FeedLines == other.FeedLines &&
                   MaxAllowedActiveKegs == other.MaxAllowedActiveKegs &&
                   PressureSensorSwitchingThreshold == other.PressureSensorSwitchingThreshold &&
                   PressureBuildUpMaxWaitTimeSeconds10 == other.PressureBuildUpMaxWaitTimeSeconds10 &&
                   WaitAfterEmptySeconds10 == other.WaitAfterEmptySeconds10 &&
                   MaxVentAttempts == other.MaxVentAttempts &&
                   MaxVentTimeSeconds10 == other.MaxVentTimeSeconds10 &&
                   VentAttemptPauseSeconds10 == other.VentAttemptPauseSeconds10 &&
                   VentTimeReductionSecondsPerHour == other.VentTimeReductionSecondsPerHour &&
                   AutomaticPostVents == other.AutomaticPostVents &&
                   PostVentTimeSeconds10 == other.PostVentTimeSeconds10 &&
                   PostVentPauseSeconds10 == other.PostVentPauseSeconds10 &&
                   WaterRinseDurationSeconds == other.WaterRinseDurationSeconds &&
                   WaterRinseWaitTimeSeconds == other.WaterRinseWaitTimeSeconds &&
                   AdditionalValvesFunction == other.AdditionalValvesFunction &&
                   KegLineLengthMm == other.KegLineLengthMm &&
                   KegLineDiameterMm10 == other.KegLineDiameterMm10 &&
                   KegLineVentOpenTimeSeconds10 == other.KegLineVentOpenTimeSeconds10 &&
                   TubeLengthMm == other.TubeLengthMm &&
                   TubeDiameterMm10 == other.TubeDiameterMm10 &&
                   VentLineLengthMm == other.VentLineLengthMm &&
                   VentLineDiameterMm10 == other.VentLineDiameterMm10 &&
                   TubeVentMode == other.TubeVentMode &&
                   TubeVentOpenTimeSeconds10 == other.TubeVentOpenTimeSeconds10 &&
                   WaterFlushVentPresent == other.WaterFlushVentPresent;
        }

        /// <summary>
        /// The same fields are folded in the same order that Equals compares them, so equal
        /// instances get equal hashes. The products overflow int and wrap around in the default
        /// unchecked context. Because every setting is mutable, the hash changes when any of them
        /// changes.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -1521134295;
            hashCode = hashCode * -1521134295 + ModuleNr.GetHashCode();
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(CanNode);
            hashCode = hashCode * -1521134295 + Number.GetHashCode();
            hashCode = hashCode * -1521134295 + FeedLines.GetHashCode();
            hashCode = hashCode * -1521134295 + MaxAllowedActiveKegs.GetHashCode();
            hashCode = hashCode * -1521134295 + PressureSensorSwitchingThreshold.GetHashCode();
            hashCode = hashCode * -1521134295 + PressureBuildUpMaxWaitTimeSeconds10.GetHashCode();
            hashCode = hashCode * -1521134295 + WaitAfterEmptySeconds10.GetHashCode();
            hashCode = hashCode * -1521134295 + MaxVentAttempts.GetHashCode();
            hashCode = hashCode * -1521134295 + MaxVentTimeSeconds10.GetHashCode();
            hashCode = hashCode * -1521134295 + VentAttemptPauseSeconds10.GetHashCode();
            hashCode = hashCode * -1521134295 + VentTimeReductionSecondsPerHour.GetHashCode();
            hashCode = hashCode * -1521134295 + AutomaticPostVents.GetHashCode();
            hashCode = hashCode * -1521134295 + PostVentTimeSeconds10.GetHashCode();
            hashCode = hashCode * -1521134295 + PostVentPauseSeconds10.GetHashCode();
            hashCode = hashCode * -1521134295 + WaterRinseDurationSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + WaterRinseWaitTimeSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + AdditionalValvesFunction.GetHashCode();
            hashCode = hashCode * -1521134295 + KegLineLengthMm.GetHashCode();
            hashCode = hashCode * -1521134295 + KegLineDiameterMm10.GetHashCode();
            hashCode = hashCode * -1521134295 + KegLineVentOpenTimeSeconds10.GetHashCode();
            hashCode = hashCode * -1521134295 + TubeLengthMm.GetHashCode();
            hashCode = hashCode * -1521134295 + TubeDiameterMm10.GetHashCode();
            hashCode = hashCode * -1521134295 + VentLineLengthMm.GetHashCode();
            hashCode = hashCode * -1521134295 + VentLineDiameterMm10.GetHashCode();
            hashCode = hashCode * -1521134295 + TubeVentMode.GetHashCode();
            hashCode = hashCode * -1521134295 + TubeVentOpenTimeSeconds10.GetHashCode();
            hashCode = hashCode * -1521134295 + WaterFlushVentPresent.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// When incCanNode is true, the CanNode and Number are also taken from other. ModuleNr, Id
        /// and the domain state are never copied, so the target keeps its own identity. Here
        /// other's CanNode is passed as it stands, whereas Clone passes CanNode.Clone.
        /// </summary>
        internal void Update(KegSwitcher other, bool incCanNode)
        {
            if (incCanNode)
            {
                SetCanNode(other.CanNode);
                Number = other.Number;
            }
            FeedLines = other.FeedLines;
            MaxAllowedActiveKegs = other.MaxAllowedActiveKegs;
            PressureSensorSwitchingThreshold = other.PressureSensorSwitchingThreshold;
            PressureBuildUpMaxWaitTimeSeconds10 = other.PressureBuildUpMaxWaitTimeSeconds10;
            WaitAfterEmptySeconds10 = other.WaitAfterEmptySeconds10;
            MaxVentAttempts = other.MaxVentAttempts;
            MaxVentTimeSeconds10 = other.MaxVentTimeSeconds10;
            VentAttemptPauseSeconds10 = other.VentAttemptPauseSeconds10;
            VentTimeReductionSecondsPerHour = other.VentTimeReductionSecondsPerHour;
            AutomaticPostVents = other.AutomaticPostVents;
            PostVentTimeSeconds10 = other.PostVentTimeSeconds10;
            PostVentPauseSeconds10 = other.PostVentPauseSeconds10;
            WaterRinseDurationSeconds = other.WaterRinseDurationSeconds;
            WaterRinseWaitTimeSeconds = other.WaterRinseWaitTimeSeconds;
            AdditionalValvesFunction = other.AdditionalValvesFunction;
            KegLineLengthMm = other.KegLineLengthMm;
            KegLineDiameterMm10 = other.KegLineDiameterMm10;
            KegLineVentOpenTimeSeconds10 = other.KegLineVentOpenTimeSeconds10;
            TubeLengthMm = other.TubeLengthMm;
            TubeDiameterMm10 = other.TubeDiameterMm10;
            VentLineLengthMm = other.VentLineLengthMm;
            VentLineDiameterMm10 = other.VentLineDiameterMm10;
            TubeVentMode = other.TubeVentMode;
            TubeVentOpenTimeSeconds10 = other.TubeVentOpenTimeSeconds10;
            WaterFlushVentPresent = other.WaterFlushVentPresent;
        }

        /// <summary>
        /// BusId is read only in the branch where a CanNode is present.
        /// </summary>
        internal override string GetTechnicalDescription()
        {
            if (CanNode != null)
                return $"KegSwitcher ID {Id} CanNode {BusId}";
            else
                return $"KegSwitcher ID: {Id} -->  with missing CanNode";
        }

        /// <summary>
        /// Items are ordered by BusId first and then by Id. Without a CanNode an empty DBKey is
        /// returned, so all such items share the same sort key.
        /// </summary>
        internal override DBKey GetSortKey()
        {
            var result = new DBKey();
            if (CanNode != null)
            {
                result.SetKey1(new KeyElement(BusId));
                result.SetKey2(new KeyElement(Id));
            }
            return result;
        }
    }

    /// <summary>
    /// These event args describe a key change from the source key Quelle to the target key Ziel.
    /// </summary>
    public class KeyChangedEventArgs : EventArgs
    {
        public KeyChangedEventArgs(string message, Key quelle, Key ziel, string type)
        {
            Message = message;
            Quelle = quelle;
            Ziel = ziel;
            // Each comparison is ordinal and case sensitive, so at most one flag can be true. Any
            // other string, such as "delete", leaves all five flags false. A null type throws a
            // NullReferenceException on the first Equals call.
            DeleteKey = type.Equals("DELETE");
            InsertKey = type.Equals("INSERT");
            UpdateKey = type.Equals("UPDATE");
            SwapKey = type.Equals("SWAP");
            ShrinkOrExpant = type.Equals("SHRINK_OR_EXPANT");
        }

        public string Message { get; set; }
        public bool DeleteKey { get; set; }
        public bool InsertKey { get; set; }
        public bool UpdateKey { get; set; }
        public bool SwapKey { get; set; }
        public bool ShrinkOrExpant { get; set; }
        public Key Quelle { get; set; }
        public Key Ziel { get; set; }

    }
}
