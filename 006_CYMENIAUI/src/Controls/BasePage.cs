using System.Collections.Generic;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Controls
{
    /// <summary>
    /// Base of the app's pages: reports the page name as a screen view when it appears and tells
    /// a page view model (the BindingContext) that its page appears or disappears. While shown it
    /// rebuilds its toolbar (OnUpdateToolbarButtons) when a carousel sends "UpdateToolbarItems".
    /// </summary>
    public class BasePage : ContentPage
    {
        public BasePage()
            : this(null)
        {
        }

        /// <param name="pageName">The name of the page for diagnostics (screen views).</param>
        public BasePage(string pageName)
        {
            PageName = pageName;
        }

        private const string UpdateToolbarItemsMessage = "UpdateToolbarItems";

        public string PageName { get; }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!string.IsNullOrEmpty(PageName))
            {
                DefaultServiceLocator.Get<CYMENIA.Analytics.IAnalytics>()?.TrackScreenView(PageName);
            }

            (BindingContext as IPageViewModel)?.PageAppearing();

            MessagingCenter.Subscribe<List<ToolbarItem>, bool>(this, UpdateToolbarItemsMessage,
                (sender, replaced) => Device.BeginInvokeOnMainThread(OnUpdateToolbarButtons));
            OnUpdateToolbarButtons();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<List<ToolbarItem>, bool>(this, UpdateToolbarItemsMessage);
            (BindingContext as IPageViewModel)?.PageDisappearing();
        }
    
        /// <summary>
        /// Rebuilds the page's toolbar items; called when the page appears and when the shown
        /// carousel view's toolbar items change.
        /// </summary>
        protected virtual void OnUpdateToolbarButtons()
        {
        }
    }
}
