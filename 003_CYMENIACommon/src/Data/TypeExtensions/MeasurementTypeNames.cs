/*
 * Builds short abbreviations for measurement types and for measurement identifiers, which pair a
 * type with a channel and a label, optionally followed by a unit. The calls form a chain:
 * ShortDisplayNameWithUnits calls the identifier overload of ShortDisplayName, and that calls the
 * type overload. The unit text comes from MeasurementUnitNames.GetShortLabel. DisplayName on a
 * type is only an alias for the short form; the long names come from
 * GetUserFriendlyMeasurementTypeName.
 */
using System;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Data.TypeExtensions
{
    public static class MeasurementTypeNames
    {
        /// <summary>
        /// Returns exactly what ShortDisplayName returns for the same type.
        /// </summary>
        public static string DisplayName(this MeasurementType type)
        {
            return type.ShortDisplayName();
        }

        public static string ShortDisplayName(this MeasurementIdentifier id)
        {
            string name = id.Type.ShortDisplayName();
            // The identifier's Label is used only when the type's abbreviation is empty. That
            // happens only for UserDefined and the three FutureStep types. Every other type yields
            // a non-empty abbreviation or its enum identifier, so its Label is ignored.
            if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(id.Label))
                name = id.Label;

            // The suffix joins " - " with " {0}", so the number follows two spaces. For example,
            // SmO2 on a channel whose value is 2 becomes "SmO2 -  3". If both the abbreviation and
            // the Label are empty, the result starts with " - ".
            if (id.Channel != MeasurementChannel.Default)
                name += " - " + string.Format(" {0}", (int)id.Channel + 1);

            return name;
        }

        public static string ShortDisplayNameWithUnits(this MeasurementIdentifier id, MeasurementUnit unit)
        {
            string name = id.ShortDisplayName();
            string unitName = MeasurementUnitNames.GetShortLabel(unit);
            // A unit label that is empty or whitespace leaves the name unchanged. Otherwise the
            // unit is attached in brackets with no space before it: a label "W" would turn "Power"
            // into "Power[W]".
            if (!string.IsNullOrWhiteSpace(unitName))
                name += $"[{unitName}]";
            return name;
        }

        /// <summary>
        /// Several types share one abbreviation: VO2 and VCO2 cover both the absolute and
        /// per-weight forms, and "Temp" covers both FlowSensorTemp and Temperature. Callers that
        /// must tell these apart need the type or the unit as well.
        /// </summary>
        public static string ShortDisplayName(this MeasurementType type)
        {

            switch (type)
            {
                case MeasurementType.RespiratoryFrequency:
                    return "Rf";
                case MeasurementType.TidalVolume:
                    return "Tv";
                case MeasurementType.Ventilation:
                    return "Ve";
                case MeasurementType.OxygenConsumption:
                    return "VO2";
                case MeasurementType.OxygenConsumptionByWeight:
                    return "VO2";
                case MeasurementType.CarbonDioxideProduction:
                    return "VCO2";
                case MeasurementType.CarbonDioxideProductionByWeight:
                    return "VCO2";
                case MeasurementType.RespiratoryExchangeRatio:
                    return "RER";
                case MeasurementType.FractionOfExpiredOxygen:
                    return "FeO2";
                case MeasurementType.FractionOfExpiredCO2:
                    return "FeCO2";
                case MeasurementType.AmbientPressure:
                    return "Pressure";
                case MeasurementType.FlowSensorTemp:
                    return "Temp";
                case MeasurementType.OxygenSensorHumidity:
                    return "HUM";
                case MeasurementType.AmbientO2:
                    return "AMB O2";
                case MeasurementType.AmbientCO2:
                    return "AMB CO2";
                case MeasurementType.VentilationVO2:
                    return "Ve/VO2";
                case MeasurementType.EqO2:
                    return "EqO2";
                case MeasurementType.EqCO2:
                    return "EqCO2";
                case MeasurementType.HeartRate:
                    return "HR";
                case MeasurementType.HeartRRInterval:
                    return "RR";
                case MeasurementType.HeartRateVariability:
                    return "HRV";
                case MeasurementType.Speed:
                    return "Speed";
                case MeasurementType.Cadence:
                    return "RPM";
                case MeasurementType.CyclingPower:
                    return "Power";
                case MeasurementType.SmO2:
                    return "SmO2";
                case MeasurementType.THb:
                    return "THb";
                case MeasurementType.Elapsed:
                    return "Elapsed";
                case MeasurementType.RemainingStepTime:
                    return "Time Remaining";
                case MeasurementType.PhaseType:
                    return "Current Phase";
                case MeasurementType.StepPowerIntensity:
                    return "Target Pwr";
                case MeasurementType.StepSpeedIntensity:
                    return "Target Spd";
                case MeasurementType.StepInclination:
                    return "Target Inc";
                case MeasurementType.Distance:
                    return "Dist";
                case MeasurementType.Elevation:
                    return "Elevation";
                case MeasurementType.Longitude:
                    return "Long";
                case MeasurementType.Latitude:
                    return "Lat";
                case MeasurementType.FutureStepInclination:
                case MeasurementType.FutureStepPowerIntensity:
                case MeasurementType.FutureStepSpeedIntensity:
                    // These types, like UserDefined below, return an empty string on purpose,
                    // which makes the identifier overload fall back to its Label.
                    return "";
                case MeasurementType.SpO2:
                    return "SpO2";
                case MeasurementType.Lactate:
                    return "Lactate";
                case MeasurementType.RPE:
                    return "RPE";
                case MeasurementType.UserDefined:
                    return "";
                case MeasurementType.Temperature:
                    return "Temp";
                case MeasurementType.TSI:
                    return "TSI";
                case MeasurementType.HbDiff:
                    return "HbDiff";
                case MeasurementType.MuscleState:
                    return "MState";
                case MeasurementType.BodyTemperature:
                    return "Body";
                case MeasurementType.SkinTemperature:
                    return "Skin";
                case MeasurementType.CoreData:
                    return "CoreData";
                case MeasurementType.CoreHSI:
                    return "HSI";
                case MeasurementType.OxygenConsumptionCalorie:
                    return "Calories";
                case MeasurementType.Inclination:
                    return "Incline";
                case MeasurementType.CarbohydrateOxidation:
                case MeasurementType.CarbohydrateOxidationEnergy:
                    return "CHO";
                case MeasurementType.FatOxidation:
                case MeasurementType.FatOxidationEnergy:
                    return "FAT";
                case MeasurementType.PercentageCarbohydrateOxidation:
                    return "% CHO";
                case MeasurementType.PercentageFatOxidation:
                    return "% FAT";
            }
            // Types not listed return the enum identifier, which is never empty.
            return type.ToString();
        }

    }
}
