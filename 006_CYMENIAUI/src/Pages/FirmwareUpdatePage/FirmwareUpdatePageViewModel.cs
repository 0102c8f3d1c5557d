/*
 * Walks the user through updating one connected analyzer's firmware over Bluetooth, with each step
 * run by an async loop that SetState starts and nobody awaits. The loops poll DeviceCentral on
 * YEILD_INTERVAL_MS delays and advance by calling SetState, so _currentState is the state shared
 * by every loop and by the cancel check. The flow finds one connected PeldeTix device, asks the
 * firmware service for an update, waits for Update Now, sends the device into DFU mode, and
 * rescans for it by serial. It then applies the update and reports through the IProgressCallback
 * methods.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.Common;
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
	/// <summary>
	/// Drives a one-way flow of states: FindPeldeTixDevice, FindUpdate, ConfirmUpdate,
	/// FindDFUDevice, Update, then Complete, Error or Cancel. Each background loop runs only while
	/// the state stays its own, so changing state is how a loop is stopped.
	/// </summary>
	public class FirmwareUpdatePageViewModel : PageViewModel<object>, IProgressCallback
	{
		/// <summary>
		/// Base polling delay that the loops use in multiples; one FindConnectedPeldeTixAsync pass
		/// waits 1555 + 3110 = 4665 ms.
		/// </summary>
		readonly int YEILD_INTERVAL_MS = 1555;
		/// <summary>
		/// Used only by the first search: 90 s at about 4.7 s per pass gives roughly twenty polls
		/// before giving up.
		/// </summary>
		readonly TimeSpan FIND_DEVICE_TIMEOUT = TimeSpan.FromMinutes(1.5);

		/// <summary>
		/// Created fresh on each return to FindPeldeTixDevice and cancelled on Cancel or Error; its
		/// token is the one passed to ApplyFirmwareUpdateAsync.
		/// </summary>
		CancellationTokenSource _cancelToken;

		FirmwareUpdateState _currentState = FirmwareUpdateState.Cancel;

		/// <summary>
		/// The device found in DFU mode; it is cleared when a flow restarts, is cancelled, fails or
		/// completes, and OnCheckIfCancelled reads it.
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


		public FirmwareUpdatePageViewModel() : base(null)
		{
			_currentState = FirmwareUpdateState.Cancel;
			BeginUpdateCommand = new BaseCommand(OnBeginUpdateCommand);
			ResetCommand = new BaseCommand(OnResetCommand);
			CancelCommand = new BaseCommand(OnCancelCommand);
		}

		public IBaseCommand BeginUpdateCommand { get; }

		public string UpdateTitle
		{
			get => _title;
			set => SetProperty(ref _title, value);
		}

		public string UpdateDescription
		{
			get => _description;
			set => SetProperty(ref _description, value);
		}

		public bool IsProgressVisible
		{
			get => _isProgressVisible;
			set => SetProperty(ref _isProgressVisible, value);
		} 

		public int ProgressValue
		{
			get => _progressValue;
			set => SetProperty(ref _progressValue, value);
		}  

		public bool IsActionVisible
		{
			get => _isActionVisible;
			set => SetProperty(ref _isActionVisible, value);
		}

		public string ActionText
		{
			get => _actionText;
			set => SetProperty(ref _actionText, value);
		}

		public IBaseCommand ActionCommand
		{
			get => _actionCommand; 
			set => SetProperty(ref _actionCommand, value);
		}

		public IBaseCommand CancelCommand { get; }

		public IBaseCommand ResetCommand { get; }

		public bool IsCancelVisible
		{
			get => _isCancelVisible;
			set => SetProperty(ref _isCancelVisible, value);
		}

		public void Reset()
		{
			SetState(FirmwareUpdateState.FindPeldeTixDevice);
		}

		public void Cancel()
		{
			SetState(FirmwareUpdateState.Cancel);
		}

		public IBluetoothDevice SelectedVO2Device { get; set; } = null;

		public FirmwareUpdateItemMetadata SelectedUpdate { get; set; } = null;

		public override void PageAppearing()
		{
			base.PageAppearing();
			// Restarts only from a finished state, so returning to the page mid-flow leaves the
			// running step alone.
			if (_currentState == FirmwareUpdateState.Cancel ||
			    _currentState == FirmwareUpdateState.Complete ||
			    _currentState == FirmwareUpdateState.Error)
			{
				Reset();
			}
		}

		public override void PageDisappearing()
		{
			base.PageDisappearing();
		}

		/// <summary>
		/// Shows the single action button with the given text and command; ClearAction hides it but
		/// leaves the last command assigned.
		/// </summary>
		void SetAction(string text, IBaseCommand action)
		{
			ActionText = text;
			IsActionVisible = true;
			ActionCommand = action;
		}

		void ClearAction()
		{
			ActionText = "";
			IsActionVisible = false;
		}

		void ClearText()
		{
			UpdateTitle = "";
			UpdateDescription = "";
		}

		void SetState(FirmwareUpdateState newState)
		{
			// Entering the current state again does nothing, so a repeated Reset can't start a
			// second search loop.
			if (_currentState == newState) return;

			_currentState = newState;

			switch (newState)
			{
				case FirmwareUpdateState.FindPeldeTixDevice:

					IsCancelVisible = false;
					IsProgressVisible = true;

					ClearAction();

					ThreadHelper.Forget(FindConnectedPeldeTixAsync());

					_dfuDevice = null;
					// Cancelling the previous token and creating a new one gives each flow its own
					// token for the later firmware apply.
					_cancelToken?.Cancel(false);
					_cancelToken = new CancellationTokenSource();
					break;

				case FirmwareUpdateState.FindUpdate:

					IsCancelVisible = true;
					IsProgressVisible = true;

					ClearAction();

					ThreadHelper.Forget(FindUpdateAsync());
					break;
				
				// FindUpdateAsync has already set the text and the Update Now action; its loop
				// ends now that the state has changed.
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
				
				case FirmwareUpdateState.Cancel:
					IsCancelVisible = false;
					IsProgressVisible = false;

					ClearAction();
					ClearText();

					UpdateTitle = "Update Cancelled";
					UpdateDescription =
						"Turn your analyzer off and on again, connect to it in the devices tab. Then Please try again.";

					_dfuDevice = null;
					_cancelToken?.Cancel(false);
					break;
				
				case FirmwareUpdateState.Error:

					IsCancelVisible = false;
					IsProgressVisible = false;

					ClearAction();
					
					UpdateTitle = "A Problem occurred during update and has not been applied.";
					// Keeps any detail already written, such as OnUpdateError's text, and fills in
					// the generic advice only when the description is empty.
					if (String.IsNullOrEmpty(UpdateDescription))
					{
						UpdateDescription =
							"Turn your analyzer off and on again, connect to it in the devices tab. Then Please try again.";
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
					UpdateDescription =
						"Your analyzer has been updated. Please turn it on again and connect to it in the devices tab.";

					_dfuDevice = null;
					break;
				// Only records the state; the apply call in FindDFUDeviceAsync then moves on to
				// Complete or Error.
				case FirmwareUpdateState.Update:

					break;
			}

		}
		async Task FindConnectedPeldeTixAsync()
		{
			var central = DefaultServiceLocator.Get<IBluetoothCentral>();
			var deviceCentral = DefaultServiceLocator.Get<DeviceCentral>();

			UpdateTitle = "(Step 1 of 6) Searching...";
			UpdateDescription =
				"Please ensure your PeldeTix Analyzer is connected in the Devices Tab and not currently in update mode.\n\nIf it is not found after 60secs please turn it off and on again and then connect to it in the devices tab before trying again. ";

			var start = DateTime.Now;
		  

			while (_currentState == FirmwareUpdateState.FindPeldeTixDevice)
			{
				// On timeout the message stays for 3110 ms, and then the device check below
				// chooses between FindUpdate and Cancel.
				if(DateTime.Now - start > FIND_DEVICE_TIMEOUT)
				{
					//cancel
					UpdateDescription = "No analyzers connected, please connect your device and try again.";
					await Task.Delay(YEILD_INTERVAL_MS * 2);
					break;
				}
				
				await Task.Delay(YEILD_INTERVAL_MS);

				// Only connected Bluetooth devices with a PeldeTix handler count; exactly one is
				// needed, and with several the user is told so and polling continues.
				var connected = deviceCentral.GetConnectedDevices().Where(x =>
					x is IBluetoothDevice && x.HasServiceHandler<IPeldeTixHandler>());

				if (connected.Count() == 1)
				{
					SelectedVO2Device = connected.FirstOrDefault() as IBluetoothDevice;
					break;
				}
				if (connected.Count() > 1)
				{
					UpdateDescription =
						"Multiple analyzers connected, please ensure only one is connected.";
				}
				await Task.Delay(YEILD_INTERVAL_MS * 2);
			}

			// Checks again that the device is still connected and has its handler before moving
			// on; otherwise the flow ends in Cancel.
			if (SelectedVO2Device != null && SelectedVO2Device.IsConnected &&
			    SelectedVO2Device.HasServiceHandler<IPeldeTixHandler>())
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
			if (SelectedVO2Device == null)
			{
				Cancel();
				return;
			}

			UpdateTitle = "(Step 2 of 6) Checking for update...";
			UpdateDescription = "Please don't turn off your device.";

			// Polls until the state changes; if no update is found the state stays FindUpdate, so
			// the up-to-date message shows and the check repeats each pass.
			while (_currentState == FirmwareUpdateState.FindUpdate)
			{
				await Task.Delay(YEILD_INTERVAL_MS);
				SelectedUpdate = await DefaultServiceLocator.Get<VO2FirmwareUpdateService>().FindAvailableUpdateForDeviceAsync(SelectedVO2Device);
				// The service call can take a while, and a cancel during it must not be
				// overwritten by the result handling below.
				if (_currentState != FirmwareUpdateState.FindUpdate) break;

				if (SelectedUpdate != null)
				{
					UpdateTitle = "(Step 3 of 6) Update Available";

					var info = SelectedVO2Device.Information;

					var currentVersion = $"Version: " + info?.ModelNumber + "\n";
					currentVersion += "Software: " + info?.SoftwareRevision + "\n";
					currentVersion += "Firmware: " + info?.FirmwareRevision + "\n";
					currentVersion += "Hardware: " + info?.HardwareRevision + "\n";

					var availableVersion = $"Version: {SelectedUpdate.UpdateVersion}\n";
					availableVersion += "Date: " + SelectedUpdate.ReleaseDate + "\n";
					availableVersion += "Details: " + SelectedUpdate.Details + "\n\n";
					
					// Version parts that are zero are left out of the available list.
					if (!SelectedUpdate.SoftwareVersion.IsZero)
						availableVersion += $"Software: {SelectedUpdate.SoftwareVersion}\n";
					if (!SelectedUpdate.FirmwareVersion.IsZero)
						availableVersion += $"Firmware: {SelectedUpdate.FirmwareVersion}\n";
					
					

					UpdateDescription = "Device Serial# " + info?.SerialNumber +
					                    "\n\nCurrent " + currentVersion +
					                    "\n\nAvailable " + availableVersion;
					
					SetAction("Update Now", BeginUpdateCommand);
					// The move to ConfirmUpdate ends this loop at its next condition check.
					SetState(FirmwareUpdateState.ConfirmUpdate);
				}
				else
				{
					UpdateTitle = "Your device has the latest available firmware installed.";
					UpdateDescription = "Version: " + (SelectedVO2Device.Information?.ModelNumber) + "\n" +
					                    "Serial Number: " + ((SelectedVO2Device.Information)?.SerialNumber);
					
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

		/// <summary>
		/// Update Now goes straight to the DFU search; the actual apply happens inside
		/// FindDFUDeviceAsync.
		/// </summary>
		void OnBeginUpdateCommand()
		{
			ClearText();
			ClearAction();

			SetState(FirmwareUpdateState.FindDFUDevice);
		}

		async Task FindDFUDeviceAsync()
		{
			var central = DefaultServiceLocator.Get<IBluetoothCentral>();
			var deviceCentral = DefaultServiceLocator.Get<DeviceCentral>();

			if (SelectedVO2Device == null || SelectedUpdate == null)
			{
				Cancel();
				return;
			}
			
			//keep hold of selected device serial number
			//when we go into update mode we don't know what the device dfu serial will be
			try
			{
				_dfuDevice = null;

				// Read before the device switches into DFU mode; the rescan below accepts only a
				// DFU device that reports this same serial.
				var deviceSerialNumber = SelectedVO2Device.Information.SerialNumber;
			
				UpdateTitle = "(Step 4 of 6) Starting Update...";
				UpdateDescription =
					"Please do not turn off your device. Consider replacing the device battery if you experience problems. Update will start shortly...\n";
			
			
				//write command to normal mode first
				var master = SelectedVO2Device.GetServiceHandler<IPeldeTixHandler>();
				if (master != null)
				{
					master.SendDFUModeCommand();
					//wait a bit
					await Task.Delay(YEILD_INTERVAL_MS*3);
				}

				using (var scanner = deviceCentral.CreateScanner("DFU Devices Scanner"))
				{
					// Scans only for the DFU device type; the scanner is disposed when the block
					// ends, whether a device was found or the state moved on.
					scanner.Start(new[] { DeviceType.PeldeTixDeviceFirmwareUpdate });

					//wait one cycle
					await Task.Delay(YEILD_INTERVAL_MS);

					//get device
					while (_currentState == FirmwareUpdateState.FindDFUDevice && _dfuDevice == null)
					{
						// Runs until a matching device is set or the state leaves FindDFUDevice,
						// for example through Cancel; each pass waits at least 1555 + 4665 ms.
						await Task.Delay(YEILD_INTERVAL_MS);

						var allDevices = deviceCentral
							.GetDevices()
							.Where(x => x is IBluetoothDevice && !x.IsDisposed)
							.Select(x => x as IBluetoothDevice);

						foreach (var device in allDevices)
						{
							if (device.IsDisposed ||
								device.Peripheral == null ||
								device.Peripheral.IsDisposed)
								continue;

							if (device.IsDisconnected)
							{
								// A disconnected device is connected only if its advertisement is
								// fresh and its display name contains vo2, in any case.
								if (!device.Peripheral.AdvertisedData.IsStale(DeviceConstants
									.StaleAdvertisementDataInterval))
								{
									if (device.DisplayName.ToLowerInvariant().Contains("vo2"))
									{
										device.Connect(true);

										await Task.Delay(YEILD_INTERVAL_MS);
									}
								}
							}

							if (device.IsConnected)
							{
								//spam until we're disconnected or services are cleared down below
								if (!device.HasServiceHandler<DeviceFirmwareUpdateHandler>())
								{
									// A connected device without the DFU handler is disconnected,
									// so only DFU-mode connections stay as candidates.
									device.Disconnect(true);
								}
								else if (device.Information.IsValid)
								{
									// Valid information with the saved serial selects this device
									// and stops walking the list.
									if (device.Information.SerialNumber == deviceSerialNumber)
									{
										_dfuDevice = device;
										break;
									}
								}
							}
						}

						//loop sleep
						await Task.Delay(YEILD_INTERVAL_MS*3);
					}
				}

				var handler = _dfuDevice?.GetServiceHandler<DeviceFirmwareUpdateHandler>();
				// The handler is null when the state changed before a match was found, and that
				// case ends in Cancel.
				if (handler == null)
				{
					Cancel();
					return;
				}

				//Now try to perform the update
				UpdateTitle = "(Step 5 of 6) Updating...";

				// Set after the step 5 title, because the Update case leaves the text unchanged.
				SetState(FirmwareUpdateState.Update);

				// This page is passed as the IProgressCallback, so progress, errors and the cancel
				// check arrive through the methods below.
				if (await handler.ApplyFirmwareUpdateAsync(SelectedUpdate, _cancelToken.Token, this))
				{
					SetState(FirmwareUpdateState.Complete);
				}
				else
				{
					// Disconnected before the Error state clears _dfuDevice.
					_dfuDevice?.Disconnect(true);

					SetState(FirmwareUpdateState.Error);
				}
			}
			catch (Exception e)
			{
				// Any exception from the steps above is logged here.
				Common.Diagnostics.Log.Error("Failed FindDFUDevice", e);
			}
		}

		public void OnUpdateProgress(string details, float progressPercentage)
		{
			// The percentage is floored and then cast to int, so 42.7 shows as Progress 42%.
			UpdateDescription =
				$"Please do not disconnect your device.\n\nProgress {(int)Math.Floor(progressPercentage)}%\n\n{details}";
		}

		public void OnUpdateError(string details)
		{
			// If Error follows, its handler keeps this text because the description is no longer
			// empty.
			UpdateDescription = "There was a problem during the update. Please try again.\n\n" + details;
		}

		public bool OnCheckIfCancelled()
		{
			// True once the DFU device is gone or disconnected, or the state is Cancel or Error;
			// Complete and the other states count as not cancelled.
			return _dfuDevice == null ||
			       !_dfuDevice.IsConnected ||
			       _currentState == FirmwareUpdateState.Cancel ||
			       _currentState == FirmwareUpdateState.Error;
		}
	}
}
