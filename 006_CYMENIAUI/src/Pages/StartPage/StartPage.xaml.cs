/*
 * Code-behind for the start page: shows the app version, keeps the page title bound to the current
 * item's title in viewContainer, and refreshes the profile model whenever the page appears.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.AthleteProfilePage;

namespace CYMENIA.UI.Pages.StartPage
{
	public partial class StartPage
	{
		public StartPage()
			: base("Start Page")
		{
			InitializeComponent();

			AppVersionLabel.Text = AppInfo.VersionString ?? "";
			SetBinding(TitleProperty, new Binding("Item.Title", BindingMode.OneWay, source: viewContainer));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The profile step's view may be showing, so its model is reloaded to pick up changes
			// made elsewhere.
			if (viewContainer.Content is AthleteProfileView av && av.BindingContext is AthleteProfilePageModel pm)
			{
				pm.RefreshUserModel();
			}
		}
	}
}
