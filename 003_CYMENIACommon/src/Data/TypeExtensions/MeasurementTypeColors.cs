/*
 * Picks the plot color for a measurement series. The public Color takes a MeasurementIdentifier
 * and gets a base color for its MeasurementType from two chained lookups: Color first, then
 * color_orange for types the first does not list. For user-defined measurements it replaces that
 * base color with a palette color chosen by hashing the label. It then lightens or darkens the
 * color according to the channel. Types missing from both lookups, and user-defined measurements
 * without a label, fall back to RGBAColors.VmColor.
 */
using System;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data.TypeExtensions;

public static class MeasurementTypeColors
{
    /// <summary>
    /// The result depends only on type, label and channel, so the same measurement gets the same
    /// color on every call.
    /// </summary>
    public static RGBAColor Color(this MeasurementIdentifier measurement)
    {
        // The type lookup also runs for user-defined measurements; its result is simply replaced
        // on the next lines.
        var color = Color(measurement.Type);

        if (measurement.Type == MeasurementType.UserDefined)
        {
            color = ColorForUserDefinedMeasurement(measurement);
        }

        // Channels alternate lighter and darker with growing steps: Second +0.2, Third -0.2, Forth
        // +0.25, Fifth -0.25, Sixth +0.3, Seventh -0.3, Eighth +0.35. Any other channel, including
        // the first, keeps the base color.
        var luminosity = 0.2;
        switch (measurement.Channel)
        {
            case MeasurementChannel.Second:
                return color.AddLuminosity(luminosity);
            case MeasurementChannel.Third:
                return color.AddLuminosity(-luminosity);
            case MeasurementChannel.Forth:
                return color.AddLuminosity(luminosity * 1.25);
            case MeasurementChannel.Fifth:
                return color.AddLuminosity(-luminosity * 1.25);
            case MeasurementChannel.Sixth:
                return color.AddLuminosity(luminosity * 1.5);
            case MeasurementChannel.Seventh:
                return color.AddLuminosity(-luminosity * 1.5);
            case MeasurementChannel.Eighth:
                return color.AddLuminosity(luminosity * 1.75);
        }

        return color;
    }

    /// <summary>
    /// Maps a user-defined label to one of six fixed palette colors, ignoring case, so the same
    /// label always gets the same color.
    /// </summary>
    private static RGBAColor ColorForUserDefinedMeasurement(MeasurementIdentifier measurement)
    {
        var colors = new[]
        {
            RGBAColor.FromRgb(255, 200, 87),
            RGBAColor.FromRgb(197, 40, 61),
            RGBAColor.FromRgb(117, 47, 58),
            RGBAColor.FromRgb(40, 45, 62),
            RGBAColor.FromRgb(156, 0, 204),
            RGBAColor.FromRgb(38, 84, 124)
        };
        var text = measurement.Label;

        // Null, empty or whitespace-only labels get the default VmColor instead of a palette
        // entry.
        if (string.IsNullOrWhiteSpace(text) || text.Length < 1)
        {
            return RGBAColors.VmColor;
        }

        text = text.ToLowerInvariant();
        // The hash starts at the label length and adds each lowercased character code. Example:
        // "ab" gives 2 + 97 + 98 = 197, and 197 % 6 = 5 picks the last palette entry; anagrams
        // such as "ba" land on the same color.
        long hash = text.Length;
        foreach (var c in text.ToCharArray())
        {
            hash += c;
        }

        hash = hash % colors.Length;
        // Length and character codes are non-negative, so the remainder is already 0 to 5; the
        // clamp only keeps the index inside the array.
        return colors[MathUtil.Clamp(0, (int)hash, colors.Length - 1)];
    }

