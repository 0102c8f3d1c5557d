/*
 * Number of decimals for displaying each measurement type: four for coordinates, three for THb,
 * one for inclination, and none for heart rate, phase type and a few whole-number quantities.
 */
namespace CYMENIA.Common.Data.TypeExtensions;

public static class MeasurementTypeDecimals
{
    public static int Decimals(this MeasurementType type)
    {
        switch (type)
        {
            case MeasurementType.Longitude:
            case MeasurementType.Latitude:
                return 4;
            case MeasurementType.THb:
                return 3;
            case MeasurementType.CarbohydrateOxidation:
            case MeasurementType.FatOxidation:
            case MeasurementType.CarbohydrateOxidationEnergy:
            case MeasurementType.FatOxidationEnergy:
                return 2;
            case MeasurementType.HeartRate:
            case MeasurementType.PhaseType:
            case MeasurementType.OxygenConsumptionCalorie:
            case MeasurementType.PercentageCarbohydrateOxidation:
            case MeasurementType.PercentageFatOxidation:
                return 0;
            case MeasurementType.Inclination:
                return 1;
            // Any type not listed shows two decimals, the same value the oxidation types above
            // return explicitly.
            default:
                return 2;
        }
    }
}
