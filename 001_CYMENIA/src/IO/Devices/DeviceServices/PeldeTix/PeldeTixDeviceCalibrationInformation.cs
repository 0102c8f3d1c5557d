/*
 * Observable calibration state for a PeldeTix device: a calibrated flag that only this assembly
 * can set, and a raw progress value with a clamped view for display.
 */
using System;
using CYMENIA.BaseTypes;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public class PeldeTixDeviceCalibrationInformation : BaseObservableObject
    {
        #region Constructor

        public PeldeTixDeviceCalibrationInformation()
        {
            _isCalibrated = false;
            _calibrationProgress = MinProgress;
        }

        #endregion

        #region Fields

        private bool _isCalibrated;
        private int _calibrationProgress;

        private const int MinProgress = 0;
        private const int MaxProgress = 100;

        #endregion

        #region Methods

        public bool IsCalibrated
        {
            get { return _isCalibrated; }
            internal set { SetProperty(ref _isCalibrated, value); }

        }

        public int CalibrationProgress
        {
            get { return _calibrationProgress; }
            set { SetProperty(ref _calibrationProgress, value); }
        }

        /// <summary>
        /// Clamps a copy of the raw value into 0 to 100, so 130 shows as 100 and -5 as 0 and the UI
        /// string never leaves that range.
        /// </summary>
        public int SafeCalibrationProgress => Math.Min(Math.Max(_calibrationProgress, MinProgress), MaxProgress);

        public string GetSafeCalibrationProgressString()
        {
            return $"Calibrating: {SafeCalibrationProgress}%";
        }

        #endregion
    }
}
