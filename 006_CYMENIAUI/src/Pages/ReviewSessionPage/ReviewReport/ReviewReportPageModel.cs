/*
 * Backs the report page with an actions menu that emails, shares or prints the report. The page
 * sets Uri, Model and WebView after construction. Email and share pass the email data to
 * SessionReportHelper, and print sends the web view to the print service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYMENIA.Data.Email;
using CYMENIA.Services;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewReport
{
	public class ReviewReportPageModel : PageViewModel<EmailData>
	{
		private string _uri;

		public ReviewReportPageModel()
			: base(null)
		{
			// The command is created once and opens the actions menu each time it runs.
			this.ActionsCommand = new BaseCommand(this.ShowActionsMenu);
		}

		public IBaseCommand ActionsCommand { get; }

		public string Uri
		{
			get => this._uri;
			set => this.SetProperty(ref this._uri, value);
		}

		/// <summary>
		/// Set by the page after construction; Print needs it.
		/// </summary>
		public WebView WebView { get; set; }

		private void ShowActionsMenu()
		{
			List<string> buttons = new List<string>();

			buttons.Add("Email Report");
			buttons.Add("Share Report");
			buttons.Add("Print");

			// The chosen button text is matched in a continuation run on the main thread; Cancel
			// or any unmatched text reaches no case, so nothing happens.
			UIHelper.ShowActionSheetAsync(null, "Cancel", buttons.ToArray()).ContinueWith(task =>
			{
				ThreadHelper.RunOnMainThread(async () =>
				{
					switch (task.Result)
					{
						case "Email Report":
							await this.Email();
							break;
						case "Share Report":
							await this.Share();
							break;
						case "Print":
							await this.Print();
							break;
					}
				});
			});
		}

		private async Task Email()
		{
			try
			{
				await global::CYMENIA.Data.Reporting.SessionReportHelper.CompleteEmailAction(null, null, this.Model);
			}
			catch (Exception ex)
			{
				// Failures are logged and shown in an alert that is not awaited, so Email
				// completes without throwing.
				global::CYMENIA.Common.Diagnostics.Log.Error("Unexpected error during share " + ex.Message, ex);
				UIHelper.ShowAlertAsync("Error", "Unexpected error during share.", "OK").Forget();
			}
		}

		private async Task Share()
		{
			try
			{
				await global::CYMENIA.Data.Reporting.SessionReportHelper.CompleteShareAction(null, null, this.Model);
			}
			catch (Exception ex)
			{
				// Same handling as Email: the error is logged, an alert is shown without being
				// awaited, and the method completes normally.
				global::CYMENIA.Common.Diagnostics.Log.Error("Unexpected error during share " + ex.Message, ex);
				UIHelper.ShowAlertAsync("Error", "Unexpected error during share.", "OK").Forget();
			}
		}

		private async Task Print()
		{
			// Printing is skipped when the page has not supplied a web view.
			if (this.WebView != null)
			{
				DefaultServiceLocator.Get<IPrintService>().Print(this.WebView);
			}

			// Awaiting NoOp.Task gives Print the same awaitable Task form as Email and Share
			// inside the switch.
			await NoOp.Task();
		}
	}
}
