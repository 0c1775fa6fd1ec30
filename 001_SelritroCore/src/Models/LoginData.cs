/*
 * Deserialized token response from the login API, with a helper that checks that each required
 * token field is present.
 */
using System;
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     User login data with Api access token data.
    /// </summary>
    public class LoginData
    {
        #region Model Properties

        [JsonProperty(PropertyName = "access_token")]
        public string Access_token { get; set; }

        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }

        [JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// There is no JsonProperty here, so Newtonsoft fills it only from a key matching the
        /// property name; otherwise it keeps the DateTime default.
        /// </summary>
        public DateTime CreatedAt { get; set; }

        [JsonProperty(PropertyName = "new_user")]
        public string NewUser { get; set; }
        #endregion

        #region Helpers
        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                // Checks presence only: ExpiresIn is never compared with CreatedAt or the clock,
                // so an expired token still passes.
                return ExpiresIn > 0 && !string.IsNullOrEmpty(RefreshToken) && !string.IsNullOrEmpty(Access_token) &&
                       !string.IsNullOrEmpty(TokenType);
            }
        }
        #endregion
    }
}
