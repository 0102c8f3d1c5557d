using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CYMENIA;
using CYMENIA.Analytics;
using CYMENIA.Cloud;
using CYMENIA.Common.Data.Units;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.Model;
using CYMENIA.Common.Data;
using CYMENIA.IO;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Services.Memfault;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.CloudSetupPage;
using CYMENIA.UI.Pages.FirmwareUpdatePage;
using CYMENIA.UI.Pages.MigrateDataPage;
using CYMENIA.UI.Pages.SettingsPage.Debug;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Essentials;
using CYMENIA.Data.DataAccess.Sync;
using TypeExtensions = CYMENIA.Common.Data.TypeExtensions;

namespace CYMENIA.UI.Pages.SettingsPage
{
    public class SettingsPageModel : PageViewModel<object>
    {
        bool isLoadingData;
        bool isUploadingToMemfault;

        public SettingsPageModel() : base(null)
        {
            Title = "Settings";

            UpdateFirmwareCommand = new AsyncCommand(BeginUpdateFirmwareAsync);
            ShowLoginCommand = new AsyncCommand(BeginLoginCommandAsync);
            ShowDebugCommand = new AsyncCommand(BeginDebugCommandAsync);
            ShowDataBackupCommand = new AsyncCommand(BeginDataBackupCommandAsync);
            ShowAppDataBackupCommand = new AsyncCommand(BeginAppDataBackupCommandAsync);
            CopyDataToCloudCommand = new AsyncCommand(BeginCopyDataToCloudCommandAsync);
            ShowPrivacyPolicyCommand = new AsyncCommand(OnShowPrivacyPolicyCommandAsync);
            DeleteAccountCommand = new AsyncCommand(OnDeleteAccountCommandAsync);

            CloudSettings = new CloudSettingsViewModel();

            AnalyticsSetting = new PickerViewModel();
            VenturiSizeSetting = new PickerViewModel();
            MaskSizeSetting = new PickerViewModel();
            DeviceErrorLevelSetting = new PickerViewModel();
            IdleTimeoutSetting = new PickerViewModel();
            AutoPauseSetting = new PickerViewModel();
            ProtocolNotificationSetting = new PickerViewModel();
            SpeedMeasurementSetting = new PickerViewModel();
            SmoothLiveDataSetting = new PickerViewModel();
            ReportingModeSetting = new PickerViewModel();
            DataSyncSetting = new PickerViewModel();

            // picker setup
            SetupAnalyticsPicker();
            SetupVenturiPicker();
            SetupMaskPicker();
            SetupShowErrorPicker();
            SetupIdleTimeoutPicker();
            SetupAutoPausePicker();
            SetupProtocolNotificationPicker();
            SetupSpeedMeasurementPicker();
            SetupSmoothDataPicker();
            SetupReportingModePicker();
            SetupDataSyncPicker();

            // The page model stays subscribed to SessionChanged until OnDispose, so
            // IsSessionActive updates while the page exists.
            var sessionManager = DefaultServiceLocator.Get<SessionManager>();
            sessionManager.SessionChanged += OnSessionChanged;
            if (sessionManager.CurrentSession != null)
                sessionManager.CurrentSession.StateChanged += OnSessionStateChanged;

            // The upload indicator starts off and is switched only by the MemfaultService start
            // and stop events attached below.
            isUploadingToMemfault = false;

            var memfaultService = DefaultServiceLocator.Get<MemfaultService>();
            memfaultService.MemfaultUploadIndicatorStart += MemfaultUploadIndicatorStartAction;
            memfaultService.MemfaultUploadIndicatorStop += MemfaultUploadIndicatorStopAction;
        }

        public PickerViewModel AnalyticsSetting { get; }
        public PickerViewModel VenturiSizeSetting { get; }
        public PickerViewModel MaskSizeSetting { get; }
        public PickerViewModel ReportingModeSetting { get; }
        public PickerViewModel DeviceErrorLevelSetting { get; }
        public PickerViewModel IdleTimeoutSetting { get; }
        public PickerViewModel AutoPauseSetting { get; }
        public PickerViewModel ProtocolNotificationSetting { get; }
        public PickerViewModel SpeedMeasurementSetting { get; }
        public PickerViewModel SmoothLiveDataSetting { get; }
        public PickerViewModel DataSyncSetting { get; }
        public CloudSettingsViewModel CloudSettings { get; }

