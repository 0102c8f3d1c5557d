/*
 * Builds a device detail page out of table sections at construction time. A description section
 * holds the name and a user-description cell. A properties section holds read-only identity rows,
 * and a settings section holds one cell per kind of recognised service. A service section holds
 * toggles for services that produce measurements, and an errors section lists recent device
 * errors. A section that ends up empty has its title cleared. Each settings cell gets its own
 * model built from the device or handler, and that model then handles the saving itself.
 */
using System;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.DFU;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;
using CYMENIA.IO.Devices.DeviceServices.Geo;
using CYMENIA.IO.Devices.DeviceServices.SpeedCadence;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoPage : ContentPage
    {
        public MoreInfoPage(MoreInfoPageModel contextModel)
        {
            InitializeComponent();
            BindingContext = contextModel;
            // Title comes from the wrapped device. This line runs before the null checks in the
            // Add helpers, so a null Model fails here.
            Title = contextModel.Model.DisplayName;
           
            // Properties are added before errors, and each helper returns quietly when the device
            // is null.
            AddDeviceProperties(contextModel.Model);
            AddDeviceErrors(contextModel.Model);
        }


        private Session GetCurrentSession()
        {
            return DefaultServiceLocator.Get<SessionManager>().CurrentSession;
        }

        private void AddDeviceErrors(IDevice device)
        {
            if (device == null)
                return;

            // Reverses the error list and then takes 50, so at most the 50 entries at the end of
            // DeviceErrors are shown, last entry first.
            foreach (var error in device.DeviceErrors.Reverse().Take(50))
            {
                if (error.ErrorLevel != DeviceErrorLevel.None)
                {
                    // Errors with level None or with no description text are left out. The
                    // description lookup runs a second time for the value shown.
                    if (!string.IsNullOrEmpty(DeviceErrorToString.GetErrorDescription(error.ErrorCode)))
                    {
                        // The timestamp is converted to local time and formatted month first, e.g.
                        // 03/07/2024 14:05:09.
                        AddReadonlyProperty(ErrorsTableSection, error.TimeStamp.ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss"), DeviceErrorToString.GetErrorDescription(error.ErrorCode));
                    }
                }
            }

            // Clearing the title hides the header of an error section that has no rows.
            if (ErrorsTableSection.Count < 1)
            {
                ErrorsTableSection.Title = string.Empty;
            }
        }

        private void AddDeviceProperties(IDevice device)
        {
            if (device == null)
                return;
         
            DeviceInformation info = device.Information;

            // title
            AddReadonlyProperty(DescriptionTableSection, "Name", device.DisplayName);

            // The name appears in both the description and the properties sections.
            AddReadonlyProperty(PropertiesTableSection, "Name", device.DisplayName);
            AddReadonlyProperty(PropertiesTableSection, "Battery", $"{device.BatteryInformation.Level}%");
            AddReadonlyProperty(PropertiesTableSection, "ID", info.SystemID);
            AddReadonlyProperty(PropertiesTableSection, "Model", info.ModelNumber);
            AddReadonlyProperty(PropertiesTableSection, "Serial", info.SerialNumber);
            AddReadonlyProperty(PropertiesTableSection, "Manufacturer", info.ManufacturerName);

            // The user-description cell is added to the description section, below the name row.
            AddUserProperties(device);

            // DFU handlers are skipped entirely, so they add neither settings cells nor toggles.
            foreach (var service in device.ServiceHandlers)
            {
                // skip dfu for this page
                if (service is DeviceFirmwareUpdateHandler)
                    continue;

                AddServiceProperties(service);

                // Services whose only measurement types are None, or that have none at all, get no
                // toggle.
                if (service.MeasurementTypes.Where(x => x != Common.Data.MeasurementType.None).Any())
                {
                    AddServiceToggle(service);
                }
            }

            // SettingsTableSection is checked after every service has been added, so the title is
            // cleared only when no service contributed a cell.
            if (SettingsTableSection.Count < 1)
            {
                SettingsTableSection.Title = string.Empty;
            }
        }

        private void AddServiceProperties(IDeviceServiceHandler service)
        {
            // The type tests run in order and only the first matching branch runs, so a handler
            // that matches more than one type is treated as the earliest one.
            if (service is IPeldeTixHandler vo2)
            {
                if (vo2.SupportsAmbientGasCalibration())
                {
                    // Each calibration cell is added only when the handler reports support for
                    // that kind of calibration.
                    SettingsTableSection.Add(new MoreInfoRecalibrateViewCell(new MoreInfoRecalibrateViewCellModel(((IPeldeTixHandler)service).Device)));
                }
                if (vo2.SupportsFlowCalibration())
                {
                    SettingsTableSection.Add(new MoreInfoRecalibrateSyringeViewCell(new MoreInfoRecalibrateSyringeViewCellModel(((IPeldeTixHandler)service).Device)));
                }
                if (vo2.SupportsGasTankCalibration())
                {
                    SettingsTableSection.Add(new MoreInfoRecalibrateTankViewCell(new MoreInfoRecalibrateTankViewCellModel(((IPeldeTixHandler)service).Device)));
                }
                // These three cells are added for every PeldeTix handler, whatever calibrations it
                // supports.
                SettingsTableSection.Add(new MoreInfoVentureViewCell(new MoreInfoVentureViewCellModel(service.Device)));
                SettingsTableSection.Add(new MoreInfoIdleTimeoutViewCell(new MoreInfoIdleTimeoutViewCellModel(service.Device)));
                SettingsTableSection.Add(new MoreInfoVolumeCorrectionViewCell(new MoreInfoVolumeCorrectionViewCellModel(service.Device)));

                // Revision rows are added only for PeldeTix devices, after the general identity
                // rows in the properties section.
                var info = service.Device.Information;
                AddReadonlyProperty(PropertiesTableSection, "Software", info.SoftwareRevision);
                AddReadonlyProperty(PropertiesTableSection, "Hardware", info.HardwareRevision);
                AddReadonlyProperty(PropertiesTableSection, "Firmware", info.FirmwareRevision);
            }
            else if (service is SpeedCadenceHandler speedCadence)
            {
                // A speed/cadence service gets the Moxy switch, the wheel circumference cell and
                // the speed/cadence cell, in that order.
                SettingsTableSection.Add(new MoreInfoMoxyDeviceViewCell(new MoreInfoMoxyDeviceViewCellModel(service.Device)));
                SettingsTableSection.Add(new MoreInfoWheelCircumferenceViewCell(new MoreInfoWheelCircumferenceViewCellModel(service.Device)));
                SettingsTableSection.Add(new MoreInfoSpeedCadenceViewCell(new MoreInfoSpeedCadenceViewCellModel(service.Device)));
            }
            else if (service is GeoLocationHandler geo)
            {
                SettingsTableSection.Add(new MoreInfoGeoAccuracyViewCell(new MoreInfoGeoAccuracyViewCellModel(service.Device)));
            }
            else if (service is IFitnessMachineHandler fitnessMachine)
            {
                // Unlike the other branches, this model receives the handler itself rather than
                // its Device, because it reads the handler's available measurements.
                SettingsTableSection.Add(new MoreInfoFitnessMachineViewCell(new MoreInfoFitnessMachineViewCellModel(fitnessMachine)));
            }
        }

        private void AddServiceToggle(IDeviceServiceHandler service)
        {
            ServiceTableSection.Add(
                new MoreInfoServiceViewCell
                {
                    BindingContext = new MoreInfoServiceViewCellModel(service)
                }
            );

            // A channel selector is added only when the service supports more than one measurement
            // channel, and it sits directly below that service's toggle.
            if (service.SupportsMultipleMeasurementChannels)
            {
                ServiceTableSection.Add(
                    new MoreInfoServiceChannelViewCell(
                        new MoreInfoServiceChannelViewCellModel(service)
                    )
                );
            }
        }

        private void AddReadonlyProperty(TableSection section, string label, string value)
        {
            // A null value is shown as an empty string, so missing device information still
            // produces a row.
            section.Add(
                new MoreInfoPropertyViewCell
                {
                    BindingContext = new MoreInfoViewCellPropertyModel(label, value ?? string.Empty)
                }
            );
        }

        private void AddUserProperties(IDevice device)
        {
            // Hands the whole device to the description model, which decides what that cell shows
            // and edits.
            DescriptionTableSection.Add(
                new MoreInfoUserDescriptionViewCell(
                    new MoreInfoUserDescriptionViewCellModel(device)
                )
            );
        }
    }
}
