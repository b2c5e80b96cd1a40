/*
 * Parameters for the Novacom provider: an API URL, an API key, and bearer user and password.
 * ApiKey and BearerPassword are encrypted in the JSON and decrypted after loading, keyed by Serial
 * or the master serial number. BearerUser and ApiUrl stay plain. The form hooks copy all four
 * fields, and equality compares all four but not Serial.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterNovacom : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterNovacom>
    {
        public string ApiUrl { get; set; }
        public string ApiKey { get; set; }
        public string BearerPassword { get; set; }
        public string BearerUser { get; set; }

        public SelfserviceRemotePointParameterNovacom()
        {
            ApiUrl = string.Empty;
            ApiKey = string.Empty;
            BearerPassword = string.Empty;
            BearerUser = string.Empty;
            Serial = string.Empty;
        }

        /// <summary>
        /// Serial is not preset, so it stays null when the input is empty.
        /// </summary>
        public SelfserviceRemotePointParameterNovacom(string parameters)
        {
            ApiUrl = string.Empty;
            ApiKey = string.Empty;
            BearerPassword = string.Empty;
            BearerUser = string.Empty;
            LoadParameter(parameters);
        }

        internal override bool SupportsSerialNumber()
        {
            // Returning true marks this provider as one that uses a serial number.
            return true;
        }

        internal override void ResetPasswords()
        {
            // Clears the user, the password and the API key. ApiUrl is kept.
            BearerPassword = string.Empty;
            BearerUser = string.Empty;
            ApiKey = string.Empty;
        }

        public override SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return SelfserviceRemotePointEnum.NOVACOM;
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
                ApiKey = string.Empty;
                BearerPassword = string.Empty;
                BearerUser = string.Empty;
                return;
            }

            try
            {
                JsonSerializerSettings serializerSettings = new()
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                // The JSON is read into a separate instance whose fields are copied below.
                SelfserviceRemotePointParameterNovacom? parametrierung = JsonConvert.DeserializeObject<SelfserviceRemotePointParameterNovacom>(parameter, serializerSettings);


                if (parametrierung != null)
                {
                    ApiUrl = parametrierung.ApiUrl;
                    ApiKey = parametrierung.ApiKey;
                    BearerPassword = parametrierung.BearerPassword;
                    BearerUser = parametrierung.BearerUser;
                    Serial = parametrierung.Serial;

                    // Runs after Serial is copied because GetCryptKey reads it, and it decrypts
                    // both secret fields.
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
            // Both secrets use the same key string, and Decript undoes each with that key.
            BearerPassword = Crypt.Encrypt(BearerPassword, serialNr);
            ApiKey = Crypt.Encrypt(ApiKey, serialNr);
        }

        internal override void Decript(string serialNr)
        {
            BearerPassword = Crypt.Decript(BearerPassword, serialNr);
            ApiKey = Crypt.Decript(ApiKey, serialNr);
        }

        public override void ApplyFormData(SelfserviceRemotePointFormData form)
        {
            // Serial is not taken from the form.
            ApiUrl = form.ApiUrl;
            ApiKey = form.ApiKey;
            BearerUser = form.BearerUser;
            BearerPassword = form.BearerPassword;
        }
        public override void FillFormData(SelfserviceRemotePointFormData form)
        {
            form.ApiUrl = ApiUrl;
            form.ApiKey = ApiKey;
            form.BearerUser = BearerUser;
            form.BearerPassword = BearerPassword;
        }

        #region IEquatable

        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterNovacom);
        }

        public bool Equals(SelfserviceRemotePointParameterNovacom? other)
        {
            // Serial is not part of this comparison or of the hash.
            return other is not null &&
                   ApiUrl == other.ApiUrl &&
                   ApiKey == other.ApiKey &&
                   BearerPassword == other.BearerPassword &&
                   BearerUser == other.BearerUser;
        }

        public override int GetHashCode()
        {
            // Each of the four fields is folded in with a fixed multiplier. Overflow wraps because
            // the arithmetic runs unchecked by default.
            int hashCode = -886583962;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ApiUrl);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ApiKey);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BearerPassword);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BearerUser);
            return hashCode;
        }

        #endregion IEquatable
    }
}
