/*
 * Page for reviewing one session: it hands the session to its page model, leaves when the active
 * athlete no longer owns the session, and saves pending edits on the way out.
 */
using System;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.Util;

using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    public partial class ReviewSessionPage
    {
        private readonly Session _session;

        public ReviewSessionPage(Session session) : base("Review Session Page")
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent();
            // Kept in a field so OnDisappearing can save the session; the cast assumes the XAML
            // sets a ReviewSessionPageModel as binding context.
            _session = session;
            ((ReviewSessionPageModel)BindingContext).Model = session;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is ReviewSessionPageModel model)
            {
                Athlete activeProfile = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
                if (!model.Model.AthleteForSession.Identification.Equals(activeProfile.Identification))
                {
                    // The active athlete has changed so let get take us back to the list
                    ThreadHelper.Forget(Navigation.PopAsync());
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Deleted sessions and unchanged ones are skipped; the save runs in the background
            // without being awaited by the page.
            if (!_session.Meta.Deleted && _session.Meta.IsModified)
            {
                ThreadHelper.RunOnBackgroundThread(async () =>
                {
                    await VO2Application.Current.SessionManager.SaveAsync(_session, true);
                });
            }
        }
    }
}
