/*
 * Continuous pulse oximeter flag bits, one bit per value and combinable by OR; None is zero.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PulseOximeter
{
    public enum PulseOximeterContinousFlags : sbyte
    {
        None = 0,
        HasSpO2PRFast = 0x1,
        HasSpO2PRSlow = 0x2,
        HasMeasurementStatus = 0x4,
        HasDeviceSensorStatus = 0x8,
        HasPulseAmplitude = 0x10
    }
}
