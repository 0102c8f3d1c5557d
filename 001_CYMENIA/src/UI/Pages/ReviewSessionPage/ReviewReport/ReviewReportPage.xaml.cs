/*
 * Displays a session report in a web view and lets the user email, share or print it from an
 * actions menu. The page fills the view model created by its XAML with the charts address, the
 * email data and its own WebView. ReviewReportPageModel maps the chosen action-sheet label to a
 * SessionReportHelper call or to the print service. Print sends the WebView reference it received
 * here to the printer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.Data.Email;
using CYMENIA.Data.Reporting;
using CYMENIA.Services;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewReport
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewReportPage : BasePage
    {
        public ReviewReportPage(EmailData emailData, string chartsUri) :  base("Review Report")
        {
            InitializeComponent();
            // The cast only works because InitializeComponent has already set the BindingContext,
            // so this must stay after that call.
            ReviewReportPageModel model = (ReviewReportPageModel)this.BindingContext;
            model.Uri = chartsUri;
            model.Model = emailData;
            // Without this reference, Print does nothing.
            model.WebView = this.WebView;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloading on every appearance refreshes the report when the user returns to the
            // page.
            WebView.ForceReload();
        }
    }

    public class ReviewReportPageModel : PageViewModel<EmailData>
    {
        private string _uri;

        public ReviewReportPageModel() : base()
        {
            this.ActionsCommand = new BaseCommand(ShowActionsMenu);
        }

        public IBaseCommand ActionsCommand { get; }

        public string Uri
        {
            get
            {
                return _uri;
            }

            set
            {
                SetProperty(ref _uri, value);
            }
        }

        public WebView WebView { get; set; }

        private void ShowActionsMenu()
        {
            List<string> buttons = new List<string>();
            buttons.Add("Email Report");
            buttons.Add("Share Report");
            buttons.Add("Print");

            // The continuation may run off the UI thread, so the switch is sent back to the main
            // thread before any dialog or share action starts.
            UIHelper.ShowActionSheetAsync(null, "Cancel", buttons.ToArray()).
                ContinueWith(task =>
            {
                ThreadHelper.RunOnMainThread(async () => {
                    // Cancel, or any other label not listed here, matches no case, so nothing
                    // happens.
                    switch (task.Result)
                    {
                        case "Email Report":
                            await Email();
                            break;
                        case "Share Report":
                            await Share();
                            break;
                        case "Print":
                            await Print();
                            break;
                    }
                });
            });
        }

        private async Task Email()
        {
            try
            {
                // Failures are logged and shown as an alert instead of being passed back to the
                // menu continuation.
                await SessionReportHelper.CompleteEmailAction(null, Model);
            }
            catch (Exception e)
            {
                Log.Error("Unexpected error during share " + e.Message, e);
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "Unexpected error during share.", "OK"));
            }
        }

        private async Task Share()
        {
            try
            {
                await SessionReportHelper.CompleteShareAction(null, Model);
            }
            catch (Exception e)
            {
                Log.Error("Unexpected error during share " + e.Message, e);
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "Unexpected error during share.", "OK"));
            }
        }

        private async Task Print()
        {
            if (WebView != null)
            {
                DefaultServiceLocator.Get<IPrintService>().Print(WebView);
            }

            // This keeps the async signature shared with Email and Share; printing itself is not
            // awaited.
            await Task.FromResult(true);
        }
    }

}
