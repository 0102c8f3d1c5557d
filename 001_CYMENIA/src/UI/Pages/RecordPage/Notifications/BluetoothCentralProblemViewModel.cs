/*
 * Notification view model whose header and message describe why Bluetooth cannot be used, kept
 * current from the Bluetooth central's state events. The constructor subscribes and applies the
 * current state once; OnDispose removes the subscription, fetching the central again through the
 * service locator.
 */
using System.Runtime.CompilerServices;

using CYMENIA.IO.Bluetooth;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.RecordPage.Devices;
using CYMENIA.UI.Pages.RecordPage.Devices.Connected;
using CYMENIA.UI.Pages.RecordPage.Notifications;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class BluetoothCentralProblemViewModel : NotificationViewModel
    {
        public BluetoothCentralProblemViewModel()
        {
            var bluetoothCentral = DefaultServiceLocator.Get<IBluetoothCentral>();
            bluetoothCentral.StateChanged += BluetoothCentralStateChanged;
            // Unknown only fills the old-state parameter; the switch looks at the new state alone.
            OnBluetoothCentralStateChanged(bluetoothCentral.State, BluetoothCentralState.Unknown);
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            var bluetoothCentral = DefaultServiceLocator.Get<IBluetoothCentral>();
            // Unsubscribing stops the central's event from holding a reference to this view model
            // and updating it after disposal.
            bluetoothCentral.StateChanged -= BluetoothCentralStateChanged;
        }

        void BluetoothCentralStateChanged(object sender, BluetoothCentralStateChangedEventArgs e)
        {
            OnBluetoothCentralStateChanged(e.NewState, e.OldState);
        }

        private void OnBluetoothCentralStateChanged(BluetoothCentralState newState, BluetoothCentralState oldState)
        {
            switch (newState)
            {
                case BluetoothCentralState.PoweredOff:
                    HeaderText = "Bluetooth is Turned Off";
                    MessageText = "Turn on Bluetooth to find a nearby VM Pro or Heart Rate Monitor.";
                    break;
                case BluetoothCentralState.Unauthorized:
                    HeaderText = "Bluetooth is Disabled for this App";
                    MessageText = "Allow Bluetooth for this App to find a nearby VM Pro or Heart Rate Monitor.";
                    break;
                case BluetoothCentralState.Unsupported:
                    HeaderText = "Bluetooth is Not Supported";
                    MessageText = "Bluetooth is not supported on this device.";
                    break;
                // PoweredOn and any other unlisted state clear both texts, so the notification has
                // nothing to show.
                default:
                    HeaderText = "";
                    MessageText = "";
                    break;
            }
        }
        
    }
}
