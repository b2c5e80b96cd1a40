/*
 * Holds one remote device as deserialized from the API's JSON, with snake_case names mapped
 * through JsonProperty. It offers helpers that format the version, supply a non-null id and decide
 * whether the device counts as online. Update copies every mapped field from another instance in
 * place, so code that holds a reference to this object sees the new values.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Tools;

namespace ObsaTra.Model.PWA
{
    [Serializable]
    public class PwaDevice
    {
        [JsonProperty("device_id")]
        public int? Id { get; set; }

        [JsonProperty("device_name")]
        public string? Name { get; set; }

        [JsonProperty("device_serial")]
        public long? SerialNumber { get; set; }

        [JsonProperty("device_configuration_hash")]
        public string? ConfigurationHash { get; set; }

        [JsonProperty("device_operating_mode")]
        public string? OperatingMode { get; set; }

        [JsonProperty("device_is_online")]
        public bool DeviceIsOnline { get; set; }

        [JsonProperty("device_last_online_ts")]
        public long? LastOnlineTimestamp { get; set; }

        [JsonProperty("device_hw_platform")]
        public string? HwPlattform { get; set; }

        [JsonProperty("device_interconnection_type")]
        public int? InterconnectionType { get; set; }

        [JsonProperty("device_version_major")]
        public int? SoftwareVersionMajor { get; set; }

        [JsonProperty("device_version_variant")]
        public int? SoftwareVersionVariant { get; set; }

        [JsonProperty("device_version_minor")]
        public int? SoftwareVersionMinor { get; set; }

        [JsonProperty("device_version_rc")]
        public int? VersionRc { get; set; }

        [JsonProperty("location_street")]
        public string? LocationStreet { get; set; }

        [JsonProperty("location_postalcode")]
        public string? LocationPostalcode { get; set; }

        [JsonProperty("location_city")]
        public string? LocationCity { get; set; }

        [JsonProperty("location_country")]
        public string? LocationCountry { get; set; }

        [JsonProperty("location_country_iso2")]
        public string? LocationCountryIso2 { get; set; }

        [JsonProperty("location_id")]
        public string? LocationId { get; set; }

        [JsonProperty("location_name")]
        public string? LocationName { get; set; }

        [JsonProperty("operator_id")]
        public string? OperatorId { get; set; }

        [JsonProperty("operator_name")]
        public string? OperatorName { get; set; }

        /// <summary>
        /// A missing part is shown as "?". For example, major 61, variant 2, no minor and RC 3 give
        /// "61.2.? (RC3)".
        /// </summary>
        private string? GetVersionStr(int? vers)
        {
            return vers.HasValue ? "" + vers : "?";
        }

        internal string GetSoftwareVersion()
        {
            string tmpSoftware =
                 GetVersionStr(SoftwareVersionMajor) + "." +
                 GetVersionStr(SoftwareVersionVariant) + "." +
                 GetVersionStr(SoftwareVersionMinor);

            if (VersionRc.HasValue)
            {
                tmpSoftware += " (RC" + VersionRc + ")";
            }

            return tmpSoftware;
        }

        internal int GetId()
        {
            // int.MinValue is returned when no id is present, and that value is then passed on to
            // API calls.
            return Id ?? int.MinValue;
        }

        internal bool IsOnline()
        {
            // Online requires both the online flag and a last-online timestamp; the flag alone is
            // not enough.
            return DeviceIsOnline && LastOnlineTimestamp.HasValue;
        }

        public void Update(PwaDevice updatedDevice)
        {
            Id = updatedDevice.Id;
            Name = updatedDevice.Name;
            SerialNumber = updatedDevice.SerialNumber;
            ConfigurationHash = updatedDevice.ConfigurationHash;
            OperatingMode = updatedDevice.OperatingMode;
            DeviceIsOnline = updatedDevice.DeviceIsOnline;
            LastOnlineTimestamp = updatedDevice.LastOnlineTimestamp;
            HwPlattform = updatedDevice.HwPlattform;
            InterconnectionType = updatedDevice.InterconnectionType;
            SoftwareVersionMajor = updatedDevice.SoftwareVersionMajor;
            SoftwareVersionVariant = updatedDevice.SoftwareVersionVariant;
            SoftwareVersionMinor = updatedDevice.SoftwareVersionMinor;
            VersionRc = updatedDevice.VersionRc;
            LocationStreet = updatedDevice.LocationStreet;
            LocationPostalcode = updatedDevice.LocationPostalcode;
            LocationCity = updatedDevice.LocationCity;
            LocationCountry = updatedDevice.LocationCountry;
            LocationCountryIso2 = updatedDevice.LocationCountryIso2;
            LocationId = updatedDevice.LocationId;
            LocationName = updatedDevice.LocationName;
            OperatorId = updatedDevice.OperatorId;
            OperatorName = updatedDevice.OperatorName;
        }

        /// <summary>
        /// Unlike GetSoftwareVersion, missing parts become 0 here rather than "?".
        /// </summary>
        internal SsaVersion GetSsaVersion()
        {
            return new SsaVersion()
            {
                Major = SoftwareVersionMajor ?? 0,
                Minor = SoftwareVersionMinor ?? 0,
                Variant = SoftwareVersionVariant ?? 0,
                RC = VersionRc ?? 0
            };
        }
    }
}
