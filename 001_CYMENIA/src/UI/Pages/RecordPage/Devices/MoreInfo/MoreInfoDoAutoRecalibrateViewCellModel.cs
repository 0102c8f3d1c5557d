/*
 * View model for the auto-recalibration row: it holds the device, mirrors the PeldeTixHandler
 * service's current mode, and writes new modes into the device's PeldeTixSettings. Changes come in
 * through the service event and go out through SetAutoRecalibrationMode, and both end in the
 * AutoRecalibrationMode property that the cell watches.
 */
using CYMENIA.BaseTypes;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    /// <summary>
    /// Backs the auto-recalibration row. The row is visible only for devices that have a
    /// PeldeTixHandler service.
    /// </summary>
    public class MoreInfoDoAutoRecalibrateViewCellModel : BaseObservableObject
    {
        #region Private Fields

        private bool _isCellVisible;
        private VO2AutoRecalibrationMode _autoRecalibrationMode;

        #endregion Private Fields

        #region Public Properties

        public bool IsCellVisible
        {
            get { return _isCellVisible; }
            set { SetProperty(ref _isCellVisible, value); }
        }
        public IDevice Device { get; private set; }
        public VO2AutoRecalibrationMode AutoRecalibrationMode 
        { 
            get { return _autoRecalibrationMode; }
            set
            {
                // SetProperty is reached only when the mode differs, so assigning the same mode
                // raises no change notification.
                if (_autoRecalibrationMode != value)
                {
                    SetProperty(ref _autoRecalibrationMode, value);
                }
            }
        }

        #endregion Public Properties

        #region Constructor

        public MoreInfoDoAutoRecalibrateViewCellModel(IDevice device)
        {
            Device = device;
            var service = device.GetServiceHandler<PeldeTixHandler>();
            if (service == null)
            {
                IsCellVisible = false;
                // Without the service the mode keeps its default value and no event is subscribed.
                return;
            }

            IsCellVisible = true;

            AutoRecalibrationMode = service.AutoRecalibrationMode;
            // Removing the handler before adding it keeps it attached at most once to this
            // service's event.
            service.AutorecalibrationModeChanged -= Service_AutoRecalibrationModeChanged;
            service.AutorecalibrationModeChanged += Service_AutoRecalibrationModeChanged;
            
        }

        void Service_AutoRecalibrationModeChanged(object sender, VO2AutoRecalibrationMode e)
        {
            var service = sender as PeldeTixHandler;
            // Events whose sender is not a PeldeTixHandler are ignored.
            if (service == null) 
            {
                return;
            }
            AutoRecalibrationMode = service.AutoRecalibrationMode;
        }

        public void SetAutoRecalibrationMode(VO2AutoRecalibrationMode value)
        {
            // Reads the whole settings object, changes the mode and writes it back, then updates
            // the property so the picker shows the choice without waiting for the service event.
            var settings = Device.GetSettings<PeldeTixSettings>();
            settings.AutoRecalibrationMode = value;
            Device.SetSettings(settings);
            AutoRecalibrationMode = value;
        }

        #endregion
    }
}
