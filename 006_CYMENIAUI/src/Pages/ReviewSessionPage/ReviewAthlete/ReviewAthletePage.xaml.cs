/*
 * Code-behind for the athlete review page, driven by a ReviewAthleteViewModel. When the page
 * appears, it leaves itself if the session's athlete differs from the current profile athlete.
 * When the page disappears, it hands the model to the session save handler.
 */
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewAthlete
{
    public partial class ReviewAthletePage : BasePage
    {
        public ReviewAthletePage(ReviewAthleteViewModel viewModel) : base("Review Athlete Page")
        {
            InitializeComponent();

            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is ReviewAthleteViewModel viewModel)
            {
                //Check sessions if they are the same for the logged in user.
                Athlete athlete = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
                // A session with no athlete attached stays open; only a mismatch with the current
                // profile athlete makes the page pop itself.
                if (viewModel.Model.AthleteForSession != null && !viewModel.Model.AthleteForSession.IdentificationEquals(athlete))
                {
                    ThreadHelper.Forget(Navigation.PopAsync());
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (BindingContext is ReviewAthleteViewModel viewModel)
            {
                // This runs every time the page goes away, not only on back navigation.
                ReviewSessionHandler.AttemptSaveSession(viewModel.Model);
            }
        }
    }
}
