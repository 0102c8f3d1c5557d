/*
 * Builds training zones from linear fits of heart rate and of load against VO2 per weight, and
 * provides rounding helpers that the ventilatory factory also uses. For each zone type, a fraction
 * of VO2 max is mapped through both fits, clamped at zero, converted to calories and rounded to
 * steps that depend on the unit. The container returned has zero thresholds and is not marked
 * user-edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Analysis.Studies.Calories;
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Analysis.Studies.VentilatoryThreshold;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TrainingZones;
using TrainingZone = CYMENIA.Common.Data.TrainingZones.TrainingZone;
using TrainingZoneTypes = CYMENIA.Common.Data.TrainingZones.TrainingZoneTypes;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Analysis.Studies.TrainingZones
{
    public static class TrainingZonesFactory
    {
        #region CreateFromLinearRelationship
        /// <summary>
        /// Fractions of VO2 max that bound each zone; only the Max values are read, as the point at
        /// which each zone is computed.
        /// </summary>
        private const double Zone1Min = 0;
        private const double Zone1Max = .37;
        private const double Zone2Min = .37;
        private const double Zone2Max = .45;
        private const double Zone3Min = .45;
        private const double Zone3Max = .64;
        private const double Zone4Min = .64;
        private const double Zone4Max = .91;
        private const double Zone5Min = .91;
        private const double Zone5Max = 1;

        public static TrainingZoneContainer CreateFromLinearRelationship(
            double vo2MaxByWeight,
            double athleteWeightKilograms,
            LinearRelationship vo2ByWeightToHr,
            LinearRelationship vo2ByWeightToLoad,
            MeasurementUnit unit)
        {
            // Enum.GetValues returns members ordered by underlying value; the loop below skips the
            // last one.
            var groups = (TrainingZoneTypes[])Enum.GetValues(typeof(TrainingZoneTypes));
            var zones = new List<TrainingZone>();
            // A missing fit or a NaN VO2 max yields a container with no zones rather than null.
            if (vo2ByWeightToHr != null && vo2ByWeightToLoad != null && !double.IsNaN(vo2MaxByWeight))
            {
                for (int i = 0; i < groups.Length - 1; i++)
                {
                    zones.Add(CreateZoneFromLinearRelationship(groups[i], vo2MaxByWeight, athleteWeightKilograms, vo2ByWeightToHr, vo2ByWeightToLoad, unit));
                }
            }
            Threshold vt1 = Threshold.Zero;
            Threshold vt2 = Threshold.Zero;
            return new TrainingZoneContainer(TrainingZoneCalculationType.VO2MaxLinearRelationship, zones, vt1, vt2, false);
        }

        private static TrainingZone CreateZoneFromLinearRelationship(TrainingZoneTypes type,
                                                                     double vo2MaxByWeight,
                                                                     double athleteWeightKilograms,
                                                                     LinearRelationship vo2ByWeightToHr,
                                                                     LinearRelationship vo2ByWeightToLoad,
                                                                     MeasurementUnit intensityUnit)
        {
            var coef = 0.0;
            switch (type)
            {
                case TrainingZoneTypes.VeryLight:
                    coef = Zone1Max;
                    break;
                case TrainingZoneTypes.Light:
                    coef = Zone2Max;
                    break;
                case TrainingZoneTypes.Moderate:
                    coef = Zone3Max;
                    break;
                case TrainingZoneTypes.Vigorous:
                    coef = Zone4Max;
                    break;
                case TrainingZoneTypes.Maximal:
                default:
                    coef = Zone5Max;
                    break;
            }

            // Example: VO2 max 50 for a 70 kg athlete in Moderate uses 0.64, giving 32 per kg and
            // 2240 absolute; a heart-rate fit with slope 3 and intercept 50 then gives 146.
            var vo2ByWeight = coef * vo2MaxByWeight;
            var vo2 = vo2ByWeight * athleteWeightKilograms;
            // A fit can go negative at low VO2, so heart rate, intensity and calories are clamped
            // at zero.
            var hr = Math.Max(0, vo2ByWeightToHr.GetY(vo2ByWeight));
            var intensity = Math.Max(0, vo2ByWeightToLoad.GetY(vo2ByWeight));
            // VCO2 is passed as 0 here, and the zone is stored with VCO2 0 as well.
            var calories = Math.Max(0, CaloriesConverter.Vo2ToCalories(vo2, 0));

            hr = ResolveAndRoundPoint(hr, 1.0);
            intensity = ResolveAndRoundPoint(intensity, GetIntensityResolution(intensityUnit), GetIntensityDecimals(intensityUnit));
            calories = ResolveAndRoundPoint(calories, 10);
            return new TrainingZone(type, hr, vo2, calories, intensity, intensityUnit, 0);
        }

        /// <summary>
        /// First rounds to the given decimals with Math.Round's default midpoint-to-even mode, then
        /// to the nearest multiple of resolution with halves away from zero; NaN passes through.
        /// Example: 12.37 km/h becomes 12.4, which is 49.6 steps of 0.25, rounded to 50, giving
        /// 12.5. Likewise 173 W at resolution 5 is 34.6 steps, rounded to 35, giving 175.
        /// </summary>
        public static double ResolveAndRoundPoint(double value, double resolution = 1.0, int decimals = 0)
        {
            if (double.IsNaN(value)) return value;
            return (int)Math.Round(Math.Round(value, decimals) / resolution,
                        MidpointRounding.AwayFromZero) * resolution;
        }
        /// <summary>
        /// Speeds keep one decimal before snapping; other units keep none.
        /// </summary>
        public static int GetIntensityDecimals(MeasurementUnit unit)
        {
            switch (unit)
            {
                case MeasurementUnit.KilometersPerHour:
                case MeasurementUnit.MilesPerHour:
                    return 1;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Speeds snap to steps of 0.25 and all other units to steps of 5.
        /// </summary>
        public static double GetIntensityResolution(MeasurementUnit unit)
        {
            switch (unit)
            {
                case MeasurementUnit.KilometersPerHour:
                case MeasurementUnit.MilesPerHour:
                    return .25;
                default:
                    return 5;
            }
        }

        #endregion
    }
}
