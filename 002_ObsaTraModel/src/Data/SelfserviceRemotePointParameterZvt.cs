/*
 * Holds the settings of a ZVT remote point: IP address, port, an optional PaymentAskZvt flag, a
 * password and Serial. InitParams supplies the defaults, with the port at 20007. Both constructors
 * use it, and so does LoadParameter on empty input. Otherwise LoadParameter copies every value
 * from a deserialised JSON object. Encrypt and Decript are empty, so the password is kept exactly
 * as given. The form methods map the address to the form's ApiUrl, the port to ServerPort and the
 * password to BearerPassword.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterZvt : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterZvt>
    {
        // Eigenschaften
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public bool? PaymentAskZvt { get; set; }
        public string Password { get; set; }

        // Konstruktoren
        public SelfserviceRemotePointParameterZvt()
        {
            InitParams();
        }

        public SelfserviceRemotePointParameterZvt(string parameters)
        {
            InitParams();
            LoadParameter(parameters);
        }

        private void InitParams()
        {
            IpAddress = string.Empty;
            // A JSON text without a Port key also ends up with 20007, because LoadParameter builds
            // its temporary object through the parameterless constructor, which calls this method.
            Port = 20007;
            PaymentAskZvt = default;
            Password = string.Empty;
            Serial = string.Empty;
        }

        internal override bool SupportsSerialNumber() { return false; }

        internal override void ResetPasswords()
        {
            // Only Password is cleared; address, port and flag are kept.
            Password = string.Empty;
        }

        // Methoden
        public override SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return SelfserviceRemotePointEnum.ZVT;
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
                // PaymentAskZvt is nullable, so a missing key or an explicit null leaves it null.
                SelfserviceRemotePointParameterZvt obj = JsonConvert.DeserializeObject<SelfserviceRemotePointParameterZvt>(parameter, settings);
                if (obj != null)
                {
                    Serial = obj.Serial;
                    IpAddress = obj.IpAddress;
                    Port = obj.Port;
                    PaymentAskZvt = obj.PaymentAskZvt;
                    Password = obj.Password;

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
        }

        internal override void Decript(string serialNr)
        {
        }

        public override void ApplyFormData(SelfserviceRemotePointFormData form)
        {
            IpAddress = form.ApiUrl;
            Port = form.ServerPort;
            Password = form.BearerPassword;
            PaymentAskZvt = form.PaymentAskZvt;
        }

        public override void FillFormData(SelfserviceRemotePointFormData form)
        {
            form.ApiUrl = IpAddress;
            form.ServerPort = Port;
            form.BearerPassword = Password;
            form.PaymentAskZvt = PaymentAskZvt;
        }

        // Gleichheitsmethoden
        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterZvt);
        }

        public bool Equals(SelfserviceRemotePointParameterZvt other)
        {
            // GetValueOrDefault maps null to false, so a null flag and false compare equal. Serial
            // is not compared.
            return other != null &&
                   IpAddress == other.IpAddress &&
                   Port == other.Port &&
                   Password == other.Password &&
                   PaymentAskZvt.GetValueOrDefault() == other.PaymentAskZvt.GetValueOrDefault();
        }

        public override int GetHashCode()
        {
            int hashCode = 711238356;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(IpAddress);
            hashCode = hashCode * -1521134295 + Port.GetHashCode();
            // Uses the default comparer for Password, so a null Password is hashed as well.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Password);
            // A nullable bool hashes both null and false to 0 and true to 1, which matches Equals
            // treating null as false.
            hashCode = hashCode * -1521134295 + PaymentAskZvt.GetHashCode();
            return hashCode;
        }
    }
}
