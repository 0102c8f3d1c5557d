/*
 * Shows the step pages of a recording setup flow inside a navigation page, following the view
 * model held in BindingContext. Whenever the model's Current changes, UpdateCurrentPage pushes a
 * page matching it unless the top page already is one, then binds it to Current. A null Current
 * marks the end: the task completes with true and the modal closes. On back navigation the model
 * steps back if it can; otherwise the task completes with false. Callers await CompleteTask to
 * learn how the flow ended.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using CYMENIA.UI.Pages.ProtocolPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartRecordingPage : NavigationPage
    {
        /// <summary>
        /// Completed once: true when the flow reaches its end, false when it is backed out of or
        /// fails; TrySetResult leaves an earlier result in place.
        /// </summary>
        private TaskCompletionSource<bool> tcs;

        public StartRecordingPage()
        {
            tcs = new TaskCompletionSource<bool>();

            NavigationPage.SetBackButtonTitle(this, "Back");
            this.InitializeComponent();

            // Model casts BindingContext, so the markup loaded above must already have put a
            // StartRecordingPageModel there before these subscriptions.
            this.Disappearing += StartRecordingPage_Disappearing;
            this.Popped += StartRecordingPage_Popped;
            this.Model.CurrentChanged += StartRecordingPage_CurrentChanged;

            // set the initial page
            this.UpdateCurrentPage();
        }

        public StartRecordingPageModel Model
        {
            get => (StartRecordingPageModel)this.BindingContext;
        }

        public Task<bool> CompleteTask
        {
            get => tcs.Task;
        }

        /// <summary>
        /// Example: with the model stack holding selection and settings, popping the settings page
        /// calls Back, Current becomes the selection model and the selection page is rebound; with
        /// one model left the task completes false.
        /// </summary>
        private void StartRecordingPage_Popped(object sender, NavigationEventArgs e)
        {
            var vm = (StartRecordingPageModel)this.BindingContext;
            if (vm.IsCancelled == false && vm.CanBack())
            {
                vm.Back();
                return;
            }

            // completion func
            tcs.TrySetResult(false);
        }

        /// <summary>
        /// Uses the same rule as the Popped handler, so disappearing can also step the model back
        /// or end the task with false.
        /// </summary>
        private void StartRecordingPage_Disappearing(object sender, EventArgs e)
        {
            var vm = (StartRecordingPageModel)this.BindingContext;
            if (vm.IsCancelled == false && vm.CanBack())
            {
                vm.Back();
                return;
            }

            // completion func
            tcs.TrySetResult(false);
        }

        private void StartRecordingPage_CurrentChanged(object sender, EventArgs e)
        {
            this.UpdateCurrentPage();
        }

        private void UpdateCurrentPage()
        {
            // Null when the navigation stack is empty; otherwise the page on top, reused when its
            // type already matches Current.
            Page currentPage = this.Navigation.NavigationStack.LastOrDefault();
            var vm = (StartRecordingPageModel)this.BindingContext;

            try
            {
                // check for end
                if (vm.Current is null)
                {
                    // SetResult throws if the task already holds a result; the catch below then
                    // logs it and leaves that result unchanged.
                    tcs.SetResult(true);
                    this.Navigation.PopModalAsync();
                    return;
                }

                // check for type of page needed
                if (vm.Current is ProtocolSelectionPageModel)
                {
                    // A new page is pushed only when the top page is of another type, so returning
                    // to an earlier step rebinds the page already on top instead of stacking a
                    // second one.
                    if (currentPage is null ||
                        currentPage is not ProtocolSelectionPage
                    )
                    {
                        currentPage = new ProtocolSelectionPage();
                        this.Navigation.PushAsync(currentPage);
                    }
                    currentPage.BindingContext = vm.Current;
                }
                else if (vm.Current is ProtocolSettingsPageModel)
                {
                    if (currentPage is null ||
                        currentPage is not ProtocolSettingsPage
                    )
                    {
                        currentPage = new ProtocolSettingsPage();
                        this.Navigation.PushAsync(currentPage);
                    }
                    currentPage.BindingContext = vm.Current;
                }
                else if (vm.Current is ConfirmUserPiecePageModel)
                {
                    if (currentPage is null ||
                        currentPage is not ConfirmUserPiecePage
                    )
                    {
                        currentPage = new ConfirmUserPiecePage();
                        this.Navigation.PushAsync(currentPage);
                    }
                    currentPage.BindingContext = vm.Current;
                }
                else if (vm.Current is ConfirmMaskSizePageModel)
                {
                    if (currentPage is null ||
                        currentPage is not ConfirmMaskSizePage
                    )
                    {
                        currentPage = new ConfirmMaskSizePage();
                        this.Navigation.PushAsync(currentPage);
                    }
                    currentPage.BindingContext = vm.Current;
                }
                else if (vm.Current is CalibrateVmProPageModel)
                {
                    if (currentPage is null ||
                        currentPage is not CalibrateVmProPage
                    )
                    {
                        currentPage = new CalibrateVmProPage();
                        this.Navigation.PushAsync(currentPage);
                    }
                    currentPage.BindingContext = vm.Current;
                }
                else if (vm.Current is ConfirmAthletePageModel)
                {
                    if (currentPage is null ||
                        currentPage is not ConfirmAthletePage
                    )
                    {
                        currentPage = new ConfirmAthletePage();
                        this.Navigation.PushAsync(currentPage);
                    }
                    currentPage.BindingContext = vm.Current;
                }
            }
            catch (Exception e)
            {
                // A failure is logged and ends the flow with false unless a result was set
                // earlier; no page is closed here.
                Log.Error($"{nameof(this.UpdateCurrentPage)}", e);
                tcs.TrySetResult(false);
            }
        }
    }
}
