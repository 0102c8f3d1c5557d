/*
 * Shows the session report in a web view and hands the email data, charts URI and web view to the
 * page's view model for the report actions.
 */
using System;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.Data.Email;
using CYMENIA.Services;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// ReSharper disable InconsistentNaming

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewReport
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReviewReportPage : BasePage
	{
		public ReviewReportPage(EmailData emailData, string chartsUri)
			: base("Review Report")
		{
			this.InitializeComponent();

			// The BindingContext must already be a ReviewReportPageModel created by the XAML in
			// InitializeComponent, which is why this cast follows that call.
			var model = (ReviewReportPageModel)this.BindingContext;
			model.Uri = chartsUri;
			model.Model = emailData;
			// Print uses this reference; without it printing does nothing.
			model.WebView = this.WebView;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Reloads the web view every time the page appears, not only on first display.
			this.WebView.ForceReload();
		}
	}
}
