/*
 * View model for the forced calibration row: visibility follows whether the device has a
 * PeldeTixHandler service, and RequestForceDiffpCalib forwards to that service.
 */
using CYMENIA.BaseTypes;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    /// <summary>
    /// Backs the forced flow calibration row. It keeps the PeldeTixHandler service found at
    /// construction.
    /// </summary>
    public class MoreInfoForceDiffPCalibViewCellModel : BaseObservableObject
    {
        #region Private Fields

        private bool _isCellVisible;
        PeldeTixHandler _service;

        #endregion Private Fields

        #region Public Properties

        public IDevice Device { get; private set; }
        public bool IsCellVisible
        {
            get { return _isCellVisible; }
            set { SetProperty(ref _isCellVisible, value); }
        }

        #endregion Public Properties

        #region Constructor

        public MoreInfoForceDiffPCalibViewCellModel(IDevice device)
        {
            Device = device;
            _service = device.GetServiceHandler<PeldeTixHandler>();
            // Visibility is set once here, so the row stays hidden for devices without the
            // service.
            IsCellVisible = _service != null;
        }

        public void RequestForceDiffpCalib()
        {
            // The null-conditional call makes this a no-op when the device had no service at
            // construction.
            _service?.RequestForceDiffpCalib();
        }

        #endregion
    }
}
