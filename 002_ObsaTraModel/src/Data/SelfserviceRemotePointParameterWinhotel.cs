/*
 * Holds the settings of a hotel remote point: API address, API key, bearer user and password, an
 * optional ServiceMapId, an optional OnlyCheckedIn flag, and Serial. InitParams empties all
 * strings and sets both optional values to null. It runs in both constructors and when
 * LoadParameter gets empty input. Otherwise LoadParameter copies every value from a deserialised
 * JSON object and then decrypts BearerPassword and ApiKey, the two values Encrypt transforms, with
 * the key from GetCryptKey. The form methods copy all six values to and from a
 * SelfserviceRemotePointFormData.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterWinhotel : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterWinhotel>
    {
        // Eigenschaften
        public string ApiUrl { get; set; }
        public string ApiKey { get; set; }
        public string BearerUser { get; set; }
        public string BearerPassword { get; set; }
        public int? ServiceMapId { get; set; }
        public bool? OnlyCheckedIn { get; set; }

        // Konstruktoren
        public SelfserviceRemotePointParameterWinhotel()
        {
            InitParams();
        }

        public SelfserviceRemotePointParameterWinhotel(string parameters)
        {
            InitParams();
            LoadParameter(parameters);
        }

        private void InitParams()
        {
            ApiUrl = string.Empty;
            ApiKey = string.Empty;
            BearerUser = string.Empty;
            BearerPassword = string.Empty;
            // default for int? and bool? is null, not 0 or false.
            ServiceMapId = default;
            OnlyCheckedIn = default;
            Serial = string.Empty;
        }

        internal override bool SupportsSerialNumber() { return true; }

        internal override void ResetPasswords()
        {
            // Clears both encrypted secrets, BearerPassword and ApiKey, together with BearerUser;
            // ApiUrl and the optional values stay.
            BearerPassword = string.Empty;
            BearerUser = string.Empty;
            ApiKey = string.Empty;
        }

        // Methoden
        public override SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return SelfserviceRemotePointEnum.WINHOTEL;
        }

        public override void LoadParameter(string parameter)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                InitParams();
                return;
            }

            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Include
                };
                // Because ServiceMapId and OnlyCheckedIn are nullable, a missing key leaves them
                // null and an explicit JSON null is accepted without an error.
                SelfserviceRemotePointParameterWinhotel obj = JsonConvert.DeserializeObject<SelfserviceRemotePointParameterWinhotel>(parameter, settings);
                if(obj!=null)
                {
                    ApiUrl = obj.ApiUrl;
                    ApiKey = obj.ApiKey;
                    BearerUser = obj.BearerUser;
                    BearerPassword = obj.BearerPassword;
                    ServiceMapId = obj.ServiceMapId;
                    OnlyCheckedIn = obj.OnlyCheckedIn;
                    Serial = obj.Serial;

                    // Both secrets are decrypted only after the copy, so the values just read are
                    // transformed, not the earlier ones.
                    Decript(GetCryptKey());
                }
                else
                {
                    throw new JsonException("Fehler beim Deserialisieren der JSON-Zeichenkette.");
                }
            }
            catch(JsonException ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler beim Deserialisieren der JSON-Zeichenkette: " + ex.Message);
            }
        }

        internal override void Encrypt(string serialNr)
        {
            // Encrypt and Decript must cover the same two properties with the same key, or a value
            // encrypted here would not be restored by Decript.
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
            ApiUrl = form.ApiUrl;
            ApiKey = form.ApiKey;
            BearerUser = form.BearerUser;
            BearerPassword = form.BearerPassword;
            ServiceMapId = form.ServiceMapId;
            OnlyCheckedIn = form.OnlyCheckedIn;
        }

        public override void FillFormData(SelfserviceRemotePointFormData form)
        {
            form.ApiUrl = ApiUrl;
            form.ApiKey = ApiKey;
            form.BearerUser = BearerUser;
            form.BearerPassword = BearerPassword;
            form.ServiceMapId = ServiceMapId;
            form.OnlyCheckedIn = OnlyCheckedIn;
        }

        // Gleichheitsmethoden
        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterWinhotel);
        }

        public bool Equals(SelfserviceRemotePointParameterWinhotel other)
        {
            // Serial is not compared. The nullable values use lifted equality: null equals null,
            // and null never equals 0 or false.
            return other != null &&
                   ApiUrl == other.ApiUrl &&
                   ApiKey == other.ApiKey &&
                   BearerUser == other.BearerUser &&
                   BearerPassword == other.BearerPassword &&
                   ServiceMapId == other.ServiceMapId &&
                   OnlyCheckedIn == other.OnlyCheckedIn;
        }

        public override int GetHashCode()
        {
            int hashCode = -1387038571;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ApiUrl);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ApiKey);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BearerUser);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BearerPassword);
            // An empty nullable hashes to 0, so a null ServiceMapId hashes like 0 while Equals
            // still tells the two apart; this gives a collision, never a mismatch.
            hashCode = hashCode * -1521134295 + ServiceMapId.GetHashCode();
            hashCode = hashCode * -1521134295 + OnlyCheckedIn.GetHashCode();
            return hashCode;
        }
    }
}
