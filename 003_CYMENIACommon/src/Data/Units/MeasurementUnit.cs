/*
 * Units attached to measurement values, with explicit numbers 0–31 and None = 0 as the default.
 * Members are not grouped by quantity: metric and imperial pairs sit together early on, while
 * units such as Meters (26) and KilocaloriePerMinute (31) come at the end. A new unit therefore
 * takes the next free number rather than a slot beside its relatives, so existing values keep
 * their meaning.
 */
namespace CYMENIA.Common.Data.Units {
    public enum MeasurementUnit {
        None = 0,
        Kilometers = 1,
        Miles = 2,
        KilometersPerHour = 3,
        MilesPerHour = 4,
        Watts = 5,
        Minutes = 6,
        Seconds = 7,
        Milliseconds = 8,
        Kilogram = 9,
        Pound = 10,
        BeatsPerMinute = 11,
        Liter = 12,
        LitersPerMinute = 13,
        MillilitersPerMinute = 14,
        MillilitersPerKilogramPerMinute = 15,
        Ratio = 16,        
        Percentage = 17,
        Hectopascal = 18,
        DegreesCelsius = 19,
        HumidityPercentage = 20,
        PartsPerMillion = 21,
        RRInterval = 22,
        RevolutionsPerMinute = 23,
        TotalHemoglobinConcentration = 24,
        Degree = 25,
        Meters = 26,
        MillimolePerLitre = 27,
        DiffHemoglobinConcentration = 28,
        KilocaloriePerHour = 29,
        GramsPerMinute = 30,
        KilocaloriePerMinute = 31,
    }
}
