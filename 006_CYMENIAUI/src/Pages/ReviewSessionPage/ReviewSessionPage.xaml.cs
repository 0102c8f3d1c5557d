/*
 * Saves and syncs a reviewed session when its review page goes away, and takes the page back off
 * the navigation stack if the session belongs to an athlete other than the current profile. On
 * construction the page keeps the session, gives it to its binding context model and reports the
 * review to analytics. OnDisappearing passes the session to the static handler, which acts only on
 * complete, undeleted, modified sessions and runs the save and sync on a background thread. If the
 * cloud asks for a login, the handler logs in on the main thread and syncs again.
 */
using System;
using Xamarin.Forms.Xaml;
using CYMENIA.Data;
using CYMENIA.UI.Controls;
using CYMENIA.Util;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Threading;
using System.Threading.Tasks;
using CYMENIA.Cloud;
using CYMENIA.Analytics;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    public static class ReviewSessionHandler
    {
        public static void AttemptSaveSession( Session session )
        {
            var sessionManager = DefaultServiceLocator.Get<SessionManager>( );
            if ( session == null || sessionManager == null )
                return;

            // Sessions that are unfinished, deleted or unchanged are left alone.
            if ( session.IsComplete
                && !session.Meta.Deleted
                && session.IsModified)
            {
                ThreadHelper.RunOnBackgroundThread( async ( ) =>
                {
                    try
                    {
                        // The save comes before the sync so that the sync includes this session.
                        await sessionManager.SaveAsync(session, true);
                        await sessionManager.PerformSyncAsync();
                    }
                    catch (CloudLoginRequiredException)
                    {
                        // After the login, only the sync runs again; the save call is not
                        // repeated.
                        await AttemptLoginAsync();
                        await sessionManager.PerformSyncAsync();
                    }
                    catch (Exception e)
                    {
                        Log.Error("faield to save session after review page: " + e.Message, e);
                    }
                } );
            }
        }

        private static async Task AttemptLoginAsync()
        {
            // The login runs on the main thread, and this method waits until it finishes.
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                var cloudManager = DefaultServiceLocator.Get<ICloudManager>();
                await cloudManager.LoginAsync();
            }, true);
        }        
    }

    public partial class ReviewSessionPage : BasePage
    {
        public Session Session { get; }

        public ReviewSessionPage (Session session) : base("Review Session Page")
        {
            InitializeComponent();

            Session = session;
            ((ReviewSessionPageModel)BindingContext).Model = Session;

            var analytics = DefaultServiceLocator.Get<CYMENIA.Analytics.IAnalytics>();
            analytics.TrackSessionReview( session );
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var review = BindingContext as ReviewSessionPageModel;
            if ( review != null )
            {
                var profile = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
                var sessionOwner = review?.Model?.AthleteForSession;
                // A session with no owner is allowed; only an owner that differs from the current
                // profile triggers the pop.
                if ( sessionOwner != null && !sessionOwner.IdentificationEquals( profile ) )
                {
                    // we're reviewing a session that's not ours, we shouldn't be here
                    // shouldn't have been able to get here, return back
                    ThreadHelper.Forget(Navigation.PopAsync());
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Every way of leaving the page, including the pop in OnAppearing, reaches this save
            // check.
            ReviewSessionHandler.AttemptSaveSession(Session);
        }
    }
}
