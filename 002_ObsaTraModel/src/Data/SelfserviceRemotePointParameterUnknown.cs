/*
 * Keeps the parameters of a remote point as an uninterpreted string, together with the type value
 * passed to the constructor. LoadParameter stores the string and ToJson returns it unchanged, so
 * the text round-trips without being parsed, decrypted or reset.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterUnknown : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterUnknown>
    {
        /// <summary>
        /// GetSelfserviceRemotePointEnum reports whatever enum value the caller passed, so this
        /// class can stand for any type.
        /// </summary>
        private readonly SelfserviceRemotePointEnum serviceType;

        public string RawParameters { get; private set; }

        public SelfserviceRemotePointParameterUnknown(SelfserviceRemotePointEnum serviceType, string parameters)
        {
            this.serviceType = serviceType;
            // Null becomes an empty string here and in LoadParameter, so RawParameters and ToJson
            // never return null.
            RawParameters = parameters ?? string.Empty;
        }

        public override SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return serviceType;
        }

        public override void LoadParameter(string parameter)
        {
            RawParameters = parameter ?? string.Empty;
        }

        public override string ToJson()
        {
            return RawParameters;
        }

        internal override bool SupportsSerialNumber() { return false; }

        internal override void Encrypt(string serialNr)
        {
        }

        internal override void Decript(string serialNr)
        {
        }

        internal override void ResetPasswords()
        {
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterUnknown);
        }

        public bool Equals(SelfserviceRemotePointParameterUnknown other)
        {
            // Equal only if both the type and the exact raw text match; JSON texts differing only
            // in whitespace compare unequal.
            return other != null &&
                   serviceType == other.serviceType &&
                   RawParameters == other.RawParameters;
        }

        public override int GetHashCode()
        {
            int hashCode = 1795437271;
            hashCode = hashCode * -1521134295 + serviceType.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(RawParameters);
            return hashCode;
        }
    }
}
