using System;
using System.Threading;
using System.Threading.Tasks;

namespace CYMENIA.Cloud
{
    public interface ICloudManager
    {
        bool IsLoggedIn { get; }
        bool IsLoginBusy { get; }
        bool RequiresReAuthentication { get; }

        /// <summary>
        /// May be null. HasCurrentUser reports whether a user is present.
        /// </summary>
        UserAccountModel? CurrentUser { get; }
        bool HasCurrentUser { get; }

        Task LoginAsync(bool silent = false);
        /// <summary>
        /// Interactive sign-in, or sign-up when createNewAccount is set. showPrompt asks the user
        /// first. The token (and CancelLogin) stops a sign-in that is still running.
        /// </summary>
        Task LoginAsync(CancellationToken? cancellationToken, bool showPrompt, bool createNewAccount);
        void CancelLogin();
        Task LogoutAsync();
        Task<bool> VerifyCurrentUserAsync(bool silent = true);

        Task<AgreementModel> GetAgreementAsync(AgreementType type);
        Task<bool> AcceptAgreementAsync(AgreementModel agreement);

        /// <summary>
        /// Callers must handle a default T, which DisabledCloudManager always returns.
        /// </summary>
        Task<T> GetAsync<T>(string url, CancellationToken? cancellationToken = null);
        Task<T> PostAsync<T>(string url, Object content, CancellationToken? cancellationToken = null);

        Task DebugClearAccessTokenAsync(bool accessToken, bool refreshToken);
    }
}
