/*
 * Switches the tabs of a tab-bar root page. Each public method sets CurrentPage to a fixed child
 * index on the main thread: record 0, sessions 1, athletes 2, settings 3. Some methods then act on
 * the view model of the page shown in that tab. OnCurrentPageChanged throttles tab changes on iOS.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.Threading;
using CYMENIA.Util;
using CYMENIA.UI.Pages.FeedPage;
using CYMENIA.UI.Pages.SettingsPage;
using CYMENIA.UI.Pages.TabBarPage;

namespace CYMENIA.UI.Pages.RootPage
{
	public partial class RootPage : TabBarPage.TabBarPage
	{
        /// <summary>
        /// Last tab change accepted on iOS; it is restored when a change comes too soon.
        /// </summary>
        private Page _lastCurrentPage = null;
        /// <summary>
        /// Updated after every iOS tab change, whether accepted or undone.
        /// </summary>
        private DateTime _lastPageChangeTime = DateTime.MinValue;
        private static readonly TimeSpan tabSwitchMinimumTime = TimeSpan.FromSeconds(0.35);
        
		public RootPage      ()
		{
			InitializeComponent();
		}

		
		public async System.Threading.Tasks.Task ShowRecordTabAsync ()
		{
			await ThreadHelper.RunOnMainThreadAsync(async () => {
				
				CurrentPage = Children[0];
				
				await NoOp.Task();
			});
		}

		
		public async System.Threading.Tasks.Task ShowSessionsTabAsync ()
		{
			await ThreadHelper.RunOnMainThreadAsync(async () => {
				
				CurrentPage = Children[1];
				
				// If it's a feedpage, let's refresh it
				FeedPageViewModel _feedPageViewModel = ((CurrentPage as NavigationPage)?.CurrentPage.BindingContext as FeedPageViewModel);
				// The null-conditional chain gives null unless the tab is a NavigationPage whose
				// top page is bound to a FeedPageViewModel, so other pages get no refresh.
				if (_feedPageViewModel != null) _feedPageViewModel.Refresh(forceReload: false);
				
				await NoOp.Task();
			});
		}

		
		public async System.Threading.Tasks.Task ShowAthletesTabAsync ()
		{
			await ThreadHelper.RunOnMainThreadAsync(async () => {
				
				CurrentPage = Children[2];
				
				await NoOp.Task();
			});
		}

		
		public async System.Threading.Tasks.Task ShowSettingsTabAsync (bool firmwareUpdate)
		{
			await ThreadHelper.RunOnMainThreadAsync(async () => {
				
				CurrentPage = Children[3];
				
				if (firmwareUpdate) 
				{
					var _model = (CurrentPage as NavigationPage)?.CurrentPage.BindingContext as SettingsPageModel;
					if (_model != null)
						ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () => await _model.BeginUpdateFirmwareAsync()));
				}
				
				await NoOp.Task();
			});
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing();
		}

		protected override void OnCurrentPageChanged ()
		{
            switch (Device.RuntimePlatform)
            {
                case Device.Android: break;
                case Device.iOS:
                    // A change 0.2 s after the previous one falls inside the 0.35 s window and is
                    // undone. The timestamp is still updated, so rapid repeated taps keep
                    // extending the window.
                    if ((DateTime.Now - _lastPageChangeTime < tabSwitchMinimumTime) && _lastCurrentPage != null)
                    {
                        CurrentPage = _lastCurrentPage;
                    }
                    else
                    {
                        _lastCurrentPage = CurrentPage;
                        base.OnCurrentPageChanged();
                    }
                    _lastPageChangeTime = DateTime.Now;
                    return;
                // Platforms other than Android and iOS return without calling the base handler.
                default:
                    return;
            }

            base.OnCurrentPageChanged();
            
        }
        
	}
}
