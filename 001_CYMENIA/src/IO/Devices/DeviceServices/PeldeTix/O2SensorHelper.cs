/*
 * Converts a raw O2 ADC reading to a scaled voltage with one formula for every device version. The
 * two negatives cancel, so 8192 gives 8192·3/(8192·4·55)·1000 ≈ 13.64.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    using Data = CYMENIA.Common.Data;

    public static class O2SensorHelper
    {
        /// <summary>
        /// Every version uses the same ADC formula.
        /// </summary>
        public static double GetVoltageFromAdc(double adcValue, Data.PeldeTixDeviceVersion vmVerison)
        {
            double sensorOutput = 55f; // 55 +/- 15
            double offset = -8192; // [-8192, 8192]
            double scaling = 4; // OpAmp 1 gain
            double esp32AdcResolution = 3; // Volts
            return (adcValue * -1 * esp32AdcResolution) / (offset * scaling * sensorOutput) * 1000;
        }
    }
}
