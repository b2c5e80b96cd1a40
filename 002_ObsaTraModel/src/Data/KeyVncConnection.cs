using Newtonsoft.Json;

namespace ObsaTra.Model.Data
{
    /**
      * Description: Wird kann nicht verwendet werden. Es wurde vorsehenen vncInfo zu haben.
      * Da wir diese nun aber nicht mehr nutzen sollen da Logik von VNC in Android-Smartprogramm integriert wurde,
      * muss VNC wieder raus.
      * Um aber keine Bereinigung der Datenbank bzw. des Datenmodells notwendig zu machen wird diese eingeführt und von außen
      * gekapselt.
      */
    internal class KeyVncConnection
    {
        public string Description { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// These defaults are used whenever FromJson is asked to create an object and has no usable
        /// input.
        /// </summary>
        public KeyVncConnection()
        {
            Description = "New";
            IP = "1.1.1.1";
            Port = 5900;
            Password = null;
        }

        /// <summary>
        /// With createIfNull, blank or invalid JSON yields a default object; without it, invalid
        /// JSON yields null, and blank input is handed to the deserializer.
        /// </summary>
        public static KeyVncConnection FromJson(string json, bool createIfNull)
        {
            try
            {
                if(createIfNull && string.IsNullOrWhiteSpace(json))
                {
                    return new KeyVncConnection();
                }

                // Null values in the JSON are skipped, so those fields keep the defaults set by
                // the constructor.
                var jsonSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };
                return JsonConvert.DeserializeObject<KeyVncConnection>(json, jsonSettings);
            }
            catch
            {
                if(createIfNull)
                {
                    return new KeyVncConnection();
                }
                return null;
            }
        }
        public static string ToJson(KeyVncConnection vncConnectionInfo)
        {
            return JsonConvert.SerializeObject(vncConnectionInfo);
        }
    }
}
