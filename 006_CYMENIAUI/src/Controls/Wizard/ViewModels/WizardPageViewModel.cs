/*
 * Page view model that hosts a WizardViewModel, starts it when the page appears and disposes it
 * along with the page.
 */
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Controls.Wizard.ViewModels
{
    public class WizardPageViewModel: PageViewModel<object>
    {
        public WizardPageViewModel(WizardViewModel wizardViewModel):base(null)
        {
            WizardViewModel = wizardViewModel;
        }

        public WizardViewModel WizardViewModel { get; }

        /// <summary>
        /// Null when no wizard was supplied; otherwise it ends when the wizard finishes or is
        /// cancelled.
        /// </summary>
        public Task<bool> CompletionTask => WizardViewModel?.CompletionTask;

        public override void PageAppearing()
        {
            base.PageAppearing();
            // Moves to the first step only when nothing is shown yet and no move is running, so
            // the page reappearing mid-wizard doesn't skip a step.
            if(WizardViewModel != null && WizardViewModel.CurrentItem == null && !WizardViewModel.IsBusy)
            {
                WizardViewModel.NextCommand.Execute(null);
            }
        }

        public override void PageDisappearing()
        {
            base.PageDisappearing();
        }


        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            DisposeUtil.SafeDispose(WizardViewModel);
        }

    }
}
