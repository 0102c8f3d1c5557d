/*
 * Builds a XAML-compiled page from its markup, inheriting all recording-start behavior from its
 * base view.
 */
using CYMENIA.Common;
using CYMENIA.UI.Pages.RecordPage.StartRecording;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ProtocolPage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProtocolSelectionPage : BaseStartRecordingView
	{
		public ProtocolSelectionPage()
		{
			// Loads the controls declared in this page's XAML.
			InitializeComponent();
		}
	}
}
