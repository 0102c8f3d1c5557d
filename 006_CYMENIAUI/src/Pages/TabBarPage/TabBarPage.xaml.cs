/*
 * Hosts the app's tabs and tracks which one is showing. On Android it puts the tabs at the bottom,
 * turns off swipe paging and starts with white and light-gray tab colors. On each tab switch it
 * sets IsCurrentTab to false on the previously selected TabPage and to true on the new one,
 * looking inside a NavigationPage for its root page. The _lastPage field carries the previous
 * selection from one switch to the next.
 */
using System.Reactive.Linq;
using CYMENIA.UI.Pages.TabPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using TabbedPage = Xamarin.Forms.TabbedPage;

namespace CYMENIA.UI.Pages.TabBarPage
{
	public partial class TabBarPage : TabbedPage
	{
		public static readonly BindableProperty TabItemSelectedColorProperty =
			BindablePropertyHelper.Create<TabBarPage, Color>(nameof(TabItemSelectedColor), Color.Default,
				BindingMode.OneWay);

		public new Color TabItemSelectedColor
		{
			get { return (Color)GetValue(TabItemSelectedColorProperty); }
			set
			{
				// Copies the value into the inherited SelectedTabColor, which the tab bar draws
				// with, before storing it.
				SelectedTabColor = value;
				SetValue(TabItemSelectedColorProperty, value);
			}
		}

		public static readonly BindableProperty TabItemUnselectedColorProperty =
			BindablePropertyHelper.Create<TabBarPage, Color>(nameof(TabItemUnselectedColor), Color.Default,
				BindingMode.OneWay);

		public new Color TabItemUnselectedColor
		{
			get { return (Color)GetValue(TabItemUnselectedColorProperty); }
			set
			{
				UnselectedTabColor = value;
				SetValue(TabItemUnselectedColorProperty, value);
			}
		}

		private TabPage.TabPage _lastPage;

		public TabBarPage()
		{
			InitializeComponent();
			#region Xamarin意外找不到的一些与平台相关的东西................
#pragma warning disable 0618
			// These run after InitializeComponent, so they override any tab colors set in XAML.
			SelectedTabColor = Color.White;
			UnselectedTabColor = Color.LightGray;
			On<Xamarin.Forms.PlatformConfiguration.Android>().SetIsSwipePagingEnabled(false);
			On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
#pragma warning restore 0618
			#endregion
		}

		protected override void OnCurrentPageChanged()
		{
			base.OnCurrentPageChanged();

			// A tab may be a TabPage itself or a NavigationPage whose root is a TabPage; any other
			// page leaves page null.
			var page = CurrentPage as TabPage.TabPage;
			if (page == null && CurrentPage is NavigationPage)
			{
				page = (CurrentPage as NavigationPage).RootPage as TabPage.TabPage;
			}

			// Clearing the old tab before setting the new one keeps at most one tracked tab
			// flagged, e.g. switching A to B sets A false, then B true.
			if (_lastPage != null)
				_lastPage.IsCurrentTab = false;

			// If the new tab holds no TabPage, this becomes null and the next switch has nothing
			// to clear.
			_lastPage = page;

			if (page != null)
				page.IsCurrentTab = true;
		}
	}
}
