/*
 * Short label for a weight unit; any unit other than pounds shows as kg.
 */
using System;

namespace CYMENIA.Common.Data.Units;

public static class WeightUnitHelper
{
    public static string ToShortString(this WeightUnit unit, double value = 10)
    {
        switch (unit)
        {
            case WeightUnit.Pound:
                // Only a value of exactly 1 gives "lb"; the default of 10 gives "lbs".
                return Math.Abs(value - 1) < double.Epsilon ? "lb" : "lbs";
            case WeightUnit.Kilogram:
            default:
                return "kg";
        }
    }
}
