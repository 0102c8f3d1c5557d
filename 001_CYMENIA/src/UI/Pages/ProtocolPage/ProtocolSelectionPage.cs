		/*
		 * Builds the protocol selection page: it gives the base page a fixed title, sets the
		 * back-button text, then loads the compiled XAML layout.
		 */
		using CYMENIA.Common;
		using CYMENIA.Common.Model;
		using CYMENIA.UI.Controls;
		using CYMENIA.UI.Pages.RecordingPage;
		using Xamarin.Forms;
		using Xamarin.Forms.Xaml;

		namespace CYMENIA.UI.Pages.ProtocolPage
		{
			[XamlCompilation(XamlCompilationOptions.Compile)]
			public partial class ProtocolSelectionPage : BasePage
			{
				public ProtocolSelectionPage () : base ("Select Testing Procotol")
				{
				    // Xamarin.Forms shows this text on the back button of pages pushed on top of
				    // this one.
				    NavigationPage.SetBackButtonTitle(this, "Back");
					InitializeComponent ();
				}
			}
		}