        public bool IsSessionActive
        {
            get
            {
                var sessionManager = DefaultServiceLocator.Get<SessionManager>();
                // True only when a session exists and has not reached Started, so with no current
                // session this is false.
                return sessionManager?.CurrentSession != null && sessionManager.CurrentSession.State != SessionState.Recording;
            }
        }

        public bool ShowFirmwareSettings
        {
            get
            {
                return true;
            }
        }

        public bool ShowCloudSettings
        {
            get
            {
                return true;
            }
        }

        public bool IsUploadingToMemfault
        {
            get
            {
                return isUploadingToMemfault;
            }
        }

        public void MemfaultUploadIndicatorStartAction()
        {
            isUploadingToMemfault = true;
            // The notification name must match the property name exactly, or bindings to
            // IsUploadingToMemfault will not update.
            RaisePropertyChanged("IsUploadingToMemfault");
        }

        public void MemfaultUploadIndicatorStopAction()
        {
            isUploadingToMemfault = false;
            RaisePropertyChanged("IsUploadingToMemfault");
        }

        public bool ShowDebugSettings
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        public IBaseCommand ShowDebugCommand { get; }
        public IBaseCommand ShowDataBackupCommand { get; }
        public IBaseCommand ShowAppDataBackupCommand { get; }
        public IBaseCommand CopyDataToCloudCommand { get; }
        public IBaseCommand ShowLoginCommand { get; }
        public IBaseCommand ShowPrivacyPolicyCommand { get; }
        public IBaseCommand UpdateFirmwareCommand { get; }
        public IBaseCommand DeleteAccountCommand { get; }

        public string DataSyncModeDescription
        {
            get
            {
                // Falls back to Enabled when nothing is selected, which gives the generic
                // description.
                var value = DataSyncSetting.GetSelectedItemValueOrDefault(DataSyncMode.Enabled);
                switch (value)
                {
                    case DataSyncMode.Disabled:
                        return "Data synchronization disabled. No data will be synchronized with PeldeTix Cloud.";
                    default:
                        return "Requires internet connection.";
                }
            }
        }

        public void Refresh()
        {
            // Must be set before any SetSelectedItemByValue call below, because each selection
            // change raises SelectedItemChanged, which would otherwise reach Save.
            isLoadingData = true;

            try
            {
                // Set the initial selection of the selectors based on
                // the initial configuration settings

                var configuration = ConfigurationManager.Current;
                // With no current configuration the pickers keep whatever selection they already
                // had.
                if (configuration != null)
                {
                    AnalyticsSetting.SetSelectedItemByValue(configuration.DisableAnalytics);
                    VenturiSizeSetting.SetSelectedItemByValue(configuration.VenturiSize);
                    MaskSizeSetting.SetSelectedItemByValue(configuration.MaskSize);
                    DeviceErrorLevelSetting.SetSelectedItemByValue(configuration.ShowDeviceErrorLevel);
                    IdleTimeoutSetting.SetSelectedItemByValue(configuration.IdleTimeoutMode);
                    AutoPauseSetting.SetSelectedItemByValue(configuration.AutoPauseSessionMode);
                    SpeedMeasurementSetting.SetSelectedItemByValue(
                        configuration.GetDisplayMeasurementUnitOrDefault(
                            CYMENIA.Common.Data.MeasurementType.Speed,
                            TypeExtensions.MeasurementTypeUnits.DefaultUnits(CYMENIA.Common.Data.MeasurementType.Speed)));
                    ProtocolNotificationSetting.SetSelectedItemByValue(configuration.ProtocolStepChangedNotificationMode);
                    SmoothLiveDataSetting.SetSelectedItemByValue(configuration.DataProcessingConfiguration.Enabled);
                    ReportingModeSetting.SetSelectedItemByValue(configuration.ReportingMode);
                    DataSyncSetting.SetSelectedItemByValue(configuration.DataSyncMode);
                }
            }
            finally
            {
                // Reset in finally so that an exception while selecting values cannot leave Save
                // permanently disabled for the lifetime of this page model.
                isLoadingData = false;
            }
        }

