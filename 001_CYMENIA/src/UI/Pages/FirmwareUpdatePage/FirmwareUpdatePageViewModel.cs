/*
 * Runs the firmware update screen as a state machine. It finds the single connected device with a
 * PeldeTixHandler and asks the update service for newer firmware. After the user confirms, it
 * switches the device into DFU mode, finds it again by serial number, applies the update and
 * reports progress. SetState updates the bound texts and buttons for each state and starts that
 * state's async step. Each step polls only while _currentState still equals its own state, so any
 * state change, such as Cancel, ends the running loop. This class is also the IProgressCallback
 * handed to ApplyFirmwareUpdateAsync.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.IO;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.DFU;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Services.Firmware;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.FirmwareUpdatePage
{
    public class FirmwareUpdatePageViewModel : PageViewModel<object>, IProgressCallback
    {
        #region Data

        /// <summary>
        /// Starts as Cancel, so the first PageAppearing sees a finished state and starts a device
        /// search.
        /// </summary>
        FirmwareUpdateState _currentState = FirmwareUpdateState.Cancel;
        /// <summary>
        /// Created when a new device search starts, and cancelled by Cancel, Error and the next
        /// search. Its token is the one passed to the firmware transfer.
        /// </summary>
        CancellationTokenSource _cancelToken;

        /// <summary>
        /// The device found in DFU mode. Cancel, Error and Complete clear it, which also makes
        /// OnCheckIfCancelled return true.
        /// </summary>
        IBluetoothDevice _dfuDevice;

        string _title;
        string _description;

        bool _isProgressVisible;
        int _progressValue;

        bool _isActionVisible;
        string _actionText;
        IBaseCommand _actionCommand;

        bool _isCancelVisible;

        #endregion
        #region Constructor

        public FirmwareUpdatePageViewModel()
            : base(null)
        {
            _currentState = FirmwareUpdateState.Cancel;

            BeginUpdateCommand = new BaseCommand(OnBeginUpdateCommand);
            ResetCommand = new BaseCommand(OnResetCommand);
            CancelCommand = new BaseCommand(OnCancelCommand);
        }

        #endregion
        #region Properties

        public IBaseCommand BeginUpdateCommand { get; }

        public string UpdateTitle
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value);
            }
        }
        public string UpdateDescription
        {
            get
            {
                return _description;
            }
            set
            {
                SetProperty(ref _description, value);
            }
        }
        public bool IsProgressVisible
        {
            get
            {
                return _isProgressVisible;
            }
            set
            {
                SetProperty(ref _isProgressVisible, value);
            }
        }

        public int ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                SetProperty(ref _progressValue, value);
            }
        }
        public bool IsActionVisible
        {
            get
            {
                return _isActionVisible;
            }
            set
            {
                SetProperty(ref _isActionVisible, value);
            }
        }
        public string ActionText
        {
            get
            {
                return _actionText;
            }
            set
            {
                SetProperty(ref _actionText, value);
            }
        }
        public IBaseCommand ActionCommand
        {
            get
            {
                return _actionCommand;
            }
            set
            {
                SetProperty(ref _actionCommand, value);
            }
        }

        public IBaseCommand CancelCommand { get; }
        public IBaseCommand ResetCommand { get; }

        public bool IsCancelVisible
        {
            get
            {
                return _isCancelVisible;
            }
            set
            {
                SetProperty(ref _isCancelVisible, value);
            }
        }


        public void Reset()
        {
            SetState(FirmwareUpdateState.FindPeldeTixDevice);
        }
        public void Cancel()
        {
            SetState(FirmwareUpdateState.Cancel);
        }

        public IBluetoothDevice SelectedVO2Device { get; set; }
        public FirmwareUpdateItemMetadata SelectedUpdate { get; set; }

        #endregion
        #region Overrides
        public override void PageAppearing()
        {
            base.PageAppearing();

            // Only a finished or not-yet-started flow restarts. A page that reappears while a step
            // is running leaves that step alone.
            if (_currentState == FirmwareUpdateState.Cancel || _currentState == FirmwareUpdateState.Complete ||_currentState == FirmwareUpdateState.Error)
            {
                Reset();
            }
        }
        public override void PageDisappearing()
        {
            base.PageDisappearing();
        }

        #endregion
        #region Private Members
        /// <summary>
        /// Shows the action button with the given text and command. ClearAction hides the button
        /// but keeps the last command.
        /// </summary>
        private void SetAction(string text, IBaseCommand action)
        {
            ActionText = text;
            IsActionVisible = true;
            ActionCommand = action;
        }
        private void ClearAction()
        {
            ActionText = "";
            IsActionVisible = false;
        }
        private void ClearText()
        {
            UpdateTitle = "";
            UpdateDescription = "";
        }

        private void SetState(FirmwareUpdateState newState)
        {
            // Setting the current state again does nothing, so no second worker starts; a Reset
            // during a running search is ignored this way.
            if (_currentState == newState)
            {
                return;
            }
            _currentState = newState;

            switch (newState)
            {
                case FirmwareUpdateState.FindPeldeTixDevice:
                    IsCancelVisible = false;
                    IsProgressVisible = true;
                    ClearAction();

                    ThreadHelper.Forget(FindConnectedPeldeTixAsync());

                    _dfuDevice = null;
                    // The previous token is cancelled and a fresh one made for this run. The
                    // search started above reads only _currentState, never the token.
                    _cancelToken?.Cancel(false);
                    _cancelToken = new CancellationTokenSource();
                    break;

                case FirmwareUpdateState.FindUpdate:
                    IsCancelVisible = true;
                    IsProgressVisible = true;
                    ClearAction();

                    ThreadHelper.Forget(FindUpdateAsync());
                    break;

                // The action button set by FindUpdateAsync just before this state change stays
                // visible, because this case does not clear it.
                case FirmwareUpdateState.ConfirmUpdate:
                    IsProgressVisible = false;
                    IsCancelVisible = true;
                    break;

                case FirmwareUpdateState.FindDFUDevice:
                    IsCancelVisible = true;
                    IsProgressVisible = true;
                    ClearText();
                    ClearAction();
                    ThreadHelper.Forget(FindDFUDeviceAsync());
                    break;

                // The texts and progress bar left by FindDFUDeviceAsync stay as they are; progress
                // text arrives through OnUpdateProgress.
                case FirmwareUpdateState.Update:
                    //no-op
                    break;

                case FirmwareUpdateState.Cancel:
                    IsCancelVisible = false;
                    IsProgressVisible = false;
                    ClearAction();
                    ClearText();
                    UpdateTitle = "Update Cancelled";
                    UpdateDescription = "Turn your VM Pro off and on again, connect to it in the devices tab. Then Please try again.";

                    _dfuDevice = null;
                    _cancelToken?.Cancel(false);
                    break;

                case FirmwareUpdateState.Error:
                    IsCancelVisible = false;
                    IsProgressVisible = false;
                    ClearAction();

                    UpdateTitle = "A Problem occurred during update and has not been applied.";

                    // A message already written by OnUpdateError is kept; the generic text is used
                    // only when the description is empty.
                    if (string.IsNullOrEmpty(UpdateDescription))
                    {
                        UpdateDescription = "Turn your device off and on again, connect to it in the devices tab. Then Please try again.";
                    }

                    _dfuDevice = null;
                    _cancelToken?.Cancel(false);
                    break;

                case FirmwareUpdateState.Complete:
                    IsCancelVisible = false;
                    IsProgressVisible = false;
                    ClearAction();
                    ClearText();
                    UpdateTitle = "Update Complete";
                    UpdateDescription = "Your VM Pro has been updated. Please turn it on again and connect to it in the devices tab.";

                    // The token is not cancelled here, because Complete is only set after the
                    // transfer has returned success.
                    _dfuDevice = null;
                    break;
            }
        } 

        private async Task FindConnectedPeldeTixAsync()
        {
            IBluetoothCentral central = DefaultServiceLocator.Get<IBluetoothCentral>();
            DeviceCentral deviceCentral = DefaultServiceLocator.Get<DeviceCentral>();

            UpdateTitle = "(Step 1 of 6) Searching...";
            UpdateDescription = "Please ensure your VM Pro device is connected in the Devices Tab and not currently in update mode.\n\n" +
            "If it is not found after 60secs please turn it off and on again and then connect to it in the devices tab before trying again. ";

            // The timeout uses DateTime.Now. With the waits below, a pass takes at least 1555 +
            // 3110 = 4665 ms, so the 90-second limit allows about 19 passes.
            DateTime start = DateTime.Now;

            while (_currentState == FirmwareUpdateState.FindPeldeTixDevice)
            {
                // On timeout the message stays up for two intervals, then the loop exits. With no
                // device chosen, Cancel replaces the message with the cancelled text.
                if (DateTime.Now - start > FIND_DEVICE_TIMEOUT)
                {
                    UpdateDescription = "No VM Pro devices connected, please connect your device and try again.";
                    await Task.Delay(YEILD_INTERVAL_MS * 2);
                    break;
                }

                await Task.Delay(YEILD_INTERVAL_MS);

                //check multiple devices
                var options = deviceCentral.GetConnectedDevices().Where(x => x is IBluetoothDevice && x.HasServiceHandler<PeldeTixHandler>());

                // Exactly one match is chosen. With several matches, the user is asked to leave
                // only one connected and polling continues; with none, polling simply continues.
                if (options.Count() == 1)
                {
                    SelectedVO2Device = options.FirstOrDefault() as IBluetoothDevice;
                    break;
                }
                else if (options.Count() > 1)
                {
                    UpdateDescription = "Multiple VM Pro devices connected, please ensure only one is connected.";
                }
                await Task.Delay(YEILD_INTERVAL_MS * 2);
            }

            // The loop can end on a match, a timeout or a state change, so the device is checked
            // again before moving on.
            if (SelectedVO2Device != null &&
                SelectedVO2Device.IsConnected &&
                SelectedVO2Device.HasServiceHandler<PeldeTixHandler>())
            {
                SetState(FirmwareUpdateState.FindUpdate);
            }
            else
            {
                Cancel();
            }
        }
        async Task FindUpdateAsync()
        {
            // There is nothing to check without a chosen device, so the flow goes straight to
            // Cancel.
            if (SelectedVO2Device == null)
            {
                Cancel();
                return;
            }

            VO2FirmwareUpdateService updateService = DefaultServiceLocator.Get<VO2FirmwareUpdateService>();


            UpdateTitle = "(Step 2 of 6) Checking for update...";
            UpdateDescription = "Please don't turn off your device.";

            while (_currentState == FirmwareUpdateState.FindUpdate)
            {
                await Task.Delay(YEILD_INTERVAL_MS);

                SelectedUpdate = await updateService.FindAvailableUpdateForDeviceAsync(SelectedVO2Device);
                // The state is checked again after the service call, because the user may have
                // cancelled while it ran. Without this, a late result could move a cancelled flow
                // forward.
                if (_currentState != FirmwareUpdateState.FindUpdate) break;

                if (SelectedUpdate != null)
                {
                    UpdateTitle = "(Step 3 of 6) Update Available";

                    string info = "Device Serial Number: " + SelectedVO2Device.Information?.SerialNumber + "\n" +
                    "Version: " + SelectedVO2Device.Information?.ModelNumber + "\n";

                    string next = string.Format(
                        "Version: {0}\nDate: {1}\nDetails: {2}",
                        SelectedUpdate.UpdateVersion, SelectedUpdate.ReleaseDate, SelectedUpdate.Details);

                    UpdateDescription = "Current " + info + "\n\nAvailable " + next;

                    // The action is set before the state change, because the ConfirmUpdate case
                    // keeps the action and the new state ends this loop.
                    SetAction("Update Now", BeginUpdateCommand);

                    SetState(FirmwareUpdateState.ConfirmUpdate);
                }
                else
                {
                    // With no update, the state stays FindUpdate. The loop keeps asking the
                    // service on every pass and will still offer an update that appears later.
                    UpdateTitle = "Your device has the latest available firmware installed.";
                    UpdateDescription = "Version: " + SelectedVO2Device.Information?.ModelNumber + "\n" + "Serial Number: " + SelectedVO2Device.Information?.SerialNumber;
                    IsCancelVisible = false;
                    IsProgressVisible = false;
                    ClearAction();
                }

                await Task.Delay(YEILD_INTERVAL_MS);
            }
        }
        private void OnResetCommand()
        {
            Reset();
        }
        private void OnCancelCommand()
        {
            Cancel();
        }
        private void OnBeginUpdateCommand()
        {
            ClearText();
            ClearAction();
            SetState(FirmwareUpdateState.FindDFUDevice);
        }

        async Task FindDFUDeviceAsync()
        {
            if (SelectedVO2Device == null || SelectedUpdate == null)
            {
                Cancel();
                return;
            }

            DefaultServiceLocator.Get<IBluetoothCentral>();
            DeviceCentral deviceCentral = DefaultServiceLocator.Get<DeviceCentral>();

            _dfuDevice = null;

            // The unit reached in DFU mode is matched back to the chosen device by this serial
            // number.
            string deviceSerialNumber = SelectedVO2Device.Information.SerialNumber;


            UpdateTitle = "(Step 4 of 6) Starting Update...";
            UpdateDescription = "Please do not turn off your device. Consider replacing the device battery if you experience problems. Update will start shortly...\n";

            //send DFU Command to our VO2 before scanning
            PeldeTixHandler vo2Handler = SelectedVO2Device.GetServiceHandler<PeldeTixHandler>();
            // Without a PeldeTixHandler, no DFU command is sent and scanning starts at once.
            if (vo2Handler != null)
            {
                vo2Handler.SendDFUModeCommand();
                await Task.Delay(YEILD_INTERVAL_MS * 3);
            }

            // The scanner looks only for DFU targets. It is disposed when the search loop ends,
            // whatever the outcome.
            using (DeviceScanner scanner = deviceCentral.CreateScanner("DFU Devices Scanner"))
            {
                scanner.Start(new DeviceType[] { DeviceType.DFUTarget });

                await Task.Delay(YEILD_INTERVAL_MS);

                while (_currentState == FirmwareUpdateState.FindDFUDevice && _dfuDevice == null)
                {
                    await Task.Delay(YEILD_INTERVAL_MS);

                    var devices = deviceCentral.GetDevices().Where(x => x is IBluetoothDevice && !x.IsDisposed).Select(x => x as IBluetoothDevice);

                    foreach (IBluetoothDevice device in devices)
                    {
                        if (device.IsDisposed)
                        {
                            continue;
                        }

                        // Disconnected devices with recent advertisement data and "vo2" anywhere
                        // in the name, in any letter case, are connected so the checks below can
                        // see their handlers and information.
                        if (device.IsDisconnected 
                            && !device.Peripheral.AdvertisedData.IsStale(DeviceConstants.StaleAdvertisementDataInterval) 
                            && device.DisplayName.ToLowerInvariant().Contains("vo2"))
                        {
                            device.Connect(true);
                            await Task.Delay(YEILD_INTERVAL_MS);
                        }

                        // A device is accepted only when it is connected, has a
                        // DeviceFirmwareUpdateHandler, has valid information and reports the same
                        // serial number as the chosen unit.
                        if (device.IsConnected &&
                            device.HasServiceHandler<DeviceFirmwareUpdateHandler>() &&
                            device.Information.IsValid &&
                            device.Information.SerialNumber == deviceSerialNumber)
                        {
                            _dfuDevice = device;
                            break;

                        }
                    }
                    await Task.Delay(YEILD_INTERVAL_MS * 3);
                }
            }

            DeviceFirmwareUpdateHandler updateHandler = _dfuDevice?.GetServiceHandler<DeviceFirmwareUpdateHandler>();

            // Null when the loop ended without a match, for example after the user cancelled. In
            // that case Cancel is ignored if the state is already Cancel.
            if (updateHandler == null)
            {
                Cancel();
                return;
            }

            UpdateTitle = "(Step 5 of 6) Updating...";

            // The Update state starts no worker; the result of the transfer below decides the next
            // state.
            SetState(FirmwareUpdateState.Update);
         
            // This object is the IProgressCallback for the transfer; its three callback methods
            // follow this one.
            bool success = await updateHandler.ApplyFirmwareUpdateAsync(SelectedUpdate, _cancelToken.Token, this);

            if (success)
            {
                SetState(FirmwareUpdateState.Complete);
            }
            else
            {
                IBluetoothDevice failedDevice = _dfuDevice;
                SetState(FirmwareUpdateState.Error);
                // Error sets _dfuDevice to null. The reference taken before it is used here, and a
                // cancel may already have cleared it.
                failedDevice?.Disconnect(true);
            }
        }

        public void OnUpdateProgress(string details, float progressPercentage)
        {
            // Progress is rounded down, so 42.9 shows as "Progress 42%".
            UpdateDescription =
                    "Please do not disconnect your device.\n\n" +
                    "Progress " + (int)Math.Floor(progressPercentage) + "%" + "\n\n" +
                    details;
        }
        public void OnUpdateError(string details)
        {
            // This text survives the Error state, which only fills in a description when none is
            // set.
            UpdateDescription =
                "There was a problem during the update. Please try again.\n\n"+details;
        }
        public bool OnCheckIfCancelled()
        {
            // True once the DFU device is gone or disconnected, or the flow is in Cancel or Error.
            // Cancel and Error also clear _dfuDevice, so either check alone would catch those
            // states.
            return _dfuDevice == null || ! _dfuDevice.IsConnected || _currentState == FirmwareUpdateState.Cancel || _currentState == FirmwareUpdateState.Error;
        }

        #endregion



        /// <summary>
        /// Base polling delay in milliseconds; the loops wait one to three times this value between
        /// checks.
        /// </summary>
        readonly int YEILD_INTERVAL_MS = 1555;
        readonly TimeSpan FIND_DEVICE_TIMEOUT = TimeSpan.FromMinutes(1.5);
    }
}
