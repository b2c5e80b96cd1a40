/*
 * Parameters for the Ibelsa provider: an API URL plus API, client and system keys. All three keys
 * are encrypted together on ToJson and decrypted together after loading, with Serial or the master
 * serial number as the key. Unlike the other providers, both constructors preset Serial to an
 * empty string.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterIbelsa : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterIbelsa>
    {
        public string ApiUrl { get; set; }
        public string ApiKey { get; set; }

        public string ClientKey { get; set; }

        public string SystemKey { get; set; }

        public SelfserviceRemotePointParameterIbelsa()
        {
            Serial = string.Empty;
            ApiUrl = string.Empty;
            ApiKey = string.Empty;
            ClientKey = string.Empty;
            SystemKey = string.Empty;
        }

        /// <summary>
        /// Presetting Serial means it is "" rather than null when the input is empty.
        /// </summary>
        public SelfserviceRemotePointParameterIbelsa(string parameters)
        {
            Serial = string.Empty;
            ApiUrl = string.Empty;
            ApiKey = string.Empty;
            ClientKey = string.Empty;
            SystemKey = string.Empty;
            LoadParameter(parameters);
        }

        public override SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return SelfserviceRemotePointEnum.IBELSA;
        }

        internal override bool SupportsSerialNumber()
        {
            // Returning true marks this provider as one that uses a serial number.
            return true;
        }

        internal override void ResetPasswords()
        {
            // Clears all three keys. ApiUrl and Serial are kept.
            ApiKey = string.Empty;
            ClientKey = string.Empty;
            SystemKey = string.Empty;
        }

        internal override void Encrypt(string serialNr)
        {
            // Decript must undo the keys with the same key string; the order of the three calls
            // makes no difference to that.
            ApiKey = Crypt.Encrypt(ApiKey, serialNr);
            ClientKey = Crypt.Encrypt(ClientKey, serialNr);
            SystemKey = Crypt.Encrypt(SystemKey, serialNr);
        }

        internal override void Decript(string serialNr)
        {
            ApiKey = Crypt.Decript(ApiKey, serialNr);
            ClientKey = Crypt.Decript(ClientKey, serialNr);
            SystemKey = Crypt.Decript(SystemKey, serialNr);
        }

        /// <summary>
        /// lädt einen Json-string in das objekt
        /// </summary>
        /// <param name="json"></param>
        public override void LoadParameter(string parameter)
        {
            // Empty input clears the URL and the three keys. Serial keeps its preset value.
            if (string.IsNullOrEmpty(parameter))
            {
                ApiUrl = string.Empty;
                ApiKey = string.Empty;
                ClientKey = string.Empty;
                SystemKey = string.Empty;
                return;
            }

            try
            {
                JsonSerializerSettings serializerSettings = new()
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                // The JSON is read into a separate instance whose fields are copied below.
                SelfserviceRemotePointParameterIbelsa? parametrierung = JsonConvert.DeserializeObject<SelfserviceRemotePointParameterIbelsa>(parameter, serializerSettings);

                if (parametrierung != null)
                {
                    ApiUrl = parametrierung.ApiUrl;
                    ApiKey = parametrierung.ApiKey;
                    ClientKey = parametrierung.ClientKey;
                    SystemKey = parametrierung.SystemKey;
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

        public override void ApplyFormData(SelfserviceRemotePointFormData form)
        {
            // Serial is not taken from the form.
            ApiUrl = form.ApiUrl;
            ApiKey = form.ApiKey;
            ClientKey = form.ClientKey;
            SystemKey = form.SystemKey;
        }
        public override void FillFormData(SelfserviceRemotePointFormData form)
        {
            form.ApiUrl = ApiUrl;
            form.ApiKey = ApiKey;
            form.ClientKey = ClientKey;
            form.SystemKey = SystemKey;
        }

        #region IEquatable

        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterIbelsa);
        }

        public bool Equals(SelfserviceRemotePointParameterIbelsa? other)
        {
            // Serial is not part of equality, so two objects that differ only in Serial are equal.
            return other is not null &&
                   ApiUrl == other.ApiUrl &&
                   ApiKey == other.ApiKey &&
                   ClientKey == other.ClientKey &&
                   SystemKey == other.SystemKey;
        }

        public override int GetHashCode()
        {
            // Each of the four fields is folded in with a fixed multiplier. Overflow wraps because
            // the arithmetic runs unchecked by default.
            int hashCode = 1569254998;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ApiUrl);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ApiKey);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ClientKey);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SystemKey);
            return hashCode;
        }

        #endregion IEquatable
    }
}
