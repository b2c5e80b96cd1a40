/*
 * Operator record read from JSON, with its locations. It has helpers to copy its fields and to
 * build a copy that holds a given location list.
 */
using Newtonsoft.Json;

namespace ObsaTra.Model.PWA
{
    [Serializable]
    public class PwaOperator
    {
        [JsonProperty("operator_id")]
        public int? Id { get; set; }

        [JsonProperty("operator_name")]
        public string? Name { get; set; }

        [JsonProperty("operator_street")]
        public string? Street { get; set; }

        [JsonProperty("operator_postalcode")]
        public string? Postalcode { get; set; }

        [JsonProperty("operator_city")]
        public string? City { get; set; }

        [JsonProperty("operator_country")]
        public string? Country { get; set; }

        [JsonProperty("operator_country_iso_2")]
        public string? CountryIso2 { get; set; }

        [JsonProperty("operator_country_iso_3")]
        public string? CountryIso3 { get; set; }

        [JsonProperty("operator_contact_email")]
        public string? ContactEMail { get; set; }

        [JsonProperty("operator_contact_phone")]
        public string? ContactPhone { get; set; }

        [JsonProperty("operator_description")]
        public string? Description { get; set; }

        /// <summary>
        /// This property has no JsonProperty attribute, so Newtonsoft maps it by its property name.
        /// PwaFilter walks this list to build location and device rows.
        /// </summary>
        public List<PwaLocation>? Locations { get; set; }


        /// <summary>
        /// Copies all identity, address and contact fields but not Locations, so the target keeps
        /// its own location list. This differs from PwaLocation.Update, which copies Devices.
        /// </summary>
        public void Update(PwaOperator pwaOperator)
        {
            this.Id = pwaOperator.Id;
            this.Name = pwaOperator.Name;
            this.Street = pwaOperator.Street;
            this.Postalcode = pwaOperator.Postalcode;
            this.City = pwaOperator.City;
            this.Country = pwaOperator.Country;
            this.CountryIso2 = pwaOperator.CountryIso2;
            this.CountryIso3 = pwaOperator.CountryIso3;
            this.ContactEMail = pwaOperator.ContactEMail;
            this.ContactPhone = pwaOperator.ContactPhone;
            this.Description = pwaOperator.Description;
        }

        /// <summary>
        /// Update leaves Locations out, so the new operator gets exactly the given list and the
        /// source keeps its own.
        /// </summary>
        internal static PwaOperator NewOperator(PwaOperator op, List<PwaLocation> locations)
        {
            PwaOperator ret = new PwaOperator();
            ret.Update(op);
            ret.Locations = locations;
            return ret;
        }

    }
}
