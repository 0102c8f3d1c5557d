using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.AthleteProfilePage;
using Xamarin.Forms;

[assembly: XmlnsPrefix("clr-namespace:CYMENIA.UI.Pages.StartPage", "StartPage")]
namespace CYMENIA.UI.Pages.StartPage
{
    // ReSharper disable once RedundantExtendsListEntry
    /// <summary>
    /// Represents a page for starting up the app on first run
    /// </summary>
    public partial class StartPage : BasePage
    {
        /// <summary>
        /// Constructs a new StartPage object.
        /// </summary>
        public StartPage()
            : base("Start Page")
        {
            InitializeComponent();

            // The page title follows the Title of the item shown in viewContainer, one way only.
            SetBinding(TitleProperty, new Binding {Path = "Item.Title", Mode = BindingMode.OneWay, Source = viewContainer});
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each time the page appears, the profile step's model is refreshed. Any other content
            // is left untouched.
            AthleteProfileView view = viewContainer.Content as AthleteProfileView;
            if (view != null)
            {
                AthleteProfilePageModel model = view.BindingContext as AthleteProfilePageModel;
                if (model != null)
                {
                    model.RefreshUserModel();
                }
            }
        }
    }
}
