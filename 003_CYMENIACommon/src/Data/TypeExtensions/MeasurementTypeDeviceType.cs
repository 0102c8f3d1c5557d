/*
 * Maps each measurement type to facts that other code looks up: the device category that supplies
 * it, whether it is computed during a step rather than read from raw data, whether reports show
 * it, which channels it can use, and a long readable name. Every method is a stateless extension
 * on MeasurementType built from a switch or a boolean expression, so nothing needs to be called in
 * any order. Types that a method does not list get its fallback: Unknown device, not synthetic,
 * visible, only the Default channel, or the enum identifier as the name. The channel-aware name
 * overload builds on the plain name overload.
 */
using System;

namespace CYMENIA.Common.Data.TypeExtensions
{
    public static class MeasurementTypeDeviceType
    {
        /// <summary>
        /// The enum is written as Data.DeviceType throughout this method because, inside this
        /// class, the bare name DeviceType would resolve to this extension method rather than to
        /// the enum.
        /// </summary>
        public static DeviceType DeviceType(this MeasurementType type)
        {
            switch (type)
            {
                case MeasurementType.RespiratoryFrequency:
                case MeasurementType.TidalVolume:
                case MeasurementType.Ventilation:
                case MeasurementType.OxygenConsumption:
                case MeasurementType.OxygenConsumptionByWeight:
                case MeasurementType.OxygenConsumptionCalorie:
                case MeasurementType.CarbonDioxideProduction:
                case MeasurementType.CarbonDioxideProductionByWeight:
                case MeasurementType.RespiratoryExchangeRatio:
                case MeasurementType.FractionOfExpiredOxygen:
                case MeasurementType.FractionOfExpiredCO2:
                case MeasurementType.AmbientPressure:
                case MeasurementType.FlowSensorTemp:
                case MeasurementType.OxygenSensorHumidity:
                case MeasurementType.AmbientO2:
                case MeasurementType.AmbientCO2:
                case MeasurementType.VentilationVO2:
                case MeasurementType.EqO2:
                case MeasurementType.EqCO2:
                    // All gas-exchange and ambient-air values map to this one unit, including
                    // derived ones such as RER, EqO2, VO2 per kilogram and calories.
                    return Data.DeviceType.PeldeTixUnit;
                case MeasurementType.HeartRate:
                case MeasurementType.HeartRRInterval:
                case MeasurementType.HeartRateVariability:
                    return Data.DeviceType.HeartRateMonitor;
                case MeasurementType.SpO2:
                    return Data.DeviceType.PulseOximeter;
                case MeasurementType.Cadence:
                case MeasurementType.Speed:
                    return Data.DeviceType.SpeedCadenceUnit;
                case MeasurementType.CyclingPower:
                    return Data.DeviceType.CyclingPowerUnit;
                case MeasurementType.SmO2:
                case MeasurementType.THb:
                    return Data.DeviceType.MoxyUnit;
                case MeasurementType.Distance:
                case MeasurementType.Elevation:
                case MeasurementType.Longitude:
                case MeasurementType.Latitude:
                    return Data.DeviceType.GeoLocation;
                case MeasurementType.Elapsed:
                case MeasurementType.RemainingStepTime:
                case MeasurementType.PhaseType:
                case MeasurementType.StepSpeedIntensity:
                case MeasurementType.StepPowerIntensity:
                case MeasurementType.StepInclination:
                case MeasurementType.FutureStepSpeedIntensity:
                case MeasurementType.FutureStepPowerIntensity:
                case MeasurementType.FutureStepInclination:
                    // Step timing, phase and step-target values are not tied to a physical sensor.
                    // Elapsed, RemainingStepTime and PhaseType here are also the three types that
                    // IsSyntheticMeasurement flags.
                    return Data.DeviceType.Generic;
                case MeasurementType.Temperature:
                    return Data.DeviceType.ThermometerUnit;
                case MeasurementType.TSI:
                case MeasurementType.HbDiff:
                case MeasurementType.MuscleState:
                    return Data.DeviceType.Sportamon;
                case MeasurementType.BodyTemperature:
                case MeasurementType.SkinTemperature:
                case MeasurementType.CoreData:
                case MeasurementType.CoreHSI:
                    return Data.DeviceType.COREBody;
                // Inclination shares SpeedCadenceUnit with Cadence and Speed even though its case
                // sits apart. StepInclination and FutureStepInclination map to Generic instead.
                case MeasurementType.Inclination:
                    return Data.DeviceType.SpeedCadenceUnit;
                // Types with no case land here, for example Lactate, RPE, UserDefined and the
                // carbohydrate and fat oxidation types.
                default:
                    return Data.DeviceType.Unknown;
            }
        }

