/*
 * Checks connected PeldeTix devices for firmware updates each time the wizard prepares this step.
 * When the user accepts an update, it cancels the wizard and, if the main page is the RootPage,
 * opens its settings tab. A declined update or a failed check leads to no further action.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Services.Firmware;
using CYMENIA.UI.Controls.Wizard;
using CYMENIA.UI.Controls.Wizard.ViewModels;
using CYMENIA.UI.Util;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    /// <summary>
    /// Wizard step that never shows: it only checks connected PeldeTix devices for firmware updates
    /// before recording.
    /// </summary>
    public class ValidateVO2DevicePageModel : BaseStartRecordingPageModel
    {
        public ValidateVO2DevicePageModel()
            : base("")
        {
        }

        public override bool RequiresVO2Device => true;

        public override async Task<bool> PrepareToShowAsync(WizardViewModel wizardViewModel)
        {
            if (!await base.PrepareToShowAsync(wizardViewModel))
            {
                return false;
            }

            // False means the user chose Update Now; the wizard is cancelled before the settings
            // tab is opened.
            if (!await CheckFirmwareUpdatesAsync())
            {
                GoCancel();
                if (Application.Current.MainPage is RootPage.RootPage rootPage)
                    await rootPage.ShowSettingsTabAsync(true);
            }

            // Returns false on every path, whatever the firmware check found.
            return false;
        }

        private async Task<bool> CheckFirmwareUpdatesAsync()
        {
            var updateService = DefaultServiceLocator.Get<VO2FirmwareUpdateService>();
            var devices = DefaultServiceLocator.Get<DeviceCentral>();
            // Only devices carrying a PeldeTixHandler are checked, and those that are not an
            // IBluetoothDevice are passed over.
            foreach (var device in devices.GetConnectedDevices().Where(x => x.HasServiceHandler<PeldeTixHandler>()))
            {
                var bluetoothDevice = device as IBluetoothDevice;
                if (bluetoothDevice != null)
                {
                    try
                    {
                        var firmwareUpdate = await updateService.FindAvailableUpdateForDeviceAsync(bluetoothDevice);
                        if (firmwareUpdate != null)
                        {
                            // there is an update. for now, just tell them to do an update
                            var result = await UIHelper.ShowAlertAsync("Firmware Update",
                                "A recommended firmware update is available for the connected PeldeTix device." +
                                "\n\nPlease complete the firmware update before you continue.",
                                "Update Now", null, "Cancel");
                            // Any other answer, including Cancel, moves on to the next device, so
                            // one accepted update ends the scan at once.
                            if (result == "Update Now")
                            {
                                return false;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // firmware updates are not critical, so ignore errors...
                    }
                }
            }

            // True when no device needed an update, the user declined every update, or every check
            // threw.
            return true;
        }

    }
}
