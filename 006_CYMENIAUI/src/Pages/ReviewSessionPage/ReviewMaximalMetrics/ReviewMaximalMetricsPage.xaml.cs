/*
 * Page that shows the maximal metrics of a reviewed session from a view model, and ties the
 * session's handling to page visibility. On appearing, it may leave the page when the session
 * belongs to an athlete other than the one currently selected. On disappearing, it hands the bound
 * model to ReviewSessionHandler to try a save.
 */
using System.IO;
using System.Threading.Tasks;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewTrainingZones;
using CYMENIA.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Task = System.Threading.Tasks.Task;
using FileMode = System.IO.FileMode;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewMaximalMetrics
{
    /// <summary>
    /// A <see cref="BasePage"/> class to display info about the max's that are attained from a specific session.
    /// </summary>
    [XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ReviewMaximalMetricsPage : BasePage
    {
        /// <inheritdoc />
        public ReviewMaximalMetricsPage(ReviewMaximalMetricsViewModel viewModel) : base("Review Maximal Metrics")
        {
            InitializeComponent();

            // NOTE. This should always be ran after initlizeComponent as initializeComponent will overwrite this
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The checks below run only when the binding context is a
            // ReviewTrainingZonesViewModel; otherwise appearing does nothing more.
            ReviewTrainingZonesViewModel vm = BindingContext as ReviewTrainingZonesViewModel;
            if (vm != null)
            {
                Athlete currentAthlete = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
                // Without a current athlete or a loaded session model there is nothing to compare,
                // so the page stays open.
                if (currentAthlete == null || vm.Model == null || vm.Model.Model == null)
                {
                    return;
                }
                // A session with no recorded athlete is kept; only a differing identification pops
                // the page.
                if (vm.Model.AthleteForSession != null && !vm.Model.AthleteForSession.IdentificationEquals(currentAthlete))
                {
                    // OnAppearing is not async, so the pop is started and not awaited.
                    ThreadHelper.Forget(Navigation.PopAsync());   
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ReviewMaximalMetricsViewModel vm = BindingContext as ReviewMaximalMetricsViewModel;
            if (vm != null)
            {
                // A save is attempted each time the page leaves view while its binding context is
                // a ReviewMaximalMetricsViewModel.
                ReviewSessionHandler.AttemptSaveSession(vm.Model);
            }
        }
    }
}
