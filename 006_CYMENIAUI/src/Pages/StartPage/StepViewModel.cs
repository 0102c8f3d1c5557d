/*
 * Base view model for one start-page step: it holds the bindable title, button text and state
 * flags, and routes NextCommand to the virtual OnNext. Subclasses set Title and IsVisible in their
 * constructors and override OnNext or OnBeginStepAsync. OnNext marks the step complete and asks
 * the parent StartPageViewModel to move to the next step.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Core;
using CYMENIA.Threading;

#pragma warning disable IDE1006

namespace CYMENIA.UI.Pages.StartPage
{
    public class StepViewModel : BaseObservableObject
    {
        private string _title;
        private string _nextText;
        private bool _isComplete;
        private bool _isHighlighted;
        private bool _isVisible;
        private bool _isEnabled;

        public StepViewModel(StartPageViewModel parent)
        {
            ParentViewModel = parent;

            // These are the defaults for a hidden step with an empty title and a NEXT button.
            // Subclass constructors overwrite them after this runs.
            Title = "";
            IsVisible = false;
            NextText = "NEXT";

            NextCommand = new BaseCommand(() =>
            {
                OnNext();
            });
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string NextText
        {
            get => _nextText;
            set => SetProperty(ref _nextText, value);
        }

        public bool IsComplete
        {
            get => _isComplete;
            // Only the step and its subclasses can set completion, normally from OnNext.
            protected set => SetProperty(ref _isComplete, value);
        }

        public bool IsHighlighted
        {
            get => _isHighlighted;
            set => SetProperty(ref _isHighlighted, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        public IBaseCommand NextCommand { get; private set; }

        public StartPageViewModel ParentViewModel { get; private set; }

        public virtual async Task OnBeginStepAsync()
        {
            // The step is disabled for 800 ms after it begins. The method completes only once the
            // continuation has re-enabled it.
            IsEnabled = false;

            await Task.Delay(TimeSpan.FromMilliseconds(800)).ContinueWith((t) =>
            {
                IsEnabled = true;
            });
        }

        protected virtual void OnNext()
        {
            IsComplete = true;
            // The parent's step change is not awaited. With no parent, the step is only marked
            // complete.
            ParentViewModel?.GotoNextStepAsync().Forget();
        }
    }
}
