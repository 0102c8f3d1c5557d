/*
 * Keeps ten pickers on a settings tab in step with the SettingsPageModel held in BindingContext.
 * The constructor fills each picker's item list with display strings and attaches a handler for
 * when the picker loses focus. Each time the page appears, the model is refreshed and every
 * picker's selection is set from it. A choice is written back to the model only when its picker
 * loses focus, by turning the selected string back into the model's enum or unit value. When the
 * tab stops being current, the navigation stack is popped to its root.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Data.Protocols;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Threading;
using CYMENIA.Util;
using CYMENIA.IO;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Common.Data.TypeExtensions;

namespace CYMENIA.UI.Pages.SettingsPage
{
    public partial class SettingsPage : TabPage.TabPage
    {
        /// <summary>
        /// Item lists and focus handlers are set up once here, before any model is known.
        /// Selections are left to OnAppearing, because BindingContext may not be set yet.
        /// </summary>
        public SettingsPage() : base("Settings Page")
        {
            InitializeComponent();
            AppVersionLabel.Text = $"App Version: {Xamarin.Essentials.AppInfo.VersionString}";
            SetupVenturiPicker();
            SetupMaskPicker();
            SetupVolumeModePicker();
            SetupShowErrorPicker();
            SetupAutoRecalibPicker();
            SetupIdleTimeoutPicker();
            SetupAutoPausePicker();
            SetupProtocolNotificationPicker();
            SetupSpeedMeasurementPicker();
            SetupDataSyncPicker();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // If BindingContext is not a SettingsPageModel, nothing is refreshed and the pickers
            // keep whatever selection they last showed.
            if (BindingContext is SettingsPageModel model)
            {
                // Refresh runs before any selection is read, so the pickers show the model's
                // refreshed values rather than the values from the previous visit.
                model.Refresh();
                SetVenturiPickerSelection(model);
                SetMaskPickerSelection(model);
                SetVolumeModePickerSelection(model);
                SetShowErrorPickerSelection(model);
                SetAutoRecalibPickerSelection(model);
                SetIdleTimeoutPickerSelection(model);
                SetAutoPausePickerSelection(model);
                SetProtocolNotificationPickerSelection(model);
                SetSpeedMeasurementPickerSelection(model);
                SetpDataSyncPickerSelection(model);
            }
        }

        protected override void OnSafeAppearing()
        {
            OnIsCurrentTabChanged();
        }

        /// <summary>
        /// Leaving the tab drops any pages pushed on top of this one, so returning to the tab
        /// starts at the settings root.
        /// </summary>
        protected override void OnIsCurrentTabChanged()
        {
            // The pop task is passed to ThreadHelper.Forget instead of being awaited, so this
            // method returns without waiting for the pop.
            if (!IsCurrentTab)
                ThreadHelper.Forget(Navigation.PopToRootAsync());
        }

        /// <summary>
        /// Disappearing is handled like losing the tab, so pushed pages are popped here as well.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            OnIsCurrentTabChanged();
        }

        private void SetupVenturiPicker()
        {
            VenturiPicker.ItemsSource = VO2VenturiSizeHelper.GetSelectableVenturiSizeNames().ToList();
            // Removing the handler before adding it keeps the subscription to one, even if setup
            // runs more than once. The other Setup methods follow the same pattern.
            VenturiPicker.Unfocused -= OnVenturiPickerUnfocused;
            VenturiPicker.Unfocused += OnVenturiPickerUnfocused;
        }

        private void OnVenturiPickerUnfocused(object sender, FocusEventArgs args)
        {
            if (BindingContext is SettingsPageModel model)
            {
                // With nothing selected, the model's venturi size is left unchanged. The name goes
                // through ConvertVenturiToEnum, the reverse of the ConvertVenturiToName call used
                // when the selection is shown.
                if (VenturiPicker.SelectedItem != null)
                    model.VenturiSize = VenturiPicker.SelectedItem.ToString().ConvertVenturiToEnum();
            }
        }

        private void SetVenturiPickerSelection(SettingsPageModel model)
        {
            // Clearing to string.Empty first, which is not one of the items, means the next
            // assignment always changes the value, even when the model matches the previous
            // selection. Every Set…Selection method does this.
            VenturiPicker.SelectedItem = string.Empty;
            VenturiPicker.SelectedItem = model.VenturiSize.ConvertVenturiToName();
        }

        private void SetupMaskPicker()
        {
            MaskPicker.ItemsSource = VO2MaskSizeHelper.GetSelectableMaskSizeNames().ToList();
            MaskPicker.Unfocused -= OnMaskPickerUnfocused;
            MaskPicker.Unfocused += OnMaskPickerUnfocused;
        }

        private void OnMaskPickerUnfocused(object sender, FocusEventArgs args)
        {
            if (BindingContext is SettingsPageModel model)
            {
                if (MaskPicker.SelectedItem != null)
                    model.MaskSize = MaskPicker.SelectedItem.ToString().ConvertMaskToEnum();
            }
        }

        private void SetMaskPickerSelection(SettingsPageModel model)
        {
            MaskPicker.SelectedItem = string.Empty;
            MaskPicker.SelectedItem = model.MaskSize.ConvertMaskToName();
        }

        private void SetupVolumeModePicker()
        {
            // The items are the enum member names, so Enum.TryParse on a selected item maps it
            // back to the same member.
            var volumeModes = (VO2VolumeCorrectionMode[])Enum.GetValues(typeof(VO2VolumeCorrectionMode));
            VolumePicker.ItemsSource = volumeModes.Select(x => x.ToString()).ToList();
            VolumePicker.Unfocused -= OnVolumePickerUnfocused;
            VolumePicker.Unfocused += OnVolumePickerUnfocused;
        }

        private void OnVolumePickerUnfocused(object sender, FocusEventArgs args)
        {
            // If the text does not parse, the model keeps its current mode and nothing is written.
            if (BindingContext is SettingsPageModel model &&
                VolumePicker.SelectedItem != null &&
                Enum.TryParse(VolumePicker.SelectedItem.ToString(), out VO2VolumeCorrectionMode mode))
                model.VolumeCorrectionMode = mode;
        }

        private void SetVolumeModePickerSelection(SettingsPageModel model)
        {
            VolumePicker.SelectedItem = string.Empty;
            VolumePicker.SelectedItem = Enum.GetName(typeof(VO2VolumeCorrectionMode), model.VolumeCorrectionMode);
        }

        private void SetupShowErrorPicker()
        {
            // These three strings must match the case labels in both SetShowErrorPickerSelection
            // and OnShowErrorPickerUnfocused exactly, or the mapping falls through to the default
            // branches.
            var errorLevelNames = new string[] { "No Warnings", "Fatal Warnings", "Normal Warnings" };
            ShowErrorPicker.ItemsSource = errorLevelNames;
            ShowErrorPicker.Unfocused -= OnShowErrorPickerUnfocused;
            ShowErrorPicker.Unfocused += OnShowErrorPickerUnfocused;
        }

        private void SetShowErrorPickerSelection(SettingsPageModel model)
        {
            ShowErrorPicker.SelectedItem = string.Empty;
            // Only None and Fatal have their own entries; every other level is shown as "Normal
            // Warnings".
            switch (model.ShowDeviceErrorLevel)
            {
                case DeviceErrorLevel.None: ShowErrorPicker.SelectedItem = "No Warnings"; break;
                case DeviceErrorLevel.Fatal: ShowErrorPicker.SelectedItem = "Fatal Warnings"; break;
                default: ShowErrorPicker.SelectedItem = "Normal Warnings"; break;
            }
        }

        private void OnShowErrorPickerUnfocused(object sender, FocusEventArgs args)
        {
            if (BindingContext is SettingsPageModel model &&
                ShowErrorPicker.SelectedItem != null)
            {
                DeviceErrorLevel level;
                // "Normal Warnings", and any string that matches neither label, is stored as
                // Diagnositic. So a model level other than None, Fatal or Diagnositic is shown as
                // "Normal Warnings" and, after the picker loses focus, is saved as Diagnositic.
                switch (ShowErrorPicker.SelectedItem.ToString())
                {
                    case "No Warnings": level = DeviceErrorLevel.None; break;
                    case "Fatal Warnings": level = DeviceErrorLevel.Fatal; break;
                    default: level = DeviceErrorLevel.Diagnositic; break;
                }

                model.ShowDeviceErrorLevel = level;
            }
        }

        private void SetupAutoRecalibPicker()
        {
            // Every member of VO2AutoRecalibrationMode is offered, in the order Enum.GetValues
            // returns them, which is sorted by underlying value.
            var autoRecalibModes = (VO2AutoRecalibrationMode[])Enum.GetValues(typeof(VO2AutoRecalibrationMode));
            AutoRecalibrationPicker.ItemsSource = autoRecalibModes.Select(x => x.ToString()).ToList();
            AutoRecalibrationPicker.Unfocused -= OnAutoRecalibPickerUnfocused;
            AutoRecalibrationPicker.Unfocused += OnAutoRecalibPickerUnfocused;
        }

        private void OnAutoRecalibPickerUnfocused(object sender, FocusEventArgs args)
        {
            if (BindingContext is SettingsPageModel model &&
                AutoRecalibrationPicker.SelectedItem != null &&
                Enum.TryParse(AutoRecalibrationPicker.SelectedItem.ToString(), out VO2AutoRecalibrationMode mode))
                model.AutoRecalibMode = mode;
        }

        private void SetAutoRecalibPickerSelection(SettingsPageModel model)
        {
            AutoRecalibrationPicker.SelectedItem = string.Empty;
            AutoRecalibrationPicker.SelectedItem = Enum.GetName(typeof(VO2AutoRecalibrationMode), model.AutoRecalibMode);
        }

        private void SetupIdleTimeoutPicker()
        {
            // As with the volume picker, the item strings are the enum names, so parsing them in
            // the focus handler returns the matching member.
            var idleTimeoutModes = (VO2IdleTimeoutModes[])Enum.GetValues(typeof(VO2IdleTimeoutModes));
            IdleTimeoutPicker.ItemsSource = idleTimeoutModes.Select(x => x.ToString()).ToList();
            IdleTimeoutPicker.Unfocused -= OnIdleTimeoutPickerUnfocused;
            IdleTimeoutPicker.Unfocused += OnIdleTimeoutPickerUnfocused;
        }

        private void OnIdleTimeoutPickerUnfocused(object sender, FocusEventArgs args)
        {
            if (BindingContext is SettingsPageModel model &&
                IdleTimeoutPicker.SelectedItem != null &&
                Enum.TryParse(IdleTimeoutPicker.SelectedItem.ToString(), out VO2IdleTimeoutModes mode))
                model.IdleTimeoutMode = mode;
        }

        private void SetIdleTimeoutPickerSelection(SettingsPageModel model)
        {
            IdleTimeoutPicker.SelectedItem = string.Empty;
            IdleTimeoutPicker.SelectedItem = Enum.GetName(typeof(VO2IdleTimeoutModes), model.IdleTimeoutMode);
        }

        private void SetupAutoPausePicker()
        {
            // The focus handler writes to AutoPauseSessionMode only when the selected name parses
            // as an AutoPauseSessionModes member.
            var autoPauseModes = (AutoPauseSessionModes[])Enum.GetValues(typeof(AutoPauseSessionModes));
            AutoPausePicker.ItemsSource = autoPauseModes.Select(x => x.ToString()).ToList();
            AutoPausePicker.Unfocused -= OnAutoPausePickerUnfocused;
            AutoPausePicker.Unfocused += OnAutoPausePickerUnfocused;
        }

        private void OnAutoPausePickerUnfocused(object sender, FocusEventArgs args)
        {
            if (BindingContext is SettingsPageModel model &&
                AutoPausePicker.SelectedItem != null &&
                Enum.TryParse(AutoPausePicker.SelectedItem.ToString(), out AutoPauseSessionModes mode))
                model.AutoPauseSessionMode = mode;
        }

        private void SetAutoPausePickerSelection(SettingsPageModel model)
        {
            AutoPausePicker.SelectedItem = string.Empty;
            AutoPausePicker.SelectedItem = Enum.GetName(typeof(AutoPauseSessionModes), model.AutoPauseSessionMode);
        }

        private void SetupProtocolNotificationPicker()
        {
            // EnumUtil supplies the friendly names for this list, for reading the selection back
            // and for showing the model's value. All three steps must use the same naming, so that
            // a selection matches an item.
            ProtocolNotificationPicker.ItemsSource = EnumUtil.UserFriendlyValueNames<ProtocolStepChangedNotificationMode>();
            ProtocolNotificationPicker.Unfocused -= OnProtocolNotificationPickerUnfocused;
            ProtocolNotificationPicker.Unfocused += OnProtocolNotificationPickerUnfocused;
        }

        private void OnProtocolNotificationPickerUnfocused(object sender, FocusEventArgs args)
        {
            if (BindingContext is SettingsPageModel model &&
                ProtocolNotificationPicker.SelectedItem != null)
                model.ProtocolStepChangedNotificationMode = EnumUtil.UserFriendlyValueToEnumValue<ProtocolStepChangedNotificationMode>(ProtocolNotificationPicker.SelectedItem);
        }

        private void SetProtocolNotificationPickerSelection(SettingsPageModel model)
        {
            ProtocolNotificationPicker.SelectedItem = string.Empty;
            // If the converted name matches no item, the picker is left without a matching
            // selection, because the previous value was cleared to string.Empty.
            ProtocolNotificationPicker.SelectedItem = EnumUtil.ToUserFriendlyValueName(model.ProtocolStepChangedNotificationMode);
        }

        private void SetupSpeedMeasurementPicker()
        {
            // Only miles and kilometres are offered, even though the model stores a general
            // MeasurementUnit.
            var speedMeasurement = new string[]
            {
                MeasurementUnitNames.GetLongLabel(MeasurementUnit.Miles),
                MeasurementUnitNames.GetLongLabel(MeasurementUnit.Kilometers)
            };

            SpeedMeasurementPicker.ItemsSource = speedMeasurement;
            SpeedMeasurementPicker.Unfocused -= OnSpeedMeasurementPickerUnfocused;
            SpeedMeasurementPicker.Unfocused += OnSpeedMeasurementPickerUnfocused;
        }

        private void OnSpeedMeasurementPickerUnfocused(object sender, FocusEventArgs args)
        {
            var selectedItem = SpeedMeasurementPicker.SelectedItem;
            if (BindingContext is SettingsPageModel model &&
                selectedItem != null)
            {
                // Only the kilometre label is checked; any other selected text becomes Miles. For
                // example, if the model held a unit other than these two, opening the picker and
                // leaving it while it shows that unit's label would save Miles.
                if (selectedItem.ToString().Equals(MeasurementUnitNames.GetLongLabel(MeasurementUnit.Kilometers)))
                    model.SpeedMeasurementUnit = MeasurementUnit.Kilometers;
                else
                    model.SpeedMeasurementUnit = MeasurementUnit.Miles;
            }
        }

        private void SetSpeedMeasurementPickerSelection(SettingsPageModel model)
        {
            SpeedMeasurementPicker.SelectedItem = string.Empty;
            // The model's unit is turned into its long label; a unit other than Miles or
            // Kilometers gives a label that is not in the list.
            SpeedMeasurementPicker.SelectedItem = MeasurementUnitNames.GetLongLabel(model.SpeedMeasurementUnit);
        }

        private void SetupDataSyncPicker()
        {
            // The items are enum member names, so the handler can parse the selected text back
            // into a DataSyncMode.
            var dataSyncOptions = new string[]
            {
                DataSyncMode.Enabled.ToString(),
                DataSyncMode.Disabled.ToString()
            };

            DataSyncPicker.ItemsSource = dataSyncOptions;
            DataSyncPicker.Unfocused -= OnDataSyncPickerUnfocused;
            DataSyncPicker.Unfocused += OnDataSyncPickerUnfocused;
        }

        private void OnDataSyncPickerUnfocused(object sender, FocusEventArgs args)
        {
            var selectedItem = DataSyncPicker.SelectedItem;
            if(BindingContext is SettingsPageModel model &&
                selectedItem != null)
            {
                // The selected name and DataSyncMode.Enabled are both passed to EnumUtil.Parse,
                // which returns the mode stored in the model.
                model.DataSyncMode = EnumUtil.Parse<DataSyncMode>(selectedItem.ToString(), DataSyncMode.Enabled);
            }
        }

        private void SetpDataSyncPickerSelection(SettingsPageModel model)
        {
            DataSyncPicker.SelectedItem = string.Empty;
            // ToString gives the member name, the same form used for the items, so Enabled and
            // Disabled each select their own entry.
            DataSyncPicker.SelectedItem = model.DataSyncMode.ToString();
        }
    }
}
