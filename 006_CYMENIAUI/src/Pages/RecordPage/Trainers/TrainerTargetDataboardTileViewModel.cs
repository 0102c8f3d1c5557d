/*
 * Drives a databoard tile that shows the connected trainer's current target power or speed and
 * whether the app holds control of it. The constructor subscribes to the sync service's auto-sync
 * changes and to the device central's connection changes, then attaches to a connected trainer if
 * there is one; OnDispose undoes both subscriptions and detaches. While a trainer is attached, its
 * value and connection-state events call RefreshValue, which updates the tile value and
 * HasControl. A manual power target is forwarded to the sync service, and only by power tiles.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.Data.Protocols;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.RecordPage.Trainers
{
    /// <summary>
    /// Databoard tile that shows the current trainer target (power or speed) when
    /// protocol-trainer integration is relevant (i.e. when a trainer is connected).
    /// </summary>
    class TrainerTargetDataboardTileViewModel : Controls.Databoard.DataboardTileLabelViewModel
    {
        /// <summary>
        /// The trainer whose events are subscribed, or null. Values are not read from it: each
        /// lookup asks the device central again for a connected fitness machine.
        /// </summary>
        IDevice? _device;
        bool _hasControl;

        public TrainerTargetDataboardTileViewModel(Data.DataBoards.DataboardTile databoardTile)
            : base(databoardTile, Controls.Databoard.DataboardValueMode.None)
        {
            HeaderText = "Trainer Target";
            ValueText = DefaultTileLabelValue;

            GetService().AutoSyncEnabledChanged += OnAutoSyncEnabledChanged;
            DefaultServiceLocator.Get<DeviceCentral>().ConnectedDevicesChanged += OnConnectedDevicesChanged;

            // Attaching after subscribing picks up a trainer that is already connected; one
            // connected later is found through OnConnectedDevicesChanged.
            AttachDevice();
        }

        /// <summary>
        /// True when manual control is active (auto-sync disabled or no protocol plan).
        /// </summary>
        public bool IsManualControlActive
        {
            get
            {
                var service = GetService();
                var sessionManager = DefaultServiceLocator.Get<SessionManager>();
                // With no current session, hasPlan is false and the result is true whatever the
                // auto-sync setting; with a planned session and auto-sync on, it is false. Change
                // notification is raised only from OnAutoSyncEnabledChanged.
                bool hasPlan = sessionManager.HasCurrentSession &&
                               sessionManager.CurrentSession.HasProtocolPlan;
                return !hasPlan || !service.AutoSyncEnabled;
            }
        }

        /// <summary>
        /// True when the connected trainer has any control authority.
        /// </summary>
        public bool HasControl
        {
            get => _hasControl;
            set => SetProperty(ref _hasControl, value);
        }

        /// <summary>
        /// Asynchronously sends a manual target power command to the connected trainer.
        /// </summary>
        public async Task SetTargetPowerAsync(float value)
        {
            // A call made while an earlier one is still running is dropped, not queued; the busy
            // scope ends when the using block exits.
            if (IsBusy)
                return;

            using (BeginBusy(""))
            {
                if (Model.MeasurementType == MeasurementType.CyclingPower)
                    await GetService().SetTargetPowerAsync(value, raiseExceptionIfInvalid: false).ConfigureAwait(false);
            }
        }

        ProtocolTrainerSyncService GetService() => DefaultServiceLocator.Get<ProtocolTrainerSyncService>();

        void OnAutoSyncEnabledChanged(object? sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(IsManualControlActive));
        }

        void OnConnectedDevicesChanged(object? sender, EventArgs e)
        {
            // With no trainer attached, it tries to attach one; with one attached, it detaches
            // only when that device is going away, so another trainer is not picked up meanwhile.
            if (_device == null)
            {
                AttachDevice();
                return;
            }

            if (_device.IsDisconnected || _device.IsDisconnecting || _device.IsDisposed)
                DetachDevice();
        }

        protected override void OnDispose(bool disposing)
        {
            // The sync service and the device central outlive the databoard, so a discarded tile
            // lets go of them and of its trainer.
            GetService().AutoSyncEnabledChanged -= OnAutoSyncEnabledChanged;
            DefaultServiceLocator.Get<DeviceCentral>().ConnectedDevicesChanged -= OnConnectedDevicesChanged;
            DetachDevice();

            base.OnDispose(disposing);
        }

        protected override void UpdateInactivityTimer(MeasurementType measurementType)
        {
            // Target tiles never time out — they always reflect the current value.
        }

        protected override float GetMeasurementsValue(MeasurementIdentifier measurementId)
        {
            // Returns NaN when there is no trainer handler, when the tile is neither power nor
            // speed, or when the target is NaN; a power tile with a target of 200 returns 200.
            var handler = FindConnectedTrainerHandler();
            if (handler != null)
            {
                if (Model.MeasurementType == MeasurementType.CyclingPower)
                {
                    float target = handler.TargetPower;
                    if (!float.IsNaN(target))
                        return target;
                }
                else if (Model.MeasurementType == MeasurementType.Speed)
                {
                    float target = handler.TargetSpeed;
                    if (!float.IsNaN(target))
                        return target;
                }
            }

            return float.NaN;
        }

        void AttachDevice()
        {
            if (_device != null)
                return;

            var trainer = FindConnectedTrainer();
            if (trainer != null)
            {
                _device = trainer;
                // Removing the handler before adding it keeps a device from being subscribed
                // twice.
                _device.ConnectedStateChanged -= OnConnectedStateChanged;
                _device.ConnectedStateChanged += OnConnectedStateChanged;

                _device.DeviceValueChanged -= OnDeviceValueChanged;
                _device.DeviceValueChanged += OnDeviceValueChanged;

                RefreshValue();
            }
        }

        void OnDeviceValueChanged(object? sender, DeviceValueChangedEventArgs e)
        {
            // An incline change triggers a refresh even though the tile shows only power or speed.
            if (e.ValueName == nameof(FitnessMachineHandler.TargetPower) ||
                e.ValueName == nameof(FitnessMachineHandler.TargetSpeed) ||
                e.ValueName == "TargetIncline" ||
                e.ValueName == nameof(FitnessMachineHandler.HasControl))
            {
                RefreshValue();
            }
        }

        void RefreshValue()
        {
            // Refreshes the shown value for the tile's measurement type on the default channel.
            UpdateValue(
                MeasurementIdentifier.Create(MeasurementChannel.Default, Model.MeasurementType));

            var handler = FindConnectedTrainerHandler();
            if (handler != null)
            {
                // HasControl is true once the control request succeeded.
                HasControl = handler.HasControl == FTMSControlState.Success;
            }
            else
            {
                HasControl = false;
            }
        }

        void DetachDevice()
        {
            // _device is cleared before the handlers are removed, so any event that arrives
            // meanwhile sees no device. The refresh afterwards still looks up any connected
            // trainer, so its value can come from a different machine.
            var device = _device;
            if (device == null)
                return;

            _device = null;

            device.ConnectedStateChanged -= OnConnectedStateChanged;
            device.DeviceValueChanged -= OnDeviceValueChanged;

            RefreshValue();
        }

        void OnConnectedStateChanged(object sender, EventArgs e)
        {
            var device = _device;
            if (device == null)
                return;

            // Ignores connection events from any device other than the attached one.
            if (!object.ReferenceEquals(device, sender))
                return;

            if (device.IsDisconnected || device.IsDisconnecting || device.IsDisposed)
                DetachDevice();
        }

        IDevice? FindConnectedTrainer()
        {
            return DefaultServiceLocator.Get<DeviceCentral>().FindConnectedFitnessMachine();
        }

        IFitnessMachineHandler? FindConnectedTrainerHandler()
        {
            return FindConnectedTrainer()?.GetServiceHandler<IFitnessMachineHandler>();
        }
    }
}
