/*
 * Holds the pouring timing settings tied to one device: pause length, start delay, heel correction
 * and aeration. Whenever a non-null device is assigned through SetDevice or Clone, the device's Id
 * becomes the database key. The three info methods pass through to the device, or return an error
 * text naming this object when no device is set. Equals and GetHashCode compare the device only by
 * database key, while EqualsDeep uses the device's full equality.
 */
using ObsaTra.Model.Components;
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;//for ReadOnlyCollection

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Länge der Zapfpausen
    /// </summary>
    [Serializable]
    public class PouringDevice : SmartProduct, IEquatable<PouringDevice>
    {
        /// <summary>
        /// Written only through the Device setter, which also keeps the database key in step.
        /// </summary>
        private Device _device;

        


        override internal string GetTechnicalDescription()
        {
            return "PouringDevice ";
        }

        /// <summary>
        /// All three info methods follow this pattern. Without a device, each returns "Error at
        /// PouringDevice ".
        /// </summary>
        internal override string GetTopInfo()
        {
            if (Device != null)
            {                
                return Device.GetTopInfo();
            } else
            {
                return "Error at " + GetTechnicalDescription();
            }
        }

        internal override string GetMiddleInfo()
        {
            if (Device != null)
            {
                return Device.GetMiddleInfo();
            } else
            {
                return "Error at " + GetTechnicalDescription();
            }
        }

        internal override string GetButtonInfo()
        {
            if (Device != null)
            {
                return Device.GetButtonInfo();
            }
            else
            {
                return "Error at " + GetTechnicalDescription();
            }
        }

        /// <summary>
        /// Device-Id wird als Primary-Key verwendet.
        /// </summary>
        public Device Device
        {
            get { return _device; }
            // A null device is logged together with the stack trace; the key is then left as it
            // is.
            private set { 
                if(value == null)
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, " In PouringDevice wird für Device der Wert null gesetzt!" + new System.Diagnostics.StackTrace().ToString());
                }
                _device = value; if (value != null) _dBKey.Key1.KeyInt32 = value.Id; 
            }
        }

        /// <summary>
        /// Länge der Pause in Ms.
        /// </summary>
        public int PauseMs { get; set; }

        /// <summary>
        /// Millisekunden vor dem Zapfstart zum Vorschnippen (Errechnung Zapfbeginn: Zapfstart= eingestellter Zapfanfang mit StartDelayMs-Zeit) .
        /// </summary>
        public int StartDelayMs { get; set; }

        /// <summary>
        /// Millisekunden vor dem Zapfende zum Nachschnippen.
        /// </summary>
        public int HeelCorrectionMs { get; set; }

        /// <summary>
        /// Belüftung
        /// </summary>
        public bool Aeration { get; set; }

        /// <summary>
        /// Laden vom PLC, Parameterlose Konstuktor darf nicht gelöscht werden.
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public PouringDevice()
        {
            // Sets ModuleNr to -32768 and leaves Device unset until something assigns it.
            ModuleNr = -32768;
        }

        public PouringDevice(short moduleNr)
        {
            this.ModuleNr = moduleNr;
        }

        public static PouringDevice Clone(PouringDevice item)
        {
            if (item == null) { return null; }
            var clone = new PouringDevice(item.ModuleNr);
            clone.Update(item);
            // Device is assigned after Update because Update leaves it out. A null item.Device is
            // only logged.
            clone.Device = Device.Clone(item.Device);
            return clone;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PouringDevice);
        }

        /// <summary>
        /// Compares Device by database key only, so two objects that point to different Device
        /// instances with equal keys count as equal.
        /// </summary>
        public bool Equals(PouringDevice other)
        {
            return other != null &&
                   DBUtilities.DBKeyEquals(Device, other.Device) &&
                   PauseMs == other.PauseMs &&
                   StartDelayMs == other.StartDelayMs &&
                   HeelCorrectionMs == other.HeelCorrectionMs &&
                   Aeration == other.Aeration;
        }

        /// <summary>
        /// Compares Device with its own Equals through the default comparer, so any change in the
        /// device details makes the result false.
        /// </summary>
        public bool EqualsDeep(PouringDevice other)
        {
            return other != null &&
                   EqualityComparer<Device>.Default.Equals(Device, other.Device) &&
                   PauseMs == other.PauseMs &&
                   StartDelayMs == other.StartDelayMs &&
                   HeelCorrectionMs == other.HeelCorrectionMs &&
                   Aeration == other.Aeration;
        }

        /// <summary>
        /// Mirrors Equals, including hashing Device by database key.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -730214263;
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(Device);
            hashCode = hashCode * -1521134295 + PauseMs.GetHashCode();
            hashCode = hashCode * -1521134295 + StartDelayMs.GetHashCode();
            hashCode = hashCode * -1521134295 + HeelCorrectionMs.GetHashCode();
            hashCode = hashCode * -1521134295 + Aeration.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Copies only the four timing values and leaves Device, ModuleNr and the database key as
        /// they are.
        /// </summary>
        internal void Update(PouringDevice pouringDevices)
        {
            PauseMs = pouringDevices.PauseMs;
            StartDelayMs = pouringDevices.StartDelayMs;
            HeelCorrectionMs = pouringDevices.HeelCorrectionMs;
            Aeration = pouringDevices.Aeration;
        }

        /// <summary>
        /// Internal route to the private Device setter, so the key update and the null logging
        /// apply here as well.
        /// </summary>
        internal void SetDevice(Device device)
        { 
                Device = device;           
        }
    }
}
