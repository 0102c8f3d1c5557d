/*
 * Page that shows a ReviewDevicesViewModel and, each time it appears, closes itself if the
 * session's athlete differs from the athlete profile currently held by AthleteProfileManager.
 */
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewDevices
{
    public partial class ReviewDevicesPage : BasePage
    {
        public ReviewDevicesPage(ReviewDevicesViewModel viewModel)
        {
            InitializeComponent();
            this.BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (this.BindingContext is ReviewDevicesViewModel viewModel)
            {
                var current = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
                var session = viewModel.Model;
                var athlete = session.AthleteForSession;
                // A session with no athlete keeps the page open. On a mismatch the page pops
                // itself, and because the pop is not awaited, OnAppearing returns without waiting
                // for it.
                if (athlete != null && !athlete.IdentificationEquals(current))
                {
                    this.Navigation.PopAsync().Forget();
                }
            }
        }
    }
}
