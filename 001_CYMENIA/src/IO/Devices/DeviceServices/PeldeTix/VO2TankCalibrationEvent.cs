/*
 * Carries whether a tank calibration succeeded, in one public field set at construction.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public class VO2TankCalibrationEvent
    {
        public bool IsCalibrated;

        public VO2TankCalibrationEvent(bool isCalibrated)
        {
            IsCalibrated = isCalibrated;
        }
    }
}
