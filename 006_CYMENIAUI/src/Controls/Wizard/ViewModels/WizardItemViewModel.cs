/*
 * Base step of the wizard: it holds the title, the next-button label and that button's visible and
 * enabled flags. Its next and cancel commands become calls on the owning wizard's commands. The
 * owning wizard is stored only in PrepareToShowAsync, so an override that skips the base call
 * leaves GoNext and GoCancel doing nothing. The four lifecycle methods succeed immediately and
 * exist to be overridden.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Threading;
using CYMENIA.Util;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Controls.Wizard.ViewModels
{
    public class WizardItemViewModel : ViewModel
    {
        private WizardViewModel _wizardViewModel;

        private string _title;
        private bool _nextVisible;
        private bool _nextEnabled;
        private string _nextLabel;

        public WizardItemViewModel()
        {
            Title = "Item Title";
            NextLabel = "Next";
            IsNextEnabled = true;
            IsNextVisible = true;
            // The next command's can-execute check reads IsNextEnabled each time it is queried.
            NextCommand = new BaseCommand(() => GoNext(), () => IsNextEnabled);
            CancelCommand = new BaseCommand(() => GoCancel());
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool IsNextVisible
        {
            get => _nextVisible;
            set => SetProperty(ref _nextVisible, value);
        }

        public bool IsNextEnabled
        {
            get => _nextEnabled;
            set => SetProperty(ref _nextEnabled, value);
        }

        public string NextLabel
        {
            get => _nextLabel;
            set => SetProperty(ref _nextLabel, value);
        }

        public IBaseCommand NextCommand { get; }
        public IBaseCommand CancelCommand { get; }


        /// <summary>
        /// Returning false makes the wizard skip this step and try the next one in the same
        /// direction.
        /// </summary>
        public virtual async Task<bool> PrepareToShowAsync(WizardViewModel wizardViewModel)
        {
            _wizardViewModel = wizardViewModel;
            await NoOp.Task();
            return true;
        }

        /// <summary>
        /// navigateBack is true when the wizard is moving backwards; returning false keeps this
        /// step shown and the move fails.
        /// </summary>
        public virtual async Task<bool> PrepareToHideAsync(bool navigateBack)
        {
            await NoOp.Task();
            return true;
        }

        public virtual async Task ShowAsync()
        {
            await NoOp.Task();
        }

        public virtual async Task HideAsyc()
        {
            await NoOp.Task();
        }

        protected void GoNext()
        {
            // The wizard's command runs on the main thread and is not awaited, so GoNext returns
            // before the wizard has moved.
            ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async ()=>
            {
                _wizardViewModel?.NextCommand.Execute(null);
                await NoOp.Task();
            }));
        }

        protected void GoCancel()
        {
            ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                _wizardViewModel?.CancelCommand.Execute(null);
                await NoOp.Task();
            }));
        }
    }
}
