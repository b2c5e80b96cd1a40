/*
 * Parameters for the MyCompanee provider: an API URL, bearer user and password, and a location
 * UUID. Only BearerPassword is encrypted in the JSON, keyed by Serial or the master serial number.
 * The form hooks copy all four fields, and equality compares all four but not Serial.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterMyCompanee : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterMyCompanee>
    {
        public string ApiUrl { get; set; }

        public string BearerPassword { get; set; }

        public string BearerUser { get; set; }

        /// <summary>
        /// Stored in plain text and not encrypted.
        /// </summary>
        public string LocationUuid { get; set; }

        public SelfserviceRemotePointParameterMyCompanee()
        {
            ApiUrl = string.Empty;
            BearerPassword = string.Empty;
            BearerUser = string.Empty;
            LocationUuid = string.Empty;
            Serial = string.Empty;
        }

        /// <summary>
        /// Serial is not preset, so it stays null when the input is empty.
        /// </summary>
        public SelfserviceRemotePointParameterMyCompanee(string parameters)
        {
            ApiUrl = string.Empty;
            BearerPassword = string.Empty;
            BearerUser = string.Empty;
            LocationUuid = string.Empty;
            LoadParameter(parameters);
        }

        internal override bool SupportsSerialNumber()
        {
            // Returning true marks this provider as one that uses a serial number.
            return true;
        }

        internal override void ResetPasswords()
        {
            // Clears both credentials. ApiUrl and LocationUuid are kept.
            BearerPassword = string.Empty;
            BearerUser = string.Empty;
        }

        public override SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return SelfserviceRemotePointEnum.MYCOMPANEE;
        }

        /// <summary>
        /// lädt einen Json-string in das objekt
        /// </summary>
        /// <param name="json"></param>
        public override void LoadParameter(string parameter)
        {
            // Empty input clears the four provider fields. Serial keeps its current value.
            if (string.IsNullOrEmpty(parameter))
            {
                ApiUrl = string.Empty;
                BearerPassword = string.Empty;
                BearerUser = string.Empty;
                LocationUuid = string.Empty;
                return;
            }

            try
            {
                JsonSerializerSettings serializerSettings = new()
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                // The JSON is read into a separate instance whose fields are copied below.
                SelfserviceRemotePointParameterMyCompanee? parametrierung = JsonConvert.DeserializeObject<SelfserviceRemotePointParameterMyCompanee>(parameter, serializerSettings);


                if (parametrierung != null)
                {
                    ApiUrl = parametrierung.ApiUrl;
                    BearerPassword = parametrierung.BearerPassword;
                    BearerUser = parametrierung.BearerUser;
                    LocationUuid = parametrierung.LocationUuid;
                    Serial = parametrierung.Serial;

                    // Runs after Serial is copied because GetCryptKey reads it.
                    Decript(GetCryptKey());
                }
                else
                {
                    // A null result is raised as a JsonException so it is logged by the catch
                    // below.
                    throw new JsonException("Fehler beim Deserialisieren der JSON-Zeichenkette.");
                }

            }
            catch (JsonException ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler beim Deserialisieren der JSON-Zeichenkette: " + ex.Message);
            }
        }

        internal override void Encrypt(string serialNr)
        {
            // BearerUser and LocationUuid stay plain. Only the password is encrypted.
            BearerPassword = Crypt.Encrypt(BearerPassword, serialNr);
        }

        internal override void Decript(string serialNr)
        {
            BearerPassword = Crypt.Decript(BearerPassword, serialNr);
        }

        public override void ApplyFormData(SelfserviceRemotePointFormData form)
        {
            // Serial is not taken from the form.
            ApiUrl = form.ApiUrl;
            BearerUser = form.BearerUser;
            BearerPassword = form.BearerPassword;
            LocationUuid = form.LocationUuid;
        }
        public override void FillFormData(SelfserviceRemotePointFormData form)
        {
            form.ApiUrl = ApiUrl;
            form.BearerUser = BearerUser;
            form.BearerPassword = BearerPassword;
            form.LocationUuid = LocationUuid;
        }

        #region IEquatable

        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterMyCompanee);
        }

        public bool Equals(SelfserviceRemotePointParameterMyCompanee? other)
        {
            // Serial is not part of this comparison or of the hash.
            return other is not null &&
                   ApiUrl == other.ApiUrl &&
                   BearerPassword == other.BearerPassword &&
                   BearerUser == other.BearerUser &&
                   LocationUuid == other.LocationUuid;
        }

        public override int GetHashCode()
        {
            // Each of the four fields is folded in with a fixed multiplier. Overflow wraps because
            // the arithmetic runs unchecked by default.
            int hashCode = 711238356;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ApiUrl);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BearerPassword);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BearerUser);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LocationUuid);
            return hashCode;
        }

        #endregion IEquatable
    }
}
