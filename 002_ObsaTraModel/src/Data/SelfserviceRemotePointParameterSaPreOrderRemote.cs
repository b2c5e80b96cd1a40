/*
 * Holds the connection settings for a remote pre-order point: an API address, bearer credentials
 * and a list of PLU strings. LoadParameter deserialises a JSON string into a temporary instance
 * and copies its values over. It then runs Decript on the password with the key from GetCryptKey;
 * Encrypt applies the reverse transformation. ApplyFormData and FillFormData move the same values
 * to and from a SelfserviceRemotePointFormData, where GetPluString and SetPluList turn the PLU
 * list into one comma-separated string and back.
 */
using Newtonsoft.Json;
using Renci.SshNet.Common;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterSaPreOrderRemote : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterSaPreOrderRemote>
    {
        // Eigenschaften
        public string ApiUrl { get; set; }
        public string BearerPassword { get; set; }
        public string BearerUser { get; set; }
        public List<string> PluList { get; set; }


        // Konstruktoren
        public SelfserviceRemotePointParameterSaPreOrderRemote()
        {
            ApiUrl = string.Empty;
            BearerPassword = string.Empty;
            BearerUser = string.Empty;
            Serial = string.Empty;
            PluList = new List<string>();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one does not assign Serial before
        /// LoadParameter, so an empty string leaves Serial untouched.
        /// </summary>
        public SelfserviceRemotePointParameterSaPreOrderRemote(string parameters)
        {
            ApiUrl = string.Empty;
            BearerPassword = string.Empty;
            BearerUser = string.Empty;
            PluList = new List<string>();
            LoadParameter(parameters);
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
            return SelfserviceRemotePointEnum.SA_PRE_ORDER_REMOTE;
        }

        public override void LoadParameter(string parameter)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                ApiUrl = string.Empty;
                BearerPassword = string.Empty;
                BearerUser = string.Empty;
                PluList = new List<string>();
                return;
            }

            try
            {
                // NullValueHandling.Include lets an explicit JSON null overwrite the constructor
                // default, so {"ApiUrl":null} yields a null ApiUrl rather than an empty string.
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Include
                };
                // Json.NET builds the temporary object through the public parameterless
                // constructor, so keys missing from the JSON keep their empty defaults. That
                // object is never decrypted itself.
                SelfserviceRemotePointParameterSaPreOrderRemote obj = JsonConvert.DeserializeObject<SelfserviceRemotePointParameterSaPreOrderRemote>(parameter, settings);
                if (obj != null)
                {
                    ApiUrl = obj.ApiUrl;
                    BearerPassword = obj.BearerPassword;
                    BearerUser = obj.BearerUser;
                    Serial = obj.Serial;
                    PluList = obj.PluList;

                    // Decrypting must follow the copy; done earlier, it would decrypt the previous
                    // password, and the copy would then overwrite it with the still encrypted one.
                    Decript(GetCryptKey());
                }
                else
                {
                    // A JSON text of null deserialises to null; the throw routes that case into
                    // the catch below, which logs it, and nothing has been copied.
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
            // Spaces are stripped and the text is split on commas, so the form text "12, 34"
            // becomes the entries "12" and "34".
            SetPluList(form.PluList);
        }

        public override void FillFormData(SelfserviceRemotePointFormData form)
        {
            form.ApiUrl = ApiUrl;
            form.BearerUser = BearerUser;
            form.BearerPassword = BearerPassword;
            form.PluList = GetPluString();
        }

        // Gleichheitsmethoden
        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterSaPreOrderRemote);
        }

        public bool Equals(SelfserviceRemotePointParameterSaPreOrderRemote other)
        {
            // Serial is not compared. Two null lists are equal through the reference check, a null
            // list never equals a non-null one, and non-null lists must match element by element
            // in order.
            return other != null &&
                   ApiUrl == other.ApiUrl &&
                   BearerPassword == other.BearerPassword &&
                   BearerUser == other.BearerUser &&
                   (PluList == other.PluList ||
                    (PluList != null && other.PluList != null && PluList.SequenceEqual(other.PluList)));
        }

        public override int GetHashCode()
        {
            int hashCode = -886583962;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ApiUrl);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BearerPassword);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BearerUser);
            // Only the PLU count enters the hash, which stays consistent with Equals because
            // element-wise equal lists always have the same count. Overflow wraps in the default
            // unchecked context.
            hashCode = hashCode * -1521134295 + (PluList?.Count ?? 0).GetHashCode();
            return hashCode;
        }

        internal string GetPluString()
        {
            // Joins the entries with ", ": ["12", "34"] gives "12, 34", and an empty list gives an
            // empty string.
            string output = "";
            foreach (string plu in PluList)
            {
                if(output != "")
                {
                    output += ", ";
                }
                output += plu;
            }

            return output;
        }

        internal void SetPluList(string text)
        {
            PluList.Clear();
            // Every space is removed first, so "1 2, 34" becomes ["12", "34"]. An empty text still
            // yields one empty entry, because Split returns a single part.
            text = text.Replace(" ", "");
            string[] parts = text.Split(',');
            foreach (string part in parts)
            {
                PluList.Add(part);
            }
        }

        public override void FillPluListFromArticles(List<DrinkArticle> drinkArticles)
        {
            // Replaces the whole list with one PLU per article, in the given order, keeping
            // duplicates.
            PluList.Clear();
            foreach (DrinkArticle da in drinkArticles)
            {
                PluList.Add(da.Plu.ToString());
            }
        }
    }
}
