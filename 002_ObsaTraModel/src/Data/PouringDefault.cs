using ObsaTra.Model.Components;
using System;
using System.Collections.ObjectModel;//for ReadOnlyCollection

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Vominale Zapfmenge und Pausenzeit speichern
    /// </summary>
    [Serializable()]
    public class PouringDefault : SmartProduct, IEquatable<PouringDefault>
    {
        /// <summary>
        /// Milliliters is both the pour volume and the primary key, so two defaults with the same
        /// volume share a key.
        /// </summary>
        private int _milliliters;

        public static PouringDefault Clone(PouringDefault item)
        {
            if (item == null) { return null; }
            // Update copies Milliliters, which also sets the key on the clone.
            var clone = new PouringDefault(item.ModuleNr);
            clone.Update(item);
            return clone;
        }

        /// <summary>
        /// Menge des Zapfvorganges in Milliliter. De Id der DefaultPouring
        /// </summary>
        public int Milliliters
        {
            get { return _milliliters; }
            // Changing the volume changes the record's identity.
            set { _milliliters = value; _dBKey.Key1.KeyInt32 = value; }
        }

        /// <summary>
        /// Zapfzeit für den Getränkwechsel.
        /// </summary>
        public int Milliseconds { get; set; }


        /// <summary>
        /// Laden vom PLC, Parameterlose Konstuktor darf nicht gelöscht werden.
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public PouringDefault()
        {
            // -32768 marks a default whose module number has not been loaded yet.
            ModuleNr = -32768;
        }

        public PouringDefault(short moduleNr)
        {
            this.ModuleNr = moduleNr;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PouringDefault);
        }

        public bool Equals(PouringDefault other)
        {
            // ModuleNr is not compared, so equal volumes and times on different modules count as
            // equal.
            return other != null &&
                   Milliliters == other.Milliliters &&
                   Milliseconds == other.Milliseconds;
        }

        public override int GetHashCode()
        {
            var hashCode = 51980664;
            hashCode = hashCode * -1521134295 + Milliliters.GetHashCode();
            hashCode = hashCode * -1521134295 + Milliseconds.GetHashCode();
            return hashCode;
        }

        /// <remarks>Bei einer neuen Belegung nur ausgeführt, wenn sich der Wert verändert hat. </remarks>
        internal void Update(PouringDefault pouringDefaults)
        {
            Milliliters = pouringDefaults.Milliliters;
            Milliseconds = pouringDefaults.Milliseconds;
        }

    }
}
