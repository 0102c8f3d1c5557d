/*
 * Code-behind for the athlete list page. It titles the back button "Back" for pages pushed on top
 * of it and loads the XAML. On every appearance, if its binding context is an
 * AthleteProfileListPageModel, it asks for a refresh that reloads athletes.
 */
using GalaSoft.MvvmLight.Command;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.ResourcesPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using controls = CYMENIA.UI.Controls;

namespace CYMENIA.UI.Pages.AthleteProfilePage
{
	[XamlCompilation(XamlCompilationOptions.Skip)]
	public partial class AthleteProfileListPage : BasePage
	{
		public AthleteProfileListPage() : base("Athlete Profiles")
		{
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent ();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AthleteProfileListPageModel page = BindingContext as AthleteProfileListPageModel;
            if (page != null)
            {
                page.Refresh(true);
            }
        }
    }
}
