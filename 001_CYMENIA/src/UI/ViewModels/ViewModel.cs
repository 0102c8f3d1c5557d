/*
 * Base view model with a busy flag that also notifies its inverse, and navigation taken from the
 * app's main page, using the selected tab's stack when that page is tabbed.
 */
using CYMENIA.UI.Pages;
using CYMENIA.Utils;
using Xamarin.Forms;

namespace CYMENIA.UI.ViewModels
{
    public abstract class ViewModel : BaseTypes.BaseObservableObject, IViewModel
    {
        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // IsNotBusy is raised only when SetProperty reports a change, keeping bindings to
                // the inverse in step.
                if (SetProperty(ref _isBusy, value, nameof(IsBusy))) RaisePropertyChanged(nameof(IsNotBusy));
            }
        }

        public bool IsNotBusy => !IsBusy;

        protected INavigation Navigation
        {
            get
            {
                var mainPage = Application.Current.MainPage;

                if (mainPage is TabbedPage tabbedPage) return tabbedPage.CurrentPage.Navigation;

                return mainPage.Navigation;
            }
        }

        public static INavigation GetNavigation()
        {
            var mainPage = Application.Current.MainPage;

            // Same lookup as the Navigation property, but static, for callers without a view model
            // instance.
            if (!(mainPage is TabbedPage tabbedPage))
                return mainPage.Navigation;

            return tabbedPage.CurrentPage.Navigation;
        }
    }
}
