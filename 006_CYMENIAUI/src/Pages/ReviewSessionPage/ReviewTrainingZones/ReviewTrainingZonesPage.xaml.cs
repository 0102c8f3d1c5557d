using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.Util;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewTrainingZones
{
    [SuppressMessage("Major Code Smell", "S110:Inheritance tree of classes should not be too deep", Justification = "This is how the framework is built")]
    public partial class ReviewTrainingZonesPage : BasePage
    {
        public ReviewTrainingZonesPage(ReviewTrainingZonesViewModel viewModel)
            : base("Review Training Zones")
        {
            this.InitializeComponent();

            // Set after InitializeComponent so the XAML bindings built there resolve against this
            // view model.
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

                // A different athlete was selected while this page sat in the stack, so the
                // session here belongs to someone else and the page must close.
                if (vm.Model.AthleteForSession != null && !vm.Model.AthleteForSession.IdentificationEquals(currentAthlete))
                {
                    // OnAppearing cannot await, so the pop is started and left to finish on its
                    // own.
                    ThreadHelper.Forget(this.Navigation.PopAsync());
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (this.BindingContext is ReviewTrainingZonesViewModel vm)
            {
                // Runs on every disappearance, including the pop above or a page pushed on top, so
                // edits are saved whenever the page leaves view.
                ReviewSessionHandler.AttemptSaveSession(vm.Model);
            }
        }
    }
}
