/*
 * ICloudManager that performs no cloud work. It reports no login and no current user. Sign-in,
 * logout and token clearing complete immediately without effect, and requests return default
 * values.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CYMENIA.Cloud.Internal
{
    public class DisabledCloudManager : ICloudManager
    {
        public bool IsLoggedIn => false;
        public bool IsLoginBusy => false;
        public bool RequiresReAuthentication => false;

        public UserAccountModel? CurrentUser => null;
        public bool HasCurrentUser => false;

        /// <summary>
        /// Unlike the other members, the agreement methods throw NotSupportedException instead of
        /// completing quietly.
        /// </summary>
        public Task<bool> AcceptAgreementAsync(AgreementModel agreement)
        {
            throw new NotSupportedException();
        }

        public async Task DebugClearAccessTokenAsync(bool accessToken, bool refreshToken)
        {
            // Awaiting an already-completed task lets the method return a finished Task at once.
            await Task.FromResult(true);
        }

        public Task<AgreementModel> GetAgreementAsync(AgreementType type)
        {
            throw new NotSupportedException();
        }

        public async Task<T> GetAsync<T>(string url, CancellationToken? cancellationToken = null)
        {
            await Task.FromResult(true);
            // Yields null for reference types and zero for value types, e.g. GetAsync<int> gives
            // 0, with no sign that no request was sent.
            return default;
        }

        public async Task LoginAsync(bool silent = false)
        {
            await Task.FromResult(true);
        }

        public async Task LoginAsync(CancellationToken? cancellationToken, bool showPrompt, bool createNewAccount)
        {
            await Task.FromResult(true);
        }

        public void CancelLogin()
        {
        }

        public async Task LogoutAsync()
        {
            await Task.FromResult(true);
        }

        public async Task<T> PostAsync<T>(string url, object content, CancellationToken? cancellationToken = null)
        {
            await Task.FromResult(true);
            return default;
        }

        public async Task<bool> VerifyCurrentUserAsync(bool silent = true)
        {
            await Task.FromResult(true);
            // Always false, consistent with IsLoggedIn and HasCurrentUser.
            return false;
        }
    }
}
