/*
 * A list cell that only loads its compiled XAML layout in the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ManageDevicesPage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeviceViewCell : ViewCell
	{
		public DeviceViewCell ()
		{
			InitializeComponent ();
		}
	}
}
