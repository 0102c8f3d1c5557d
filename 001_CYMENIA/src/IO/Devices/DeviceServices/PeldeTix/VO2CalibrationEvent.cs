/*
 * Event payload carrying a PeldeTix handler's calibration information to listeners through
 * Details.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public class VO2CalibrationEvent
    {
        public VO2CalibrationEvent(PeldeTixHandler source, PeldeTixDeviceCalibrationInformation details)
        {
            Details = details;
        }

        public PeldeTixDeviceCalibrationInformation Details { get; private set; }
    }
}
