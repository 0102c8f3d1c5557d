using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.Util;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewTrainingZones
{
    [SuppressMessage("Major Code Smell", "S110:Inheritance tree of classes should not be too deep", Justification = "This is how the framework is built")]
    public partial class ReviewVentilatoryThresholdsPage : BasePage
    {
        /// <summary>
        /// Shares ReviewTrainingZonesViewModel with the training zones page, and keeps the same
        /// athlete check and save-on-leave behaviour.
        /// </summary>
        public ReviewVentilatoryThresholdsPage(ReviewTrainingZonesViewModel viewModel)
            : base("Review Ventilatory Thresholds")
        {
            this.InitializeComponent();

            // Assigned after InitializeComponent so the bindings it creates pick up this view
            // model.
            this.BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // When the currently selected athlete is updated, changes may take place on this page.
            // In that instance, we will be unable to fall back by navigating back to another page,
            // since we are definitely too far down the navigation stack. Instead, we need to pop
            // ourselves off of the top-level navigation stack ourselves.
            if (this.BindingContext is ReviewTrainingZonesViewModel vm)
            {
                var currentAthlete = DefaultServiceLocator.Get<CYMENIA.Data.AthleteProfileManager>().Current;

                if (currentAthlete is null || vm.Model is null || vm.Model.Model is null)
                {
                    // There is a running workflow, but nothing has initialized/selected yet at this point.
                    // In that instance, we will do nothing and allow the user to resume with the currently
                    // selected athlete (who is likely the same as the current athlete).

                    return;
                }

                // The session's athlete no longer matches the selected one, so this page is stale
                // and must close.
                if (vm.Model.AthleteForSession != null && !vm.Model.AthleteForSession.IdentificationEquals(currentAthlete))
                {
                    // The pop is not awaited, so OnAppearing returns before navigation finishes.
                    ThreadHelper.Forget(this.Navigation.PopAsync());
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (this.BindingContext is ReviewTrainingZonesViewModel vm)
            {
                // Also fires when the pop above closes the page, so the session is saved before
                // the page goes.
                ReviewSessionHandler.AttemptSaveSession(vm.Model);
            }
        }
    }
}
