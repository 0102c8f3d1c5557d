/*
 * Builds the session feed for the current athlete, with one group per local day. Refresh checks
 * the athlete on the calling thread and marks the model busy. Then, on a background thread, it
 * syncs with the cloud, loads session metadata, groups and sorts it, and swaps the groups into
 * FeedGroups on the main thread. IsBusy, IsAthleteRequiredNotificationVisible and the size of
 * FeedGroups together decide the empty-feed notice through InvalidateEmpty. The actions menu
 * offers a manual refresh or restoring the last deleted session, and a successful restore
 * refreshes again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Cloud;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.FeedPage
{
    public class FeedPageViewModel : PageViewModel<object>
    {
        #region Data

        public ObservableCollection<FeedGroupViewModel> FeedGroups { get; } = new ObservableCollection<FeedGroupViewModel>();

        bool _isEmptyNotificationVisible;
        bool _isAthleteRequiredNotificationVisible;

        /// <summary>
        /// Identification of the athlete shown by the last refresh. A different athlete clears the
        /// old groups at once, so they are not shown until the new load finishes.
        /// </summary>
        string _lastUserIdentifier;
        #endregion
        #region Constructor

        public FeedPageViewModel()
             : base(null)
        {
            Title = "Sessions";
            RefreshCommand = new BaseCommand(Refresh);
            ActionsCommand = new BaseCommand(ShowActionsMenu);

            // Keeps the empty notice in step with every add, remove or clear, including the
            // rebuild done after the background load.
            FeedGroups.CollectionChanged += (sender, e) =>
            {
                InvalidateEmpty();
            };
        }

        #endregion
        #region Properties

        public bool IsEmptyNotificationVisible
        {
            get
            {
                return _isEmptyNotificationVisible;
            }
            set
            {
                SetProperty(ref _isEmptyNotificationVisible, value);
            }
        }
        public bool IsAthleteRequiredNotificationVisible
        {
            get
            {
                return _isAthleteRequiredNotificationVisible;
            }
            set
            {
                SetProperty(ref _isAthleteRequiredNotificationVisible, value);
            }
        }

        public IBaseCommand RefreshCommand { get; }

        public IBaseCommand ActionsCommand { get; }

        #endregion

        #region Implementation

        public void Refresh()
        {
            AthleteProfileManager manager = DefaultServiceLocator.Get<AthleteProfileManager>();
            Athlete athlete = manager.Current;

            InvalidateEmpty();

            try
            {
                // Returning inside try still runs the finally, so a refresh that overlaps a
                // running one only re-evaluates the empty notice.
                if (IsBusy)
                {
                    return;
                }

                IsAthleteRequiredNotificationVisible = (athlete == null);

                // With no athlete, the groups are cleared and the method ends before any sync.
                // IsBusy stays false, and the athlete notice is shown instead of the empty notice.
                if (IsAthleteRequiredNotificationVisible)
                {
                    FeedGroups.Clear();
                    return;
                }

                // On the first refresh there is nothing to compare with, so any existing groups
                // are kept.
                if (_lastUserIdentifier != null)
                {
                    if (!_lastUserIdentifier.Equals(athlete.Identification))
                    {
                        FeedGroups.Clear();
                    }
                }
                _lastUserIdentifier = athlete.Identification;
            }
            finally
            {
                InvalidateEmpty();
            }

            // Set after the checks, so the early returns above never leave the model busy.
            // SetBusy(false) in the finally below is the only reset.
            SetBusy(true);

            
            ThreadHelper.RunOnBackgroundThread(async () =>
            {
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(0.2));

                    SessionManager mgr = DefaultServiceLocator.Get<SessionManager>();

                    try
                    {
                        await mgr.PerformSyncAsync(false, false);
                    }
                    catch (CloudLoginRequiredException)
                    {
                        // A login-required sync logs in on the main thread and retries once. If
                        // the retry throws, the outer catch logs it and the feed is left
                        // unchanged.
                        await AttemptLoginAsync();
                        await mgr.PerformSyncAsync(false, false);
                    }
                    catch (Exception)
                    {
                        // Any other sync failure only shows an alert, which is not awaited. The
                        // code still goes on to LoadAllMetaAsync and rebuilds the feed.
                        ThreadHelper.Forget(UIHelper.ShowAlertAsync("Data Sync Failed", "There was a problem attempting to sync data with PeldeTix Cloud. Please try again.", "OK"));
                    }

                    IEnumerable<SessionRecord> sessions = await mgr.LoadAllMetaAsync(athlete);

                    Dictionary<DateTime, FeedGroupViewModel> groupsByDate = new Dictionary<DateTime, FeedGroupViewModel>();

                    //filter and put into buckets
                    foreach (SessionRecord session in sessions)
                    {
                        // Grouping uses the local calendar date. Sessions at 09:00 and 18:00 on
                        // the same day share a group, and one at 23:00 the day before gets its own
                        // group.
                        DateTime date = session.StartTime.ToLocalTime().Date;

                        // Only complete sessions are shown. Sessions in any other state are
                        // skipped and never create a group.
                        if (session.State != SessionState.Complete)
                        {
                            continue;
                        }

                        FeedGroupViewModel group;

                        if (!groupsByDate.TryGetValue(date, out group))
                        {
                            group = new FeedGroupViewModel(date);
                            groupsByDate.Add(date, group);
                        }

                        group.Model.Add(new FeedCellViewModel(session));
                    }

                    //sort bucket groups
                    foreach (var group in groupsByDate.Values)
                    {
                        // Replaces each group's list with a new one sorted newest first, so in the
                        // example above the 18:00 session comes before the 09:00 one.
                        group.Model = group.Model.OrderByDescending(x => x.Model.StartTime).ToList();
                    }

                    //sort group
                    var groupDates = groupsByDate.Keys.OrderByDescending(x => x);

                    //dispatch group to ui
                    await ThreadHelper.RunOnMainThreadAsync(async () =>
                    {
                        // Clearing and re-adding happen in one main-thread call, so the list is
                        // rebuilt from the new data rather than merged. Day groups are added
                        // newest first.
                        FeedGroups.Clear();

                        foreach (var key in groupDates)
                        {
                            FeedGroups.Add(groupsByDate[key]);
                        }

                        await Task.FromResult(true);
                    });
                }
                catch (Exception e1)
                {
                    Log.Warning("Feed Refresh: " + e1.Message);
                }
				finally
				{
                    // Runs however the load ended, so IsBusy is cleared and the empty notice
                    // re-evaluated even after a failure.
                    SetBusy(false);
				}
            });
        }

        async Task AttemptLoginAsync()
        {
            // The login is run on the main thread and awaited, so the retried sync only starts
            // after it finishes.
            await ThreadHelper.RunOnMainThreadAsync(async () => 
            {
                ICloudManager cloud = DefaultServiceLocator.Get<ICloudManager>();
                await cloud.LoginAsync(false);
            });
        }

        void InvalidateEmpty()
        {
            // For example, with an athlete set, no load running and no day holding a complete
            // session, the notice shows. While busy, or with no athlete, it stays hidden.
            IsEmptyNotificationVisible = !IsAthleteRequiredNotificationVisible && !IsBusy && FeedGroups.Count == 0;
        }
        void SetBusy(bool busy)
        {
            IsBusy = busy;

            InvalidateEmpty();
        }
        async Task UndoDelete()
        {
            SessionManager mgr = VO2Application.Current.SessionManager;
            AthleteProfileManager profileMgr = DefaultServiceLocator.Get<AthleteProfileManager>();

            Athlete athlete = profileMgr.Current;

            // Without an athlete, nothing is attempted and no message is shown.
            if (athlete == null)
            {
                return;
            }

            try
            {
                // Only a successful restore reloads the feed. Neither alert is awaited.
                if (await mgr.UndoDeleteAsync(athlete))
                {
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Restored", "The most recent deleted session was restored", "OK"));
                    Refresh();
                }
                else
                {
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Not Found", "There is no recent deleted session to restore", "OK"));
                }
            }
			catch (Exception e)
			{
                Log.Error("Unexpected error during undo delete " + e.Message);
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "Unexpected error during undo delete.", "OK"));
			}
        }

        void ShowActionsMenu()
        {
            // The chosen action is handled on the main thread. Dismissing with
            // Cancel matches neither case and does nothing.
            UIHelper.ShowActionSheetAsync(null, null, @"Refresh", "Cancel", "Undo Delete").ContinueWith(x =>
            {
                var result = x.Result;

                // Both actions change view-model state, so the choice is passed to the main thread
                // from the continuation.
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    switch (result)
                    {
                        case "Undo Delete":
                            ThreadHelper.Forget(UndoDelete());
                            break;

                        case "Refresh":
                            Refresh();
                            break;
                    }

                    await Task.FromResult(true);
                }));
            });
        }

        #endregion
    }
}
