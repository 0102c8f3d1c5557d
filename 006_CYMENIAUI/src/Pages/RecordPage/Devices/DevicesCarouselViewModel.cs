/*
 * Drives the connected-devices carousel. It watches the Bluetooth central's power state and the
 * device central's connected-device list, and derives three flags from them:
 * BluetoothProblemExists, AreNoDevicesConnected and DoShowConnectedDevices. A Bluetooth problem
 * takes priority: it forces AreNoDevicesConnected to false, so only one notification applies at a
 * time. Each flag setter recomputes DoShowConnectedDevices and replaces Notification. The device
 * list is rebuilt on the main thread as view models wrapping each device. Showing refreshes the
 * list and starts a scanner, and Hidden stops it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Humanizer;

using Xamarin.Forms;
using Xamarin.Essentials;

using CYMENIA.BaseTypes;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices;
using CYMENIA.UI.Controls.Carousel;
using CYMENIA.UI.ViewModels;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.UI.Pages.RecordPage.Notifications;
using CYMENIA.Util;
using CYMENIA.Threading;
using CYMENIA.Services;

namespace CYMENIA.UI.Pages.RecordPage.Devices
{
    public class DevicesCarouselViewModel : CarouselLayoutViewModel
    {
        private bool _bluetoothProblemExists;
        /// <summary>
        /// Setting true clears AreNoDevicesConnected; setting false re-reads HasConnectedDevices,
        /// so the no-devices state is correct again once Bluetooth recovers.
        /// </summary>
        public bool BluetoothProblemExists
        {
            get
            {
                return _bluetoothProblemExists;
            }

            set
            {
                SetProperty(ref _bluetoothProblemExists, value);

                if (value)
                {
                    // This assignment runs the AreNoDevicesConnected setter, which already calls
                    // CheckDoShowConnectedDevices and UpdateNotification; the calls below then
                    // repeat them with the same result.
                    AreNoDevicesConnected = false;
                }
                else /* No Bluetooth Problem Exists */
                {
                    AreNoDevicesConnected = !DefaultServiceLocator.Get<DeviceCentral>().HasConnectedDevices;
                }

                CheckDoShowConnectedDevices();
                UpdateNotification();
            }
        }

        private bool _areNoDevicesConnected;
        public bool AreNoDevicesConnected
        {
            get
            {
                return _areNoDevicesConnected;
            }

            set
            {
                SetProperty(ref _areNoDevicesConnected, value);

                CheckDoShowConnectedDevices();
                UpdateNotification();
            }
        }
        private NotificationViewModel _notificationViewModel;
        public NotificationViewModel Notification
        {
            get
            {
                return _notificationViewModel;
            }

            set
            {
                SetProperty(ref _notificationViewModel, value);
            }
        }

        /// <summary>
        /// Priority is Bluetooth problem, then no devices, then no notification. Each call creates
        /// a new notification instance, even when its type is unchanged.
        /// </summary>
        private void UpdateNotification()
        {
            if (BluetoothProblemExists)
            {
                Notification = new BluetoothCentralProblemViewModel();
            }
            else if (AreNoDevicesConnected)
            {
                Notification = new NoPreferredDevicesViewModel();
            }
            else
            {
                Notification = null;
            }
        }

        private void CheckDoShowConnectedDevices()
        {
            // Example: problem false and no devices false gives true; either flag true gives
            // false.
            DoShowConnectedDevices = !BluetoothProblemExists && !AreNoDevicesConnected;
        }

        private bool _doShowConnectedDevices;
        public bool DoShowConnectedDevices
        {
            get
            {
                return _doShowConnectedDevices;
            }

            set
            {
                SetProperty(ref _doShowConnectedDevices, value);
            }
        }

        /// <summary>
        /// Set only by UpdateConnectedDevices, to a ViewModelList of per-device view models.
        /// </summary>
        private IEnumerable _connectedDevices;
        public IEnumerable ConnectedDevices
        {
            get
            {
                return _connectedDevices;
            }

            private set
            {
                SetProperty(ref _connectedDevices, value);
            }
        }

        private DeviceScanner _deviceScanner;
        public DeviceScanner DeviceScanner
        {
            get
            {
                return _deviceScanner;
            }

            private set
            {
                SetProperty(ref _deviceScanner, value);
            }
        }

        public DataTemplateSelector ItemTemplateSelector { get; }

        public DevicesCarouselViewModel()
        {
            Title = "Connected Devices";
            ItemTemplateSelector = new ConnectedDeviceDataTemplateSelector();

            var bluetoothCentral = DefaultServiceLocator.Get<IBluetoothCentral>();
            var deviceCentral = DefaultServiceLocator.Get<DeviceCentral>();

            // The scanner is created once, here; Showing and Hidden start and stop it.
            DeviceScanner = deviceCentral.CreateScanner("Connected Devices Scanner");

            // The handlers are subscribed first. The current state is then pushed by hand so the
            // flags and notification are set before any event arrives.
            bluetoothCentral.StateChanged += OnBluetoothCentralStateChanged;
            deviceCentral.ConnectedDevicesChanged += OnDeviceCentralConnectedDevicesChanged;
            // The current state is passed as both new and old; the handler reads only the new
            // state.
            OnBluetoothCentralStateChanged(bluetoothCentral.State, bluetoothCentral.State);
            UpdateConnectedDevices();
        }

        private int _itemUpdated;
        public int ItemUpdated
        {
            get
            {
                return _itemUpdated;
            }

            set
            {
                SetProperty(ref _itemUpdated, value);
            }
        }

        /// <summary>
        /// Marshals to the main thread. If a refresh is already busy, the call returns at once
        /// instead of queueing, and the busy scope ends when the using block exits.
        /// </summary>
        private void UpdateConnectedDevices()
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                if (IsBusy)
                {
                    return;
                }

                using (BeginBusy())
                {
                    var deviceCentral = DefaultServiceLocator.Get<DeviceCentral>();

                    var deviceArray = deviceCentral.GetConnectedDevices();

                    // Each IDevice is wrapped in a ConnectedDeviceViewModel that is given this
                    // carousel as its parent.
                    ConnectedDevices = new ViewModelList<ViewModel<IDevice>, IDevice>(deviceArray, x => new Connected.ConnectedDeviceViewModel(this, x));

                    // During a Bluetooth problem the flag stays false, so the Bluetooth
                    // notification keeps priority over the no-devices one.
                    if (!BluetoothProblemExists)
                    {
                        AreNoDevicesConnected = deviceCentral == null || !deviceCentral.HasConnectedDevices;
                    }

                    // Needed for the Bluetooth-problem branch, which skips the setter that would
                    // otherwise make this call.
                    CheckDoShowConnectedDevices();
                }
            });
        }

        private void OnDeviceCentralConnectedDevicesChanged(object sender, EventArgs e)
        {
            UpdateConnectedDevices();
        }

        private void OnBluetoothCentralStateChanged(object sender, BluetoothCentralStateChangedEventArgs e)
        {
            OnBluetoothCentralStateChanged(e.NewState, e.OldState);
        }

        /// <summary>
        /// Any state other than PoweredOn counts as a problem, including unknown or transitional
        /// states.
        /// </summary>
        private void OnBluetoothCentralStateChanged(BluetoothCentralState newState, BluetoothCentralState oldState)
        {
            if (newState == BluetoothCentralState.PoweredOn)
            {
                BluetoothProblemExists = false;
            }
            else
            {
                BluetoothProblemExists = true;
            }
        }

        /// <summary>
        /// Nothing is done once shown; scanner work hangs on Showing and Hidden.
        /// </summary>
        public override void Shown()
        {
        }

        /// <summary>
        /// The list is refreshed before scanning starts, so devices connected while the page was
        /// hidden appear at once.
        /// </summary>
        public override void Showing()
        {
            UpdateConnectedDevices();
            DeviceScanner.Start();
        }

        /// <summary>
        /// Scanning runs only while the carousel is visible.
        /// </summary>
        public override void Hidden()
        {
            DeviceScanner.Stop();
        }

        /// <summary>
        /// Nothing is done here; the scanner stops in Hidden.
        /// </summary>
        public override void Hiding()
        {
        }
    }
}
