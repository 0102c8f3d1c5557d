using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ManageDevicesPage
{
    /// <summary>
    /// Row of a found device (a DeviceViewModel): name, connection state and connect/disconnect.
    /// </summary>
    public partial class DeviceViewCell : ViewCell
    {
        public DeviceViewCell()
        {
            InitializeComponent();
        }
    }
}
