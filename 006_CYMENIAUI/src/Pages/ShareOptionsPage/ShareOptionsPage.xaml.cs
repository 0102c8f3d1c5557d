/*
 * Code-behind for the share options page. It sets the given ShareOptionsPageModel as the binding
 * context before InitializeComponent runs, so the XAML bindings resolve against it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.ShareOptionsPage
{
    public partial class ShareOptionsPage : ContentPage
    {
        public ShareOptionsPage(ShareOptionsPageModel model)
        {
            BindingContext = model;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var model = (ShareOptionsPageModel)BindingContext;
            // A null context skips the reload. RefreshModel is not awaited, so OnAppearing returns
            // before the data is loaded.
            if (model != null)
                model.RefreshModel().Forget();
        }
    }
}
