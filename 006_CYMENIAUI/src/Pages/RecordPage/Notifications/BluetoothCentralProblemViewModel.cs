/*
 * Notification whose header and message follow the Bluetooth central's current state. The
 * constructor fetches the central from the service locator, subscribes to StateChanged and applies
 * the present state at once. OnDispose removes the handler again. Every state change rewrites both
 * texts, and states with no matching case clear them to empty.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using Xamarin.Forms;
using Sentry;

using CYMENIA.IO.Bluetooth;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class BluetoothCentralProblemViewModel : NotificationViewModel
    {
        public BluetoothCentralProblemViewModel()
        {
            // The icon is set once and, unlike the texts, does not change with state.
            IconGlyphCode = "\uF1EB";

            var bluetoothCentral = DefaultServiceLocator.Get<IBluetoothCentral>();

            bluetoothCentral.StateChanged += BluetoothCentralStateChanged;
            // Unknown is passed as the old state only to fill the parameter; the handler reads
            // only the new state.
            OnBluetoothCentralStateChanged(bluetoothCentral.State, BluetoothCentralState.Unknown);
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            var bluetoothCentral = DefaultServiceLocator.Get<IBluetoothCentral>();

            // Removing the handler stops later state changes from rewriting this disposed
            // notification.
            bluetoothCentral.StateChanged -= BluetoothCentralStateChanged;
        }

        private void BluetoothCentralStateChanged(object sender, BluetoothCentralStateChangedEventArgs e)
        {
            OnBluetoothCentralStateChanged(e.NewState, e.OldState);
        }

        private void OnBluetoothCentralStateChanged(BluetoothCentralState newState, BluetoothCentralState oldState)
        {
            switch(newState)
            {
                case BluetoothCentralState.PoweredOff:
                    HeaderText = "Bluetooth is Turned Off";
                    MessageText = $"Turn on Bluetooth to find a nearby Zephyr Analyzer or other devices.";
                    break;

                case BluetoothCentralState.Unauthorized:
                    HeaderText = "Bluetooth permission is disabled for this App";
                    MessageText = $"Please Allow Bluetooth permissions for this App to find a nearby Zephyr Analyzer or other devices.\n\nYou can change the permissions in the App settings section of your device. You may need to restart the app once you have modified the permissions.";
                    break;

                case BluetoothCentralState.Unsupported:
                    HeaderText = "Bluetooth is Not Supported";
                    MessageText = $"Bluetooth is not supported on this device.";
                    break;

                // PoweredOn and every other state without a case leave both texts empty, not null.
                default:
                    HeaderText = string.Empty;
                    MessageText = string.Empty;
                    break;
            }
        }
    }
}
