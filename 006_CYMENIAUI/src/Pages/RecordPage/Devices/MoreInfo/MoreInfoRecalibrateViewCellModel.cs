using CYMENIA.BaseTypes;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public class MoreInfoRecalibrateViewCellModel : BaseObservableObject
    {
        bool _isCellVisible;
        IPeldeTixHandler _service;

        public IDevice Device { get; private set; }

        public bool IsCellVisible
        {
            get => _isCellVisible;
            set => SetProperty(ref _isCellVisible, value);
        }

        public MoreInfoRecalibrateViewCellModel(IDevice device)
        {
            Device = device;
            _service = device.GetServiceHandler<IPeldeTixHandler>();
            // Shown for any device with a PeldeTix handler; unlike the flow and tank rows, no
            // version check applies.
            IsCellVisible = _service != null;
        }

        public void RequestAmbientGasRecalibration()
        {
            // Does nothing on devices without a PeldeTix handler.
            if (_service != null)
            {
                _service.RequestAmbientGasRecalibration();
            }
        }
    }
}
