/*
 * Presents one device in the manage-devices list. It mirrors the device's connection and
 * interrogation state into IsConnected, a busy flag and a status string, and picks an icon from
 * the device's service handlers. The toggle command connects or disconnects the device. Device
 * events are attached in OnModelChanged, and every handler pushes its UI update onto the main
 * thread. Before Connect is called after a one-second delay, connecting runs a location prompt for
 * GPS-capable devices and a single-PeldeTix check.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Util;
using CYMENIA.Threading;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.DeviceInformation;
using CYMENIA.IO.Devices.DeviceServices.Geo;
using CYMENIA.UI.ViewModels;
using CYMENIA.Common.Data;
using CYMENIA.IO;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.IO.Devices.DeviceServices.Battery;

namespace CYMENIA.UI.Pages.ManageDevicesPage
{
    public class DeviceViewModel : ViewModels.ViewModel<IDevice>
    {
        /// <summary>
        /// True only when the device is connected and its interrogation has completed, not merely
        /// when the link is up.
        /// </summary>
        bool _isConnected;
        string _connectedStatus = string.Empty;
        /// <summary>
        /// Backs IsBusy directly; it is changed only through SetBusy, never through SetProperty.
        /// </summary>
        bool _busy;
        string _deviceTypeIconPath = string.Empty;

        public DeviceViewModel(IDevice device) : base(device)
        {
            this.ToggleConnectCommand = new AsyncCommand(this.OnHandleToggleConnectAsync);
        }

        public IBaseCommand ToggleConnectCommand { get; }

        public bool IsConnected
        {
            get { return _isConnected; }
            set { this.SetProperty(ref _isConnected, value); }
        }

        public string ConnectStatusText
        {
            get { return _connectedStatus; }
            set { this.SetProperty(ref _connectedStatus, value); }
        }

        public string DeviceTypeIconPath
        {
            get { return _deviceTypeIconPath; }
            private set { this.SetProperty(ref _deviceTypeIconPath, value); }
        }

        /// <summary>
        /// Moves the three event subscriptions from the old device to the new one, so a replaced
        /// device stops driving this row. It then refreshes the icon and state at once instead of
        /// waiting for the next event.
        /// </summary>
        protected override void OnModelChanged(IDevice newModel, IDevice oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            if (oldModel != null)
            {
                oldModel.ConnectedStateChanged -= this.OnConnectedStateChanged;
                oldModel.InterrogationStateChanged -= this.OnInterrogationStateChanged;
                oldModel.ServicesChanged -= this.OnServicesChanged;
            }

            if (newModel != null)
            {
                newModel.ConnectedStateChanged += this.OnConnectedStateChanged;
                newModel.InterrogationStateChanged += this.OnInterrogationStateChanged;
                newModel.ServicesChanged += this.OnServicesChanged;
            }

            this.OnServicesChanged(this.Model, EventArgs.Empty);
            this.UpdateConnectedState();
        }

        void OnConnectedStateChanged(object sender, EventArgs e)
        {
            this.UpdateConnectedState();
        }

        void OnInterrogationStateChanged(object sender, DeviceInterrogationStateChangedEventArgs e)
        {
            this.UpdateConnectedState();
        }

        /// <summary>
        /// Clears the icon first, then takes the icon of the first handler that is not
        /// device-information, not battery and not disposed. If there is no such handler, or the
        /// device is null or disposed, the icon stays empty.
        /// </summary>
        void OnServicesChanged(object sender, EventArgs e)
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                this.DeviceTypeIconPath = string.Empty;
                if (this.Model != null && !this.Model.IsDisposed)
                {
                    foreach (var handler in this.Model.ServiceHandlers)
                    {
                        if (handler is DeviceInformationHandler
                            || handler is BatteryInformationHandler)
                            continue;
                        if (handler.IsDisposed)
                            continue;

                        // Calls the shared value converter directly with the invariant culture and
                        // turns its result into the path string.
                        this.DeviceTypeIconPath = CYMENIA.UI.Converters.ConverterResources.DeviceServiceIconConverter.Convert(handler, typeof(string), null,
                            System.Globalization.CultureInfo.InvariantCulture).ToString();
                        return;
                    }
                }
            });
        }

        /// <summary>
        /// Recomputes IsConnected, busy and status text from the device on the main thread; a null
        /// or disposed device resets all three.
        /// </summary>
        void UpdateConnectedState()
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                if (this.Model != null && !this.Model.IsDisposed)
                {
                    this.IsConnected = this.Model.IsConnected && this.Model.InterrogationState == DeviceInterrogationState.Completed;

                    this.SetBusy(this.Model.IsConnecting);
                    // Connected: busy while connecting or while interrogation is in progress.
                    // Disconnected and fully interrogated: idle. Any other state, such as
                    // connecting or disconnected before interrogation completes, counts as busy.
                    if (this.Model.IsConnected)
                    {
                        this.SetBusy(this.Model.IsConnecting ||
                            this.Model.InterrogationState == DeviceInterrogationState.InProgress);
                    }
                    else if (!this.Model.IsConnecting && this.Model.IsDisconnected
                        && this.Model.InterrogationState == DeviceInterrogationState.Completed)
                    {
                        this.SetBusy(false);
                    }
                    else
                    {
                        this.SetBusy(true);
                    }

                    // The checks run in this order, so connecting or an active or waiting
                    // interrogation shows Initializing even when the device reports connected. For
                    // example, IsConnected true with InProgress gives "Initializing...", while
                    // with Completed it gives "Connected".
                    if (this.Model.IsConnecting || this.Model.InterrogationState == DeviceInterrogationState.InProgress
                        || this.Model.InterrogationState == DeviceInterrogationState.Waiting)
                    {
                        this.ConnectStatusText = "Initializing...";
                    }
                    else if (this.Model.InterrogationState == DeviceInterrogationState.Faulted
                        || this.Model.InterrogationState == DeviceInterrogationState.Canceled)
                    {
                        this.ConnectStatusText = "Waiting to retry...";
                    }
                    else if (this.Model.IsConnected)
                    {
                        if (this.Model.InterrogationState == DeviceInterrogationState.Completed)
                            this.ConnectStatusText = "Connected";
                        else
                            this.ConnectStatusText = "Initializing...";
                    }
                    else if (this.Model.IsDisconnected)
                    {
                        // A disconnected device that finished interrogation invites a tap;
                        // otherwise it just reads Disconnected.
                        this.ConnectStatusText = this.Model.InterrogationState == DeviceInterrogationState.Completed ?
                            "Tap to connect" : "Disconnected";
                    }
                    else
                    {
                        this.ConnectStatusText = "-";
                    }
                }
                else
                {
                    this.IsConnected = false;
                    this.SetBusy(false);
                    this.ConnectStatusText = string.Empty;
                }
            });
        }

        /// <summary>
        /// When the row is idle, a connected device is disconnected at once. Otherwise the method
        /// prompts for GPS devices, marks the row busy and schedules the connect on the main
        /// thread. While the row is busy, a tap only refreshes the displayed state.
        /// </summary>
        async Task OnHandleToggleConnectAsync()
        {
            if (this.Model == null || this.Model.IsDisposed)
                return;

            if (!this.IsBusy)
            {
                if (this.Model.IsConnected)
                {
                    this.Model.Disconnect(true);
                    return;
                }

                // Declining the location prompt returns before busy is set, leaving the device and
                // the row untouched.
                if (this.Model.HasServiceHandler<GeoLocationHandler>())
                {
                    if (!await this.ShowLocationUsagePromptAsync())
                        return;
                }

                // Busy is raised before the delayed work so the row shows activity right away and
                // an immediate second tap takes the busy branch.
                this.SetBusy(true);
                this.ConnectStatusText = string.Empty;

                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    // The model is re-checked after the one-second wait because it may have been
                    // cleared meanwhile; disposal is caught by the validation call.
                    await Task.Delay(1000);
                    if (this.Model == null)
                        return;

                    if (await this.ValidateDeviceConnectRequestAsync())
                        this.Model.Connect(true);

                    // Re-derives busy and status from the device whether or not Connect ran,
                    // replacing the values set before the delay.
                    this.UpdateConnectedState();
                }, true));
            }
            else
            {
                this.UpdateConnectedState();
            }
        }

        public override bool IsBusy { get { return _busy; } }
        /// <summary>
        /// Raises the IsBusy invalidation on every call, even when the value does not change.
        /// </summary>
        void SetBusy(bool busy)
        {
            _busy = busy;
            this.OnInvalidateIsBusy();
        }

        /// <summary>
        /// Returns true only when the user picks OK; Cancel or any other result gives false.
        /// </summary>
        async Task<bool> ShowLocationUsagePromptAsync()
        {
            string message = "Enabling the GPS device will allow this app to collect your location data so it can be recorded with your measurement sessions.\n\n" +
                "Location data will be collected only when you have an active session, and can occur when the app is open, closed or not in use. ";
            var confirmed = await UIHelper.ShowAlertAsync(
                "Location Recording",
                message, "OK", null, "Cancel", false) == "OK";
            return confirmed;
        }

        /// <summary>
        /// Returns false for a missing or disposed device, or after showing an alert when a
        /// different PeldeTix is already connected; otherwise returns true.
        /// </summary>
        async Task<bool> ValidateDeviceConnectRequestAsync()
        {
            if (this.Model == null || this.Model.IsDisposed)
                return false;

            // Only one PeldeTix can be connected at a time. Asking again for the same device,
            // found by its identifier hash, is still allowed.
            if (this.Model.HasServiceHandler<IPeldeTixHandler>())
            {
                var existPeldeTix = DefaultServiceLocator.Get<DeviceCentral>()
                    .FindConnectedPeldeTix();

                if (existPeldeTix != null
                    && existPeldeTix.UniqueIdentifierHash != this.Model.UniqueIdentifierHash)
                {
                    var message = "Please disconnect from the other device in the list before connecting another device.";
                    await UIHelper.ShowAlertAsync("You cannot connect a second PeldeTix",
                        message, "OK", null, null, false);
                    return false;
                }
            }

            return true;
        }
    }
}