        void SetupAnalyticsPicker()
        {
            // The stored flag means "disabled", so the "Enabled" entry maps to false and
            // "Disabled" maps to true.
            AnalyticsSetting.Add("Enabled", false, false);
            AnalyticsSetting.Add("Disabled", true, false);

            // Every picker forwards changes to the same Save, which writes all settings at once.
            // Save is started without waiting, so errors inside it are not seen by the picker.
            AnalyticsSetting.SelectedItemChanged += (s, e) => ThreadHelper.Forget(Save());
        }

        void SetupVenturiPicker()
        {
            foreach (var size in TypeExtensions.VO2VenturiSizeHelper.GetSelectableVenturiSizes())
            {
                VenturiSizeSetting.Add(TypeExtensions.VO2VenturiSizeHelper.ConvertVenturiToName(size), size);
            }

            VenturiSizeSetting.SelectedItemChanged += (s, e) => ThreadHelper.Forget(Save());
        }

        void SetupMaskPicker()
        {
            foreach (var size in TypeExtensions.VO2MaskSizeHelper.GetSelectableMaskSizes())
            {
                MaskSizeSetting.Add(TypeExtensions.VO2MaskSizeHelper.ConvertMaskToName(size), size);
            }

            MaskSizeSetting.SelectedItemChanged += (s, e) => ThreadHelper.Forget(Save());
        }

        void SetupReportingModePicker()
        {
            ReportingModeSetting.Add("Default, On Person", VO2ReportingMode.OnPerson);
            ReportingModeSetting.Add("Metabolic Simulator", VO2ReportingMode.Calibrator);

            ReportingModeSetting.SelectedItemChanged += (s, e) => ThreadHelper.Forget(Save());
        }

        void SetupDataSyncPicker()
        {
            DataSyncSetting.Add("Enabled", DataSyncMode.Enabled);
            DataSyncSetting.Add("Disabled", DataSyncMode.Disabled);

            DataSyncSetting.SelectedItemChanged += (s, e) =>
            {
                RaisePropertyChanged(nameof(DataSyncModeDescription));
                ThreadHelper.Forget(Save());
            };
        }

        void SetupShowErrorPicker()
        {
            DeviceErrorLevelSetting.Add("None", DeviceErrorLevel.None);
            DeviceErrorLevelSetting.Add("Fatal Errors Only", DeviceErrorLevel.Fatal);
            DeviceErrorLevelSetting.Add("Warnings and Fatal Errors", DeviceErrorLevel.Warning);

            DeviceErrorLevelSetting.SelectedItemChanged += (s, e) => ThreadHelper.Forget(Save());
        }

        void SetupIdleTimeoutPicker()
        {
            IdleTimeoutSetting.Add("Enabled", VO2IdleTimeoutModes.Enabled);
            IdleTimeoutSetting.Add("Disabled", VO2IdleTimeoutModes.Disabled);

            IdleTimeoutSetting.SelectedItemChanged += (s, e) => ThreadHelper.Forget(Save());
        }

        void SetupAutoPausePicker()
        {
            AutoPauseSetting.Add("Enabled", AutoPauseSessionModes.Enabled);
            AutoPauseSetting.Add("Disabled", AutoPauseSessionModes.Disabled);

            AutoPauseSetting.SelectedItemChanged += (s, e) => ThreadHelper.Forget(Save());
        }

        void SetupProtocolNotificationPicker()
        {
            ProtocolNotificationSetting.Add("Vibrate And Sound", Data.Protocols.ProtocolStepChangedNotificationMode.Both);
            ProtocolNotificationSetting.Add("Vibrate", Data.Protocols.ProtocolStepChangedNotificationMode.Vibrate);
            ProtocolNotificationSetting.Add("Sound", Data.Protocols.ProtocolStepChangedNotificationMode.Sound);
            ProtocolNotificationSetting.Add("Disabled", Data.Protocols.ProtocolStepChangedNotificationMode.Disabled);

            ProtocolNotificationSetting.SelectedItemChanged += (s, e) => ThreadHelper.Forget(Save());
        }

