/*
 * Code-behind that loads the calibration page's XAML layout and hands a fixed caption string to
 * the shared base page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
	[XamlFilePath("UI/Pages/RecordPage/StartRecording/CalibrateVmProPage.xaml")]
	public partial class CalibrateVmProPage : Controls.BasePage
	{
		public CalibrateVmProPage() : base("Calibrate VM Pro")
		{
			InitializeComponent();
		}
	}
}
