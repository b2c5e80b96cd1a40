/*
 * Parameter set for a ticket remote point whose only value is Serial; it holds no credentials, so
 * Encrypt, Decript and ResetPasswords are empty. LoadParameter reads Serial from a JSON string and
 * leaves everything else alone, and equality and hashing depend on Serial only.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterSaTicket : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterSaTicket>
    {
        // Konstruktoren
        public SelfserviceRemotePointParameterSaTicket()
        {
            Serial = string.Empty;
        }

        /// <summary>
        /// No defaults are set before loading, so Serial stays null unless the JSON supplies it.
        /// </summary>
        public SelfserviceRemotePointParameterSaTicket(string parameters)
        {
            LoadParameter(parameters);
        }

        internal override bool SupportsSerialNumber() { return false; }

        internal override void ResetPasswords()
        {
        }

        // Methoden
        public override SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return SelfserviceRemotePointEnum.SA_TICKET;
        }

        public override void LoadParameter(string parameter)
        {
            // Null or empty input returns at once without touching Serial, so the parameterless
            // constructor's empty string or an earlier loaded value is kept.
            if (string.IsNullOrEmpty(parameter))
            {
                return;
            }

            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Include
                };
                // The deserialised object is checked for null; only Serial is copied from it.
                SelfserviceRemotePointParameterSaTicket obj = JsonConvert.DeserializeObject<SelfserviceRemotePointParameterSaTicket>(parameter, settings);
                if (obj != null)
                {
                    Serial = obj.Serial;
                    // Decript is empty in this class, so this call changes no value here.
                    Decript(GetCryptKey());
                }
                else
                {
                    // A JSON text of null deserialises to null; the throw hands that case to the
                    // catch below, which logs it instead of letting it reach the caller.
                    throw new JsonException("Fehler beim Deserialisieren der JSON-Zeichenkette.");
                }
            }
            catch (JsonException ex)
            {
                // Only JsonException is caught. A malformed string is logged, and Serial keeps its
                // previous value because the copy runs only after deserialising succeeds.
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler beim Deserialisieren der JSON-Zeichenkette: " + ex.Message);
            }
        }

        internal override void Encrypt(string serialNr)
        {
        }

        internal override void Decript(string serialNr)
        {
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterSaTicket);
        }

        public bool Equals(SelfserviceRemotePointParameterSaTicket other)
        {
            // Two instances with the same Serial are equal, including when both are null, since
            // string == treats two nulls as equal.
            return other != null &&
                   Serial == other.Serial;
        }

        public override int GetHashCode()
        {
            int hashCode = 711238356;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Serial);
            return hashCode;
        }
    }
}
