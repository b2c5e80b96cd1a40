using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Preset of flow counter values (impulses per litre, stop correction, low threshold and
    /// adjust tolerance) that a flow counter takes over.
    /// </summary>
    [Serializable]
    public class FlowCounterTemplate : SmartProduct, IEquatable<FlowCounterTemplate>
    {
        private int _id;

        public int Id
        {
            get => _id;
            set
            {
                _id = value;
                // Keeps the first DB key element equal to Id.
                _dBKey.Key1.KeyInt32 = value;
            }
        }

        public string Name { get; set; }
        public int ImpulsesPerLiter { get; set; }
        public int StopCorrectionImpulses { get; set; }
        public int ThresholdLowImpPerSec { get; set; }
        public int AdjustTolerancePercent { get; set; }

        public FlowCounterTemplate()
        {
            // Int32.MinValue marks a template that has no id yet.
            Id = Int32.MinValue;
        }

        public FlowCounterTemplate(int id)
        {
            Id = id;
        }

        public static FlowCounterTemplate Clone(FlowCounterTemplate item)
        {
            if (item == null) { return null; }
            var clone = new FlowCounterTemplate(item.Id) { ModuleNr = item.ModuleNr };
            clone.Update(item);
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as FlowCounterTemplate);

        public bool Equals(FlowCounterTemplate other)
        {
            return other != null &&
                   Id == other.Id &&
                   Name == other.Name &&
                   ImpulsesPerLiter == other.ImpulsesPerLiter &&
                   StopCorrectionImpulses == other.StopCorrectionImpulses &&
                   ThresholdLowImpPerSec == other.ThresholdLowImpPerSec &&
                   AdjustTolerancePercent == other.AdjustTolerancePercent;
        }

        public override int GetHashCode()
        {
            int hashCode = -1905216543;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + ImpulsesPerLiter.GetHashCode();
            hashCode = hashCode * -1521134295 + StopCorrectionImpulses.GetHashCode();
            hashCode = hashCode * -1521134295 + ThresholdLowImpPerSec.GetHashCode();
            hashCode = hashCode * -1521134295 + AdjustTolerancePercent.GetHashCode();
            return hashCode;
        }

        internal void Update(FlowCounterTemplate other)
        {
            Name = other.Name;
            ImpulsesPerLiter = other.ImpulsesPerLiter;
            StopCorrectionImpulses = other.StopCorrectionImpulses;
            ThresholdLowImpPerSec = other.ThresholdLowImpPerSec;
            AdjustTolerancePercent = other.AdjustTolerancePercent;
        }

        /// <summary>
        /// Lowest impulses per litre a flow counter of this template may be adjusted to: the
        /// template value less the adjust tolerance (e.g. 5000 and 10 % give 4500).
        /// </summary>
        public int GetMinImpulsesPerLiter()
        {
            return ImpulsesPerLiter * (100 - AdjustTolerancePercent) / 100;
        }

        /// <summary>
        /// Highest impulses per litre: the template value plus the adjust tolerance (e.g. 5000 and
        /// 10 % give 5500).
        /// </summary>
        public int GetMaxImpulsesPerLiter()
        {
            return ImpulsesPerLiter * (100 + AdjustTolerancePercent) / 100;
        }

        internal override string GetTopInfo()
        {
            return Name;
        }
    }
}