        /// <summary>
        /// Returns true only for Elapsed, RemainingStepTime and PhaseType. Every other type returns
        /// false, including the step-target types. The leading false has no effect on the result,
        /// because false OR x equals x.
        /// </summary>
        public static bool IsSyntheticMeasurement(this MeasurementType type)
        {
            // These types can't be graphed because they don't exist in the raw data.
            // Instead we need to calculate them as they come in during the step
            return false ||
                type == MeasurementType.Elapsed ||
                type == MeasurementType.RemainingStepTime ||
                type == MeasurementType.PhaseType;
        }

        /// <summary>
        /// Works as a deny-list, so any type not named below, including enum values added later, is
        /// visible in reports. StepInclination, FutureStepInclination, the oxidation Energy types
        /// and the percentage oxidation types are not named, so they stay visible while their
        /// neighbours are hidden.
        /// </summary>
        public static bool IsVisibleInReport(this MeasurementType type)
        {
            bool b =
                type != MeasurementType.AmbientO2 &&
                   type != MeasurementType.Elapsed &&
                   type != MeasurementType.RemainingStepTime &&
                   type != MeasurementType.PhaseType &&
                   type != MeasurementType.StepSpeedIntensity &&
                   type != MeasurementType.StepPowerIntensity &&
                   type != MeasurementType.FutureStepSpeedIntensity &&
                   type != MeasurementType.FutureStepPowerIntensity &&
                   type != MeasurementType.Lactate &&
                   type != MeasurementType.RPE &&
                   type != MeasurementType.UserDefined &&
                   type != MeasurementType.CoreData && 
                   type != MeasurementType.CarbohydrateOxidation &&
                   type != MeasurementType.FatOxidation &&
                   type != MeasurementType.OxygenConsumptionCalorie;

            return b;
        }

        /// <summary>
        /// Allocates a new array on every call. Default is always the first element, so a caller
        /// that uses only the first channel gets the same result for every type.
        /// </summary>
        public static MeasurementChannel[] GetSupportsMeasurementChannels(this MeasurementType type)
        {
            switch(type)
            {
                // Cadence, speed and power support two channels.
                case MeasurementType.Cadence:
                case MeasurementType.Speed:
                case MeasurementType.CyclingPower:
                    return new [] { MeasurementChannel.Default, MeasurementChannel.Second };
                // The muscle-oxygen, tissue and body-temperature groups below each list seven
                // channels, Default through Seventh.
                case MeasurementType.SmO2:
                case MeasurementType.THb:
                    {
                        return new[] { MeasurementChannel.Default, 
                            MeasurementChannel.Second,
                            MeasurementChannel.Third,
                            MeasurementChannel.Forth,
                            MeasurementChannel.Fifth,
                            MeasurementChannel.Sixth,
                            MeasurementChannel.Seventh};
                    }
                case MeasurementType.TSI:
                case MeasurementType.HbDiff:
                case MeasurementType.MuscleState:
                    {
                        return new[] { MeasurementChannel.Default,
                            MeasurementChannel.Second,
                            MeasurementChannel.Third,
                            MeasurementChannel.Forth,
                            MeasurementChannel.Fifth,
                            MeasurementChannel.Sixth,
                            MeasurementChannel.Seventh};
                    }
                case MeasurementType.BodyTemperature:
                case MeasurementType.SkinTemperature:
                case MeasurementType.CoreData:
                case MeasurementType.CoreHSI:
                    {
                        return new[] { MeasurementChannel.Default,
                            MeasurementChannel.Second,
                            MeasurementChannel.Third,
                            MeasurementChannel.Forth,
                            MeasurementChannel.Fifth,
                            MeasurementChannel.Sixth,
                            MeasurementChannel.Seventh};
                    }
            }
            // Every type not matched above, including HeartRate, gets only the Default channel.
            return new[] { MeasurementChannel.Default };
        }

        /// <summary>
        /// The Default channel adds nothing to the name. Any other channel adds its underlying
        /// integer plus one. For example, a channel whose value is 1 turns SmO2 into "Muscle
        /// Oxygenation (Channel 2)".
        /// </summary>
        public static string GetUserFriendlyMeasurementTypeName(this MeasurementType type, MeasurementChannel channel)
        {
            var name = type.GetUserFriendlyMeasurementTypeName();
            if (channel != MeasurementChannel.Default)
                name += $" (Channel {(int)channel + 1})";

            return name;
        }

