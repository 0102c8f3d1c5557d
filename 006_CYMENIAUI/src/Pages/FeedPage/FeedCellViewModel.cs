/*
 * Backs one row of the session feed: it wraps a SessionRecord, exposes display values, and offers
 * a command that opens the session for review. A review tap marks the row busy and shows a
 * cancellable progress dialog. It then loads the full session on a background thread and returns
 * to the main thread to pass the session to the parent FeedPageViewModel, or to show an alert.
 * BeginLoadSession and EndLoadSession bracket each load and share _busyContext and IsCancelled,
 * which the dialog's Cancel button sets. Rows are equal when the records share Identification and
 * Name.
 */
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using System;

namespace CYMENIA.UI.Pages.FeedPage
{
    public class FeedCellViewModel : ViewModel<SessionRecord>, IEquatable<FeedCellViewModel>
    {
        private readonly FeedGroupViewModel _group;
        private readonly FeedPageViewModel _parentVM;
        private bool _isCancelled;
        /// <summary>
        /// Busy scope taken in BeginLoadSession and released in EndLoadSession; it is null before
        /// the first load and after each load ends.
        /// </summary>
        private BusyContext _busyContext;

        public FeedCellViewModel(FeedPageViewModel parentVM, FeedGroupViewModel group, SessionRecord model) : base(model)
        {
            _parentVM = parentVM;
            _group = group;

            IsCancelled = false;

            ReviewSessionCommand = new BaseCommand(OnReviewSession);
        }

        public FeedGroupViewModel Group => _group;

        public IBaseCommand ReviewSessionCommand { get; }


        public ProtocolPlanType ProtocolPlanType => Model.PlanType;

        public string Name => Model.Name;

        public DateTime StartTime => Model.StartTime.ToLocalTime();

        public bool InProgess => Model.State != SessionState.Complete;

        /// <summary>
        /// Compares by identification against the SessionManager's current session, not by
        /// reference; with no current session no row is active.
        /// </summary>
        public bool IsActiveSession
        {
            get
            {
                var active = DefaultServiceLocator.Get<SessionManager>().CurrentSession;
                if (active != null && active.IdentificationEquals(Model))
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsCancelled
        {
            get => _isCancelled;
            set => SetProperty(ref _isCancelled, value);
        }

        private void OnReviewSession()
        {
            // Ignores taps while a load is running, so one row never starts two loads at once.
            if(IsBusy) return;

            BeginLoadSession("Loading...");

            ThreadHelper.RunOnBackgroundThread(async () =>
            {
                var athlete = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
                // The athlete and session are read on the background thread; all UI work happens
                // after the hop back to the main thread.
                var session = await DefaultServiceLocator.Get<SessionManager>().LoadAsync(athlete, Model.Identification);

                // Stays false unless a session came back, the user did not cancel and
                // BeginReviewSession finished, so a null result and a cancel both end in the alert
                // below.
                bool success = false;
                ThreadHelper.RunOnMainThread(async () =>
                {
                    try
                    {
                        if (session != null && !IsCancelled)
                        {
                            await _parentVM.BeginReviewSession(this, session);
                            success = true;
                        }
                    }
                    finally
                    {
                        // Placed in finally so the dialog closes and the busy scope is released
                        // even if BeginReviewSession throws; an exception then leaves before the
                        // alert.
                        EndLoadSession();
                    }

                    if (!success)
                    {
                        await UIHelper.ShowAlertAsync("Failed to load session", "Please try again, close other open apps and check there is enough storage space available.", "OK");
                    }
                });
            });
            
        }


        /// <summary>
        /// Starts a load by taking the busy scope, clearing any earlier cancel so it can't stop
        /// this load, and showing a progress dialog with a Cancel button.
        /// </summary>
        private void BeginLoadSession(string message)
        {

            _busyContext = BeginBusy();

            IsCancelled = false;

            // The continuation runs when the dialog's task finishes; back on the main thread it
            // counts as a user cancel only if IsBusy still holds, and the pending load then skips
            // the review.
            ThreadHelper.Forget(UIHelper.ShowProgressWithIndicatorAsync(message, "", null, "Cancel")
                .ContinueWith(task =>
                {
                    // cancel
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        if (IsBusy)
                        {
                            IsCancelled = true;

                            ThreadHelper.Forget(UIHelper.ShowProgressWithIndicatorAsync("Cancelled...", ""));
                        }

                    });

                }));
        }

        /// <summary>
        /// Closing the dialog is not awaited; the flag and busy scope are reset in finally so the
        /// next tap starts clean, and nulling the field drops the spent scope.
        /// </summary>
        private void EndLoadSession()
        {
                try
                {
                    ThreadHelper.Forget(UIHelper.CloseAsync());

                }
                finally
                {
                   IsCancelled = false;

                   DisposeUtil.SafeDispose(_busyContext);
                   _busyContext = null;
                }
        }
        protected override void OnModelChanged(SessionRecord newModel, SessionRecord oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            // The plan type is read straight from the model, so a model swap has to announce it
            // for bindings to update.
            RaisePropertyChanged(nameof(ProtocolPlanType));
        }

        public bool Equals(FeedCellViewModel other)
        {
            if (other is null) return false;

            // Two null models count as equal because string.Equals of two nulls is true; the same
            // Identification with a different Name is unequal.
            if (string.Equals(Model?.Identification, other.Model?.Identification))
            {
                return string.Equals(Model?.Name, other.Model?.Name);
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // Fast path for the same instance; any other type turns into null through the as cast
            // and compares false.
            if (ReferenceEquals(this, obj)) return true;
            return Equals(obj as FeedCellViewModel);
        }

        public override int GetHashCode()
        {
            // Uses the identification, so rows that Equals counts as equal hash the same.
            return HashCode.Combine(Model?.Identification);
        }
    }
}
