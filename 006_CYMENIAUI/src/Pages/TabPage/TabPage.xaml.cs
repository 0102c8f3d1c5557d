/*
 * Serves as a base page for tabs, holding selected and unselected icon strings and an IsCurrentTab
 * flag that the tab container switches. Subclasses override three hooks: OnIsCurrentTabChanged,
 * OnSafeAppearing and OnSafeDisappearing. Appearing and disappearing events reach the two safe
 * hooks only when the page has a Page parent. Disappearing also needs both navigation stacks to be
 * empty.
 */
using System.Reactive.Linq;
using CYMENIA.UI.Pages.TabBarPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.UI.Controls;

namespace CYMENIA.UI.Pages.TabPage
{
	public partial class TabPage : BasePage
	{
		public static readonly BindableProperty SelectedIconProperty =
			BindablePropertyHelper.Create<TabPage, string>(nameof(SelectedIcon), string.Empty,
				BindingMode.OneWay);

		public string SelectedIcon
		{
			get { return (string)GetValue(SelectedIconProperty); }
			set { SetValue(SelectedIconProperty, value); }
		}

		public static readonly BindableProperty UnselectedIconProperty =
			BindablePropertyHelper.Create<TabPage, string>(nameof(UnselectedIcon), string.Empty,
				BindingMode.OneWay);

		public string UnselectedIcon
		{
			get { return (string)GetValue(UnselectedIconProperty); }
			set { SetValue(UnselectedIconProperty, value); }
		}

		public static readonly BindableProperty IsCurrentTabProperty =
			BindablePropertyHelper.Create<TabPage, bool>(nameof(IsCurrentTab), default(bool),
				BindingMode.TwoWay);

		public bool IsCurrentTab
		{
			get { return (bool)GetValue(IsCurrentTabProperty); }
			set
			{
				// The hook runs on every set through this setter, even when the value is
				// unchanged; a binding that sets the property directly skips it.
				SetValue(IsCurrentTabProperty, value);
				OnIsCurrentTabChanged();
			}
		}

		public TabPage(string pageName) : base(pageName)
		{
			InitializeComponent();
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The page must already sit under a container page, such as the tab bar, for the hook
			// to fire.
			if (Parent is Page)
			{
				OnSafeAppearing();
			}
		}

		protected virtual void OnSafeAppearing()
		{
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// A disappearance while any modal page is on the stack does not reach the hook.
			if (Navigation.ModalStack.Count != 0)
			{
				return;
			}

			// A NavigationStack count of 1 or more also skips the hook.
			if (Navigation.NavigationStack.Count != 0)
			{
				return;
			}

			if (!(Parent is Page))
			{
				return;
			}
			OnSafeDisappearing();
		}

		protected virtual void OnSafeDisappearing()
		{
		}

		/// <summary>
		/// Runs after the new value is stored, so overrides can read IsCurrentTab.
		/// </summary>
		protected virtual void OnIsCurrentTabChanged()
		{
		}
	}
}
