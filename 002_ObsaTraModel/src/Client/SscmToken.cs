using ObsaTra.Model.Tools;

namespace ObsaTra.Model.Client
{
    /// <summary>
    /// Access token that a dispensing unit hands out on gettoken / gettokensecure (JSON). The
    /// calls that need it put its encrypted form into their URL.
    /// </summary>
    public class SscmToken
    {
        /// <summary>
        /// The token text as the unit sent it.
        /// </summary>
        public string Token { get; set; } = string.Empty;

        /// <summary>
        /// Seconds until the token runs out; -1: it does not run out.
        /// </summary>
        public int Expiration { get; set; } = -1;

        /// <summary>
        /// The token encrypted with the program's key, hex coded, as the unit expects it in a URL.
        /// </summary>
        public string GetTokenEncrypt()
        {
            return Crypt.Encrypt(Token ?? string.Empty, null);
        }
    }
}
