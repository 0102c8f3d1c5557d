using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYMENIA.Cloud.Message;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Core.Message;
using CYMENIA.Util;

namespace CYMENIA.Cloud.Internal
{
    /// <summary>
    /// Signs in, up and out through the platform hooks, keeps the tokens and the account in the
    /// configuration, renews the access token with the refresh token, and sends requests with the
    /// bearer token to the configuration's base URL.
    /// </summary>
    public abstract class DefaultVO2CloudManager : ICloudManager
    {
        /// <summary>
        /// An access token this close to its expiry is renewed before it is sent.
        /// </summary>
        private static readonly TimeSpan TOKEN_EXPIRY_MARGIN = TimeSpan.FromMinutes(1);

        private const string ACCOUNT_URL = "users/me";
        private const string AGREEMENT_URL = "agreements/";
        private const string ACCEPT_AGREEMENT_URL = "agreements/accept";

        private static readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// Plain JSON for the cloud: the app's global defaults (JSONFileStorage) write "$type"
        /// names, which the cloud does not take.
        /// </summary>
        private static readonly JsonSerializerSettings _json = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None };

        private readonly ICloudManagerConfiguration _configuration;
        private readonly SemaphoreSlim _tokenLock = new SemaphoreSlim(1, 1);
        private CancellationTokenSource _loginCancellation;
        private UserAccountModel _currentUser;
        private bool _isLoginBusy;
        private bool _requiresReAuthentication;

