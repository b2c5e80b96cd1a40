/*
 * Parameters for the Casablanca provider: an API URL and an API key on top of Serial. Only ApiKey
 * is encrypted on the way out and decrypted on the way in, using Serial or, when Serial is empty,
 * the master serial number as the key. The form hooks copy both fields to and from the form, and
 * equality uses only these two fields.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterCasablanca : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterCasablanca>
    {
        public string ApiUrl { get; set; }
        /// <summary>
        /// Plain in memory between calls. ToJson writes it encrypted, and LoadParameter decrypts
        /// it.
        /// </summary>
        public string ApiKey { get; set; }

        public SelfserviceRemotePointParameterCasablanca()
        {
            ApiUrl = string.Empty;
            ApiKey = string.Empty;
            Serial = string.Empty;
        }

        /// <summary>
        /// Serial is not preset, so it stays null when the input is empty, and the crypt key then
        /// comes from the master serial number.
        /// </summary>
        public SelfserviceRemotePointParameterCasablanca(string parameters)
        {
            ApiUrl = string.Empty;
            ApiKey = string.Empty;
            LoadParameter(parameters);
        }

        internal override bool SupportsSerialNumber()
        {
            // Returning true marks this provider as one that uses a serial number.
            return true;
        }

        internal override void ResetPasswords()
        {
            // Clears only the key. ApiUrl and Serial are kept.
            ApiKey = string.Empty;
        }

        public override SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return SelfserviceRemotePointEnum.CASABLANCA;
        }

        /// <summary>
        /// lädt einen Json-string in das objekt
        /// </summary>
        /// <param name="json"></param>
        public override void LoadParameter(string parameter)
        {
            // Unlike the base type, empty input clears both fields. Serial keeps its current
            // value.
            if (string.IsNullOrEmpty(parameter))
            {
                ApiUrl = string.Empty;
                ApiKey = string.Empty;
                return;
            }

            try
            {
                JsonSerializerSettings serializerSettings = new()
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                // The JSON is read into a separate instance whose fields are copied below, so the
                // base LoadParameter is not needed.
                SelfserviceRemotePointParameterCasablanca? parametrierung = JsonConvert.DeserializeObject<SelfserviceRemotePointParameterCasablanca>(parameter, serializerSettings);


                if (parametrierung != null)
                {
                    ApiUrl = parametrierung.ApiUrl;
                    ApiKey = parametrierung.ApiKey;
                    // Serial must be copied before Decript because GetCryptKey reads it.
                    Serial = parametrierung.Serial;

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
            // The same key must be passed to Decript to get the plain key back.
            ApiKey = Crypt.Encrypt(ApiKey, serialNr);
        }

        internal override void Decript(string serialNr)
        {
            ApiKey = Crypt.Decript(ApiKey, serialNr);
        }

        public override void ApplyFormData(SelfserviceRemotePointFormData form)
        {
            // Serial is not taken from the form, so the crypt key does not change here.
            ApiUrl = form.ApiUrl;
            ApiKey = form.ApiKey;
        }
        public override void FillFormData(SelfserviceRemotePointFormData form)
        {
            form.ApiUrl = ApiUrl;
            form.ApiKey = ApiKey;
        }

        #region IEquatable

        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterCasablanca);
        }

        public bool Equals(SelfserviceRemotePointParameterCasablanca? other)
        {
            // Serial is left out of this comparison and of GetHashCode.
            return other is not null &&
                   ApiUrl == other.ApiUrl &&
                   ApiKey == other.ApiKey;
        }

        public override int GetHashCode()
        {
            int hashCode = -886583962;
            // Each field's hash is folded in with a fixed multiplier. Overflow wraps because the
            // arithmetic runs unchecked by default.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ApiUrl);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ApiKey);
            return hashCode;
        }

        #endregion IEquatable
    }
}
