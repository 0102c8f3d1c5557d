/*
 * Grades a gas calibration by its ADC value alone. A value of 1200 or below gives Replace, up to
 * 1600 gives Warning, and above that gives Good; for example, 1500 gives Warning.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public static class GasCalibration
    {
        public enum ValidationResult
        {
            Good,
            Warning,
            Replace
        }
        public static ValidationResult Validate(GasCalibrationMetrics metrics)
        {
            if (metrics.AdcValue <= 1200)
            {
                return ValidationResult.Replace;
            }
            else if (metrics.AdcValue <= 1600)
            {
                return ValidationResult.Warning;
            }
            else
            {
                return ValidationResult.Good;
            }
        }
    }
}
