/*
 * Code-behind for a compiled XAML page that passes "Update Firmware" to the BasePage constructor.
 */
using CYMENIA.UI.Controls;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.FirmwareUpdatePage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FirmwareUpdatePage : BasePage
	{
        public FirmwareUpdatePage() : base("Update Firmware")
		{
			// Builds the controls declared in this page's XAML markup.
			InitializeComponent();
		}
	}
}
