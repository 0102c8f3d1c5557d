using System.Threading.Tasks;
using CYMENIA.Cloud;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.AgreementPage
{
    /// <summary>
    /// Shows the cloud's current terms of use or privacy policy and sends the user's answer:
    /// accepting records it with the cloud (which then asks for the next agreement, if any),
    /// rejecting signs the user out, since the cloud is not used without both agreements.
    /// </summary>
    public class AgreementPageViewModel : PageViewModel<AgreementModel>
    {
        private readonly AgreementType _type;
        private WebViewSource _webViewSource;

        public AgreementPageViewModel(AgreementType type) : base(null)
        {
            _type = type;
            Title = type == AgreementType.TermsOfUse ? "Terms of Use" : "Privacy Policy";
            AcceptCommand = new AsyncCommand(AcceptAsync);
            RejectCommand = new AsyncCommand(RejectAsync);
        }

        public IBaseCommand AcceptCommand { get; }
        public IBaseCommand RejectCommand { get; }

        public WebViewSource WebViewSource
        {
            get => _webViewSource;
            private set => SetProperty(ref _webViewSource, value);
        }

        protected override async Task OnLoadAsync()
        {
            var agreement = await DefaultServiceLocator.Get<ICloudManager>().GetAgreementAsync(_type);
            Model = agreement;
            WebViewSource = new HtmlWebViewSource { Html = agreement?.Content ?? string.Empty };
        }

        private async Task AcceptAsync()
        {
            var agreement = Model;
            if (agreement == null || IsBusy)
                return;

            // The page closes first: accepting raises the account change that opens the next
            // agreement page.
            await NavigationUtil.PopModalAsync(GetNavigation());
            bool accepted = await DefaultServiceLocator.Get<ICloudManager>().AcceptAgreementAsync(agreement);
            if (!accepted)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync(Title, "The agreement could not be sent to PeldeTix Cloud. Please try again later."));
            }
        }

        private async Task RejectAsync()
        {
            if (IsBusy)
                return;

            await NavigationUtil.PopModalAsync(GetNavigation());
            await DefaultServiceLocator.Get<ICloudManager>().LogoutAsync();
        }
    }
}
