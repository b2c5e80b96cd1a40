/*
 * Parameters for the Fiskaltrust provider: an API URL, bearer user and password, and a list of PLU
 * numbers. Only BearerPassword is encrypted in the JSON, keyed by Serial or the master serial
 * number. The PLU list goes to the form as comma-separated text through GetPluString and comes
 * back through SetPluList, or it is rebuilt from drink articles.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterFiskaltrust : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterFiskaltrust>
    {
        public string ApiUrl { get; set; }
        public string BearerPassword { get; set; }
        public string BearerUser { get; set; }

        /// <summary>
        /// Deserialization cannot leave this null through a missing or null "PluList": the
        /// constructor creates an empty list, and null values are ignored on load.
        /// </summary>
        public List<int> PluList { get; set; }

        public SelfserviceRemotePointParameterFiskaltrust()
        {
            ApiUrl = string.Empty;
            BearerPassword = string.Empty;
            BearerUser = string.Empty;
            Serial = string.Empty;
            PluList = new();
        }

        /// <summary>
        /// Serial is not preset, so it stays null when the input is empty.
        /// </summary>
        public SelfserviceRemotePointParameterFiskaltrust(string parameters)
        {
            ApiUrl = string.Empty;
            BearerPassword = string.Empty;
            BearerUser = string.Empty;
            PluList = new();
            LoadParameter(parameters);
        }

        internal override bool SupportsSerialNumber()
        {
            return true;
        }

        internal override void ResetPasswords()
        {
            // Clears both credentials. ApiUrl and the PLU list are kept.
            BearerPassword = string.Empty;
            BearerUser = string.Empty;
        }

        public override SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return SelfserviceRemotePointEnum.FISKALTRUST;
        }

        /// <summary>
        /// lädt einen Json-string in das objekt
        /// </summary>
        /// <param name="json"></param>
        public override void LoadParameter(string parameter)
        {
            // Empty input resets the credentials and replaces the list with a new empty one.
            if (string.IsNullOrEmpty(parameter))
            {
                ApiUrl = string.Empty;
                BearerPassword = string.Empty;
                BearerUser = string.Empty;
                PluList = new();
                return;
            }

            try
            {
                JsonSerializerSettings serializerSettings = new()
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                SelfserviceRemotePointParameterFiskaltrust? parametrierung = JsonConvert.DeserializeObject<SelfserviceRemotePointParameterFiskaltrust>(parameter, serializerSettings);


                if (parametrierung != null)
                {
                    ApiUrl = parametrierung.ApiUrl;
                    BearerPassword = parametrierung.BearerPassword;
                    BearerUser = parametrierung.BearerUser;
                    Serial = parametrierung.Serial;
                    // Takes over the deserialized list instance instead of copying its items.
                    PluList = parametrierung.PluList;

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
            // BearerUser is stored in plain text. Only the password is encrypted.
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
            // SetPluList can throw for non-numeric text. ApiUrl and the credentials are already
            // assigned by then.
            SetPluList(form.PluList);
        }
        public override void FillFormData(SelfserviceRemotePointFormData form)
        {
            form.ApiUrl = ApiUrl;
            form.BearerUser = BearerUser;
            form.BearerPassword = BearerPassword;
            // Example: the list [12, 7] becomes the text "12,7".
            form.PluList = GetPluString();
        }

        #region IEquatable

        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterFiskaltrust);
        }

        public bool Equals(SelfserviceRemotePointParameterFiskaltrust? other)
        {
            // The lists are equal when they are the same instance or hold the same numbers in the
            // same order.
            return other is not null &&
                   ApiUrl == other.ApiUrl &&
                   BearerPassword == other.BearerPassword &&
                   BearerUser == other.BearerUser &&
                   (PluList == other.PluList || (PluList != null && other.PluList != null && PluList.SequenceEqual(other.PluList)));
        }

        public override int GetHashCode()
        {
            int hashCode = -886583962;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ApiUrl);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BearerPassword);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BearerUser);
            // Only the list's length goes into the hash, so [1, 2] and [3, 4] hash alike. Equal
            // objects still get equal hashes.
            hashCode = hashCode * -1521134295 + (PluList?.Count ?? 0).GetHashCode();
            return hashCode;
        }

        #endregion IEquatable

        /// <summary>
        /// Joins the numbers with commas and no spaces. An empty list gives "".
        /// </summary>
        internal string GetPluString()
        {
            string pluListString = "";
            foreach (int p in PluList)
            {
                if (pluListString != "") { pluListString += ","; }
                pluListString += p.ToString();
            }
            return pluListString;
        }
        internal void SetPluList(string text)
        {
            PluList.Clear();
            // Spaces are removed before splitting. Example: " 12, 7 ,3" becomes "12,7,3", which
            // gives [12, 7, 3].
            text = text.Replace(" ", "");
            if (string.IsNullOrEmpty(text)) return;
            string[] pluList = text.Split(',', StringSplitOptions.RemoveEmptyEntries);
            foreach (string p in pluList)
            {
                // Empty entries such as in "12,,7" are skipped; Convert.ToInt32 throws on values
                // that are not numbers, and by that point the list has already been cleared.
                PluList.Add(Convert.ToInt32(p));
            }
        }
        public override void FillPluListFromArticles(List<DrinkArticle> drinkArticles)
        {
            // Replaces the list with each article's PLU in article order. Duplicate PLUs are kept.
            PluList.Clear();
            foreach (DrinkArticle article in drinkArticles)
            {
                PluList.Add(article.Plu);
            }
        }
    }
}
