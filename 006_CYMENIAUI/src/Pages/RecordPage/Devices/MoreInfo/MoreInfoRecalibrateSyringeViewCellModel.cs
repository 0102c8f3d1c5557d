using CYMENIA.BaseTypes;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public class MoreInfoRecalibrateSyringeViewCellModel : BaseObservableObject
    {
        /// <summary>
        /// Set once in the constructor, so the row does not reappear or hide if the device changes
        /// later.
        /// </summary>
        bool _isCellVisible;
        IPeldeTixHandler _service;

        public IDevice Device { get; private set; }

        public bool IsCellVisible
        {
            get => _isCellVisible;
            set => SetProperty(ref _isCellVisible, value);
        }

        public MoreInfoRecalibrateSyringeViewCellModel(IDevice device)
        {
            Device = device;
            _service = device.GetServiceHandler<IPeldeTixHandler>();
            // Hidden when the device has no PeldeTix handler or its version lacks flow
            // calibration.
            IsCellVisible = _service != null && PeldeTixDeviceVersionHelper.SupportsFlowCalibration(_service.DeviceVersion);
        }

        public void RequestSyringeRecalibration()
        {
            // Does nothing when the device has no PeldeTix handler, so the view can call it
            // without checking.
            if (_service != null)
            {
                _service.RequestFlowRecalibration();
            }
        }
    }
}
