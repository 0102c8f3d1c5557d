/*
 * Code-behind for the device management tab page, which passes its page name to TabPage and loads
 * the XAML.
 */
using CYMENIA.UI.Pages.TabPage;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ManageDevicesPage
{
    public partial class ManageDevicesPage : TabPage.TabPage
    {
        public ManageDevicesPage() : base($"Manage Devices Page")
        {
            InitializeComponent();
        }
    }
}
