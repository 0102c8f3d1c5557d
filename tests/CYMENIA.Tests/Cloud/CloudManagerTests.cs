/*
 * Runs the cloud manager's sign-up, agreement, token-refresh and logout flows against a local
 * cloud server process, replacing only the interactive sign-in, sign-out and refresh steps.
 * MemoryConfiguration holds the account and token fields the manager reads and writes and counts
 * its saves. EmailCloudManager returns tokens derived from an e-mail address, or null to act as a
 * cancelled sign-in. The first test depends on its order of calls: sign up, accept both
 * agreements, lose the access token, then both tokens, sign in again, log out.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.Cloud;
using CYMENIA.Cloud.Internal;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYMENIA.Tests.Cloud
{
    /// <summary>
    /// Tests of one xUnit collection do not run in parallel with each other.
    /// </summary>
    [Collection("Cloud")]
    public class CloudManagerTests
    {
        /// <summary>
        /// The account, agreement and token state of a run, kept in memory.
        /// </summary>
        private class MemoryConfiguration : ICloudManagerConfiguration
        {
            public string BaseUrl { get; set; }
            public string UserAccountIdentifier { get; set; } = "";
            public string UserAccountName { get; set; } = "";
            public string CurrentOrganizationIdentification { get; set; }
            public bool UserTermsAccepted { get; set; }
            public bool UserPrivacyAccepted { get; set; }
            public string AccessToken { get; set; } = "";
            public string RefreshToken { get; set; } = "";
            public DateTime AccessTokenExpiration { get; set; }
            /// <summary>
            /// Counts SaveAsync calls, so a test can check that nothing was persisted.
            /// </summary>
            public int Saves { get; private set; }

            public Task SaveAsync()
            {
                Saves++;
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Signs in as Email the way the sign-in stand-in does: access token "token:EMAIL",
        /// refresh token "refresh:EMAIL" and an unsigned id token naming the person.
        /// </summary>
        private class EmailCloudManager : DefaultVO2CloudManager
        {
            public EmailCloudManager(ICloudManagerConfiguration configuration) : base(configuration)
            {
            }

            public string Email { get; set; }
            public bool LastShowSignup { get; private set; }
            public int Refreshes { get; private set; }
            public int Logouts { get; private set; }

            /// <summary>
            /// Records showSignup so the sign-up path can be checked; no e-mail gives null instead
            /// of tokens.
            /// </summary>
            protected override Task<LoginResult> InternalLoginAsync(CancellationToken token, bool showSignup = false)
            {
                LastShowSignup = showSignup;
                return Task.FromResult(Email == null ? null : Tokens(Email));
            }

            protected override Task InternalLogoutAsync()
            {
                Logouts++;
                return Task.CompletedTask;
            }

            /// <summary>
            /// Accepts only refresh tokens in its own "refresh:" form and issues new tokens for the
            /// address after the prefix; any other token gives null.
            /// </summary>
            protected override Task<LoginResult> InternalRefreshAsync(string refreshToken)
            {
                Refreshes++;
                const string prefix = "refresh:";
                return Task.FromResult(refreshToken.StartsWith(prefix) ? Tokens(refreshToken.Substring(prefix.Length)) : null);
            }

            private static LoginResult Tokens(string email)
            {
                // Base64url without padding, the encoding of JWT parts.
                static string B64(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                // The name claim is the part before '@'; a new account's name is expected to come
                // from it.
                var claims = new JObject { ["sub"] = "auth0|" + email, ["email"] = email, ["name"] = email.Split('@')[0] };
                return new LoginResult
                {
                    IdentityToken = B64("{\"alg\":\"none\"}") + "." + B64(claims.ToString()) + ".",
                    AccessToken = "token:" + email,
                    RefreshToken = "refresh:" + email,
                    AccessTokenExpiration = DateTimeOffset.Now.AddHours(1)
                };
            }
        }

        [Fact]
        public async Task SignUpAgreementsTokenRefreshAndLogoutAgainstTheCloudServer()
        {
            using (var server = new CloudServerProcess())
            {
                var configuration = new MemoryConfiguration { BaseUrl = server.Url + "/api/" };
                var manager = new EmailCloudManager(configuration) { Email = "ada@example.com" };
                Assert.False(manager.IsLoggedIn);
                Assert.Null(manager.CurrentUser);

                // Sign-up: the cloud has no account yet, so it is made from the id token's name.
                await manager.LoginAsync(null, showPrompt: false, createNewAccount: true);
                // createNewAccount reaches the override as showSignup.
                Assert.True(manager.LastShowSignup);
                Assert.True(manager.IsLoggedIn);
                Assert.False(manager.IsLoginBusy);
                Assert.Equal("ada", manager.CurrentUser.Name);
                // A new account has accepted neither agreement.
                Assert.False(manager.CurrentUser.AllPoliciesAccepted);
                Assert.Equal(manager.CurrentUser.UserAccountId, configuration.UserAccountIdentifier);
                Assert.Equal("token:ada@example.com", configuration.AccessToken);

                var account = await manager.GetAsync<JObject>("users/me");
                Assert.Equal("ada@example.com", (string)account["Email"]);

                var terms = await manager.GetAgreementAsync(AgreementType.TermsOfUse);
                Assert.Equal(AgreementType.TermsOfUse, terms.Type);
                Assert.Contains("Terms of Use", terms.Content);
                // Each acceptance updates only its own agreement on the current user.
                Assert.True(await manager.AcceptAgreementAsync(terms));
                Assert.True(manager.CurrentUser.TermsPolicyAccepted);
                Assert.False(manager.CurrentUser.PrivacyPolicyAccepted);

                var privacy = await manager.GetAgreementAsync(AgreementType.Privacy);
                Assert.True(await manager.AcceptAgreementAsync(privacy));
                Assert.True(manager.CurrentUser.AllPoliciesAccepted);
                Assert.True(configuration.UserPrivacyAccepted);

                // A cleared access token is renewed with the refresh token on the next request.
                await manager.DebugClearAccessTokenAsync(true, false);
                // The request made to verify the user renews the missing access token with one
                // refresh call.
                Assert.True(await manager.VerifyCurrentUserAsync());
                Assert.Equal(1, manager.Refreshes);
                Assert.Equal("token:ada@example.com", configuration.AccessToken);

                // Without either token the cloud cannot be reached until the next sign-in.
                await manager.DebugClearAccessTokenAsync(true, true);
                // Without the refresh token too, the request fails and the manager flags that a
                // sign-in is needed.
                await Assert.ThrowsAsync<CloudLoginRequiredException>(() => manager.GetAsync<JObject>("users/me"));
                Assert.True(manager.RequiresReAuthentication);

                // Signing in again finds the same account with its accepted agreements.
                var accountId = manager.CurrentUser.UserAccountId;
                // Positional arguments: no prompt and no new account.
                await manager.LoginAsync(null, false, false);
                Assert.False(manager.RequiresReAuthentication);
                // Account and accepted agreements come back from the server after the local tokens
                // were cleared.
                Assert.Equal(accountId, manager.CurrentUser.UserAccountId);
                Assert.True(manager.CurrentUser.AllPoliciesAccepted);

                await manager.LogoutAsync();
                // Logout calls the override once and empties both stored tokens.
                Assert.Equal(1, manager.Logouts);
                Assert.False(manager.IsLoggedIn);
                Assert.Null(manager.CurrentUser);
                Assert.Equal("", configuration.AccessToken);
                Assert.Equal("", configuration.RefreshToken);
            }
        }

        [Fact]
        public async Task CancelledSignInLeavesTheUserSignedOut()
        {
            using (var server = new CloudServerProcess())
            {
                var configuration = new MemoryConfiguration { BaseUrl = server.Url };
                // A null e-mail makes the sign-in return no tokens.
                var manager = new EmailCloudManager(configuration) { Email = null };

                await manager.LoginAsync();

                Assert.False(manager.IsLoggedIn);
                Assert.False(manager.HasCurrentUser);
                // A sign-in that returned nothing saves nothing to the configuration.
                Assert.Equal(0, configuration.Saves);
            }
        }
    }
}
