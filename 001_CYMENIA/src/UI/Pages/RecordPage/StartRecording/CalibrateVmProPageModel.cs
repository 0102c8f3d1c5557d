/*
 * Drives the VM Pro calibration screen. The configured venturi size is read once, at construction,
 * to pick the instruction texts. After that the code tracks a connected PeldeTix handler's
 * calibration state and breath state, and pushes updates into bound properties on the main thread.
 * A status refresh runs at construction, on the handler's StateChanged event and on any
 * VO2CalibrationEvent message; each refresh repeats the same device lookup and re-attaches the
 * handler events. The Next command hands control back to the parent StartRecordingPageModel
 * without waiting for it.
 */
using System;
using CYMENIA.Data;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Threading;
using CYMENIA.UI.Message;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;
using DeviceH = CYMENIA.IO.Devices;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
	/// <summary>
	/// Shows breath state and calibration progress of the connected PeldeTix device; Next or Skip
	/// moves the parent flow on in either case.
	/// </summary>
	public class CalibrateVmProPageModel : PageViewModel<object>
	{
		/// <summary>
		/// Owning flow; it is used only to move the flow on when NextCommand runs.
		/// </summary>
		StartRecordingPageModel _parentVM;

		#region BoundValues

		Color _inaleIndicatorColor;
		string _breathStateText;
		string _nextButtonText;
		bool _doShowCalibrationInstruction2;
		bool _isCalibrationComplete;

		string _calibrationPercentString;

		string ci1Resting = "Calibrate your VM Pro by breathing through it at rest. Calibration should take 2 minutes.";
		string ci1MediumLarge = "Calibrate your VM Pro by breathing through it as if you were jogging. Calibration should take 1 minute.";
		string _calibrationInstruction1 = "";

		/// <summary>
		/// Empty, so with the resting venturi UpdateUserPieceSize hides the second instruction.
		/// </summary>
		string ci2Resting = "";
		string ci2MediumLarge = "If at rest, you can cover half the bottom breathing port of your device with your thumb to help calibration along.";
		string _calibrationInstruction2 = "";
		#endregion

		public CalibrateVmProPageModel(StartRecordingPageModel parentVM) : base(null)
		{
			_parentVM = parentVM;
			// Initial label. It stays "Skip" if no PeldeTix handler is found, because
			// UpdateCalibrationStatus then returns before changing it.
			_nextButtonText = "Skip";

			NextCommand = new BaseCommand(OnNextCommand);

			UpdateUserPieceSize();
			UpdateCalibrationStatus();
			// Calling the handler directly with BreathState.None gives the indicator a colour and
			// text before any device event arrives.
			Vo2Handler_BreathStateChanged(this, BreathState.None);
			MessageHelper.Subscribe<VO2CalibrationEvent>(this, delegate 
			{ 
				UpdateCalibrationStatus();
			});
		}

		void UpdateUserPieceSize()
		{
			var configuration = ConfigurationManager.Current;
			// A null configuration compares unequal to Resting, so it falls back to the
			// medium/large texts.
			CalibrationInstruction1 = configuration?.VenturiSize == Common.Data.VO2VenturiSize.Resting ? ci1Resting : ci1MediumLarge;
			CalibrationInstruction2 = configuration?.VenturiSize == Common.Data.VO2VenturiSize.Resting ? ci2Resting : ci2MediumLarge;
			DoShowCalibrationInstruction2 = !string.IsNullOrEmpty(CalibrationInstruction2);
		}

		void UpdateCalibrationStatus()
		{
			//Monitor
			var deviceCentral = VO2Application.Current.DeviceCentral;
			if (deviceCentral == null)
				return;

			var peldeTixDevice = deviceCentral.FindConnectedDeviceWithServiceHandler<PeldeTixHandler>();
			if (peldeTixDevice == null)
				return;

			var vo2Handler = peldeTixDevice.GetServiceHandler<PeldeTixHandler>();
			if (vo2Handler == null)
				return;

			// Removing before adding keeps a single subscription on this handler, even though this
			// method runs again on every state change and calibration message.
			vo2Handler.StateChanged -= OnVO2StateChanged;
			vo2Handler.StateChanged += OnVO2StateChanged;
			vo2Handler.BreathStateChanged -= Vo2Handler_BreathStateChanged;
			vo2Handler.BreathStateChanged += Vo2Handler_BreathStateChanged;


			ThreadHelper.RunOnMainThread(() =>
			{
				// Any state other than Calibrating counts as complete, so a device that is not
				// calibrating shows Next even when IsCalibrated is false. Only an uncalibrated
				// device in Calibrating shows the progress text and "Skip Calibration".
				IsCalibrationComplete = vo2Handler.IsCalibrated || vo2Handler.State != PeldeTixDeviceState.Calibrating;
				if (IsCalibrationComplete)
				{
					NextButtonText = "Next";
					CalibrationPercentString = "";
					return;
				}

				NextButtonText = "Skip Calibration";
				CalibrationPercentString = vo2Handler.CalibrationInformation.GetSafeCalibrationProgressString();
			});
		}

		void Vo2Handler_BreathStateChanged(object sender, BreathState e)
		{
			ThreadHelper.RunOnMainThread(() =>
			{
				InaleIndicatorColor = BreathStateHelper.GetColor(e);
				BreathStateText = BreathStateHelper.ToUiString(e);
			});
		}

		void OnVO2StateChanged(object sender, PeldeTixDeviceState state)
		{
			UpdateCalibrationStatus();
		}

		public Color InaleIndicatorColor
		{
			get { return _inaleIndicatorColor; }
			set
			{
				// Each bound setter compares before calling SetProperty, so an unchanged value
				// raises no change notice.
				if (_inaleIndicatorColor != value)
				{
					SetProperty(ref _inaleIndicatorColor, value, nameof(InaleIndicatorColor));
				}
			}
		}
		public string BreathStateText
		{
			get { return _breathStateText; }
			set
			{
				if (_breathStateText != value)
				{
					SetProperty(ref _breathStateText, value, nameof(BreathStateText));
				}
			}
		}
		public string NextButtonText
		{
			get { return _nextButtonText; }
			set
			{
				if (_nextButtonText != value)
				{
					SetProperty(ref _nextButtonText, value, nameof(NextButtonText));
				}
			}
		}

		public string CalibrationInstruction1
		{
			get { return _calibrationInstruction1; }
			set
			{
				if (_calibrationInstruction1 != value)
				{
					SetProperty(ref _calibrationInstruction1, value, nameof(CalibrationInstruction1));
				}
			}
		}

		public string CalibrationInstruction2
		{
			get { return _calibrationInstruction2; }
			set
			{
				if (_calibrationInstruction2 != value)
				{
					SetProperty(ref _calibrationInstruction2, value, nameof(CalibrationInstruction2));
				}
			}
		}

		public bool DoShowCalibrationInstruction2
		{
			get { return _doShowCalibrationInstruction2; }
			set
			{
				if (_doShowCalibrationInstruction2 != value)
				{
					SetProperty(ref _doShowCalibrationInstruction2, value, nameof(DoShowCalibrationInstruction2));
				}
			}
		}

		public bool IsCalibrationComplete
		{
			get { return _isCalibrationComplete; }
			set
			{
				if (_isCalibrationComplete != value)
				{
					SetProperty(ref _isCalibrationComplete, value, nameof(IsCalibrationComplete));
				}
			}
		}

		public string CalibrationPercentString
		{
			get { return _calibrationPercentString; }
			set
			{
				if (_calibrationPercentString != value)
				{
					SetProperty(ref _calibrationPercentString, value, nameof(CalibrationPercentString));
				}
			}
		}

		public IBaseCommand NextCommand { get; }
		void OnNextCommand()
		{
			// The command returns at once; the returned task is passed to ThreadHelper.Forget and
			// not awaited.
			ThreadHelper.Forget(_parentVM.NextAsync());
		}
	}
}
