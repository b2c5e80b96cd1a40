using Newtonsoft.Json;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class DspiDevice : SmartProduct, IEquatable<DspiDevice>
    {
        /// <summary>
        /// Setting the device also writes its id into the DB key, or int.MinValue when no device is
        /// set.
        /// </summary>
        private Device _device;

        public Device Device
        {
            get { return _device; }
            private set
            {
                _device = value;
                if (value == null)
                {
                    _dBKey.Key1.KeyInt32 = int.MinValue;
                }
                else
                {
                    _dBKey.Key1.KeyInt32 = value.Id;
                }
            }
        }
        public int Address { get; set; }
        public bool BillingActive { get; set; } 

        

        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public DspiDevice() : base()
        {
        }

        public DspiDevice(short moduleNr) : base()
        {
            ModuleNr = moduleNr;
        }

        #region [Hilfmethoden]

        /// <summary>
        /// The device reference is shared with the source rather than cloned.
        /// </summary>
        public static DspiDevice? Clone(DspiDevice? item)
        {
            if (item == null)
            {
                return null;
            }
            DspiDevice cloned = new DspiDevice(item.ModuleNr);
            cloned.Update(item);
            cloned.Device = item.Device;
            return cloned;
        }
        #endregion [Hilfmethoden]
        #region [override methoden]
        public override bool Equals(object? obj)
        {
            return Equals(obj as DspiDevice);
        }

        public bool Equals(DspiDevice? other)
        {
            // Device must not be null, or this throws. The device's key is compared with the other
            // object's own DBKey.
            return other != null &&
                   this.Device.DBKey.Equals(other.DBKey) &&
                   Address == other.Address &&
                   BillingActive == other.BillingActive;
        }

        public override int GetHashCode()
        {
            int hashCode = -2100254788;
            // The device enters only by its database key, like in Equals; a missing Device is allowed.
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.Device);
            hashCode = hashCode * -1521134295 + Address.GetHashCode();
            hashCode = hashCode * -1521134295 + BillingActive.GetHashCode();
            return hashCode;
        }
        #endregion [override methoden]
        #region [internale methoden]

        /// <summary>
        /// Übernehme alle Inhalte außer die für die Datenbank interne Id
        /// dadurch können alle Detail überschrieben werden.
        /// Die Id wird gebraucht um den Datensatz eindeutig in der Datenbank zu identifizieren.
        /// Mit Update() kann ein geholtes Produkt aus der Datenbank überschrieben werden.
        /// </summary>
        internal void Update(DspiDevice dspiDevices)
        {
            Address = dspiDevices.Address;
            BillingActive = dspiDevices.BillingActive;
        }

        internal void SetDevice(Device device)
        {
            this.Device = device;
        }

        internal override string GetTechnicalDescription()
        {
            return "DspiDevice " + this.Device.DBKey.ToString();
        }
        #endregion [internale methoden]
    }
}
