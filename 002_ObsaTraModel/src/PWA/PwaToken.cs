/*
 * Access token response read from JSON: the token, an optional API key, the token type and an
 * optional lifetime from "expires_in".
 */
using Newtonsoft.Json;

namespace ObsaTra.Model.PWA
{
    [Serializable]
    public class PwaToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("x-api-key")]
        public string? ApiKey {  get; set; }

        [JsonProperty("token_type")]
        public string AccessType { get; set; }

        [JsonProperty("expires_in")]
        public int? ErexpiresIn {  get; set; }
    }
}
