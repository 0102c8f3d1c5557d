using CYMENIA.IO.Devices;
using CYMENIA.UI.Controls;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ManageDevicesPage
{
    /// <summary>
    /// Lists the device types the scanner looks for, each with an on/off switch.
    /// </summary>
    public partial class DeviceScanSettingsPage : BasePage
    {
        public DeviceScanSettingsPage() : base("Scan Settings")
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The scanner is restarted on leaving, so changed device-type switches take effect.
            DefaultServiceLocator.Get<DeviceCentral>().RestartScanner();
        }
    }
}
