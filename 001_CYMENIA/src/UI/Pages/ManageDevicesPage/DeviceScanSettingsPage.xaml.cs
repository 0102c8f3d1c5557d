/*
 * Shows one on/off toggle per scannable device type and restarts the device scanner when the page
 * is left. The page view model builds a row view model for each entry in IOHelper.DeviceTypes,
 * skipping three types. Each row reads its starting state from the configuration's
 * DisabledDeviceTypes list and edits that list directly whenever its toggle changes. Because the
 * edits are already written by then, the scanner restart on leaving is the only step that follows
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.UI.Controls;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ManageDevicesPage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceScanSettingsPage : BasePage
    {
        public DeviceScanSettingsPage() : base("Scan Settings")
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs on every disappearance, whether or not any toggle was changed.
            VO2Application.Current.DeviceCentral.RestartScanner();
        }
    }

    public class DeviceScanSettingsViewModel : PageViewModel<object>
    {
        public DeviceScanSettingsViewModel() : base(null)
        {
            DeviceTypeSettings = new System.Collections.ObjectModel.ObservableCollection<DeviceTypeScanSettingViewModel>();
            Init();
        }

        public System.Collections.ObjectModel.ObservableCollection<DeviceTypeScanSettingViewModel> DeviceTypeSettings { get; }

        private void Init()
        {
            // ToArray lets the loop work over a fixed array rather than the live sequence.
            foreach (var dt in IO.IOHelper.DeviceTypes.ToArray())
            {
                // These three types get no row, so they cannot be disabled from this page.
                if (dt == Common.Data.DeviceType.TrainingPeaks 
                    || dt == Common.Data.DeviceType.CYMENIA 
                    || dt == Common.Data.DeviceType.Cortex)
                    continue;

                DeviceTypeScanSettingViewModel model = new DeviceTypeScanSettingViewModel(dt);
                DeviceTypeSettings.Add(model);
            }
        }
    }

    public class DeviceTypeScanSettingViewModel : CYMENIA.BaseTypes.BaseObservableObject
    {
        private bool _toggleSwitchValue;

        public DeviceTypeScanSettingViewModel(Common.Data.DeviceType type)
        {
            DeviceType = type;
            Name = IO.IOHelper.FriendlyName(type);
            // Assigning through the property runs the setter. Its outcome already matches the
            // configuration: a disabled type stays false and changes nothing, and an enabled type
            // removes an entry that is not there.
            ToggleSwitchValue = !Data.ConfigurationManager.Current.DisabledDeviceTypes.Contains(DeviceType);
        }

        public Common.Data.DeviceType DeviceType { get; }
        public string Name { get; }
        public bool ToggleSwitchValue
        {
            get => _toggleSwitchValue;
            set
            {
                // The configuration is touched only when SetProperty reports that the value
                // changed.
                if (SetProperty(ref _toggleSwitchValue, value, nameof(ToggleSwitchValue)))
                {
                    var config = Data.ConfigurationManager.Current;
                    if (value)
                    {

                        // Remove drops one match per call, so the loop also clears duplicate
                        // entries of the same type.
                        while (config.DisabledDeviceTypes.Contains(this.DeviceType))
                            config.DisabledDeviceTypes.Remove(this.DeviceType);
                    }
                    else if (!config.DisabledDeviceTypes.Contains(DeviceType))
                    {
                        // Added only when absent, so turning a type off repeatedly leaves a single
                        // entry.
                        config.DisabledDeviceTypes.Add(DeviceType);
                    }
                }
            }
        }
    }
}
