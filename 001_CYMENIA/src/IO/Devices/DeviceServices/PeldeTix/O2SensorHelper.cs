using Data = CYMENIA.Common.Data;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public static class O2SensorHelper
    {
        /// <summary>
        /// Basic, Max and any unlisted version use the ADC formula. Prime ignores adcValue and
        /// always returns 100.
        /// </summary>
        public static double GetVoltageFromAdc(double adcValue, Data.PeldeTixDeviceVersion vmVerison)
        {
            switch (vmVerison)
            {
                case Data.PeldeTixDeviceVersion.Basic: // fall through to default
                case Data.PeldeTixDeviceVersion.Max:
                default:
                    {
                        double sensorOutput = 55f; // 55 +/- 15
                        double offset = -8192; // [-8192, 8192]
                        double scaling = 4; // OpAmp 1 gain
                        double esp32AdcResolution = 3; // Volts
                        // This reduces to adcValue * 3000 / (8192 * 4 * 55). For example, 8192
                        // gives about 13.64, 0 gives 0, and negative input gives negative output.
                        return (adcValue * -1 * esp32AdcResolution) / (offset * scaling * sensorOutput) * 1000;
                    }
                case Data.PeldeTixDeviceVersion.Prime:
                    return 100;
            }
        }
    }
}
