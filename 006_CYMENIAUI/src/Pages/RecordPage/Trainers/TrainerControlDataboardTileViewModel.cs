/*
 * Databoard tile that offers increase and decrease buttons for the trainer's target and shows
 * whether the app currently has control of the trainer. It follows one trainer device at a time:
 * it attaches when device central reports a connection, and detaches when that device disconnects,
 * is disconnecting or is disposed. Any attach, detach or relevant value change re-reads the
 * control state. Target changes go through ProtocolTrainerSyncService rather than directly to the
 * device.
 */
using System;
using System.Threading.Tasks;

using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data.DataBoards;
using CYMENIA.Data.Protocols;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;
using CYMENIA.UI.Controls.Databoard;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.RecordPage.Trainers
{
    internal class TrainerControlDataboardTileViewModel : DataboardTileViewModel
    {
        private IDevice _device;
        private bool _hasControl;

        public TrainerControlDataboardTileViewModel(DataboardTile databoardTile)
            : base(databoardTile, DataboardValueMode.None)
        {
            IncreaseTargetCommand = new AsyncCommand(OnIncreaseTargetAsync);
            DecreaseTargetCommand = new AsyncCommand(OnDecreaseTargetAsync);
            NoOpCommand = new BaseCommand(() => { });

            var deviceCentral = DefaultServiceLocator.Get<DeviceCentral>();
            // Connection changes arrive here even while no device is attached, which lets the tile
            // attach to a trainer that connects after it was created.
            deviceCentral.ConnectedDevicesChanged += OnConnectedDevicesChanged;

            AttachDevice();
        }

        public IBaseCommand IncreaseTargetCommand { get; }

        public IBaseCommand DecreaseTargetCommand { get; }

        public IBaseCommand NoOpCommand { get; }

        public bool HasControl { get => _hasControl; set => SetProperty(ref _hasControl, value); }

        private async Task OnIncreaseTargetAsync()
        {
            await ChangeTargetAsync(true);
        }

        private async Task OnDecreaseTargetAsync()
        {
            await ChangeTargetAsync(false);
        }

        private async Task ChangeTargetAsync(bool increase)
        {
            // A tap while an earlier change is still in flight is dropped rather than queued, so
            // each tap sends at most one increment. The busy scope is released when the using
            // block ends, even if the call throws.
            if (IsBusy)
            {
                return;
            }

            using (BeginBusy())
            {
                var trainerService = DefaultServiceLocator.Get<ProtocolTrainerSyncService>();
                await trainerService.IncrementTargetPowerAsync(increase).ConfigureAwait(false);
            }
        }

        private void OnConnectedDevicesChanged(object sender, System.EventArgs e)
        {
            // With no device attached, any connection change is a chance to attach; with one
            // attached, only a device that is going away triggers a detach.
            if (_device == null)
            {
                AttachDevice();
            }
            else if (_device.IsDisconnected || _device.IsDisconnecting || _device.IsDisposed)
            {
                DetachDevice();
            }
        }

        private void AttachDevice()
        {
            if (_device == null)
            {
                var monitor = FindConnectedTrainer();
                if (monitor != null)
                {
                    _device = monitor;
                    // Removing each handler before adding it keeps a device from receiving a
                    // second subscription if it is attached again.
                    _device.ConnectedStateChanged -= OnConnectedStateChanged;
                    _device.ConnectedStateChanged += OnConnectedStateChanged;
                    _device.DeviceValueChanged -= OnDeviceValueChanged;
                    _device.DeviceValueChanged += OnDeviceValueChanged;
                }
            }

            // Refresh runs even when no trainer was found, which sets HasControl to false.
            RefreshValue();
        }

        private void OnDeviceValueChanged(object sender, DeviceValueChangedEventArgs e)
        {
            // Only target and control-state value names cause a refresh; other device values, such
            // as live measurements, are ignored.
            if (e.ValueName == "TargetPower" || e.ValueName == "TargetSpeed" || e.ValueName == "TargetIncline" || e.ValueName == "HasControl")
            {
                RefreshValue();
            }
        }

        /// <summary>
        /// The state is read from whichever trainer is connected now, not from the stored device.
        /// HasControl is true only when the handler reports FTMSControlState.Success; any other
        /// state, or no handler, gives false.
        /// </summary>
        private void RefreshValue()
        {
            var handler = FindConnectedTrainerHandler();
            if (handler != null)
            {
                var state = handler.HasControl;
                HasControl = state == FTMSControlState.Success;
            }
            else
            {
                HasControl = false;
            }
        }

        private void DetachDevice()
        {
            var monitor = _device;
            if (monitor == null)
            {
                return;
            }

            // The field is cleared before unsubscribing, so a late event from the old device fails
            // the sender check in OnConnectedStateChanged.
            _device = null;
            monitor.ConnectedStateChanged -= OnConnectedStateChanged;
            monitor.DeviceValueChanged -= OnDeviceValueChanged;
            RefreshValue();
        }

        private void OnConnectedStateChanged(object sender, System.EventArgs e)
        {
            var monitor = _device;
            // Events from a device that is no longer the attached one are ignored, so a stale
            // device cannot detach its replacement.
            if (monitor == null || monitor != sender)
            {
                return;
            }

            if (monitor.IsDisconnected || monitor.IsDisconnecting || monitor.IsDisposed)
            {
                DetachDevice();
            }
        }

        private IDevice FindConnectedTrainer()
        {
            return DefaultServiceLocator.Get<DeviceCentral>().FindConnectedFitnessMachine();
        }

        private IFitnessMachineHandler FindConnectedTrainerHandler()
        {
            var trainer = FindConnectedTrainer();
            if (trainer == null)
            {
                return null;
            }

            return trainer.GetServiceHandler<IFitnessMachineHandler>();
        }
    }
}
