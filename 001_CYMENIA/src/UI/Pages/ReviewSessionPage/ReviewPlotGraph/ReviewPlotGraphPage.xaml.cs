/*
 * Shows the plot-graph review of a session, and closes itself when that session belongs to an
 * athlete other than the current profile.
 */
using System;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewPlotGraph
{
    public partial class ReviewPlotGraphPage : BasePage
    {
        private Session _session = null;

        public ReviewPlotGraphPage(Session session, ReviewPlotGraphPageModel reviewModel) : base("Review")
        {
            _session = session;
            InitializeComponent();
            this.BindingContext = reviewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This check runs on every appearance, so the page also closes when the user returns
            // to it after switching profiles; it is skipped when no session or view model was
            // supplied.
            if (_session != null && this.BindingContext != null)
            {
                Athlete currentUser = DefaultServiceLocator.Get<AthleteProfileManager>().Current;

                if (!_session.AthleteForSession.Identification.Equals(currentUser.Identification))
                {
                    // The pop is fire-and-forget, so OnAppearing does not wait for the navigation
                    // to finish.
                    ThreadHelper.Forget(Navigation.PopAsync());
                }
            }
        }
    }
}
