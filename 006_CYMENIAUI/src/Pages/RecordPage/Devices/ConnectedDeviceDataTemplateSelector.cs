/*
 * Maps connected-device view models to a template for their view cell, so each carousel item
 * holding a ConnectedDeviceViewModel renders as a ConnectedDeviceViewCell.
 */
using CYMENIA.UI.Pages.RecordPage.Devices.Connected;

namespace CYMENIA.UI.Pages.RecordPage.Devices
{
    class ConnectedDeviceDataTemplateSelector : BaseDataTemplateSelector
    {
        public ConnectedDeviceDataTemplateSelector()
        {
            Register(typeof(ConnectedDeviceViewModel), new Xamarin.Forms.DataTemplate(typeof(ConnectedDeviceViewCell)));
        }
    }
}
