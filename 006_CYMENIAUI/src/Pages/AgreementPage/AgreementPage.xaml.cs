/*
 * Xamarin.Forms page that starts its AgreementPageViewModel loading each time it appears, handing
 * the load task off without awaiting it.
 */
using CYMENIA.UI.Controls;
using CYMENIA.Threading;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.AgreementPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgreementPage : BasePage
    {
        public AgreementPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A null or other binding context skips loading.
            if (this.BindingContext is AgreementPageViewModel viewModel)
            {
                ThreadHelper.Forget(viewModel.LoadAsync());
            }
        }
    }
}
