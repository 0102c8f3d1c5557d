/*
 * Maps measurement types, protocol setting types and protocol meta fields to the unit their values
 * are held in by default. Each overload is a plain switch that falls back to MeasurementUnit.None,
 * so an unlisted value yields None rather than an error. The setting overload supplies the source
 * unit that ProtocolSettingValues.GetFormattedDisplayValue converts from before formatting.
 * MeasurementUnitNames turns the returned units into text.
 */
using System;
using System.Runtime.CompilerServices;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Common.Data.TypeExtensions
{
    public static class MeasurementTypeUnits
    {
        /// <summary>
        /// System default units for a given measurement type.
        /// </summary>
        public static MeasurementUnit DefaultUnits(this MeasurementIdentifier id)
        {
            // Only the identifier's Type decides the result, so two identifiers with the same Type
            // always get the same unit.
            return DefaultUnits(id.Type);
        }

        /// <summary>
        /// System default units for a given measurement type.
        /// </summary>
        public static MeasurementUnit DefaultUnits(this MeasurementType type)
        {
            // Several types share one unit, and many distinct quantities map to Ratio or None. A
            // MeasurementType without a case here silently gets None, which GetShortLabel renders
            // as an empty string.
            switch(type)
            {
                case MeasurementType.Speed:
                    return MeasurementUnit.KilometersPerHour;

                case MeasurementType.Distance:
                    return MeasurementUnit.Kilometers;

                case MeasurementType.CyclingPower:
                    return MeasurementUnit.Watts;

                case MeasurementType.RespiratoryFrequency:
                    return MeasurementUnit.BeatsPerMinute;

                case MeasurementType.TidalVolume:
                    return MeasurementUnit.Liter;

                case MeasurementType.Ventilation:
                    return MeasurementUnit.LitersPerMinute;

                case MeasurementType.OxygenConsumption:
                    return MeasurementUnit.MillilitersPerMinute;

                case MeasurementType.OxygenConsumptionByWeight:
                    return MeasurementUnit.MillilitersPerKilogramPerMinute;

                case MeasurementType.CarbonDioxideProduction:
                    return MeasurementUnit.MillilitersPerMinute;

                case MeasurementType.CarbonDioxideProductionByWeight:
                    return MeasurementUnit.MillilitersPerKilogramPerMinute;

                // Ratio serves dimensionless values such as the exchange ratio and the ventilatory
                // equivalents below. GetShortLabel renders it as a single space, so these values
                // carry no visible unit text.
                case MeasurementType.RespiratoryExchangeRatio:
                    return MeasurementUnit.Ratio;

                case MeasurementType.FractionOfExpiredOxygen:
                    return MeasurementUnit.Percentage;

                case MeasurementType.FractionOfExpiredCO2:
                    return MeasurementUnit.Percentage;

                case MeasurementType.AmbientPressure:
                    return MeasurementUnit.Hectopascal;

                case MeasurementType.FlowSensorTemp:
                    return MeasurementUnit.DegreesCelsius;

                case MeasurementType.OxygenSensorHumidity:
                    return MeasurementUnit.HumidityPercentage;

                case MeasurementType.AmbientO2:
                    return MeasurementUnit.Percentage;

                case MeasurementType.AmbientCO2:
                    return MeasurementUnit.PartsPerMillion;

                case MeasurementType.VentilationVO2:
                    return MeasurementUnit.Ratio;

                case MeasurementType.EqO2:
                    return MeasurementUnit.Ratio;

                case MeasurementType.EqCO2:
                    return MeasurementUnit.Ratio;

                case MeasurementType.HeartRate:
                    return MeasurementUnit.BeatsPerMinute;

                case MeasurementType.HeartRRInterval:
                    return MeasurementUnit.Milliseconds;

                case MeasurementType.HeartRateVariability:
                    return MeasurementUnit.Ratio;

                case MeasurementType.Cadence:
                    return MeasurementUnit.RevolutionsPerMinute;

                case MeasurementType.SmO2:
                    return MeasurementUnit.Percentage;

                // THb, and HbDiff further down, use units of their own whose short labels repeat
                // the measurement names, "THb" and "HbDiff".
                case MeasurementType.THb:
                    return MeasurementUnit.TotalHemoglobinConcentration;

                case MeasurementType.Longitude:
                    return MeasurementUnit.Degree;

                case MeasurementType.Latitude:
                    return MeasurementUnit.Degree;

                case MeasurementType.Elevation:
                    return MeasurementUnit.Meters;

                case MeasurementType.SpO2:
                    return MeasurementUnit.Percentage;

                // The current and upcoming step targets use the same units as live Speed and
                // CyclingPower, so a target and its matching measured value resolve to the same
                // unit.
                case MeasurementType.StepSpeedIntensity:
                    return  MeasurementUnit.KilometersPerHour;

                case MeasurementType.StepPowerIntensity:
                    return  MeasurementUnit.Watts;

                case MeasurementType.FutureStepSpeedIntensity:
                    return  MeasurementUnit.KilometersPerHour;

                case MeasurementType.FutureStepPowerIntensity:
                    return  MeasurementUnit.Watts;

                // RPE, MuscleState, PhaseType, UserDefined, CoreData and CoreHSI all map to None
                // and therefore get an empty short label.
                case MeasurementType.RPE:
                    return  MeasurementUnit.None;

                case MeasurementType.Lactate:
                    return MeasurementUnit.MillimolePerLitre;

                // Elapsed and RemainingStepTime are in seconds, whereas protocol duration settings
                // in the overload below are in minutes.
                case MeasurementType.Elapsed:
                    return MeasurementUnit.Seconds;

                case MeasurementType.RemainingStepTime:
                    return MeasurementUnit.Seconds;

                case MeasurementType.TSI:
                    return MeasurementUnit.Percentage;

                case MeasurementType.HbDiff:
                    return MeasurementUnit.DiffHemoglobinConcentration;

                case MeasurementType.MuscleState:
                    return MeasurementUnit.None;

                case MeasurementType.PhaseType:
                    return MeasurementUnit.None;

                case MeasurementType.UserDefined:
                    return MeasurementUnit.None;


                case MeasurementType.Temperature:
                    return MeasurementUnit.DegreesCelsius;

                case MeasurementType.BodyTemperature:
                    return MeasurementUnit.DegreesCelsius;

                case MeasurementType.SkinTemperature:
                    return MeasurementUnit.DegreesCelsius;

                case MeasurementType.CoreData:
                    return MeasurementUnit.None;

                case MeasurementType.CoreHSI:
                    return MeasurementUnit.None;

                case MeasurementType.OxygenConsumptionCalorie:
                    return MeasurementUnit.KilocaloriePerHour;

                // All three incline types share Percentage, which matches the incline settings in
                // the setting overload.
                case MeasurementType.Inclination:
                case MeasurementType.FutureStepInclination:
                case MeasurementType.StepInclination:
                    return MeasurementUnit.Percentage;

                case MeasurementType.CarbohydrateOxidation:
                    return MeasurementUnit.GramsPerMinute;

                case MeasurementType.CarbohydrateOxidationEnergy:
                    return MeasurementUnit.KilocaloriePerMinute;

                case MeasurementType.FatOxidation:
                    return MeasurementUnit.GramsPerMinute;
                    
                case MeasurementType.FatOxidationEnergy:
                    return MeasurementUnit.KilocaloriePerMinute;

                case MeasurementType.PercentageCarbohydrateOxidation:
                    return MeasurementUnit.Percentage;

                case MeasurementType.PercentageFatOxidation:
                    return MeasurementUnit.Percentage;

                // Covers None and every type not listed above.
                default:
                    return MeasurementUnit.None;
            }
        }

        /// <summary>
        /// System default units for a given setting type.
        /// </summary>
        public static MeasurementUnit DefaultUnits(ProtocolIntensityType intensityType, ProtocolSettingType type)
        {
            // The setting type alone selects the case. The intensity type matters only for
            // intensity-like settings, where it chooses between power and speed.
            switch(type)
            {
                case ProtocolSettingType.Intensity:
                case ProtocolSettingType.StepStartingIntensity:
                case ProtocolSettingType.StepSize:
                case ProtocolSettingType.IntervalStartingIntensity:
                case ProtocolSettingType.IntervalIntensity:
                case ProtocolSettingType.IntervalStepSize:
                case ProtocolSettingType.RecoveryIntensity:
                case ProtocolSettingType.Step2StartingIntensity:
                case ProtocolSettingType.Step2Size:
                case ProtocolSettingType.Step3StartingIntensity:
                case ProtocolSettingType.Step3Size:
                    // With intensityType Wattage, StepSize gives Watts; with any other intensity
                    // type it gives KilometersPerHour. Step sizes therefore share the unit of the
                    // intensities they are added to.
                    return intensityType == ProtocolIntensityType.Wattage ? MeasurementUnit.Watts : MeasurementUnit.KilometersPerHour;
 
                case ProtocolSettingType.Duration:
                case ProtocolSettingType.StepDuration:
                case ProtocolSettingType.IntervalDuration:
                case ProtocolSettingType.RecoveryDuration:
                case ProtocolSettingType.RestingSettleInDuration:
                case ProtocolSettingType.RestingMeasurementDuration:
                    // Every protocol duration is held in minutes, so the duration lists in
                    // ProtocolSettingValues.GetSettingValues, which run from 0.5 to 60, are minute
                    // values.
                    return MeasurementUnit.Minutes;

                case ProtocolSettingType.Incline:
                case ProtocolSettingType.StepStartingIncline:
                case ProtocolSettingType.StepInclineSize:
                case ProtocolSettingType.Step2StartingIncline:
                case ProtocolSettingType.Step2InclineSize:
                case ProtocolSettingType.Step3StartingIncline:
                case ProtocolSettingType.Step3InclineSize:
                    // Inclines and their increments are percentages. The step count settings
                    // StepLimit, Step2Limit and Step3Limit have no case and fall to None, so they
                    // get no unit.
                    return MeasurementUnit.Percentage;

                default:
                    return MeasurementUnit.None;
            }
        }

        /// <summary>
        /// System default units for a given setting type.
        /// </summary>
        public static MeasurementUnit DefaultUnits(ProtocolIntensityType intensityType, WeightUnit userWeightUnit, ProtocolMetaFieldType type)
        {
            // Only RmrGoalWeight has a unit, and it follows the user's weight unit: Pound gives
            // Pound, and any other WeightUnit gives Kilogram.
            switch(type)
            {
                case ProtocolMetaFieldType.RmrGoalWeight:
                    return userWeightUnit == WeightUnit.Pound ? MeasurementUnit.Pound : MeasurementUnit.Kilogram;

                default:
                    // Every other meta field has no unit.
                    return MeasurementUnit.None;
            }
        }

        
    }
}
