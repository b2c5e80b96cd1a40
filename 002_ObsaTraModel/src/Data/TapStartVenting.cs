using System;
using System.Collections.Generic;

using Newtonsoft.Json;

#nullable enable

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Start-up venting and water flushing routine: the venting cycles, then post venting, then a
    /// delay and water flushing.
    /// </summary>
    [Serializable]
    public class TapStartVenting : SmartProduct, IEquatable<TapStartVenting>
    {
        #region fields
        private int _id;
        #endregion

        #region properties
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
        /// Gets or sets the description of the tap start venting setting.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Gets the empty indicator (optional).
        /// </summary>
        public EmptyIndicator? EmptyIndicator { get; private set; }
        /// <summary>
        /// Gets the venting valve (optional).
        /// </summary>
        public Valve VentingValve { get; private set; }
        /// <summary>
        /// A valve with this Id counts as no valve. SetWaterFlushingValve stores null for it, so
        /// HasWaterFlushingValve and null checks agree.
        /// </summary>
        internal const int NoValveId = -1;
        /// <summary>
        /// Gets the water flushing valve (optional).
        /// </summary>
        public Valve? WaterFlushingValve { get; private set; }
        /// <summary>
        /// Gets or sets the maximum number of venting repetitions.
        /// </summary>
        public int VentingMaxNumber { get; set; }
        /// <summary>
        /// Gets or sets the venting time [ms].
        /// </summary>
        public int VentingTimeMsec { get; set; }
        /// <summary>
        /// Gets or sets the venting pause time between the repetitions [ms].
        /// </summary>
        public int VentingPauseMsec { get; set; }
        /// <summary>
        /// Gets or sets the number of post venting repetitions after venting.
        /// </summary>
        public int PostVentingNumber { get; set; }
        /// <summary>
        /// Gets or sets the post venting time [ms].
        /// </summary>
        public int PostVentingTimeMsec { get; set; }
        /// <summary>
        /// Gets or sets the post venting pause time between the repetitions [ms].
        /// </summary>
        public int PostVentingPauseMsec { get; set; }
        /// <summary>
        /// Gets or sets the water flushing time [ms].
        /// </summary>
        public int WaterFlushingTimeMsec { get; set; }
        /// <summary>
        /// Gets or sets the water flushing delay time after venting until water flushing [ms].
        /// </summary>
        public int WaterFlushingDelayMsec { get; set; }

        [JsonIgnore]
        public string DisplayMember { get => Description; }
        #endregion

        #region constructors
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public TapStartVenting()
        {
            // -32768 (short.MinValue) marks that no module is assigned.
            ModuleNr = -32768;
            Id = int.MinValue;
        }

        public TapStartVenting(short moduleNr)
        {
            ModuleNr = moduleNr;
            Id = int.MinValue;
        }

        public TapStartVenting(short moduleNr, int id)
        {
            ModuleNr = moduleNr;
            Id = id;
        }

        public TapStartVenting(short moduleNr, DBKey dBKey)
        {
            ModuleNr = moduleNr;
            // Only the Id is taken from the key. The module number comes from the separate
            // parameter.
            Id = dBKey.Key1.KeyInt32;
        }

        /// <summary>
        /// Clones a TapStartVenting.
        /// </summary>
        /// <param name="item">The object to clone</param>
        /// <returns>A new object with the same value.</returns>
        public static TapStartVenting Clone(TapStartVenting item)
        {
            if (item == null)
                return null;

            // This is a shallow clone: the valves and the empty indicator are shared references.
            // Use DeepClone for independent copies.
            TapStartVenting tapStartVenting = new TapStartVenting(item.ModuleNr, item.DBKey);
            tapStartVenting.Update(item);
            tapStartVenting.SetEmptyIndicator(item.EmptyIndicator);
            tapStartVenting.SetVentingValve(item.VentingValve);
            tapStartVenting.SetWaterFlushingValve(item.WaterFlushingValve);

            return tapStartVenting;
        }

        /// <summary>
        /// Clones a TapStartVenting including its referenced objects.
        /// </summary>
        /// <param name="item">The object to clone</param>
        /// <returns>A new object with cloned references.</returns>
        public static TapStartVenting DeepClone(TapStartVenting item)
        {
            if (item == null)
                return null;

            TapStartVenting tapStartVenting = new TapStartVenting(item.ModuleNr, item.DBKey);
            tapStartVenting.Update(item);
            // Valve.Clone and EmptyIndicator.Clone receive null for unset references. The water
            // flushing valve then passes through the NoValveId filter in its setter.
            tapStartVenting.SetEmptyIndicator(EmptyIndicator.Clone(item.EmptyIndicator));
            tapStartVenting.SetVentingValve(Valve.Clone(item.VentingValve));
            tapStartVenting.SetWaterFlushingValve(Valve.Clone(item.WaterFlushingValve));

            return tapStartVenting;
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
            return Equals(obj as TapStartVenting);
        }

        /// <summary>
        /// object.GetHashCode override.
        /// </summary>
        /// <returns>Returns the hash code value for this object.</returns>
        public override int GetHashCode()
        {
            // The module number is left out of both the hash and Equals, so routines in different
            // modules with the same Id and settings compare as equal.
            int hashCode = -1432310071;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(EmptyIndicator);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(VentingValve);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(WaterFlushingValve);
            hashCode = hashCode * -1521134295 + VentingMaxNumber.GetHashCode();
            hashCode = hashCode * -1521134295 + VentingTimeMsec.GetHashCode();
            hashCode = hashCode * -1521134295 + VentingPauseMsec.GetHashCode();
            hashCode = hashCode * -1521134295 + PostVentingNumber.GetHashCode();
            hashCode = hashCode * -1521134295 + PostVentingTimeMsec.GetHashCode();
            hashCode = hashCode * -1521134295 + PostVentingPauseMsec.GetHashCode();
            hashCode = hashCode * -1521134295 + WaterFlushingTimeMsec.GetHashCode();
            hashCode = hashCode * -1521134295 + WaterFlushingDelayMsec.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// IEquatable implementation.
        /// </summary>
        /// <param name="other">The other object.</param>
        /// <returns>true if the objects are equal, otherwise false.</returns>
        public bool Equals(TapStartVenting other)
        {
            return other != null &&
                   Id == other.Id &&
                   Description == other.Description &&
                   DBUtilities.DBKeyEquals(EmptyIndicator, other.EmptyIndicator) &&
                   DBUtilities.DBKeyEquals(VentingValve, other.VentingValve) &&
                   DBUtilities.DBKeyEquals(WaterFlushingValve, other.WaterFlushingValve) &&
                   VentingMaxNumber == other.VentingMaxNumber &&
                   VentingTimeMsec == other.VentingTimeMsec &&
                   VentingPauseMsec == other.VentingPauseMsec &&
                   PostVentingNumber == other.PostVentingNumber &&
                   PostVentingTimeMsec == other.PostVentingTimeMsec &&
                   PostVentingPauseMsec == other.PostVentingPauseMsec &&
                   WaterFlushingTimeMsec == other.WaterFlushingTimeMsec &&
                   WaterFlushingDelayMsec == other.WaterFlushingDelayMsec;
        }
        #endregion

        internal void Update(TapStartVenting tapStartVenting)
        {
            // Copies scalars only. The references are set by the clone methods through the
            // setters, so the NoValveId rule applies to them.
            Description = tapStartVenting.Description;
            VentingMaxNumber = tapStartVenting.VentingMaxNumber;
            VentingTimeMsec = tapStartVenting.VentingTimeMsec;
            VentingPauseMsec = tapStartVenting.VentingPauseMsec;
            PostVentingNumber = tapStartVenting.PostVentingNumber;
            PostVentingTimeMsec = tapStartVenting.PostVentingTimeMsec;
            PostVentingPauseMsec = tapStartVenting.PostVentingPauseMsec;
            WaterFlushingTimeMsec = tapStartVenting.WaterFlushingTimeMsec;
            WaterFlushingDelayMsec = tapStartVenting.WaterFlushingDelayMsec;
        }

        internal void SetEmptyIndicator(EmptyIndicator emptyIndicator)
        {
            EmptyIndicator = emptyIndicator;
        }

        internal void SetVentingValve(Valve ventingValve)
        {
            VentingValve = ventingValve;
        }

        internal bool HasWaterFlushingValve()
        {
            return (WaterFlushingValve != null
                    && WaterFlushingValve.Id != NoValveId);
        }

        internal void SetWaterFlushingValve(Valve waterFlushingValve)
        {
            // A null valve and a valve with the NoValveId placeholder are both stored as null.
            if (waterFlushingValve != null && waterFlushingValve.Id != NoValveId)
            {
                WaterFlushingValve = waterFlushingValve;
            }
            else
            {
                WaterFlushingValve = null;
            }
        }

        internal override string GetTechnicalDescription()
        {
            return "TapStartVenting " + Id + " " + Description;
        }


        internal override string GetTopInfo()
        {
            return Description;
        }

        internal override string GetMiddleInfo()
        {
            return "";
        }

        internal override string GetButtonInfo()
        {
            return "";
        }

    }
}
