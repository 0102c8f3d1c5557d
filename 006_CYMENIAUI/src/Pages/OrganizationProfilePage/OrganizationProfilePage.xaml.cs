/*
 * Page that builds its own view model, makes the name field capitalize each word, and asks the
 * view model to save whenever that field loses focus, without awaiting the save.
 */
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.OrganizationProfilePage
{
    public partial class OrganizationProfilePage : BasePage
    {
        public OrganizationProfilePage() : base("Organization Profile")
        {
            InitializeComponent();

            BindingContext = new OrganizationProfilePageViewModel();

            NameField.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord);
            NameField.Unfocused += EditFieldUnfocused;
        }

        private void EditFieldUnfocused(object sender, FocusEventArgs e)
        {
            // If the binding context has been replaced by another type, the save is skipped.
            if (BindingContext is OrganizationProfilePageViewModel viewModel)
                ThreadHelper.Forget(viewModel.SaveAsync(false));
        }
    }
}
