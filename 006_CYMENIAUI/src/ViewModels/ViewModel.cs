/*
 * Base view models. Busy state is a reference count: each BeginBusy returns a BusyContext that
 * increments a shared RefCounter, and disposing it decrements the counter. Both steps make the
 * view model raise change for IsBusy and IsNotBusy, so overlapping operations keep it busy until
 * the last one ends. LoadAsync runs the OnLoadAsync hook inside such a context, optionally on a
 * background thread, and logs failures. ViewModel<TModel> adds a Model whose property-change
 * events are forwarded to OnModelPropertyChanged, and navigation helpers resolve the INavigation
 * of the main page or its selected tab.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using CYMENIA.BaseTypes;
using System;
using CYMENIA.Threading;
using CYMENIA.Util;
using CYMENIA.Common.Diagnostics;
using System.Linq;

namespace CYMENIA.UI.ViewModels
{
    /// <summary>
    /// Any view model (IViewModel&lt;TModel&gt; adds the model it presents).
    /// </summary>
    public interface IViewModel
    {
    }

    /// <summary>
    /// Interlocked keeps concurrent updates from being lost. For example, two overlapping
    /// operations take the count from 0 to 1 to 2; when the first ends it drops to 1, still busy,
    /// and the second brings it back to 0.
    /// </summary>
    public class RefCounter
    {
        /// <summary>
        /// Marked volatile so that IsPositive reads the latest value written from any thread.
        /// </summary>
        volatile int _counter;

        public bool IsPositive { get { return _counter > 0; } }

        public void Increment()
        {
            System.Threading.Interlocked.Increment(ref _counter);
        }

        public void Decrement()
        {
            System.Threading.Interlocked.Decrement(ref _counter);
        }
    }

    /// <summary>
    /// A token whose construction marks the view model busy and whose disposal ends that, meant to
    /// be used in a using block.
    /// </summary>
    public class BusyContext : BaseDisposable
    {
        RefCounter _counter;
        ViewModel _viewModel;

        public BusyContext(RefCounter counter, ViewModel viewModel)
        {
            _counter = counter;
            _viewModel = viewModel;
            _counter.Increment();
            _viewModel.OnInvalidateIsBusy();
        }

        /// <summary>
        /// The fields are set to null after use, so a second dispose neither decrements again nor
        /// raises notifications again.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            if (_counter != null)
            {
                _counter.Decrement();
                _counter = null;
            }

            if (_viewModel != null)
            {
                _viewModel.OnInvalidateIsBusy();
                _viewModel = null;
            }
        }
    }

    /// <summary>
    /// ViewModelBase
    /// </summary>
	public abstract class ViewModel : BaseObservableObject, IViewModel
	{
        /// <summary>
        /// Used by BeginBusy when no details are given.
        /// </summary>
        public const string DEFAULT_BUSY_TEXT = "Processing Please Wait...";

        RefCounter _busyCounter;
        string _busyDetails;
        bool _loadOnBackgroundThread;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModel"/> class.
        /// </summary>
		public ViewModel()
		{
            _busyCounter = new RefCounter();
            _busyDetails = string.Empty;
		}

        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
        public virtual bool IsBusy
        {
            get { return _busyCounter.IsPositive; }
        }

        public bool IsNotBusy
        {
            get { return !IsBusy; }
        }

        public string BusyDetails
        {
            get { return _busyDetails; }
            set { SetProperty(ref _busyDetails, value); }
        }

        /// <summary>
        /// Read only by LoadAsync; setting it raises no change notification.
        /// </summary>
        protected bool IsLoadOnBackgroundThread
        {
            get { return _loadOnBackgroundThread; }
            set
            {
                _loadOnBackgroundThread = value;
            }
        }

        /// <summary>
        /// Every call overwrites BusyDetails, so with nested contexts the text shows the latest
        /// caller's details and is not restored when that context ends. Null or empty details give
        /// DEFAULT_BUSY_TEXT.
        /// </summary>
        protected BusyContext BeginBusy(string details = "")
        {
            BusyDetails = string.IsNullOrEmpty(details) ? DEFAULT_BUSY_TEXT : details;
            return new BusyContext(_busyCounter, this);
        }

        /// <summary>
        /// Called by BusyContext both at begin and at end; an override that does not call base
        /// stops the IsBusy and IsNotBusy notifications.
        /// </summary>
        public virtual void OnInvalidateIsBusy()
        {
            RaisePropertyChanged(nameof(IsBusy));
            RaisePropertyChanged(nameof(IsNotBusy));
        }

        /// <summary>
        /// Waits a fixed 100 ms.
        /// </summary>
        protected async Task BusyDelay()
        {
            await Task.Delay(100);
        }
        /// <summary>
        /// Loads the async.
        /// </summary>
        public async Task LoadAsync()
        {
            // Busy state covers the whole load, and the using block ends it even when the load
            // throws.
            using (BeginBusy())
            {
                try
                {
                    if (_loadOnBackgroundThread)
                    {
                        await ThreadHelper.RunOnBackgroundThread(OnLoadAsync);
                    }
                    else
                    {
                        await OnLoadAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged, as a warning, and nothing is rethrown, so
                    // callers awaiting LoadAsync cannot tell that the load failed.
                    Log.Warning("failed to load viewmodel item: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to load their data.
        /// </summary>
        protected virtual async Task OnLoadAsync()
        {
            await NoOp.Task();
        }

        /// <summary>
        /// Requires Application.Current and its MainPage to be set. With a TabbedPage as the main
        /// page, the selected tab's navigation is returned, so pushes happen inside that tab.
        /// </summary>
        protected INavigation Navigation
        {
            get
            {
                var page = Application.Current.MainPage;
                var tabbedPage = page as TabbedPage;
                if(tabbedPage != null)
                {
                    return tabbedPage.CurrentPage.Navigation;
                }
                else
                {
                    return page.Navigation;
                }
            }
        }

        /// <summary>
        /// Built on Navigation, so with a TabbedPage this looks at the selected tab's stacks.
        /// </summary>
        protected Page NavigationTop
        {
            get 
            {
                // The topmost modal page, if there is one, takes precedence. Otherwise the last page
                // on the navigation stack is returned.
                var page = 
                    Navigation.ModalStack?.LastOrDefault() ??
                    Navigation.NavigationStack.LastOrDefault();
                return page;
            }
        }

        /// <summary>
        /// A static counterpart of Navigation for callers without an instance, using the same tab
        /// rule.
        /// </summary>
        public static INavigation GetNavigation()
        {
            var rootPage = Application.Current.MainPage;
            var tabbedPage = rootPage as TabbedPage;
            var navigation = tabbedPage == null ? rootPage.Navigation : tabbedPage.CurrentPage.Navigation;
            return navigation;
        }
    }

    public abstract class ViewModel<TModel> : ViewModel, IViewModel<TModel>
    {
        TModel _model;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModel{TModel}"/> class.
        /// </summary>
        /// <param name="model">Model.</param>
		protected ViewModel(TModel model = default(TModel))
		{
            // Goes through the setter, so a model passed at construction is subscribed to straight
            // away.
            Model = model;
		}

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        public TModel Model
        {
            get
            {
                return _model;
            }
			set
			{
                var oldModel = _model;
				// Returns early when SetProperty reports no change, so OnModelChanged and
				// resubscription run only on a real change.
				if (!SetProperty(ref _model, value))
				{
					return;
				}

                // OnModelChanged runs before the handlers are swapped, so during it the old
                // model's events still reach this view model.
                OnModelChanged(_model, oldModel);

                var deregisterModel = oldModel as System.ComponentModel.INotifyPropertyChanged;
                if (deregisterModel != null)
                {
                    deregisterModel.PropertyChanged -= ModelPropertyChanged;
                }

                var registerModel = _model as System.ComponentModel.INotifyPropertyChanged;
                if (registerModel != null)
                {
                    // Removing the handler first ensures there is a single subscription even if
                    // one was already attached.
                    registerModel.PropertyChanged -= ModelPropertyChanged;
                    registerModel.PropertyChanged += ModelPropertyChanged;
                }
			}
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            // Setting the default goes through the setter, which unsubscribes from the current
            // model's events so that the model no longer holds a reference to this view model.
            Model = default(TModel);
        }

        protected virtual void OnModelChanged(TModel newModel, TModel oldModel)
        {
        }

        /// <summary>
        /// Passes on only the property name; the sender is dropped.
        /// </summary>
        void ModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnModelPropertyChanged(e.PropertyName);
        }

        protected virtual void OnModelPropertyChanged(string propertyName)
        {
        }
    }
}
