/*
 * Location record read from JSON, with its devices. It has helpers to copy its fields and to build
 * a copy that holds a different device list.
 */
using Newtonsoft.Json;

namespace ObsaTra.Model.PWA
{
    [Serializable]
    public class PwaLocation
    {
        [JsonProperty("location_id")]
        public int? Id { get; set; }

        [JsonProperty("location_name")]
        public string? Name { get; set; }

        /// <summary>
        /// This property has no JsonProperty attribute, so Newtonsoft maps it by its property name.
        /// NewLocation replaces it after a copy.
        /// </summary>
        public List<PwaDevice>? Devices { get; set; }

        [JsonProperty("location_street")]
        public string? Street { get; set; }

        [JsonProperty("location_postalcode")]
        public string? Postalcode { get; set; }

        [JsonProperty("location_city")]
        public string? City { get; set; }

        [JsonProperty("location_country")]
        public string? Country { get; set; }

        [JsonProperty("location_country_iso_2")]
        public string? CountryIso2 { get; set; }

        [JsonProperty("location_country_iso_3")]
        public string? CountryIso3 { get; set; }

        [JsonProperty("location_contact_email")]
        public string? ContactEMail { get; set; }

        [JsonProperty("location_contact_phone")]
        public string? ContactPhone { get; set; }

        [JsonProperty("location_description")]
        public string? Description { get; set; }

        /// <summary>
        /// Copies every field, Devices included, as references to the other object's values, so
        /// both locations then share one device list.
        /// </summary>
        public void Update(PwaLocation other)
        {
            this.Id = other.Id;
            this.Name = other.Name;
            this.Devices = other.Devices;
            this.Street = other.Street;
            this.Postalcode = other.Postalcode;
            this.City = other.City;
            this.Country = other.Country;
            this.CountryIso2 = other.CountryIso2;
            this.CountryIso3 = other.CountryIso3;
            this.ContactEMail = other.ContactEMail;
            this.ContactPhone = other.ContactPhone;
            this.Description = other.Description;
        }

        /// <summary>
        /// Copies the location, then replaces its device list, so the result holds the given
        /// devices and not the source's. The source object itself is left unchanged.
        /// </summary>
        internal static PwaLocation NewLocation(PwaLocation location, List<PwaDevice> devices)
        {
            PwaLocation ret = new PwaLocation();
            ret.Update(location);
            ret.Devices = devices;
            return ret;
        }
    }
}
