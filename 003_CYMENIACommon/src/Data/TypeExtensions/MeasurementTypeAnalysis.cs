/*
 * Classifies measurement types for analysis. CanAcceptZeroValues flags the respiratory, gas,
 * heart, muscle oxygen and temperature types for which zero is not taken as a valid reading.
 * CanCreateDiscontinuities builds on that result, so a type can only create discontinuities when
 * it also rejects zeros.
 */
namespace CYMENIA.Common.Data.TypeExtensions;

public static class MeasurementTypeAnalysis
{
    /// <summary>
    /// Types listed here return false; every other type, including any value added to the enum
    /// later, is treated as accepting zero.
    /// </summary>
    public static bool CanAcceptZeroValues(this MeasurementType type)
    {
        switch (type)
        {
            case MeasurementType.RespiratoryFrequency:
            case MeasurementType.TidalVolume:
            case MeasurementType.Ventilation:
            case MeasurementType.OxygenConsumption:
            case MeasurementType.OxygenConsumptionByWeight:
            case MeasurementType.CarbonDioxideProduction:
            case MeasurementType.CarbonDioxideProductionByWeight:
            case MeasurementType.RespiratoryExchangeRatio:
            case MeasurementType.FractionOfExpiredOxygen:
            case MeasurementType.FractionOfExpiredCO2:
            case MeasurementType.AmbientPressure:
            case MeasurementType.AmbientO2:
            case MeasurementType.AmbientCO2:
            case MeasurementType.VentilationVO2:
            case MeasurementType.HeartRate:
            case MeasurementType.HeartRRInterval:
            case MeasurementType.SmO2:
            case MeasurementType.THb:
            case MeasurementType.TSI:
            case MeasurementType.BodyTemperature:
            case MeasurementType.SkinTemperature:
            case MeasurementType.EqO2:
            case MeasurementType.HeartRateVariability:
            case MeasurementType.EqCO2:
                return false;
            default:
                return true;
        }
    }

    public static bool CanCreateDiscontinuities(this MeasurementType type)
    {
        // Types that accept zero return false here, before the list below is consulted.
        if (type.CanAcceptZeroValues())
        {
            return false;
        }


        // Reached only by zero-rejecting types. Example: HeartRate rejects zero and is listed, so
        // true; SmO2 rejects zero but is not listed, so false.
        switch (type)
        {
            case MeasurementType.HeartRateVariability:
            case MeasurementType.HeartRate:
            case MeasurementType.HeartRRInterval:
            case MeasurementType.Speed:
            case MeasurementType.StepSpeedIntensity:
            case MeasurementType.StepPowerIntensity:
            case MeasurementType.FutureStepSpeedIntensity:
            case MeasurementType.FutureStepPowerIntensity:
                return true;
            default:
                return false;
        }
    }
}
