/*
 * Short unit label for a height unit: inches gives "inches"; centimeters and any other value give
 * "cm".
 */
namespace CYMENIA.Common.Data.Units;

public static class HeightUnitHelper
{
    public static string ToShortString(this HeightUnit unit)
    {
        switch (unit)
        {
            case HeightUnit.Inch:
                return "inches";
            case HeightUnit.Centimeter:
            default:
                return "cm";
        }
    }
}
