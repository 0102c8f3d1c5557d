/*
 * Supplies per-measurement-type axis settings for plots and derives a y-axis range from a data
 * minimum and maximum. GetYAxisRange first asks GetMinimumYAxisOffset for a padding value. A NaN
 * offset, returned for any type that method doesn't list, means no range is produced. Otherwise it
 * takes MajorStep from GetScaleParameters, pads the data by the offset on both sides and snaps the
 * ends outward to multiples of that step. All three methods are virtual, and GetYAxisRange calls
 * GetScaleParameters virtually, so a subclass that overrides only the scale parameters also
 * changes the computed ranges.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Plot.Scale
{
    /// <summary>
    /// Defines the default scale to be used for plotting values of each MeasurementType.
    /// </summary>
    public class DefaultMeasurementPlotScale : IMeasurementPlotScaleProvider
    {
        /// <summary>
        /// Returns a new ScaleParameters on each call, so a caller can modify it without affecting
        /// later results. Only the properties assigned in a case are touched. Anything else keeps
        /// whatever the ScaleParameters constructor set, and so does every property for a type with
        /// no case here, such as CarbohydrateOxidation or PercentageFatOxidation.
        /// </summary>
        public virtual ScaleParameters GetScaleParameters(MeasurementType measurementType, MeasurementUnit measurementUnit)
        {
            ScaleParameters scaleValues = new ScaleParameters();

            switch (measurementType)
            {
                // MinimumRange, MajorStep and MinorStep are set for every listed type. Of these
                // properties, GetYAxisRange in this class reads only MajorStep.
                case MeasurementType.RespiratoryFrequency:
                    scaleValues.MinimumRange = 20;
                    scaleValues.MajorStep = 20;
                    scaleValues.MinorStep = 10;
                    break;
                // Only a few types set AbsoluteMaximum or MaximumRange: tidal volume, the two
                // expired-fraction types, the speed group and the power group. Nothing in this
                // class reads either property.
                case MeasurementType.TidalVolume:
                    scaleValues.MinimumRange = 1.5;
                    scaleValues.AbsoluteMaximum = 10;
                    scaleValues.MajorStep = 1;
                    scaleValues.MinorStep = 0.5;
                    break;
                case MeasurementType.Ventilation:
                    scaleValues.MinimumRange = 40;
                    scaleValues.MajorStep = 40;
                    scaleValues.MinorStep = 20;
                    // AxisTickToLabelDistance is -30 for most types and -40 for OxygenConsumption
                    // and CarbonDioxideProduction. It is 0.0 for Longitude and Latitude, and it is
                    // not set at all for RespiratoryFrequency, TidalVolume and the two
                    // expired-fraction types.
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.OxygenConsumption:
                    scaleValues.MinimumRange = 1000;
                    scaleValues.MajorStep = 500;
                    scaleValues.MinorStep = 250;
                    scaleValues.AxisTickToLabelDistance = -40;
                    break;
                case MeasurementType.OxygenConsumptionByWeight:
                    scaleValues.MinimumRange = 20;
                    scaleValues.MajorStep = 20;
                    scaleValues.MinorStep = 10;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.CarbonDioxideProduction:
                    scaleValues.MinimumRange = 1000;
                    scaleValues.MajorStep = 500;
                    scaleValues.MinorStep = 250;
                    scaleValues.AxisTickToLabelDistance = -40;
                    break;
                case MeasurementType.CarbonDioxideProductionByWeight:
                    scaleValues.MinimumRange = 20;
                    scaleValues.MajorStep = 20;
                    scaleValues.MinorStep = 10;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;

                // Fractional steps work the same way. With MajorStep 0.1 and offset 0.1, data from
                // 0.78 to 1.05 gives a range of about 0.6 to 1.205.
                case MeasurementType.RespiratoryExchangeRatio:
                    scaleValues.MinimumRange = 0.2;
                    scaleValues.MajorStep = 0.1;
                    scaleValues.MinorStep = 0.05;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.FractionOfExpiredOxygen:
                    scaleValues.MinimumRange = 2;
                    scaleValues.MajorStep = 1;
                    scaleValues.MinorStep = 0.5;
                    scaleValues.AbsoluteMaximum = 21;
                    scaleValues.MaximumRange = 9;
                    break;
                case MeasurementType.FractionOfExpiredCO2:
                    scaleValues.MinimumRange = 2;
                    scaleValues.MajorStep = 1;
                    scaleValues.MinorStep = 0.5;
                    scaleValues.AbsoluteMaximum = 10;
                    scaleValues.MaximumRange = 10;
                    break;
                case MeasurementType.AmbientPressure:
                    scaleValues.MinimumRange = 50;
                    scaleValues.MajorStep = 20;
                    scaleValues.MinorStep = 10;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.FlowSensorTemp:
                    scaleValues.MinimumRange = 2;
                    scaleValues.MajorStep = 2;
                    scaleValues.MinorStep = 1;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;

                case MeasurementType.OxygenSensorHumidity:
                    scaleValues.MinimumRange = 5;
                    scaleValues.MajorStep = 5;
                    scaleValues.MinorStep = 2;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.AmbientO2:
                    scaleValues.MinimumRange = 0.25;
                    scaleValues.MajorStep = 0.20;
                    scaleValues.MinorStep = 0.10;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.AmbientCO2:
                    scaleValues.MinimumRange = 0.25;
                    scaleValues.MajorStep = 0.10;
                    scaleValues.MinorStep = 0.05;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                // These three types share one case and therefore identical settings. The same
                // grouping appears in GetMinimumYAxisOffset. A type added here but not there gets
                // scale settings but no y-axis range, because its offset is NaN.
                case MeasurementType.VentilationVO2:
                case MeasurementType.EqO2:
                case MeasurementType.EqCO2:
                    scaleValues.MinimumRange = 40;
                    scaleValues.MajorStep = 20;
                    scaleValues.MinorStep = 10;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;

                case MeasurementType.HeartRate:
                    scaleValues.MinimumRange = 40;
                    scaleValues.MajorStep = 40;
                    scaleValues.MinorStep = 20;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.HeartRRInterval:
                    scaleValues.MinimumRange = 500;
                    scaleValues.MajorStep = 250;
                    scaleValues.MinorStep = 50;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.HeartRateVariability:
                    scaleValues.MinimumRange = 60;
                    scaleValues.MajorStep = 30;
                    scaleValues.MinorStep = 15;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.Speed:
                case MeasurementType.StepSpeedIntensity:
                case MeasurementType.FutureStepSpeedIntensity:
                    // Speed-like types branch on the unit: MilesPerHour gets MinimumRange 6 and
                    // every other unit gets 8. The remaining values are equal in both branches.
                    // GetMinimumYAxisOffset makes the same split, returning 1.5 versus 2.
                    if (measurementUnit == MeasurementUnit.MilesPerHour)
                    {
                        scaleValues.MinimumRange = 6;
                        scaleValues.MajorStep = 5;
                        scaleValues.MinorStep = 0.5;
                        scaleValues.AxisTickToLabelDistance = -30;
                        scaleValues.AbsoluteMaximum = 100;
                        scaleValues.Minimum = 0;
                    }
                    else
                    {
                        scaleValues.MinimumRange = 8;
                        scaleValues.MajorStep = 5;
                        scaleValues.MinorStep = 0.5;
                        scaleValues.AxisTickToLabelDistance = -30;
                        scaleValues.AbsoluteMaximum = 100;
                        scaleValues.Minimum = 0;
                    }
                    break;
                case MeasurementType.Cadence:
                    scaleValues.MinimumRange = 20;
                    scaleValues.Minimum = 20;
                    scaleValues.MajorStep = 20;
                    scaleValues.MinorStep = 10;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.CyclingPower:
                case MeasurementType.StepPowerIntensity:
                case MeasurementType.FutureStepPowerIntensity:
                    scaleValues.MinimumRange = 60;
                    scaleValues.Minimum = 20;
                    scaleValues.MajorStep = 50;
                    scaleValues.MinorStep = 25;
                    scaleValues.AxisTickToLabelDistance = -30;
                    scaleValues.AbsoluteMaximum = 2000;
                    scaleValues.Minimum = 0;
                    break;
                case MeasurementType.Inclination:
                case MeasurementType.FutureStepInclination:
                case MeasurementType.StepInclination:
                    scaleValues.MinimumRange = 20;
                    scaleValues.Minimum = 0;
                    scaleValues.MajorStep = 5;
                    scaleValues.MinorStep = 1;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.THb:
                    scaleValues.MinimumRange = 0.1;
                    scaleValues.MajorStep = 0.2;
                    scaleValues.MinorStep = 0.1;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.SmO2:
                    scaleValues.MinimumRange = 25;
                    scaleValues.Minimum = 20;
                    scaleValues.MajorStep = 20;
                    scaleValues.MinorStep = 10;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.Distance:
                    scaleValues.MinimumRange = 5;
                    scaleValues.MajorStep = 5;
                    scaleValues.MinorStep = 1;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.Elevation:
                    scaleValues.MinimumRange = 100;
                    scaleValues.MajorStep = 500;
                    scaleValues.MinorStep = 100;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                // Both coordinates get an offset of 0, so the range hugs the data, snapped to 0.02
                // steps. For example, 8.531 to 8.547 gives 8.52 to about 8.561.
                case MeasurementType.Longitude:
                case MeasurementType.Latitude:
                    scaleValues.MinimumRange = 0.01;
                    scaleValues.MajorStep = 0.02;
                    scaleValues.MinorStep = 0.01;
                    scaleValues.AxisTickToLabelDistance = 0.0;
                    break;
                case MeasurementType.SpO2:
                    scaleValues.MinimumRange = 25;
                    scaleValues.MajorStep = 5;
                    scaleValues.MinorStep = 1;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.Lactate:
                    scaleValues.MinimumRange = 10;
                    scaleValues.MajorStep = 2;
                    scaleValues.MinorStep = 0.5;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.RPE:
                    scaleValues.MinimumRange = 20;
                    scaleValues.MajorStep = 5;
                    scaleValues.MinorStep = 1;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.UserDefined:
                    scaleValues.MinimumRange = 20;
                    scaleValues.MajorStep = 10;
                    scaleValues.MinorStep = 5;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.Temperature:
                case MeasurementType.BodyTemperature:
                case MeasurementType.SkinTemperature:
                    scaleValues.MinimumRange = 2;
                    scaleValues.MajorStep = 2;
                    scaleValues.MinorStep = 1;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.CoreHSI:
                    scaleValues.MinimumRange = 10;
                    scaleValues.MajorStep = 3;
                    scaleValues.MinorStep = 1;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.TSI:
                    scaleValues.MinimumRange = 40;
                    scaleValues.MajorStep = 10;
                    scaleValues.MinorStep = 1;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.HbDiff:
                    scaleValues.Minimum = -2 * 50;
                    scaleValues.MinimumRange = 25;
                    scaleValues.MajorStep = 10;
                    scaleValues.MinorStep = 1;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.MuscleState:
                    scaleValues.MinimumRange = 25;
                    scaleValues.MajorStep = 10;
                    scaleValues.MinorStep = 1;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.CarbohydrateOxidationEnergy:
                case MeasurementType.FatOxidationEnergy:
                    scaleValues.MinimumRange = 20;
                    scaleValues.Minimum = 0;
                    scaleValues.MajorStep = 10;
                    scaleValues.MinorStep = 5;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
            }

            // Returned even when no case matched, so this implementation never returns null.
            return scaleValues;
        }

        /// <summary>
        /// Returns null when GetMinimumYAxisOffset gives NaN for the type. Otherwise both ends are
        /// multiples of the major step, except that the maximum carries an extra 0.05 of a step.
        /// The two data values are used as given; nothing here swaps or checks their order.
        /// </summary>
        public virtual RangeValue<double>? GetYAxisRange(MeasurementType measurementType, MeasurementUnit measurementUnit,
            double minimumDataValue, double maximumDataValue)
        {
            double minimum = 0,
                maximum = Double.MaxValue;

            // Asked first because a NaN result decides whether the scale is consulted at all.
            double offset = GetMinimumYAxisOffset(measurementType, measurementUnit);

            if (!Double.IsNaN(offset))
            {
                ScaleParameters scale = GetScaleParameters(measurementType, measurementUnit);
                // Falls back to a step of 20 whenever MajorStep is null. CarbohydrateOxidation,
                // for instance, has an offset of 0 but no case in GetScaleParameters, so its range
                // uses this fallback unless the ScaleParameters constructor fills MajorStep.
                double step = scale.MajorStep ?? 20.0;

                // For data that is not negative, the minimum is clamped to 0 when the data minus
                // the offset would not stay positive; negative data is floored like the maximum
                // is ceiled. Otherwise the floor of a positive quotient keeps it at 0 or above. As
                // a result, Minimum from the scale parameters (such as the -100 for HbDiff) is not
                // used here.
                if (minimumDataValue > offset)
                {
                    // Heart rate from 62 to 178, with offset 5 and step 40: (62 − 5) / 40 = 1.425,
                    // which floors to 1, giving a minimum of 40.
                    minimum = (Math.Floor((minimumDataValue - offset) / step)) * step;
                }
                else
                {
                    // For HbDiff, with offset 1 and step 10, a data minimum of -23 gives (-23 − 1)
                    // / 10 = -2.4, which floors to -3, giving -30. For heart rate, a data minimum
                    // of 3 is not above the offset 5 and is not negative, so the minimum becomes
                    // 0. The same happens when the data minimum equals the offset exactly.
                    minimum = minimumDataValue < 0
                        ? (Math.Floor((minimumDataValue - offset) / step)) * step
                        : 0;
                }
                // The top is padded by the offset, rounded up to a whole step, and then raised by
                // 0.05 of a step. In the heart-rate example, (178 + 5) / 40 = 4.575 rounds up to
                // 5, and (5 + 0.05) × 40 = 202. If the padded maximum already sits on a step, only
                // the 0.05 step is added: 195 + 5 = 200 gives 202.
                maximum = (Math.Ceiling((maximumDataValue + offset) / step) + 0.05) * step;

                return new RangeValue<double>(minimum, maximum);
            }

            return null;
        }

        /// <summary>
        /// Gives some default values
        /// </summary>
        public virtual double GetMinimumYAxisOffset(MeasurementType measurementType, MeasurementUnit measurementUnit)
        {
            switch (measurementType)
            {
                case MeasurementType.RespiratoryFrequency:
                    return 5;
                case MeasurementType.TidalVolume:
                    return 0.5;
                case MeasurementType.Ventilation:
                    return 10;
                case MeasurementType.OxygenConsumption:
                    return 100;
                case MeasurementType.OxygenConsumptionByWeight:
                    return 1;
                case MeasurementType.CarbonDioxideProduction:
                    return 100;
                case MeasurementType.CarbonDioxideProductionByWeight:
                    return 1;

                case MeasurementType.RespiratoryExchangeRatio:
                    return 0.1;
                case MeasurementType.FractionOfExpiredOxygen:
                    return 0.5;
                case MeasurementType.FractionOfExpiredCO2:
                    return 1;
                case MeasurementType.AmbientPressure:
                    return 10;
                case MeasurementType.FlowSensorTemp:
                    return 1;

                case MeasurementType.OxygenSensorHumidity:
                    return 2;
                case MeasurementType.AmbientO2:
                    return 0.5;
                case MeasurementType.AmbientCO2:
                    return 0.5;
                case MeasurementType.VentilationVO2:
                case MeasurementType.EqO2:
                case MeasurementType.EqCO2:
                    return 10;

                case MeasurementType.HeartRate:
                    return 5;
                case MeasurementType.HeartRRInterval:
                    return 100;
                case MeasurementType.HeartRateVariability:
                    return 50;
                case MeasurementType.Speed:
                case MeasurementType.StepSpeedIntensity:
                case MeasurementType.FutureStepSpeedIntensity:
                    if (measurementUnit == MeasurementUnit.MilesPerHour)
                    {
                        return 1.5;
                    }

                    return 2;
                case MeasurementType.Cadence:
                    return 5;
                case MeasurementType.CyclingPower:
                case MeasurementType.StepPowerIntensity:
                case MeasurementType.FutureStepPowerIntensity:
                    return 10;
                case MeasurementType.Inclination:
                case MeasurementType.FutureStepInclination:
                case MeasurementType.StepInclination:
                    return 5;
                case MeasurementType.THb:
                    return 0.25;
                case MeasurementType.SmO2:
                    return 3;
                case MeasurementType.Distance:
                    return 1;
                case MeasurementType.Elevation:
                    return 100;
                // Several types return 0: Longitude, Latitude, UserDefined, MuscleState and the
                // oxidation types. Their data gets no padding, so only the step rounding and the
                // extra 0.05 step widen the range.
                case MeasurementType.Longitude:
                    return 0;
                case MeasurementType.Latitude:
                    return 0;
                case MeasurementType.SpO2:
                    return 3;
                case MeasurementType.RPE:
                    return 1;
                case MeasurementType.Lactate:
                    return 1;
                case MeasurementType.UserDefined:
                    return 0;
                case MeasurementType.Temperature:
                case MeasurementType.BodyTemperature:
                case MeasurementType.SkinTemperature:
                case MeasurementType.CoreHSI:
                    return 1;
                case MeasurementType.TSI:
                    return 1;
                case MeasurementType.HbDiff:
                    return 1;
                case MeasurementType.MuscleState:
                    return 0;
                case MeasurementType.CarbohydrateOxidation:
                case MeasurementType.FatOxidation:
                case MeasurementType.CarbohydrateOxidationEnergy:
                case MeasurementType.FatOxidationEnergy:
                case MeasurementType.PercentageCarbohydrateOxidation:
                case MeasurementType.PercentageFatOxidation:
                    return 0;
            }

            // NaN marks an unlisted type because 0 is a valid offset for several types above.
            // Callers must test with Double.IsNaN, since NaN never compares equal to itself.
            return Double.NaN;
        }
    }
}
