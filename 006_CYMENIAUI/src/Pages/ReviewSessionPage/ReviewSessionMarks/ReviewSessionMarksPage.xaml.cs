/*
 * Shows a review session's marks through the view model passed to the constructor. Each time the
 * page appears, it compares the session's athlete with the current profile and navigates back if
 * they differ.
 */
using System.Threading.Tasks;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewSessionMarks
{
    public partial class ReviewSessionMarksPage : Controls.BasePage
    {
        public ReviewSessionMarksPage(ReviewSessionMarksViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
        }

        #region Overrides
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Go back in case marks are not from the current athlete
            if (BindingContext is ReviewSessionMarksViewModel viewModel)
            {
                var profile = DefaultServiceLocator.Get<AthleteProfileManager>().Current;

                // A session with no athlete never triggers the return; only a set athlete that
                // differs from the current profile does.
                if (viewModel.Model.AthleteForSession != null &&
                    !viewModel.Model.AthleteForSession.IdentificationEquals(profile))
                {
                    // OnAppearing is synchronous, so the pop is started and handed to Forget
                    // instead of being awaited.
                    Task goBack = Navigation.PopAsync();
                    goBack.Forget();
                }
            }
        }
        #endregion
    }
}
