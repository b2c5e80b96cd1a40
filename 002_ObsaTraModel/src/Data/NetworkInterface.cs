/*
 * Describes one network endpoint of a module: an id, an address stored as a long, a port and a
 * protocol. Id doubles as the first database key part. Update copies only the endpoint values, and
 * Clone sets the Id afterwards. GetDescription builds a one-line text from these values.
 */
using System;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class NetworkInterface : SmartProduct, IEquatable<NetworkInterface>
    {
        /// <summary>
        /// Backing field for Id. The Id setter also writes the value into the first database key
        /// part.
        /// </summary>
        private int _id;

        public int Id
        {
            get { return _id; }
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }

        public long Ip { get; set; }

        public int Port { get; set; }

        public NetworkProtocolEnum Protocol { get; set; }


        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public NetworkInterface()
        {
        }

        public NetworkInterface(short moduleNr)
        {
            this.ModuleNr = moduleNr;
        }

        /// <summary>
        /// Returns null for null input. Id is set after Update because Update does not copy it, and
        /// setting it also fills the clone's database key.
        /// </summary>
        public static NetworkInterface Clone(NetworkInterface item)
        {
            if (item == null) { return null; }
            var clone = new NetworkInterface(item.ModuleNr);
            clone.Update(item);
            clone.Id = item.Id;
            return clone;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NetworkInterface);
        }

        /// <summary>
        /// Equality covers Id and the endpoint values, but not ModuleNr.
        /// </summary>
        public bool Equals(NetworkInterface other)
        {
            return other != null &&
                   Id == other.Id &&
                   Ip == other.Ip &&
                   Port == other.Port &&
                   Protocol == other.Protocol;
        }

        public override int GetHashCode()
        {
            var hashCode = 544967642;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + Ip.GetHashCode();
            hashCode = hashCode * -1521134295 + Port.GetHashCode();
            hashCode = hashCode * -1521134295 + Protocol.GetHashCode();
            return hashCode;
        }

        internal void Update(NetworkInterface networkInterfaces)
        {
            Ip = networkInterfaces.Ip;
            Port = networkInterfaces.Port;
            Protocol =  networkInterfaces.Protocol;
        }

        override internal string GetTechnicalDescription()
        {
            return "NetworkInterface " + Id;
        }

        /// <summary>
        /// Joins the network label text, the translated protocol name, the port and the address
        /// converted from its long form, separated by spaces.
        /// </summary>
        public string GetDescription()
        {
            return Ausgabetexte.InterfaceBaseTypeEnum_NETWORK + " "  
                    + Util.EnumTranslate( Protocol )
                     + " " + Port + " " + Util.LongToIp(Ip);
        }
    }
}
