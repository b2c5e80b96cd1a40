/*
 * Carries the values of a self-service remote point form as plain properties: strings start empty,
 * numbers at 0 and the three nullable options at null. ValidateSpecialCharacters adds one error
 * message for each checked field that contains German special characters. IsValidPluList checks a
 * comma-separated list of whole numbers and returns the first problem it finds as text.
 */
using System;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointFormData
    {
        public string ApiUrl { get; set; }
        public string ApiKey { get; set; }
        /// <summary>
        /// isLocation=false
        /// </summary>
        public string ClientKey { get; set; }
        public string SystemKey { get; set; }
        public string BearerUser { get; set; }
        public string BearerPassword { get; set; }
        /// <summary>
        /// isLocation=true
        /// </summary>
        public string LocationUuid { get; set; }
        public string PluList { get; set; }
        public int ServerPort { get; set; }
        public int TimeoutCommunication { get; set; }
        public int TiposSysNo { get; set; }
        public int TiposPers { get; set; }
        public int TiposTable { get; set; }
        public Boolean? PaymentAskZvt { get; set; }
        public Int32? ServiceMapId { get; set; }
        public Boolean? OnlyCheckedIn { get; set; }

        public SelfserviceRemotePointFormData()
        {
            ApiUrl = string.Empty;
            ApiKey = string.Empty;
            ClientKey = string.Empty;
            SystemKey = string.Empty;
            BearerUser = string.Empty;
            BearerPassword = string.Empty;
            LocationUuid = string.Empty;
            PluList = string.Empty;
        }

        internal void ValidateSpecialCharacters(TaltanorMessageContainer taltanorMessageContainer)
        {
            // Collects errors without stopping, so several fields can each add a message;
            // LocationUuid and PluList are not checked here.
            AddSpecialCharacterError(taltanorMessageContainer, this.BearerPassword, Ausgabetexte.Password);
            AddSpecialCharacterError(taltanorMessageContainer, this.ApiKey, "ApiKey");
            AddSpecialCharacterError(taltanorMessageContainer, this.ClientKey, "ClientKey");
            AddSpecialCharacterError(taltanorMessageContainer, this.SystemKey, "SystemKey");
            AddSpecialCharacterError(taltanorMessageContainer, this.ApiUrl, "ApiUrl");
            AddSpecialCharacterError(taltanorMessageContainer, this.BearerUser, "User");
        }

        /// <summary>
        /// Validiert eine kommagetrennte PLU-Liste. Erlaubt sind Zahlen, getrennt durch Komma, mit optionalen Leerzeichen rundherum.
        /// </summary>
        internal static Boolean IsValidPluList(string input, out string error)
        {
            error = null;

            // Null, empty or whitespace-only input counts as valid and leaves error null.
            if (string.IsNullOrWhiteSpace(input))
                return true; // leer erlaubt

            string[] parts = input.Split(',');

            for (int i = 0; i < parts.Length; i++)
            {
                // Empty parts are rejected: "1,,2" fails at position 2, and the trailing comma in
                // "1,2," fails at position 3.
                string trimmed = parts[i].Trim();
                if (string.IsNullOrWhiteSpace(trimmed))
                {
                    error = $"Leerer Eintrag an Position {i + 1}.";
                    return false;
                }

                // Int32.TryParse with its default style accepts a leading sign, so "-5" passes,
                // while "x" or a number above Int32.MaxValue fails; "1, 2,x" reports position 3
                // with "x".
                if (!Int32.TryParse(trimmed, out _))
                {
                    error = $"Ungültige Zahl an Position {i + 1}: \"{trimmed}\".";
                    return false;
                }
            }

            return true;
        }

        private static void AddSpecialCharacterError(TaltanorMessageContainer taltanorMessageContainer, string value, string fieldName)
        {
            // The message starts with the field name, which lets the user see which field holds
            // the special character.
            if (Util.ContainsGermanSpecialCharacters(value))
            {
                taltanorMessageContainer.Add(new TaltanorMessage(MessageType.ERROR, fieldName + ": " + Ausgabetexte.NoGermanSpecialCharactersAllowed));
            }
        }
    }
}
