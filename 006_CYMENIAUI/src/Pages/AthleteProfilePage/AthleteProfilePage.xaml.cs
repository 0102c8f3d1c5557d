using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.AthleteProfilePage
{
	public partial class AthleteProfilePage : TabPage.TabPage
	{
		public AthleteProfilePage()
			: base("Athlete Profile Page")
		{
			this.InitializeComponent();

			this.BindingContext = new AthleteProfilePageModel(true);
		}

		protected override void OnSafeAppearing()
		{
			Device.BeginInvokeOnMainThread(() => this.OnIsCurrentTabChanged());
		}

		protected override void OnDisappearing()
		{
			// The base tells the model PageDisappearing, also when a page is pushed over this
			// still current tab.
			base.OnDisappearing();
		}

		protected override void OnIsCurrentTabChanged()
		{
			var context = this.BindingContext as AthleteProfilePageModel;
			if (context != null)
			{
				if (this.IsCurrentTab)
				{
					context.PageAppearing();
				}
				else
				{
					context.PageDisappearing();
				}
			}

			if (!this.IsCurrentTab)
			{
				NavigationUtil.PopToRootAsync(this.Navigation).Forget();
			}
		}
	}
}
