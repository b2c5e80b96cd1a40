/*
 * Holds the cleaning settings of a cleaner attached to a CAN node: safety times, CO2 surge valve
 * timing, rinse timing, fill impulses and two function selectors. Both public constructors fill
 * the settings with defaults and give the object a fresh module domain state set to multiple use.
 * Id is mirrored into the first element of the inherited database key. Clone, Equals, GetHashCode
 * and Update all walk the same list of settings, so a new setting has to be added to each of them.
 */
using ObsaTra.Model.Domain;
using System;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class MaxCleaner : SmartCanAddress, IEquatable<MaxCleaner>
    {

        /// <summary>
        /// Written only through Id, so _dBKey.Key1 always holds the same value.
        /// </summary>
        private int _id;

        public int Id { get { return _id; } set { _id = value; _dBKey.Key1.KeyInt32 = value; } }

        public int WaterSafetyTimeMinutes { get; set; }
        public int SodaSafetyTimeMinutes { get; set; }

        public int LyeSafetyTimeMinutes { get; set; }

        public int Co2SurgeSafetyTimeMinutes { get; set; }

        public int Co2SurgeValveActiveTimeSeconds10 { get; set; }

        public int Co2SurgeValvePauseIntervalSeconds10 { get; set; }

        public int RinseActiveTimeSeconds { get; set; }

        public int RinseImpulses { get; set; }

        public int RinsePauseIntervalMinutes { get; set; }

        public int FillContainerImpulses { get; set; }

        public int Co2SurgeCleaningFunction { get; set; }

        public int LyeCleaningFunction { get; set; }


        [Obsolete("Nur für JSON-Deserialisierung verwenden")]
        public MaxCleaner() : base()
        {

        }

        /// <summary>
        /// Builds a cleaner from its id. No CAN node is set here, so GetTechnicalDescription
        /// reports the node as missing and GetSortKey returns an empty key until one is assigned.
        /// </summary>
        public MaxCleaner(short moduleNr, int id) : base(moduleNr)
        {

            ModuleNr = moduleNr;
            Id = id;

            InitDefaults();

            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState()
                .SetUsabilityMulti();
        }

        public MaxCleaner(CanNode canNode) : base(canNode.ModuleNr)
        {

            ModuleNr = canNode.ModuleNr;
            // The id starts as int.MinValue until it is assigned.
            Id = int.MinValue;
            SetCanNode(canNode);

            InitDefaults();

            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState()
                .SetUsabilityMulti();
        }

        /// <summary>
        /// Both constructors apply these defaults, for example 120 minutes for water and soda, 45
        /// for lye, 30 for the CO2 surge and 4500 fill impulses; rinse time and rinse impulses
        /// start at 0.
        /// </summary>
        private void InitDefaults()
        {
            WaterSafetyTimeMinutes = 120;
            SodaSafetyTimeMinutes = 120;
            LyeSafetyTimeMinutes = 45;
            Co2SurgeSafetyTimeMinutes = 30;
            Co2SurgeValveActiveTimeSeconds10 = 6;
            Co2SurgeValvePauseIntervalSeconds10 = 30;
            RinseActiveTimeSeconds = 0;
            RinseImpulses = 0;
            RinsePauseIntervalMinutes = 360;
            FillContainerImpulses = 4500;
            Co2SurgeCleaningFunction = 0;
            LyeCleaningFunction = 0;
        }
        public static MaxCleaner Clone(MaxCleaner item)
        {
            if (item == null) { return null; }
            // The constructor already creates a new domain state and default settings; both are
            // overwritten just below.
            MaxCleaner ret = new MaxCleaner(item.ModuleNr, item.Id);

            // The CAN node and domain state are cloned here; Update(item, false) afterwards
            // copies only the settings and keeps the cloned CanNode.
            ret.SetCanNode(CanNode.Clone(item.CanNode));
            ret.SetModuleDomainState(ModuleDomainState.Clone(item.GetModuleDomainState()));
            // Number is copied here because Update with false skips it along with the CAN node.
            ret.Number = item.Number;
            ret.Update(item, false);
            return ret;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MaxCleaner);
        }

        public bool Equals(MaxCleaner other)
        {

            // Compares module, id, number and every setting, plus the CAN node by database key
            // only, so cleaners whose nodes have equal keys match even if the node objects differ.
            return other != null &&
                   ModuleNr == other.ModuleNr &&
                   Id == other.Id &&
                   DBUtilities.DBKeyEquals(CanNode, other.CanNode) &&
                   Number == other.Number &&
                   WaterSafetyTimeMinutes == other.WaterSafetyTimeMinutes &&
                   SodaSafetyTimeMinutes == other.SodaSafetyTimeMinutes &&
                   LyeSafetyTimeMinutes == other.LyeSafetyTimeMinutes &&
                   Co2SurgeSafetyTimeMinutes == other.Co2SurgeSafetyTimeMinutes &&
                   Co2SurgeValveActiveTimeSeconds10 == other.Co2SurgeValveActiveTimeSeconds10 &&
                   Co2SurgeValvePauseIntervalSeconds10 == other.Co2SurgeValvePauseIntervalSeconds10 &&
                   RinseActiveTimeSeconds == other.RinseActiveTimeSeconds &&
                   RinseImpulses == other.RinseImpulses &&
                   RinsePauseIntervalMinutes == other.RinsePauseIntervalMinutes &&
                   FillContainerImpulses == other.FillContainerImpulses &&
                   Co2SurgeCleaningFunction == other.Co2SurgeCleaningFunction &&
                   LyeCleaningFunction == other.LyeCleaningFunction;

        }

        override public int GetHashCode()
        {

            int hashCode = -1521134295;
            hashCode = hashCode * -1521134295 + ModuleNr.GetHashCode();
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            // Hashes the same fields that Equals compares, with the CAN node reduced to its
            // database key.
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(CanNode);
            hashCode = hashCode * -1521134295 + Number.GetHashCode();
            hashCode = hashCode * -1521134295 + WaterSafetyTimeMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + SodaSafetyTimeMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + LyeSafetyTimeMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + Co2SurgeSafetyTimeMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + Co2SurgeValveActiveTimeSeconds10.GetHashCode();
            hashCode = hashCode * -1521134295 + Co2SurgeValvePauseIntervalSeconds10.GetHashCode();
            hashCode = hashCode * -1521134295 + RinseActiveTimeSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + RinseImpulses.GetHashCode();
            hashCode = hashCode * -1521134295 + RinsePauseIntervalMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + FillContainerImpulses.GetHashCode();
            hashCode = hashCode * -1521134295 + Co2SurgeCleaningFunction.GetHashCode();
            hashCode = hashCode * -1521134295 + LyeCleaningFunction.GetHashCode();

            return hashCode;
        }

        internal void Update(MaxCleaner other, bool incCanNode)
        {
            // With true, the CAN node reference and Number are taken over from other; with false,
            // both stay as they were and only the settings are copied.
            if (incCanNode)
            {
                SetCanNode(other.CanNode);
                Number = other.Number;
            }

            WaterSafetyTimeMinutes = other.WaterSafetyTimeMinutes;
            SodaSafetyTimeMinutes = other.SodaSafetyTimeMinutes;
            LyeSafetyTimeMinutes = other.LyeSafetyTimeMinutes;
            Co2SurgeSafetyTimeMinutes = other.Co2SurgeSafetyTimeMinutes;
            Co2SurgeValveActiveTimeSeconds10 = other.Co2SurgeValveActiveTimeSeconds10;
            Co2SurgeValvePauseIntervalSeconds10 = other.Co2SurgeValvePauseIntervalSeconds10;
            RinseActiveTimeSeconds = other.RinseActiveTimeSeconds;
            RinseImpulses = other.RinseImpulses;
            RinsePauseIntervalMinutes = other.RinsePauseIntervalMinutes;
            FillContainerImpulses = other.FillContainerImpulses;
            Co2SurgeCleaningFunction = other.Co2SurgeCleaningFunction;
            LyeCleaningFunction = other.LyeCleaningFunction;

        }

        internal override string GetTechnicalDescription()
        {
            if (this.CanNode != null)
            {
                // Uses the inherited BusId, which is only shown when a CAN node is present.
                return $"MaxCleaner ID {this.Id} CanNode {this.BusId}";
            }
            return $"MaxCleaner ID: {this.Id} -->  with missing CanNode";
        }

        internal override DBKey GetSortKey()
        {
            var ret = new DBKey();

            // Without a CAN node the key stays empty; otherwise cleaners sort by bus id, then by
            // id.
            if (this.CanNode != null)
            {
                ret.SetKey1(new KeyElement(this.BusId));
                ret.SetKey2(new KeyElement(this.Id));
            }

            return ret;
        }

    }
}
