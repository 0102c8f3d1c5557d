using CYMENIA.BaseTypes;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public class MoreInfoRecalibrateTankViewCellModel : BaseObservableObject
    {
        bool _isCellVisible;
        IPeldeTixHandler _service;

        public IDevice Device { get; private set; }

        public bool IsCellVisible
        {
            get => _isCellVisible;
            set => SetProperty(ref _isCellVisible, value);
        }

        public MoreInfoRecalibrateTankViewCellModel(IDevice device)
        {
            Device = device;
            _service = device.GetServiceHandler<IPeldeTixHandler>();
            // Visible only with a PeldeTix handler whose device version supports gas tank
            // calibration; this is checked once at construction.
            IsCellVisible = _service != null && PeldeTixDeviceVersionHelper.SupportsGasTankCalibration(_service.DeviceVersion);
        }
    }
}
