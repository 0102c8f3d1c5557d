/*
 * Page built from compiled XAML that, every time it appears, starts its view model's asynchronous
 * load without waiting for it.
 */
using Xamarin.Forms.Xaml;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;

namespace CYMENIA.UI.Pages.AgreementPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgreementPage : BasePage
    {
        public AgreementPage()
        {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The "as" cast gives null when no view model of this type is bound, so loading is
            // skipped.
            var viewModel = this.BindingContext as AgreementPageViewModel;

            if (viewModel != null)
            {
                // The load task is not awaited here.
                ThreadHelper.Forget(viewModel.LoadAsync());
            }
        }
    }
}
