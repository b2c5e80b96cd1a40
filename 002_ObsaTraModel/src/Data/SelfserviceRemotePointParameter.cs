/*
 * Holds the settings of a self-service remote point and converts them to and from JSON. Subclasses
 * override virtual hooks to add fields, encrypt secret fields, exchange values with a form and
 * reset credentials. ToJson encrypts secrets in place with the key from GetCryptKey, serializes,
 * then decrypts again, so the object holds plain values between calls. LoadParameter deserializes
 * into a separate instance, copies the fields over, then decrypts with the same key.
 * CaptureUnknownParameters separately collects the input's JSON properties that the concrete type
 * does not map, skipping empty ones the provider may discard.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using ObsaTra.DataManager;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameter : IEquatable<SelfserviceRemotePointParameter>
    {
        /// <summary>
        /// the SELFSERVICE terminal number if used
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// Newtonsoft puts JSON properties that match no member into this dictionary when it
        /// deserializes, and writes its entries back out when it serializes. LoadParameter
        /// deserializes into a separate object and does not copy that object's dictionary, so this
        /// instance's entries come only from CaptureUnknownParameters.
        /// </summary>
        [JsonExtensionData]
        private IDictionary<string, JToken> unknownParameters = new Dictionary<string, JToken>();

        /// <summary>
        /// Ignored by the serializer so the entries reach the JSON only through the extension-data
        /// field above.
        /// </summary>
        [JsonIgnore]
        public IDictionary<string, JToken> UnknownParameters => unknownParameters;

        /// <summary>
        /// An empty Serial makes GetCryptKey fall back to the master serial number.
        /// </summary>
        public SelfserviceRemotePointParameter()
        {
            Serial = string.Empty;
        }

        /// <summary>
        /// Serial is not preset here, so it stays null when the input is null or empty. GetCryptKey
        /// treats null like empty.
        /// </summary>
        public SelfserviceRemotePointParameter(string parameters)
        {
            LoadParameter(parameters);
        }

        /// <summary>
        /// Subclasses return their own value. CaptureUnknownParameters passes this value to the
        /// rule that decides which empty unknown properties may be dropped.
        /// </summary>
        public virtual SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL;
        }

        /// <summary>
        /// erstellt einen Json-string aus diesem objekt
        /// </summary>
        /// <returns></returns>
        public virtual string ToJson()
        {
            // Null properties are left out of the output.
            JsonSerializerSettings serializerSettings = new()
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            // The key is read once and used for both Encrypt and Decript, so the round trip
            // restores the same plain values even if the lookup could change between calls.
            string cryptKey = GetCryptKey();
            // Encrypt overwrites this object's own properties. If SerializeObject throws, the
            // Decript below is not reached and the properties stay encrypted.
            Encrypt(cryptKey);

            string json = JsonConvert.SerializeObject(this, serializerSettings);

            // Restores the plain values that Encrypt replaced, so callers keep working with the
            // decrypted object.
            Decript(cryptKey);

            return json;
        }

        /// <summary>
        /// Example: Serial "A1" gives key "A1". Serial null or "" gives the master serial number
        /// from the data loader, or an empty string when no loader or store is available.
        /// </summary>
        protected string GetCryptKey()
        {
            if (string.IsNullOrEmpty(Serial))
            {
                return GetSerialNumberMaster();
            }
            else
            {
                return Serial;
            }
        }

        private static string GetSerialNumberMaster()
        {
            // The factory can return no loader, and the key then falls back to an empty string.
            DataLoader? dataLoader = DataLoaderFactory.Instance.GetDataLoader();
            if (dataLoader == null)
            {
                return string.Empty;
            }

            // The null-conditional call also covers a loader that has no key-value store.
            return dataLoader.GetKeyValueStoreCtl()?.GetSerialNumberMaster() ?? string.Empty;
        }

        /// <summary>
        /// lädt einen Json-string in das objekt
        /// </summary>
        /// <param name="json"></param>
        public virtual void LoadParameter(string parameter)
        {
            // Null or empty input leaves every field as it was.
            if (string.IsNullOrEmpty(parameter))
            {
                return;
            }

            try
            {
                JsonSerializerSettings serializerSettings = new()
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                // The JSON is read into a separate instance, and only its fields are copied, so
                // this object stays the same reference that callers hold.
                SelfserviceRemotePointParameter? parametrierung = JsonConvert.DeserializeObject<SelfserviceRemotePointParameter>(parameter, serializerSettings);

                if (parametrierung != null)
                {
                    Serial = parametrierung.Serial;
                    // Decryption must come after Serial is copied because the key is derived from
                    // Serial.
                    Decript(GetCryptKey());

                }
                else
                {
                    // A null result, such as from the JSON text "null", is raised as a
                    // JsonException so it reaches the same logging path as malformed input.
                    throw new JsonException("Fehler beim Deserialisieren der JSON-Zeichenkette.");
                }

            }
            catch (JsonException ex)
            {
                // The error is logged and not rethrown. The object keeps whatever values it had
                // before the failure.
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler beim Deserialisieren der JSON-Zeichenkette: " + ex.Message);
            }
        }

        internal void CaptureUnknownParameters(string parameters)
        {
            // Clearing first keeps entries from an earlier call from carrying over.
            unknownParameters.Clear();
            if (string.IsNullOrWhiteSpace(parameters))
            {
                return;
            }

            try
            {
                // Invalid JSON, or a root that is not an object, throws a JsonReaderException. The
                // catch below handles it and the dictionary stays empty.
                JObject jsonObject = JObject.Parse(parameters);
                // Uses the runtime type so the properties of the concrete subclass count as known,
                // not only Serial.
                HashSet<string> knownNames = GetKnownJsonNames(GetType());
                SelfserviceRemotePointEnum provider = GetSelfserviceRemotePointEnum();

                foreach (JProperty property in jsonObject.Properties())
                {
                    if (knownNames.Contains(property.Name))
                    {
                        continue;
                    }

                    // An unknown property is dropped only when its value is empty and the provider
                    // allows that name to be discarded. A non-empty value is kept.
                    if (JsonUnknownParameters.IsEmpty(property.Value) && MuxSelfServiceRemotePoint.IsDiscardableWhenEmpty(provider, property.Name))
                    {
                        continue;
                    }

                    // Assignment through the indexer replaces any earlier entry with the same
                    // name.
                    unknownParameters[property.Name] = property.Value;
                }
            }
            catch (JsonException ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Nicht unterstützte Parameter konnten nicht ermittelt werden: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the JSON names the default contract resolver produces for the type, so a renamed
        /// property is matched by its JSON name. The comparison is ordinal, so "apiurl" does not
        /// match "ApiUrl". For the Casablanca type the set contains at least "Serial", "ApiUrl" and
        /// "ApiKey".
        /// </summary>
        private static HashSet<string> GetKnownJsonNames(Type type)
        {
            HashSet<string> knownNames = new(StringComparer.Ordinal);

            // A type that does not resolve to an object contract yields an empty set, so every
            // input property then counts as unknown.
            if (JsonSerializer.CreateDefault().ContractResolver.ResolveContract(type) is not JsonObjectContract contract)
            {
                return knownNames;
            }

            foreach (JsonProperty property in contract.Properties)
            {
                knownNames.Add(property.PropertyName);
            }

            return knownNames;
        }

        /// <summary>
        /// ob Provider eine SerialNr braucht
        /// </summary>
        /// <returns></returns>
        internal virtual bool SupportsSerialNumber()
        {
            // The base type reports false. Subclasses that use a serial number override this.
            return false;
        }

        /// <summary>
        /// legt die Seriennummer für die Verschlüsselung fest
        /// </summary>
        /// <param name="serialNumber"></param>
        internal void SetSerialNumber(string serialNumber)
        {
            // Serial is also the crypt key, so changing it changes the key used by the next ToJson
            // or LoadParameter.
            Serial = serialNumber;
        }

        /// <summary>
        /// The base type has no secret fields, so these hooks do nothing unless a subclass
        /// overrides them.
        /// </summary>
        internal virtual void Encrypt(string serialNr) { }
        internal virtual void Decript(string serialNr) { }
        internal virtual void ResetPasswords()
        {

        }

        /// <summary>
        /// Füllt die Daten von Forms Formular in das Parameterobjekt
        /// </summary>
        /// <param name="form"></param>
        public virtual void ApplyFormData(SelfserviceRemotePointFormData form)
        {
        }

        /// <summary>
        /// Füllt die Daten vom Parameterobjekt ins Forms Formular
        /// </summary>
        /// <param name="form"></param>
        public virtual void FillFormData(SelfserviceRemotePointFormData form)
        {
        }

        /// <summary>
        /// No-op in the base type. Only a subclass that keeps a PLU list fills it.
        /// </summary>
        public virtual void FillPluListFromArticles(List<DrinkArticle> drinkArticles)
        {

        }

        #region IEquatable

        public override bool Equals(object obj)
        {
            // The as cast gives null for any other type, and the typed Equals then returns false.
            return Equals(obj as SelfserviceRemotePointParameter);
        }

        public bool Equals(SelfserviceRemotePointParameter other)
        {
            // Two base parameters are equal when their Serial values match.
            return other is not null &&
                   Serial == other.Serial;
        }

        public override int GetHashCode()
        {
            // Adds the hash of Serial to a fixed seed. The default comparer returns 0 for a null
            // Serial.
            int hashCode = 425928964;
            hashCode = hashCode + EqualityComparer<string>.Default.GetHashCode(Serial);
            return hashCode;
        }

        #endregion IEquatable
    }
}
