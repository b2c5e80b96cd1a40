/*
 * Flat JSON record of one device looked up by serial. It holds the device's version parts, its
 * last online timestamp, the name and address of its location and operator, and related links.
 */
using Newtonsoft.Json;

namespace ObsaTra.Model.PWA
{
    public class PwaSerial
    {
        /// <summary>
        /// The value-type fields here are not nullable, so any of them missing from the JSON keeps
        /// 0.
        /// </summary>
        [JsonProperty("device_serial")]
        public long DeviceSerial { get; set; }

        [JsonProperty("device_id")]
        public int DeviceId { get; set; }

        [JsonProperty("device_name")]
        public string DeviceName { get; set; }

        /// <summary>
        /// Typed as object, so it holds whatever JSON value arrives, with no fixed shape.
        /// </summary>
        [JsonProperty("device_configuration_hash")]
        public object DeviceConfigurationHash { get; set; }

        [JsonProperty("device_operating_mode")]
        public string DeviceOperatingMode { get; set; }

        /// <summary>
        /// Stored as a raw long; no unit conversion is done here.
        /// </summary>
        [JsonProperty("device_last_online_ts")]
        public long DeviceLastOnlineTimestamp { get; set; }

        /// <summary>
        /// The version is split over the major, variant, minor and rc fields, and no version string
        /// is built here.
        /// </summary>
        [JsonProperty("device_version_major")]
        public int DeviceVersionMajor { get; set; }

        [JsonProperty("device_version_variant")]
        public int DeviceVersionVariant { get; set; }

        [JsonProperty("device_version_minor")]
        public int DeviceVersionMinor { get; set; }

        [JsonProperty("device_version_rc")]
        public int DeviceVersionRc { get; set; }

        [JsonProperty("location_street")]
        public string LocationStreet { get; set; }

        [JsonProperty("location_postalcode")]
        public string LocationPostalCode { get; set; }

        [JsonProperty("location_city")]
        public string LocationCity { get; set; }

        [JsonProperty("location_country")]
        public string LocationCountry { get; set; }

        [JsonProperty("location_country_iso2")]
        public string LocationCountryIso2 { get; set; }

        [JsonProperty("location_id")]
        public int LocationId { get; set; }

        [JsonProperty("location_name")]
        public string LocationName { get; set; }

        [JsonProperty("operator_id")]
        public int OperatorId { get; set; }

        [JsonProperty("operator_name")]
        public string OperatorName { get; set; }

        [JsonProperty("links")]
        public PwaLink[] Links { get; set; }

    }
}
