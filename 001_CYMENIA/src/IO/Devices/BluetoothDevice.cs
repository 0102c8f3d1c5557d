/*
 * Adapts a Bluetooth peripheral to the device model: it passes connect and disconnect requests to
 * the peripheral and listens to its state, service-discovery and error events. It also runs an
 * interrogation, which must read valid device information before the device counts as usable.
 * Interrogate creates a completion source, connects, and waits on a background thread. The state
 * handler then requests the DeviceInformation service, the discovery handler builds service
 * handlers, and ValidateDeviceInformation or NotifyDeviceInformationUpdated completes or cancels
 * the source. The outcome sets InterrogationState, and the connection stays open only when
 * OnPostInterrogation asks for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.IO.Devices
{
    public class BluetoothDevice : AbstractDevice, IBluetoothDevice
    {
        /// <summary>
        /// Current peripheral; assign it only through Peripheral so that event subscriptions and
        /// service handlers follow the change.
        /// </summary>
        IBluetoothPeripheral _peripheral;
        /// <summary>
        /// Completed with true once valid device information is read, and canceled on disconnect or
        /// when the DeviceInformation service is missing; each interrogation or full discovery
        /// replaces it, and DicoverServicesAsync awaits whichever instance is current when it is
        /// called.
        /// </summary>
        TaskCompletionSource<bool> _servicesDiscoveredCompletion;

        public BluetoothDevice(IBluetoothPeripheral peripheral, Data.DeviceSettingsManager deviceSettings)
            : base(deviceSettings)
        {
            if (peripheral == null) { throw new NullReferenceException("peripheral"); }
            
            this._servicesDiscoveredCompletion = new TaskCompletionSource<bool>();

            Peripheral = peripheral;
            // MinValue marks that no auto-connect evaluation has happened yet.
            LastAutoConnectEvaluation = DateTime.MinValue;
            AllowAutoMeasurementChannelChange = true;
        }

        public event EventHandler<BluetoothPeripheralStateChangedEventArgs> PeripheralStateChanged;
        /// <summary>
        /// Empty Guid when no peripheral is attached, which is the case after disposal because
        /// OnDispose sets Peripheral to null.
        /// </summary>
        public override Guid Identifier => Peripheral?.Identifier ?? Guid.Empty;

        public override BluetoothPeripheralSignalStength SignalStrength => Peripheral?.SignalStrength ?? BluetoothPeripheralSignalStength.None;
        public override string DisplayName => Peripheral?.DisplayName ?? "";

        public override bool IsValid => Peripheral != null && !IsDisposed;
        public BluetoothPeripheralState PeripheralState => Peripheral?.State ?? BluetoothPeripheralState.Disconnected;
        /// <summary>
        /// Every state except Connected counts as disconnected, including Connecting, Disconnecting
        /// and a missing peripheral.
        /// </summary>
        public override bool IsDisconnected => IsDisposed || Peripheral?.State != BluetoothPeripheralState.Connected;
        public override bool IsDisconnecting => !IsDisposed && Peripheral?.State == BluetoothPeripheralState.Disconnecting;
        public override bool IsConnected => !IsDisposed && Peripheral?.State == BluetoothPeripheralState.Connected;
        /// <summary>
        /// A connected peripheral still counts as connecting while interrogation is Waiting or
        /// InProgress, because the device is not usable until interrogated. A Connecting peripheral
        /// reports true. A disconnected one whose interrogation is Completed reports false, and any
        /// other combination reports true.
        /// </summary>
        public override bool IsConnecting
        {
            get
            {
                if (this.IsDisposed)
                {
                    return false;
                }
                else if (IsConnected)
                {
                    return (InterrogationState == DeviceInterrogationState.Waiting || InterrogationState == DeviceInterrogationState.InProgress);
                }
                else if (Peripheral?.State == BluetoothPeripheralState.Connecting)
                {
                    return true;
                }
                else if (IsDisconnected && InterrogationState == DeviceInterrogationState.Completed)
                {
                    return false;
                }

                return true;
            }
        }

        public IBluetoothPeripheral Peripheral
        {
            get { return this._peripheral; }
            // Unsubscribes from the old peripheral and subscribes to the new one through
            // OnPeripheralChangedInternal, after copying the new peripheral's last connect attempt
            // state.
            protected set
            {
                var old = this._peripheral;

                // When SetProperty reports no change, subscriptions and handlers are left
                // untouched.
                if (!SetProperty(ref this._peripheral, value))
                {
                    return;
                }

                if(this._peripheral != null)
                {
                    // Assigning null keeps the attempt state taken from the previous peripheral.
                    LastConnectDisconnectAttempt = this._peripheral.LastConnectDisconnectAttempt;
                }

                OnPeripheralChangedInternal(value, old);
            }
        }

        public ILastConnectDisconnectAttemptState LastConnectDisconnectAttempt { get; private set; }
        public DateTime LastAutoConnectEvaluation { get; set; }
        public bool AllowAutoMeasurementChannelChange { get; set; }

        /// <summary>
        /// Does nothing without a peripheral, after disposal, or when already connected; a
        /// Connecting peripheral counts as disconnected, so the request is passed on again.
        /// </summary>
        public override void Connect(bool userAction)
        {
            var peripheral = this.Peripheral;

            if (peripheral == null || IsDisposed)
            {
                return;
            }
            else if (!IsDisconnected)
            {
                return;
            }
            else if (InterrogationState != DeviceInterrogationState.Completed)
            {
                // Waiting makes IsConnecting report true until Interrogate starts. A device
                // already interrogated keeps Completed, so on reconnection the state handler goes
                // straight to OnPostInterrogation.
                InterrogationState = DeviceInterrogationState.Waiting;
            }

            Peripheral?.Connect(userAction);
        }

        public override void Disconnect(bool userAction)
        {
            var peripheral = this.Peripheral;

            if (peripheral == null || IsDisposed)
            {
                return;
            }
            else if (!IsConnected && peripheral.State != BluetoothPeripheralState.Connecting)
            {
                return;
            }

            // A user-initiated disconnect removes a preferred device from the preferred list, then
            // saves the configuration without awaiting the save.
            if (userAction && this.IsPreferredDevice)
            {
                ConfigurationManager.Current.RemovePreferredDevice(this.UniqueIdentifierHash);
                ConfigurationManager.SaveAsync().Forget();
            }

            Peripheral?.Disconnect(userAction);
        }

        /// <summary>
        /// Awaits the completion source that is current at call time; it yields true on valid
        /// device information and throws TaskCanceledException if that source is canceled.
        /// </summary>
        public override async Task<bool> DicoverServicesAsync()
        {
            return await this._servicesDiscoveredCompletion.Task;
        }

        /// <summary>
        /// Requests every supported service, unlike interrogation, which asks only for
        /// DeviceInformation; it is started from OnPostInterrogation for preferred devices.
        /// </summary>
        void DiscoverAllServices()
        {
            var peripheral = this.Peripheral;

            if (peripheral == null || IsDisposed)
            {
                return;
            }

            var dscTask = this._servicesDiscoveredCompletion;
            if (dscTask != null && dscTask.Task.Status == TaskStatus.Running)
            {
                return;
            }

            // Each full discovery gets a fresh completion source, which ValidateDeviceInformation
            // completes once the information is valid.
            this._servicesDiscoveredCompletion = dscTask = new TaskCompletionSource<bool>();

            // Discovery is requested only while connected, and it asks for the services this
            // kind of device supports.
            if (peripheral.State == BluetoothPeripheralState.Connected)
            {
                peripheral.DiscoverServices(GetSupportedServiceUUID().ToArray());
            }
        }

        /// <summary>
        /// Every BluetoothServiceType value; a device that speaks only some services narrows this.
        /// </summary>
        protected virtual IEnumerable<Guid> GetSupportedServiceUUID()
        {
            // Lazily maps each enum value to its UUID; the caller materializes the sequence with
            // ToArray.
            return ((BluetoothServiceType[])Enum.GetValues(typeof(BluetoothServiceType))).Select(x => BluetoothHelper.GetBluetoothUniveralUniqueIdentifier(x));
        }

        /// <summary>
        /// Marks interrogation InProgress and connects as a non-user action. A background wait
        /// bounded by maximumInterrogationTime then turns the completion source's outcome into
        /// Completed, Canceled or Faulted, and the connection is closed again unless
        /// OnPostInterrogation keeps it.
        /// </summary>
        public override void Interrogate(TimeSpan maximumInterrogationTime, Action<IDevice> onSuccess)
        {
            var devicePeripheral = this.Peripheral;

            if (devicePeripheral == null || IsDisposed)
            {
                return;
            }

            var dscTask = this._servicesDiscoveredCompletion;
            if (dscTask != null && dscTask.Task.Status == TaskStatus.Running)
            {
                return;
            }

            // The previous source is canceled first, so anything still awaiting it stops waiting
            // before the new source replaces it.
            this._servicesDiscoveredCompletion?.TrySetCanceled();
            this._servicesDiscoveredCompletion = dscTask = new TaskCompletionSource<bool>();

            InterrogationState = DeviceInterrogationState.InProgress;
            // A false return means the connection could not be started, which the else branch
            // treats as Faulted.
            if (devicePeripheral.Connect(false))
            {
                ThreadHelper.RunOnBackgroundThread(async () =>
                {
                    bool disconnect = true;
                    var interrogateTask = dscTask.Task.TimeoutAfter(maximumInterrogationTime);
                    try
                    {
                        await interrogateTask;

                        // If a handler moved the state away from InProgress during the wait, for
                        // example the disconnect handler setting Canceled, the result is Canceled
                        // whatever the task did.
                        if(InterrogationState != DeviceInterrogationState.InProgress)
                        {
                            InterrogationState = DeviceInterrogationState.Canceled;
                        }
                        else if (interrogateTask.IsCanceled)
                        {
                            if (devicePeripheral.State == BluetoothPeripheralState.Disconnected)
                            {
                                Log.Error("failed to interrogate '" + devicePeripheral.DisplayName + "'; disconnected");
                                InterrogationState = DeviceInterrogationState.Faulted;
                            }
                            else if (GetServiceHandler(BluetoothServiceType.DeviceInformation) == null)
                            {
                                Log.Error($"failed to interrogate '{devicePeripheral.DisplayName}'; did not discover the '{nameof(BluetoothServiceType.DeviceInformation)}' service");
                                InterrogationState = DeviceInterrogationState.Faulted;
                            }
                            else
                            {
                                InterrogationState = DeviceInterrogationState.Canceled;
                            }
                        }
                        else if (interrogateTask.IsFaulted)
                        {
                            InterrogationState = DeviceInterrogationState.Faulted;
                        }
                        else if (dscTask.Task.IsCompleted)
                        {
                            if (devicePeripheral.State == BluetoothPeripheralState.Disconnected)
                            {
                                Log.Error("failed to interrogate '" + devicePeripheral.DisplayName + "'; disconnected");
                                InterrogationState = DeviceInterrogationState.Faulted;
                            }
                            else if (GetServiceHandler(BluetoothServiceType.DeviceInformation) == null)
                            {
                                Log.Error($"failed to interrogate '{devicePeripheral.DisplayName}'; did not discover the '{nameof(BluetoothServiceType.DeviceInformation)}' service");
                                InterrogationState = DeviceInterrogationState.Faulted;
                            }
                            else if(!Information.IsValid)
                            {
                                Log.Error($"failed to interrogate '{devicePeripheral.DisplayName}'; did not get valid device information the '{nameof(BluetoothServiceType.DeviceInformation)}' service");
                                InterrogationState = DeviceInterrogationState.Faulted;
                            }
                            else
                            {
                                // Settings are loaded before the state becomes Completed, so they
                                // are in place by the time Completed is visible.
                                await LoadSettingsAsync();

                                InterrogationState = DeviceInterrogationState.Completed;

                                Peripheral.AdvertisedData.TimeReceived = DateTime.Now;

                                // OnPostInterrogation returns true only for a preferred device
                                // that is still connected and has started full discovery; only
                                // then does the connection stay open.
                                if (OnPostInterrogation(onSuccess))
                                {
                                    devicePeripheral.AdvertisedData.TimeReceived = DateTime.Now;
                                    disconnect = false;
                                }
                            }
                        }
                        else
                        {
                            InterrogationState = DeviceInterrogationState.Faulted;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception, including one from awaiting a canceled or faulted task,
                        // ends as Faulted.
                        InterrogationState = DeviceInterrogationState.Faulted;
                    }

                    // Unless post-interrogation kept it, the connection opened for interrogation
                    // is closed as a non-user action, which leaves the preferred list unchanged.
                    if (disconnect && devicePeripheral.State != BluetoothPeripheralState.Disconnected)
                    {
                        Disconnect(userAction: false);
                    }
                });
            }
            else
            {
                InterrogationState = DeviceInterrogationState.Faulted;
                Disconnect(userAction: false);
            }
        }

        /// <summary>
        /// Runs after a Completed interrogation, both from Interrogate and on reconnection. It
        /// returns true only when full service discovery was started, which callers take as the
        /// signal to keep the connection.
        /// </summary>
        bool OnPostInterrogation(Action<IDevice> onSuccess)
        {
            var discoverAllServices = false;

            var devicePeripheral = this.Peripheral;

            if (devicePeripheral == null || IsDisposed)
            {
                return false;
            }

            if (InterrogationState == DeviceInterrogationState.Completed)
            {
                // When the peripheral's last connection was started by the user and the
                // information is valid, the device is added to the preferred list and the save
                // runs without being awaited.
                if (devicePeripheral.LastConnectDisconnectAttempt.LastConnectionWasByUser && Information.IsValid)
                {
                    ConfigurationManager.Current.AddPreferredDevice(this.UniqueIdentifierHash);
                    ConfigurationManager.SaveAsync().Forget();
                }

                if (!IsDisconnected)
                {
                    // Runs only while still connected; the reconnection path passes null, so
                    // nothing is invoked there.
                    onSuccess?.Invoke(this);

                    if (IsPreferredDevice)
                    {
                        discoverAllServices = true;
                        DiscoverAllServices();
                    }
                }
            }

            return discoverAllServices;
        }

        /// <summary>
        /// Disconnects as a non-user action, so the preferred list is kept, then shows an alert
        /// without awaiting it.
        /// </summary>
        protected void TimedOut()
        {
            // The device didn't get back with full information within the max connection time, so we'll disconnect.
            Disconnect(userAction: false);

            // Tell the user that this device timed out.
            UIHelper.ShowAlertAsync("Device Timed Out", $"{Peripheral?.DisplayName} is taking too long to respond and has disconnected.", "OK");
        }

        void OnPeripheralChangedInternal(IBluetoothPeripheral newPeripheral, IBluetoothPeripheral oldPeripheral)
        {
            if (oldPeripheral != null)
            {
                oldPeripheral.ServicesDiscovered -= OnBluetoothServicesDiscovered;
                oldPeripheral.StateChanged -= OnBluetoothPeripheralStateChanged;
                oldPeripheral.ErrorReceived -= OnBluetoothPeripheralErrorReceived;

                // Existing service handlers are disposed when the old peripheral is detached;
                // DiscoverAllCharacteristics builds new ones from the new peripheral's services.
                DisposeHandlers();
            }

            if (newPeripheral != null)
            {
                // A disposed device does not subscribe to a new peripheral.
                if (IsDisposed)
                {
                    return;
                }

                // Removing before adding leaves each handler attached exactly once, even if this
                // peripheral was already subscribed.
                newPeripheral.ServicesDiscovered -= OnBluetoothServicesDiscovered;
                newPeripheral.ServicesDiscovered += OnBluetoothServicesDiscovered;

                newPeripheral.StateChanged -= OnBluetoothPeripheralStateChanged;
                newPeripheral.StateChanged += OnBluetoothPeripheralStateChanged;

                newPeripheral.ErrorReceived -= OnBluetoothPeripheralErrorReceived;
                newPeripheral.ErrorReceived += OnBluetoothPeripheralErrorReceived;

                // Builds handlers for the services the peripheral already reports.
                DiscoverAllCharacteristics();
            }
        }

        void OnBluetoothPeripheralStateChanged(object sender, BluetoothPeripheralStateChangedEventArgs e)
        {
            var devicePeripheral = this.Peripheral;

            // If the peripheral isn't the current peripheral, return.
            if (sender != devicePeripheral)
            {
                return;
            }

            if (devicePeripheral != null && !IsDisposed)
            {
                // Handle the state changed.
                switch (e.NewState)
                {
                    case BluetoothPeripheralState.Connected:
                        {
                            // The peripheral has switched to the connected state, so lets query the services from the Bluetooth API.
                            if (InterrogationState == DeviceInterrogationState.InProgress)
                            {
                                // During interrogation only the DeviceInformation service is
                                // requested; preferred devices get the rest later from
                                // DiscoverAllServices.
                                devicePeripheral.DiscoverServices(new Guid[] {
                                    BluetoothHelper.GetBluetoothUniveralUniqueIdentifier( BluetoothServiceType.DeviceInformation) });
                            }
                            else if (InterrogationState == DeviceInterrogationState.Completed)
                            {
                                // A reconnection of an already interrogated device stays open only
                                // when OnPostInterrogation starts full discovery; otherwise it is
                                // closed.
                                if(!OnPostInterrogation(null))
                                {
                                    Disconnect(userAction: false);
                                }
                            }
                        }
                        break;

                    case BluetoothPeripheralState.Disconnected:
                        {
                            // The peripheral has switched to the disconnected state, so cancel the current interrogate state completion, if interrogating.
                            this._servicesDiscoveredCompletion?.TrySetCanceled();

                            if (InterrogationState == DeviceInterrogationState.InProgress)
                            {
                                InterrogationState = DeviceInterrogationState.Canceled;
                            }
                        }
                        break;
                }

                // Lets notify interested observers of the state change for the peripheral.
                PeripheralStateChanged?.Invoke(sender, e);
            }

            // Raised outside the disposal check, so it fires for events from the current
            // peripheral even when the inner block is skipped.
            RaiseConnectedStateChanged();
        }

        void OnBluetoothServicesDiscovered(object sender, BluetoothPeripheralEventArgs e)
        {
            var devicePeripheral = this.Peripheral;

            // If the peripheral isn't the current peripheral, return.
            if (sender != devicePeripheral || devicePeripheral == null || IsDisposed)
            {
                return;
            }

            // Check to see if we have the device information service.
            bool hasDeviceInformationService = devicePeripheral.Services.FirstOrDefault(x => x.Type == BluetoothServiceType.DeviceInformation) != null;

            // If were in an interrogate state and we dont have the device information service, cancel the completion of the interrogate state.
            if (InterrogationState == DeviceInterrogationState.InProgress && !hasDeviceInformationService)
            {
                this._servicesDiscoveredCompletion?.TrySetCanceled();
            }
            else
            {
                // Outside interrogation, or when the DeviceInformation service is present, a
                // handler is ensured for each discovered service, the information is checked, and
                // observers are told the services changed.
                DiscoverAllCharacteristics();
                ValidateDeviceInformation();

                RaiseServicesChanged();
            }
        }

        /// <summary>
        /// Only valid information completes the source; invalid information leaves it pending until
        /// a timeout, a disconnect or a cancel ends it, and TrySetResult does nothing on a source
        /// that has already finished.
        /// </summary>
        void ValidateDeviceInformation()
        {
            if (Peripheral == null || IsDisposed)
            {
                return;
            }

            if (Information.IsValid)
            {
                _servicesDiscoveredCompletion?.TrySetResult(true);
            }
        }

        /// <summary>
        /// Copies the DeviceInformation handler's record into Information, which raises change
        /// notifications, then tries to complete the interrogation wait.
        /// </summary>
        public override void NotifyDeviceInformationUpdated()
        {
            if (IsDisposed)
            {
                return;
            }

            // Make sure we have the handler for the device information service and it is not null.
            var handler = GetServiceHandler(BluetoothServiceType.DeviceInformation) as DeviceServices.DeviceInformation.DeviceInformationHandler;
            // A missing handler, or one of a different type, cancels the pending interrogation
            // wait.
            if (handler == null)
            {
                _servicesDiscoveredCompletion?.TrySetCanceled();
                return;
            }

            this.Information.Update(handler.DeviceInformation);
            ValidateDeviceInformation();
        }

        void OnBluetoothPeripheralErrorReceived(object sender, BluetoothPeripheralErrorEventArgs e)
        {
        }

        /// <summary>
        /// Passing each service instance makes GetServiceHandler create a handler when none
        /// matches, so each service gets one before its characteristics are discovered.
        /// </summary>
        void DiscoverAllCharacteristics()
        {
            var peripheral = this.Peripheral;

            if (peripheral == null || IsDisposed)
            {
                return;
            }

            foreach (var service in peripheral.Services)
            {
                var handler = GetServiceHandler(service.Type, service);
                handler?.DiscoverCharacteristics();
            }
        }

        /// <summary>
        /// Searches under the handler lock for a Bluetooth handler of the given type, matching the
        /// service Identifier too when an instance is given. Without an instance it returns the
        /// first handler of that type, or null, and never creates one.
        /// </summary>
        IDeviceServiceHandler GetServiceHandler(BluetoothServiceType type, IBluetoothService serviceInstance = null)
        {
            IDeviceServiceHandler rtn = null;

            LockServiceHandlers(true);
            try
            {
                foreach (var handler in GetServiceHandlers())
                {
                    // Make sure we are dealing with a bluetooth device service handler
                    if (handler is IBluetoothDeviceServiceHandler && ((IBluetoothDeviceServiceHandler)handler).BluetoothService.Type == type)
                    {
                        if (serviceInstance != null)
                        {
                            if (((IBluetoothDeviceServiceHandler)handler).BluetoothService.Identifier.Equals(serviceInstance.Identifier))
                            {
                                rtn = handler;
                                break;
                            }
                        }
                        else
                        {  // Definitely rtn is a service handler that matches the type
                            rtn = handler;
                            break;
                        }
                    }
                }

                if (serviceInstance != null && rtn == null)
                {
                    // Only a lookup for a specific service instance creates and registers a
                    // handler when none matched.
                    rtn = DeviceServiceFactory.CreateServiceHandler(this, serviceInstance);
                    AddServiceHandler(rtn);
                }
            }
            finally
            {
                // The lock is released even if the factory or AddServiceHandler throws.
                LockServiceHandlers(false);
            }

            return rtn;
        }

        /// <summary>
        /// The base disposal runs first, so IsDisposed is already true when Peripheral is set to
        /// null; the setter then unsubscribes from the peripheral and disposes its handlers.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            PeripheralStateChanged = null;
            Peripheral = null;
        }
    }
}
