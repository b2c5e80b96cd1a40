/*
 * Tunnel settings read from JSON: the internal and external ports, a timeout and a module number.
 */
using Newtonsoft.Json;

namespace ObsaTra.Model.PWA
{
    [Serializable]
    public class PwaTunnel
    {
        [JsonProperty("port_intern")]
        public int PortIntern { get; set; }

        [JsonProperty("port_extern")]
        public int PortExtern { get; set; }

        [JsonProperty("timeout")]
        public int TimeOut { get; set; }

        [JsonProperty("modul_nr")]
        public int ModulNr { get; set; }
    }
}
