using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Preset of a CAN sensor type: name, unit, display format, four calibration points (raw value
    /// to physical value) and the hysteresis. Type holds the SensorTypeEnum value it serves.
    /// </summary>
    [Serializable]
    public class CanSensorTemplate : SmartProduct, IEquatable<CanSensorTemplate>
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

        public int Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public int Format { get; set; }
        public int CalPoint1Raw { get; set; }
        public double CalPoint1Phys { get; set; }
        public int CalPoint2Raw { get; set; }
        public double CalPoint2Phys { get; set; }
        public int CalPoint3Raw { get; set; }
        public double CalPoint3Phys { get; set; }
        public int CalPoint4Raw { get; set; }
        public double CalPoint4Phys { get; set; }
        public double Hysteresis { get; set; }
        public bool Selectable { get; set; }

        public CanSensorTemplate()
        {
            // Int32.MinValue marks a template that has no id yet.
            Id = Int32.MinValue;
        }

        public static CanSensorTemplate Clone(CanSensorTemplate item)
        {
            if (item == null) { return null; }
            var clone = new CanSensorTemplate() { ModuleNr = item.ModuleNr };
            clone.Update(item);
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as CanSensorTemplate);

        public bool Equals(CanSensorTemplate other)
        {
            return other != null &&
                   Id == other.Id &&
                   Type == other.Type &&
                   Name == other.Name &&
                   Description == other.Description &&
                   Unit == other.Unit &&
                   Format == other.Format &&
                   CalPoint1Raw == other.CalPoint1Raw &&
                   CalPoint1Phys == other.CalPoint1Phys &&
                   CalPoint2Raw == other.CalPoint2Raw &&
                   CalPoint2Phys == other.CalPoint2Phys &&
                   CalPoint3Raw == other.CalPoint3Raw &&
                   CalPoint3Phys == other.CalPoint3Phys &&
                   CalPoint4Raw == other.CalPoint4Raw &&
                   CalPoint4Phys == other.CalPoint4Phys &&
                   Hysteresis == other.Hysteresis &&
                   Selectable == other.Selectable;
        }

        public override int GetHashCode()
        {
            int hashCode = -306210467;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Unit);
            hashCode = hashCode * -1521134295 + Format.GetHashCode();
            hashCode = hashCode * -1521134295 + CalPoint1Raw.GetHashCode();
            hashCode = hashCode * -1521134295 + CalPoint1Phys.GetHashCode();
            hashCode = hashCode * -1521134295 + CalPoint2Raw.GetHashCode();
            hashCode = hashCode * -1521134295 + CalPoint2Phys.GetHashCode();
            hashCode = hashCode * -1521134295 + CalPoint3Raw.GetHashCode();
            hashCode = hashCode * -1521134295 + CalPoint3Phys.GetHashCode();
            hashCode = hashCode * -1521134295 + CalPoint4Raw.GetHashCode();
            hashCode = hashCode * -1521134295 + CalPoint4Phys.GetHashCode();
            hashCode = hashCode * -1521134295 + Hysteresis.GetHashCode();
            hashCode = hashCode * -1521134295 + Selectable.GetHashCode();
            return hashCode;
        }

        internal void Update(CanSensorTemplate other)
        {
            Type = other.Type;
            Name = other.Name;
            Description = other.Description;
            Unit = other.Unit;
            Format = other.Format;
            CalPoint1Raw = other.CalPoint1Raw;
            CalPoint1Phys = other.CalPoint1Phys;
            CalPoint2Raw = other.CalPoint2Raw;
            CalPoint2Phys = other.CalPoint2Phys;
            CalPoint3Raw = other.CalPoint3Raw;
            CalPoint3Phys = other.CalPoint3Phys;
            CalPoint4Raw = other.CalPoint4Raw;
            CalPoint4Phys = other.CalPoint4Phys;
            Hysteresis = other.Hysteresis;
            Selectable = other.Selectable;
        }

        internal override string GetTopInfo()
        {
            return Name;
        }
    }
}
