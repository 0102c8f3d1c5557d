/*
 * Binds one device type's scan switch to the shared configuration's DisabledDeviceTypes list. The
 * switch reads as on when the type is absent from that list, and flipping it removes or adds the
 * type there.
 */
using System.Collections.Generic;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.ManageDevicesPage
{
    public class DeviceTypeScanSettingViewModel : BaseObservableObject
    {
        bool _toggleSwitchValue;

        public DeviceTypeScanSettingViewModel(DeviceType type)
        {
            this.DeviceType = type;
            this.Name = IOHelper.FriendlyName(type);

            // Goes through the setter, so an enabled type triggers the removal path once, which
            // finds nothing to remove.
            this.ToggleSwitchValue = !ConfigurationManager.Current.DisabledDeviceTypes.Contains(this.DeviceType);
        }

        public DeviceType DeviceType { get; }
        public string Name { get; }
        public bool ToggleSwitchValue
        {
            get { return _toggleSwitchValue; }
            set
            {
                if (this.SetProperty(ref _toggleSwitchValue, value))
                {
                    var config = ConfigurationManager.Current;
                    if (value)
                    {
                        // Repeats until no entry for the type is left, because each Remove call
                        // takes out only one entry and the list may hold duplicates.
                        do
                        {
                            config.DisabledDeviceTypes.Remove(this.DeviceType);
                        } while (config.DisabledDeviceTypes.Contains(this.DeviceType));
                    }
                    else
                    {
                        // Adds only when absent, so disabling never creates a duplicate entry.
                        if (!config.DisabledDeviceTypes.Contains(this.DeviceType))
                            config.DisabledDeviceTypes.Add(this.DeviceType);
                    }
                }
            }
        }
    }
}
