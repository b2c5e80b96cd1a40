/*
 * Parameters for the MDB provider: nothing beyond Serial. There are no secret fields, so Encrypt
 * and Decript do nothing and ToJson writes Serial unchanged. Equality and the hash both depend on
 * Serial alone.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterMdb : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterMdb>
    {

        public SelfserviceRemotePointParameterMdb()
        {
            Serial = string.Empty;
        }

        /// <summary>
        /// Serial is not preset, so it stays null if no parameters are given.
        /// </summary>
        public SelfserviceRemotePointParameterMdb(string parameters)
        {
            LoadParameter(parameters);
        }

        internal override bool SupportsSerialNumber()
        {
            // Returning false marks this provider as one that does not use a serial number.
            return false;
        }

        /// <summary>
        /// Nothing to clear because the type holds no credentials.
        /// </summary>
        internal override void ResetPasswords()
        {
        }

        public override SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return SelfserviceRemotePointEnum.MDB;
        }

        /// <summary>
        /// lädt einen Json-string in das objekt
        /// </summary>
        /// <param name="json"></param>
        public override void LoadParameter(string parameter)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                // Empty input changes nothing. After the string constructor, this leaves Serial
                // null.
                return;
            }

            try
            {
                JsonSerializerSettings serializerSettings = new()
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                // The result is used to check whether the JSON is valid; only Serial is copied
                // from it.
                SelfserviceRemotePointParameterMdb? parametrierung = JsonConvert.DeserializeObject<SelfserviceRemotePointParameterMdb>(parameter, serializerSettings);

                if (parametrierung != null)
                {
                    Serial = parametrierung.Serial;
                    // Decript does nothing here, but GetCryptKey still runs and may query the data
                    // loader when Serial is empty.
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

        /// <summary>
        /// No secret fields, so there is nothing to transform.
        /// </summary>
        internal override void Encrypt(string serialNr)
        {
        }

        internal override void Decript(string serialNr)
        {
        }

        #region IEquatable

        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterMdb);
        }

        public bool Equals(SelfserviceRemotePointParameterMdb? other)
        {
            // Unlike most sibling types, equality here is decided by Serial.
            return other is not null &&
                   Serial == other.Serial;
        }

        public override int GetHashCode()
        {
            // The constant product is computed unchecked and may wrap. The hash of Serial is then
            // added, with 0 for a null Serial.
            int hashCode = unchecked(711238356 * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Serial);
            return hashCode;
        }

        #endregion IEquatable
    }
}
