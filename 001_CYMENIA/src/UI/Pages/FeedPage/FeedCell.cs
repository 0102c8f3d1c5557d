/*
 * Wraps one stored session record as a feed row and opens its review page when the row is tapped.
 * OnReviewSession guards on IsBusy and shows a progress dialog with a Cancel option through
 * BeginLoadSession. It loads the full session on a background thread, then on the main thread
 * pushes the review page unless the load returned null or the user cancelled. EndLoadSession
 * closes the dialog and resets IsBusy and IsCancelled, so the next tap can start a new load.
 * FeedGroupViewModel holds the rows for one local calendar day.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.FeedPage
{
    public class FeedCellViewModel : ViewModel<SessionRecord>
    {
        #region Constructor

        public FeedCellViewModel(SessionRecord model)
            : base(model)
        {
            IsBusy = false;
            IsCancelled = false;

            ReviewSessionCommand = new BaseCommand(OnReviewSession);
        }

        #endregion

        #region Properties
        public IBaseCommand ReviewSessionCommand { get; }

        public ProtocolPlanType ProtocolPlanType => Model.PlanType;

        public string Name => Model.Name;

        /// <summary>
        /// Converted with ToLocalTime, which matches the local-date grouping done in
        /// FeedPageViewModel.
        /// </summary>
        public DateTime StartTime => Model.StartTime.ToLocalTime();

        #endregion
        #region Overrides

        protected override void OnModelChanged(SessionRecord newModel, SessionRecord oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            // Only ProtocolPlanType is announced again here, so bindings to Name and StartTime get
            // no change notice from this override.
            RaisePropertyChanged(nameof(ProtocolPlanType));
        }


        #endregion

        #region Properties

        public bool IsCancelled
        {
            get
            {
                return _isCancelled;
            }
            set
            {
                SetProperty(ref _isCancelled, value);
            }
        }

        #endregion

        #region Implementation

        void OnReviewSession()
        {
            AthleteProfileManager profileManager = DefaultServiceLocator.Get<AthleteProfileManager>();
            Athlete currentAthlete = profileManager.Current;

            // A second tap while a load is running is ignored, so only one progress dialog and one
            // navigation happen at a time.
            if (IsBusy)
            {
                return;
            }

            BeginLoadSession("Loading...");

            ThreadHelper.RunOnBackgroundThread(async() =>
            {
                Session session = await VO2Application.Current.SessionManager.LoadAsync(currentAthlete, Model.Identification);

                bool success = false;

                ThreadHelper.RunOnMainThread(async () =>
                {
                    try
                    {
                        // A user cancel does not stop LoadAsync, and its result is simply dropped
                        // here. Because success then stays false, a cancelled load also ends with
                        // the failure alert below.
                        if (session != null && IsCancelled == false)
                        {
                            await Navigation.PushAsync(new ReviewSessionPage.ReviewSessionPage(session));
                            success = true;
                        }
                    }
                    finally
                    {
                        // This runs before the alert, so the progress dialog is closed first, even
                        // if PushAsync throws.
                        EndLoadSession();
                    }


                    if (success == false)
                    {
                        await UIHelper.ShowAlertAsync("Failed to load session", "Please try again, close other open apps and check there is enough storage space available.", "OK");
                    }
                });
            });
        }

        void BeginLoadSession(string message)
        {
            IsBusy = true;
            IsCancelled = false;
            // The continuation runs when the progress dialog's task completes, for example after
            // Cancel. It checks IsBusy on the main thread, so a completion after EndLoadSession
            // has reset the flags shows nothing. Otherwise the load is marked cancelled and a
            // "Cancelled..." progress dialog replaces the first one.
            ThreadHelper.Forget(UIHelper.ShowProgressWithIndicatorAsync(message, "", null, "Cancel").ContinueWith(x =>
                   {
                       ThreadHelper.RunOnMainThread(() =>
                       {
                           if (IsBusy)
                           {
                               IsCancelled = true;
                               ThreadHelper.Forget(UIHelper.ShowProgressWithIndicatorAsync("Cancelled...", "", null, null));
                           }
                       });
                   }));
        }
        void EndLoadSession()
        {
            try
            {
                ThreadHelper.Forget(UIHelper.CloseAsync());

            }
            finally
            {
                IsBusy = false;
                IsCancelled = false;
            }
        }

        #endregion

        bool _isCancelled;
    }

    public class FeedGroupViewModel :ListViewGroupViewModel<FeedCellViewModel>
    {
        public FeedGroupViewModel(DateTime date)
        :base(null)
        {
            // "D" is the current culture's long date pattern. FeedPageViewModel adds the rows to
            // Model later.
            Title = date.ToString("D");
        }
    }
}
