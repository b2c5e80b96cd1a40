/*
 * Describes a scale on a CAN node. It holds its position (Number) on the node, mode, relevance,
 * validity and drift thresholds, adjustment values and display settings, plus links to a scale
 * door, a container scale pool and a key. Both working constructors fill the same defaults and
 * attach a new ModuleDomainState marked for single usability. Clone rebuilds a scale from a cloned
 * CanNode, copies the links and state, and lets Update supply the remaining settings. Display
 * text, sort keys and the technical description come from CanNode, BusId and Number, with
 * fallbacks when CanNode is null.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Components;
using ObsaTra.Model.Domain;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class Scale : SmartCanAddress, IEquatable<Scale>
    {
        int _id;
        public int Id
        {
            get { return _id; }
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }
        /// <summary>
        /// Key is left out of JSON and is set only through SetKey; Equals and GetHashCode ignore
        /// it.
        /// </summary>
        [JsonIgnore]
        public Key Key { get; private set; }
        public string Name { get; set; }
        public ScaleModeEnum Mode { get; set; }
        public ScaleDoor ScaleDoor { get; private set; }
        public ContainerScalePool ContainerScalePool { get; private set; }
        public int RelevanceTimeoutSeconds { get; set; }
        public int RelevanceThresholdDigits { get; set; }
        public int ValidityThresholdDigits { get; set; }
        public int DriftThresholdDigits { get; set; }
        public int DriftLimitMl { get; set; }
        public int AdjustedTaraDigits { get; set; }
        public int AdjustedGrossDigits { get; set; }
        public int AdjustedContentUnits { get; set; }
        public int DigitsPerContentUnit { get; set; }
        public int Active { get; set; }
        public int Capacity { get; set; }
        public string Info { get; set; }
        public string Unit { get; set; }
        public int Format { get; set; }
        public double ScalingFactor { get; set; }

        /// <summary>
        /// With a CanNode, BusId 2, Number 5 and Name "A" give " (2.5).A". Without one, the same
        /// scale shows " (?.)5 A", with a space instead of a dot before the name.
        /// </summary>
        [JsonIgnore]
        public string DisplayMember
        {
            get
            {
                if (CanNode != null)
                    return " (" + BusId + "." + Number + ")." + Name;
                else
                    return " (?.)" + Number + " " + Name;
            }
        }
        [JsonIgnore]
        public string DisplayMemberType
        {
            get
            {
                // ScaleDoor is optional, so the mode text stands alone when no door is linked.
                if (ScaleDoor != null)
                    return Util.EnumTranslate(Mode) + " " + ScaleDoor.DisplayMember;
                else
                    return Util.EnumTranslate(Mode);
            }
        }
        /// <summary>
        /// Unlike the other constructors, this one creates no CanNode and no ModuleDomainState. It
        /// only puts ModuleNr at its sentinel before JSON fills the object.
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public Scale()
        {
            ModuleNr = Int16.MinValue;
        }

        /// <summary>
        /// Builds a new CanNode for the module and leaves Number at int.MinValue until a position
        /// is assigned.
        /// </summary>
        public Scale(short moduleNr, int id)
        {
            base.ModuleNr = moduleNr;
            Id = id;
            base.SetCanNode(new CanNode(base.ModuleNr));
            Number = int.MinValue;
            Active = 0;
            Capacity = 1000;
            Info = string.Empty;
            Unit = string.Empty;
            Format = 0;
            // The float literal 1.0f widens exactly to the double 1.0.
            ScalingFactor = 1.0f;
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilitySingle();
        }
        /// <summary>
        /// ModuleNr is read from canNode, so a null canNode throws here. Id starts at int.MinValue.
        /// </summary>
        public Scale(CanNode canNode, int number)
        {
            Id = int.MinValue;
            SetCanNode(canNode);
            base.ModuleNr = canNode.ModuleNr;
            Number = number;
            Active = 0;
            Capacity = 1000;
            Info = string.Empty;
            Unit = string.Empty;
            Format = 0;
            ScalingFactor = 1.0f;
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilitySingle();
        }

        public static Scale Clone(Scale item)
        {
            if (item == null)
                return null;

            // Clone order: the node and number come from a cloned CanNode, then Id, door, pool,
            // domain state and key are copied. Update(…, false) then copies the remaining settings
            // and keeps the cloned CanNode.
            Scale retOut = new Scale(CanNode.Clone(item.CanNode), item.Number);
            retOut.Id = item.Id;
            retOut.ScaleDoor = ScaleDoor.Clone(item.ScaleDoor);
            retOut.ContainerScalePool = ContainerScalePool.Clone(item.ContainerScalePool);
            retOut.SetModuleDomainState(ModuleDomainState.Clone(item.GetModuleDomainState()));
            // Key is assigned by reference, so the clone and the source share one Key object.
            retOut.SetKey(item.Key);
            retOut.Update(item, false);
            return retOut;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Scale);
        }

        /// <summary>
        /// CanNode, ScaleDoor and ContainerScalePool match when their DB keys match. Key and the
        /// domain state are not compared.
        /// </summary>
        public bool Equals(Scale other)
        {
            return other != null &&
                ModuleNr == other.ModuleNr &&
                   Id == other.Id &&
                   DBUtilities.DBKeyEquals(CanNode, other.CanNode) &&
                   Number == other.Number &&
                   Name == other.Name &&
                   Info == other.Info &&
                   Mode == other.Mode &&
                   DBUtilities.DBKeyEquals(ScaleDoor, other.ScaleDoor) &&
                   DBUtilities.DBKeyEquals(ContainerScalePool, other.ContainerScalePool) &&
                   RelevanceTimeoutSeconds == other.RelevanceTimeoutSeconds &&
                   RelevanceThresholdDigits == other.RelevanceThresholdDigits &&
                   ValidityThresholdDigits == other.ValidityThresholdDigits &&
                   DriftThresholdDigits == other.DriftThresholdDigits &&
                   DriftLimitMl == other.DriftLimitMl &&
                   AdjustedTaraDigits == other.AdjustedTaraDigits &&
                   AdjustedGrossDigits == other.AdjustedGrossDigits &&
                   AdjustedContentUnits == other.AdjustedContentUnits &&
                   DigitsPerContentUnit == other.DigitsPerContentUnit &&
                   Active == other.Active &&
                   Capacity == other.Capacity &&
                   Unit == other.Unit &&
                   Format == other.Format &&
                   ScalingFactor == other.ScalingFactor;
        }

        /// <summary>
        /// Every field hashed here is also compared by Equals, so scales that are equal always hash
        /// equal. Changing any of these settable fields while the scale sits in a hashed collection
        /// changes its hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1101918634;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(CanNode);
            hashCode = hashCode * -1521134295 + Number.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Info);
            hashCode = hashCode * -1521134295 + Mode.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(ScaleDoor);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(ContainerScalePool);
            hashCode = hashCode * -1521134295 + RelevanceTimeoutSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + RelevanceThresholdDigits.GetHashCode();
            hashCode = hashCode * -1521134295 + ValidityThresholdDigits.GetHashCode();
            hashCode = hashCode * -1521134295 + DriftThresholdDigits.GetHashCode();
            hashCode = hashCode * -1521134295 + DriftLimitMl.GetHashCode();
            hashCode = hashCode * -1521134295 + AdjustedTaraDigits.GetHashCode();
            hashCode = hashCode * -1521134295 + AdjustedGrossDigits.GetHashCode();
            hashCode = hashCode * -1521134295 + AdjustedContentUnits.GetHashCode();
            hashCode = hashCode * -1521134295 + DigitsPerContentUnit.GetHashCode();
            hashCode = hashCode * -1521134295 + Active.GetHashCode();
            hashCode = hashCode * -1521134295 + Capacity.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Unit);
            hashCode = hashCode * -1521134295 + Format.GetHashCode();
            hashCode = hashCode * -1521134295 + ScalingFactor.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// With incCanNode false, the scale keeps its own CanNode and Number, as Clone needs. With
        /// true, it takes the source's CanNode by reference. Id, door, pool, key and domain state
        /// are never copied here.
        /// </summary>
        internal void Update(Scale scale, bool incCanNode)
        {
            if (incCanNode)
            {
                SetCanNode(scale.CanNode);
                Number = scale.Number;
            }
            Name = scale.Name;
            Info = scale.Info;
            Mode = scale.Mode;
            RelevanceTimeoutSeconds = scale.RelevanceTimeoutSeconds;
            RelevanceThresholdDigits = scale.RelevanceThresholdDigits;
            ValidityThresholdDigits = scale.ValidityThresholdDigits;
            DriftThresholdDigits = scale.DriftThresholdDigits;
            DriftLimitMl = scale.DriftLimitMl;
            AdjustedTaraDigits = scale.AdjustedTaraDigits;
            AdjustedGrossDigits = scale.AdjustedGrossDigits;
            AdjustedContentUnits = scale.AdjustedContentUnits;
            DigitsPerContentUnit = scale.DigitsPerContentUnit;
            Active = scale.Active;
            Capacity = scale.Capacity;
            Unit = scale.Unit;
            Format = scale.Format;
            ScalingFactor = scale.ScalingFactor;
        }

        internal void SetContainerScalePool(ContainerScalePool containerScalePool)
        {
            this.ContainerScalePool = containerScalePool;
        }

        internal void SetScaleDoor(ScaleDoor scaleDoor)
        {
            this.ScaleDoor = scaleDoor;
        }

        internal override string GetTechnicalDescription()
        {
            return "Scale (" + GetCanNodeId() + "." + Number + ") " + Name;
        }
        /// <summary>
        /// Both -1 and int.MinValue mean "not adjusted". Otherwise, for tara 120, gross 5120 and 50
        /// content units in GENERAL_CARGO mode, the text lists tara 120, gross 5120 and then "50"
        /// followed by the piece unit. All other modes use ml.
        /// </summary>
        internal string GetAdjustedTara()
        {
            if (AdjustedTaraDigits == -1 || AdjustedTaraDigits == int.MinValue)
                return Ausgabetexte.NochNichtJustiert;

            string unit = (Mode == ScaleModeEnum.GENERAL_CARGO) ? Ausgabetexte.Piece : Ausgabetexte.ml;
            return Ausgabetexte.Tara + " " + AdjustedTaraDigits + ", " + Ausgabetexte.Brutto + " " + AdjustedGrossDigits + ", " + AdjustedContentUnits + " " + unit;
        }

        /// <summary>
        /// A missing CanNode yields "?", so GetTechnicalDescription still builds, for example
        /// "Scale (?.5) Name".
        /// </summary>
        private string GetCanNodeId()
        {
            if (this.CanNode == null)
                return "?";

            return this.CanNode.Id.ToString();
        }
        internal override string GetTopInfo()
        {
            return DisplayMember;
        }

        internal void SetKey(Key key)
        {
            this.Key = key;
        }

        internal override string GetMiddleInfo()
        {
            return Info;
        }

        /// <summary>
        /// Only a GENERAL_CARGO scale whose key has a drink article shows that article; every other
        /// case shows the translated mode.
        /// </summary>
        internal override string GetButtonInfo()
        {
            if (Mode == ScaleModeEnum.GENERAL_CARGO)
            {
                if (Key != null && Key.DrinkArticle != null)
                    return Key.DrinkArticle.DisplayMember;
                else
                    return Util.EnumTranslate(Mode); 
            }
            else
                return Util.EnumTranslate(Mode);
        }

        /// <summary>
        /// The key is (ModuleNr, BusId, Number), and a scale without a CanNode gets int.MaxValue in
        /// the bus position.
        /// </summary>
        internal override DBKey GetSortKey()
        {
            if (CanNode != null)
                return new DBKey(ModuleNr, BusId, Number);

            return new DBKey(ModuleNr, int.MaxValue, Number);
        }

        /// <summary>
        /// DESCRIPTION order sorts by Name; any other order uses the text form of the DBKey from
        /// GetSortKey().
        /// </summary>
        internal override string GetSortKey(TaltanorButtonOrder taltanorButtonOrder)
        {
            if(taltanorButtonOrder == TaltanorButtonOrder.DESCRIPTION)
            {
                return Name;
            }
            return GetSortKey().ToString();
        }

        /// <summary>
        /// Returns null for a null scale. Otherwise the scale becomes the root, and its door and
        /// pool trees are added as children in that order.
        /// </summary>
        public static ConstructionDependencies CrtConstructionDependencies(Scale scale)
        {
            if (scale == null)
                return null;


            ConstructionDependencies constructionDependencies = new ConstructionDependencies(scale);
            constructionDependencies.AddChild(ScaleDoor.CrtConstructionDependencies(scale.ScaleDoor));
            constructionDependencies.AddChild(ContainerScalePool.CrtConstructionDependencies(scale.ContainerScalePool));

            return constructionDependencies;
        }

    }
}