        protected DefaultVO2CloudManager(ICloudManagerConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Opens the provider's sign-in (or sign-up) page. Null means it failed or was cancelled.
        /// </summary>
        protected abstract Task<LoginResult> InternalLoginAsync(CancellationToken token, bool showSignup = false);

        protected abstract Task InternalLogoutAsync();

        /// <summary>
        /// Null means the refresh token is no longer accepted and the user has to sign in again.
        /// </summary>
        protected abstract Task<LoginResult> InternalRefreshAsync(string refreshToken);

        #region ICloudManager

        /// <summary>
        /// A stored account id is a signed-in user, also before any request of this run.
        /// </summary>
        public bool IsLoggedIn => !string.IsNullOrEmpty(_configuration.UserAccountIdentifier);

        public bool IsLoginBusy => _isLoginBusy;

        public bool RequiresReAuthentication => _requiresReAuthentication;

        /// <summary>
        /// Built from the stored account until the cloud answers, so the user's data opens offline.
        /// </summary>
        public UserAccountModel CurrentUser
        {
            get
            {
                if (_currentUser == null && IsLoggedIn)
                {
                    _currentUser = new UserAccountModel(
                        _configuration.UserAccountIdentifier,
                        _configuration.UserAccountName,
                        _configuration.UserTermsAccepted,
                        _configuration.UserPrivacyAccepted);
                }
                return _currentUser;
            }
        }

        public bool HasCurrentUser => CurrentUser != null;

        /// <summary>
        /// Silent: renews the stored tokens and reloads the account, never showing a page. Otherwise
        /// the interactive sign-in.
        /// </summary>
        public async Task LoginAsync(bool silent = false)
        {
            if (!silent)
            {
                await LoginAsync(null, false, false);
                return;
            }

            if (IsLoginBusy || string.IsNullOrEmpty(_configuration.RefreshToken))
            {
                return;
            }

            SetLoginBusy(true);
            try
            {
                var result = await InternalRefreshAsync(_configuration.RefreshToken);
                if (result == null)
                {
                    SetRequiresReAuthentication(IsLoggedIn);
                    return;
                }
                if (string.IsNullOrEmpty(result.RefreshToken))
                {
                    result.RefreshToken = _configuration.RefreshToken;
                }
                await CompleteLoginAsync(result, CancellationToken.None);
            }
            catch (Exception e)
            {
                Log.Warning("silent login failed: " + e.Message);
            }
            finally
            {
                SetLoginBusy(false);
            }
        }

        /// <summary>
        /// Failures are logged, not thrown: callers read IsLoggedIn afterwards.
        /// </summary>
        public async Task LoginAsync(CancellationToken? cancellationToken, bool showPrompt, bool createNewAccount)
        {
            if (IsLoginBusy)
            {
                return;
            }

            if (showPrompt)
            {
                var answer = await UIHelper.ShowAlertAsync("PeldeTix Cloud", "Log in to PeldeTix Cloud to sync your data?", "Login", cancel: "Cancel");
                if (answer != "Login")
                {
                    return;
                }
            }

            _loginCancellation = cancellationToken.HasValue
                ? CancellationTokenSource.CreateLinkedTokenSource(cancellationToken.Value)
                : new CancellationTokenSource();
            var token = _loginCancellation.Token;

            SetLoginBusy(true);
            try
            {
                var result = await InternalLoginAsync(token, createNewAccount);
                // A failed or cancelled sign-in leaves the earlier state as it was.
                if (result != null && !token.IsCancellationRequested)
                {
                    await CompleteLoginAsync(result, token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Log.Error("login failed: " + e.Message, e);
            }
            finally
            {
                _loginCancellation = null;
                SetLoginBusy(false);
            }
        }

        public void CancelLogin()
        {
            _loginCancellation?.Cancel();
        }

        /// <summary>
        /// The local sign-in is dropped even when the provider's logout fails.
        /// </summary>
        public async Task LogoutAsync()
        {
            try
            {
                await InternalLogoutAsync();
            }
            catch (Exception e)
            {
                Log.Error("logout failed: " + e.Message, e);
            }

            _configuration.AccessToken = string.Empty;
            _configuration.RefreshToken = string.Empty;
            _configuration.AccessTokenExpiration = DateTime.MinValue;
            // The cloud organization is out of reach once signed out.
            _configuration.CurrentOrganizationIdentification = null;
            SetRequiresReAuthentication(false);
            await SetCurrentUserAsync(null, true);
        }

        /// <summary>
        /// Reads the account from the cloud and takes over its policy flags. False when signed out,
        /// offline, or the account is gone; when the sign-in has expired and silent is false, the
        /// sign-in page is shown.
        /// </summary>
        public async Task<bool> VerifyCurrentUserAsync(bool silent = true)
        {
            if (!IsLoggedIn)
            {
                return false;
            }

            try
            {
                var account = await GetAccountAsync(null, CancellationToken.None);
                if (account == null)
                {
                    return false;
                }
                var user = account.ToModel(CurrentUser?.Name);
                var current = CurrentUser;
                var changed = current == null ||
                              current.UserAccountId != user.UserAccountId ||
                              current.Name != user.Name ||
                              current.TermsPolicyAccepted != user.TermsPolicyAccepted ||
                              current.PrivacyPolicyAccepted != user.PrivacyPolicyAccepted;
                if (changed)
                {
                    await SetCurrentUserAsync(user, true);
                }
                return true;
            }
            catch (CloudLoginRequiredException)
            {
                if (silent)
                {
                    return false;
                }
                await LoginAsync(null, false, false);
                return IsLoggedIn && !RequiresReAuthentication;
            }
            catch (Exception e)
            {
                Log.Warning("unable to verify cloud user: " + e.Message);
                return false;
            }
        }

        public async Task<AgreementModel> GetAgreementAsync(AgreementType type)
        {
            var agreement = await GetAsync<AgreementDTO>(AGREEMENT_URL + type);
            return new AgreementModel(type, agreement.Id, agreement.Content);
        }

        /// <summary>
        /// The account the cloud sends back becomes the current user, so the next agreement (or
        /// none) follows from its flags.
        /// </summary>
        public async Task<bool> AcceptAgreementAsync(AgreementModel agreement)
        {
            try
            {
                var account = await PostAsync<AccountDTO>(ACCEPT_AGREEMENT_URL, new { agreement.Id, Type = agreement.Type.ToString() });
                var user = account.ToModel(CurrentUser?.Name);
                await SetCurrentUserAsync(user, true);
                return agreement.Type == AgreementType.TermsOfUse ? user.TermsPolicyAccepted : user.PrivacyPolicyAccepted;
            }
            catch (CloudLoginRequiredException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("unable to accept agreement: " + e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Throws CloudLoginRequiredException when no token is left to send, and
        /// HttpRequestException for any other failed status.
        /// </summary>
        public async Task<T> GetAsync<T>(string url, CancellationToken? cancellationToken = null)
        {
            var response = await SendAsync(HttpMethod.Get, url, null, cancellationToken ?? CancellationToken.None);
            return await ReadAsync<T>(response);
        }

        public async Task<T> PostAsync<T>(string url, object content, CancellationToken? cancellationToken = null)
        {
            var response = await SendAsync(HttpMethod.Post, url, content, cancellationToken ?? CancellationToken.None);
            return await ReadAsync<T>(response);
        }

        public async Task DebugClearAccessTokenAsync(bool accessToken, bool refreshToken)
        {
            if (accessToken)
            {
                _configuration.AccessToken = string.Empty;
            }
            if (refreshToken)
            {
                _configuration.RefreshToken = string.Empty;
            }
            await _configuration.SaveAsync();
        }

        #endregion

        #region Account

        /// <summary>
        /// The account is read (or made, on the first sign-in) with the new token before anything
        /// is stored, so a failure leaves the earlier sign-in as it was.
        /// </summary>
        private async Task CompleteLoginAsync(LoginResult result, CancellationToken token)
        {
            var claims = ReadIdentityClaims(result.IdentityToken);
            var name = (string)claims["name"] ?? (string)claims["email"];

            var account = await GetAccountAsync(result.AccessToken, token);
            if (account == null)
            {
                var response = await SendAsync(HttpMethod.Post, ACCOUNT_URL, new { Name = name }, token, result.AccessToken);
                account = await ReadAsync<AccountDTO>(response);
            }

            _configuration.AccessToken = result.AccessToken;
            _configuration.RefreshToken = result.RefreshToken;
            _configuration.AccessTokenExpiration = result.AccessTokenExpiration.UtcDateTime;
            SetRequiresReAuthentication(false);
            await SetCurrentUserAsync(account.ToModel(name), true);
        }

        /// <summary>
        /// Null when the cloud has no account for the signed-in person yet.
        /// </summary>
        private async Task<AccountDTO> GetAccountAsync(string accessToken, CancellationToken token)
        {
            var response = await SendAsync(HttpMethod.Get, ACCOUNT_URL, null, token, accessToken);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                response.Dispose();
                return null;
            }
            return await ReadAsync<AccountDTO>(response);
        }

        /// <summary>
        /// Stores the user (null: signed out) in the configuration and tells the app.
        /// </summary>
        private async Task SetCurrentUserAsync(UserAccountModel user, bool notify)
        {
            var userChanged = CurrentUser?.UserAccountId != user?.UserAccountId;
            _currentUser = user;
            _configuration.UserAccountIdentifier = user?.UserAccountId ?? string.Empty;
            _configuration.UserAccountName = user?.Name ?? string.Empty;
            _configuration.UserTermsAccepted = user?.TermsPolicyAccepted ?? false;
            _configuration.UserPrivacyAccepted = user?.PrivacyPolicyAccepted ?? false;
            await _configuration.SaveAsync();

            // Each user has a database file of their own (DBProvider picks it by CurrentUser): the
            // app's cloud manager reopens it, and the organization and athlete of the file left
            // behind are no longer current.
            if (userChanged && DefaultServiceLocator.Get<ICloudManager>() == this)
            {
                var database = DefaultServiceLocator.Get<CYMENIA.Data.DataAccess.Local.SQLite.DBProvider>();
                if (database?.Connection != null)
                {
                    await database.ResetConnectionAsync();
                }
                await DefaultServiceLocator.Get<CYMENIA.Data.AthleteProfileManager>().UpdateCurrent(null);
                await DefaultServiceLocator.Get<CYMENIA.Data.OrganizationManager>().UpdateCurrent(null);
            }

            if (user != null)
            {
                DefaultServiceLocator.Get<CYMENIA.Analytics.IAnalytics>()?.SetCloudUser(user);
            }

            if (notify)
            {
                MessageHelper.Send(new CloudUserAccountChangedEvent(), this);
            }
        }

        /// <summary>
        /// The claims are the middle, base64url part of the JWT; its signature is not checked here.
        /// </summary>
        private static JObject ReadIdentityClaims(string identityToken)
        {
            var parts = identityToken?.Split('.');
            if (parts == null || parts.Length < 2)
            {
                return new JObject();
            }

            try
            {
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            }
            catch (Exception e)
            {
                Log.Warning("unreadable identity token: " + e.Message);
                return new JObject();
            }
        }

        #endregion

        #region Requests

        /// <summary>
        /// Without an accessToken the stored one is sent, and renewed once if the cloud refuses it.
        /// A refusal that remains throws CloudLoginRequiredException.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, object content, CancellationToken token, string accessToken = null)
        {
            var storedToken = accessToken == null;
            var sentToken = accessToken ?? await GetAccessTokenAsync(null);
            var response = await SendOnceAsync(method, url, content, sentToken, token);

            if (storedToken && response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response.Dispose();
                response = await SendOnceAsync(method, url, content, await GetAccessTokenAsync(sentToken), token);
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response.Dispose();
                if (storedToken)
                {
                    SetRequiresReAuthentication(IsLoggedIn);
                }
                throw new CloudLoginRequiredException();
            }

            return response;
        }

        private async Task<HttpResponseMessage> SendOnceAsync(HttpMethod method, string url, object content, string accessToken, CancellationToken token)
        {
            // "organizations/5/sync" and "/access/syncstate/0/0" both land right under the base URL.
            var uri = new Uri(_configuration.BaseUrl.TrimEnd('/') + "/" + url.TrimStart('/'));
            using (var request = new HttpRequestMessage(method, uri))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                if (content != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(content, _json), Encoding.UTF8, "application/json");
                }
                return await _client.SendAsync(request, token);
            }
        }

        private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
        {
            using (response)
            {
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(json, _json);
            }
        }

        /// <summary>
        /// The stored access token while it is valid and not the refused one; otherwise a new one
        /// from the refresh token. One caller renews at a time.
        /// </summary>
        private async Task<string> GetAccessTokenAsync(string refusedToken)
        {
            await _tokenLock.WaitAsync();
            try
            {
                var stored = _configuration.AccessToken;
                var expiration = _configuration.AccessTokenExpiration;
                // DateTime.MinValue means no expiry is known.
                if (!string.IsNullOrEmpty(stored) && stored != refusedToken &&
                    (expiration == DateTime.MinValue || expiration.ToUniversalTime() - TOKEN_EXPIRY_MARGIN > DateTime.UtcNow))
                {
                    return stored;
                }

                LoginResult result = null;
                if (!string.IsNullOrEmpty(_configuration.RefreshToken))
                {
                    result = await InternalRefreshAsync(_configuration.RefreshToken);
                }

                if (result == null || string.IsNullOrEmpty(result.AccessToken))
                {
                    SetRequiresReAuthentication(IsLoggedIn);
                    throw new CloudLoginRequiredException();
                }

                _configuration.AccessToken = result.AccessToken;
                if (!string.IsNullOrEmpty(result.RefreshToken))
                {
                    _configuration.RefreshToken = result.RefreshToken;
                }
                _configuration.AccessTokenExpiration = result.AccessTokenExpiration.UtcDateTime;
                await _configuration.SaveAsync();
                return result.AccessToken;
            }
            finally
            {
                _tokenLock.Release();
            }
        }

        #endregion

        #region State

        private void SetLoginBusy(bool value)
        {
            if (_isLoginBusy != value)
            {
                _isLoginBusy = value;
                MessageHelper.Send(new CloudStateChangedEvent(), this);
            }
        }

        private void SetRequiresReAuthentication(bool value)
        {
            if (_requiresReAuthentication != value)
            {
                _requiresReAuthentication = value;
                MessageHelper.Send(new CloudStateChangedEvent(), this);
            }
        }

        #endregion

        #region DTO

        /// <summary>
        /// The cloud's account of the signed-in person (GET/POST users/me, agreements/accept).
        /// </summary>
        private class AccountDTO
        {
            public string UserAccountId { get; set; }
            public string Name { get; set; }
            public string Email { get; set; }
            public bool TermsPolicyAccepted { get; set; }
            public bool PrivacyPolicyAccepted { get; set; }

            public UserAccountModel ToModel(string fallbackName)
            {
                var name = string.IsNullOrEmpty(Name) ? fallbackName ?? Email : Name;
                return new UserAccountModel(UserAccountId, name, TermsPolicyAccepted, PrivacyPolicyAccepted);
            }
        }

        private class AgreementDTO
        {
            public string Id { get; set; }
            public string Content { get; set; }
        }

        #endregion
    }
}
