/*
 * Presents one device that the user can connect and disconnect, exposing its connection and
 * interrogation state as the bindable IsConnected, IsBusy and ConnectStatusText properties. It
 * also exposes the device's service handlers as a list of DeviceServiceViewModel items. Whenever
 * the model is replaced, the three event subscriptions move from the old device to the new one,
 * and the service list and status are rebuilt at once. Each rebuild runs on the main thread before
 * it touches bound properties. The toggle command either disconnects, or connects after a
 * one-second delay, first asking for location consent when the device has a GeoLocationHandler.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.Geo;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.ManageDevicesPage
{
    /// <summary>
    /// ViewModel for a device that can be connected to
    /// </summary>
    public class DeviceViewModel : ViewModel<IDevice>
    {
        /// <summary>
        /// Holds only DeviceServiceViewModel items built in OnServicesChanged, which the disposal
        /// loop there depends on.
        /// </summary>
        private IEnumerable _deviceServices;
        private bool _isConnected;
        private string _connectedStatus = string.Empty;

        public DeviceViewModel(IDevice device)
            : base(device)
        {
            ToggleConnectCommand = new AsyncCommand(OnHandleToggleConnectAsync);
        }

        public IBaseCommand ToggleConnectCommand { get; }
        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        public string ConnectStatusText
        {
            get => _connectedStatus;
            set => SetProperty(ref _connectedStatus, value);
        }

        public IEnumerable DeviceServices
        {
            get => _deviceServices;
            private set => SetProperty(ref _deviceServices, value);
        }

        /// <summary>
        /// Unsubscribing from the old device keeps its events from updating this view model after
        /// the model has been swapped.
        /// </summary>
        protected override void OnModelChanged(IDevice newModel, IDevice oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            if (oldModel != null)
            {
                oldModel.ConnectedStateChanged -= OnConnectedStateChanged;
                oldModel.InterrogationStateChanged -= OnInterrogationStateChanged;
                oldModel.ServicesChanged -= OnServicesChanged;
            }

            if (newModel != null)
            {
                newModel.ConnectedStateChanged += OnConnectedStateChanged;
                newModel.InterrogationStateChanged += OnInterrogationStateChanged;
                newModel.ServicesChanged += OnServicesChanged;
            }

            // Rebuilds the services and status from the current Model right away, so the view is
            // correct without waiting for the next device event.
            OnServicesChanged(Model, System.EventArgs.Empty);
            UpdateConnectedState();
        }

        private void OnConnectedStateChanged(object sender, System.EventArgs e)
        {
            UpdateConnectedState();
        }

        private void OnInterrogationStateChanged(object sender, DeviceInterrogationStateChangedEventArgs e)
        {
            UpdateConnectedState();
        }

        private void OnServicesChanged(object sender, System.EventArgs e)
        {
            // Marshalled to the main thread because DeviceServices and the items it holds are
            // bound to the UI.
            ThreadHelper.RunOnMainThread(() =>
            {
                if (DeviceServices != null)
                {
                    // Each previous service view model is disposed before the list is replaced.
                    foreach (DeviceServiceViewModel item in DeviceServices)
                        item.Dispose();
                    DeviceServices = null;
                }

                if (Model != null && !Model.IsDisposed)
                {
                    var list = new List<DeviceServiceViewModel>();
                    foreach (var handler in Model.ServiceHandlers)
                    {
                        // Device information and battery handlers are skipped, as are handlers
                        // already disposed, so these never get a service entry.
                        if (handler is IO.Devices.DeviceServices.DeviceInformation.DeviceInformationHandler) continue;
                        if (handler is IO.Devices.DeviceServices.Battery.BatteryInformationHandler) continue;
                        if (handler.IsDisposed) continue;

                        list.Add(new DeviceServiceViewModel(handler));
                    }

                    DeviceServices = list;
                }
            });
        }

        private void UpdateConnectedState()
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                if (Model != null)
                {
                    // Reports connected only once interrogation has Completed; a connected device
                    // still interrogating shows as not connected.
                    IsConnected = Model.IsConnected && Model.InterrogationState == DeviceInterrogationState.Completed;
                    IsBusy = Model.IsConnecting;

                    // The branches below overwrite the value set just above. When connected, the
                    // device is busy while connecting or while interrogation is InProgress. When
                    // not connected, it is idle only if it is not connecting, is disconnected and
                    // has Completed interrogation.
                    if (Model.IsConnected)
                    {
                        IsBusy = Model.IsConnecting || Model.InterrogationState == DeviceInterrogationState.InProgress;
                    }
                    else
                    {
                        if (!Model.IsConnecting && Model.IsDisconnected && Model.InterrogationState == DeviceInterrogationState.Completed)
                        {
                            IsBusy = false;
                        }
                        else
                        {
                            IsBusy = true;
                        }
                    }

                    // Status precedence: connecting, InProgress or NotDone shows
                    // "Initializing..."; Faulted or Canceled shows "Waiting to retry...". For
                    // example, a connected device whose interrogation Faulted gets IsConnected
                    // false, IsBusy false and the text "Waiting to retry...".
                    if (Model.IsConnecting || Model.InterrogationState == DeviceInterrogationState.InProgress || Model.InterrogationState == DeviceInterrogationState.NotDone)
                    {
                        ConnectStatusText = "Initializing...";
                    }
                    else
                    {
                        if (Model.InterrogationState == DeviceInterrogationState.Faulted || Model.InterrogationState == DeviceInterrogationState.Canceled)
                        {
                            ConnectStatusText = "Waiting to retry...";
                        }
                        else if (Model.IsConnected)
                        {
                            if (Model.InterrogationState == DeviceInterrogationState.Completed)
                            {
                                ConnectStatusText = "Connected";
                            }
                            else
                            {
                                ConnectStatusText = "Initializing...";
                            }
                        }
                        else
                        {
                            // Neither connected nor flagged as disconnected yields "-".
                            ConnectStatusText = Model.IsDisconnected ? "Disconnected" : "-";
                        }
                    }
                }
                else
                {
                    IsConnected = false;
                    IsBusy = false;
                    ConnectStatusText = string.Empty;
                }
            });
        }

        private async Task OnHandleToggleConnectAsync()
        {
            if (Model == null) return;
            // While busy, the command does not act; it only refreshes the displayed state.
            if (!IsBusy)
            {
                if (Model.IsConnected)
                {
                    Model.Disconnect(true);
                }
                else
                {
                    // Devices with a GeoLocationHandler need the user to accept the location
                    // prompt; choosing Cancel aborts the connect.
                    bool abort = Model.HasServiceHandler<GeoLocationHandler>();
                    if (abort)
                        abort = !await ShowLocationUsagePromptAsync();
                    if (abort) return;

                    // Busy and the cleared text are set immediately, so the UI responds before the
                    // delayed connect starts.
                    IsBusy = true;
                    ConnectStatusText = string.Empty;
                    // Fire-and-forget, so the command completes without waiting for the delay, the
                    // Connect call and the state update.
                    ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                    {
                        await Task.Delay(1000);
                        Model.Connect(true);
                        UpdateConnectedState();
                    }, true));
                }
            }
            else
                UpdateConnectedState();
        }

        private async Task<bool> ShowLocationUsagePromptAsync()
        {
            string message = "" +
                "Enabling the GPS device will allow this app to collect your location data so it can be recorded with your measurement sessions.\n\n" +
                "Location data will be collected only when you have an active session, and can occur when the app is open, closed or not in use. ";

            string result = await UIHelper.ShowAlertAsync("Location Recording", message, "OK", null, "Cancel");
            // Returns true only for the "OK" button; "Cancel" or any other result counts as
            // refusal.
            return result == "OK";
        }
    }
}
