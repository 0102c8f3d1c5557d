/*
 * Logs in, logs out and refreshes tokens for the base cloud manager, using an Auth0 OIDC client
 * tied to an Android activity. Token responses are copied into LoginResult. When the client
 * reports an error, the methods return null, or in the case of logout only log it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Auth0.OidcClient;
using IdentityModel.OidcClient.Browser;
using CYMENIA.Cloud;
using CYMENIA.Cloud.Internal;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.Android.Services
{
    public class AndroidAuthZeroVO2CloudManager : DefaultVO2CloudManager
    {
        /// <summary>
        /// This audience is sent with both login and refresh, so each access token is requested for
        /// the same API.
        /// </summary>
        private const string ApiAudience = "https://api.cloud.example/api";

        private Auth0Client _client;

        public AndroidAuthZeroVO2CloudManager(Activity activity, ICloudManagerConfiguration configuration) : base(configuration)
        {
            var options = new Auth0ClientOptions
            {
                Domain = "identity.example",
                ClientId = "YOUR_AUTH0_CLIENT_ID",
                Scope = "profile name email offline_access openid"
            };

            // The activity is given to the client so it can open the browser for login and logout.
            _client = new Auth0Client(options, activity);
        }

        protected async override Task<LoginResult> InternalLoginAsync(CancellationToken token, bool showSignup = false)
        {
            object extraParameters = new { audience = ApiAudience };

            if (showSignup)
            {
                // Adding screen_hint asks the hosted login page to open on sign-up instead of
                // sign-in.
                extraParameters = new { audience = ApiAudience, screen_hint = "signup" };
            }

            var result = await _client.LoginAsync(extraParameters, token);

            if (result.IsError)
            {
                // A failure caused by cancellation is not logged, but it still returns null.
                if (!token.IsCancellationRequested)
                {
                    Log.Error("An error occurred during login: " + result.Error + ", " + result.ErrorDescription);
                }

                return null;
            }

            return new LoginResult()
            {
                IdentityToken = result.IdentityToken,
                AccessToken = result.AccessToken,
                RefreshToken = result.RefreshToken,
                AccessTokenExpiration = result.AccessTokenExpiration
            };
        }

        protected async override Task InternalLogoutAsync()
        {
            var result = await _client.LogoutAsync();

            if (result != BrowserResultType.Success)
            {
                Log.Error($"An error occurred during logout request: {result}");
            }
        }

        /// <summary>
        /// Trades the stored refresh token for new tokens under the same audience. The returned
        /// refresh token may replace the old one.
        /// </summary>
        protected async override Task<LoginResult> InternalRefreshAsync(string refreshToken)
        {
            var result = await _client.RefreshTokenAsync(refreshToken, new { audience = ApiAudience });

            if (result.IsError)
            {
                Log.Error("An error occurred during refresh request: " + result.Error);
                return null;
            }

            return new LoginResult()
            {
                IdentityToken = result.IdentityToken,
                AccessToken = result.AccessToken,
                RefreshToken = result.RefreshToken,
                AccessTokenExpiration = result.AccessTokenExpiration
            };
        }
    }
}
