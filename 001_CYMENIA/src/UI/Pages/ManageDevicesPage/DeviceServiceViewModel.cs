/*
 * Wraps an IDeviceServiceHandler as a view model, adding nothing beyond its ViewModel base.
 */
using Newtonsoft.Json.Linq;
using CYMENIA.IO.Devices;
using CYMENIA.UI.Utils;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.ManageDevicesPage
{
    public class DeviceServiceViewModel : ViewModel<IDeviceServiceHandler>
    {
        public DeviceServiceViewModel(IDeviceServiceHandler service) : base(service)
        {
        }
    }
}
