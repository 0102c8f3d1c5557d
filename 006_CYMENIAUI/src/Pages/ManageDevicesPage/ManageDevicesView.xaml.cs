/*
 * Code-behind for a content view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ManageDevicesPage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ManageDevicesView : ContentView
	{
		public ManageDevicesView()
		{
			// Creates the elements declared in the paired XAML markup.
			InitializeComponent();
		}
	}
}
