/*
 * Builds the list of per-device-type scan toggles for the scan settings page. It copies the known
 * device types, sorts them into UI order and drops the geolocation and generic types. Each
 * remaining type is wrapped in a toggle view model that reads and writes the shared configuration.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.ManageDevicesPage
{
    public class DeviceScanSettingsViewModel : PageViewModel<object>
    {
        public DeviceScanSettingsViewModel() : base(null)
        {
            this.DeviceTypeSettings = new ObservableCollection<DeviceTypeScanSettingViewModel>();

            this.Init();
        }

        public ObservableCollection<DeviceTypeScanSettingViewModel> DeviceTypeSettings { get; }

        void Init()
        {
            var supported = new List<DeviceType>(IOHelper.DeviceTypes);
            IOHelper.ReorderByUiIndex(supported);

            foreach (var type in supported)
            {
                // These two types get no toggle, so this page can never disable them.
                if (type == DeviceType.GeoLocation
                    || type == DeviceType.Generic)
                {
                    //Skip.
                    continue;
                }

                var model = new DeviceTypeScanSettingViewModel(type);
                this.DeviceTypeSettings.Add(model);
            }
        }
    }
}
