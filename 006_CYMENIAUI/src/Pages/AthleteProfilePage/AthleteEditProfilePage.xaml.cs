/*
 * Builds the XAML-defined edit screen, then binds it to the AthleteProfilePageModel passed in,
 * which supplies the data its controls show.
 */
using CYMENIA.Common;
using CYMENIA.UI.Controls;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.AthleteProfilePage
{
    public partial class AthleteEditProfilePage : BasePage
    {
        public AthleteEditProfilePage(AthleteProfilePageModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
