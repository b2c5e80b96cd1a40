/*
 * Parameter set for a signal remote point that carries nothing but Serial. LoadParameter copies
 * only Serial from a deserialised JSON object and then calls Decript, which does nothing here, as
 * do Encrypt and ResetPasswords. Equality and hashing rest on Serial alone.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterSaSignal : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterSaSignal>
    {
        // Konstruktoren
        public SelfserviceRemotePointParameterSaSignal()
        {
            Serial = string.Empty;
        }

        /// <summary>
        /// No defaults are assigned before loading, so after empty input Serial keeps whatever
        /// value it already had.
        /// </summary>
        public SelfserviceRemotePointParameterSaSignal(string parameters)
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
            return SelfserviceRemotePointEnum.SA_SIGNAL;
        }

        public override void LoadParameter(string parameter)
        {
            // Null or empty input returns without resetting anything.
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
                SelfserviceRemotePointParameterSaSignal obj = JsonConvert.DeserializeObject<SelfserviceRemotePointParameterSaSignal>(parameter, settings);
                if (obj != null)
                {
                    // Only Serial is taken over; anything else the JSON sets on the temporary
                    // object is discarded.
                    Serial = obj.Serial;

                    Decript(GetCryptKey());
                }
                else
                {
                    // A JSON null yields no object; the throw sends that case to the catch, which
                    // logs it and keeps the current Serial.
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
        }

        internal override void Decript(string serialNr)
        {
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterSaSignal);
        }

        public bool Equals(SelfserviceRemotePointParameterSaSignal other)
        {
            return other != null &&
                   Serial == other.Serial;
        }

        public override int GetHashCode()
        {
            int hashCode = 879838357;
            // The seed and multiplier only mix Serial's hash, and overflow wraps in the default
            // unchecked context.
            hashCode = hashCode * -1521134123 + EqualityComparer<string>.Default.GetHashCode(Serial);
            return hashCode;
        }
    }
}
