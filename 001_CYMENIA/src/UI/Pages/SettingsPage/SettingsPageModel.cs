/*
 * View model for the settings page that mirrors device and app configuration values. Every
 * property setter that changes a value starts a fire-and-forget Save. Save writes all values to
 * ConfigurationManager.Current, persists them, and then sends new PeldeTixSettings to each
 * connected device that has a PeldeTixHandler. Refresh loads the values back from the
 * configuration and sets isLoadingData so those assignments do not trigger saves. Commands push
 * sub-pages, and session events keep IsSessionActive up to date; the constructor subscribes to
 * those events and OnDispose removes the subscriptions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Microsoft.AppCenter.Analytics;
using CYMENIA.IO;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.Protocols;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using ColorConverter = Xamarin.Forms.ColorConverter;

namespace CYMENIA.UI.Pages.SettingsPage
{
    public class SettingsPageModel : PageViewModel<object>
    {
        /// <summary>
        /// True only while Refresh runs, and reset in its finally block; Save returns at once while
        /// it is set.
        /// </summary>
        private bool isLoadingData;
        private VO2VenturiSize _venturiSize;
        private VO2MaskSize _maskSize;
        private VO2VolumeCorrectionMode _volumeCorrectionMode;

        private DeviceErrorLevel _showDeviceErrors;
        private VO2AutoRecalibrationMode _autoRecalibMode;
        private VO2IdleTimeoutModes _idleTimeoutMode;
        private AutoPauseSessionModes _autoPauseSessionMode;
        private ProtocolStepChangedNotificationMode _protocolNotificationMode;
        private MeasurementUnit _speedMeasurementUnit;
        private DataSyncMode _dataSyncMode;
        /// <summary>
        /// Passes null to the base because the page has no model object.
        /// </summary>
        public SettingsPageModel()
            : base(null)
        {
            Title = "Settings";

            UpdateFirmwareCommand = new AsyncCommand(BeginUpdateFirmwareAsync);
            ShowLoginCommand = new AsyncCommand(BeginLoginCommandAsync);
            ShowDebugCommand = new AsyncCommand(BeginDebugCommandAsync);
            ShowDataBackupCommand = new AsyncCommand(BeginDataBackupCommandAsync);
            ShowAppDataBackupCommand = new AsyncCommand(BeginAppDataBackupCommandAsync);
            ShowPrivacyPolicyCommand = new AsyncCommand(OnShowPrivacyPolicyCommandAsync);
            CloudSettings = new CloudSettingsViewModel();

            // These subscriptions keep this instance reachable from the session manager until
            // OnDispose removes them.
            VO2Application.Current.SessionManager.SessionChanged += OnSessionChanged;
            if (VO2Application.Current.SessionManager.CurrentSession != null)
                VO2Application.Current.SessionManager.CurrentSession.StateChanged += OnSessionStateChanged;
        }

        public CloudSettingsViewModel CloudSettings { get; }
        /// <summary>
        /// False if the application, the session manager or the current session is null, or if the
        /// session state is Nonexistent.
        /// </summary>
        public bool IsSessionActive { get { return VO2Application.Current != null && VO2Application.Current.SessionManager != null && VO2Application.Current.SessionManager.CurrentSession != null && VO2Application.Current.SessionManager.CurrentSession.State != SessionState.Nonexistent; } }
        /// <summary>
        /// Fixed values: the firmware section is shown, and the cloud and debug sections are
        /// hidden.
        /// </summary>
        public bool ShowFirmwareSettings { get { return true; } }
        public bool ShowCloudSettings { get { return false; } }
        public bool ShowDebugSettings { get { return false; } }

        public IBaseCommand ShowDebugCommand { get; }
        public IBaseCommand ShowDataBackupCommand { get; }
        public IBaseCommand ShowAppDataBackupCommand { get; }
        public IBaseCommand ShowLoginCommand { get; }
        public IBaseCommand ShowPrivacyPolicyCommand { get; }
        public IBaseCommand UpdateFirmwareCommand { get; }

        public VO2VenturiSize VenturiSize
        {
            get { return _venturiSize; }
            set
            {
                // Same pattern in every setter below: Save starts only when SetProperty reports a
                // change, and its task goes to ThreadHelper.Forget, so the setter returns before
                // the configuration is saved.
                if (SetProperty(ref _venturiSize, value))
                    ThreadHelper.Forget(Save());
            }
        }

        public VO2MaskSize MaskSize
        {
            get { return _maskSize; }
            set
            {
                if (SetProperty(ref _maskSize, value))
                    ThreadHelper.Forget(Save());
            }
        }

        public VO2VolumeCorrectionMode VolumeCorrectionMode
        {
            get { return _volumeCorrectionMode; }
            set
            {
                if (SetProperty(ref _volumeCorrectionMode, value))
                    ThreadHelper.Forget(Save());
            }
        }

        public DeviceErrorLevel ShowDeviceErrorLevel
        {
            get { return _showDeviceErrors; }
            set
            {
                if (SetProperty(ref _showDeviceErrors, value))
                    ThreadHelper.Forget(Save());
            }
        }

        public VO2AutoRecalibrationMode AutoRecalibMode
        {
            get { return _autoRecalibMode; }
            set
            {
                if (SetProperty(ref _autoRecalibMode, value))
                    ThreadHelper.Forget(Save());
            }
        }

        public VO2IdleTimeoutModes IdleTimeoutMode
        {
            get { return _idleTimeoutMode; }
            set
            {
                if (SetProperty(ref _idleTimeoutMode, value))
                    ThreadHelper.Forget(Save());
            }
        }

        public AutoPauseSessionModes AutoPauseSessionMode
        {
            get { return _autoPauseSessionMode; }
            set
            {
                if (SetProperty(ref _autoPauseSessionMode, value))
                    ThreadHelper.Forget(Save());
            }
        }

        public ProtocolStepChangedNotificationMode ProtocolStepChangedNotificationMode
        {
            get { return _protocolNotificationMode; }
            set
            {
                if (SetProperty(ref _protocolNotificationMode, value))
                    ThreadHelper.Forget(Save());
            }
        }

        public MeasurementUnit SpeedMeasurementUnit
        {
            get { return _speedMeasurementUnit; }
            set
            {
                if (SetProperty(ref _speedMeasurementUnit, value))
                    ThreadHelper.Forget(Save());
            }
        }

        public DataSyncMode DataSyncMode
        {
            get { return _dataSyncMode; }
            set
            {
                if (SetProperty(ref _dataSyncMode, value))
                    ThreadHelper.Forget(Save());
            }
        }

        /// <summary>
        /// Each assignment goes through a property setter and so calls Save, which returns
        /// immediately because isLoadingData is true. If Current is null, the properties keep their
        /// previous values.
        /// </summary>
        public void Refresh()
        {
            isLoadingData = true;
            try
            {
                var config = ConfigurationManager.Current;
                if (config != null)
                {
                    ShowDeviceErrorLevel = config.ShowDeviceErrorLevel;
                    VolumeCorrectionMode = config.VolumeCorrectionMode;
                    VenturiSize = config.VenturiSize;
                    MaskSize = config.MaskSize;
                    AutoRecalibMode = config.AutoRecalibrationMode;
                    IdleTimeoutMode = config.IdleTimeoutMode;
                    AutoPauseSessionMode = config.AutoPauseSessionMode;
                    ProtocolStepChangedNotificationMode = config.ProtocolStepChangedNotificationMode;
                    // If no display unit is stored for RunSpeed, the default RunSpeed unit is
                    // used.
                    SpeedMeasurementUnit = config.GetDisplayMeasurementUnitOrDefault(MeasurementType.RunSpeed, CYMENIA.Common.Data.TypeExtensions.MeasurementTypeUnits.DefaultUnits(MeasurementType.RunSpeed));
                    DataSyncMode = config.DataSyncMode;
                }
            }
            finally
            {
                isLoadingData = false;
            }
        }

        // triggered by changing any of the settings values
        private async Task Save()
        {
            // don't trigger a save when we're loading the settings
            if (isLoadingData)
                return;

            var deviceCentral = VO2Application.Current?.DeviceCentral;

            var config = ConfigurationManager.Current;
            if (config != null)
            {
                // Every setting is written back, not only the one that changed.
                config.ShowDeviceErrorLevel = ShowDeviceErrorLevel;
                config.VolumeCorrectionMode = VolumeCorrectionMode;
                config.VenturiSize = VenturiSize;
                config.MaskSize = MaskSize;
                config.AutoRecalibrationMode = AutoRecalibMode;
                config.IdleTimeoutMode = IdleTimeoutMode;
                config.AutoPauseSessionMode = AutoPauseSessionMode;
                config.ProtocolStepChangedNotificationMode = ProtocolStepChangedNotificationMode;
                config.DataSyncMode = DataSyncMode;
                // One speed unit applies to three measurement types: RunSpeed, RunSpeedGrade and
                // GradeSpeed.
                config.SetDisplayMeasurementUnit(MeasurementType.RunSpeed, SpeedMeasurementUnit);
                config.SetDisplayMeasurementUnit(MeasurementType.RunSpeedGrade, SpeedMeasurementUnit);
                config.SetDisplayMeasurementUnit(MeasurementType.GradeSpeed, SpeedMeasurementUnit);

                // The configuration is persisted before any device is updated, and devices are
                // updated only when a configuration exists.
                await ConfigurationManager.SaveAsync();

                foreach (var device in deviceCentral.GetConnectedDevices())
                {
                    // Only devices with a PeldeTixHandler receive the settings. Each one gets a
                    // fresh PeldeTixSettings instance.
                    if (device.HasServiceHandler<PeldeTixHandler>())
                        device.SetSettings(new PeldeTixSettings());
                }
            }
        }

        /// <summary>
        /// Public so RootPage can call it right after switching to the settings tab.
        /// </summary>
        public async Task BeginUpdateFirmwareAsync()
        {
            await Navigation.PushAsync(new FirmwareUpdatePage.FirmwareUpdatePage());
        }

        public async Task BeginLoginCommandAsync()
        {
            await Navigation.PushAsync(new CloudSetupPage(true));
        }

        public async Task BeginDebugCommandAsync()
        {
            await Navigation.PushAsync(new DebugPage());
        }

        /// <summary>
        /// The two backup commands differ only in the bool passed to DataBackupViewModel: true
        /// here, false below.
        /// </summary>
        public async Task BeginDataBackupCommandAsync()
        {
            await Navigation.PushAsync(new DataBackupPage(new DataBackupViewModel(true)));
        }

        public async Task BeginAppDataBackupCommandAsync()
        {
            await Navigation.PushAsync(new DataBackupPage(new DataBackupViewModel(false)));
        }

        public async Task OnShowPrivacyPolicyCommandAsync()
        {

            // TryOpenAsync reports whether the URI could be opened; that result is ignored.
            await Launcher.TryOpenAsync(new Uri("http://sensorvendor.example/privacy-policy"));
        }

        /// <summary>
        /// Moves the StateChanged subscription from the old session to the new one, so only the
        /// current session's state changes reach this view model.
        /// </summary>
        private void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            if (e.OldSession != null)
            {
                e.OldSession.StateChanged -= OnSessionStateChanged;
            }

            if (e.NewSession != null)
            {
                // Removing before adding keeps the handler attached once: for example, if the
                // session subscribed in the constructor arrives here as NewSession, it still fires
                // OnSessionStateChanged a single time.
                e.NewSession.StateChanged -= OnSessionStateChanged;
                e.NewSession.StateChanged += OnSessionStateChanged;
            }

            // Raised on every session change, including a change to no session, so bindings
            // re-read IsSessionActive.
            RaisePropertyChanged(nameof(IsSessionActive));
        }

        private void OnSessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            // Any state change may cross the Nonexistent boundary, so the property is raised
            // without checking the new state.
            RaisePropertyChanged(nameof(IsSessionActive));
        }

        protected override void OnDispose(bool disposing)
        {
            // Only the session that is current at dispose time is detached here; earlier sessions
            // were already detached in OnSessionChanged.
            if (VO2Application.Current.SessionManager.CurrentSession != null)
                VO2Application.Current.SessionManager.CurrentSession.StateChanged -= OnSessionStateChanged;

            VO2Application.Current.SessionManager.SessionChanged -= OnSessionChanged;

            base.OnDispose(disposing);
        }
    }
}
