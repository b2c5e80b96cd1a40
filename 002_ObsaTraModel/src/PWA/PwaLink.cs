/*
 * JSON link object holding a relation name and a target href.
 */
using Newtonsoft.Json;

namespace ObsaTra.Model.PWA
{
    [Serializable]
    public class PwaLink
    {
        [JsonProperty("rel")]
        public string Rel { get; set; }

        [JsonProperty("href")]
        public string Href { get; set; }
    }
}