    /// <summary>
    /// Fixed color per measurement type. Some related types share a color, such as each consumption
    /// or production value and its by-weight variant. Types not handled here continue in
    /// color_orange.
    /// </summary>
    private static RGBAColor Color(this MeasurementType type)
    {
        switch (type)
        {
            case MeasurementType.RespiratoryFrequency:
                return RGBAColors.DarkTurquoise;
            case MeasurementType.TidalVolume:
                return RGBAColor.FromRgb(230, 153, 0);
            case MeasurementType.Ventilation:
                return RGBAColors.SeaGreen;
            case MeasurementType.OxygenConsumption:
                return RGBAColors.VmColor;
            case MeasurementType.OxygenConsumptionByWeight:
                return RGBAColors.VmColor;
            case MeasurementType.CarbonDioxideProduction:
                return RGBAColor.FromUint(0xFF_6A_5A_CD);
            case MeasurementType.CarbonDioxideProductionByWeight:
                return RGBAColor.FromUint(0xFF_6A_5A_CD);
            case MeasurementType.RespiratoryExchangeRatio:
                return RGBAColors.DarkBlue;
            case MeasurementType.FractionOfExpiredOxygen:
                return RGBAColors.Orchid;
            case MeasurementType.FractionOfExpiredCO2:
                return RGBAColors.Tan;
            case MeasurementType.AmbientPressure:
                return RGBAColors.DarkMagenta;
            case MeasurementType.FlowSensorTemp:
                return RGBAColors.DarkGoldenrod;
            case MeasurementType.OxygenSensorHumidity:
                return RGBAColors.DarkCyan;
            case MeasurementType.AmbientO2:
                return RGBAColors.DarkOrchid;
            case MeasurementType.AmbientCO2:
                return RGBAColors.DarkGray;
            case MeasurementType.VentilationVO2:
                return RGBAColors.CornflowerBlue;
            case MeasurementType.EqO2:
                return RGBAColors.CornflowerBlue;
            case MeasurementType.EqCO2:
                return RGBAColors.DarkOrange;
            case MeasurementType.HeartRate:
                return RGBAColors.Red;
            case MeasurementType.HeartRRInterval:
                return RGBAColors.DarkRed;
            case MeasurementType.HeartRateVariability:
                // Heart rate variability is the RR interval's dark red, lightened by 0.4.
                return RGBAColors.DarkRed.AddLuminosity(0.4);
            case MeasurementType.Speed:
                return RGBAColors.RosyBrown;
            case MeasurementType.Cadence:
                return RGBAColors.DarkOrange;
            case MeasurementType.CyclingPower:
                return RGBAColors.DeepPink;
            case MeasurementType.FutureStepInclination:
            case MeasurementType.StepInclination:
                return RGBAColor.FromUint(0xFF_C4_C4_C4);
            default:
                return color_orange(type);
        }
    }

    /// <summary>
    /// Second half of the type lookup; its default is the overall fallback VmColor for every type
    /// that neither switch lists.
    /// </summary>
    private static RGBAColor color_orange(MeasurementType type)
    {
        switch (type)
        {
            case MeasurementType.Inclination:
                return RGBAColors.Orange;
            case MeasurementType.THb:
                return RGBAColors.Red;
            case MeasurementType.SmO2:
                return RGBAColors.BlueViolet;
            case MeasurementType.Distance:
                return RGBAColors.CornflowerBlue;
            case MeasurementType.Elevation:
                return RGBAColors.BlanchedAlmond;
            case MeasurementType.Longitude:
                return RGBAColors.DarkSalmon;
            case MeasurementType.Latitude:
                return RGBAColors.DarkOliveGreen;
            case MeasurementType.StepSpeedIntensity:
            case MeasurementType.StepPowerIntensity:
            case MeasurementType.FutureStepSpeedIntensity:
            case MeasurementType.FutureStepPowerIntensity:
                return RGBAColor.FromUint(0xFF_C4_C4_C4);
            case MeasurementType.SpO2:
                return RGBAColors.DarkBlue;
            case MeasurementType.RPE:
                return RGBAColors.DarkGoldenrod;
            case MeasurementType.Lactate:
                return RGBAColors.DarkOrange;
            case MeasurementType.Temperature:
                return RGBAColors.Tomato;
            case MeasurementType.BodyTemperature:
                return RGBAColors.DarkTurquoise;
            case MeasurementType.SkinTemperature:
                return RGBAColors.Tomato;
            case MeasurementType.CoreHSI:
                return RGBAColors.Magenta;
            case MeasurementType.TSI:
                return RGBAColors.BlueViolet;
            case MeasurementType.HbDiff:
                return RGBAColors.Red;
            case MeasurementType.CarbohydrateOxidation:
            case MeasurementType.CarbohydrateOxidationEnergy:
            case MeasurementType.PercentageCarbohydrateOxidation:
                return RGBAColors.Magenta;
            case MeasurementType.FatOxidation:
            case MeasurementType.FatOxidationEnergy:
            case MeasurementType.PercentageFatOxidation:
                return RGBAColors.Goldenrod;
            default:
                return RGBAColors.VmColor;
        }
    }
}
