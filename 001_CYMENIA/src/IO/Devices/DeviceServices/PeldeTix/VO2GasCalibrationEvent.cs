/*
 * Gas calibration state with an integer percent, wrapped by reference in an event, so later
 * changes to the info object show through the event.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public class PeldeTixDeviceGasCalibInfo
    {
        /// <summary>
        /// Progress 40 gives "Calibrating: 40%".
        /// </summary>
        public string GetGasCalibrationProgressString()
        {
            return $"Calibrating: {CalibrationProgress}%";
        }

        public int CalibrationProgress = 0;
        public bool IsCalibrated = false;
    }

    public class VO2GasCalibrationEvent
    {
        public VO2GasCalibrationEvent(PeldeTixDeviceGasCalibInfo details)
        {
            Details = details;
        }

        public PeldeTixDeviceGasCalibInfo Details { get; private set; }
    }
}
