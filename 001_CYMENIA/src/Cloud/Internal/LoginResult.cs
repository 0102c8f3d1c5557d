using System;

namespace CYMENIA.Cloud.Internal
{
    /// <summary>
    /// Tokens from a sign-in or a refresh. The identity token is a JWT whose claims name the user.
    /// </summary>
    public class LoginResult
    {
        public string IdentityToken { get; set; }
        public string AccessToken { get; set; }
        /// <summary>
        /// May be empty after a refresh; the stored refresh token is then kept.
        /// </summary>
        public string RefreshToken { get; set; }
        public DateTimeOffset AccessTokenExpiration { get; set; }
    }
}
