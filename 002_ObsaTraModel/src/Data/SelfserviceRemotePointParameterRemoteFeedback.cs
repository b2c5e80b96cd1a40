/*
 * Parameters for the remote-feedback provider: only an API URL beyond Serial. The type does not
 * override Encrypt, Decript or ResetPasswords, so it inherits the base no-ops and ToJson writes
 * the URL unchanged. The form hooks copy only the URL, and equality compares only the URL.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterRemoteFeedback : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterRemoteFeedback>
    {
        public string ApiUrl { get; set; }

        public SelfserviceRemotePointParameterRemoteFeedback()
        {
            ApiUrl = string.Empty;
            Serial = string.Empty;
        }

        /// <summary>
        /// Serial is not preset, so it stays null when the input is empty.
        /// </summary>
        public SelfserviceRemotePointParameterRemoteFeedback(string parameters)
        {
            ApiUrl = string.Empty;
            LoadParameter(parameters);
        }

        internal override bool SupportsSerialNumber()
        {
            // Returning false marks this provider as one that does not use a serial number.
            return false;
        }

        public override SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return SelfserviceRemotePointEnum.REMOTE_FEEDBACK;
        }

        /// <summary>
        /// lädt einen Json-string in das objekt
        /// </summary>
        /// <param name="json"></param>
        public override void LoadParameter(string parameter)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                // Empty input clears the URL. Serial keeps its current value.
                ApiUrl = string.Empty;
                return;
            }

            try
            {
                JsonSerializerSettings serializerSettings = new()
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                // The JSON is read into a separate instance whose fields are copied below.
                SelfserviceRemotePointParameterRemoteFeedback? parametrierung = JsonConvert.DeserializeObject<SelfserviceRemotePointParameterRemoteFeedback>(parameter, serializerSettings);


                // Only ApiUrl and Serial are copied from the loaded object; decryption is skipped
                // because this type has nothing to decrypt.
                if (parametrierung != null)
                {
                    ApiUrl = parametrierung.ApiUrl;
                    Serial = parametrierung.Serial;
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
        }
        public override void FillFormData(SelfserviceRemotePointFormData form)
        {
            form.ApiUrl = ApiUrl;
        }

        #region IEquatable

        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterRemoteFeedback);
        }

        public bool Equals(SelfserviceRemotePointParameterRemoteFeedback? other)
        {
            // Serial is not compared, so two objects that differ only in Serial are equal.
            return other is not null &&
                   ApiUrl == other.ApiUrl;
        }

        public override int GetHashCode()
        {
            // Folds in the URL's hash with a fixed multiplier. A null URL contributes 0.
            int hashCode = 711238356;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ApiUrl);
            return hashCode;
        }

        #endregion IEquatable
    }
}
