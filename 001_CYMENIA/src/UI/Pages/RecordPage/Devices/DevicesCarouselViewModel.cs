/*
 * Drives the connected-devices carousel page from the Bluetooth central's power state and the
 * device central's connected devices. Bluetooth state sets BluetoothProblemExists, which
 * recomputes AreNoDevicesConnected, and either flag recomputes DoShowConnectedDevices, so the
 * three visibility flags stay consistent. Device-list changes rebuild ConnectedDevices on the main
 * thread as per-device view models, and the scanner runs between Showing and Hidden.
 */
using System;
using System.Collections;

using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices;
using CYMENIA.Threading;
using CYMENIA.UI.Controls.Carousel;
using CYMENIA.UI.Pages.RecordPage.Devices.Connected;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.RecordPage.Devices
{
    public class DevicesCarouselViewModel : CarouselLayoutViewModel
    {
        private bool _bluetoothProblemExists;
        private bool _areNoDevicesConnected;
        private bool _doShowConnectedDevices;
        private IEnumerable _connectedDevices;
        private DeviceScanner _deviceScanner;

        public bool BluetoothProblemExists
        {
            get { return _bluetoothProblemExists; }
            set
            {
                SetProperty(ref _bluetoothProblemExists, value);
                // A Bluetooth problem clears the no-devices flag so only the problem shows;
                // otherwise the flag is re-read from the application, and a missing central gives
                // false because null == false is false.
                if (value)
                    AreNoDevicesConnected = false;
                else
                    AreNoDevicesConnected = VO2Application.Current?.DeviceCentral?.HasConnectedDevices == false;
                CheckDoShowConnectedDevices();
            }
        }

        public bool AreNoDevicesConnected
        {
            get { return _areNoDevicesConnected; }
            set
            {
                SetProperty(ref _areNoDevicesConnected, value);
                CheckDoShowConnectedDevices();
            }
        }

        void CheckDoShowConnectedDevices()
        {
            // Example: Bluetooth powered on and at least one device connected gives true; either
            // flag true gives false.
            DoShowConnectedDevices = !BluetoothProblemExists && !AreNoDevicesConnected;
        }

        public bool DoShowConnectedDevices
        {
            get { return _doShowConnectedDevices; }
            set { SetProperty(ref _doShowConnectedDevices, value); }
        }

        public IEnumerable ConnectedDevices
        {
            get { return _connectedDevices; }
            private set { SetProperty(ref _connectedDevices, value); }
        }

        public DeviceScanner DeviceScanner
        {
            get { return _deviceScanner; }
            private set { SetProperty(ref _deviceScanner, value); }
        }

        public DevicesCarouselViewModel()
        {
            Title = "Connected Devices";

            var bluetoothCentral = DefaultServiceLocator.Get<IBluetoothCentral>();
            var deviceCentral = DefaultServiceLocator.Get<DeviceCentral>();
            DeviceScanner = deviceCentral.CreateScanner("Connected Devices Scanner");

            bluetoothCentral.StateChanged += OnBluetoothCentralStateChanged;
            // While Bluetooth has a problem the no-devices flag is left as the
            // BluetoothProblemExists setter made it, but the list is still rebuilt.
            deviceCentral.ConnectedDevicesChanged += (object sender, EventArgs e) =>
            {
                if (!BluetoothProblemExists)
                    AreNoDevicesConnected = deviceCentral == null || !deviceCentral.HasConnectedDevices;
                UpdateConnectedDevices();
            };

            AreNoDevicesConnected = deviceCentral == null || !deviceCentral.HasConnectedDevices;
            // Passes the current state as both new and old so startup goes through the same path
            // as live state-change events.
            OnBluetoothCentralStateChanged(bluetoothCentral.State, bluetoothCentral.State);
            CheckDoShowConnectedDevices();
        }

        void UpdateConnectedDevices()
        {
            // Runs on the main thread so the bound collection is replaced on the UI thread
            // whichever thread raised the change.
            ThreadHelper.RunOnMainThread(() =>
            {
                var devices = VO2Application.Current.DeviceCentral.GetConnectedDevices();
                // Each IDevice is wrapped by the factory lambda, and every update replaces the
                // whole list.
                ConnectedDevices = new ViewModelList<ConnectedDeviceViewModel, IDevice>(devices, x => new ConnectedDeviceViewModel(x));
            });
        }

        void OnBluetoothCentralStateChanged(object sender, BluetoothCentralStateChangedEventArgs e)
        {
            OnBluetoothCentralStateChanged(e.NewState, e.OldState);
        }

        private void OnBluetoothCentralStateChanged(BluetoothCentralState newState, BluetoothCentralState oldState)
        {
            if (newState == BluetoothCentralState.PoweredOn)
                BluetoothProblemExists = false;
            else
                BluetoothProblemExists = true;
        }

        public override void Shown()
        {

        }

        public override void Showing()
        {
            // Refreshes the list before scanning so the page shows current connections when it
            // appears.
            UpdateConnectedDevices();
            DeviceScanner.Start(null);
        }

        public override void Hidden()
        {
            DeviceScanner.Stop();
        }

        public override void Hiding()
        {

        }
    }
}