        /// <summary>
        /// Gives the long, readable name. Some names carry units so that VO2 and VCO2 in absolute
        /// and per-weight form can be told apart. Each Energy oxidation type shares its label with
        /// the plain oxidation type, so the label alone cannot separate them.
        /// </summary>
        public static string GetUserFriendlyMeasurementTypeName(this MeasurementType type)
        {
            switch (type)
            {
                case MeasurementType.RespiratoryFrequency:
                    return "Respiratory Frequency";
                case MeasurementType.TidalVolume:
                    return "Tidal Volume";
                case MeasurementType.Ventilation:
                    return "Ventilation";
                case MeasurementType.FractionOfExpiredOxygen:
                    return "Fraction Of Expired Oxygen";
                case MeasurementType.OxygenConsumption:
                    return "VO2 [mL/min]";
                case MeasurementType.OxygenConsumptionByWeight:
                    return "VO2 [mL/kg/min]";
                case MeasurementType.FlowSensorTemp:
                    return "Device Temperature";
                case MeasurementType.OxygenSensorHumidity:
                    return "Oxygen Sensor Humidity";
                case MeasurementType.VentilationVO2:
                    return "Ventilation by VO2";
                case MeasurementType.EqO2:
                    return "Ventilatory Equivalents for Oxygen";
                case MeasurementType.EqCO2:
                    return "Ventilatory Equivalents for CO2";
                case MeasurementType.HeartRate:
                    return "Heart Rate";
                case MeasurementType.HeartRRInterval:
                    return "Heart RR Interval";
                case MeasurementType.HeartRateVariability:
                    return "Heart Rate Variability";
                case MeasurementType.Cadence:
                    return "Cadence";
                case MeasurementType.Speed:
                    return "Speed";
                case MeasurementType.CyclingPower:
                    return "Cycling Power";
                case MeasurementType.SmO2:
                    return "Muscle Oxygenation";
                case MeasurementType.THb:
                    return "Total Hemoglobin";
                case MeasurementType.Elapsed:
                    return "Elapsed Time";
                case MeasurementType.RemainingStepTime:
                    return "Remaining Time";
                case MeasurementType.PhaseType:
                    return "Current Phase";
                case MeasurementType.Distance:
                    return "Distance";
                case MeasurementType.Elevation:
                    return "Elevation";
                case MeasurementType.Longitude:
                    return "Longitude";
                case MeasurementType.Latitude:
                    return "Latitude";
                case MeasurementType.SpO2:
                    return "Pulse Oxygenation";
                case MeasurementType.CarbonDioxideProduction:
                    return "VCO2 [mL/min]";
                case MeasurementType.CarbonDioxideProductionByWeight:
                    return "VCO2 [mL/kg/min]";
                case MeasurementType.RespiratoryExchangeRatio:
                    return "RER (Respiratory Exchange Ratio)";
                case MeasurementType.FractionOfExpiredCO2:
                    return "Fracton of Expired CO2";
                case MeasurementType.AmbientPressure:
                    return "Ambient Pressure (hPa)";
                case MeasurementType.AmbientO2:
                    return "Ambient Oxygen Concentration (O2%)";
                case MeasurementType.AmbientCO2:
                    return "Ambient Carbon Dioxide Concentration (ppm)";
                case MeasurementType.Temperature:
                    return "Temperature";
                case MeasurementType.TSI:
                    return "Tissue Saturation";
                case MeasurementType.HbDiff:
                    return "HbDiff";
                case MeasurementType.MuscleState:
                    return "Muscle State";
                case MeasurementType.BodyTemperature:
                    return "Body Temperature";
                case MeasurementType.SkinTemperature:
                    return "Skin Temperature";
                case MeasurementType.CoreData:
                    return "Core Data";
                case MeasurementType.CoreHSI:
                    return "Heat Strain Index";
                case MeasurementType.OxygenConsumptionCalorie:
                    return "Calories";
                case MeasurementType.Inclination:
                    return "Inclination";
                case MeasurementType.CarbohydrateOxidation:
                case MeasurementType.CarbohydrateOxidationEnergy:
                    return "Carbohydrate Oxidation";
                case MeasurementType.FatOxidation:
                case MeasurementType.FatOxidationEnergy:
                    return "Fat Oxidation";
            }
            // Types not listed return the enum identifier itself. For example, Lactate gives
            // "Lactate" and PercentageFatOxidation gives "PercentageFatOxidation".
            return type.ToString();
        }

    }
}