        void SetupSpeedMeasurementPicker()
        {
            SpeedMeasurementSetting.Add(TypeExtensions.MeasurementUnitNames.GetLongLabel(MeasurementUnit.KilometersPerHour), MeasurementUnit.KilometersPerHour);
            SpeedMeasurementSetting.Add(TypeExtensions.MeasurementUnitNames.GetLongLabel(MeasurementUnit.MilesPerHour), MeasurementUnit.MilesPerHour);

            SpeedMeasurementSetting.SelectedItemChanged += (s, e) => ThreadHelper.Forget(Save());
        }

        void SetupSmoothDataPicker()
        {
            SmoothLiveDataSetting.Add("Enabled", true);
            SmoothLiveDataSetting.Add("Disabled", false);

            SmoothLiveDataSetting.SelectedItemChanged += (s, e) => ThreadHelper.Forget(Save());
        }

        async Task Save()
        {
            // Refresh sets isLoadingData while it writes each picker's selection, and every
            // picker's SelectedItemChanged calls Save. Without this guard, loading the stored
            // values would save a half-updated configuration and push settings to devices once per
            // picker.
            if (isLoadingData == true)
                return;

            var deviceCentral = DefaultServiceLocator.Get<DeviceCentral>();

            // update the configuration
            var configuration = ConfigurationManager.Current;
            if (configuration != null)
            {
                // Each fallback applies only when the picker has no selection, for example when
                // Refresh found a stored value that is not among the picker's items.
                configuration.DisableAnalytics = AnalyticsSetting.GetSelectedItemValueOrDefault(false);
                configuration.ShowDeviceErrorLevel = DeviceErrorLevelSetting.GetSelectedItemValueOrDefault(DeviceErrorLevel.None);
                configuration.VenturiSize = VenturiSizeSetting.GetSelectedItemValueOrDefault(VO2VenturiSize.Medium);
                configuration.MaskSize = MaskSizeSetting.GetSelectedItemValueOrDefault(VO2MaskSize.Large);
                configuration.IdleTimeoutMode = IdleTimeoutSetting.GetSelectedItemValueOrDefault(VO2IdleTimeoutModes.Enabled);
                configuration.AutoPauseSessionMode = AutoPauseSetting.GetSelectedItemValueOrDefault(AutoPauseSessionModes.Enabled);
                configuration.ProtocolStepChangedNotificationMode = ProtocolNotificationSetting.GetSelectedItemValueOrDefault(Data.Protocols.ProtocolStepChangedNotificationMode.Both);
                configuration.DataProcessingConfiguration.Enabled = SmoothLiveDataSetting.GetSelectedItemValueOrDefault(true);
                configuration.ReportingMode = ReportingModeSetting.GetSelectedItemValueOrDefault(VO2ReportingMode.OnPerson);
                // Set through the sync manager, which stores it in the configuration and tells its
                // workers that the mode changed.
                DefaultServiceLocator.Get<IDataSyncManager>().Mode = DataSyncSetting.GetSelectedItemValueOrDefault(DataSyncMode.Enabled);
                // The one unit chosen in the speed picker is applied to Speed and both protocol
                // step speed types, so all three always show the same unit.
                var speedMeasurement = SpeedMeasurementSetting.GetSelectedItemValueOrDefault(MeasurementUnit.KilometersPerHour);
                // Refresh reads back only Speed, so the picker shows the other two types as
                // matching only while this method keeps all three in step.
                configuration.SetDisplayMeasurementUnit(CYMENIA.Common.Data.MeasurementType.Speed, speedMeasurement);
                configuration.SetDisplayMeasurementUnit(CYMENIA.Common.Data.MeasurementType.StepSpeedIntensity, speedMeasurement);
                configuration.SetDisplayMeasurementUnit(CYMENIA.Common.Data.MeasurementType.FutureStepSpeedIntensity, speedMeasurement);

                // propagate the configuration to all device listener. This enables
                // the device listeners to update the settings of the device
                // as soon as the changes are saved.

                await ConfigurationManager.SaveAsync();

                // Only connected devices with a PeldeTix handler get new settings. Other devices
                // and devices connected later are not updated here.
                foreach(var device in deviceCentral.GetConnectedDevices())
                {
                    if(device.HasServiceHandler<IPeldeTixHandler>())
                    {
                        // reinitialize the settings for peldetix
                        device.SetSettings(new PeldeTixSettings());
                    }
                }
            }
        }

