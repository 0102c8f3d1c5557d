/*
 * Base view model for one step of the start page. It holds the bindable title, button text and
 * state flags, and links back to its parent StartPageViewModel. The next command always calls the
 * virtual OnNext. By default OnNext marks the step complete and starts the parent's move to the
 * next step without awaiting it. When a step begins, its controls are disabled for a short pause
 * and then enabled.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Threading;

namespace CYMENIA.UI.Pages.StartPage
{
    public class StepViewModel : BaseObservableObject
    {
        #region Fields

        string _title;
        string _nextText;
        bool _isComplete;
        bool _isHighlighted;
        bool _isVisible;
        bool _isEnabled;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Defaults are an empty title, hidden, and "NEXT" as the button text. Derived steps
        /// override these after this constructor runs.
        /// </summary>
        public StepViewModel(StartPageViewModel parent)
        {
            ParentViewModel = parent;
            Title = "";
            IsVisible = false;

            NextText = "NEXT";
            // The lambda calls the virtual method, so a derived step's override is what runs when
            // the command fires.
            NextCommand = new BaseCommand(() =>
            {
                OnNext();
            });
        }

        #endregion Constructors

        #region Properties

        #region static

        #endregion static

        #region Interface Properties

        #endregion Interface Properties

        #region Virtual/Abstract Properties

        #endregion Virtual/Abstract Properties

        #region Public Properties

        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                SetProperty(ref _title, value);
            }
        }

        public string NextText
        {
            get { return _nextText; }
            set
            {
                SetProperty(ref _nextText, value);
            }
        }

        public bool IsComplete
        {
            get
            {
                return _isComplete;
            }

            // Only the step itself and derived steps can mark completion.
            protected set
            {
                SetProperty(ref _isComplete, value);
            }
        }

        public bool IsHighlighted
        {
            get
            {
                return _isHighlighted;
            }

            set
            {
                SetProperty(ref _isHighlighted, value);
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                SetProperty(ref _isEnabled, value);
            }
        }

        #endregion Public Properties

        #region CommandProperties

        public IBaseCommand NextCommand { get; private set; }

        #endregion CommandProperties

        #region Private Members

        #endregion Private Members

        #region Internal Members

        /// <summary>
        /// May be null. In that case OnNext only marks the step complete.
        /// </summary>
        public StartPageViewModel ParentViewModel { get; private set; }

        #endregion Internal Members

        #endregion Properties

        #region Methods

        /// <summary>
        /// Called when a step is set as the current step.
        /// </summary>
        public virtual async Task OnBeginStepAsync()
        {
            // Disabled first so the step cannot be acted on during the 800 ms pause. The
            // continuation then enables it when the delay ends.
            IsEnabled = false;
            await Task.Delay(TimeSpan.FromMilliseconds(800)).ContinueWith(x =>
            {
                IsEnabled = true;
            });
        }

        #region Event Handlers
        #endregion Event Handlers

        #region Internal/Protected Methods

        #endregion Internal/Protected Methods

        #region Overrides

        #endregion Overrides

        #region Interface Methods

        #endregion Interface Methods

        protected virtual void OnNext()
        {
            IsComplete = true;
            var parent = ParentViewModel;
            if (parent == null) { return; }
            // The parent's step change is started but not awaited, so OnNext returns before the
            // next step has begun.
            ThreadHelper.Forget(parent.GotoNextStepAsync());
        }

        #endregion Methods
    }
}
