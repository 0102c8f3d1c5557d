/*
 * Backs the cloud account settings screen. It shows login state, the current user and the last
 * sync time, and offers commands for sign-up, login, logout, cancel, an account-deletion email and
 * the privacy policy. The displayed properties cache nothing: each read queries the cloud or sync
 * manager through the service locator, and incoming cloud-state and account-change messages only
 * raise change notifications so bindings re-read them. Sign-up and login pass the same three
 * guards, then start a login with a fresh cancellation source kept in _cts, which CancelAsync can
 * later cancel. The deletion request sends its email only after LogoutAsync reports a completed
 * logout.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Cloud;
using CYMENIA.Cloud.Message;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Core.Message;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.Email;
using CYMENIA.Data.Model;
using CYMENIA.Services;
using CYMENIA.Threading;
using CYMENIA.Util;
using Xamarin.Essentials;

namespace CYMENIA.UI.Pages.CloudSetupPage;

public class CloudSettingsViewModel : BaseObservableObject
{
    /// <summary>
    /// Cancellation source of the latest login or sign-up attempt. It is null until the first
    /// attempt and replaced on each later one.
    /// </summary>
    private CancellationTokenSource _cts;
    public CloudSettingsViewModel()
    {
        LoginCommand = new AsyncCommand(LoginAsync);
        SignupCommand = new AsyncCommand(SignUpAsync);
        LogoutCommand = new AsyncCommand(LogoutAsync);
        CancelCommand = new AsyncCommand(CancelAsync);
        SendDeleteAccountRequestCommand = new AsyncCommand(SendDeleteAccountRequestAsync);
        ShowPrivacyPolicyCommand = new AsyncCommand(OnShowPrivacyPolicyCommandAsync);
        
        // A cloud state change re-raises only IsBusy, because the busy flag is read live from the
        // cloud manager.
        MessageHelper.Subscribe<CloudStateChangedEvent>(this, (sender, message) =>
        {
            RaisePropertyChanged(nameof(IsBusy));
        });

        MessageHelper.Subscribe<CloudUserAccountChangedEvent>(this, (sender, message) =>
        {
            // The returned task is handed to ThreadHelper.Forget rather than awaited, so the
            // message handler returns at once.
            ThreadHelper.Forget(OnAccountChanged(message));
        });
    }

    /// <summary>
    /// Nothing is stored here: bindings see a new value only after a change notification for this
    /// property is raised.
    /// </summary>
    public bool IsBusy => DefaultServiceLocator.Get<ICloudManager>().IsLoginBusy;
    public bool IsLoggedIn => DefaultServiceLocator.Get<ICloudManager>().IsLoggedIn;

    /// <summary>
    /// The text always starts with "User: ". The name and account id are appended only when a
    /// current user exists, so a user named "Ann" with id 42 gives "User: Ann - Acc# 42".
    /// </summary>
    public string CurrentUserDescription
    {
        get
        {
            var result = "User: ";
            var cloudManager = DefaultServiceLocator.Get<ICloudManager>();
            if (cloudManager.CurrentUser != null)
            {
                result += $"{cloudManager.CurrentUser.Name} - Acc# {cloudManager.CurrentUser.UserAccountId}";
            }
            return result;
        }
    }

    /// <summary>
    /// With no recorded sync only the label is returned. Otherwise the local time is appended as
    /// 24-hour hours:minutes followed by month/day/year.
    /// </summary>
    public string LastSyncDescription
    {
        get
        {
            var result = "Last Sync: ";
            var syncManager = DefaultServiceLocator.Get<IDataSyncManager>();
            if (syncManager.LastSyncTime != null)
            {
                result += syncManager.LastSyncTime.Value.ToString("HH:mm MM/dd/yyyy");
            }
            return result;
        }
    }

    public IBaseCommand SignupCommand { get; }
    public IBaseCommand LoginCommand { get; }
    public IBaseCommand LogoutCommand { get; }
    public IBaseCommand CancelCommand { get; }
    public IBaseCommand SendDeleteAccountRequestCommand { get; }
    public IBaseCommand ShowPrivacyPolicyCommand { get; }

    public async Task OnShowPrivacyPolicyCommandAsync()
    {
        var uri = new Uri("https://cloud.vendor.example/privacy-policy.html");

        try
        {
            // Browser.OpenAsync opens the URI outside the app. Any exception is swallowed, so this
            // command never faults.
            await Browser.OpenAsync(uri);
        }
        catch (Exception)
        {
            // An unexpected error occured. No browser may be installed on the device.
        }
    }

    /// <summary>
    /// Cancels the pending login or sign-up if one was started, then refreshes every bound
    /// property. It passes null because OnAccountChanged ignores its argument.
    /// </summary>
    public async Task CancelAsync()
    {
        var cloudManager = DefaultServiceLocator.Get<ICloudManager>();
        if (_cts != null)
        {
            if (_cts.Token.CanBeCanceled)
            {
                _cts.Cancel();
            }
        }

        await OnAccountChanged(null);
    }

    /// <summary>
    /// The guards are checked in order: already logged in, an unfinished recording session, then no
    /// network. Only when all pass does it log in with createNewAccount true. Success is judged by
    /// re-reading IsLoggedIn afterwards, so a cancelled or failed attempt shows the failure alert.
    /// </summary>
    public async Task SignUpAsync()
    {
        var cloudManager = DefaultServiceLocator.Get<ICloudManager>();
        var sessionManager = DefaultServiceLocator.Get<SessionManager>();
        if (cloudManager.IsLoggedIn)
        {
            await UIHelper.ShowAlertAsync("Login", "You are already logged in.", "OK");
        }
        else if (sessionManager.HasCurrentSession && !sessionManager.CurrentSession.IsComplete)
        {
            await UIHelper.ShowAlertAsync("Session Recording Active", "Finish the current session before logging in, then try again.", "OK");
        }
        else if (DefaultServiceLocator.Get<IEnvironmentService>().GetNetworkStatus() == NetworkStatus.None)
        {
            await UIHelper.ShowAlertAsync("Internet Required", "Check your connection, then try again.", "OK");
        }
        else
        {
            // A fresh source per attempt keeps an earlier cancellation from affecting this call.
            _cts = new CancellationTokenSource();
            await cloudManager.LoginAsync(_cts.Token, showPrompt: false, createNewAccount: true);

            if (!cloudManager.IsLoggedIn)
            {
                await UIHelper.ShowAlertAsync("Login Failed", "You are not logged in, please check your internet connection and try again.", "OK");
            }
        }
    }

    /// <summary>
    /// Follows the same guards and flow as SignUpAsync, but logs into an existing account because
    /// createNewAccount is false.
    /// </summary>
    public async Task LoginAsync()
    {
        var cloudManager = DefaultServiceLocator.Get<ICloudManager>();
        var sessionManager = DefaultServiceLocator.Get<SessionManager>();
        if (cloudManager.IsLoggedIn)
        {
            await UIHelper.ShowAlertAsync("Login", "You are already logged in.", "OK");
        }
        else if (sessionManager.HasCurrentSession && !sessionManager.CurrentSession.IsComplete)
        {
            await UIHelper.ShowAlertAsync("Session Recording Active", "Finish the current session before logging in, then try again.", "OK");
        }
        else if (DefaultServiceLocator.Get<IEnvironmentService>().GetNetworkStatus() == NetworkStatus.None)
        {
            await UIHelper.ShowAlertAsync("Internet Required", "Check your connection, then try again.", "OK");
        }
        else
        {
            _cts = new CancellationTokenSource();
            await cloudManager.LoginAsync(_cts.Token, showPrompt: false, createNewAccount: false);
            if (!cloudManager.IsLoggedIn)
            {
                await UIHelper.ShowAlertAsync("Login Failed", "You are not logged in, please check your internet connection and try again.", "OK");
            }
        }
    }

    /// <summary>
    /// Returns true only when the user was logged in, no unfinished session was recording, the user
    /// answered "Yes", and both sync and logout completed. SendDeleteAccountRequestAsync depends on
    /// this result.
    /// </summary>
    public async Task<bool> LogoutAsync()
    {
        var cloudManager = DefaultServiceLocator.Get<ICloudManager>();
        var sessionManager = DefaultServiceLocator.Get<SessionManager>();
        if (!cloudManager.IsLoggedIn)
        {
            await UIHelper.ShowAlertAsync("Logout", "You are not logged in.", "OK");
            return false;
        }
        if (sessionManager.HasCurrentSession && !sessionManager.CurrentSession.IsComplete)
        {
            await UIHelper.ShowAlertAsync("Session Recording Active", "Finish the current session before logging out, then try again.", "OK");
            return false;
        }
        var response = await UIHelper.ShowAlertAsync("Logout", "You will no longer have access to session recordings for the current user. Are you sure?", "Yes", "No");
        if (response == "Yes")
        {
            // The sync is awaited while the current user is still signed in; logout runs only
            // after it finishes.
            await sessionManager.PerformSyncAsync(null, true, true);
            await cloudManager.LogoutAsync();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The body is built before logging out, so the account details come from
    /// CurrentUserDescription while the user is still signed in. If LogoutAsync returns false, for
    /// example because the user answered "No", no email is sent.
    /// </summary>
    async Task SendDeleteAccountRequestAsync()
    {
        var emailSender = DefaultServiceLocator.Get<ISessionEmailHelper>();
        var environment = DefaultServiceLocator.Get<IEnvironmentService>();

        var meta = environment.GetSystemMeta();

        var emailData = new EmailData();
        emailData.Recipients = new string[] { "support@vendor.example" };
        emailData.Subject = "Delete Account Request - PeldeTix Cloud";
        emailData.Body = "Request for PeldeTix Cloud account deletion\n";
        emailData.Body += "(please send to support@vendor.example)\n";
        emailData.Body += $"account details: {CurrentUserDescription}\n";
        emailData.Body += $"date: {DateTime.Now}\n\n";
        emailData.Body += $"app version: {meta.AppVersion}\n";
        emailData.Body += $"device: {meta.Platform} {meta.PlatformVersion}\n";

        var loggedOut = await LogoutAsync();
        if (!loggedOut)
        {
            return;
        }

        await Task.Delay(1000);

        // Mail checks and sending run on the main thread. EndEmailGeneration is in finally, so it
        // runs even when CanSendMail or BeginEmailGeneration returns false or sending throws.
        await ThreadHelper.RunOnMainThreadAsync(async () =>
        {
            try
            {
                await Task.Delay(1000);
                var canMail = await emailSender.CanSendMail();
                if (canMail)
                {
                    canMail = await emailSender.BeginEmailGeneration();
                }

                if (canMail)
                {
                    await emailSender.SendSessionEmail(emailData);
                }
            }
            finally
            {
                emailSender.EndEmailGeneration();
            }
        });
    }

    /// <summary>
    /// Raises notifications for all four derived properties. The event argument is never read,
    /// which is why CancelAsync can pass null.
    /// </summary>
    async Task OnAccountChanged(CloudUserAccountChangedEvent args)
    {
        RaisePropertyChanged(nameof(IsBusy));
        RaisePropertyChanged(nameof(IsLoggedIn));
        RaisePropertyChanged(nameof(CurrentUserDescription));
        RaisePropertyChanged(nameof(LastSyncDescription));

        await NoOp.Task();
    }
}
