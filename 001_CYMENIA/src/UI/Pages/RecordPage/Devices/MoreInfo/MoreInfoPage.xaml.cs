/*
 * Builds a read-only details page for one device and fills its table sections in code. The
 * constructor adds the fixed device properties first. It then walks each service handler, adding
 * setting cells chosen by handler type and an enable toggle for handlers that report measurement
 * types. Last, it lists recent non-diagnostic errors. Sections left empty get a blank title. The
 * page model is shown modally, and its Completed task lets the caller wait until OK has closed the
 * page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.SimpleAudioPlayer;
using CYMENIA.BaseTypes;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.Geo;
using CYMENIA.IO.Devices.DeviceServices.SpeedCadence;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Threading;
using CYMENIA.UI.Pages.RecordPage.Devices.Connected;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoPage : ContentPage
    {
        public MoreInfoPage(MoreInfoPageModel contextModel)
        {
            InitializeComponent();

            BindingContext = contextModel;
            Title = contextModel.Model.DisplayName;

            AddDeviceProperties(contextModel.Model);
            AddDeviceErrors(contextModel.Model);
        }

        Data.Session GetCurrentSession()
        {
            // Returns null when there is no running application.
            if (VO2Application.Current == null) return null;

            return VO2Application.Current.SessionManager.CurrentSession;
        }

        void AddDeviceErrors(IDevice device)
        {
            if (device == null) return;

            // Reversing the error list and keeping its first 50 gives the last 50 stored entries.
            // Diagnostic entries are skipped after that cut, so fewer than 50 rows can appear.
            foreach (var e in Enumerable.Reverse(device.DeviceErrors).Take(50))
            {
                if (e.IsDiagnosticError()) continue;

                AddReadonlyProperty(ErrorsTableSection, e.TimeStamp.ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss"), e.GetErrorDescription());
            }

            // Blanking the title hides the header of an empty errors section.
            if (ErrorsTableSection.Count < 1)
            {
                ErrorsTableSection.Title = string.Empty;
            }
        }

        void AddDeviceProperties(IDevice device)
        {
            if (device == null) return;

            var info = device.Information;

            AddReadonlyProperty(PropertiesTableSection, "Name", device.DisplayName);
            // A level of 85 shows as 85%.
            AddReadonlyProperty(PropertiesTableSection, "Battery", $"{device.BatteryInformation.Level}%");
            AddReadonlyProperty(PropertiesTableSection, "Version", info.FirmwareRevision);
            AddReadonlyProperty(PropertiesTableSection, "System ID", info.SystemID);
            AddReadonlyProperty(PropertiesTableSection, "Model Number", info.ModelNumber);
            AddReadonlyProperty(PropertiesTableSection, "Serial Number", info.SerialNumber);
            AddReadonlyProperty(PropertiesTableSection, "Manufacturer Name", info.ManufacturerName);
            AddUserProperties(device);

            foreach (var service in device.ServiceHandlers)
            {
                AddServiceProperties(service);

                // Only services that produce measurements get an enable toggle; setting cells are
                // added for every service regardless.
                if (service.MeasurementTypes.Length > 0)
                {
                    AddServiceToggle(service);
                }
            }

            if (SettingsTableSection.Count < 1)
            {
                SettingsTableSection.Title = string.Empty;
            }
        }

        void AddServiceProperties(IDeviceServiceHandler service)
        {
            // Handler types not matched here add no setting cells. A PeldeTix handler adds the
            // recalibrate cell only when it has gas calibration options.
            if (service is PeldeTixHandler peldeTix)
            {
                if (peldeTix.HasGasCalibrationOptions())
                {
                    SettingsTableSection.Add(new MoreInfoRecalibrateViewCell(new MoreInfoRecalibrateViewCellModel(peldeTix.Device)));
                }
            }
            else if (service is SpeedCadenceHandler scsHandler)
            {
                SettingsTableSection.Add(new MoreInfoMoxyDeviceViewCell(new MoreInfoMoxyDeviceViewCellModel(service.Device)));
                SettingsTableSection.Add(new MoreInfoWheelCircumferenceViewCell(new MoreInfoWheelCircumferenceViewCellModel(service.Device)));
            }
            else if (service is GeoLocationHandler gsHandler)
            {
                SettingsTableSection.Add(new MoreInfoGeoAccuracyViewCell(new MoreInfoGeoAccuracyViewCellModel(service.Device)));
            }
        }

        void AddServiceToggle(IDeviceServiceHandler service)
        {
            ServiceTableSection.Add(new MoreInfoServiceViewCell() { BindingContext = new MoreInfoServiceViewCellModel(service) });

            // The channel picker appears under the toggle only for services that support more than
            // one measurement channel.
            if (service.SupportsMultipleMeasurementChannels)
            {
                ServiceTableSection.Add(new MoreInfoServiceChannelViewCell(new MoreInfoServiceChannelViewCellModel(service)));
            }
        }

        void AddReadonlyProperty(TableSection section, string label, string value)
        {
            // Null values become empty strings, so a row never binds null.
            section.Add(new MoreInfoPropertyViewCell { BindingContext = new MoreInfoViewCellPropertyModel(label, value ?? string.Empty) });
        }

        void AddUserProperties(IDevice device)
        {
            this.SettingsTableSection.Add(new MoreInfoUserDescriptionViewCell(new MoreInfoUserDescriptionViewCellModel(device)));
        }
    }

    public class MoreInfoPageModel : PageViewModel<IDevice>
    {
        TaskCompletionSource<bool> _tcs;
        public MoreInfoPageModel(ConnectedDeviceViewModel deviceModel)
            : base(deviceModel.Model)
        {
            // Completed finishes once per page model. TrySetResult makes any further OK presses
            // harmless instead of throwing.
            _tcs = new TaskCompletionSource<bool>();
            OkCommand = new AsyncCommand(OnOkAsync);
        }

        public IBaseCommand OkCommand { get; }

        public Task Completed => _tcs.Task;

        async Task OnOkAsync()
        {
            // The modal is popped before completing, so a caller awaiting Completed resumes only
            // after the page is gone.
            await Navigation.PopModalAsync();
            _tcs.TrySetResult(true);
        }
    }
}
