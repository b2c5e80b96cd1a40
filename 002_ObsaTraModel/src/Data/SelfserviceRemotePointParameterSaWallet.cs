/*
 * Holds the settings of a wallet remote point: an API address, a bearer user, a bearer password
 * and Serial. InitParams sets every value to an empty string. Both constructors use it, and so
 * does LoadParameter on empty input, which blanks a filled instance. Otherwise LoadParameter
 * copies the values of a deserialised JSON object and passes the password through Decript with the
 * key from GetCryptKey, the counterpart of Encrypt. The form methods move the URL and credentials
 * to and from a SelfserviceRemotePointFormData.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterSaWallet : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterSaWallet>
    {
        // Eigenschaften
        public string ApiUrl { get; set; }
        public string BearerPassword { get; set; }
        public string BearerUser { get; set; }

        // Konstruktoren
        public SelfserviceRemotePointParameterSaWallet()
        {
            InitParams();
        }

        public SelfserviceRemotePointParameterSaWallet(string parameters)
        {
            InitParams();
            // InitParams runs first, so an empty or malformed string still leaves every property
            // as an empty string.
            LoadParameter(parameters);
        }

        private void InitParams()
        {
            ApiUrl = string.Empty;
            BearerPassword = string.Empty;
            BearerUser = string.Empty;
            Serial = string.Empty;
        }

        internal override bool SupportsSerialNumber() { return true; }

        internal override void ResetPasswords()
        {
            BearerPassword = string.Empty;
            BearerUser = string.Empty;
        }

        // Methoden
        public override SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return SelfserviceRemotePointEnum.SA_WALLET;
        }

        public override void LoadParameter(string parameter)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                // Empty input clears all four values, Serial included, so loading "" into a filled
                // instance blanks it.
                InitParams();
                return;
            }

            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Include
                };
                // Keys missing from the JSON arrive as empty strings from the parameterless
                // constructor, while an explicit null stays null because NullValueHandling.Include
                // is set.
                SelfserviceRemotePointParameterSaWallet obj = JsonConvert.DeserializeObject<SelfserviceRemotePointParameterSaWallet>(parameter, settings);
                if (obj != null)
                {
                    ApiUrl = obj.ApiUrl;
                    BearerPassword = obj.BearerPassword;
                    BearerUser = obj.BearerUser;
                    Serial = obj.Serial;

                    // Runs after the copy, so the newly read password is decrypted, not the
                    // previous one.
                    Decript(GetCryptKey());
                }
                else
                {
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
            // Only BearerPassword is transformed by Encrypt and Decript; BearerUser and ApiUrl
            // pass through unchanged.
            BearerPassword = Crypt.Encrypt(BearerPassword, serialNr);
        }

        internal override void Decript(string serialNr)
        {
            BearerPassword = Crypt.Decript(BearerPassword, serialNr);
        }

        public override void ApplyFormData(SelfserviceRemotePointFormData form)
        {
            ApiUrl = form.ApiUrl;
            BearerUser = form.BearerUser;
            BearerPassword = form.BearerPassword;
        }

        public override void FillFormData(SelfserviceRemotePointFormData form)
        {
            form.ApiUrl = ApiUrl;
            form.BearerUser = BearerUser;
            form.BearerPassword = BearerPassword;
        }

        // Gleichheitsmethoden
        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterSaWallet);
        }

        public bool Equals(SelfserviceRemotePointParameterSaWallet other)
        {
            // Serial takes no part in equality, so two wallets differing only in Serial are equal.
            return other != null &&
                   ApiUrl == other.ApiUrl &&
                   BearerPassword == other.BearerPassword &&
                   BearerUser == other.BearerUser;
        }

        public override int GetHashCode()
        {
            int hashCode = 711238356;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ApiUrl);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BearerPassword);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BearerUser);
            return hashCode;
        }
    }
}
