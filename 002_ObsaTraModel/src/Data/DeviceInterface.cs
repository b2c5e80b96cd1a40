/*
 * Describes how a device is attached: an interface kind in Type plus a SerialInterface for serial
 * kinds or a NetworkInterface for the network kind. Instances come from the factory methods, which
 * check that the parameters fit the kind, or from Newtonsoft.Json through the JsonProperty-marked
 * private setters. IsSerial and IsNetwork ask MuxInterface about Type. GetPortSelection,
 * GetDescription and GetTechnicalDescription branch on those checks and forward to the matching
 * parameter object. Equality and hashing cover Type and both parameter objects through their own
 * Equals and GetHashCode.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class DeviceInterface : IEquatable<DeviceInterface>
    {
        [JsonProperty]
        public InterfaceBaseTypeEnum Type { get; private set; }

        [JsonProperty]
        public SerialInterface? Serial { get; private set; }

        [JsonProperty]
        public NetworkInterface? Network { get; private set; }

        [JsonIgnore]
        public bool IsNone { get { return Type == InterfaceBaseTypeEnum.NONE; } }

        /// <summary>
        /// Decided from Type alone; whether Serial is actually filled depends on how the instance
        /// was built.
        /// </summary>
        [JsonIgnore]
        public bool IsSerial { get { return MuxInterface.UsesSerialInterface(Type); } }

        [JsonIgnore]
        public bool IsNetwork { get { return MuxInterface.UsesNetworkInterface(Type); } }

        /// <summary>
        /// Leaves Type at its enum default and both parameter objects null; JSON deserialization
        /// and None() rely on it.
        /// </summary>
        public DeviceInterface()
        {
        }

        public static DeviceInterface None()
        {
            return new DeviceInterface();
        }

        /// <summary>
        /// Rejects every kind that MuxInterface classes as serial or network, so instances built
        /// here always have Serial and Network null.
        /// </summary>
        public static DeviceInterface WithoutParameters(InterfaceBaseTypeEnum type)
        {
            if (MuxInterface.UsesSerialInterface(type) || MuxInterface.UsesNetworkInterface(type))
            {
                throw new ArgumentException("Der Typ " + type.ToString() + " braucht Parameter.", nameof(type));
            }

            return new DeviceInterface
            {
                Type = type
            };
        }

        public static DeviceInterface ForSerial(SerialInterface serial)
        {
            if (serial == null)
            {
                throw new ArgumentNullException(nameof(serial));
            }

            // Type is taken from serial.InterfaceBaseType below, so Type and Serial agree for
            // every instance built here.
            if (!MuxInterface.UsesSerialInterface(serial.InterfaceBaseType))
            {
                throw new ArgumentException("Kein serieller Typ: " + serial.InterfaceBaseType.ToString(), nameof(serial));
            }

            return new DeviceInterface
            {
                Type = serial.InterfaceBaseType,
                Serial = serial
            };
        }

        public static DeviceInterface ForNetwork(NetworkInterface network)
        {
            if (network == null)
            {
                throw new ArgumentNullException(nameof(network));
            }

            // Type is set to NETWORK without inspecting the network object.
            return new DeviceInterface
            {
                Type = InterfaceBaseTypeEnum.NETWORK,
                Network = network
            };
        }

        public static DeviceInterface Clone(DeviceInterface? item)
        {
            // A null source gives a None() instance, never null, so callers can use the result
            // directly.
            if (item == null)
            {
                return None();
            }
            return new DeviceInterface()
            {
                Type = item.Type,
                Serial = SerialInterface.Clone(item.Serial),
                Network = NetworkInterface.Clone(item.Network)
            };
        }

        /// <summary>
        /// Liefert die Port-Auswahl passend zum Schnittstellentyp.
        /// </summary>
        public SerialInterfacePortEnum GetPortSelection()
        {
            if (IsSerial)
            {
                // The null-forgiving access depends on Serial being set whenever Type is serial,
                // as ForSerial ensures.
                return Serial!.GetSerialInterfacePortEnum();
            }

            // Kinds without serial parameters map by name: USB and HTTP get their own port value,
            // and any other kind, the network kind included, gives NONE.
            return Type switch
            {
                InterfaceBaseTypeEnum.USB => SerialInterfacePortEnum.USB,
                InterfaceBaseTypeEnum.HTTP => SerialInterfacePortEnum.HTTP,
                _ => SerialInterfacePortEnum.NONE,
            };
        }

        public string GetDescription()
        {
            // Checked in this order: serial, network, then none, which gives an empty string; any
            // remaining kind shows its translated enum name.
            if (IsSerial)
            {
                return Serial!.GetDescription();
            }

            if (IsNetwork)
            {
                return Network!.GetDescription();
            }

            if (IsNone)
            {
                return "";
            }

            return Util.EnumTranslate(Type);
        }

        internal string GetTechnicalDescription()
        {
            if (IsSerial)
            {
                return Serial!.GetTechnicalDescription();
            }

            if (IsNetwork)
            {
                // Only the network object's Id is shown, not its own description.
                return "NetworkInterface Id:" + Network!.Id;
            }

            return "Interface " + Type.ToString();
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as DeviceInterface);
        }

        public bool Equals(DeviceInterface? other)
        {
            // Both parameter objects are compared by their own Equals, so two instances built from
            // separate but equal parameter objects are equal.
            return other != null &&
                   Type == other.Type &&
                   EqualityComparer<SerialInterface?>.Default.Equals(Serial, other.Serial) &&
                   EqualityComparer<NetworkInterface?>.Default.Equals(Network, other.Network);
        }

        public override int GetHashCode()
        {
            // Each member is folded in by multiplying the running value and adding its hash;
            // overflow wraps in the default unchecked context. A null parameter object adds 0.
            int hashCode = 1716581329;
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + (Serial == null ? 0 : Serial.GetHashCode());
            hashCode = hashCode * -1521134295 + (Network == null ? 0 : Network.GetHashCode());
            return hashCode;
        }
    }
}