        public async Task BeginUpdateFirmwareAsync()
        {
            await NavigationUtil.PushAsync(Navigation, new FirmwareUpdatePage.FirmwareUpdatePage());
        }

        public async Task BeginLoginCommandAsync()
        {
            await NavigationUtil.PushAsync(Navigation, new CloudSetupPage.CloudSetupPage(false));
        }

        public async Task OnDeleteAccountCommandAsync()
        {
            await NavigationUtil.PushAsync(Navigation, new DeleteCloudAccountPage());
        }

        public async Task BeginDebugCommandAsync()
        {
            await NavigationUtil.PushAsync(Navigation, new DebugPage());
        }

        public async Task BeginDataBackupCommandAsync()
        {
            // The flag passed to DataBackupViewModel is the only difference between the data
            // backup command and the app data backup command.
            var vm = new DataBackupViewModel(true);
            await NavigationUtil.PushAsync(Navigation, new DataBackupPage(vm));
        }

        public async Task BeginAppDataBackupCommandAsync()
        {
            var vm = new DataBackupViewModel(false);
            await NavigationUtil.PushAsync(Navigation, new DataBackupPage(vm));
        }

        public bool ShowCopyDataToCloud
        {
            get
            {
                return false;
            }
        }

        public async Task BeginCopyDataToCloudCommandAsync()
        {
            var showRequiresLoginAlert = new Action(() =>
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Login Required", "Please login to your PeldeTix Cloud Account before data can be copied."));
            });

            var cloudManager = DefaultServiceLocator.Get<ICloudManager>();
            // Without a cloud login no migration is started; the alert is shown without waiting
            // and the method returns.
            if (cloudManager.IsLoggedIn == false)
            {
                showRequiresLoginAlert();
                return;
            }

            var migration = new MigrateDataViewModel(
                MigrateDataMode.LocalDataMigration,
                MigrateDataCompletionAction.ShowComfirmationAndUpdateRootPage,
                false);
            // The migration view model is initialized before it is shown, so the migration page
            // opens with its data ready.
            await migration.InitializeAsync();

            // The migration page replaces the root page instead of being pushed, so the user
            // cannot navigate back to settings from it.
            NavigationUtil.ShowAsRootPage(new LocalDataMigrationPage(new LocalDataMigrationPageViewModel(migration)));
        }

        public async Task OnShowPrivacyPolicyCommandAsync()
        {
            var uri = new Uri("https://cloud.app.example/privacy-policy.html");
            // Any failure to open the browser, such as no browser being available, is swallowed,
            // so the command completes with no message to the user.
            try
            {
                await Browser.OpenAsync(uri);
            }
            catch (Exception)
            {
            }
        }

        void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            if (e.OldSession != null)
            {
                e.OldSession.StateChanged -= OnSessionStateChanged;
            }

            if (e.NewSession != null)
            {
                // Unsubscribing first keeps the handler attached at most once if the same session
                // is reported as new more than once.
                e.NewSession.StateChanged -= OnSessionStateChanged;
                e.NewSession.StateChanged += OnSessionStateChanged;
            }

            RaisePropertyChanged("IsSessionActive");
        }

        void OnSessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            RaisePropertyChanged("IsSessionActive");
        }

        /// <summary>
        /// Detaches from the session events so the long-lived SessionManager stops holding this
        /// page model. The MemfaultService upload indicator handlers attached in the constructor
        /// stay attached.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            var sessionManager = DefaultServiceLocator.Get<SessionManager>();
            if(sessionManager.CurrentSession != null)
            {
                sessionManager.CurrentSession.StateChanged -= OnSessionStateChanged;
            }
            sessionManager.SessionChanged -= OnSessionChanged;
            base.OnDispose(disposing);
        }
    }
}
